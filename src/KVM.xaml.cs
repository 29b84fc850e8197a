/*
 * Drives a remote KVM (keyboard, video, mouse) redirection session for one managed target through
 * the `dash-KVMRedirection` REST command. On load, an Enumerate request fills the combo box with
 * the supported redirection instances. Start then enumerates again to turn the chosen name into an
 * instance index and protocol, and sends Start or StartOSKVM. For the two VNC-RFB protocols, a
 * local viewer is launched against local port 6900. Otherwise a launcher executable is started,
 * and the target password is served to it over a named pipe. When a launched process exits,
 * SessionEnd (and on the launcher path also Disable) is sent, and the global list of viewer
 * process ids is pruned of ended processes. The enumeration must finish before Start is pressed,
 * because `redirection_Instance`, `strRedirectionProtocolName` and `targetHostName` are filled in
 * that order and read by every later request.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Linq;
using System.IO.Pipes;
using System.Timers;
using System.Net;
using System.Net.NetworkInformation;
using NORLEVEL;

namespace NORLEVEL
{
    public partial class KVM : Window
    {
        /// <summary>
        /// Sent as `TargetID` (cast to uint) in every redirection request and used to look up the
        /// target password.
        /// </summary>
        int targetID;
        /// <summary>
        /// Shown in the window title and, cut to 30 characters, in the system name label.
        /// </summary>
        string targetName;
        string targetIP;
        /// <summary>
        /// Holds the launcher process started by `LaunchRTKViewerLauncher`; its `Exited` event
        /// drives `Process_Exit`.
        /// </summary>
        Process process;
        /// <summary>
        /// Static, so shared by all KVM windows; incremented once each time the launcher starts
        /// successfully.
        /// </summary>
        static public int totalSDLvncviewer = 0;
        /// <summary>
        /// Shared by every request method; each one overwrites it with the request it is about to
        /// send.
        /// </summary>
        HttpWebRequest httprequest = null;
        /// <summary>
        /// Zero-based position of the chosen instance in the host's full, unfiltered enumeration
        /// list. Enumeration first sets it to the last supported match, and Start overwrites it.
        /// Start, SessionEnd and Disable all send it.
        /// </summary>
        int redirection_Instance = 0;
        /// <summary>
        /// Keeps the Enumerate task started at load; nothing awaits it here, and its UI work runs
        /// as the task's continuations.
        /// </summary>
        Task<string> response_Async = null;
        /// <summary>
        /// Supported instances in the same order they were added to the combo box; the selection
        /// handler searches it by name.
        /// </summary>
        private readonly List<KVMRedirectionEmumerate> kvmRedirectionResponse_List = new List<KVMRedirectionEmumerate>();
        /// <summary>
        /// Re-checks the system accent colour every `Global.ActivityLogRefresh` seconds while the
        /// window is open.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Localized window title; re-read in `getResourceStrings` so the title can carry the
        /// target name.
        /// </summary>
        private string _MODULE_ = Global.rmLookup.GetString("Title_KVMWindow");
        /// <summary>
        /// Text of the last colour applied, so the grid background is only reassigned when the
        /// accent colour actually changes.
        /// </summary>
        private string appliedColor = string.Empty;
        /// <summary>
        /// Set before the first await in `Send_KVM_Close_Command`, so that method sends SessionEnd
        /// at most once per window, whether a viewer exit or window closing calls it first.
        /// </summary>
        private bool sendSSHCloseCommand = false;
        /// <summary>
        /// Protocol of the selected instance, set by `getKVMRedirectionEnumerationInstance`. It
        /// picks StartOSKVM versus Start, the busy text, and viewer versus launcher. It stays empty
        /// if no name matched.
        /// </summary>
        private string strRedirectionProtocolName = string.Empty;
        /// <summary>
        /// IPv4 address returned in the Start response; passed to the launcher and written to the
        /// session logs.
        /// </summary>
        private string targetHostName = "";
        private int portNumber = 0;
        const int SW_HIDE = 0;
        private Process m_pSSHProcess = null;
        /// <summary>
        /// Sends one synchronous ping to hostname and traces address, round-trip time and TTL. Any
        /// exception while sending or reading the reply is caught and logged as a ping error for
        /// that host instead of escaping to the caller.
        /// </summary>
        private static void OnPingTimerEvent(object sender, ElapsedEventArgs e, string hostname)
        {
            try
            {
                Ping pinger = new Ping();
                PingReply reply = pinger.Send(hostname);
                if (reply != null)
                {
                    Log.Trace(string.Format("{0} - {1}ms TTL={2}", reply.Address.ToString(), reply.RoundtripTime.ToString(), reply.Options.Ttl.ToString()));
                }
            }
            catch
            {
                Log.Trace("ERROR: Ping - " + hostname);
            }
        }

        /// <summary>
        /// Title is assigned before `InitializeComponent` and again with the target name
        /// afterwards. The timer is started last, so its first tick happens only after the controls
        /// exist.
        /// </summary>
        public KVM(int TargetID, string TargetName, string TargetIP)
        {
            Title = _MODULE_;
            targetID = TargetID;
            targetName = TargetName;
            targetIP = TargetIP;

            // Named controls are only created here, so `getResourceStrings` and `LoadCanvas` must
            // run after this call.
            InitializeComponent();
            getResourceStrings();
            this.ShowInTaskbar = false;

            // Opens on the task page; `Window_Loaded` then hides the group box until enumeration
            // finishes.
            LoadCanvas(0);

            // TimeSpan(0, 0, n) is n seconds; a refresh setting of 5 gives one colour check every
            // 5 seconds.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += getaccentcolor;
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();
        }

        private void getaccentcolor(object sender, EventArgs e)
        {
            // Compares the current glass brush colour against the cached text; with no change the
            // tick does nothing.
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                this.MainGrid.Background = SystemParameters.WindowGlassBrush;
            }
        }

        /// <summary>
        /// Loads all localized captions; the title becomes "&lt;localized title&gt; [targetName]".
        /// The task list item reuses the group box header text.
        /// </summary>
        void getResourceStrings()
        {
            _MODULE_ = Global.rmLookup.GetString("Title_KVMWindow");
            Title = _MODULE_ + " [" + targetName + "]";
            GroupboxHeader.Text = Global.rmLookup.GetString("KVM_GroupboxHeader");
            Fetching_BootToBIOS_Label.Text = Global.rmLookup.GetString("KVMRedirection_Fetching_KVMRedirection_Label");
            BootToBIOS_TaskListboxItem.Content = Global.rmLookup.GetString("KVM_GroupboxHeader");
            BootToBIOS_ResultListboxItem.Content = Global.rmLookup.GetString("KVM_ResultListboxItem");
            close.Content = Global.rmLookup.GetString("close");
            start.Content = Global.rmLookup.GetString("start");
            help.Content = Global.rmLookup.GetString("help");
            Fetching_BootToBIOS_Label.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Index 0 shows the task group box with the task list item highlighted; 1 shows the
        /// confirmation canvas with the result item highlighted. Any other index changes nothing.
        /// </summary>
        private void LoadCanvas(int canvasIndex)
        {
            if (canvasIndex == 0)
            {
                confirmation_canvas.Visibility = Visibility.Hidden;
                BootToBIOS_Groupbox.Visibility = Visibility.Visible;
                BootToBIOS_TaskListboxItem.Background = System.Windows.Media.Brushes.DarkGray;
                BootToBIOS_ResultListboxItem.Background = System.Windows.Media.Brushes.Transparent;
            }
            if (canvasIndex == 1)
            {
                confirmation_canvas.Visibility = Visibility.Visible;
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                BootToBIOS_ResultListboxItem.Background = System.Windows.Media.Brushes.DarkGray;
                BootToBIOS_TaskListboxItem.Background = System.Windows.Media.Brushes.Transparent;
            }
        }

        /// <summary>
        /// `Send_KVM_Close_Command` is async void, so closing does not wait for the SessionEnd
        /// reply. If a viewer exit already sent it, the flag makes this call a no-op.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Send_KVM_Close_Command();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH KVM redirection window closed");
        }

        /// <summary>
        /// Buttons stay disabled and the busy icon shows until `sendKVMRedirectionCommand` finishes
        /// enumeration and re-enables them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Trace("DASH KVM redirection window loading");
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Visible;
                start.IsEnabled = false;
                close.IsEnabled = false;

                // Runs synchronously until its first await and then returns; the rest of the
                // enumeration updates the UI later on the dispatcher thread.
                response_Async = sendKVMRedirectionCommand(Redirection_Action.Enumerate);

                Log.Trace("DASH KVM redirection window loading completed");
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = ex.Message.ToString();
                start.IsEnabled = false;
                close.IsEnabled = true;
                return;
            }
        }

        /// <summary>
        /// Keeps the window above others while the user clicks in it; `Deactivated` clears this
        /// again.
        /// </summary>
        private void BootToBIOSWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Topmost = true;
        }

        private void BootToBIOSWindow_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        private void BootToBIOSWindow_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Selects all text only when focus arrived through the Tab key, not through a mouse click.
        /// </summary>
        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// Shows the text box's tooltip only while the box is empty. Before initialization the
        /// handler returns, so it does nothing while controls are still being built.
        /// </summary>
        private void Textbox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            TextBox textBox = sender as TextBox;
            ToolTip toolTip = textBox.ToolTip as ToolTip;
            if (textBox.Text.Equals(string.Empty))
            {
                toolTip.Visibility = Visibility.Visible;
            }
            else
            {
                toolTip.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Disabled first, so a second click cannot start a second redirection while this one is in
        /// flight.
        /// </summary>
        private async void Start_Button_Click(object sender, RoutedEventArgs e)
        {
            start.IsEnabled = false;
            string selectedItem = comboBox_BootToBoisKVMRedirectionName.SelectedItem.ToString();
            // Enumerates again to map the selected name to its index in the host's full list; this
            // also sets `strRedirectionProtocolName`, which every later branch tests.
            redirection_Instance = await getKVMRedirectionEnumerationInstance(selectedItem);
            // A VNC-RFB-DWB session uses StartOSKVM and gets no reboot wording; every other
            // protocol is told the system is rebooting.
            if(strRedirectionProtocolName == "VNC-RFB-DWB")
            {
                Fetching_BootToBIOS_Label.Text = "These operations may take few minutes to complete.";
            }
            else
            {
                Fetching_BootToBIOS_Label.Text = "System is rebooting ...\nThese operations may take few minutes to complete.";
            }
            Fetching_BootToBIOS_Label.Visibility = Visibility.Visible;
            BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
            busyIcon.Visibility = Visibility.Visible;

            string json = null;
            string command = "dash-KVMRedirection";
            SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
            Session Session = new Session();

            // The session id JSON comes from a shared task, so each request awaits it instead of
            // caching it.
            JsonSerializable<Session>.Deserialize(ref Session, await Global.SESSIONIDJSON);
            KVMRedirectionRequest.session.UniqueID = Session.UniqueID;
            KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
            // The key path is built from the parent of the current directory; for example, a
            // current directory of C:\App\bin gives C:\App\certs\KVMSSHKey.
            string parentDirectory = Directory.GetParent(Directory.GetCurrentDirectory()).ToString();
            KVMRedirectionRequest.KVMKeyPath = Path.Combine(parentDirectory, "certs", "KVMSSHKey");
            if (strRedirectionProtocolName == "VNC-RFB-DWB")
            {
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.StartOSKVM;
            }
            else
            {
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.Start;
            }
            // Uses the index found above, not the one left by the load-time enumeration loop.
            KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;
            JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref json);
            Log.Debug("Sending '" + command + "' Start sending");
            string output;
            try
            {
                // Transport failures land in the catch below, which shows the message in red and
                // leaves only Close usable.
                httprequest = Global.ConstructHttpRequest(command, json);
                output = await Global.RestRequestAsync(httprequest);
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                busyIcon.Visibility = Visibility.Hidden;
                Fetching_BootToBIOS_Label.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message.ToString());
                close.IsEnabled = true;
                return;
            }
            Log.Trace("Response received for '" + command + "'");

            // The task page is restored before the reply is checked; a host error below hides it
            // again.
            busyIcon.Visibility = Visibility.Hidden;
            BootToBIOS_Groupbox.Visibility = Visibility.Visible;
            Fetching_BootToBIOS_Label.Visibility = Visibility.Hidden;

            DeserializeRestErrorKVMStart deserializeOutput = new DeserializeRestErrorKVMStart();

            // The reply is nested JSON: the outer object's `error` and `KVM_start` fields are JSON
            // strings themselves, so each is parsed a second time.
            DeserializeRestErrorKVMStartStrings deserializeStringOutput = (DeserializeRestErrorKVMStartStrings)JSONDoubleSerializable.ReadToObject(output, typeof(DeserializeRestErrorKVMStartStrings));
            deserializeOutput.KVM_start = new KVMRedirectionStart();
            deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));

            // Goes on only when a start payload came back or the error code is non-zero. With
            // neither, the window stays on the task page with Start disabled.
            if (deserializeStringOutput.KVM_start != null || deserializeOutput.error.ErrorCode != 0)
            {
                try
                {
                    // Throws `HostException` for a host-side error; the start payload is parsed
                    // only when no error was thrown.
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                    deserializeOutput.KVM_start = (KVMRedirectionStart)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.KVM_start, typeof(KVMRedirectionStart));
                    targetHostName = deserializeOutput.KVM_start.IP4Address.ToString();
                    portNumber = deserializeOutput.KVM_start.RedirectionPort;
                }
                catch (HostException hostException)
                {
                    Log.Trace(hostException.Message);
                    busyIcon.Visibility = Visibility.Hidden;
                    BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    // A positive error code shows the trimmed message. Otherwise the message is
                    // shown if it has more than one character after trimming; if not, a generic
                    // failure text appears.
                    if (hostException.ErrorCode > 0)
                    {
                        confirmationCanvas_Textblock.Text = hostException.Message.ToString().Trim();
                    }
                    else if (hostException.Message.Trim().Length > 1)
                    {
                        confirmationCanvas_Textblock.Text = hostException.Message.ToString();
                    }
                    else
                    {
                        confirmationCanvas_Textblock.Text = "KVM redirection failed.";
                    }
                    start.IsEnabled = false;
                    close.IsEnabled = true;
                    return;
                }
                // Both VNC-RFB protocols read the settings to learn whether ACMS is enabled,
                // launch the local viewer, and hide this window until the viewer exits.
                if ((strRedirectionProtocolName == "VNC-RFB-DWB") || (strRedirectionProtocolName == "VNC-RFB-BDA"))
                {
                    string getAllSetCommand = Command.GETALLSETTINGS;
                    string jsonInput = await Global.SESSIONIDJSON;

                    Log.Debug("Sending '" + getAllSetCommand + "'.");
                    string getAllSettingsOutput = await Global.RestRequestAsync(getAllSetCommand, jsonInput);
                    Log.Debug("'" + getAllSetCommand + "' completed");

                    DeserializeRestErrorSettings deserializeSettingsOutput = new DeserializeRestErrorSettings();

                    DeserializeRestErrorSettingsStrings deserializeSettingsStringOutput = (DeserializeRestErrorSettingsStrings)JSONDoubleSerializable.ReadToObject(getAllSettingsOutput, typeof(DeserializeRestErrorSettingsStrings));
                    deserializeSettingsOutput.settings = (SettingClass)JSONDoubleSerializable.ReadToObject(deserializeSettingsStringOutput.settings, typeof(SettingClass));
                    Start_KVM_Viewer(deserializeSettingsOutput.settings.acmsSettings.Enable);
                    start.IsEnabled = false;
                    close.IsEnabled = true;
                    Visibility = Visibility.Hidden;
                }
                else
                {
                    // Any other supported instance goes through the launcher, which gets its
                    // password from the named pipe served below.
                    LaunchRTKViewerLauncher();

                    // Waits 4 seconds after launching before the pipe server thread is started.
                    Thread.Sleep(4000);
                    Thread pipeThread = new Thread(sendPasswordToNamedPipeAsync);
                    pipeThread.Start();
                }
            }
        }
        /// <summary>
        /// Runs six commands in order on the key file: remove inherited ACL entries, grant the
        /// current user full control, take ownership, replace that grant, remove the listed groups,
        /// then print the resulting ACL. `cwd` is not used.
        /// </summary>
        public void RunICaclsCommand(string cwd, string sshkeypath)
        {
            string currentUser = WindowsIdentity.GetCurrent().Name;
            List<Tuple<string, string>> listOfCommands = new List<Tuple<string, string>>();

            listOfCommands.Add(new Tuple<string, string>("icacls.exe", $"\"{sshkeypath}\" /Inheritance:r"));
            listOfCommands.Add(new Tuple<string, string>("icacls.exe", $"\"{sshkeypath}\" /Grant \"{currentUser}:F\""));
            listOfCommands.Add(new Tuple<string, string>("TakeOwn", $"/F \"{sshkeypath}\""));
            listOfCommands.Add(new Tuple<string, string>("icacls.exe", $"\"{sshkeypath}\" /Grant:r  \"{currentUser}:F\""));
            listOfCommands.Add(new Tuple<string, string>("icacls.exe", $"\"{sshkeypath}\" /Remove:g \"Authenticated Users\" BUILTIN\\Administrators BUILTIN Everyone System Users"));
            listOfCommands.Add(new Tuple<string, string>("icacls.exe", $"\"{sshkeypath}\""));

            foreach (Tuple<string, string> icaclsCommand in listOfCommands)
            {
                RunCommands_Icacls(icaclsCommand.Item1, icaclsCommand.Item2);
            }
        }
        /// <summary>
        /// Starts the command without a window and reads its whole standard output, which blocks
        /// until the process closes that stream. An empty result is logged as no response.
        /// </summary>
        public void RunCommands_Icacls(string fileName, string arguments)
        {
            Log.Trace("Command : " + fileName + " " + arguments);
            Process p = new Process
            {
                StartInfo =
                {
                    FileName = fileName,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Minimized,
                    CreateNoWindow = true,
                    Verb = "runas"
                }
            };
            p.Start();
            string result = p.StandardOutput.ReadToEnd();
            if ((result == null) || (result == ""))
            {
                Log.Trace("Result : No response received from command");
                return;
            }
            Log.Trace("Result : " + result);
        }

        /// <summary>
        /// Opens an SSH tunnel as user kvm with the given key, forwarding local port 6900 to port
        /// 5900 on the target; this is the address `Start_KVM_Viewer` connects to. `accept-new`
        /// stores unknown host keys but rejects changed ones.
        /// </summary>
        private void StartSSHConnection(string cwd, string kvmkeypath)
        {
            string command = System.IO.Path.Combine(cwd, "ssh.exe");
            var arguments = string.Format("-i \"{0}\" -o StrictHostKeyChecking=accept-new -L 6900:{1}:5900 kvm@{1}", kvmkeypath, targetHostName);
            m_pSSHProcess = RunCommand(command, arguments);            
            Log.Trace("SSH connection launched for host " + targetHostName);
        }

        /// <summary>
        /// Starts the process with no shell and no window and returns it at once without waiting
        /// for it to exit.
        /// </summary>
        private Process RunCommand(string fileName, string arguments)
        {
            Process process = new Process();
                process.StartInfo.FileName = fileName;
                process.StartInfo.Arguments = arguments ;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.LoadUserProfile = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();

            return process;
        }

        private void Start_KVM_Viewer(bool ACMSEnabled)
        {
            // The viewer is looked up in the current directory, not in the application base
            // directory.
            string viewerPath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "AMDKVMViewer.exe");
            string kvmArg = "127.0.0.1:6900 -encodings ultra";
            if(ACMSEnabled)
            {
                kvmArg += " r";
            }
            // `EnableRaisingEvents` is needed for `Exited` to fire, and that event is what ends
            // the session through `Process_Exit_SSH`.
            Process proc = new Process { StartInfo = { FileName = viewerPath, Arguments = kvmArg, WindowStyle = ProcessWindowStyle.Hidden, UseShellExecute = false, CreateNoWindow = true }, EnableRaisingEvents = true };

            proc.Exited += Process_Exit_SSH;
            // The redirect flags must be set before Start; `BeginOutputReadLine` and
            // `BeginErrorReadLine` must be called after Start, or they throw.
            proc.StartInfo.RedirectStandardOutput = true;
            proc.OutputDataReceived += (sobj, evt) =>
            {
                    if (!String.IsNullOrEmpty(evt.Data))
                    {
                        Log.Trace(evt.Data);
                    }
            };
            proc.StartInfo.RedirectStandardError = true;
            proc.ErrorDataReceived += (sobj, evt) =>
            {
                    if (!String.IsNullOrEmpty(evt.Data))
                    {
                        Log.Trace(evt.Data);
                    }
            };

            proc.Start();
            // Records the viewer's id so `RemoveProcess` can later drop it once the process has
            // ended.
            Global.VNCProcess_List.Add(proc.Id);
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
        }

        /// <summary>
        /// Runs on a thread-pool thread raised by `Exited`, so UI work goes through the dispatcher.
        /// Unlike the launcher path, only SessionEnd is sent here, not Disable.
        /// </summary>
        private async void Process_Exit_SSH(object sender, EventArgs e)
        {
            try
            {
                Log.Trace($"KVM SSH Session ended on: {targetHostName}");
                // Shows the window again before the SessionEnd request starts, so the user sees
                // the ended message even if the request fails.
                KVM_Session_End_UI_Update();
                Send_KVM_Close_Command();
                RemoveProcess();
            }
            catch (Exception ex)
            {
                Log.Trace($"Process Exit - {ex.Message}");
                Log.Debug($"Process Exit - {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Marshals to the UI thread, because callers run from a process exit event. Shows the
        /// green "session ended" result page, leaving only Close enabled.
        /// </summary>
        private void KVM_Session_End_UI_Update()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                LoadCanvas(1);
                Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Hidden;
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Green;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("BootToBIOS_KVMSessionEnded");
                start.IsEnabled = false;
                close.IsEnabled = true;
            }));
        }

        /// <summary>
        /// The flag is set before the first await, so a second caller, such as window closing after
        /// a viewer exit, returns at once, even if the first request later fails.
        /// </summary>
        private async void Send_KVM_Close_Command()
        {
            if (sendSSHCloseCommand) return;
            sendSSHCloseCommand = true;
            string json = null;
            string command = "dash-KVMRedirection";
            SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
            Session Session = new Session();

            try
            {
                // Any failure from here to parsing the reply is only logged; nothing is shown to
                // the user.
                JsonSerializable<Session>.Deserialize(ref Session, await Global.SESSIONIDJSON);
                KVMRedirectionRequest.session.UniqueID = Session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.SessionEnd;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref json);
                Log.Debug("Sending '" + command + "' SessionEnd ");
                httprequest = Global.ConstructHttpRequest(command, json);
                string output = await Global.RestRequestAsync(httprequest);
                Log.Trace("Response received for '" + command + "'Redirection_Action - " + KVMRedirectionRequest.KVM_redirection_request.RedirectionAction.ToString());


                DeserializeRestError deserializeOutput = new DeserializeRestError();

                DeserializeRestErrorStrings deserializeStringOutput = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(output, typeof(DeserializeRestErrorStrings));
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }
                catch (HostException ex)
                {
                    // The host error is only traced; the UI is not changed on this path.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (ex.ErrorCode > 0)
                        {
                            Log.Trace(ex.Message);
                        }
                        else
                        {
                            Log.Trace("KVM session ended with error.");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the launcher from the application base directory with "&lt;host&gt; 5900" as
        /// arguments. Shell execute with the runas verb requests elevation. Any failure to start,
        /// including declined elevation, is only logged.
        /// </summary>
        private void LaunchRTKViewerLauncher()
        {
            process = new Process();
            string path = String.Empty;
            uint vncPort = 5900;
            string arg = string.Format("{0} {1}", targetHostName, vncPort);
            string processName = "RtRDViewSetup";
            try
            {
                path = AppDomain.CurrentDomain.BaseDirectory;
                path = path + processName + ".exe";
                Log.Trace("Application Path: " + path);
                Log.Trace("Application Arguments: " + arg);
                ProcessStartInfo processstartinfo = new ProcessStartInfo();
                processstartinfo.FileName = path;                
                processstartinfo.Arguments = arg;
                processstartinfo.Verb = "runas";
                processstartinfo.UseShellExecute = true;
                processstartinfo.WindowStyle = ProcessWindowStyle.Hidden;
                processstartinfo.CreateNoWindow = true;
                process.StartInfo = processstartinfo;
                process.EnableRaisingEvents = true;
                process.Exited += Process_Exit;
                process.Start();
                // Recorded so `RemoveProcess` can prune it after it ends.
                Global.VNCProcess_List.Add(process.Id);
                Log.Trace(processName + " launched for host " + targetHostName);
                // Waits 2 seconds after starting, then hides this window while the remote session
                // runs.
                Thread.Sleep(2000);
                Visibility = Visibility.Hidden;
                totalSDLvncviewer = totalSDLvncviewer + 1;
            }
            catch (Exception ex)
            {
                Log.Trace(processName + " launched failed. path '" + path + "' and args: " + arg);
                Log.Trace(processName + " exception " + ex.Message);
            }
        }

        /// <summary>
        /// Handles launcher exit: shows the ended page, sends SessionEnd directly, prunes the
        /// process list, then always sends Disable. It does not set `sendSSHCloseCommand`, so
        /// closing the window later still sends SessionEnd through `Send_KVM_Close_Command`.
        /// </summary>
        private async void Process_Exit(object sender, EventArgs e)
        {
            try
            {
                Log.Trace("KVM Session ended on: " + targetHostName);
                    // `Exited` is raised off the UI thread, so the controls are updated through
                    // the dispatcher.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LoadCanvas(1);
                        Visibility = Visibility.Visible;
                        busyIcon.Visibility = Visibility.Hidden;
                        BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                        confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Green;
                        confirmation_canvas.Visibility = Visibility.Visible;
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("BootToBIOS_KVMSessionEnded");
                        start.IsEnabled = false;
                        close.IsEnabled = true;
                    }));
                string json = null;
                string command = "dash-KVMRedirection";
                SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
                Session Session = new Session();

                JsonSerializable<Session>.Deserialize(ref Session, await Global.SESSIONIDJSON);
                KVMRedirectionRequest.session.UniqueID = Session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.SessionEnd;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref json);
                Log.Debug("Sending '" + command + "' SessionEnd ");
                httprequest = Global.ConstructHttpRequest(command, json);
                string output = await Global.RestRequestAsync(httprequest);
                Log.Trace("Response received for '" + command + "'Redirection_Action - " + KVMRedirectionRequest.KVM_redirection_request.RedirectionAction.ToString());
                // Pruning happens before the reply is checked, so it runs even when the host
                // reports an error.
                RemoveProcess();

                DeserializeRestError deserializeOutput = new DeserializeRestError();

                DeserializeRestErrorStrings deserializeStringOutput = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(output, typeof(DeserializeRestErrorStrings));
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }
                catch (HostException ex)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (ex.ErrorCode > 0)
                        {
                            Log.Trace(ex.Message);
                        }
                        else
                        {
                            Log.Trace("KVM session ended with error.");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.Trace("Process Exit - " + ex.Message);
                Log.Debug("Process Exit - " + ex.StackTrace);
            }
            // Outside the try, so Disable is sent whether or not SessionEnd succeeded.
            disableKVMState();
        }

        /// <summary>
        /// Sends Disable for the same instance index, then prunes the process list. Host errors and
        /// exceptions are only logged.
        /// </summary>
        private async void disableKVMState()
        {
            string json = null;
            string command = "dash-KVMRedirection";
            SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
            Session Session = new Session();

            try
            {
                JsonSerializable<Session>.Deserialize(ref Session, await Global.SESSIONIDJSON);
                KVMRedirectionRequest.session.UniqueID = Session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.Disable;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref json);
                Log.Debug("Sending '" + command + "' Disable");
                httprequest = Global.ConstructHttpRequest(command, json);
                string output = await Global.RestRequestAsync(httprequest);
                Log.Trace("Response received for '" + command + "'Redirection_Action - " + KVMRedirectionRequest.KVM_redirection_request.RedirectionAction.ToString());
                RemoveProcess();

                DeserializeRestError deserializeOutput = new DeserializeRestError();

                DeserializeRestErrorStrings deserializeStringOutput = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(output, typeof(DeserializeRestErrorStrings));
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }
                catch (HostException ex)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (ex.ErrorCode > 0)
                        {
                            Log.Trace(ex.Message);
                        }
                        else
                        {
                            Log.Trace("KVM session ended with error.");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Sends Enumerate with instance 0, lists the supported instances in the combo box, and
        /// enables Start only if at least one of them reports status "Disabled". Every failure is
        /// shown on the red result page, and the raw reply text is returned.
        /// </summary>
        private async Task<string> sendKVMRedirectionCommand(Redirection_Action KVMRedirectionAction)
        {
            KVMRedirectionEmumerate vncInfo = new KVMRedirectionEmumerate();
            int countVNCRFB = 0;
            string json = null;
            string output = null;
            try
            {
                string command = "dash-KVMRedirection";
                SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
                Session Session = new Session();

                JsonSerializable<Session>.Deserialize(ref Session, await Global.SESSIONIDJSON);
                KVMRedirectionRequest.session.UniqueID = Session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = KVMRedirectionAction;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = 0;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref json);
                Log.Debug("Sending '" + command + "' Enumerate sending");                
                httprequest = Global.ConstructHttpRequest(command, json);
                output = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + command + "' Enumerate completed");

                DeserializeRestErrorKVMInstances deserializeOutput = new DeserializeRestErrorKVMInstances();

                DeserializeRestErrorKVMInstancesList deserializeStringOutput = (DeserializeRestErrorKVMInstancesList)JSONDoubleSerializable.ReadToObject(output, typeof(DeserializeRestErrorKVMInstancesList));
                // The instance list arrives as an array of JSON strings, each parsed on its own
                // into an instance object.
                deserializeOutput.KVM_instances = new List<KVMRedirectionEmumerate>();
                if (deserializeStringOutput.KVM_instances != null)
                {
                    foreach (string kvmInstance in deserializeStringOutput.KVM_instances)
                    {
                        deserializeOutput.KVM_instances.Add((KVMRedirectionEmumerate)JSONDoubleSerializable.ReadToObject(kvmInstance, typeof(KVMRedirectionEmumerate)));
                    }
                }
                
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }
                catch (HostException hostException)
                {
                    // A host error switches to the result page. A positive code shows its message;
                    // otherwise the text says the system does not support redirection.
                    LoadCanvas(1);
                    Log.Trace(hostException.Message);
                    BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    if (hostException.ErrorCode > 0)
                    {
                        confirmationCanvas_Textblock.Text = hostException.Message.ToString();
                    }
                    else
                    {
                        confirmationCanvas_Textblock.Text = "System does not support KVM redirection.";
                    }
                    start.IsEnabled = false;
                    close.IsEnabled = true;
                    return output;
                }

                if (deserializeOutput.KVM_instances == null)
                {
                    busyIcon.Visibility = Visibility.Hidden;
                    BootToBIOS_Groupbox.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    return output;
                }
                
                if (deserializeOutput.KVM_instances != null)
                {
                    start.IsEnabled = false;
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                    // Names longer than 30 characters are cut and marked; a 42-character name
                    // shows its first 30 characters followed by " ...".
                    int maxlenght = 30;
                    string lblName = targetName;
                    if (targetName.Length > maxlenght)
                    {
                        lblName = lblName.Substring(0, maxlenght);
                        lblName += " ...";
                    }
                    lbl_BootToBoisSystemName.Text = lblName;
                    // `k` counts every instance, supported or not, so stored indexes match
                    // positions in the host's full list.
                    for (int k = 0; k < deserializeOutput.KVM_instances.Count; k++)
                    {
                        vncInfo = deserializeOutput.KVM_instances[k];
                        // An instance is kept if it matches one of three fixed service access
                        // point names, or if its protocol is one of the two VNC-RFB protocols.
                        if ((vncInfo.RedirectionSAPName == "Realtek KVM") || 
                            (vncInfo.RedirectionSAPName == "Realtek Hardware KVM") ||
                            (vncInfo.RedirectionSAPName == "Realtek Software KVM") ||
                            (vncInfo.RedirectionProtocol == "VNC-RFB-DWB") ||
                            ("VNC-RFB-BDA" == vncInfo.RedirectionProtocol))
                        {
                            string str = deserializeOutput.KVM_instances[k].RedirectionSAPName.ToString();
                            comboBox_BootToBoisKVMRedirectionName.Items.Add(str);
                            kvmRedirectionResponse_List.Add(vncInfo);
                            // Index 0 is assigned after every add, but after the first add it no
                            // longer changes, so `SelectionChanged` fires only for the first item.
                            if (comboBox_BootToBoisKVMRedirectionName.Items.Count > 0)
                            {
                                comboBox_BootToBoisKVMRedirectionName.SelectedIndex = 0;
                            }
                            // Only the first supported instance fills the detail labels here;
                            // later changes come from the selection handler.
                            if (comboBox_BootToBoisKVMRedirectionName.Items.Count == 1)
                            {
                                lbl_BootToBoisAvailableVNCSessions.Content = deserializeOutput.KVM_instances[k].MaxCurrentEnabledSAPs.ToString();
                                lbl_BootToBoisProtocol.Content = deserializeOutput.KVM_instances[k].RedirectionProtocol.ToString();
                                lbl_BootToBoisStatus.Content = deserializeOutput.KVM_instances[k].RedirectionStatus.ToString();
                            }
                            // Last match wins; for example, supported instances at positions 1 and
                            // 3 leave 3. Start later replaces this with the index of the selected
                            // name.
                            redirection_Instance = k;
                            countVNCRFB = countVNCRFB + 1; ;
                            // Start is enabled if any supported instance is currently disabled,
                            // whichever one is selected.
                            if (deserializeOutput.KVM_instances[k].RedirectionStatus.ToString().Equals("Disabled"))
                            {
                                start.IsEnabled = true;
                            }
                        }
                    }
                    busyIcon.Visibility = Visibility.Hidden;
                    Fetching_BootToBIOS_Label.Visibility = Visibility.Hidden;
                    BootToBIOS_Groupbox.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    // No supported instance found: switch to the red message and leave only Close
                    // enabled.
                    if (countVNCRFB == 0)
                    {
                        BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                        confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                        confirmation_canvas.Visibility = Visibility.Visible;
                        confirmationCanvas_Textblock.Text = "Supported KVM Redirection Instance not found.";
                        Log.Trace("Supported KVM Redirection Instance not found");
                        start.IsEnabled = false;
                        close.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message.ToString());
                start.IsEnabled = false;
                close.IsEnabled = true;
                return output;
            }
            return output;
        }

        /// <summary>
        /// Enumerates again and returns the zero-based position, in the full list, of the first
        /// instance whose SAP name equals `ElementName`, storing its protocol. For example, with
        /// instances [X, Y] and `ElementName` Y, it returns 1.
        /// </summary>
        private async Task<int> getKVMRedirectionEnumerationInstance(string ElementName)
        {
            DeserializeRestErrorKVMInstances deserializeOutput = new DeserializeRestErrorKVMInstances();
            int countInstance = 0;
            string json = null;

            try
            {
                string command = "dash-KVMRedirection";
                SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
                Session session = new Session();

                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                KVMRedirectionRequest.session.UniqueID = session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.Enumerate;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = 0;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref json);
                Log.Debug("Sending '" + command + "' Enumerate sending");
                httprequest = Global.ConstructHttpRequest(command, json);
                string output = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + command + "' Enumerate completed");

                DeserializeRestErrorKVMInstancesList deserializeStringOutput = (DeserializeRestErrorKVMInstancesList)JSONDoubleSerializable.ReadToObject(output, typeof(DeserializeRestErrorKVMInstancesList));
                deserializeOutput.KVM_instances = new List<KVMRedirectionEmumerate>();
                if (deserializeStringOutput.KVM_instances != null)
                {
                    foreach (string kvmInstance in deserializeStringOutput.KVM_instances)
                    {
                        deserializeOutput.KVM_instances.Add((KVMRedirectionEmumerate)JSONDoubleSerializable.ReadToObject(kvmInstance, typeof(KVMRedirectionEmumerate)));
                    }
                }
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }
                catch (HostException)
                {
                    // A host error gives index 0 and leaves `strRedirectionProtocolName`
                    // unchanged.
                    return 0;
                }
                if (deserializeOutput.KVM_instances != null)
                {
                    for (int k = 0; k < deserializeOutput.KVM_instances.Count; k++)
                    {
                        // With duplicate names, the first one in the list decides both the index
                        // and the protocol.
                        if (deserializeOutput.KVM_instances[k].RedirectionSAPName.ToString() == ElementName)
                        {
                            strRedirectionProtocolName = deserializeOutput.KVM_instances[k].RedirectionProtocol;
                            return countInstance;
                        }
                        countInstance++;
                    }
                }
            }
            catch (Exception){ }
            // No match, or any exception, also yields 0, so Start then targets the host's first
            // instance.
            return 0;
        }

        /// <summary>
        /// `Close` raises `Window_Closing`, which already sends SessionEnd and stops the timer;
        /// repeating the unhook and stop here has no further effect.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH KVM redirection window closed");
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_KVMRedirection, "#kvm-redirection");
        }

        /// <summary>
        /// Fills the three detail labels from the stored instance with the selected name. The loop
        /// does not stop at a match, so with duplicate names the last one is shown.
        /// </summary>
        private void comboBox_BootToBoisKVMRedirectionName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = comboBox_BootToBoisKVMRedirectionName.SelectedItem.ToString();

            for (int i = 0; i < kvmRedirectionResponse_List.Count; i++)
            {
                KVMRedirectionEmumerate kvmRedirectionEmumerate_SAP = kvmRedirectionResponse_List.ElementAt(i);
                if (kvmRedirectionEmumerate_SAP.RedirectionSAPName.Equals(selectedItem))
                {
                    lbl_BootToBoisAvailableVNCSessions.Content = kvmRedirectionEmumerate_SAP.MaxCurrentEnabledSAPs;
                    lbl_BootToBoisProtocol.Content = kvmRedirectionEmumerate_SAP.RedirectionProtocol;                    
                    lbl_BootToBoisStatus.Content = kvmRedirectionEmumerate_SAP.RedirectionStatus;
                }
            }
        }

        /// <summary>
        /// Keeps only the tracked ids whose process is still running. For example, tracked {100,
        /// 200} with only 200 still running leaves {200}; if none are running, the list is emptied.
        /// </summary>
        private void RemoveProcess()
        {
            if (Global.VNCProcess_List.Count > 0)
            {
                // Takes a snapshot of all running processes to compare against the tracked ids.
                System.Diagnostics.Process[] myproceses = System.Diagnostics.Process.GetProcesses();
                var Currentprocess = (from p in myproceses
                                      select p.Id).ToList<int>();
                var processList = Global.VNCProcess_List.Cast<int>().ToList();

                processList.RemoveAll(item => !Currentprocess.Contains(item));
                if (processList.Count > 0)
                {
                    // Rebuilt in place, so other code holding the same global list sees the pruned
                    // contents.
                    Global.VNCProcess_List.Clear();
                    foreach (int processId in processList)
                    {
                        Global.VNCProcess_List.Add(processId);
                    }
                }
                else
                {
                    Global.VNCProcess_List.Clear();
                }
            }
        }

        /// <summary>
        /// Fetches the target password, then serves it once over a named pipe and blocks until the
        /// client has read it. Errors, including the host error rethrown by
        /// `GetTargetPasswordForTargetID`, are only logged, and no pipe is created in that case.
        /// </summary>
        public async void sendPasswordToNamedPipeAsync()
        {
            try
            {
                string pwd = await GetTargetPasswordForTargetID();
                // A one-element array, so exactly one pipe server task runs and `WaitAll` waits
                // for just that one.
                Task[] taskArray = new Task[1];

                for (int task = 0; task < taskArray.Length; ++task)
                {
                    taskArray[task] = Task.Run(() =>
                    {
                        PipeSecurity pipeSecurity = new PipeSecurity();
                        using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                        {
                            // Full control is granted only to the current user and to the built-in
                            // Administrators group.
                            pipeSecurity.AddAccessRule(new PipeAccessRule(currentIdentity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
                        }
                        pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
                        // At most one server instance; the zero buffer sizes leave buffering to
                        // the system defaults.
                        using (NamedPipeServerStream ps = NamedPipeServerStreamAcl.Create("myLANLETRANamedPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, pipeSecurity))
                        {
                            StreamReader sr = new StreamReader(ps);
                            // Blocks until the launcher connects; the password is written only
                            // after a client is attached.
                            ps.WaitForConnection();
                            StreamWriter writer = new StreamWriter(ps);
                            writer.Write(pwd);
                            // A NUL character follows the password to mark its end for the reader.
                            writer.Write('\0');
                            writer.Flush();
                            // Waits until the client has read everything before the pipe is
                            // closed.
                            ps.WaitForPipeDrain();
                            ps.Dispose();
                        }
                    });
                }
                System.Threading.Tasks.Task.WaitAll(taskArray);
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the target id with an empty password field and returns the stored password from
        /// the reply.
        /// </summary>
        private async Task<string> GetTargetPasswordForTargetID()
        {
            string json = null;
            string command = Command.GETTARGETPASSWORD;
            JsonSerializable<TargetIDPassword>.Serialize(new TargetIDPassword { TargetID = targetID.ToString(), Password = "" }, ref json);
            Log.Debug("Sending '" + string.Format(Command.GETTARGETPASSWORD) + "'.");
            string output = await Global.RestRequestAsync(command, json);

            Log.Debug("'" + string.Format(Command.GETTARGETPASSWORD) + "' completed.");

            DeserializeRestErrorTargetPassword deserializeOutput = new DeserializeRestErrorTargetPassword();
            DeserializeRestErrorTargetPasswordStrings deserializeStringOutput = (DeserializeRestErrorTargetPasswordStrings)JSONDoubleSerializable.ReadToObject(output, typeof(DeserializeRestErrorTargetPasswordStrings));

            deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));
            // The password object is parsed before the error check, but it is returned only when
            // no host error was reported.
            deserializeOutput.targetIDPassword = (TargetIDPassword)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.targetIDPassword, typeof(TargetIDPassword));
            try
            {
                Global.CheckForHostErrorRest(deserializeOutput.error);
            }
            catch (HostException hostException)
            {
                Log.Debug(hostException.Message);
                string formatstr = Global.rmLookup.GetString("AMCServiceErrorMessage");
                // The error box is shown on the UI thread, because callers may be running on
                // another thread.
                Dispatcher.Invoke(new Action(() => MessageBox.Show(this, formatstr, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK)));
                // Rethrown so the caller stops and never serves a pipe without a password.
                throw;
            }

            return deserializeOutput.targetIDPassword.Password;
        }
    }
}
