/*
 * Sign-in command that takes cmd from Request and carries PersonSignInRequest credentials as its
 * value.
 */
using System.Runtime.Serialization;
using SharedSources;
using EvreRix.Models.DornezoServerApi;

namespace EvreRix.Models.SignIn
{
    [DataContract]
    internal class SignInRequest : Request
    {
        [DataMember]
        public PersonSignInRequest value { get; set; }
    }
}
