/*
 * Drives KVM, remote access and boot to BIOS through one "dash-KVMRedirection" request, which the
 * Kvm helper builds from a target, an action and an instance number. Each test enumerates the
 * first system's KVM instances, picks one by protocol or name, and uses its position in the list
 * as the instance number. It then acts on that instance and enumerates again to read its status.
 * Sessions that get started are ended or disabled inside the test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>KVM, remote access and boot to BIOS, all through "dash-KVMRedirection".</summary>
    [Collection(StandInCollection.Name)]
    public class RedirectionTests
    {
        [Fact]
        public async Task Kvm_EnumerateStartAndEnd()
        {
            uint targetID = (uint)(await MainConsoleTests.FirstSystem()).TargetID;
            // The position in the enumerated list is sent as the instance number, so the test
            // assumes the host numbers instances in enumeration order.
            uint instance = (uint)(await EnumerateKvm(targetID)).FindIndex(kvm => kvm.RedirectionSAPName == "Realtek Software KVM");

            DeserializeRestErrorKVMStartStrings reply = Client.Read<DeserializeRestErrorKVMStartStrings>(await Kvm(targetID, Redirection_Action.Start, instance));

            Client.Check(reply.error);
            KVMRedirectionStart start = Client.Read<KVMRedirectionStart>(reply.KVM_start);
            Assert.False(string.IsNullOrEmpty(start.IP4Address));
            // The status is read by the same index after a fresh enumeration.
            Assert.Equal("Enabled", (await EnumerateKvm(targetID))[(int)instance].RedirectionStatus);
            // SessionEnd, not Disable, is the action that closes a started KVM session.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Kvm(targetID, Redirection_Action.SessionEnd, instance)).error);
            Assert.Equal("Disabled", (await EnumerateKvm(targetID))[(int)instance].RedirectionStatus);
        }

        [Fact]
        public async Task RemoteAccess_EnableThenEnumerateShowsItEnabled_ThenDisable()
        {
            uint targetID = (uint)(await MainConsoleTests.FirstSystem()).TargetID;
            // Remote access is switched with Enable and Disable rather than Start and SessionEnd.
            uint instance = (uint)(await EnumerateKvm(targetID)).FindIndex(kvm => kvm.RedirectionProtocol == "RDP");

            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Kvm(targetID, Redirection_Action.Enable, instance)).error);
            Assert.Equal("Enabled", (await EnumerateKvm(targetID))[(int)instance].RedirectionStatus);

            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Kvm(targetID, Redirection_Action.Disable, instance)).error);
            Assert.Equal("Disabled", (await EnumerateKvm(targetID))[(int)instance].RedirectionStatus);
        }

        [Fact]
        public async Task BootToBios_StartsTheBiosKvm_AndReadsTheIPInterfaces()
        {
            uint targetID = (uint)(await MainConsoleTests.FirstSystem()).TargetID;
            uint instance = (uint)(await EnumerateKvm(targetID)).FindIndex(kvm => kvm.RedirectionProtocol == "VNC-RFB-BDA");

            DeserializeRestErrorKVMStartStrings reply = Client.Read<DeserializeRestErrorKVMStartStrings>(await Kvm(targetID, Redirection_Action.Start, instance));
            Client.Check(reply.error);
            // The session is ended before the assertions, so a failed check does not leave the
            // BIOS KVM running.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Kvm(targetID, Redirection_Action.SessionEnd, instance)).error);

            Assert.Equal("VNC-RFB-BDA", Client.Read<KVMRedirectionStart>(reply.KVM_start).RedirectionProtocol);
            SerializeSytemHealthRequest request = new SerializeSytemHealthRequest();
            request.session = await Client.Session();
            request.target.TargetID = (int)targetID;
            // get-IPInterfaces is sent with a system health request that carries only the target
            // ID.
            DeserializeRestErrorInventoryItemList interfaces = Client.Read<DeserializeRestErrorInventoryItemList>(await Client.Send("get-IPInterfaces", Client.Json(request)));
            Client.Check(interfaces.error);
            // Every interface item must list an "IPv4 Address" key for the BIOS session to be
            // reachable.
            Assert.All(interfaces.inventory.Select(Client.Read<InventoryItem>), item => Assert.Contains(item.KeyValuePair, pair => pair.Key == "IPv4 Address"));
        }

        [Fact]
        public async Task StartOnAnInstanceThatDoesNotExist_IsAHostError()
        {
            uint targetID = (uint)(await MainConsoleTests.FirstSystem()).TargetID;

            // The instance count is one past the last index: with three instances at 0, 1 and 2,
            // instance 3 is requested, and it does not exist.
            string error = Client.Read<DeserializeRestErrorKVMStartStrings>(await Kvm(targetID, Redirection_Action.Start, (uint)(await EnumerateKvm(targetID)).Count)).error;

            Assert.True(Assert.Throws<HostException>(() => Client.Check(error)).ErrorCode > 0);
        }

        /// <summary>dash-KVMRedirection as the KVM, RemoteAccess and BootToBIOS windows send it.</summary>
        private static async Task<string> Kvm(uint targetID, Redirection_Action action, uint instance)
        {
            SerializeKVMRedirectionRequest request = new SerializeKVMRedirectionRequest();
            request.session = await Client.Session();
            request.KVM_redirection_request.TargetID = targetID;
            request.KVM_redirection_request.RedirectionAction = action;
            request.KVM_redirection_request.RedirectionInstance = instance;
            // Returns the raw reply, because the reply type depends on the action: Start and
            // Enumerate carry extra data, while the others carry only an error.
            return await Client.Send("dash-KVMRedirection", Client.Json(request));
        }

        private static async Task<List<KVMRedirectionEmumerate>> EnumerateKvm(uint targetID)
        {
            // Enumerate sends instance 0 because it lists all instances.
            DeserializeRestErrorKVMInstancesList reply = Client.Read<DeserializeRestErrorKVMInstancesList>(await Kvm(targetID, Redirection_Action.Enumerate, 0));
            Client.Check(reply.error);
            return reply.KVM_instances.Select(Client.Read<KVMRedirectionEmumerate>).ToList();
        }
    }
}
