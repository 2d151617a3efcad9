/*
 * Data-contract profile that comes back as the value of a sign-in Response. When an instance is
 * built with new, every string starts empty and success starts true, so the caller has to set
 * success to false explicitly to report an error.
 */
using System.Runtime.Serialization;
using SharedSources;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    public class PersonSignResponse
    {
        [DataMember]
        public string name { get; set; } = "";

        [DataMember]
        public string login { get; set; } = "";

        [DataMember]
        public string email { get; set; } = "";

        [DataMember]
        public string phone { get; set; } = "";

        [DataMember]
        public string country { get; set; } = "";

        [DataMember]
        public string company { get; set; } = "";

        [DataMember]
        public string companyInfo { get; set; } = "";

        [DataMember]
        public bool success { get; set; } = true;

        [DataMember]
        public string errorMessage { get; set; } = "";
    }
}
