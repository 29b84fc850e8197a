// Part of the stand-in AMC service (see Program.cs): it commands no real computer.
using System.Text.Json.Nodes;
using static AMCService.Json;

namespace AMCService;

/// <summary>
/// The handlers of boot configuration, alerts, KVM, text and USB redirection, image lists, boot to image and firmware
/// upgrade. Redirection actions are Redirection_Action numbers: Enumerate 1, Start 2, StartOSKVM 3, SessionEnd 4,
/// Enable 5, Disable 6, Connect 7.
/// </summary>
public partial class State
{
    private void AddRedirectionCommands()
    {
        Add("dash-BootConfig", BootConfig, "Boot Configuration", "boot_config_instances[]");
        Add("dash-Indication", Indication, "Alerts", "indication_instance");
        Add("dash-KVMRedirection", Kvm, "KVM Redirection", "KVM_instances[]", "KVM_start");
        Add("dash-TextRedirection", Text, "Text Redirection", "text_instances[]", "text_connect");
        Add("dash-USBRedirection", Usb, "USB Redirection", "USB_instances[]");
        Add("dash-USBRedirectionGroup", UsbGroup, "USB Redirection");
        Add("Get-DeployImageList", request => Ok().WithList("images", DeployImages), null, "images[]");
        Add("Set-DeployImageList", request => SaveImages(request, ref DeployImages, "Boot To Image"), "Boot To Image");
        Add("Get-FWImageList", request => Ok().WithList("images", FirmwareImages), null, "images[]");
        Add("Set-FWImageList", request => SaveImages(request, ref FirmwareImages, "Firmware Upgrade"), "Firmware Upgrade");
        Add("Get-BootToImageConfiguration", BootToImageConfiguration, null, "btiConfig");
        Add("BootToImageStart-System", BootToImageStart, "Boot To Image");
        Add("EnumerateFirmwareUpgradeInstances", request => Ok().WithList("fwinstances", List(Target(request, "bticonfig_req"), "firmware")), null, "fwinstances[]");
        Add("EnumerateFirmwareUpgradeInstancesCollection", FirmwareCollection, null, "fwinstances[]");
        Add("Start-FirmwareUpgrade", StartFirmwareUpgrade, "Firmware Upgrade");
    }

    #region Boot configuration and alerts
    /// <summary>Enumerate 1; on the configuration at BootConfigInstance (its list position): SetDefault 2, SetNext 3
    /// (1 every next boot, 2 not next, 3 next boot only; one configuration is next) and ChangeBootOrder 5.</summary>
    private JsonObject BootConfig(JsonNode request)
    {
        JsonNode boot = request["boot_config"];
        JsonObject system = Target(request, "boot_config");
        JsonArray configurations = List(system, "boot");
        int action = I(boot["BootConfigAction"]), next = I(boot["BootConfigIsNext"]);
        if (action == 1)
            return Ok().WithList("boot_config_instances", configurations);
        JsonObject configuration = Instance(system, "boot", I(boot["BootConfigInstance"]), "boot configuration");
        string done;
        if (action == 2)
        {
            bool isDefault = B(boot["BootConfigIsDefault"]);
            foreach (JsonNode other in configurations)
            {
                other["BootConfigIsDefault"] = !isDefault && B(other["BootConfigIsDefault"]);
            }
            configuration["BootConfigIsDefault"] = isDefault;
            done = isDefault ? "is now the default" : "is no longer the default";
        }
        else if (action == 3 && next >= 1 && next <= 3)
        {
            foreach (JsonNode other in configurations)
            {
                other["BootConfigIsNext"] = next != 2 && I(other["BootConfigIsNext"]) != 0 ? 2 : I(other["BootConfigIsNext"]);
            }
            configuration["BootConfigIsNext"] = next;
            done = next == 1 ? "is used for every next boot" : next == 3 ? "is used for the next boot only" : "is not used for the next boot";
        }
        else if (action == 5)
        {
            List<string> order = (boot["BootDevicesNewOrder"] as JsonArray ?? new JsonArray()).Select(S).ToList();
            List<string> devices = List(configuration, "BootDevices").Select(S).ToList();
            if (order.Count == 0 || order.Distinct().Count() != order.Count || order.Any(device => !devices.Contains(device)))
                throw new Fail(Err.InvalidParameter, "The new boot order must name devices of '" + S(configuration["BootConfigName"]) + "', each once.");
            configuration["BootDevices"] = Arr(order);
            done = "has the boot order " + string.Join(", ", order);
        }
        else
        {
            throw new Fail(action == 3 ? Err.InvalidParameter : Err.NotSupported, "The boot configuration action " + action + (action == 3 ? " with IsNext " + next : "") + " is not supported.");
        }
        Log(1, "Boot Configuration", "Boot configuration '" + S(configuration["BootConfigName"]) + "' of '" + Name(system) + "' " + done + ".");
        return Ok();
    }

