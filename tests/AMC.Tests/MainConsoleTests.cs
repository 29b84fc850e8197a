/*
 * Covers the reads the main window makes, namely session start, the group list, a group's systems,
 * inventory, the activity log and power status. It also holds the shared helpers ActivityLog,
 * FirstSystem, GroupList and GroupInfo that the other test classes call. Each helper gets a
 * session from Client.Session, sends one REST command, checks the reply's error, and reads each
 * element of the returned list with Client.Read. FirstSystem builds on GroupInfo, and several
 * tests elsewhere use it to pick the system they act on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>The main window's start, group tree, systems, inventory, activity log and power column.</summary>
    [Collection(StandInCollection.Name)]
    public class MainConsoleTests
    {
        [Fact]
        public async Task HostConnect_GivesASessionId()
        {
            // Client.Session performs the HOSTCONNECT; a usable session must carry a non-empty
            // UniqueID.
            Session session = await Client.Session();

            Assert.False(string.IsNullOrEmpty(session.UniqueID));
        }

        [Fact]
        public async Task GetGroups_ListsAllSystemsFirst_AndGetGroupInfoItsSystems()
        {
            // The host is expected to list All Systems first, under the fixed group ID
            // Global.DASH_SYSTEM_GROUPID.
            Groups allSystems = (await GroupList())[0];
            Assert.Equal(Global.DASH_SYSTEM_GROUPID, allSystems.GroupID);

            List<Targets> targets = await GroupInfo(allSystems.GroupID);

            Assert.NotEmpty(targets);
            Assert.All(targets, target => Assert.False(string.IsNullOrEmpty(target.DNSName)));
        }

        [Fact]
        public async Task GetTargetInfo_GivesTheSystemsInventoryItems()
        {
            SerializeInventoryRequest request = new SerializeInventoryRequest();
            request.session = await Client.Session();
            request.target.TargetID = (await FirstSystem()).TargetID;

            DeserializeRestErrorInventoryItemList reply = Client.Read<DeserializeRestErrorInventoryItemList>(await Global.RestRequestAsync(Command.GETTARGETINFO, Client.Json(request)));

            Client.Check(reply.error);
            // Only the first inventory item is checked, so the reply must hold at least one.
            InventoryItem item = Client.Read<InventoryItem>(reply.inventory[0]);
            Assert.False(string.IsNullOrEmpty(item.Header));
            // Every value in the item must be present, even if empty, so the inventory view can
            // show each pair.
            Assert.All(item.KeyValuePair, pair => Assert.NotNull(pair.Value));
        }

        [Fact]
        public async Task ActivityLog_AfterAnAction_IsFilteredBySeverityAndSourceFromTheStartId()
        {
            // Severity 7 with an empty source and start ID 0 is the query these tests use to find
            // the current highest log ID.
            int startLogID = (await ActivityLog(7, "", 0)).Max(entry => entry.LogID);
            // Embedding the baseline ID in the group name ties the log entry to this run.
            string name = "Logged " + startLogID;
            Client.Check(await GroupTests.GroupAction(Command.ADDGROUP, 0, name));

            // Three queries from the same baseline run with different severity and source filters.
            // The new entry should appear only under the one that matches it.
            List<ActivtyLogResponse> information = await ActivityLog((int)Event.Information, Global.AMC_SERVICE, startLogID);
            List<ActivtyLogResponse> errors = await ActivityLog((int)Event.Error | (int)Event.Warning, Global.AMC_SERVICE, startLogID);
            List<ActivtyLogResponse> otherSource = await ActivityLog(7, Global.NON_AMC_SERVICE, startLogID);

            Assert.Contains(information, entry => entry.Description.Contains(name));
            // Every entry returned must be newer than the baseline, have Information severity and
            // come from the AMC service, so the host applies all three filters, not just one.
            Assert.All(information, entry => Assert.True(entry.LogID > startLogID && entry.Severity == Event.Information && entry.SourceSystem == Global.AMC_SERVICE));
            Assert.DoesNotContain(errors, entry => entry.Description.Contains(name));
            Assert.DoesNotContain(otherSource, entry => entry.Description.Contains(name));
        }

        [Fact]
        public async Task PowerStatus_AfterAGroupPowerChange_ShowsEachSystemsNewState()
        {
            // Relies on a group named Lab Bench already existing; Single throws if it is missing
            // or duplicated.
            int groupID = (await GroupList()).Single(group => group.GroupName == "Lab Bench").GroupID;
            // Two power actions are sent in turn, and the status read afterwards should reflect
            // the last one.
            Client.Check(await DialogTests.GroupPower(groupID, 8));
            Client.Check(await DialogTests.GroupPower(groupID, 2));

            SerializeGroupPowerRequest request = new SerializeGroupPowerRequest();
            request.session = await Client.Session();
            request.group_power.GroupID = groupID;
            DeserializeRestErrorPowerGroupTargetList reply = Client.Read<DeserializeRestErrorPowerGroupTargetList>(await Global.RestRequestAsync(Command.POWERSTATUS, Client.Json(request)));

            Client.Check(reply.error);
            List<TargetPowerResponse> states = reply.target_power_info.Select(Client.Read<TargetPowerResponse>).ToList();
            // Sorting both sides checks that there is exactly one power entry for each member of
            // the group, whatever order the host returns them in.
            Assert.Equal((await GroupInfo(groupID)).Select(target => target.TargetID).OrderBy(id => id), states.Select(state => state.TargetID).OrderBy(id => id));
            Assert.All(states, state => Assert.Equal("On", state.LastPowerState));
        }

        /// <summary>ACTIVITYLOG as RefreshActivityLog sends it.</summary>
        internal static async Task<List<ActivtyLogResponse>> ActivityLog(int severity, string sourceSystem, int startLogID)
        {
            SerializeActivityLogData request = new SerializeActivityLogData();
            request.session = await Client.Session();
            request.activity_log_req.Severity = severity;
            request.activity_log_req.SourceSystem = sourceSystem;
            request.activity_log_req.ActivityLogStartLogID = startLogID;
            // The caller's severity, source and start ID go to the host unchanged, and the host
            // does the filtering.
            DeserializeRestErrorActivtyLogResponseList reply = Client.Read<DeserializeRestErrorActivtyLogResponseList>(await Global.RestRequestAsync(Command.ACTIVITYLOG, Client.Json(request)));
            Client.Check(reply.error);
            return reply.activity_log_response.Select(Client.Read<ActivtyLogResponse>).ToList();
        }

        /// <summary>The first system of All Systems.</summary>
        internal static async Task<Targets> FirstSystem()
        {
            // Indexing throws if All Systems is empty, so tests that call this need at least one
            // system.
            return (await GroupInfo(Global.DASH_SYSTEM_GROUPID))[0];
        }

        internal static async Task<List<Groups>> GroupList()
        {
            DeserializeRestErrorGroupsList reply = Client.Read<DeserializeRestErrorGroupsList>(await Global.RestRequestAsync(Command.GETGROUPS, await Client.SessionIdJson()));
            Client.Check(reply.error);
            // Each element of reply.group is a JSON string read into a Groups object.
            return reply.group.Select(Client.Read<Groups>).ToList();
        }

        internal static async Task<List<Targets>> GroupInfo(int groupID)
        {
            SerializeGroupInfoRequest request = new SerializeGroupInfoRequest();
            request.session = await Client.Session();
            request.group.GroupID = groupID;
            DeserializeRestErrorTargetsList reply = Client.Read<DeserializeRestErrorTargetsList>(await Global.RestRequestAsync(Command.GETGROUPINFO, Client.Json(request)));
            Client.Check(reply.error);
            // A group with no systems can come back with a null target list, which is returned as
            // an empty list so callers can count or search it safely.
            return reply.target == null ? new List<Targets>() : reply.target.Select(Client.Read<Targets>).ToList();
        }
    }
}
