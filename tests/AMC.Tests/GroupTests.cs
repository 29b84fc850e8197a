/*
 * Drives group and system membership through the host's GROUPCOMMAND and TARGETCOMMAND requests.
 * Each change is read back with the MainConsoleTests helpers, GroupList and GroupInfo, to confirm
 * it took. Every test creates its own group under a random name, so the tests do not depend on
 * groups made by other tests or earlier runs. GroupAction and TargetAction return the raw error
 * string, which tests pass to Client.Check; these tests expect Check to throw HostException with a
 * positive code when the host reports an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>Groups and their systems, and a system's authentication info.</summary>
    [Collection(StandInCollection.Name)]
    public class GroupTests
    {
        [Fact]
        public async Task AddGroup_ThenTheListHoldsIt()
        {
            string name = NewName();

            // ADDGROUP passes group ID 0 because the ID is not known until the host assigns one;
            // NewGroup later finds it by name.
            Client.Check(await GroupAction(Command.ADDGROUP, 0, name));

            Assert.Contains(await MainConsoleTests.GroupList(), group => group.GroupName == name);
        }

        [Fact]
        public async Task RenameGroup_ThenTheListShowsTheNewName()
        {
            int groupID = await NewGroup();
            string name = NewName();

            Client.Check(await GroupAction(Command.RENAMEGROUP, groupID, name));

            Assert.Equal(name, (await MainConsoleTests.GroupList()).Single(group => group.GroupID == groupID).GroupName);
        }

        [Fact]
        public async Task DeleteGroup_ThenItIsGone()
        {
            int groupID = await NewGroup();

            // DELETEGROUP is sent with a null name and only the group ID filled in.
            Client.Check(await GroupAction(Command.DELETEGROUP, groupID, null));

            Assert.DoesNotContain(await MainConsoleTests.GroupList(), group => group.GroupID == groupID);
        }

        [Fact]
        public async Task AddSystemsToGroup_ThenTheGroupListsThem()
        {
            int groupID = await NewGroup();
            // Takes the first two systems of All Systems, so the test needs at least two systems
            // to exist.
            List<int> systems = (await MainConsoleTests.GroupInfo(Global.DASH_SYSTEM_GROUPID)).Take(2).Select(target => target.TargetID).ToList();

            Client.Check(await TargetAction(Command.ADDTOGROUP, groupID, systems));

            // The group's IDs are sorted but the expected list is not. The assertion therefore
            // holds only when the first two systems of All Systems are already in ascending ID
            // order.
            Assert.Equal(systems, (await MainConsoleTests.GroupInfo(groupID)).Select(target => target.TargetID).OrderBy(id => id));
        }

        [Fact]
        public async Task RemoveSystemFromGroup_ThenTheGroupLacksIt()
        {
            int groupID = await NewGroup();
            List<int> systems = (await MainConsoleTests.GroupInfo(Global.DASH_SYSTEM_GROUPID)).Take(2).Select(target => target.TargetID).ToList();
            Client.Check(await TargetAction(Command.ADDTOGROUP, groupID, systems));

            // Removes only the first of the two systems, so exactly the second one should remain.
            Client.Check(await TargetAction(Command.REMOVEFROMGROUP, groupID, systems.Take(1).ToList()));

            Assert.Equal(systems.Skip(1), (await MainConsoleTests.GroupInfo(groupID)).Select(target => target.TargetID));
        }

        [Fact]
        public async Task DeleteSystem_ThenAllSystemsLacksIt()
        {
            // Discovers a new system so that the delete removes a system this test created, not
            // one that other tests rely on.
            int targetID = await DiscoveryTests.DiscoverHost("192.0.2.91");

            // DELETETARGET sends group ID 0 because the system is deleted outright, not removed
            // from a particular group.
            Client.Check(await TargetAction(Command.DELETETARGET, 0, new List<int> { targetID }));

            Assert.DoesNotContain(await MainConsoleTests.GroupInfo(Global.DASH_SYSTEM_GROUPID), target => target.TargetID == targetID);
        }

        [Fact]
        public async Task GetTargetSettings_GivesTheSystemsSchemeUserPortAndTransport()
        {
            SerializeTargetSettingsData request = new SerializeTargetSettingsData();
            request.session = await Client.Session();
            request.target_info.TargetID = (await MainConsoleTests.FirstSystem()).TargetID;

            // GETTARGETSETTINGS returns a JSON string inside target_settings that needs a second
            // Read to turn into TargetAuthenticationInfo.
            DeserializeRestErrorTargetSettingsStrings reply = Client.Read<DeserializeRestErrorTargetSettingsStrings>(await Global.RestRequestAsync(Command.GETTARGETSETTINGS, Client.Json(request)));

            Client.Check(reply.error);
            TargetAuthenticationInfo settings = Client.Read<TargetAuthenticationInfo>(reply.target_settings);
            Assert.Equal(Authentication.DIGEST, settings.Scheme);
            Assert.False(string.IsNullOrEmpty(settings.Username));
            Assert.True(settings.Port > 0);
            Assert.Equal(Transport.HTTPS, settings.Transport);
        }

        [Fact]
        public async Task AddGroup_UnderAnExistingName_IsAHostError()
        {
            string name = NewName();
            Client.Check(await GroupAction(Command.ADDGROUP, 0, name));

            // A second add under the same name does not throw at this point; the error comes back
            // as a string and surfaces only when it is checked.
            string error = await GroupAction(Command.ADDGROUP, 0, name);

            Assert.True(Assert.Throws<HostException>(() => Client.Check(error)).ErrorCode > 0);
        }

        private static string NewName()
        {
            // Eight hex characters from a new GUID, for example "Group 3f2a9c1b", make a name
            // clash with an existing group unlikely.
            return "Group " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static async Task<int> NewGroup()
        {
            string name = NewName();
            Client.Check(await GroupAction(Command.ADDGROUP, 0, name));
            // Single throws if the name is missing or appears twice, so a failed add or a name
            // clash shows up here.
            return (await MainConsoleTests.GroupList()).Single(group => group.GroupName == name).GroupID;
        }

        /// <summary>GROUPCOMMAND as contextMenuAddGroup, contextMenuRenameGroup and contextMenuDeleteGroup send it.</summary>
        internal static async Task<string> GroupAction(string action, int groupID, string name)
        {
            SerializeGroupActionRequest request = new SerializeGroupActionRequest();
            request.session = await Client.Session();
            request.group_action.GroupAction = action;
            request.group_action.GroupID = groupID;
            request.group_action.GroupName = name;
            // Only the error field of the reply is returned; callers check it themselves or
            // compare it against an expected failure.
            return Client.Read<DeserializeRestErrorStrings>(await Global.RestRequestAsync(Command.GROUPCOMMAND, Client.Json(request))).error;
        }

        /// <summary>TARGETCOMMAND as the system menu's add, remove and delete send it.</summary>
        internal static async Task<string> TargetAction(string action, int groupID, List<int> targetIDs)
        {
            SerializeTargetActionRequest request = new SerializeTargetActionRequest();
            request.session = await Client.Session();
            request.target_action.TargetAction = action;
            request.target_action.GroupID = groupID;
            request.target_action.TargetID = targetIDs;
            // TargetID takes a list, so one request can add, remove or delete several systems at
            // once.
            return Client.Read<DeserializeRestErrorStrings>(await Global.RestRequestAsync(Command.TARGETCOMMAND, Client.Json(request))).error;
        }
    }
}
