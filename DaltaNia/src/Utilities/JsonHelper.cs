/*
 * Converts objects to and from JSON with DataContractJsonSerializer. Dates are written and read as
 * yyyy-MM-dd HH:mm:ss text instead of the serializer's default date form. Each call builds a new
 * serializer for the static type T.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DaltaNia.Utilities
{
    class JsonHelper
    {
        /// <summary>
        /// Serialises against typeof(T), so a derived object that is not part of the contract makes
        /// WriteObject throw. The stream is rewound to 0 first, because otherwise ReadToEnd would
        /// return an empty string.
        /// </summary>
        public static string ToJson<T>(T obj)
        {
            string jsonString = string.Empty;
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings
            {
                DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-dd HH:mm:ss")
            };
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T),settings);
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                ms.Position = 0;
                using (StreamReader sr = new StreamReader(ms))
                {
                    jsonString = sr.ReadToEnd();
                }
            }

            return jsonString;
        }

        /// <summary>
        /// Reads the input as UTF-8. A JSON null gives default(T), and malformed input throws from
        /// ReadObject.
        /// </summary>
        public static T ToObject<T>(string json)
        {
            T result = default(T);
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings
            {
                DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-dd HH:mm:ss")
            };
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T), settings);
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                object jsonObj = deserializer.ReadObject(ms);
                if (jsonObj is T)
                {
                    result = (T)jsonObj;
                }
            }
            return result;
        }
    }
}
