/*
 * Data-contract body of a support request. It holds the reply-to address and the message text, and
 * both start as empty strings.
 */
using System.Runtime.Serialization;
using SharedSources;

namespace EvreRix.Models.Feedback
{
    [DataContract]
    public class SendSupportMessagePublic
    {
        /*
         * Обратный адрес
         */
        [DataMember]
        public string replyTo { get; set; } = "";

        /*
         * Текст обращения
         */
        [DataMember]
        public string message { get; set; } = "";
    }
}
