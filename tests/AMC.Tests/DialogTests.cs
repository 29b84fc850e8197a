/*
 * Drives the power, boot configuration, alert, inventory, record log and health commands end to
 * end. Each test builds the request object a console window would build, serializes it through
 * Client, sends it over HTTPS and reads the double-serialized reply, whose error member
 * Client.Check raises. The private helpers at the bottom each wrap one command. Most tests write
 * with one call and read the result back with another. Because the service keeps its state in
 * memory, the tests work on the first system from MainConsoleTests.FirstSystem and compare against
 * values read at run time rather than fixed seed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>Power, boot configuration, alerts, inventory refresh, record log and health.</summary>
    [Collection(StandInCollection.Name)]
    public class DialogTests
    {
        [Fact]
        public async Task SetPowerState_ThenGetPowerStateReadsIt()
        {
            uint targetID = (uint)(await MainConsoleTests.FirstSystem()).TargetID;
            // Single throws unless exactly one supported state has value 8, so the first system
            // must advertise that state exactly once; the same value is then sent and expected
            // back.
            int offSoft = (await SupportedPowerStates(targetID)).Single(state => state.Value == 8).Value;

            // The SETPOWERSTATE reply carries only an error member, so checking that member is the
            // whole result of the call.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Power(Command.SETPOWERSTATE, targetID, (uint)offSoft)).error);

            // Power always fills setPowerState, so a read sends 0 there; the reading comes back in
            // power_response, itself a JSON document inside a string, hence the second Read.
            DeserializeRestErrorPowerResponseStrings reply = Client.Read<DeserializeRestErrorPowerResponseStrings>(await Power(Command.GETPOWERSTATE, targetID, 0));
            Client.Check(reply.error);
            Assert.Equal(offSoft, Client.Read<PowerResponse>(reply.power_response).PowerStateValue);
        }

        [Fact]
        public async Task PowerOfAnUnknownSystem_IsAHostError()
        {
            // Id 9999 is taken to be absent from All Systems; the service still answers HTTP 200,
            // and the failure lives only in the reply's error member.
            string error = Client.Read<DeserializeRestErrorPowerResponseStrings>(await Power(Command.GETPOWERSTATE, 9999, 0)).error;

            // Check is expected to turn an error with a positive ErrorCode into a HostException;
            // only the sign of the code is asserted, not which code.
            Assert.True(Assert.Throws<HostException>(() => Client.Check(error)).ErrorCode > 0);
        }

        [Fact]
        public async Task ChangeBootOrder_ThenEnumerateShowsTheNewOrder()
        {
            uint targetID = (uint)(await MainConsoleTests.FirstSystem()).TargetID;
            // The new order is the device list of boot instance 0 reversed; for example [A, B, C]
            // becomes [C, B, A].
            string[] newOrder = (await EnumerateBoot(targetID))[0].BootDevices.Reverse().ToArray();

            SerializeBootconfigRequest request = new SerializeBootconfigRequest();
            request.session = await Client.Session();
            request.boot_config.TargetID = targetID;
            request.boot_config.BootConfigAction = BootConfigRequest.BootConfig_Action.ChangeBootOrder;
            // Instances are 0-based positions in the system's boot list, so 0 is the same instance
            // EnumerateBoot returns at index 0.
            request.boot_config.BootConfigInstance = 0;
            request.boot_config.BootDevicesNewOrder = newOrder;
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Client.Send(Command.BOOTCONFIG, Client.Json(request))).error);

            // Assert.Equal compares the two sequences element by element, so the enumerated
            // devices must come back in exactly the new order.
            Assert.Equal(newOrder, (await EnumerateBoot(targetID))[0].BootDevices);
        }

        [Fact]
        public async Task UpdateAlertFiltersOverHttp_ThenEnumerateShowsThem()
        {
            int targetID = (await MainConsoleTests.FirstSystem()).TargetID;
            // The two filters come from the system's own filter collection, read at run time so
            // the test needs no seed values; Take(2) yields fewer if the collection is shorter.
            string[] filters = Client.Read<IndicationEnumerate>(Client.Read<DeserializeRestErrorIndicationStrings>(await Indication(IndicationRequest.Indication_Action.Enumerate, null, targetID)).indication_instance).FilterCollection.Take(2).ToArray();

            // UpdateHTTP sends the chosen filters; the later Enumerate must list them as
            // subscribed, in the same order, with the scheme HTTP.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Indication(IndicationRequest.Indication_Action.UpdateHTTP, filters, targetID)).error);

            IndicationEnumerate indication = Client.Read<IndicationEnumerate>(Client.Read<DeserializeRestErrorIndicationStrings>(await Indication(IndicationRequest.Indication_Action.Enumerate, null, targetID)).indication_instance);
            Assert.Equal(filters, indication.FiltersSubscribed);
            Assert.Equal("HTTP", indication.Scheme);
        }

        [Fact]
        public async Task InventoryRefresh_IsAcceptedAndLogged()
        {
            Targets system = await MainConsoleTests.FirstSystem();
            // The highest LogID before the request marks where new entries start; Max throws if
            // this first query returns no entries.
            int startLogID = (await MainConsoleTests.ActivityLog(7, "", 0)).Max(entry => entry.LogID);
            SerializeInventoryRequest request = new SerializeInventoryRequest();
            request.session = await Client.Session();
            request.target.TargetID = system.TargetID;

            // This call goes through the RestRequestAsync overload that takes the command and body
            // directly, not through Client.Send.
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Global.RestRequestAsync(Command.BGINVENTORY, Client.Json(request))).error);
            // CLEARJOBQUEUE carries only the session JSON, and its reply is not checked.
            await Global.RestRequestAsync(Command.CLEARJOBQUEUE, await Client.SessionIdJson());

            // Passes if any Global.AMC_SERVICE entry read after startLogID names the system's DNS
            // name in its description.
            Assert.Contains(await MainConsoleTests.ActivityLog(7, Global.AMC_SERVICE, startLogID), entry => entry.Description.Contains(system.DNSName));
        }

        [Fact]
        public async Task RecordLog_GivesTheSystemsEntries()
        {
            SerializeRecordLogRequest request = new SerializeRecordLogRequest();
            request.session = await Client.Session();
            request.bticonfig_req.TargetID = (await MainConsoleTests.FirstSystem()).TargetID;

            // The command is named by a literal string here rather than a Command constant.
            DeserializeRestErrorLogEntryList reply = Client.Read<DeserializeRestErrorLogEntryList>(await Client.Send("LogEntryAll-System", Client.Json(request)));

            Client.Check(reply.error);
            // Each reclogs element is a string holding one JSON document, so each is read on its
            // own.
            List<LogEntry> entries = reply.reclogs.Select(Client.Read<LogEntry>).ToList();
            Assert.NotEmpty(entries);
            // Enum.Parse throws on a SEV that names no member, which fails the test; a numeric SEV
            // such as "99" parses but fails IsDefined unless defined. TS must be at most 16
            // characters, all digits, so an empty TS also passes.
            Assert.All(entries, entry => Assert.True(Enum.IsDefined(typeof(Event), Enum.Parse(typeof(Event), entry.SEV)) && entry.TS.Length <= 16 && entry.TS.All(char.IsDigit)));
        }

        [Fact]
        public async Task SystemHealth_GivesTheSystemsHealthItems()
        {
            SerializeSytemHealthRequest request = new SerializeSytemHealthRequest();
            request.session = await Client.Session();
            request.target.TargetID = (await MainConsoleTests.FirstSystem()).TargetID;

            DeserializeRestErrorInventoryItemList reply = Client.Read<DeserializeRestErrorInventoryItemList>(await Client.Send(Command.SYSTEMHEALTH, Client.Json(request)));

            Client.Check(reply.error);
            // Assert.All passes on an empty list, so only items that are returned must each have a
            // header and at least one key-value pair.
            Assert.All(reply.inventory.Select(Client.Read<InventoryItem>), item => Assert.True(item.Header != null && item.KeyValuePair.Count > 0));
        }

        /// <summary>DASHPOWER as PowerManagement sends it.</summary>
        private static async Task<string> Power(string action, uint targetID, uint powerState)
        {
            SerializePowerReqData request = new SerializePowerReqData();
            // Only the session's UniqueID is copied into the request's own session object; the
            // action string decides what DASHPOWER does.
            request.session.UniqueID = (await Client.Session()).UniqueID;
            request.power_req.PowerAction = action;
            request.power_req.TargetID = targetID;
            request.power_req.setPowerState = powerState;
            return await Client.Send(Command.DASHPOWER, Client.Json(request));
        }

        private static async Task<List<SupportedPowerState>> SupportedPowerStates(uint targetID)
        {
            SerializeSupportedPowerProfilesData request = new SerializeSupportedPowerProfilesData();
            request.session.UniqueID = (await Client.Session()).UniqueID;
            request.target.TargetID = (int)targetID;
            // A failed reply is raised by Check before the list is read; each supported state is
            // then read from its own JSON string.
            DeserializeRestErrorSupportedPowerStateList reply = Client.Read<DeserializeRestErrorSupportedPowerStateList>(await Client.Send(Command.GETTARGETSUPPORTEDPOWERSTATES, Client.Json(request)));
            Client.Check(reply.error);
            return reply.supported_power_states.Select(Client.Read<SupportedPowerState>).ToList();
        }

        /// <summary>DASHPOWERGROUP as PowerManagement.ScheduleGroupPowerState sends it.</summary>
        internal static async Task<string> GroupPower(int groupID, uint powerState)
        {
            SerializePowerReqGroupData request = new SerializePowerReqGroupData();
            request.session.UniqueID = (await Client.Session()).UniqueID;
            request.power_req_g.GroupID = (uint)groupID;
            request.power_req_g.setPowerState = powerState;
            // The error document is returned unchecked, so the caller decides whether to Check it
            // or to expect a failure.
            return Client.Read<DeserializeRestErrorStrings>(await Client.Send(Command.DASHPOWERGROUP, Client.Json(request))).error;
        }

        private static async Task<List<BootConfigEmumerate>> EnumerateBoot(uint targetID)
        {
            SerializeBootconfigRequest request = new SerializeBootconfigRequest();
            request.session = await Client.Session();
            request.boot_config.TargetID = targetID;
            request.boot_config.BootConfigAction = BootConfigRequest.BootConfig_Action.Enumerate;
            DeserializeRestErrorBootConfigList reply = Client.Read<DeserializeRestErrorBootConfigList>(await Client.Send(Command.BOOTCONFIG, Client.Json(request)));
            Client.Check(reply.error);
            // Each boot instance is read from its own JSON string; the boot order test treats the
            // list position as the instance number.
            return reply.boot_config_instances.Select(Client.Read<BootConfigEmumerate>).ToList();
        }

        /// <summary>INDICATION as Indication.SendIndicationCommand sends it.</summary>
        private static async Task<string> Indication(IndicationRequest.Indication_Action action, string[] filters, int targetID)
        {
            SerializeAlertRequest request = new SerializeAlertRequest();
            request.session = await Client.Session();
            request.indication_req.IndicationAction = action;
            // For Enumerate the filter list is null, and Client.Json serializes the request as it
            // stands.
            request.indication_req.FilterList = filters;
            request.indication_req.TargetID = targetID;
            return await Client.Send(Command.INDICATION, Client.Json(request));
        }
    }
}
