namespace NORLEVEL
{
    /// <summary>
    /// Action of a KVM, USB or text redirection request (sent as a number).
    /// </summary>
    public enum Redirection_Action
    {
        Default = 0,
        Enumerate,
        Start,
        StartOSKVM,
        SessionEnd,
        Enable,
        Disable,
        Connect
    }

    /// <summary>
    /// Authentication scheme of a credential (sent as a number).
    /// </summary>
    public enum Authentication
    {
        NOTUSED = 0,
        DIGEST,
        GSSUSER
    }

    /// <summary>
    /// Transport used to reach the DASH systems (sent as a number).
    /// </summary>
    public enum Transport
    {
        HTTP = 1,
        HTTPS = 2,
        Both = 3
    }

    /// <summary>
    /// Severity of an activity log or record log entry; the values are the bits of the severity filter.
    /// </summary>
    public enum Event
    {
        Information = 1,
        Warning = 2,
        Error = 4
    }

    /// <summary>
    /// Themes offered by the Settings window.
    /// </summary>
    public enum ThemeTypes
    {
        Aero2,
        Classic
    }

    public enum PowerUIMode
    {
        Target,
        Group,
        Both
    }

    public enum USBUIMode
    {
        Target,
        Group,
        Both
    }

    /// <summary>
    /// IsNext value of a boot configuration (sent as a number).
    /// </summary>
    public enum BootConfigNextValues
    {
        BootConfigNextOff = 0,
        BootConfigNextPermanent,
        BootConfigNextSet,
        BootConfigNextSingle
    }

    public enum BootConfigurationWindowCanvasItems
    {
        BootConfigurationCanvas,
        BootConfigurationResultCanvas
    }

    /// <summary>
    /// Help topics; the name of each is the anchor of its section in the help page.
    /// </summary>
    public enum HelpIdDefines
    {
        BID_Activity_Log_Alerts,
        BID_Alerts_Subscription,
        BID_Inventory,
        BID_Inventory_1,
        HID_About,
        HID_AddSytemtoSelectedGroup,
        HID_AlertsSubscriptionUnSubscription,
        HID_Authentication,
        HID_Boot,
        HID_Discovery,
        HID_GroupCreation,
        HID_GroupDeletion,
        HID_Health,
        HID_KVMRedirection,
        HID_LayoutOfNORLEVEL,
        HID_PoweOperOnASystOrGrouOfSyst,
        HID_Power,
        HID_PowerOperationOnAGroupOfSystems,
        HID_PowerOperationOnASingleSystem,
        HID_RedirectUSBForASingleSystem,
        HID_RenameGroup,
        HID_Sytemdeletion,
        HID_USBRediOnASystOrGrouOfSyst,
        HID_USBRediOperOnAGrouOfSyst,
        HID_USBRedirection
    }
}
