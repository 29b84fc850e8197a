/*
 * Holds the string constants used to talk to the AMC service. The first region holds endpoint
 * names: ConstructHttpRequest in Global appends one to the AMCServices path to form the POST
 * address, and RestRequestAsync hands one on with its JSON. The second region holds action names
 * carried inside a request body. These are const, so their values are built into every caller.
 */
namespace NORLEVEL
{
    /// <summary>
    /// Commands of the AMC service REST API (appended to /AMCServices/) and the action values sent in request bodies.
    /// </summary>
    public static class Command
    {
        #region REST commands
        /// <summary>
        /// Each value is sent exactly as written, with its case and hyphen, so editing a string
        /// changes which service command a window calls.
        /// </summary>
        public const string HOSTCONNECT = "host-Connect";
        public const string GETSETTINGS = "get-Settings";
        public const string GETALLSETTINGS = "get-AllSettings";
        public const string SETSETTINGS = "set-Settings";
        public const string GETADDOMAIN = "get-ADDomain";
        public const string CHECKDOMAINACCOUNT = "check-DomainAccount";
        public const string DASHDISCOVER = "dash-Discover";
        public const string CLEARJOBQUEUE = "clear-JobQueue";
        public const string DASHPOWER = "dash-Power";
        public const string DASHPOWERGROUP = "dash-PowerGroup";
        public const string GETTARGETSUPPORTEDPOWERSTATES = "get-TargetSupportedPowerStates";
        public const string GETGROUPSUPPORTEDPOWERSTATES = "get-GroupSupportedPowerStates";
        /// <summary>
        /// These constant names differ from their strings: GROUPCOMMAND is "group-Action" and
        /// BOOTCONFIG is "dash-BootConfig". Match a request to the service by its value, not its
        /// name.
        /// </summary>
        public const string GROUPCOMMAND = "group-Action";
        public const string TARGETCOMMAND = "target-Action";
        public const string BOOTCONFIG = "dash-BootConfig";
        public const string TEXTREDIRECTION = "dash-TextRedirection";
        public const string USBREDIRECTION = "dash-USBRedirection";
        public const string USBGROUP = "dash-USBRedirectionGroup";
        public const string INDICATION = "dash-Indication";
        public const string SYSTEMHEALTH = "get-SystemHealth";
        public const string BGINVENTORY = "bg-Inventory";
        public const string GETDEPLOYIMAGELIST = "Get-DeployImageList";
        public const string SETDEPLOYIMAGELIST = "Set-DeployImageList";
        public const string POWERSTATUS = "get-PowerStatus";
        public const string GETGROUPINFO = "get-GroupInfo";
        public const string GETTARGETSETTINGS = "get-TargetSettings";
        public const string GETTARGETPASSWORD = "get-TargetPassword";
        public const string GETGROUPS = "get-Groups";
        public const string ACTIVITYLOG = "get-ActivityLog";
        public const string GETTARGETINFO = "get-TargetInfo";
        #endregion

        #region Actions sent in the request body
        /// <summary>
        /// These are values, not endpoints. They travel in the JSON body beside one of the REST
        /// commands above, so they are not appended to the AMCServices path.
        /// </summary>
        public const string GETPOWERSTATE = "GetPowerState";
        public const string SETPOWERSTATE = "SetPowerState";
        public const string ADDGROUP = "AddGroup";
        public const string DELETEGROUP = "DeleteGroup";
        public const string RENAMEGROUP = "RenameGroup";
        public const string ADDTOGROUP = "AddToGroup";
        public const string REMOVEFROMGROUP = "RemoveFromGroup";
        public const string DELETETARGET = "DeleteTarget";
        #endregion
    }
}
