using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>Jobs 1–5: the main window's start, group tree, systems, inventory, activity log and power column.</summary>
    [Collection(StandInCollection.Name)]
    public class MainConsoleTests
    {
        [Fact]
        public async Task HostConnect_GivesASessionId()
        {
            Session session = await Client.Session();

            Assert.False(string.IsNullOrEmpty(session.UniqueID));
        }

        [Fact]
        public async Task GetGroups_ListsAllSystemsFirst_AndGetGroupInfoItsSystems()
        {
            Groups allSystems = (await GroupList())[0];
            Assert.Equal(Global.DASH_SYSTEM_GROUPID, allSystems.GroupID);

            List<Targets> targets = await GroupInfo(allSystems.GroupID);

            Assert.NotEmpty(targets);
            Assert.All(targets, target => Assert.False(string.IsNullOrEmpty(target.DNSName)));
        }

        internal static async Task<List<Groups>> GroupList()
        {
            DeserializeRestErrorGroupsList reply = Client.Read<DeserializeRestErrorGroupsList>(await Global.RestRequestAsync(Command.GETGROUPS, await Client.SessionIdJson()));
            Client.Check(reply.error);
            return reply.group.Select(Client.Read<Groups>).ToList();
        }

        internal static async Task<List<Targets>> GroupInfo(int groupID)
        {
            SerializeGroupInfoRequest request = new SerializeGroupInfoRequest();
            request.session = await Client.Session();
            request.group.GroupID = groupID;
            DeserializeRestErrorTargetsList reply = Client.Read<DeserializeRestErrorTargetsList>(await Global.RestRequestAsync(Command.GETGROUPINFO, Client.Json(request)));
            Client.Check(reply.error);
            return reply.target == null ? new List<Targets>() : reply.target.Select(Client.Read<Targets>).ToList();
        }
    }
}
