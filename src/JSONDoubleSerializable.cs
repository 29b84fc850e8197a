/*
 * Turns a JSON string into an object of a runtime-given type using DataContractJsonSerializer over
 * UTF-8 bytes; callers cast the result.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace NORLEVEL
{
    public class JSONDoubleSerializable
    {
        public static object ReadToObject(string json, Type t)
        {
            var deserializer = new DataContractJsonSerializer(t);

            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return deserializer.ReadObject(ms);
            }
        }
    }
}