    /// <summary>Enumerate 1; Subscribe 2 / Unsubscribe 3 add or remove filters; UpdateHTTP 4 / UpdateHTTPS 5 set the list and scheme.</summary>
    private JsonObject Indication(JsonNode request)
    {
        JsonNode indication = request["indication_req"];
        JsonObject system = Target(request, "indication_req"), alerts = system["indication"].AsObject();
        int action = I(indication["IndicationAction"]);
        if (action == 1)
            return Ok().With("indication_instance", alerts);
        List<string> filters = (indication["FilterList"] as JsonArray ?? new JsonArray()).Select(S).ToList();
        List<string> subscribed = List(alerts, "FiltersSubscribed").Select(S).ToList();
        string unknown = filters.Find(filter => !List(alerts, "FilterCollection").Select(S).Contains(filter));
        if (unknown != null || action < 2 || action > 5)
            throw new Fail(Err.InvalidParameter, unknown != null ? "'" + Name(system) + "' has no alert filter '" + unknown + "'." : "The alert action " + action + " is not supported.");
        subscribed = action == 2 ? subscribed.Union(filters).ToList() : action == 3 ? subscribed.Except(filters).ToList() : filters.Distinct().ToList();
        if (action >= 4)
        {
            alerts["Scheme"] = action == 4 ? "HTTP" : "HTTPS";
            alerts["NotificationURI"] = action == 4 ? "http://localhost:3275/AMCAlerts" : "https://localhost:3277/AMCAlerts";
        }
        alerts["FiltersSubscribed"] = Arr(subscribed);
        Log(1, "Alerts", "Alert filters of '" + Name(system) + "' over " + S(alerts["Scheme"]) + ": " + (subscribed.Count == 0 ? "none" : string.Join(", ", subscribed)) + ".");
        return Ok();
    }
    #endregion

    #region KVM, text and USB redirection
    /// <summary>RedirectionInstance is the 0-based position in the enumerated list. Start and StartOSKVM (VNC-RFB-DWB only)
    /// need a "Disabled" instance and answer the connection data; Enable sets "Enabled"; SessionEnd and Disable "Disabled".</summary>
    private JsonObject Kvm(JsonNode request)
    {
        JsonNode kvm = request["KVM_redirection_request"];
        JsonObject system = Target(request, "KVM_redirection_request"), reply = Ok();
        int action = I(kvm["RedirectionAction"]);
        if (action == 1)
            return reply.WithList("KVM_instances", List(system, "kvm"));
        JsonObject instance = Instance(system, "kvm", I(kvm["RedirectionInstance"]), "KVM redirection");
        string name = S(instance["RedirectionSAPName"]), protocol = S(instance["RedirectionProtocol"]), status = S(instance["RedirectionStatus"]);
        if (action < 2 || action > 6)
            throw new Fail(Err.InvalidParameter, "The KVM redirection action " + action + " is not supported.");
        if (action == 3 && protocol != "VNC-RFB-DWB")
            throw new Fail(Err.InvalidParameter, "StartOSKVM needs a VNC-RFB-DWB instance; '" + name + "' is " + protocol + ".");
        if (action <= 3 && status != "Disabled")
            throw new Fail(Err.Busy, "'" + name + "' of '" + Name(system) + "' is busy (" + status + ").");
        if (action <= 3)
            reply.With("KVM_start", new JsonObject { ["IP4Address"] = Host(system), ["RedirectionPort"] = protocol == "RDP" ? 3389 : 5900, ["RedirectionProtocol"] = protocol });
        instance["RedirectionStatus"] = action == 4 || action == 6 ? "Disabled" : "Enabled";
        string[] done = { "", "", "session started", "session started", "session ended", "enabled", "disabled" };
        Log(1, "KVM Redirection", "KVM redirection '" + name + "' (" + protocol + ") of '" + Name(system) + "': " + done[action] + ".");
        return reply;
    }

