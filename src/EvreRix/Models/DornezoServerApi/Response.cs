/*
 * Data-contract reply envelope holding a success flag, a message text and a PersonSignResponse
 * payload in value.
 */
using System.Runtime.Serialization;
using SharedSources;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    internal class Response
    {
        [DataMember]
        public bool success { get; set; }

        [DataMember]
        public string message { get; set; }

        [DataMember]
        public PersonSignResponse value { get; set; }
    }
}
