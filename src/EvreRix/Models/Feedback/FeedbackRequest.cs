/*
 * Support-message command that takes cmd from Request and carries a SendSupportMessagePublic as
 * its value.
 */
using System.Runtime.Serialization;
using SharedSources;
using EvreRix.Models.DornezoServerApi;

namespace EvreRix.Models.Feedback
{
    [DataContract]
    internal class FeedbackRequest : Request
    {
        [DataMember]
        public SendSupportMessagePublic value { get; set; }
    }
}
