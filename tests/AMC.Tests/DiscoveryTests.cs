/*
 * Exercises discovery, settings and domain account checks through the same serialize, send and
 * read steps the console windows use. The discovery tests send an IP range, then read All Systems
 * (Global.DASH_SYSTEM_GROUPID) through MainConsoleTests.GroupInfo to see which addresses were
 * added. The settings test writes a settings object, reads it back with GETALLSETTINGS, and reads
 * one key with GETSETTINGS. Discover and DiscoverHost are internal; they return the raw reply or
 * the new system's id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>Discovery and settings.</summary>
    [Collection(StandInCollection.Name)]
    public class DiscoveryTests
    {
        [Fact]
        public async Task DiscoverIPRange_ThenAllSystemsHoldsItsSystems()
        {
            // The range covers .10 to .12 inclusive, but only its two ends are asserted.
            DeserializeRestErrorDiscoveryResponseStrings reply = await Discover(new DASHDiscoveryRequest { DiscoveryType = DASHDiscoveryRequest.Discoverytype.IPRange, IPStartRange = "198.51.100.10", IPEndRange = "198.51.100.12" });

            // disocvery_res must be present in the reply whatever the error says, so its presence
            // is checked before Check can throw.
            Assert.NotNull(reply.disocvery_res);
            Client.Check(reply.error);
            List<string> addresses = (await MainConsoleTests.GroupInfo(Global.DASH_SYSTEM_GROUPID)).Select(target => target.IP4Address).ToList();
            Assert.Contains("198.51.100.10", addresses);
            Assert.Contains("198.51.100.12", addresses);
        }

        [Fact]
        public async Task DiscoverEmptyRange_IsTheErrorDiscoveryShowsAsFailed()
        {
            // A range of the single address .255 is expected to find no system, and the service
            // answers with an error whose code is positive.
            DeserializeRestErrorDiscoveryResponseStrings reply = await Discover(new DASHDiscoveryRequest { DiscoveryType = DASHDiscoveryRequest.Discoverytype.IPRange, IPStartRange = "198.51.100.255", IPEndRange = "198.51.100.255" });

            // Even on failure the reply must hold disocvery_res; the service's Handle fills each
            // member an entry lists with {} or an empty array when a command fails.
            Assert.NotNull(reply.disocvery_res);
            Assert.True(Assert.Throws<HostException>(() => Client.Check(reply.error)).ErrorCode > 0);
        }

        [Fact]
        public async Task SetSettings_ThenGetAllSettingsReturnsThem_AndAMCIsConfigured()
        {
            SerializeSetSettingsRequest request = new SerializeSetSettingsRequest();
            request.session = await Client.Session();
            request.settings.HttpPort = "623";
            request.settings.HttpsPort = "664";
            request.settings.DefaultTransport = Transport.HTTPS;
            request.settings.AuthenticationListChanged = true;
            // The two entries carry priorities 1 and 2, the order the assertion below sorts by.
            request.settings.AuthenticationList = new List<AuthenticationList>
            {
                new AuthenticationList { Identifier = "lab", Username = "admin", Password = "Dash#2026", Priority = 1, Scheme = Authentication.DIGEST, SchemeString = "Digest", Port = 664, Transport = Transport.HTTPS },
                new AuthenticationList { Identifier = "bench", Username = "bench", Password = "Bench#2026", Priority = 2, Scheme = Authentication.DIGEST, SchemeString = "Digest", Port = 623, Transport = Transport.HTTP }
            };
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Global.RestRequestAsync(Command.SETSETTINGS, Client.Json(request))).error);

            // GETALLSETTINGS takes only the session JSON as its body.
            DeserializeRestErrorSettingsStrings reply = Client.Read<DeserializeRestErrorSettingsStrings>(await Global.RestRequestAsync(Command.GETALLSETTINGS, await Client.SessionIdJson()));

            Client.Check(reply.error);
            SettingClass settings = Client.Read<SettingClass>(reply.settings);
            // Sorting by Priority before comparing means the order the service stores the entries
            // in does not matter; the result must be lab, then bench.
            Assert.Equal(new[] { "lab", "bench" }, settings.AuthenticationList.OrderBy(entry => entry.Priority).Select(entry => entry.Identifier));
            Assert.Equal("623", settings.HttpPort);
            Assert.Equal("664", settings.HttpsPort);
            Assert.NotNull(settings.acmsSettings);
            // After a successful SETSETTINGS, the AMCConfigured key is expected to read "Yes".
            Assert.Equal("Yes", (await Setting("AMCConfigured")).Value);
        }

        [Fact]
        public async Task CheckDomainAccount_WithAWrongPassword_IsTheDomainLogonError()
        {
            SerializeDomainAccountRequest request = new SerializeDomainAccountRequest();
            request.session = await Client.Session();
            request.domain_account.Username = "amcadmin";
            request.domain_account.Password = "wrong";

            string error = Client.Read<DeserializeRestErrorStrings>(await Global.RestRequestAsync(Command.CHECKDOMAINACCOUNT, Client.Json(request))).error;

            // 0x1007 (4103) is Err.DomainAccount in the service's error table; a rejected domain
            // password must give exactly this code.
            Assert.Equal(0x1007, Assert.Throws<HostException>(() => Client.Check(error)).ErrorCode);
        }

        /// <summary>DASHDISCOVER as Discovery.dashDiscover sends it.</summary>
        internal static async Task<DeserializeRestErrorDiscoveryResponseStrings> Discover(DASHDiscoveryRequest discovery)
        {
            SerializeDiscoveryRequest request = new SerializeDiscoveryRequest();
            request.session = await Client.Session();
            request.disocvery_req = discovery;
            // The reply is returned unchecked so a test can inspect disocvery_res and the error
            // separately.
            return Client.Read<DeserializeRestErrorDiscoveryResponseStrings>(await Client.Send(Command.DASHDISCOVER, Client.Json(request)));
        }

        /// <summary>Discovers one host and gives the id it has in All Systems.</summary>
        internal static async Task<int> DiscoverHost(string address)
        {
            Client.Check((await Discover(new DASHDiscoveryRequest { DiscoveryType = DASHDiscoveryRequest.Discoverytype.SingleHost, SingleHost = address })).error);
            // Single throws unless exactly one All Systems entry has this address, so the helper
            // needs the address to appear exactly once after discovery.
            return (await MainConsoleTests.GroupInfo(Global.DASH_SYSTEM_GROUPID)).Single(target => target.IP4Address == address).TargetID;
        }

        /// <summary>GETSETTINGS as MainConsole.GetSettings sends it.</summary>
        private static async Task<KeyValue> Setting(string key)
        {
            SerializeSettingsRequest request = new SerializeSettingsRequest();
            request.key.Key = key;
            request.session.UniqueID = (await Client.Session()).UniqueID;
            DeserializeRestErrorKeyValueStrings reply = Client.Read<DeserializeRestErrorKeyValueStrings>(await Global.RestRequestAsync(Command.GETSETTINGS, Client.Json(request)));
            Client.Check(reply.error);
            // The value comes back in its own JSON string and is read as a KeyValue only after the
            // error has been checked.
            return Client.Read<KeyValue>(reply.value);
        }
    }
}
