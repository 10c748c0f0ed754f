/*
 * Converts between objects and JSON text with DataContractJsonSerializer, using the static type T
 * as the contract root and UTF-8 for text. Unlike SerializeUtil, exceptions propagate to the
 * caller. Null members are written unless their contracts say otherwise.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public class JsonHelper
    {
        public static string JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, t);
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            // ToArray has already copied the bytes, so closing the stream here does not affect the
            // returned string.
            ms.Close();
            return jsonString;
        }

        public static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            // A null jsonString throws from GetBytes before any parsing starts.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            T obj = (T)ser.ReadObject(ms);
            return obj;
        }

        public static T JsonDeserialize<T>(Stream stream)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            // Reading starts at the stream's current position, and the stream is not closed here;
            // the caller still owns it.
            T obj = (T)ser.ReadObject(stream);
            return obj;
        }
    }
}
