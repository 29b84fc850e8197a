/*
 * Defines the plain data types that carry settings, requests and replies between the UI and its
 * backing service, with no logic beyond constructor defaults. Request payloads such as
 * PowerRequest, BootConfigRequest or DASHDiscoveryRequest sit beside a Session inside a
 * [DataContract] wrapper. Each wrapper's constructor creates both members, and its property names
 * become the keys when it is serialized. Reply types such as Groups, Session and Targets inherit a
 * WinError slot from JsonOutputClass. The only shared state is the static
 * SelfSignedCert.CertStatus.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace NORLEVEL
{
    #region Group Power Info
    /// <summary>
    /// Power record for one group: the group id and a LastUpdate stamp held as an unsigned int,
    /// with no unit set by this code.
    /// </summary>
    public class GroupPowerInfo
    {
        #region public variables

        public int GroupID { get; set; }
        public uint LastUpdate { get; set; }

        #endregion
        #region Constructor
        public GroupPowerInfo() { }
        #endregion

    }  
    #endregion

    #region TargetPowerResponse
    /// <summary>
    /// Reports one target's last power state as text, keyed by a signed 32-bit TargetID.
    /// </summary>
    public class TargetPowerResponse
    {
        #region public variables

        public Int32 TargetID { get; set; }
        public string LastPowerState { get; set; }

        #endregion
        #region Constructor
        public TargetPowerResponse() { }
        #endregion
    }
    #endregion

    #region themetype class
    /// <summary>
    /// Theme entry whose Id and Name properties read and write their backing fields directly, with
    /// no checks.
    /// </summary>
    public class Themetype
    {
        #region public variables
         /// <summary>
         /// Public, so callers may write the field or the property; both change the same storage.
         /// </summary>
         public int _id;
        public int Id

        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                
            }
        }
        #endregion
    }
    #endregion

    #region CustomUI_Settings Class
    /// <summary>
    /// UI preferences whose starting values come from the constructor rather than from property
    /// initializers.
    /// </summary>
    public class CustomUI_Settings
    {
        public CustomUI_Settings()
        {
            BootConfigAdvanced = false;
            // The value is copied from Global when the object is built, so a later change there
            // does not reach existing settings objects.
            SelectedGroupID = Global.DASH_SYSTEM_GROUPID;
            // Starts at 7, and nothing here gives the number a meaning, so read the filtering code
            // before changing it.
            SeverityFilter = 7;
            SourceFilter = string.Empty; // Default to all event sources
        }

        public bool BootConfigAdvanced { get; set; }
        public int SelectedGroupID { get; set; }
        public int SeverityFilter { get; set; }
        public string SourceFilter { get; set; }
    }
    #endregion

    #region ADDomain Class
    /// <summary>
    /// Holds a domain flag and a domain name; nothing links them, so a name can be set while the
    /// flag is false.
    /// </summary>
    public class ADDomain
    {
        public bool DomainEnabled { get; set; }
        public string DomainName { get; set; }
    }
    #endregion

    #region Groups
    /// <summary>
    /// A group's id and name. Through JsonOutputClass it also carries a WinError, so one reply type
    /// can hold either a group or an error.
    /// </summary>
    public class Groups : JsonOutputClass
    {
        public int GroupID { get; set; }
        public string GroupName { get; set; }
    }
    #endregion

    #region SerializeGetGroupInfoData & Session
    /// <summary>
    /// Pairs a Session with a Groups for a group-info request. Under [DataContract] rules only the
    /// two [DataMember] properties are serialized.
    /// </summary>
    [DataContract]
    public class SerializeGetGroupInfoData
    {
        /// <summary>
        /// The attribute has no Name, so the member name is used as the key and "session" and
        /// "group" appear as written; renaming a property changes the wire format.
        /// </summary>
        [DataMember]
        public Session session { get; set; }

        [DataMember]
        public Groups group { get; set; }
        
        /// <summary>
        /// Creates both members so a freshly built wrapper has no null parts. A DataContract
        /// serializer skips constructors when it reads, so a deserialized wrapper holds only what
        /// the payload supplied.
        /// </summary>
        public SerializeGetGroupInfoData() 
        {
            session = new Session();
            group = new Groups();
        }
    }

    #region Sessions Info

    /// <summary>
    /// Identifies the calling client by address, host, user, application string and UniqueID, plus
    /// an AMC-configured flag. Each Serialize* wrapper in this file includes one.
    /// </summary>
    public class Session : JsonOutputClass
    {
        public string IPAddress { get; set; }
        public string Hostname { get; set; }
        public string Username { get; set; }
        public string ApplicationString { get; set; }
        public string UniqueID { get; set; }
        public bool AMCConfigured { get; set; }
    }
    #endregion
    #region JsonOutputClass

    /// <summary>
    /// Abstract base that adds a single WinError property, so reply types can report an error
    /// beside their data. It has no constructor, so error starts null.
    /// </summary>
    public abstract class JsonOutputClass
    {
        public WinError error { get; set; }
    }
    #endregion

    #region ExceptionError

    /// <summary>
    /// Standalone error reply holding a WinError. It derives from
    /// JsonSerializable&lt;ExceptionError&gt; and not from JsonOutputClass.
    /// </summary>
    public class ExceptionError : JsonSerializable<ExceptionError>
    {
        /// <summary>
        /// Builds the WinError up front, so error is non-null on a new instance, unlike the
        /// JsonOutputClass types.
        /// </summary>
        public ExceptionError()
        {
            error=new WinError();
        }
        public WinError error { get; set; }

    }
    #endregion

    #region WinError

    /// <summary>
    /// An error code and its message. Neither has a default, so a new instance holds 0 and null.
    /// </summary>
    public class WinError
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
    #endregion

    #region SerializeGetTargetInfoData
    /// <summary>
    /// Same pattern as the group wrapper: target and session are serialized under their own
    /// lower-case names.
    /// </summary>
    [DataContract]
    public class SerializeGetTargetInfoData
    {
        [DataMember]
        public Targets target { get; set; }

        [DataMember]
        public Session session { get; set; }

        /// <summary>
        /// Builds both members so a new wrapper serializes a default-valued target and session
        /// rather than nulls.
        /// </summary>
        public SerializeGetTargetInfoData() 
        {
            target = new Targets();
            session = new Session();
        }
    }
    #endregion

    #region SessionUniqueID
    /// <summary>
    /// Holds only a session's UniqueID, separate from the full Session type.
    /// </summary>
    public class SessionUniqueID
    {
        public string UniqueID { get; set; }
    }
    #endregion

    #region GroupID
    public class GroupId
    {
        public int GroupID { get; set; }
    }
    #endregion

    #region Targets
    /// <summary>
    /// Full record of one managed target. It has its own ErrorMessage and ErrorStatus beside the
    /// inherited error, so check which one a given reply fills.
    /// </summary>
    public class Targets : JsonOutputClass
    {
        public string  ErrorMessage { get; set; }
        public int AuthID { get; set; }
        public string Chassis { get; set; }
        public string Processor { get; set; }
        public int ErrorStatus { get; set; }
        public int SerialNo { get; set; }
        public int TargetID { get; set; }
        public string DASHPort { get; set; }
        public string DNSName { get; set; }
        public string IP4Address { get; set; }
        public string IP6Address { get; set; }
        public string GUID { get; set; }
        public string LastPowerState { get; set; }
        public string OperatingSystem { get; set; }
        public string LastOSState { get; set; }
        public string MACAddress { get; set; }
        public string TotalMemory { get; set; }
        public string IsRowChecked { get; set; }
    }
    #endregion

    #region TargetAuthenticationInfo
    /// <summary>
    /// Connection details for one target. DASHPort is text while Port is an int, and the scheme and
    /// transport use the Authentication and Transport types.
    /// </summary>
    public class TargetAuthenticationInfo
    {
        public string DASHPort { get; set; }        
        public string ErrorMessage { get; set; }
        public string LastOSState { get; set; }
        public int Port { get; set; }
        public Authentication Scheme { get; set; }
        public Transport Transport { get; set; }
        public string Username { get; set; }
        public string MACAddress { get; set; }
    }
    #endregion

    #region ActivtyLogRequest

    /// <summary>
    /// Input for an activity-log fetch: a starting LogID, a cap on rows, a severity and a source
    /// system.
    /// </summary>
    public class ActivtyLogRequest
    {
        public int ActivityLogStartLogID { get; set; }
        public int ActivityLogMaxRows { get; set; }
        public int Severity { get; set; }
        public string SourceSystem { get; set; }
    }
    #endregion 

    #region ActivtyLogResponse

    /// <summary>
    /// One activity-log row. Severity is typed Event rather than int, and TimeCreated is kept as
    /// text.
    /// </summary>
    public class ActivtyLogResponse
    {
        public int LogID { get; set; }
        public Event Severity { get; set; }
        public string TimeCreated { get; set; }
        public string SourceSystem { get; set; }
        public string Component { get; set; }
        public string Description { get; set; }
    }
    #endregion

    #region Text Redirection Request

    /// <summary>
    /// Asks for a text-redirection action on one instance of one target, and both ids are unsigned.
    /// </summary>
    public class TextRedirectionRequest
    {
        public uint TargetID { get; set; }
        public uint RedirectionInstance { get; set; }
        public Redirection_Action RedirectionAction { get; set; }
    }
    #endregion
    #region TextRedirectionEmumerate

    /// <summary>
    /// One text-redirection service point as listed by the target, with both a numeric status code
    /// and its text.
    /// </summary>
    public class TextRedirectionEmumerate
    {
        public int RedirectionInstance { get; set; }
        public string RedirectionSAPName { get; set; }
        public string RedirectionProtocol { get; set; }
        public int RedirectionPort { get; set; }
        public int RedirectionStatusCode { get; set; }
        public string RedirectionStatus { get; set; }
        public string RedirectionOtherTypeDescription { get; set; }

    }
    #endregion

    #region TextRedirectionConnect
    /// <summary>
    /// Everything needed to open a text-redirection session: protocol, port, credentials and host.
    /// </summary>
    public class TextRedirectionConnect
    {
        public string RedirectionProtocol { get; set; }
        public uint RedirectionPort { get; set; }
        public string RedirectionUser { get; set; }
        public string RedirectionPassword { get; set; }
        public string Hostname { get; set; }
        public string RedirectionOtherTypeDescription { get; set; }
    }
    #endregion

    #region USBRedirectionRequest
    /// <summary>
    /// Mixes one property with three public fields. A serializer that reads public fields takes all
    /// four, but code that reflects over properties alone sees only RedirectionAction.
    /// </summary>
    public class USBRedirectionRequest
    {
        public Redirection_Action RedirectionAction { get; set; }
        public int TargetID;
        public uint RedirectionInstance;
        public string RedirectionUSBUri;
    }
    #endregion

    #region USBRedirectionEmumerate

    /// <summary>
    /// Plain public fields, and every value is text except RedirectionInstance.
    /// </summary>
    public class USBRedirectionEmumerate
    {
        public uint RedirectionInstance;
        public string RedirectionSAPName;
        public string RedirectionUSBUri;
        public string EnabledState;
        public string ConnectionMode;
        public string ElementName;
    }
    #endregion

    #region USBRequestGroup
    /// <summary>
    /// Group-wide form of USBRedirectionRequest: a GroupID takes the place of the TargetID and
    /// instance.
    /// </summary>
    public class USBRequestGroup
    {
        public uint GroupID { get; set; }
        public Redirection_Action RedirectionAction { get; set; }
        public string RedirectionUSBUri { get; set; }
    }
    #endregion

    #region BootConfigRequest
    /// <summary>
    /// Fields for every boot action sit side by side here, and BootConfigAction picks the
    /// operation.
    /// </summary>
    public class BootConfigRequest
    {
        /// <summary>
        /// Numbered from 1, so a new request holds 0 in BootConfigAction, which matches no member
        /// until it is set.
        /// </summary>
        public enum BootConfig_Action
        {
            Enumerate = 1,
            SetDefault = 2, 
            SetNext = 3,   
            Delete = 4,    
            ChangeBootOrder = 5,
            ChangeConfiguration = 6
        }
        public uint TargetID { get; set; }
        public BootConfig_Action BootConfigAction { get; set; }
        public uint BootConfigInstance { get; set; }
        /// <summary>
        /// New boot order as an array of device strings. The class has no constructor, so this is
        /// null until assigned.
        /// </summary>
        public string[] BootDevicesNewOrder { get; set; }
        public bool BootConfigIsDefault { get; set; }
        public bool BootConfigIsCurrent { get; set; }
        public int BootConfigIsNext { get; set; }
    }
    #endregion

    #region BootConfigEmumerate
    /// <summary>
    /// One boot configuration as listed, with its instance, name, default, current and next
    /// markers, and its device array.
    /// </summary>
    public class BootConfigEmumerate
    {
        public uint BootConfigInstance { get; set; }
        public string BootConfigName { get; set; }
        public bool BootConfigIsDefault { get; set; }
        public bool BootConfigIsCurrent { get; set; }
        public int BootConfigIsNext { get; set; }
        public string[] BootDevices { get; set; }
    }
    #endregion

    #region IndicationEnumerate
    /// <summary>
    /// The indication filters a target offers, beside those it is subscribed to, plus the
    /// notification scheme and URI.
    /// </summary>
    public class IndicationEnumerate
    {
        public string[] FilterCollection { get; set; }     
        public string[] FiltersSubscribed { get; set; }   
        public string Scheme { get; set; }
        public string NotificationURI { get; set; }
    }
    #endregion

    #region IndicationRequest
    /// <summary>
    /// Indication request for one target, carrying an action and a FilterList array.
    /// </summary>
    public class IndicationRequest
    {
        /// <summary>
        /// Also numbered from 1, so an unset action is 0 and names no member.
        /// </summary>
        public enum Indication_Action
        {
            Enumerate = 1,
            Subscribe = 2,
            Unsubscribe = 3,
            UpdateHTTP = 4,
            UpdateHTTPS = 5
        }
        public int TargetID { get; set; }
        public Indication_Action IndicationAction { get; set; }
        public string[] FilterList { get; set; }       
    }
    #endregion

    #region InventoryRequest
    /// <summary>
    /// Names one target through a public int field. It is also reused as the target member of
    /// SerializeSupportedPowerProfilesData.
    /// </summary>
    public class InventoryRequest
    {
        public int TargetID;
    }
    #endregion

    #region DASHDiscoveryRequest
    /// <summary>
    /// Discovery request in one of three modes. The constructor picks SingleHost and sets every
    /// string to empty, so no field is null or 0 on a new request.
    /// </summary>
    public class DASHDiscoveryRequest
    {
        public enum Discoverytype
        {
            SingleHost = 1,
            IPRange = 2,
            Domain = 3
        }
        public DASHDiscoveryRequest()
        {
            DiscoveryType = DASHDiscoveryRequest.Discoverytype.SingleHost;
            SingleHost = string.Empty;
            IPStartRange = string.Empty;
            IPEndRange = string.Empty;
            DomainName = string.Empty;
        }

        public DASHDiscoveryRequest.Discoverytype DiscoveryType { get; set; }
        public string SingleHost { get; set; }
        public string IPStartRange { get; set; }
        public string IPEndRange { get; set; }
        public string DomainName { get; set; }
    }
    #endregion 

    #region DASHDiscoveryResponse

    /// <summary>
    /// Result of probing one host: whether it is DASH capable, its port and versions, and the
    /// security profiles it reports.
    /// </summary>
    public class DASHDiscoveryResponse
    {
        public bool DASHCapable { get; set; }
        public string DASHPort { get; set; }
        public string DASHVersion { get; set; }
        public string Hostname { get; set; }
        public string ProductVendor { get; set; }
        public string ProductVersion { get; set; }
        public string ProtocolVersion { get; set; }
        public string[] SecurityProfiles { get; set; }
    }

    #endregion
    #region ACM Client Setting Keys

    /// <summary>
    /// Client settings for the ACMS link. The constructor leaves it disabled, with empty paths and
    /// the ports kept as strings.
    /// </summary>
    public class ACMSSettings
    {
        public ACMSSettings()
        {
            Enable = false;
            ServerName = string.Empty;
            // 443 is the standard HTTPS port. Both ports are stored as text, not numbers.
            Port = "443";
            LocalPort = "1080";
            CaPath = string.Empty;
            CertPath = string.Empty;
            KeyPath = string.Empty;
        }
        public bool Enable { get; set; }
        public string ServerName { get; set; }
        public string Port { get; set; }
        public string LocalPort { get; set; }
        public string CaPath { get; set; }
        public string CertPath { get; set; }
        public string KeyPath { get; set; }
    }

    #endregion 
    #region AuthenticationList

    /// <summary>
    /// One stored credential with its port, priority, scheme and transport.
    /// </summary>
    public class AuthenticationList
    {
        /// <summary>
        /// Only Username, Password and Identifier get empty strings. SchemeString is left null, and
        /// Port and Priority start at 0.
        /// </summary>
        public AuthenticationList()
        {
            Username = string.Empty;
            Password = string.Empty;
            Identifier = string.Empty;
        }
        public string Password { get; set; }
        public int Port { get; set; }
        public int Priority { get; set; }
        public Authentication Scheme { get; set; }
        public Transport Transport { get; set; }
        public string Username { get; set; }
        public string SchemeString { get; set; }
        public string Identifier { get; set; }

    }

    /// <summary>
    /// Editing form of AuthenticationList that adds a confirmation password and a changed-flag per
    /// editable field.
    /// </summary>
    public class AuthenticationList_ConfirmPassword: AuthenticationList
    {
        /// <summary>
        /// Clears the confirmation text and five flags. SevernameChanged and
        /// EnableCloudStatusChanged are not listed, but as bool properties they start false anyway.
        /// </summary>
        public AuthenticationList_ConfirmPassword()
        {
            ConfirmPassword = string.Empty;
            UsernameChanged = false;
            PasswordChanged = false;
            ConfirmPasswordChanged = false;
            AuthIdentifierChanged = false;
            CertificateChanged = false;
        }
        public string ConfirmPassword { get; set; }
        public bool UsernameChanged { get; set; }
        public bool PasswordChanged { get; set; }
        public bool ConfirmPasswordChanged { get; set; }
        public bool AuthIdentifierChanged { get; set; }
        public bool CertificateChanged { get; set; }
        public bool SevernameChanged { get; set; }
        public bool EnableCloudStatusChanged { get; set; }

    }
    #endregion

    #region SelfSignedCert

    /// <summary>
    /// Static, so one value is shared across the whole process and needs no instance.
    /// </summary>
    public class SelfSignedCert
    {
        /// <summary>
        /// Status for self signed certificate
        /// </summary>
        public static bool CertStatus { get; set; }
    }

    #endregion

    #region SettingClass

    /// <summary>
    /// Snapshot of application settings. AuthenticationList and acmsSettings have no default, so
    /// they stay null until assigned.
    /// </summary>
    public class SettingClass
    {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string HttpPort{ get; set; }
        public string HttpsPort { get; set; }
        public Transport DefaultTransport { get; set; }
        public bool DomainEnabled { get; set; }
        public string DomainName { get; set; }
        public bool AuthenticationListChanged { get; set; }
        public List<AuthenticationList> AuthenticationList { get; set; }
        public ACMSSettings acmsSettings { get; set; }
        public bool IgnoreCertificate { get; set; }
        public bool Servername { get; set; }
        public bool EnableCloudService { get; set; }
    }

    #endregion

    #region DomainAccount

    /// <summary>
    /// Username and password for a domain account.
    /// </summary>
    public class DomainAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
    #endregion

    #region StorageDBData

    /// <summary>
    /// One inventory key/value pair, both held as text.
    /// </summary>
    public class InventoryDBData
    {
        public string Key;
        public string Value;
    }
    #endregion 

    #region InventoryItem

    /// <summary>
    /// A titled group of inventory pairs.
    /// </summary>
    public class InventoryItem
    {
        public string Header { get; set; }
        /// <summary>
        /// Public field with no initializer, so it is null until a list is assigned.
        /// </summary>
        public List<InventoryDBData> KeyValuePair;
    }
    #endregion

    #region SupportedPowerState

    /// <summary>
    /// A power state the target supports, with a numeric Value, display Text and a Description.
    /// </summary>
    public class SupportedPowerState
    {
        public int Value{get;set;}
        public string Text { get; set; }
        public string Description{get;set;}
    }
    #endregion

    #region PowerRequest

    /// <summary>
    /// Power request for one target, carrying both an action string and an unsigned state number.
    /// </summary>
    public class PowerRequest
    {
        public uint TargetID { get; set; }
        public string PowerAction { get; set; }
        public uint setPowerState { get; set; }
    }
    #endregion 

    #region SerializePowerReqData

    /// <summary>
    /// Wraps a PowerRequest under the key "power_req", together with the session.
    /// </summary>
    [DataContract]
    public class SerializePowerReqData
    {
        [DataMember]
        public PowerRequest power_req { get; set; }

        [DataMember]
        public Session session { get; set; }

        public SerializePowerReqData()
        {
            power_req = new PowerRequest();
            session = new Session();
        }
    }
    #endregion  

    #region PowerRequestGroup

    /// <summary>
    /// Group form of a power request: a GroupID and the state to set, with no action string.
    /// </summary>
    public class PowerRequestGroup
    {
        public uint GroupID { get; set; }
        public uint setPowerState { get; set; }
    }
    #endregion 

    #region SerializePowerReqGroupData

    /// <summary>
    /// Group power wrapper, whose keys are "power_req_g" and "session".
    /// </summary>
    [DataContract]
    public class SerializePowerReqGroupData
    {
        [DataMember]
        public PowerRequestGroup power_req_g { get; set; }

        [DataMember]
        public Session session { get; set; }

        public SerializePowerReqGroupData()
        {
            power_req_g = new PowerRequestGroup();
            session = new Session();
        }
    }

    #endregion

    #region PowerResponse

    /// <summary>
    /// A power state given both as a number and as text.
    /// </summary>
    public class PowerResponse
    {
        public int PowerStateValue { get; set; }
        public string PowerState { get; set; }
    }
    #endregion 

    #region SerializeSupportedPowerProfilesData
    /// <summary>
    /// Supported-power-profiles wrapper that reuses InventoryRequest as its "target", so only a
    /// TargetID goes out.
    /// </summary>
    [DataContract]
    public class SerializeSupportedPowerProfilesData
    {
        [DataMember]
        public InventoryRequest target { get; set; }

        [DataMember]
        public Session session { get; set; }

        public SerializeSupportedPowerProfilesData()
        {
            target = new InventoryRequest();
            session = new Session();
        }
    }
    #endregion

    #region SerializeActivityLogData
    /// <summary>
    /// Activity-log wrapper, with the request under the key "activity_log_req".
    /// </summary>
    [DataContract]
    public class SerializeActivityLogData
    {
        [DataMember]
        public ActivtyLogRequest activity_log_req { get; set; }

        [DataMember]
        public Session session { get; set; }
        public SerializeActivityLogData()
        {
            activity_log_req = new ActivtyLogRequest();
            session = new Session();
        }
    }
    #endregion 

    #region SerializeDiscoveryRequest

    /// <summary>
    /// Discovery wrapper. Because it nests a new DASHDiscoveryRequest, that type's constructor
    /// defaults also apply to a freshly built wrapper.
    /// </summary>
    [DataContract]
    public class SerializeDiscoveryRequest
    {
        /// <summary>
        /// This spelling is the JSON key, so renaming the property changes the wire name.
        /// </summary>
        [DataMember]
        public DASHDiscoveryRequest disocvery_req { get; set; }

        [DataMember]
        public Session session { get; set; }

        public SerializeDiscoveryRequest()
        {
            disocvery_req = new DASHDiscoveryRequest();
            session = new Session();
        }
    }

    #endregion

    #region ActionOnGroup

    /// <summary>
    /// Action on a group: its id, its name and the action as text.
    /// </summary>
    public class ActionOnGroup
    {
        public int GroupID;
        public string GroupName;
        public string GroupAction;
    }
    #endregion

    #region ActionOnTarget
    /// <summary>
    /// One action applied to a list of targets within one group, with TargetID holding a list
    /// despite its singular name.
    /// </summary>
    public class ActionOnTarget
    {
        public List<Int32> TargetID;
        public int GroupID;
        public string TargetAction;
    }
    #endregion

    #region SerializeSettingsRequest

    /// <summary>
    /// Settings wrapper that puts a KeyValue under "key" beside the session.
    /// </summary>
    [DataContract]
    public class SerializeSettingsRequest
    {
        [DataMember]
        public KeyValue key { get; set; }
        [DataMember]
        public Session session { get; set; }
        public SerializeSettingsRequest()
        {
            key = new KeyValue();
            session = new Session();
        }
    }
    #endregion

    #region SerializeBootconfigRequest
    /// <summary>
    /// Boot-config wrapper, with the request under "boot_config".
    /// </summary>
    [DataContract]
    public class SerializeBootconfigRequest
    {
        [DataMember]
        public BootConfigRequest boot_config { get; set; }

        [DataMember]
        public Session session { get; set; }

        public SerializeBootconfigRequest() 
        {
            session = new Session();
            boot_config = new BootConfigRequest();
        }
    }
    #endregion

    #region SerializeTextRedirectionRequest    
    /// <summary>
    /// Text-redirection wrapper, with the request under "text_redirection_request".
    /// </summary>
    [DataContract]
    public class SerializeTextRedirectionRequest
    {
        [DataMember]
        public TextRedirectionRequest text_redirection_request { get; set; }

        [DataMember]
        public Session session { get; set; }
        public SerializeTextRedirectionRequest()
        {
            session = new Session();
            text_redirection_request = new TextRedirectionRequest();
        }
    }
    #endregion

    #region SerializeUSBRedirectionRequest
    /// <summary>
    /// USB redirection wrapper, whose key keeps the casing "USB_redirection_request".
    /// </summary>
    [DataContract]
    public class SerializeUSBRedirectionRequest
    {
        [DataMember]
        public USBRedirectionRequest USB_redirection_request { get; set; }

        [DataMember]
        public Session session { get; set; }

        public SerializeUSBRedirectionRequest()
        {
            session = new Session();
            USB_redirection_request = new USBRedirectionRequest();
        }
    }
    #endregion

    #region SerializeUSBRedirectionGroupRequest
    /// <summary>
    /// Group USB wrapper, with the request under "USB_group_redirection".
    /// </summary>
    [DataContract]
    public class SerializeUSBRedirectionGroupRequest
    {
        [DataMember]
        public USBRequestGroup USB_group_redirection { get; set; }

        [DataMember]
        public Session session { get; set; }
        public SerializeUSBRedirectionGroupRequest()
        {
            session = new Session();
            USB_group_redirection = new USBRequestGroup();
        }
    }
    #endregion

    #region AMCConf

    /// <summary>
    /// Where the AMC service runs and which ports it uses.
    /// </summary>
    public class AMCConf
    {
        /// <summary>
        /// Defaults point at localhost and give web, alert and HTTPS alert traffic three distinct
        /// port numbers.
        /// </summary>
        public AMCConf()
        {
            AMCService = "localhost";
            WebPort = 3274;
            AlertPort = 3275;
            AlertPortHTTPS = 3277;
        }
        public string AMCService { get; set; }
        public int WebPort { get; set; }
        public int AlertPort { get; set; }
        public int AlertPortHTTPS { get; set; }
    }

    #endregion
    #endregion
}
