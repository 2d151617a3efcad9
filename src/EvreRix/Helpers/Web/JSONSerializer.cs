/*
 * Converts objects of TType to and from JSON text with DataContractJsonSerializer, using UTF-8
 * bytes in both directions.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EvreRix.Helpers.Web {
    public class JSONSerializer<TType> where TType : class {
        // Serializes an object.
        public static string Serialize(TType instance) {
            var serializer = new DataContractJsonSerializer(typeof(TType));

            using (var stream = new MemoryStream()) {
                serializer.WriteObject(stream, instance);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        // DeSerializes an object.
        public static TType Deserialize(string json) {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json))) {
                var serializer = new DataContractJsonSerializer(typeof(TType));
                // The as cast makes the result null when the parsed object is not a TType.
                return serializer.ReadObject(stream) as TType;
            }
        }
    }
}
