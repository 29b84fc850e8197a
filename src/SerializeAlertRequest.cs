/*
 * Wraps an indication request and a session in one data contract; the constructor creates both, so
 * a caller can fill in their values before serializing.
 */
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Windows.Forms; 

namespace NORLEVEL
{
    [DataContractAttribute]
    public class SerializeAlertRequest
    {
        [DataMemberAttribute]
        public IndicationRequest indication_req { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeAlertRequest()
        {
            session = new Session();
            indication_req = new IndicationRequest();
        }
    }
}