    /// <summary>RedirectionInstance is the instance's own RedirectionInstance number (1, 2, …; BootTextImage connects 1).
    /// Connect answers host, port, protocol, user and password and enables the instance; Disable resets it.</summary>
    private JsonObject Text(JsonNode request)
    {
        JsonNode text = request["text_redirection_request"];
        JsonObject system = Target(request, "text_redirection_request"), reply = Ok();
        int action = I(text["RedirectionAction"]), number = I(text["RedirectionInstance"]);
        if (action == 1)
            return reply.WithList("text_instances", List(system, "text"));
        JsonNode instance = List(system, "text").FirstOrDefault(t => I(t["RedirectionInstance"]) == number)
            ?? throw new Fail(Err.NotFound, "'" + Name(system) + "' has no text redirection instance " + number + ".");
        if (action != 6 && action != 7)
            throw new Fail(Err.InvalidParameter, "The text redirection action " + action + " is not supported.");
        if (action == 7)
        {
            reply.With("text_connect", new JsonObject { ["Hostname"] = Host(system), ["RedirectionOtherTypeDescription"] = S(instance["RedirectionOtherTypeDescription"]) ?? "",
                ["RedirectionPassword"] = S(system["password"]), ["RedirectionPort"] = I(instance["RedirectionPort"]),
                ["RedirectionProtocol"] = S(instance["RedirectionProtocol"]), ["RedirectionUser"] = S(system["auth"]["Username"]) });
        }
        instance["RedirectionStatus"] = action == 7 ? "Enabled" : "Disabled";
        instance["RedirectionStatusCode"] = action == 7 ? 2 : 3;
        Log(1, "Text Redirection", "Text redirection '" + S(instance["RedirectionSAPName"]) + "' (" + S(instance["RedirectionProtocol"]) + ") of '"
            + Name(system) + "' " + (action == 7 ? "connected" : "disabled") + ".");
        return reply;
    }

    private JsonObject Usb(JsonNode request)
    {
        JsonNode usb = request["USB_redirection_request"];
        JsonObject system = Target(request, "USB_redirection_request");
        if (I(usb["RedirectionAction"]) == 1)
            return Ok().WithList("USB_instances", List(system, "usb"));
        UsbAction(system, I(usb["RedirectionAction"]), I(usb["RedirectionInstance"]), S(usb["RedirectionUSBUri"]));
        return Ok();
    }

    /// <summary>Connect or Disable on each system of the group that has a USB instance (its first); error 6504 if none has.</summary>
    private JsonObject UsbGroup(JsonNode request)
    {
        JsonNode usb = request["USB_group_redirection"];
        JsonObject group = Group(I(usb?["GroupID"]));
        int action = I(usb["RedirectionAction"]);
        List<JsonObject> members = Members(group), able = members.Where(system => List(system, "usb").Count > 0).ToList();
        if (action != 6 && action != 7)
            throw new Fail(Err.InvalidParameter, "The USB redirection action " + action + " is not supported on a group.");
        if (able.Count == 0)
            throw new Fail(Err.NoUSBInstance, "No system of the group '" + GroupName(group) + "' has a USB redirection instance.");
        string uri = action == 7 ? CheckUrl(S(usb["RedirectionUSBUri"])) : null;
        members.Except(able).ToList().ForEach(system => Log(2, "USB Redirection", "'" + Name(system) + "' has no USB redirection instance; left as it is."));
        able.ForEach(system => UsbAction(system, action, 0, uri));
        return Ok();
    }

    /// <summary>Connect stores the URI with EnabledState "Enabled"; Disable clears it ("Disabled"). Error 6504 without instances.</summary>
    private void UsbAction(JsonObject system, int action, int index, string uri)
    {
        if (List(system, "usb").Count == 0)
            throw new Fail(Err.NoUSBInstance, "'" + Name(system) + "' has no USB redirection instance.");
        JsonObject instance = Instance(system, "usb", index, "USB redirection");
        if (action != 6 && action != 7)
            throw new Fail(Err.InvalidParameter, "The USB redirection action " + action + " is not supported.");
        instance["RedirectionUSBUri"] = action == 7 ? CheckUrl(uri) : "";
        instance["EnabledState"] = action == 7 ? "Enabled" : "Disabled";
        Log(1, "USB Redirection", "USB redirection '" + S(instance["RedirectionSAPName"]) + "' of '" + Name(system) + "' "
            + (action == 7 ? "connected to " + S(instance["RedirectionUSBUri"]) : "disabled") + ".");
    }
    #endregion

