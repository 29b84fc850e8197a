/*
 * Drives a window that lists a managed system's KVM redirection instances through the REST
 * service, starts the one the user picks and hands the session to an external viewer process.
 * Window_Loaded fires the Enumerate request, and its handler fills the combo box and
 * kvmRedirectionResponse_List. The Start button queries IP interfaces, re-enumerates to find the
 * server-side index of the chosen name, sends a Start request, then launches either a local-port
 * viewer or a connect tool, depending on the protocol returned. Launched viewer PIDs go into
 * Global.VNCProcess_List and the window hides itself. When a viewer exits, its Exited handler
 * shows the window again with a session-ended message and sends a SessionEnd request, guarded by
 * sendSSHCloseCommand so that closing the window later does not send it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for BootToBIOS.xaml
    /// </summary>
    public partial class BootToBIOS : Window
    {
        /// <summary>
        /// Localized window title; getResourceStrings reads the same resource key again once the
        /// controls exist.
        /// </summary>
        private String _MODULE_ = Global.rmLookup.GetString("Title_BootToBIOSWindow");
        /// <summary>
        /// Instances that passed the protocol filter in sendKVMRedirectionCommand, appended in the
        /// same order as the combo box items; the SelectionChanged handler searches it by SAP name
        /// to show details.
        /// </summary>
        private List<KVMRedirectionEmumerate> kvmRedirectionResponse_List = new List<KVMRedirectionEmumerate>();
        /// <summary>
        /// Target identity from the constructor: the ID goes into every REST request, and the name
        /// into the title and the system-name label.
        /// </summary>
        private int targetID;
        private String targetName;
        private String targetIP;
        /// <summary>
        /// Last applied glass-brush color as text, so getaccentcolor reassigns the background only
        /// when the color changes; it starts empty, so the first tick always applies the brush.
        /// </summary>
        private String appliedColor = String.Empty;
        /// <summary>
        /// Connect-tool process from the Start flow; Process_Exit reads its ExitCode.
        /// </summary>
        Process process;
        /// <summary>
        /// Static, so every window instance shares it; it is incremented once per connect-tool
        /// launch.
        /// </summary>
        public static int totalSDLvncviewer = 0;

        /// <summary>
        /// Last REST request built; each call overwrites it before sending.
        /// </summary>
        HttpWebRequest httprequest;
        /// <summary>
        /// Server-side instance index sent with Start and SessionEnd requests. Enumeration leaves
        /// it at the index of the last accepted instance, and Start_Button_Click replaces it with
        /// the index found by name before sending Start.
        /// </summary>
        int redirection_Instance;
        /// <summary>
        /// Task of the Enumerate request started in Window_Loaded; nothing awaits it, because the
        /// method updates the UI itself.
        /// </summary>
        Task<string> response_Async;
        DispatcherTimer dispatcherTimer;
        private Process m_pSSHProcess;
        /// <summary>
        /// Redirection port copied from the Start response.
        /// </summary>
        private int portNumber;
        /// <summary>
        /// Guard for Send_KVM_Close_Command: once set it is never cleared, so SessionEnd goes out
        /// at most once per window, whichever of closing or viewer exit comes first.
        /// </summary>
        private bool sendSSHCloseCommand;
        private const int SW_HIDE = 0;
        /// <summary>
        /// IPv4 address from the Start response, used as the SSH and connect-tool host and in logs;
        /// empty until a Start response is parsed.
        /// </summary>
        private string targetHostName = "";

        public BootToBIOS(int TargetID, String TargetName, String TargetIP)
        {
            // Set before InitializeComponent; getResourceStrings later replaces it with the same
            // text plus the target name in brackets.
            this.Title = _MODULE_;
            this.targetID = TargetID;
            this.targetName = TargetName;
            this.targetIP = TargetIP;

            InitializeComponent();
            // Must follow InitializeComponent because it writes to named XAML controls, which are
            // null before that call.
            getResourceStrings();
            this.ShowInTaskbar = false;
            // Index 0 shows the task group box; Window_Loaded then hides it again until
            // enumeration completes.
            this.LoadCanvas(0);

            // Ticks every Global.ActivityLogRefresh seconds; the Tick handler is detached and the
            // timer stopped in Window_Closing and Close_Button_Click.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += getaccentcolor;
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Sends one synchronous ping to hostname and logs the address, round-trip time and TTL.
        /// The extra hostname parameter does not match ElapsedEventHandler, so a timer has to wrap
        /// this method in a lambda. Any exception is caught and logged with the host name.
        /// </summary>
        static void OnPingTimerEvent(Object sender, System.Timers.ElapsedEventArgs e, string hostname)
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
        /// Timer tick: formats the system glass brush color into a string, compares it with
        /// appliedColor and assigns MainGrid.Background only on a change. The hard cast throws
        /// InvalidCastException unless WindowGlassBrush is a SolidColorBrush.
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {

            string _Color = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
            if (appliedColor != _Color)
            {
                appliedColor = _Color;
                MainGrid.Background = SystemParameters.WindowGlassBrush;
            }
        }

        /// This function changes the label and display texts to selected language
        private void getResourceStrings()
        {
            // Reloads every visible label from Global.rmLookup and appends the target name to the
            // title; for example, target Lab-01 gives "<title> [Lab-01]". The fetching label
            // reuses the KVM redirection resource and stays visible until enumeration finishes.
            _MODULE_ = Global.rmLookup.GetString("Title_BootToBIOSWindow");
            this.Title = _MODULE_ + " [" + targetName + "]";
            GroupboxHeader.Text = Global.rmLookup.GetString("BootToBIOS_GroupboxHeader");
            Fetching_BootToBIOS_Label.Text = Global.rmLookup.GetString("KVMRedirection_Fetching_KVMRedirection_Label");
            BootToBIOS_TaskListboxItem.Content = Global.rmLookup.GetString("BootToBIOS_GroupboxHeader");
            BootToBIOS_ResultListboxItem.Content = Global.rmLookup.GetString("BootToBIOS_ResultListboxItem");
            close.Content = Global.rmLookup.GetString("close");
            start.Content = Global.rmLookup.GetString("start");
            help.Content = Global.rmLookup.GetString("help");
            Fetching_BootToBIOS_Label.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches between the two panes. Index 0 shows the task group box and highlights the task
        /// list item; index 1 shows the confirmation canvas and highlights the result item. Any
        /// other index changes nothing.
        /// </summary>
        private void LoadCanvas(int canvasIndex)
        {
            if (canvasIndex == 0)
            {
                confirmation_canvas.Visibility = Visibility.Hidden;
                BootToBIOS_Groupbox.Visibility = Visibility.Visible;
                BootToBIOS_TaskListboxItem.Background = Brushes.DarkGray;
                BootToBIOS_ResultListboxItem.Background = Brushes.Transparent;
            }
            if (canvasIndex == 1)
            {
                confirmation_canvas.Visibility = Visibility.Visible;
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                BootToBIOS_ResultListboxItem.Background = Brushes.DarkGray;
                BootToBIOS_TaskListboxItem.Background = Brushes.Transparent;
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Sends SessionEnd unless a viewer exit already did. The call is async void, so
            // closing continues without waiting for the reply.
            Send_KVM_Close_Command();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            BootToBIOSGroupbox_Grid.Children.Clear();
            Log.Trace("DASH Boot To BIOS Window closed");
        }

        /// <summary>
        /// Disables both buttons and shows the busy icon, then starts the Enumerate request without
        /// awaiting it; sendKVMRedirectionCommand re-enables Close and shows the results itself.
        /// Exceptions thrown inside that async method are stored in the returned task, so this
        /// catch sees only failures raised before the task is returned.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Trace("DASH Boot To BIOS Window loading");
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Visible;
                start.IsEnabled = false;
                close.IsEnabled = false;
                response_Async = sendKVMRedirectionCommand(Redirection_Action.Enumerate);
                Log.Trace("DASH Boot To BIOS Window loading completed");
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = ex.Message.ToString();
                start.IsEnabled = false;
                close.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clicking the window makes it topmost; the Deactivated handler below clears that, so it
        /// stays on top only while in use.
        /// </summary>
        private void BootToBIOSWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Topmost = true;
        }

        private void BootToBIOSWindow_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }

        private void BootToBIOSWindow_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Selects all the text only when focus arrives by Tab, not by a mouse click.
        /// </summary>
        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
                ((TextBox)sender).SelectAll();
        }

        /// <summary>
        /// Shows the box's ToolTip only while the text is empty. After initialization the sender
        /// must be a TextBox whose ToolTip is a ToolTip object; otherwise the as-casts yield null
        /// and the following lines throw NullReferenceException.
        /// </summary>
        private void Textbox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!(this.IsInitialized))
            { return; }

            TextBox sendingTextbox = sender as TextBox;
            ToolTip sendingTextbox_ToolTip = sendingTextbox.ToolTip as ToolTip;

            if (sendingTextbox.Text.Equals(string.Empty))
                sendingTextbox_ToolTip.Visibility = Visibility.Visible;
            else
                sendingTextbox_ToolTip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Utility method to perform ICacls during SSh commands
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        public void RunCommands_Icacls(string fileName, string arguments)
        {
            // Runs one command without a window, with standard output redirected, and blocks on
            // ReadToEnd until the child closes its output. The text is logged, or a no-response
            // line when it is empty. RunICaclsCommand calls it once per step, so each step
            // finishes before the next one starts.
            Log.Trace("Command : " + fileName + " " + arguments);
            Process process_RunCommands = new Process()
            {
                StartInfo = new ProcessStartInfo()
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

            process_RunCommands.Start();
            string output = process_RunCommands.StandardOutput.ReadToEnd();
            if (output == null || output == "")
            {
                Log.Trace("Result : No response received from command");
            }
            else
            {
                Log.Trace("Result : " + output);
            }
        }

        /// <summary>
        /// Utility method to perform ICacls commands before SSh connection launch
        /// </summary>
        /// <param name="cwd"></param>
        /// <param name="sshkeypath"></param>
        public void RunICaclsCommand(string cwd, string sshkeypath)
        {
            // Restricts the SSH key file to the current Windows account, because OpenSSH refuses
            // private keys that other accounts can read. Order matters: inheritance is removed
            // first, then the user is granted full control before ownership is taken and the
            // user's grant is replaced. The listed groups are removed next, and the final icacls
            // with no switch only prints the resulting ACL into the log.
            string currentUsername = WindowsIdentity.GetCurrent().Name;
            List<Tuple<string, string>> iCaclsCommands = new List<Tuple<string, string>>();

            iCaclsCommands.Add(new Tuple<string, string>("icacls.exe", string.Format("\"{0}\" /Inheritance:r", sshkeypath)));
            iCaclsCommands.Add(new Tuple<string, string>("icacls.exe", string.Format("\"{0}\" /Grant \"{1}:F\"", sshkeypath, currentUsername)));
            iCaclsCommands.Add(new Tuple<string, string>("TakeOwn", string.Format("/F \"{0}\"", sshkeypath)));
            iCaclsCommands.Add(new Tuple<string, string>("icacls.exe", string.Format("\"{0}\" /Grant:r  \"{1}:F\"", sshkeypath, currentUsername)));
            iCaclsCommands.Add(new Tuple<string, string>("icacls.exe", string.Format("\"{0}\" /Remove:g \"Authenticated Users\" BUILTIN\\Administrators BUILTIN Everyone System Users", sshkeypath)));
            iCaclsCommands.Add(new Tuple<string, string>("icacls.exe", string.Format("\"{0}\"", sshkeypath)));

            foreach (Tuple<string, string> iCaclsCmd in iCaclsCommands)
            {
                RunCommands_Icacls(iCaclsCmd.Item1, iCaclsCmd.Item2);
            }
        }

        private void StartSSHConnection(string cwd, string kvmkeypath)
        {
            string command = System.IO.Path.Combine(cwd, "ssh.exe");
            string sshHostnameArgs = string.Format("-i \"{0}\" -o StrictHostKeyChecking=accept-new -L 6900:{1}:5900 kvm@{1}", kvmkeypath, targetHostName);
            m_pSSHProcess = RunCommand(command, sshHostnameArgs);
            Log.Trace("SSH connection launched for host " + targetHostName);
        }

        /// <summary>
        /// Starts the process without a window and returns it still running; StartSSHConnection
        /// keeps the handle in m_pSSHProcess.
        /// </summary>
        private Process RunCommand(string fileName, string arguments)
        {
            Process processSSh = new Process();
            processSSh.StartInfo.FileName = fileName;
            processSSh.StartInfo.Arguments = arguments;
            processSSh.StartInfo.UseShellExecute = false;
            processSSh.StartInfo.LoadUserProfile = true;
            processSSh.StartInfo.CreateNoWindow = true;
            processSSh.Start();
            return processSSh;
        }

        private void Start_KVM_Viewer(bool ACMSEnabled)
        {

            string command = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "AMDKVMViewer.exe");
            string viewerArgs = "127.0.0.1:6900 -encodings ultra";
            if (ACMSEnabled)
            {
                viewerArgs += " r";
            }

            Process viewerProcess = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = command,
                    Arguments = viewerArgs,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                },
                EnableRaisingEvents = true
            };

            //Add the event handler for handling the process exit event
            viewerProcess.Exited += new EventHandler(Process_Exit_SSH);
            // Redirection flags must be set before Start, and BeginOutputReadLine and
            // BeginErrorReadLine called only after it. Each non-empty line of either stream is
            // logged. EnableRaisingEvents above is what lets Exited reach Process_Exit_SSH.
            viewerProcess.StartInfo.RedirectStandardOutput = true;
            viewerProcess.OutputDataReceived += (sobj, evt) =>
            {
                if (!string.IsNullOrEmpty(evt.Data))
                {
                    Log.Trace(evt.Data);
                }
            };

            viewerProcess.StartInfo.RedirectStandardError = true;
            viewerProcess.ErrorDataReceived += (sobj, evt) =>
            {
                if (!string.IsNullOrEmpty(evt.Data))
                {
                    Log.Trace(evt.Data);
                }
            };

            // start the process
            // then begin asynchronous read
            viewerProcess.Start();
            // PID recorded globally so that RemoveProcess can later prune viewers that have
            // exited.
            Global.VNCProcess_List.Add(viewerProcess.Id);
            viewerProcess.BeginOutputReadLine();
            viewerProcess.BeginErrorReadLine();
        }

        /// <summary>
        /// Runs the whole start flow on the UI thread: IP interface query, name-to-index lookup,
        /// Start request, then a viewer launch chosen by the returned protocol. Each caught failure
        /// shows red text on the confirmation canvas and leaves only Close enabled. Nothing in this
        /// flow re-enables Start, so it runs once per window.
        /// </summary>
        private async void Start_Button_Click(object sender, RoutedEventArgs e)
        {
            start.IsEnabled = false;
            string command = "get-IPInterfaces";
            Log.Debug("'" + command + "' of target id = " + targetID);
            string request = null;
            Session session = new Session();

            // Global.SESSIONIDJSON is awaited for the session JSON; its UniqueID is copied into
            // each request.
            string sessionID = await Global.SESSIONIDJSON;
            JsonSerializable<Session>.Deserialize(ref session, sessionID);
            JsonSerializable<SerializeSytemHealthRequest>.Serialize(new SerializeSytemHealthRequest()
            {
                target =
                        {
                            TargetID = targetID
                        },
                session =
                        {
                            UniqueID = session.UniqueID
                        }
            }, ref request);


            string httpResponse;
            try
            {
                httprequest = Global.ConstructHttpRequest(command, request);
                httpResponse = await Global.RestRequestAsync(httprequest);
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                busyIcon.Visibility = Visibility.Hidden;
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = "KVM redirection failed.";
                start.IsEnabled = false;
                close.IsEnabled = true;
                return;
            }
            Log.Debug("'" + command + "' completed of target id = " + targetID);


            // Responses are double-encoded: the outer object holds each inventory item and the
            // error as JSON strings, so each is parsed a second time into its own type.
            DeserializeRestErrorInventoryItem deserializeRestErrorInventory = new DeserializeRestErrorInventoryItem();
            DeserializeRestErrorInventoryItemList deserializeRestErroInventoryItemList =
                (DeserializeRestErrorInventoryItemList)JSONDoubleSerializable.ReadToObject(httpResponse, typeof(DeserializeRestErrorInventoryItemList));

            deserializeRestErrorInventory.inventory = new List<InventoryItem>();
            if (deserializeRestErroInventoryItemList.inventory != null)
            {
                foreach (string inventoryItem in deserializeRestErroInventoryItemList.inventory)
                {
                    deserializeRestErrorInventory.inventory.Add((InventoryItem)JSONDoubleSerializable.ReadToObject(inventoryItem, typeof(InventoryItem)));
                }
            }
            deserializeRestErrorInventory.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeRestErroInventoryItemList.error, typeof(WinError));
            // A reported host error from the interface query does not stop the flow; it continues
            // with whatever inventory came back.
            try
            {
                Global.CheckForHostErrorRest(deserializeRestErrorInventory.error);
            }
            catch(HostException)
            {
                
            }
            List<IpInterface> ipInterfaceCollection = new List<IpInterface>();
            if (deserializeRestErrorInventory.inventory == null || deserializeRestErrorInventory.inventory.Count == 0)
            {
                Log.Trace("No ipinterface data found in the resposnse");
            }
            else
            {
                for (int i = 0; i < deserializeRestErrorInventory.inventory.Count; i++)
                {
                    IpInterface ipInterface = new IpInterface();
                    InventoryItem ipItem = deserializeRestErrorInventory.inventory[i];
                    // instance stays 0 for every interface. Only the three keys below are read,
                    // and any other key is ignored.
                    int instance = 0;
                    if (ipItem == null)
                    {
                        Log.Trace("IP Interface data found in the resposnse is not valid");
                      continue;
                    }
                    ipInterface.instanceNumber = instance;
                    for (int j = 0; j < ipItem.KeyValuePair.Count; j++)
                    {
                        String KeyArrayPair = ipItem.KeyValuePair.ElementAt(j).Key.ToString();
                        String ValueArrayPair = ipItem.KeyValuePair.ElementAt(j).Value.ToString();

                        if (KeyArrayPair == "Element Name")
                        {
                            ipInterface.ElementName = ValueArrayPair;
                        }
                        else if (KeyArrayPair == "IPv4 Address")
                        {
                            ipInterface.IPv4Address = ValueArrayPair;
                        }
                        else if (KeyArrayPair == "IPv6 Address")
                        {
                            ipInterface.IPv6Address = ValueArrayPair;
                        }
                    }
                    ipInterfaceCollection.Add(ipInterface);
                }
            }

            bool isMarvelExtendedMode = false;
            string mgtIP = "";
            string WindowsIP = "";
            for (int j = 0; j < ipInterfaceCollection.Count; j++)
            {
              
                String ipv4Address = ipInterfaceCollection[j].IPv4Address;
                
                if (ipv4Address == "0.0.0.0")
                    continue;

                if (ipInterfaceCollection[j].ElementName == "Management IP Interface")
                {
                    mgtIP = ipInterfaceCollection[j].IPv4Address;
                }
                else
                {
                    WindowsIP = ipInterfaceCollection[j].IPv4Address;
                }
            }
            if (WindowsIP.Count() != 0 && mgtIP.Count() != 0)
                isMarvelExtendedMode = true;

            //Start the redirection
            string redirectionSAPName = comboBox_BootToBoisKVMRedirectionName.SelectedItem.ToString();
            // The index is the matching position in a fresh, unfiltered enumeration, not the combo
            // index. With instances [X excluded by the filter, Y], choosing Y gives 1. A failed or
            // unmatched lookup returns 0.
            redirection_Instance = await getKVMRedirectionEnumerationInstance(redirectionSAPName);


            // Hard-coded text, unlike the resource-based labels; it is shown with the busy icon
            // while the Start request runs.
            Fetching_BootToBIOS_Label.Text = "System is rebooting ...\nThese operations may take few minutes to complete.";
            Fetching_BootToBIOS_Label.Visibility = Visibility.Visible;
            BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
            busyIcon.Visibility = Visibility.Visible;
            command = "dash-KVMRedirection";
            request = null;
            SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
            KVMRedirectionRequest.session.UniqueID = session.UniqueID;
            KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
            KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.Start;
            // Start uses the looked-up redirection_Instance, and the same value is sent later with
            // SessionEnd.
            KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;
            JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref request);

            Log.Debug("Sending '" + command + "' Start sending");
            string httpResponse1;
            try
            {
                httprequest = Global.ConstructHttpRequest(command, request);
                httpResponse1 = await Global.RestRequestAsync(httprequest);
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                busyIcon.Visibility = Visibility.Hidden;
                Fetching_BootToBIOS_Label.Visibility = Visibility.Hidden;
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = "KVM redirection failed.";
                start.IsEnabled = false;
                close.IsEnabled = true;
                return;
            }
            Log.Trace("Response received from service: '" + httpResponse1 + "'");
            Log.Trace("Response received for '" + command + "'");

            // Restored before parsing, so the group box shows again when the Start response
            // carries neither KVM_start data nor an error.
            busyIcon.Visibility = Visibility.Hidden;
            BootToBIOS_Groupbox.Visibility = Visibility.Visible;
            Fetching_BootToBIOS_Label.Visibility = Visibility.Hidden;


            DeserializeRestErrorKVMStart deserializeRestErrorKVMStart = new DeserializeRestErrorKVMStart();
            try
            {
                DeserializeRestErrorKVMStartStrings deserializeRestErrorKVMStartStrings = (DeserializeRestErrorKVMStartStrings)JSONDoubleSerializable.ReadToObject(httpResponse1, typeof(DeserializeRestErrorKVMStartStrings));
                deserializeRestErrorKVMStart.KVM_start = new KVMRedirectionStart();
                deserializeRestErrorKVMStart.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeRestErrorKVMStartStrings.error, typeof(WinError));
                Log.Trace("DeserializeRestErrorKVMStartStrings: '" + deserializeRestErrorKVMStartStrings + "'");
                // isNoError stops the KVM_start parsing below from running after a host error has
                // already been shown.
                bool isNoError = true;
                try
                {
                    Global.CheckForHostErrorRest(deserializeRestErrorKVMStart.error);
                    Log.Trace("After error check: '" + deserializeRestErrorKVMStartStrings + "'");
                }
                catch (HostException HostEx)
                {
                    isNoError = false;
                    Log.Trace(HostEx.Message);
                    busyIcon.Visibility = Visibility.Hidden;
                    BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    // A positive ErrorCode shows the trimmed host message. Otherwise the message
                    // is shown only if it is longer than one character after trimming; if not,
                    // generic failure text is shown.
                    if (HostEx.ErrorCode > 0)
                    {
                        confirmationCanvas_Textblock.Text = HostEx.Message.ToString().Trim();
                    }
                    else
                    {
                        if (HostEx.Message.Trim().Length > 1)
                        {
                            confirmationCanvas_Textblock.Text = HostEx.Message.ToString();
                        }
                        else
                            confirmationCanvas_Textblock.Text = "KVM redirection failed.";
                    }
                    start.IsEnabled = false;
                    close.IsEnabled = true;
                }
                if (isNoError && deserializeRestErrorKVMStartStrings.KVM_start != null)
                {
                    deserializeRestErrorKVMStart.KVM_start = (KVMRedirectionStart)JSONDoubleSerializable.ReadToObject(deserializeRestErrorKVMStartStrings.KVM_start, typeof(KVMRedirectionStart));
                    string redirectionType = "";
                    try
                    {
                        // Copies the address, port and protocol that the launch steps below rely
                        // on; targetHostName becomes the host for the connect tool and the SSH
                        // forward.
                        Global.CheckForHostErrorRest(deserializeRestErrorKVMStart.error);
                        targetHostName = deserializeRestErrorKVMStart.KVM_start.IP4Address.ToString();
                        portNumber = deserializeRestErrorKVMStart.KVM_start.RedirectionPort;
                        redirectionType = deserializeRestErrorKVMStart.KVM_start.RedirectionProtocol;
                    }
                    catch (HostException HostEx)
                    {
                        Log.Trace(HostEx.Message);
                        busyIcon.Visibility = Visibility.Hidden;
                        BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
                        confirmation_canvas.Visibility = Visibility.Visible;
                        if (HostEx.ErrorCode > 0)
                        {
                            confirmationCanvas_Textblock.Text = HostEx.Message.ToString().Trim();
                        }
                        else
                        {
                            if (HostEx.Message.Trim().Length > 1)
                            {
                                confirmationCanvas_Textblock.Text = HostEx.Message.ToString();
                            }
                            else
                                confirmationCanvas_Textblock.Text = "KVM redirection failed.";
                        }
                        start.IsEnabled = false;
                        close.IsEnabled = true;
                    }

                    // These two protocols use the local viewer on port 6900; any other protocol
                    // value continues to the connect tool launch below.
                    if ((redirectionType == "VNC-RFB-DWB" || redirectionType == "VNC-RFB-BDA"))
                    {

                        string allSetCommand = Command.GETALLSETTINGS;
                        string sessionId = await Global.SESSIONIDJSON;
                        Log.Debug("Sending '" + allSetCommand + "'.");
                        // Fetches all settings only to read whether ACMS is enabled, which selects
                        // the viewer's extra " r" argument.
                        var allSettingsResponse = await Global.RestRequestAsync(allSetCommand, sessionId);
                        Log.Debug("'" + allSetCommand + "' completed");

                        DeserializeRestErrorSettings deserializeObject = new DeserializeRestErrorSettings();
                        DeserializeRestErrorSettingsStrings deserializeObjectStrings = (DeserializeRestErrorSettingsStrings)JSONDoubleSerializable.ReadToObject(allSettingsResponse, typeof(DeserializeRestErrorSettingsStrings));
                        deserializeObject.settings = (SettingClass)JSONDoubleSerializable.ReadToObject(deserializeObjectStrings.settings, typeof(SettingClass));
                        Start_KVM_Viewer(deserializeObject.settings.acmsSettings.Enable);

                        start.IsEnabled = false;
                        close.IsEnabled = true;
                        // The window is hidden rather than closed, so that Process_Exit_SSH can
                        // show it again with the session-ended message.
                        this.Visibility = Visibility.Hidden;
                        return;
                    }

                    process = new Process();

                    string fileName = string.Empty;
                    string arguments = string.Empty;

                    // Host argument: normally the Start response address, or the non-management
                    // IPv4 address in extended mode.
                    if (!isMarvelExtendedMode)
                        arguments = string.Format("-h \"{0}\"", targetHostName);
                    else
                        arguments = string.Format("-h \"{0}\"", WindowsIP);

                    string viewerName = "AMDKVMConnect";
                    try
                    {
                        // The application base directory ends with a path separator, so the tool
                        // name is appended directly.
                        fileName = AppDomain.CurrentDomain.BaseDirectory;
                        fileName = fileName + viewerName + ".exe";
                        process.StartInfo.FileName = fileName;
                        process.StartInfo.Arguments = arguments;
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.UseShellExecute = false;

                        // Exited, which runs Process_Exit, fires only with EnableRaisingEvents
                        // set; output and error redirection must be configured before Start.
                        process.EnableRaisingEvents = true;
                        process.Exited += new EventHandler(Process_Exit);
                        process.StartInfo.RedirectStandardOutput = true;
                        process.OutputDataReceived += (sobj, evt) =>
                        {
                            if (!string.IsNullOrEmpty(evt.Data))
                            {
                                Log.Trace(evt.Data);
                            }
                        };

                        process.StartInfo.RedirectStandardError = true;
                        process.ErrorDataReceived += (sobj, evt) =>
                        {
                            if (!string.IsNullOrEmpty(evt.Data))
                            {
                                Log.Trace(evt.Data);
                            }
                        };

                        process.Start();
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        Global.VNCProcess_List.Add(process.Id);
                        Log.Trace(viewerName + " launched for host " + targetHostName);
                        // Blocks the UI thread for two seconds before hiding the window, so it
                        // stays visible briefly after the connect tool starts.
                        Thread.Sleep(2000);
                        this.Visibility = Visibility.Hidden;
                        totalSDLvncviewer++;
                    }
                    catch (Exception exception)
                    {
                        Log.Trace(viewerName + " launched failed. path '" + fileName + "' and args: " + arguments);
                        Log.Trace(viewerName + " exception " + exception.Message);
                        // Rethrown to the outer catch, which shows the generic failure text.
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                busyIcon.Visibility = Visibility.Hidden;
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = "KVM redirection failed.";
                start.IsEnabled = false;
                close.IsEnabled = true;
            }

        }

        /// <summary>
        /// Exited handler for the connect tool. It is raised on a thread-pool thread, so UI work
        /// goes through the Dispatcher.Invoke in KVM_Session_End_UI_Update. Both exit-code branches
        /// log the same line. It then sends SessionEnd, which is skipped if already sent, and
        /// prunes exited PIDs from the global list; a failure there is only logged.
        /// </summary>
        private async void Process_Exit(object sender, EventArgs e)
        {
            if (process.ExitCode != 0)
            {
                Log.Trace("KVM session ended on system: " + targetHostName);
            }
            else
            {
                Log.Trace("KVM session ended on system: " + targetHostName);
            }

            KVM_Session_End_UI_Update();
            Send_KVM_Close_Command();
            try
            {
                Log.Trace("KVM session ended");
                RemoveProcess();
            }
            catch (Exception ex)
            {
                Log.Trace("Process Exit - " + ex.Message);
                Log.Debug("Process Exit - " + ex.StackTrace);
            }
            finally
            {
                if(process!=null)
                {
                    Log.Debug("Process Exited from with code " + process.ExitCode );
                }
            }
        }

        /// <summary>
        /// Marshals synchronously to the UI thread, so process-exit threads can call it. It shows
        /// the hidden window on the result pane with green session-ended text and only Close
        /// enabled.
        /// </summary>
        private void KVM_Session_End_UI_Update()
        {
            Dispatcher.Invoke(() =>
            {
                LoadCanvas(1);
                this.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Hidden;
                BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("BootToBIOS_KVMSessionEnded");
                start.IsEnabled = false;
                close.IsEnabled = true;
            });
        }

        /// <summary>
        /// Sends one SessionEnd request for redirection_Instance. The flag is set before the first
        /// await, so a call that arrives while the request is in flight also returns at once. Being
        /// async void, it returns to its caller at the first incomplete await and cannot be
        /// awaited. Host errors and any other exception are only logged.
        /// </summary>
        private async void Send_KVM_Close_Command()
        {
            if (sendSSHCloseCommand)
                return;
            sendSSHCloseCommand = true;
            string request = null;
            string command = "dash-KVMRedirection";
            SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();

            Session session = new Session();
            try
            {
                string sessionId = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref session, sessionId);

                KVMRedirectionRequest.session.UniqueID = session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.SessionEnd;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref request);

                Log.Debug("Sending '" + command + "' SessionEnd ");
                httprequest = Global.ConstructHttpRequest(command, request);
                string httpResponse = await Global.RestRequestAsync(httprequest);
                Log.Trace("Response received for '" + command + "'Redirection_Action - " + Redirection_Action.SessionEnd);

                DeserializeRestError deserializeRestError = new DeserializeRestError();
                DeserializeRestErrorStrings deserializeRestErrorStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(httpResponse, typeof(DeserializeRestErrorStrings));
                deserializeRestError.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeRestErrorStrings.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeRestError.error);
                }
                catch (HostException HostEx)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (HostEx.ErrorCode > 0)
                        {
                            Log.Trace(HostEx.Message);
                        }
                        else
                        {
                            Log.Trace("KVM session ended with error.");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Exited handler for the local viewer. The UI update and the SessionEnd call each run on a
        /// new task, and each is waited for up to 30 seconds. Because Send_KVM_Close_Command is
        /// async void, the second wait ends once it reaches its first incomplete await. Exited PIDs
        /// are then pruned from the global list.
        /// </summary>
        private async void Process_Exit_SSH(object sender, EventArgs e)
        {
            Log.Trace("KVM SSH Session ended on: " + targetHostName);
            var task = Task.Factory.StartNew(new Action(() => KVM_Session_End_UI_Update()));
            task.Wait(new TimeSpan(0, 0, 30));
            task = Task.Factory.StartNew(new Action(() => Send_KVM_Close_Command()));
            task.Wait(new TimeSpan(0, 0, 30));
            try
            {
                Log.Trace("KVM session ended");
                RemoveProcess();
            }
            catch (Exception ex)
            {
                Log.Trace("Process Exit - " + ex.Message);
                Log.Debug("Process Exit - " + ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Enumerates the target's redirection instances and fills the selection UI; Window_Loaded
        /// passes Enumerate, and the instance is always 0. It returns the raw response, or null if
        /// the request itself failed. A reported host error switches to the result pane with the
        /// host message, or with the unsupported text when ErrorCode is not positive.
        /// </summary>
        private async Task<string> sendKVMRedirectionCommand(Redirection_Action KVMRedirectionAction)
        {
            KVMRedirectionEmumerate redirection = new KVMRedirectionEmumerate();
            var countVNCRFB = 0;
            string httpResponse = null;
            string request = null;
            try
            {
                string command = "dash-KVMRedirection";
                SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
                Session session = new Session();
                string sessionId = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref session, sessionId);
                
                KVMRedirectionRequest.session.UniqueID = session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = KVMRedirectionAction;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = 0;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref request);

                Log.Debug("Sending '" + command + "' Enumerate sending");
                httprequest = Global.ConstructHttpRequest(command, request);
                httpResponse = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + command + "' Enumerate completed");

                DeserializeRestErrorKVMInstances deserializeRestError = new DeserializeRestErrorKVMInstances();
                DeserializeRestErrorKVMInstancesList deserializeRestErrorKVMInstancesList =
                    (DeserializeRestErrorKVMInstancesList)JSONDoubleSerializable.ReadToObject(httpResponse, typeof(DeserializeRestErrorKVMInstancesList));

                deserializeRestError.KVM_instances = new List<KVMRedirectionEmumerate>();
                if (deserializeRestErrorKVMInstancesList.KVM_instances != null)
                {
                    foreach (string enumerate in deserializeRestErrorKVMInstancesList.KVM_instances)
                    {
                        deserializeRestError.KVM_instances.Add((KVMRedirectionEmumerate)JSONDoubleSerializable.ReadToObject(enumerate, typeof(KVMRedirectionEmumerate)));
                    }
                }
                deserializeRestError.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeRestErrorKVMInstancesList.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeRestError.error);
                }
                catch (HostException HostEx)
                {
                    LoadCanvas(1);
                    Log.Trace(HostEx.Message);
                    BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    if (HostEx.ErrorCode > 0)
                    {
                        confirmationCanvas_Textblock.Text = HostEx.Message.ToString();
                    }
                    else
                        confirmationCanvas_Textblock.Text = "System does not support KVM redirection.";
                    start.IsEnabled = false;
                    close.IsEnabled = true;
                    return httpResponse;
                }

                if (deserializeRestError.KVM_instances == null)
                {
                    busyIcon.Visibility = Visibility.Hidden;
                    BootToBIOS_Groupbox.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    return httpResponse;
                }

                if (deserializeRestError.KVM_instances != null)
                {
                    start.IsEnabled = false;
                    Global.CheckForHostErrorRest(deserializeRestError.error);
                    // Names longer than 30 characters are cut to 30 and given " ...": a
                    // 35-character name shows its first 30 characters, then " ...".
                    int maxLength = 30;
                    string _targetSystemName = targetName;
                    if (targetName.Length > maxLength)
                    {
                        _targetSystemName = _targetSystemName.Substring(0, maxLength);
                        _targetSystemName += " ...";
                    }
                    lbl_BootToBoisSystemName.Text = _targetSystemName;
                    for (int i = 0; i < deserializeRestError.KVM_instances.Count; i++)
                    {
                        redirection = deserializeRestError.KVM_instances[i];
                        // Accepted protocols are VNC-RFB-BDA and VNC-RFB-DWB, plus plain VNC-RFB
                        // unless the SAP name is one of the three excluded names.
                        if (redirection.RedirectionProtocol == "VNC-RFB-BDA" || redirection.RedirectionProtocol == "VNC-RFB-DWB"
                            || (redirection.RedirectionProtocol == "VNC-RFB" && redirection.RedirectionSAPName != "Realtek KVM"
                                && redirection.RedirectionSAPName != "Realtek Hardware KVM" && redirection.RedirectionSAPName != "Realtek Software KVM"))
                        {
                            string redirection_SAPName = deserializeRestError.KVM_instances[i].RedirectionSAPName.ToString();
                            comboBox_BootToBoisKVMRedirectionName.Items.Add(redirection_SAPName);
                            // Added to the list before SelectedIndex is set, because setting it on
                            // the first item raises SelectionChanged, which looks the name up in
                            // this list.
                            kvmRedirectionResponse_List.Add(redirection);
                            if (comboBox_BootToBoisKVMRedirectionName.Items.Count > 0)
                                comboBox_BootToBoisKVMRedirectionName.SelectedIndex = 0;

                            // Detail labels are filled from the first accepted instance only. Here
                            // a non-positive session count shows N/A, whereas the SelectionChanged
                            // handler shows the raw number.
                            if (comboBox_BootToBoisKVMRedirectionName.Items.Count == 1)
                            {
                                if (deserializeRestError.KVM_instances[i].MaxCurrentEnabledSAPs > 0)
                                {
                                    lbl_BootToBoisAvailableVNCSessions.Content = deserializeRestError.KVM_instances[i].MaxCurrentEnabledSAPs.ToString();
                                }
                                else
                                {
                                    lbl_BootToBoisAvailableVNCSessions.Content = "N/A";
                                }
                                lbl_BootToBoisProtocol.Content = deserializeRestError.KVM_instances[i].RedirectionProtocol.ToString();
                                lbl_BootToBoisStatus.Content = deserializeRestError.KVM_instances[i].RedirectionStatus.ToString();
                            }
                            // After the loop this holds the full-list index of the last accepted
                            // instance; Start_Button_Click recomputes it by name.
                            redirection_Instance = i;

                            countVNCRFB++;
                            // Start is enabled if any accepted instance reports Disabled status;
                            // otherwise it stays off.
                            if (deserializeRestError.KVM_instances[i].RedirectionStatus.ToString().Equals("Disabled"))
                            {
                                start.IsEnabled = true;
                            }
                        }
                    }
                    busyIcon.Visibility = Visibility.Hidden;
                    Fetching_BootToBIOS_Label.Visibility = Visibility.Hidden;
                    BootToBIOS_Groupbox.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    // No accepted instance: the group box is replaced by the not-found message.
                    if (countVNCRFB == 0)
                    {
                        BootToBIOS_Groupbox.Visibility = Visibility.Hidden;
                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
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
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message.ToString());
                start.IsEnabled = false;
                close.IsEnabled = true;
            }
            return httpResponse;
        }

        /// <summary>
        /// Runs a second Enumerate and returns the position of the first instance whose SAP name
        /// equals ElementName, counting every instance, including ones the combo filter excluded.
        /// It returns 0 on a host error, on no match and on any exception, so these cases look the
        /// same as a match at position 0.
        /// </summary>
        private async Task<int> getKVMRedirectionEnumerationInstance(String ElementName)
        {
            DeserializeRestErrorKVMInstances deserializeOutput = new DeserializeRestErrorKVMInstances();
            int countInstance = 0;

            string httpResponse = null;
            string request = null;
            try
            {
                string command = "dash-KVMRedirection";
                SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
                Session session = new Session();
                string sessionId = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref session, sessionId);
                
                KVMRedirectionRequest.session.UniqueID = session.UniqueID;
                KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = Redirection_Action.Enumerate;
                KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = 0;
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref request);

                Log.Debug("Sending '" + command + "' Enumerate sending");
                httprequest = Global.ConstructHttpRequest(command, request);
                httpResponse = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + command + "' Enumerate completed");

                DeserializeRestErrorKVMInstancesList deserializeRestErrorKVMInstancesList =
                    (DeserializeRestErrorKVMInstancesList)JSONDoubleSerializable.ReadToObject(httpResponse, typeof(DeserializeRestErrorKVMInstancesList));
                deserializeOutput.KVM_instances = new List<KVMRedirectionEmumerate>();
                if (deserializeRestErrorKVMInstancesList.KVM_instances != null)
                {
                    foreach (string enumerate in deserializeRestErrorKVMInstancesList.KVM_instances)
                    {
                        deserializeOutput.KVM_instances.Add((KVMRedirectionEmumerate)JSONDoubleSerializable.ReadToObject(enumerate, typeof(KVMRedirectionEmumerate)));
                    }
                }
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeRestErrorKVMInstancesList.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }

                catch (HostException)
                {
                    return 0;
                }

                if (deserializeOutput.KVM_instances != null)
                {
                    for (int i = 0; i < deserializeOutput.KVM_instances.Count; i++)
                    {

                        if (deserializeOutput.KVM_instances[i].RedirectionSAPName.ToString() == ElementName)
                        {
                            // countInstance rises in step with i, so the result equals the loop
                            // index of the match.
                            return countInstance;
                        }
                        countInstance++;
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Close() raises Closing first, so Window_Closing has already sent SessionEnd, stopped
            // the timer and cleared the grid; the lines after it repeat that cleanup.
            Close();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            this.BootToBIOSGroupbox_Grid.Children.Clear();
            Log.Trace("DASH Boot To BIOS Window closed");
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the HTML help topic under the inventory help ID, at the boot-to-BIOS anchor.
            Global.ShowHTMLHelpTopic(HelpIdDefines.BID_Inventory, "#boot-to-bios-kvm-profile");
        }

        private void comboBox_BootToBoisKVMRedirectionName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows details for the chosen name by scanning kvmRedirectionResponse_List; if two
            // entries share a name, the later entry's values remain. The session count is shown
            // raw, so 0 appears as 0. SelectedItem must be non-null, which holds once enumeration
            // has selected index 0.
            var selectedItem = comboBox_BootToBoisKVMRedirectionName.SelectedItem.ToString();
            for (int i = 0; i < kvmRedirectionResponse_List.Count; i++)
            {
                KVMRedirectionEmumerate resp = kvmRedirectionResponse_List.ElementAt(i);
                if (resp.RedirectionSAPName.Equals(selectedItem))
                {
                    lbl_BootToBoisAvailableVNCSessions.Content = resp.MaxCurrentEnabledSAPs;
                    lbl_BootToBoisProtocol.Content = resp.RedirectionProtocol;
                    lbl_BootToBoisStatus.Content = resp.RedirectionStatus;
                }
            }
        }

        private void RemoveProcess()
        {
            // Keeps in Global.VNCProcess_List only the PIDs still found among running processes.
            // With [100, 200] tracked and only 200 running, the list becomes [200]; if none
            // remain, it is cleared. An empty list is left as it is.
            if (Global.VNCProcess_List.Count > 0)
            {
                Process[] runningProcesses = Process.GetProcesses();
                var Currentprocess = new List<int>(runningProcesses.Select(p => p.Id));

                // Filters a copy, so the global list is cleared and refilled only after filtering
                // is done.
                List<int> cachingProcess = Global.VNCProcess_List.Cast<int>().ToList();
                if (cachingProcess != null)
                    cachingProcess.RemoveAll(item => !Currentprocess.Contains(item));

                if (cachingProcess.Count > 0)
                {
                    Global.VNCProcess_List.Clear();
                    foreach (int processId in cachingProcess)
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
    }
}
