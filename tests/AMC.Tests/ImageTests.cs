/*
 * Exercises the image and redirection requests of the host: text redirection, the deploy image
 * list, boot to image, USB redirection for one system or a group, and firmware upgrade. Each
 * private helper builds a request with a fresh session and returns the host's raw JSON reply or
 * error string. The Enumerate helpers check the error and read each listed instance with
 * Client.Read. Tests that check the activity log first take the highest log ID as a baseline, so
 * only entries written after the action are searched. Some requests are sent by command names
 * written out in full rather than taken from Command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>Boot to text image, USB redirection, firmware upgrade and text redirection.</summary>
    [Collection(StandInCollection.Name)]
    public class ImageTests
    {
        [Fact]
        public async Task TextRedirection_EnumerateConnectAndDisable()
        {
            uint targetID = (uint)(await MainConsoleTests.FirstSystem()).TargetID;
            // Uses the first text redirection instance; the instance number sent back to the host
            // comes from that entry, not from its list index.
            TextRedirectionEmumerate instance = (await EnumerateText(targetID))[0];

            DeserializeRestErrorTextConnectStrings reply = Client.Read<DeserializeRestErrorTextConnectStrings>(await Text(targetID, Redirection_Action.Connect, instance.RedirectionInstance));

            Client.Check(reply.error);
            TextRedirectionConnect connect = Client.Read<TextRedirectionConnect>(reply.text_connect);
            Assert.False(string.IsNullOrEmpty(connect.Hostname));
            // The connect reply holds the port unsigned while the enumeration holds it as an int,
            // so one side is cast before comparing.
            Assert.Equal(instance.RedirectionPort, (int)connect.RedirectionPort);
            // The protocol is lower-cased first, so the host may report it in any letter case.
            Assert.Contains(connect.RedirectionProtocol.ToLower(), new[] { "ssh", "telnet" });
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Text(targetID, Redirection_Action.Disable, instance.RedirectionInstance)).error);
            // Enumerates again after the disable, because the status is only known from a fresh
            // read.
            Assert.Equal("Disabled", (await EnumerateText(targetID))[0].RedirectionStatus);
        }

        [Fact]
        public async Task SaveDeployImageList_ThenReadItBack()
        {
            // The order of this list matters: the check after the save compares the read-back list
            // in the same order.
            List<DeployImage> images = new List<DeployImage>
            {
                new DeployImage { ImageName = "Rescue", ImageURL = "http://images.norlevel.test/rescue.iso", ImageType = 1 },
                new DeployImage { ImageName = "Installer", ImageURL = "https://images.norlevel.test/installer.iso", ImageType = 1 }
            };
            SerializeSetDeployImageRequest request = new SerializeSetDeployImageRequest();
            request.session = await Client.Session();
            request.set_deployimages_req.DeployImageList = images;

            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Client.Send(Command.SETDEPLOYIMAGELIST, Client.Json(request))).error);

            DeserializeRestErrorImagesList reply = Client.Read<DeserializeRestErrorImagesList>(await Global.RestRequestAsync(Command.GETDEPLOYIMAGELIST, await Client.SessionIdJson()));
            Client.Check(reply.error);
            // Compares name and URL pairs in sequence, so the host must return exactly the saved
            // images in the saved order, with nothing left over from earlier saves.
            Assert.Equal(images.Select(image => image.ImageName + " " + image.ImageURL), reply.images.Select(Client.Read<DeployImage>).Select(image => image.ImageName + " " + image.ImageURL));
        }

        [Fact]
        public async Task BootToImage_WithAUrl_IsAcceptedAndLogged()
        {
            Targets system = await MainConsoleTests.FirstSystem();
            // The highest current log ID is the baseline; later queries from it return only
            // entries newer than this action.
            int startLogID = (await MainConsoleTests.ActivityLog(7, "", 0)).Max(entry => entry.LogID);
            // Putting the baseline in the URL makes it unique per run, so the log search cannot
            // match an entry from an earlier run. With a baseline of 1520, the URL ends in
            // boot-1520.iso.
            string url = "http://images.norlevel.test/boot-" + startLogID + ".iso";
            SerializeBootToImageRequest request = new SerializeBootToImageRequest();
            request.session = await Client.Session();
            request.boottoimage_req.TargetID = system.TargetID;
            request.boottoimage_req.RedirectionUSBUri = url;

            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Client.Send("BootToImageStart-System", Client.Json(request))).error);

            SerializeTargetConfigRequest configRequest = new SerializeTargetConfigRequest();
            configRequest.session = await Client.Session();
            configRequest.bticonfig_req.TargetID = system.TargetID;
            // The configuration is read back with the same target request type the boot request's
            // check uses, filled with the target ID only.
            DeserializeRestErrorBootTextImageStrings reply = Client.Read<DeserializeRestErrorBootTextImageStrings>(await Client.Send("Get-BootToImageConfiguration", Client.Json(configRequest)));
            Client.Check(reply.error);
            BootToImageConfiguration configuration = Client.Read<BootToImageConfiguration>(reply.btiConfig);
            // RedirectionUSBUri comes back as an array; the URL just set is expected at index 0.
            Assert.Equal(url, configuration.RedirectionUSBUri[0]);
            Assert.Equal("Enabled", configuration.URLState);
            Assert.Contains(await MainConsoleTests.ActivityLog(7, Global.AMC_SERVICE, startLogID), entry => entry.Description.Contains(url));
        }

        [Fact]
        public async Task UsbConnect_ThenEnumerateShowsTheUri_AndDisableClearsIt()
        {
            int targetID = (await MainConsoleTests.FirstSystem()).TargetID;
            string url = "http://images.norlevel.test/usb.iso";

            // Connect, enumerate, disable and enumerate again all run before any assertion. If a
            // value turned out wrong, the disable has still been sent and the system is not left
            // redirected.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Usb(targetID, Redirection_Action.Connect, url)).error);
            USBRedirectionEmumerate connected = (await EnumerateUsb(targetID))[0];
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Usb(targetID, Redirection_Action.Disable, url)).error);
            USBRedirectionEmumerate disabled = (await EnumerateUsb(targetID))[0];

            Assert.Equal(url, connected.RedirectionUSBUri);
            // The enabled state is a localized string, so it is compared against the resource
            // text, not a literal.
            Assert.NotEqual(Global.rmLookup.GetString("disabled"), connected.EnabledState);
            Assert.True(string.IsNullOrEmpty(disabled.RedirectionUSBUri));
            Assert.Equal(Global.rmLookup.GetString("disabled"), disabled.EnabledState);
        }

        [Fact]
        public async Task GroupUsbConnect_ReachesEachSystemOfTheGroup()
        {
            // Picks the systems by DNS name prefix, so the group holds a known pair rather than
            // whatever comes first.
            List<Targets> systems = (await MainConsoleTests.GroupInfo(Global.DASH_SYSTEM_GROUPID)).Where(target => target.DNSName.StartsWith("dash-lab-01") || target.DNSName.StartsWith("dash-lab-03")).ToList();
            string name = "USB " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Client.Check(await GroupTests.GroupAction(Command.ADDGROUP, 0, name));
            int groupID = (await MainConsoleTests.GroupList()).Single(group => group.GroupName == name).GroupID;
            Client.Check(await GroupTests.TargetAction(Command.ADDTOGROUP, groupID, systems.Select(target => target.TargetID).ToList()));
            string url = "http://images.norlevel.test/group-usb.iso";

            // One USBGROUP request is expected to set the URL on every member system.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await UsbGroup(groupID, Redirection_Action.Connect, url)).error);

            foreach (Targets system in systems)
            {
                // Checks only the first USB instance of each system.
                Assert.Equal(url, (await EnumerateUsb(system.TargetID))[0].RedirectionUSBUri);
            }
            // The disable runs only if every system passed; a failed assertion above leaves the
            // group connected.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await UsbGroup(groupID, Redirection_Action.Disable, url)).error);
        }

        [Fact]
        public async Task FirmwareUpgrade_EnumerateThenStart_IsLogged()
        {
            Targets system = await MainConsoleTests.FirstSystem();
            SerializeTargetConfigRequest enumerate = new SerializeTargetConfigRequest();
            enumerate.session = await Client.Session();
            enumerate.bticonfig_req.TargetID = system.TargetID;
            // Instances are listed with the same target config request shape that
            // Get-BootToImageConfiguration uses, with only the target ID filled in.
            DeserializeRestErrorFirmwareUpgradeEnumerateList instances = Client.Read<DeserializeRestErrorFirmwareUpgradeEnumerateList>(await Client.Send("EnumerateFirmwareUpgradeInstances", Client.Json(enumerate)));
            Client.Check(instances.error);
            FirmwareUpgradeEnumerate instance = Client.Read<FirmwareUpgradeEnumerate>(instances.fwinstances[0]);
            // The baseline is taken after the enumeration, so only entries from the upgrade itself
            // are searched.
            int startLogID = (await MainConsoleTests.ActivityLog(7, "", 0)).Max(entry => entry.LogID);

            Client.Check(await StartFirmwareUpgrade(system.TargetID, instance.InstanceNum, "http://images.norlevel.test/firmware.bin"));

            // The log entry must mention both the system's DNS name and the file name from the
            // URI.
            Assert.Contains(await MainConsoleTests.ActivityLog(7, Global.AMC_SERVICE, startLogID), entry => entry.Description.Contains(system.DNSName) && entry.Description.Contains("firmware.bin"));
        }

        [Fact]
        public async Task FirmwareUpgrade_WithAnEmptyUri_IsAHostError()
        {
            // Instance 1 is sent without enumerating; the empty URI alone is what the test expects
            // the host to reject.
            string error = await StartFirmwareUpgrade((await MainConsoleTests.FirstSystem()).TargetID, 1, "");

            Assert.True(Assert.Throws<HostException>(() => Client.Check(error)).ErrorCode > 0);
        }

        /// <summary>Start-FirmwareUpgrade as FirmwareUpgradeOnTarget sends it.</summary>
        private static async Task<string> StartFirmwareUpgrade(int targetID, int instanceNum, string uri)
        {
            SerializeFirmwareUpgradeRequest request = new SerializeFirmwareUpgradeRequest();
            request.session = await Client.Session();
            request.fwupgrade_req.TargetID = targetID;
            request.fwupgrade_req.InstanceNum = instanceNum;
            request.fwupgrade_req.Uri = uri;
            return Client.Read<DeserializeRestErrorStrings>(await Client.Send("Start-FirmwareUpgrade", Client.Json(request))).error;
        }

        /// <summary>USBREDIRECTION as the USB window sends it.</summary>
        private static async Task<string> Usb(int targetID, Redirection_Action action, string url)
        {
            SerializeUSBRedirectionRequest request = new SerializeUSBRedirectionRequest();
            request.session = await Client.Session();
            request.USB_redirection_request.TargetID = targetID;
            request.USB_redirection_request.RedirectionAction = action;
            request.USB_redirection_request.RedirectionUSBUri = url;
            return await Client.Send(Command.USBREDIRECTION, Client.Json(request));
        }

        /// <summary>USBGROUP as the USB window sends it for a group.</summary>
        private static async Task<string> UsbGroup(int groupID, Redirection_Action action, string url)
        {
            SerializeUSBRedirectionGroupRequest request = new SerializeUSBRedirectionGroupRequest();
            request.session = await Client.Session();
            request.USB_group_redirection.GroupID = (uint)groupID;
            request.USB_group_redirection.RedirectionAction = action;
            request.USB_group_redirection.RedirectionUSBUri = url;
            return await Client.Send(Command.USBGROUP, Client.Json(request));
        }

        private static async Task<List<USBRedirectionEmumerate>> EnumerateUsb(int targetID)
        {
            // Enumerate is sent through the same USBREDIRECTION request with a null URL.
            DeserializeRestErrorUSBRedirectionEmumerateList reply = Client.Read<DeserializeRestErrorUSBRedirectionEmumerateList>(await Usb(targetID, Redirection_Action.Enumerate, null));
            Client.Check(reply.error);
            // Each element of USB_instances is a JSON string that needs its own Read.
            return reply.USB_instances.Select(Client.Read<USBRedirectionEmumerate>).ToList();
        }

        /// <summary>TEXTREDIRECTION as the TextRedirection window and BootTextImage send it.</summary>
        internal static async Task<string> Text(uint targetID, Redirection_Action action, int instance)
        {
            SerializeTextRedirectionRequest request = new SerializeTextRedirectionRequest();
            request.session = await Client.Session();
            request.text_redirection_request.TargetID = targetID;
            request.text_redirection_request.RedirectionAction = action;
            // The instance is stored unsigned in the request, so the int argument is cast.
            request.text_redirection_request.RedirectionInstance = (uint)instance;
            return await Client.Send(Command.TEXTREDIRECTION, Client.Json(request));
        }

        private static async Task<List<TextRedirectionEmumerate>> EnumerateText(uint targetID)
        {
            // Enumerate sends instance 0 because the call lists all instances rather than acting
            // on one.
            DeserializeRestErrorTextRedirectionEmumerateList reply = Client.Read<DeserializeRestErrorTextRedirectionEmumerateList>(await Text(targetID, Redirection_Action.Enumerate, 0));
            Client.Check(reply.error);
            return reply.text_instances.Select(Client.Read<TextRedirectionEmumerate>).ToList();
        }
    }
}
