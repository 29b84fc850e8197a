using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace NORLEVEL
{
    /// <summary>
    /// Values and helpers shared by every window: constants, session, REST calls, help and theme.
    /// Its static fields hold no WPF types.
    /// </summary>
    public static class Global
    {
        #region Constants
        public const string APPNAME = "AMC";
        public const string APPLICATIONSTRING = "AMC Console";
        public const string LOGFILENAME = "AMC.log";
        public const string OLDLOGFILENAME = "AMC.old.log";
        public const long LOGFILESIZE = 10 * 1024 * 1024;
        public const string HELPFILENAME = "AMCHelp.html";

        public const int DASH_SYSTEM_GROUPID = 1;
        public const int ActivityLogRefresh = 5;
        public const int PowerStateRefresh = 10;

        public const string SELECT_ALL = "All";
        public const string INFORMATION = "Information";
        public const string WARNING = "Warning";
        public const string ERROR = "Error";
        public const string AMC_SERVICE = "AMC Service";
        public const string NON_AMC_SERVICE = "Non-AMC Service";

        public const int PASSWORD_LENGTH = 64;
        public const int DIGEST_USERNAME_LENGTH = 64;
        public const int AD_USERNAME_LENGTH = 104;
        #endregion

        #region Settings
        public static readonly ResourceManager rmLookup = Properties.Resources.ResourceManager;

        public static readonly string CUSTOM_UI_SETTINGS_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APPNAME, "CustomUI_Settings.json");

        private static readonly AMCConf amcConf = new AMCConf();
        public static string CONNECTED_WEBSERVICE = amcConf.AMCService;
        public static int CONNECTED_WEBPORT = amcConf.WebPort;
        public static int CONNTECTED_ALERTPORT = amcConf.AlertPort;
        public static int CONNTECTED_ALERTPORT_HTTPS = amcConf.AlertPortHTTPS;
        #endregion

        #region State shared by the windows
        /// <summary>
        /// The registration with the AMC service; its result is the session JSON {"UniqueID":"…"}.
        /// </summary>
        public static Task<string> SESSIONIDJSON { get; set; }
        public static string sessionID;

        public static ArrayList VNCProcess_List = new ArrayList();
        public static bool Decision;
        public static bool IsrowAdded;
        public static bool IsrowDeleted;
        public static int cmb_selectthemeValue;
        public static bool _LoadingSettingsWindowfirsttime = true;
        public static bool BOOT_CONFIG_ADVANCED;
        public static double previousWindowHeight;
        public static double requireddiffrenceHeight = 40;
        #endregion

        #region REST
        /// <summary>
        /// Posts the JSON to the AMC service command on a worker thread and returns the response body.
        /// </summary>
        public static Task<string> RestRequestAsync(string command, string json)
        {
            return Task.Run(() => ToRestErrorStrings(new AMCRestHost().CallRestApi(command, json)));
        }

        /// <summary>
        /// Sends the request made by ConstructHttpRequest on a worker thread and returns the response body.
        /// </summary>
        public static Task<string> RestRequestAsync(HttpWebRequest request)
        {
            return Task.Run(() => ToRestErrorStrings(new AMCRestHost().CallRestApi(request)));
        }

        /// <summary>
        /// Builds the POST request of an AMC service command with its JSON body.
        /// </summary>
        public static HttpWebRequest ConstructHttpRequest(string command, string json)
        {
            AMCRestHost.IgnoreBadCertificates();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://localhost:3276/AMCServices/" + command);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.KeepAlive = true;
            request.Timeout = 500000;
            byte[] dataToSend = Encoding.UTF8.GetBytes(json);
            request.ContentLength = dataToSend.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(dataToSend, 0, dataToSend.Length);
            }
            return request;
        }

        /// <summary>
        /// Sends a command with the session and ignores its answer.
        /// </summary>
        public static async void RestEventAsyncSilent(string command)
        {
            string sessionJson = await SESSIONIDJSON;
            Log.Debug("Sending '" + command + "'.");
            await RestRequestAsync(command, sessionJson);
            Log.Debug("'" + command + "' completed.");
        }

        /// <summary>
        /// Throws a HostException when the service reported an error.
        /// </summary>
        public static void CheckForHostErrorRest(WinError error)
        {
            if (error != null && error.ErrorCode != 0)
                throw new HostException(error.ErrorCode, error.ErrorMessage);
        }

        /// <summary>
        /// AMCRestHost answers a failed call with an ExceptionError ({"error":{…}}); the callers read
        /// every response with "error" as a string, so it is handed on as {"error":"{…}"}.
        /// </summary>
        private static string ToRestErrorStrings(string response)
        {
            if (!response.StartsWith("{\"error\":{"))
                return response;

            ExceptionError exceptionError = null;
            ExceptionError.Deserialize(ref exceptionError, response);
            DeserializeRestErrorStrings errorStrings = new DeserializeRestErrorStrings();
            string error = null;
            JsonSerializable<WinError>.Serialize(exceptionError.error, ref error);
            errorStrings.error = error;
            JsonSerializable<DeserializeRestErrorStrings>.Serialize(errorStrings, ref response);
            return response;
        }
        #endregion

        #region Help and theme
        /// <summary>
        /// Opens the help page at the topic's anchor, or at the topic's name when no anchor is given.
        /// </summary>
        public static void ShowHTMLHelpTopic(HelpIdDefines helpId, string anchor)
        {
            if (string.IsNullOrEmpty(anchor))
                anchor = "#" + helpId;
            string helpPage = new Uri(Path.Combine(AppContext.BaseDirectory, HELPFILENAME)).AbsoluteUri + anchor;
            Log.Trace("Help: " + helpPage);
            Process.Start(new ProcessStartInfo(helpPage) { UseShellExecute = true });
        }

        /// <summary>
        /// Applies the theme chosen in Settings by merging the framework's theme dictionary into the application resources.
        /// </summary>
        public static void Applyingthemes()
        {
            string theme = cmb_selectthemeValue == (int)ThemeTypes.Classic
                ? "/PresentationFramework.Classic;component/themes/classic.xaml"
                : "/PresentationFramework.Aero2;component/themes/aero2.normalcolor.xaml";
            Collection<ResourceDictionary> dictionaries = Application.Current.Resources.MergedDictionaries;
            for (int i = dictionaries.Count - 1; i >= 0; i--)
            {
                if (dictionaries[i].Source != null && dictionaries[i].Source.OriginalString.StartsWith("/PresentationFramework."))
                    dictionaries.RemoveAt(i);
            }
            dictionaries.Add(new ResourceDictionary { Source = new Uri(theme, UriKind.Relative) });
        }
        #endregion
    }
}
