/*
 * Data-contract credentials body with login, pass and scope; scope is an empty string unless set.
 * SignInRequest sends it as its value.
 */
using System.Runtime.Serialization;
using SharedSources;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    internal class PersonSignInRequest
    {

        [DataMember]
        public string login { get; set; }

        [DataMember]
        public string pass { get; set; }

        [DataMember]
        public string scope { get; set; } = "";
    }
}
