/*
 * Defines data contract shapes for JSON requests and responses: request wrappers that pair one
 * payload with a Session, payload and result types, and response shapes. Types marked DataContract
 * expose only their DataMember properties to the data contract serializers. No DataMember sets a
 * Name, so each property name is the JSON key exactly as written, and renaming one changes the
 * wire format. Request wrappers build both members in their constructors so callers can set nested
 * values at once. DeserializeRestData gathers every response member in one type, while the
 * DeserializeRestError classes hold an error with one payload, either as strings or as typed
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace NORLEVEL
{
    //Create Classes for Requests coming from UI
    [DataContractAttribute]
    public class SerializeInventoryRequest
    {
        /// <summary>
        /// Serialized under the key target; SerializeSytemHealthRequest uses the same key and type,
        /// so both give the same JSON shape.
        /// </summary>
        [DataMemberAttribute]
        public InventoryRequest target { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        /// <summary>
        /// Creating both members here means a new wrapper serializes with target and session
        /// objects rather than nulls. The data contract serializers do not run this constructor
        /// when reading JSON, so a deserialized instance keeps only what the input held.
        /// </summary>
        public SerializeInventoryRequest()
        {
            target = new InventoryRequest();
            session = new Session();
        }
    }

    /// <summary>
    /// Pairs a GroupPowerInfo, under group_power, with the session; the same type is read back
    /// through DeserializeRestData.group_power.
    /// </summary>
    [DataContractAttribute]
    public class SerializeGroupPowerRequest
    {
        [DataMemberAttribute]
        public GroupPowerInfo group_power { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeGroupPowerRequest()
        {
            group_power = new GroupPowerInfo();
            session = new Session();
        }
    }

    /// <summary>
    /// Wraps an ActionOnTarget under the key target_action; the group form further down uses
    /// group_action with ActionOnGroup.
    /// </summary>
    [DataContractAttribute]
    public class SerializeTargetActionRequest
    {
        [DataMemberAttribute]
        public ActionOnTarget target_action { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeTargetActionRequest()
        {
            target_action = new ActionOnTarget();
            session = new Session();
        }
    }

    /// <summary>
    /// Sends an InventoryRequest under target_info, so its payload type matches
    /// SerializeInventoryRequest while the JSON key differs.
    /// </summary>
    [DataContractAttribute]
    public class SerializeTargetSettingsData
    {
        [DataMemberAttribute]
        public InventoryRequest target_info { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeTargetSettingsData()
        {
            target_info = new InventoryRequest();
            session = new Session();
        }
    }

    /// <summary>
    /// Group counterpart of SerializeTargetActionRequest: same layout, with an ActionOnGroup under
    /// group_action.
    /// </summary>
    [DataContractAttribute]
    public class SerializeGroupActionRequest
    {
        [DataMemberAttribute]
        public ActionOnGroup group_action { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeGroupActionRequest()
        {
            group_action = new ActionOnGroup();
            session = new Session();
        }
    }

    /// <summary>
    /// Wraps a GroupId under the key group, the same key that DeserializeRestData reads as an array
    /// of Groups.
    /// </summary>
    [DataContractAttribute]
    public class SerializeGroupInfoRequest
    {
        [DataMemberAttribute]
        public GroupId group { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeGroupInfoRequest()
        {
            group = new GroupId();
            session = new Session();
        }
    }

    /// <summary>
    /// Sends a DomainAccount under domain_account next to the session; both objects exist as soon
    /// as the wrapper is created.
    /// </summary>
    [DataContractAttribute]
    public class SerializeDomainAccountRequest
    {
        [DataMemberAttribute]
        public DomainAccount domain_account { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeDomainAccountRequest()
        {
            domain_account = new DomainAccount();
            session = new Session();
        }
    }

    /// <summary>
    /// Sends a SettingClass under settings; DeserializeRestData and DeserializeRestErrorSettings
    /// read the same key and type back.
    /// </summary>
    [DataContractAttribute]
    public class SerializeSetSettingsRequest
    {
        [DataMemberAttribute]
        public SettingClass settings { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeSetSettingsRequest()
        {
            settings = new SettingClass();
            session = new Session();
        }
    }

    /// <summary>
    /// Identical in members and JSON keys to SerializeInventoryRequest; the two differ only in the
    /// .NET type name, which does not show in the written object.
    /// </summary>
    [DataContractAttribute]
    
    public class SerializeSytemHealthRequest
    {
        [DataMemberAttribute]
        public InventoryRequest target { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeSytemHealthRequest()
        {
            target = new InventoryRequest();
            session = new Session();
        }
    }

    /// <summary>
    /// The constructor creates the CDeployImageList but not the list inside it, so DeployImageList
    /// stays null until a caller assigns one.
    /// </summary>
    [DataContractAttribute]
    public class SerializeSetDeployImageRequest
    {
        [DataMemberAttribute]
        public CDeployImageList set_deployimages_req { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeSetDeployImageRequest()
        {
            set_deployimages_req = new CDeployImageList();
            session = new Session();
        }
    }

    /// <summary>
    /// One firmware instance as listed in DeserializeRestData.fwinstances; FirmwareUpgradeTarget
    /// and FirmwareUpgradeCollection each carry a member with the same name, InstanceNum.
    /// </summary>
    [DataContractAttribute]
    public class FirmwareUpgradeEnumerate
    {
        [DataMemberAttribute]
        public int InstanceNum { get; set; }
        [DataMemberAttribute]
        public string SoftwareIdentity { get; set; }
        [DataMemberAttribute]
        public string FWVersion { get; set; }
    }
    /// <summary>
    /// Result read from DeserializeRestData.KVM_start or DeserializeRestErrorKVMStart; if
    /// RedirectionPort is absent from the JSON, it stays 0.
    /// </summary>
    [DataContractAttribute]
    public class KVMRedirectionStart
    {
        [DataMemberAttribute]
        public string IP4Address { get; set; }
        [DataMemberAttribute]
        public int RedirectionPort { get; set; }
        [DataMemberAttribute]
        public string RedirectionProtocol { get; set; }
    }
    /// <summary>
    /// One entry of DeserializeRestData.KVM_instances; RedirectionInstance is an int here, while
    /// KVMRedirectionRequest sends its RedirectionInstance as a uint.
    /// </summary>
    [DataContractAttribute]
    public class KVMRedirectionEmumerate
    {
        [DataMemberAttribute]
        public string RedirectionName { get; set; }
        [DataMemberAttribute]
        public int RedirectionInstance { get; set; }
        [DataMemberAttribute]
        public string RedirectionSAPName { get; set; }
        [DataMemberAttribute]
        public string RedirectionProtocol { get; set; }
        [DataMemberAttribute]
        public int MaxCurrentEnabledSAPs { get; set; }
        [DataMemberAttribute]
        public string SharingMode { get; set; }
        [DataMemberAttribute]
        public string RedirectionStatus { get; set; }
    };

    /// <summary>
    /// Used in both directions: inside CDeployImageList for a set request and as the images array
    /// in DeserializeRestData. IsSelectedImage is a bool, so an absent key reads as false.
    /// </summary>
    [DataContractAttribute]
    public class DeployImage
    {
        [DataMemberAttribute]
        public string ImageName { get; set; }
        [DataMemberAttribute]
        public string ImageURL { get; set; }
        [DataMemberAttribute]
        public int ImageType { get; set; }
        [DataMemberAttribute]
        public Boolean IsSelectedImage { get; set; }
        [DataMemberAttribute]
        public string SaveOrDeleteImg { get; set; }
        [DataMemberAttribute]
        public string ImageFileName { get; set; }
        [DataMemberAttribute]
        public int GridIndex { get; set; }
    }
    
    /// <summary>
    /// Carries no DataContract attribute, so the data contract serializers treat it as a plain type
    /// and write each public read-write property, here only DeployImageList. A list left null is
    /// written as null.
    /// </summary>
    public class CDeployImageList
    {
        public List<DeployImage> DeployImageList { get; set; }
    }

    /// <summary>
    /// Sends a TargetConfig under bticonfig_req; SerializeRecordLogRequest uses the same key and
    /// type.
    /// </summary>
    [DataContractAttribute]
    public class SerializeTargetConfigRequest
    {
        [DataMemberAttribute]
        public TargetConfig bticonfig_req { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeTargetConfigRequest()
        {
            bticonfig_req = new TargetConfig();
            session = new Session();
        }
    }

    /// <summary>
    /// Plain type with no attributes, serialized through its public properties, so it appears as an
    /// object holding a single TargetID number.
    /// </summary>
    public class TargetConfig
    {
        public int TargetID { get; set; }
    }
    /// <summary>
    /// Read from DeserializeRestData.btiConfig; it lists several RedirectionUSBUri values, while
    /// BootToImage sends a single one as a string.
    /// </summary>
    [DataContractAttribute]
    public class BootToImageConfiguration
    {
        [DataMemberAttribute]
        public List<string> RedirectionUSBUri { get; set; }
        [DataMemberAttribute]
        public Boolean IsTRedirectionActive { get; set; }
        [DataMemberAttribute]
        public string URLState { get; set; }
    }
    /// <summary>
    /// Payload of SerializeBootToImageRequest, naming one target and one USB redirection URI.
    /// </summary>
    [DataContractAttribute]
    public class BootToImage
    {
        [DataMemberAttribute]
        public int TargetID { get; set; }
        [DataMemberAttribute]
        public string RedirectionUSBUri { get; set; }
    }

    [DataContractAttribute]
    public class SerializeKVMRedirectionRequest
    {
        [DataMemberAttribute]
        public KVMRedirectionRequest KVM_redirection_request { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        /// <summary>
        /// The constructor does not set KVMKeyPath, so it is written as null unless a caller
        /// assigns it.
        /// </summary>
        [DataMemberAttribute]
        public string KVMKeyPath { get; set; }
        public SerializeKVMRedirectionRequest()
        {
            session = new Session();
            KVM_redirection_request = new KVMRedirectionRequest();
        }
    }
    /// <summary>
    /// Has no attributes, so all three public properties are serialized. TargetID and
    /// RedirectionInstance are unsigned, so they cannot hold negative values.
    /// </summary>
    public class KVMRedirectionRequest
    {
        public uint TargetID { get; set; }
        public Redirection_Action RedirectionAction { get; set; }
        public uint RedirectionInstance { get; set; }
    }

    /// <summary>
    /// Same shape as FirmwareUpgradeCollection, except that it names one target by TargetID instead
    /// of a CollectionID.
    /// </summary>
    [DataContractAttribute]
    public class FirmwareUpgradeTarget
    {
        [DataMemberAttribute]
        public int TargetID { get; set; }
        [DataMemberAttribute]
        public int InstanceNum { get; set; }
        [DataMemberAttribute]
        public string Uri { get; set; }
    }
    /// <summary>
    /// Collection form of the firmware payload; InstanceNum and Uri mean the same here as in
    /// FirmwareUpgradeTarget.
    /// </summary>
    [DataContractAttribute]
    public class FirmwareUpgradeCollection
    {
        [DataMemberAttribute]
        public int CollectionID { get; set; }
        [DataMemberAttribute]
        public int InstanceNum { get; set; }
        [DataMemberAttribute]
        public string Uri { get; set; }
    }
    /// <summary>
    /// Wraps a BootToImage under boottoimage_req; both members are created up front, like every
    /// wrapper here.
    /// </summary>
    [DataContractAttribute]
    public class SerializeBootToImageRequest
    {
        [DataMemberAttribute]
        public BootToImage boottoimage_req { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeBootToImageRequest()
        {
            boottoimage_req = new BootToImage();
            session = new Session();
        }
    }
    /// <summary>
    /// Sends a FirmwareUpgradeTarget under fwupgrade_req together with the session.
    /// </summary>
    [DataContractAttribute]
    public class SerializeFirmwareUpgradeRequest
    {
        [DataMemberAttribute]
        public FirmwareUpgradeTarget fwupgrade_req { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeFirmwareUpgradeRequest()
        {
            fwupgrade_req = new FirmwareUpgradeTarget();
            session = new Session();
        }
    }

    /// <summary>
    /// Both firmware wrappers use the key fwupgrade_req, so the JSON key alone does not say whether
    /// a target or a collection is meant. The inner member, TargetID or CollectionID, makes that
    /// distinction.
    /// </summary>
    [DataContractAttribute]
    public class SerializeFirmwareUpgradeCollectionRequest
    {
        [DataMemberAttribute]
        public FirmwareUpgradeCollection fwupgrade_req { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeFirmwareUpgradeCollectionRequest()
        {
            fwupgrade_req = new FirmwareUpgradeCollection();
            session = new Session();
        }
    }

    
    public class SerializeRecordLogRequest
    {
        /// <summary>
        /// Same members and keys as SerializeTargetConfigRequest: a TargetConfig under
        /// bticonfig_req with the session.
        /// </summary>
        [DataMemberAttribute]
        public TargetConfig bticonfig_req { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        public SerializeRecordLogRequest()
        {
            bticonfig_req = new TargetConfig();
            session = new Session();
        }
    }
    /// <summary>
    /// One row of DeserializeRestData.reclogs; SL is unsigned and the other four members are kept
    /// as strings, so any parsing of TS is left to the reader.
    /// </summary>
    [DataContractAttribute]
    public class LogEntry
    {
        [DataMemberAttribute]
        public uint SL { get; set; }
        [DataMemberAttribute]
        public string TS { get; set; }

        [DataMemberAttribute]
        public string SEV { get; set; }
        [DataMemberAttribute]
        public string LN { get; set; }
        [DataMemberAttribute]
        public string MSG { get; set; }
    }
    /// <summary>
    /// One target type for any reply: each member maps a top-level JSON key, and a key missing from
    /// a reply leaves its member null. Callers must therefore check the member they expect before
    /// using it. Arrays keep the order in which the JSON lists them.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestData
    {
        [DataMemberAttribute]
        public WinError error { get; set; }
        [DataMemberAttribute]
        public Session session { get; set; }
        [DataMemberAttribute]
        public Groups[] group { get; set; }
        [DataMemberAttribute]
        public Targets[] target { get; set; }
        [DataMemberAttribute]
        public InventoryItem[] inventory { get; set; }
        [DataMemberAttribute]
        public PowerResponse power_response { get; set; }
        [DataMemberAttribute]
        public SupportedPowerState[] supported_power_states { get; set; }
        [DataMemberAttribute]
        public ActivtyLogResponse[] activity_log_response { get; set; }
        /// <summary>
        /// The key is disocvery_res exactly as written here, and the JSON must match it character
        /// for character for this member to be filled.
        /// </summary>
        [DataMemberAttribute]
        public DASHDiscoveryResponse disocvery_res { get; set; }
        [DataMemberAttribute]
        public KeyValue value { get; set; }
        [DataMemberAttribute]
        public SettingClass settings { get; set; }
        [DataMemberAttribute]
        public ADDomain addomain { get; set; }
        [DataMemberAttribute]
        public BootConfigEmumerate[] boot_config_instances { get; set; }
        [DataMemberAttribute]
        public TextRedirectionConnect text_connect { get; set; }
        [DataMemberAttribute]
        public TextRedirectionEmumerate[] text_instances { get; set; }
        [DataMemberAttribute]
        public USBRedirectionEmumerate[] USB_instances { get; set; }
        [DataMemberAttribute]
        public IndicationEnumerate indication_instance { get; set; }
        [DataMemberAttribute]
        public GroupPowerInfo group_power { get; set; }
        [DataMemberAttribute]
        public TargetPowerResponse[] target_power_info { get; set; }
        [DataMemberAttribute]
        public TargetAuthenticationInfo target_settings { get; set; }

        [DataMemberAttribute]
        public DeployImage[] images { get; set; }
        [DataMemberAttribute]
        public BootToImageConfiguration btiConfig { get; set; }
        [DataMemberAttribute]
        public LogEntry[] reclogs { get; set; }
        [DataMemberAttribute]
        public FirmwareUpgradeEnumerate[] fwinstances { get; set; }
        [DataMemberAttribute]
        public KVMRedirectionEmumerate[] KVM_instances { get; set; }
        [DataMemberAttribute]
        public KVMRedirectionStart KVM_start { get; set; }
    }

    /// <summary>
    /// Reads error and power_response as raw strings rather than objects;
    /// DeserializeRestErrorPowerResponse has the same two keys as typed members.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorPowerResponseStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string power_response { get; set; }
    }

    /// <summary>
    /// No attributes, so every public property counts; it mirrors the strings shape above, with
    /// WinError and PowerResponse in place of the strings.
    /// </summary>
    public class DeserializeRestErrorPowerResponse
    {
        public WinError error { get; set; }
        public PowerResponse power_response { get; set; }
    }

    /// <summary>
    /// List form: it expects the payload key as a JSON array of strings, while the typed
    /// counterpart below holds SupportedPowerState entries instead.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorSupportedPowerStateList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> supported_power_states { get; set; }
    }

    public class DeserializeRestErrorSupportedPowerState
    {
        public WinError error { get; set; }
        public List<SupportedPowerState> supported_power_states { get; set; }
    }

    [DataContractAttribute]
    public class DeserializeRestErrorTextRedirectionConnectStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string text_connect { get; set; }
    }

    /// <summary>
    /// Unlike most typed counterparts here, this one carries DataContract, so a property added
    /// later without DataMember would not be serialized.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorTextRedirectionConnect
    {
        [DataMemberAttribute]
        public WinError error { get; set; }
        [DataMemberAttribute]
        public TextRedirectionConnect text_connect { get; set; }
    }

    [DataContractAttribute]
    public class DeserializeRestErrorFirmwareUpgradeEnumerateList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> fwinstances { get; set; }
    }

    public class DeserializeRestErrorFirmwareUpgradeEnumerate
    {
        public WinError error { get; set; }
        public List<FirmwareUpgradeEnumerate> fwinstances { get; set; }
    }
    /// <summary>
    /// List form for USB_instances, with the typed USBRedirectionEmumerate list in the class below.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorUSBRedirectionEmumerateList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> USB_instances { get; set; }
    }

    public class DeserializeRestErrorUSBRedirectionEmumerate
    {
        public WinError error { get; set; }
        public List<USBRedirectionEmumerate> USB_instances { get; set; }
    }

    /// <summary>
    /// List form for text_instances; the typed class below holds TextRedirectionEmumerate entries.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorTextRedirectionEmumerateList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> text_instances { get; set; }
    }

    public class DeserializeRestErrorTextRedirectionEmumerate
    {
        public WinError error { get; set; }
        public List<TextRedirectionEmumerate> text_instances { get; set; }
    }

    /// <summary>
    /// Reads settings as one string, where DeserializeRestErrorSettings expects a SettingClass
    /// object under the same key.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorSettingsStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string settings { get; set; }
    }

    public class DeserializeRestErrorSettings
    {
        public WinError error { get; set; }
        public SettingClass settings { get; set; }
    }

    /// <summary>
    /// List form for reclogs; DeserializeRestErrorLogEntry holds the same key as LogEntry objects.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorLogEntryList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> reclogs { get; set; }
    }

    public class DeserializeRestErrorLogEntry
    {
        public WinError error { get; set; }
        public List<LogEntry> reclogs { get; set; }
    }

    /// <summary>
    /// Reads indication_instance as one string; the typed form below holds an IndicationEnumerate.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorIndicationStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string indication_instance { get; set; }
    }

    public class DeserializeRestErrorIndication
    {
        public WinError error { get; set; }
        public IndicationEnumerate indication_instance { get; set; }
    }

    /// <summary>
    /// Uses the key disocvery_res, matching DeserializeRestData, so both read the same member from
    /// a reply.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorDiscoveryResponseStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string disocvery_res { get; set; }
    }

    public class DeserializeRestErrorDiscoveryResponse
    {
        public WinError error { get; set; }
        public DASHDiscoveryResponse disocvery_res { get; set; }
    }

    /// <summary>
    /// List form for KVM_instances; the typed class below holds KVMRedirectionEmumerate entries.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorKVMInstancesList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> KVM_instances { get; set; }
    }

    public class DeserializeRestErrorKVMInstances
    {
        public WinError error { get; set; }
        public List<KVMRedirectionEmumerate> KVM_instances { get; set; }
    }

    /// <summary>
    /// Reads KVM_start as one string, where DeserializeRestErrorKVMStart holds a
    /// KVMRedirectionStart.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorKVMStartStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string KVM_start { get; set; }
    }

    public class DeserializeRestErrorKVMStart
    {
        public WinError error { get; set; }
        public KVMRedirectionStart KVM_start { get; set; }
    }

    /// <summary>
    /// Plain type with no attributes, so all four public properties would be serialized, under keys
    /// that mix lower camel case (instanceNumber) with Pascal case, each exactly as written.
    /// </summary>
    public class IpInterface
    {
        public int instanceNumber { get; set; }
        public string ElementName { get; set; }
        public string IPv4Address { get; set; }
        public string IPv6Address { get; set; }
    }

    /// <summary>
    /// Reads session as one string; DeserializeRestErrorSession holds the same key as a Session
    /// object.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorSessionStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string session { get; set; }
    }

    public class DeserializeRestErrorSession
    {
        public WinError error { get; set; }
        public Session session { get; set; }
    }

    /// <summary>
    /// List form for group; the typed class below holds Groups entries under the same key.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorGroupsList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> group { get; set; }
    }

    public class DeserializeRestErrorGroups
    {
        public WinError error { get; set; }
        public List<Groups> group { get; set; }
    }

    /// <summary>
    /// List form for target; DeserializeRestErrorTargets holds Targets entries.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorTargetsList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> target { get; set; }
    }

    public class DeserializeRestErrorTargets
    {
        public WinError error { get; set; }
        public List<Targets> target { get; set; }
    }

    /// <summary>
    /// The only pair here with two payload keys: group_power as one string and target_power_info as
    /// a list of strings. The class below matches them with a GroupPowerInfo and a list of
    /// TargetPowerResponse.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorPowerGroupTargetList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string group_power { get; set; }
        [DataMemberAttribute]
        public List<string> target_power_info { get; set; }
    }

    public class DeserializeRestErrorPowerGroupTarget
    {
        public WinError error { get; set; }
        public GroupPowerInfo group_power { get; set; }
        public List<TargetPowerResponse> target_power_info { get; set; }
    }

    [DataContractAttribute]
    public class DeserializeRestErrorTargetSettingsStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string target_settings { get; set; }
    }

    public class DeserializeRestErrorTargetSettings
    {
        public WinError error { get; set; }
        public TargetAuthenticationInfo target_settings { get; set; }
    }

    /// <summary>
    /// The JSON key comes from the property name, activity_log_response, and not from the element
    /// type name.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorActivtyLogResponseList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> activity_log_response { get; set; }
    }

    public class DeserializeRestErrorActivtyLogResponse
    {
        public WinError error { get; set; }
        public List<ActivtyLogResponse> activity_log_response { get; set; }
    }

    [DataContractAttribute]
    public class DeserializeRestErrorInventoryItemList
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public List<string> inventory { get; set; }
    }

    public class DeserializeRestErrorInventoryItem
    {
        public WinError error { get; set; }
        public List<InventoryItem> inventory { get; set; }
    }

    /// <summary>
    /// Reads addomain as one string; DeserializeRestErrorADDomain holds an ADDomain object under
    /// the same key.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorADDomainStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string addomain { get; set; }
    }

    public class DeserializeRestErrorADDomain
    {
        public WinError error { get; set; }
        public ADDomain addomain { get; set; }
    }

    [DataContractAttribute]
    public class DeserializeRestErrorKeyValueStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
        [DataMemberAttribute]
        public string value { get; set; }
    }

    public class DeserializeRestErrorKeyValue
    {
        public WinError error { get; set; }
        public KeyValue value { get; set; }
    }

    /// <summary>
    /// Error-only shape for replies that carry just an error string; DeserializeRestError holds the
    /// same key as a WinError.
    /// </summary>
    [DataContractAttribute]
    public class DeserializeRestErrorStrings
    {
        [DataMemberAttribute]
        public string error { get; set; }
    }


    /// <summary>
    /// Plain type, so its single public property, error, is the only member serialized or filled.
    /// </summary>
    public class DeserializeRestError
    {
        public WinError error { get; set; }
    }
}
