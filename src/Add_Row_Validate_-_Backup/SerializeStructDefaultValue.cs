using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace NORLEVEL
{
    [DataContract(Name = "session")]

    public class Session : JsonSerializable<Session>
    {
        [DataMember(EmitDefaultValue = true)]
        public string UniqueID;

    }

    /////FOR BOOTTEXTIMAGE:
    [DataContract]
    public class SerializeBootToImageRequest : JsonSerializable<SerializeBootToImageRequest>
    {
        [DataMember(EmitDefaultValue = false)]
        public Session session = new Session();

        [DataMember(EmitDefaultValue = false)]
        public BootToImage boottoimage_req = new BootToImage();

    }

    [DataContract()]
    public class BootToImage : JsonSerializable<BootToImage>
    {
        [DataMember(EmitDefaultValue = false)]
        public int TargetID;

        [DataMember(EmitDefaultValue = false)]
        public string RedirectionUSBUri;
    }

    [DataContract]
    public class DeserializeRestErrorBootTextImageStrings : JsonSerializable<DeserializeRestErrorBootTextImageStrings>
    {
        [DataMember()]
        public string error;

        [DataMember()]
        public string btiConfig;
    }
}
