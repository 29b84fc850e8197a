/*
 * Converts objects of type T to and from JSON with DataContractJsonSerializer, either through a
 * UTF-8 string or through a file on disk. Every method is static and builds a fresh serializer for
 * typeof(T), so no state is shared between calls, and T must be serializable as a data contract.
 * Results come back through the ref parameters rather than return values.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace NORLEVEL
{
    public abstract class JsonSerializable<T>
    {
        /// <summary>
        /// Writes the object into an in-memory stream, then decodes all of the buffered bytes as
        /// UTF-8 to produce the string assigned to jsonString.
        /// </summary>
        public static void Serialize(T serliazableObject, ref string jsonString )
        {
            using (var memoryStream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(memoryStream, serliazableObject);
                byte[] json = memoryStream.ToArray();
                jsonString = Encoding.UTF8.GetString(json, 0, json.Length);
            }
        }
        /// <summary>
        /// Encodes the string as UTF-8 bytes and reads one object back from them; the cast to T
        /// fails if the JSON describes some other type.
        /// </summary>
        public static void Deserialize(ref T deserliazableObject, string jsonString)
        {
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                deserliazableObject = (T)serializer.ReadObject(memoryStream);
            }
        }
        public static void FileSerialize(T serliazableObject, string filePath)
        {
            FileSecurity sec = new FileSecurity();
            FileSystemAccessRule f = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Modify, AccessControlType.Allow);
            sec.AddAccessRule(f);
            // Creates or truncates the file with an ACL that grants the world SID Modify rights,
            // so other accounts can rewrite it later; it is opened with no sharing and an 8-byte
            // buffer.
            using (FileStream fileStream = FileSystemAclExtensions.Create(new FileInfo(filePath), FileMode.Create, FileSystemRights.Modify, FileShare.None, 8, FileOptions.None, sec))
            { 
                var memoryStream = new MemoryStream();

                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(fileStream, serliazableObject);
                byte[] json = memoryStream.ToArray();
                fileStream.Write(json, 0, json.Length);
            }
                
            
        }
        /// <summary>
        /// When the file is absent, deserliazableObject keeps whatever value the caller passed in,
        /// so callers can preset a default; otherwise the whole file is read as one T while other
        /// readers are still allowed.
        /// </summary>
        public static void FileDeserialize(ref T deserliazableObject, string filePath)
        {
            if (File.Exists(filePath))
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

                    deserliazableObject = (T)serializer.ReadObject(fileStream);
                }
            }
        }
    }
}