    #region Images, boot to image and firmware upgrade
    private JsonObject SaveImages(JsonNode request, ref JsonArray images, string component)
    {
        JsonArray list = request["set_deployimages_req"]?["DeployImageList"] as JsonArray ?? throw new Fail(Err.InvalidParameter, "The request holds no image list.");
        JsonArray saved = new JsonArray();
        foreach (JsonNode image in list)
        {
            string url = CheckUrl(S(image["ImageURL"]));
            if (saved.Any(other => S(other["ImageURL"]) == url))
                throw new Fail(Err.AlreadyExists, "The image URL " + url + " is listed twice.");
            saved.Add(new JsonObject { ["GridIndex"] = saved.Count + 1, ["ImageFileName"] = S(image["ImageFileName"]) ?? "", ["ImageName"] = S(image["ImageName"]) ?? "",
                ["ImageType"] = I(image["ImageType"]), ["ImageURL"] = url, ["IsSelectedImage"] = B(image["IsSelectedImage"]), ["SaveOrDeleteImg"] = S(image["SaveOrDeleteImg"]) ?? "" });
        }
        images = saved;
        Log(1, component, "The " + (component == "Boot To Image" ? "deploy" : "firmware") + " image list was saved with " + saved.Count + " images.");
        return Ok();
    }

    private JsonObject BootToImageConfiguration(JsonNode request)
    {
        JsonObject system = Target(request, "bticonfig_req");
        string uri = S(system["bootToImage"]) ?? "";
        return Ok().With("btiConfig", new JsonObject { ["IsTRedirectionActive"] = List(system, "text").Any(text => S(text["RedirectionStatus"]) == "Enabled"),
            ["RedirectionUSBUri"] = Arr(new[] { uri }), ["URLState"] = uri == "" ? "" : "Enabled" });
    }

    private JsonObject BootToImageStart(JsonNode request)
    {
        JsonObject system = Target(request, "boottoimage_req");
        system["bootToImage"] = CheckUrl(S(request["boottoimage_req"]["RedirectionUSBUri"]));
        Log(1, "Boot To Image", "'" + Name(system) + "' boots the image " + S(system["bootToImage"]) + ".");
        return Ok();
    }

    /// <summary>The request names no group (the group window sends TargetID 0): the instances of all systems; a known TargetID gives that system's.</summary>
    private JsonObject FirmwareCollection(JsonNode request)
    {
        JsonObject system = Systems.Find(s => ID(s) == I(request["bticonfig_req"]?["TargetID"]));
        return Ok().WithList("fwinstances", system != null ? List(system, "firmware")
            : Systems.SelectMany(s => List(s, "firmware")).GroupBy(instance => I(instance["InstanceNum"])).Select(same => same.First()));
    }

    /// <summary>On a system (TargetID), or on each system of a group (CollectionID) that has the firmware instance InstanceNum.</summary>
    private JsonObject StartFirmwareUpgrade(JsonNode request)
    {
        JsonNode upgrade = request["fwupgrade_req"];
        int number = I(upgrade?["InstanceNum"]);
        string uri = CheckUrl(S(upgrade?["Uri"]));
        bool collection = upgrade["CollectionID"] != null;
        JsonObject group = collection ? Group(I(upgrade["CollectionID"])) : null;
        List<JsonObject> systems = (collection ? Members(group) : new List<JsonObject> { Target(request, "fwupgrade_req") }).Where(system => Firmware(system, number) != null).ToList();
        if (systems.Count == 0)
            throw new Fail(Err.NotFound, collection ? "No system of the group '" + GroupName(group) + "' has the firmware instance " + number + "."
                : "'" + Name(Target(request, "fwupgrade_req")) + "' has no firmware instance " + number + ".");
        foreach (JsonObject system in systems)
        {
            JsonNode firmware = Firmware(system, number);
            (system["firmwareUpgrades"] ??= new JsonArray()).AsArray().Add(new JsonObject { ["InstanceNum"] = number, ["Uri"] = uri, ["Time"] = DateTime.Now.ToString("s") });
            Log(1, "Firmware Upgrade", "Firmware upgrade of '" + S(firmware["SoftwareIdentity"]) + "' (version " + S(firmware["FWVersion"]) + ") on '" + Name(system) + "' started from " + uri + ".");
        }
        return Ok();
    }

    private static JsonNode Firmware(JsonObject system, int number) => List(system, "firmware").FirstOrDefault(instance => I(instance["InstanceNum"]) == number);
    #endregion
}
