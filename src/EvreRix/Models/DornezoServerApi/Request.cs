/*
 * Abstract data-contract base for server commands. cmd names the command, and each subclass adds
 * its own typed value.
 */
using System.Runtime.Serialization;
using SharedSources;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    public abstract class Request
    {
        /// <summary>
        /// Название команды
        /// </summary>
        [DataMember]
        public string cmd { get; set; } = "";
    }
}
