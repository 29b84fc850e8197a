/*
 * Checks the shared client helpers. RestRequestAsync turns a network failure into the same
 * error-bearing reply a host would send, and CheckForHostErrorRest turns a non-zero code into a
 * HostException. The tests also cover the names of the authentication schemes, whether trace lines
 * stay whole when many threads write at once, and how messages get a trailing dot. The class
 * shares an xUnit collection with the other test classes, so xUnit runs their tests one after
 * another rather than in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NORLEVEL;
using Xunit;

namespace AMC.Tests
{
    [Collection(StandInCollection.Name)]
    public class GlobalTests
    {
        [Fact]
        public async Task RestRequestAsync_HandsOnATransportFailureAsAnErrorTheCallersRead()
        {
            // Binding to port 0 lets the OS pick a free port. Stopping the listener right away
            // leaves that port closed, so the request fails at the transport level without needing
            // a real host.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int deadPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://localhost:" + deadPort + "/AMCServices/" + Command.HOSTCONNECT);
            request.Method = "POST";
            request.ContentLength = 0;

            // No exception is expected here; the failure comes back as a reply whose error field
            // holds a serialized WinError.
            DeserializeRestErrorStrings reply = Client.Read<DeserializeRestErrorStrings>(await Global.RestRequestAsync(request));

            WinError error = Client.Read<WinError>(reply.error);
            // A code of -1 marks a transport failure, as opposed to a code returned by the host.
            Assert.Equal(-1, error.ErrorCode);
            Assert.False(string.IsNullOrEmpty(error.ErrorMessage));
        }

        [Fact]
        public void CheckForHostErrorRest_ThrowsOnlyForANonZeroCode()
        {
            // A zero code with an empty message must return without throwing.
            Global.CheckForHostErrorRest(new WinError { ErrorCode = 0, ErrorMessage = "" });

            HostException failure = Assert.Throws<HostException>(() => Global.CheckForHostErrorRest(new WinError { ErrorCode = 6504, ErrorMessage = "No USB redirection instance." }));
            Assert.Equal(6504, failure.ErrorCode);
            Assert.Equal("No USB redirection instance.", failure.Message);

            // A negative code throws as well, so any non-zero code fails, not only positive ones.
            HostException transport = Assert.Throws<HostException>(() => Global.CheckForHostErrorRest(new WinError { ErrorCode = -1, ErrorMessage = "The operation has timed out." }));
            Assert.Equal(-1, transport.ErrorCode);
        }

        [Fact]
        public void AuthenticationSchemes_NameEachSchemeDistinctlyFromTheResources()
        {
            // Counts distinct non-empty names, so two schemes sharing a name or a scheme with an
            // empty name would bring the count below three.
            Assert.Equal(3, Authentication_Schemes.authenticationScheme_Dictionary.Values.Distinct().Count(name => !string.IsNullOrEmpty(name)));
            Assert.Equal(Global.rmLookup.GetString("ActiveDirectory") + " *", Authentication_Schemes.authenticationScheme_Dictionary[Authentication.GSSUSER]);
        }

        [Fact]
        public void LogTrace_KeepsEachLineWholeWhenThreadsLogAtOnce()
        {
            // The GUID suffix keeps lines left in the same log file by earlier runs from being
            // counted.
            string marker = "concurrent-" + Guid.NewGuid().ToString("N");

            // Makes 4000 trace calls on up to four threads at once, so writes can interleave.
            Parallel.For(0, 4000, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i => Log.Trace(marker + " line " + i));

            // Gets the log path by casting through the listener's writer, which assumes a
            // StreamWriter over a FileStream; any other writer makes the cast throw.
            string logFile = ((FileStream)((StreamWriter)Log.LogListener.Writer).BaseStream).Name;
            string text;
            // FileShare.ReadWrite is needed because the logger still holds the file open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                text = reader.ReadToEnd();
            }
            // A line matches only if it starts with a non-space, has a bracketed number followed
            // by three spaces, then the marker and its index, and ends there. A torn or merged
            // line fails to match.
            Regex wholeLine = new Regex(@"^\S.*\[\d+\]   " + marker + @" line (\d+)\r?$", RegexOptions.Multiline);
            // Distinct indices must total 4000, so every call produced one whole line.
            Assert.Equal(4000, wholeLine.Matches(text).Select(match => match.Groups[1].Value).Distinct().Count());
            // The raw marker count must also be 4000, so no fragment or duplicate of a line
            // appears anywhere else.
            Assert.Equal(4000, Regex.Matches(text, marker).Count);
        }

        [Fact]
        public void StringEndsWithDot_EndsTheMessageWithOneDot()
        {
            Assert.Equal("No BootToTextImage data found.", Utils.StringEndsWithDot("No BootToTextImage data found"));
            // The trailing CRLF is dropped and the existing dot is kept, so the result ends in one
            // dot, not two.
            Assert.Equal("Access is denied.", Utils.StringEndsWithDot("Access is denied.\r\n"));
            Assert.Equal(string.Empty, Utils.StringEndsWithDot(null));
        }
    }
}
