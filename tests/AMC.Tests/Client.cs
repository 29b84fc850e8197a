using System;
using System.Threading.Tasks;
using NORLEVEL;

namespace AMC.Tests
{
    /// <summary>
    /// The console's own steps around each REST call: the session it registers (as heloAMCAsync does),
    /// the request serialized with JsonSerializable and the reply read with JSONDoubleSerializable.
    /// </summary>
    internal static class Client
    {
        /// <summary>
        /// Lazy makes Register run only once, so every test shares one HOSTCONNECT session. If
        /// registration fails, the faulted task stays cached and every later call sees the same
        /// failure.
        /// </summary>
        private static readonly Lazy<Task<string>> registration = new Lazy<Task<string>>(Register);

        /// <summary>The session JSON {"UniqueID":"…"} that Global.SESSIONIDJSON hands to every window.</summary>
        internal static Task<string> SessionIdJson()
        {
            // This is stored on Global so that console code reading SESSIONIDJSON awaits this same
            // registration task.
            Global.SESSIONIDJSON = registration.Value;
            return Global.SESSIONIDJSON;
        }

        /// <summary>The session object the windows put into their requests.</summary>
        internal static async Task<Session> Session()
        {
            Session session = new Session();
            JsonSerializable<Session>.Deserialize(ref session, await SessionIdJson());
            return session;
        }

        internal static string Json<T>(T request)
        {
            string json = null;
            JsonSerializable<T>.Serialize(request, ref json);
            return json;
        }

        internal static T Read<T>(string json)
        {
            return (T)JSONDoubleSerializable.ReadToObject(json, typeof(T));
        }

        /// <summary>Sends a request the way the windows that build their own request do: ConstructHttpRequest, then RestRequestAsync.</summary>
        internal static Task<string> Send(string command, string json)
        {
            return Global.RestRequestAsync(Global.ConstructHttpRequest(command, json));
        }

        /// <summary>Reads the error of a reply and raises it as the windows do.</summary>
        internal static void Check(string errorJson)
        {
            Global.CheckForHostErrorRest(Read<WinError>(errorJson));
        }

        private static async Task<string> Register()
        {
            Session session = new Session
            {
                ApplicationString = Global.APPLICATIONSTRING,
                Hostname = "amc-tests",
                IPAddress = "127.0.0.1",
                UniqueID = string.Empty,
                Username = "amc-tests"
            };
            DeserializeRestErrorSessionStrings reply = Read<DeserializeRestErrorSessionStrings>(await Global.RestRequestAsync(Command.HOSTCONNECT, Json(session)));
            // The reply's error is raised before its session member is read.
            Check(reply.error);
            // Only the UniqueID of the returned session is kept, serialized again as
            // {"UniqueID":"…"}.
            return Json(new SessionUniqueID { UniqueID = Read<Session>(reply.session).UniqueID });
        }
    }
}
