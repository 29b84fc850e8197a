using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    /// <summary>Jobs 27–30: boot to text image, USB redirection, firmware upgrade and text redirection.</summary>
    [Collection(StandInCollection.Name)]
    public class ImageTests
    {
        [Fact]
        public async Task TextRedirection_EnumerateConnectAndDisable()
        {
            uint targetID = await RedirectionTests.FirstSystem();
            TextRedirectionEmumerate instance = (await EnumerateText(targetID))[0];

            DeserializeRestErrorTextConnectStrings reply = Client.Read<DeserializeRestErrorTextConnectStrings>(await Text(targetID, Redirection_Action.Connect, instance.RedirectionInstance));

            Client.Check(reply.error);
            TextRedirectionConnect connect = Client.Read<TextRedirectionConnect>(reply.text_connect);
            Assert.False(string.IsNullOrEmpty(connect.Hostname));
            Assert.Equal(instance.RedirectionPort, (int)connect.RedirectionPort);
            Assert.Contains(connect.RedirectionProtocol.ToLower(), new[] { "ssh", "telnet" });
            Client.Check(Client.Read<DeserializeRestErrorStrings>(await Text(targetID, Redirection_Action.Disable, instance.RedirectionInstance)).error);
            Assert.Equal("Disabled", (await EnumerateText(targetID))[0].RedirectionStatus);
        }

        /// <summary>TEXTREDIRECTION as the TextRedirection window and BootTextImage send it.</summary>
        internal static async Task<string> Text(uint targetID, Redirection_Action action, int instance)
        {
            SerializeTextRedirectionRequest request = new SerializeTextRedirectionRequest();
            request.session = await Client.Session();
            request.text_redirection_request.TargetID = targetID;
            request.text_redirection_request.RedirectionAction = action;
            request.text_redirection_request.RedirectionInstance = (uint)instance;
            return await Client.Send(Command.TEXTREDIRECTION, Client.Json(request));
        }

        private static async Task<List<TextRedirectionEmumerate>> EnumerateText(uint targetID)
        {
            DeserializeRestErrorTextRedirectionEmumerateList reply = Client.Read<DeserializeRestErrorTextRedirectionEmumerateList>(await Text(targetID, Redirection_Action.Enumerate, 0));
            Client.Check(reply.error);
            return reply.text_instances.Select(Client.Read<TextRedirectionEmumerate>).ToList();
        }
    }
}
