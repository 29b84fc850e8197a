/*
 * A WPF window that starts a remote session to one target, either in-band KVM redirection through
 * an external viewer or a Remote Desktop (mstsc) connection. On load it sends an Enumerate KVM
 * redirection request over REST and keeps the task in response_Async. The reply sets
 * redirection_Instance and kvmProtcol_RDP and decides whether the KVM radio button is offered.
 * Start either sends Enable and launches the viewer elevated, then serves the target password over
 * a named pipe from a background thread, or awaits the enumeration and launches mstsc. When the
 * viewer exits, Process_Exit sends Disable and SessionEnd and prunes Global.VNCProcess_List, while
 * a DispatcherTimer keeps the grid background matched to the window glass brush.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace NORLEVEL
{    
    public partial class RemoteAccess
    {
        /// <summary>
        /// Holds a text key built from the last glass brush color applied; it starts empty, so the
        /// first timer tick always applies the brush, and later ticks reassign the background only
        /// when the system color changes.
        /// </summary>
        private string appliedColor = string.Empty;

        /// <summary>
        /// True when the chosen redirection instance uses RDP and false for VNC-RFB, which makes
        /// the viewer launch add a second argument; it stays true until an enumeration selects a
        /// VNC-RFB instance.
        /// </summary>
        bool kvmProtcol_RDP = true;
        private string _MODULE_ = Global.rmLookup.GetString("Title_RemoteAccessWindow");
        private HttpWebRequest httprequest;
        /// <summary>
        /// Position of the selected instance in the last enumerated list, sent as
        /// RedirectionInstance in every later request; it stays zero until an enumeration finds a
        /// supported instance.
        /// </summary>
        private int redirection_Instance;
        /// <summary>
        /// Enumerate task started in RemoteAccessLoad; the Remote Desktop branch of
        /// remote_access_start awaits it so mstsc is not launched before enumeration has finished
        /// updating the window.
        /// </summary>
        Task<string> response_Async;
        const int BUF_SIZE = 0x100;
        private int targetID;
        private string targetIP;
        private const int SW_SHOWNORMAL = 1;
        private const uint SEE_MASK_NOCLOSEPROCESS = 64u;
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// The title is set before InitializeComponent and then replaced in getResourceStrings with
        /// the target address appended, which can only run after InitializeComponent has created
        /// the named controls; the timer interval is Global.ActivityLogRefresh seconds.
        /// </summary>
        public RemoteAccess(int TargetID, string TargetIP)
        {
            Title = _MODULE_;
            targetID = TargetID;
            targetIP = TargetIP;
            InitializeComponent();
            getResourceStrings();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(getaccentcolor);
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start(); ;
            return;
        }
        private void getaccentcolor(object sender, EventArgs e)
        {
            // The key combines a fixed prefix with the brush color, so comparing strings detects a
            // color change without keeping a reference to the old brush.
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                 appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                Remoteaccess_grid.Background = SystemParameters.WindowGlassBrush;
            }
        }
        /// <summary>
        /// Close raises Closing, so Window_Closing runs the same unhook and Stop first; repeating
        /// them here has no further effect, because removing a handler that is no longer attached
        /// does nothing and stopping a stopped timer does nothing.
        /// </summary>
        private void finish_Click(object sender, RoutedEventArgs e)
        {
            Close();
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Remote access window closed");
        }

        /// <summary>
        /// Returns the wizard from the result step to the criteria step by swapping which list item
        /// is highlighted and showing the option group again; Window_KeyDown does the same for the
        /// Left arrow key.
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e)
        {
            remoteAccess_Listbox_RemoteAccessCriteria.Background = Brushes.DarkGray;
            remoteAccess_Listbox_Result.Background = Brushes.Transparent;
            remoteAccess_Groupbox.Visibility = Visibility.Visible;
            back.IsEnabled = false;
            start.IsEnabled = true;
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.BID_Inventory, "#remote-access");
        }

        /// <summary>
        /// Fills every caption from the localized resource table; resource keys are used exactly as
        /// written, including the group box header key.
        /// </summary>
        private void getResourceStrings()
        {
            Title = _MODULE_ + " [" + targetIP + "]";
            fetch_remoteAccess_Label.Content = Global.rmLookup.GetString("fetch_remoteAccess_Label");
            kvm_RedirectionNamelbl.Content = Global.rmLookup.GetString("kvm_RedirectionNamelbl");
            kvm_RedirectionProtocollbl.Content = Global.rmLookup.GetString("kvm_RedirectionProtocollbl");
            kvm_RedirectionStatuslbl.Content = Global.rmLookup.GetString("kvm_RedirectionStatuslbl");
            systemNameTbx.Content = targetIP;
            remoteAccess_GroupboxHeader.Text = Global.rmLookup.GetString("remoteAccess_Groupbox+Header");
            connect_remoteAccess_Label.Content = Global.rmLookup.GetString("connect_remoteAccess_Label");
            remoteAccess_Listbox_RemoteAccessCriteria.Content = Global.rmLookup.GetString("remoteAccess_Listbox_RemoteAccessCriteria");
            remoteAccess_Listbox_Result.Content = Global.rmLookup.GetString("remoteAccess_Listbox_Result");
            in_Band_KVM.Content = Global.rmLookup.GetString("remoteAccess_in_Band_KVM");
            Remote_Desktop.Content = Global.rmLookup.GetString("Remote_Desktop");
            help.Content = Global.rmLookup.GetString("help");
            back.Content = Global.rmLookup.GetString("back");
            start.Content = Global.rmLookup.GetString("start");
            finish.Content = Global.rmLookup.GetString("finish");
            remoteAccessCheckSessionState.Text = Global.rmLookup.GetString("remoteAccessCheckSessionState");
            RemoteDesktopText.Text = Global.rmLookup.GetString("RemoteDesktopText");
        }

        private void start_Click(object sender, RoutedEventArgs e)
        {
            remote_access_start();
        }

        /// <summary>
        /// Rejects a value that would add further arguments to a launched command line.
        /// </summary>
        private static void CheckCommandArgument(string value)
        {
            if (value != null && value.IndexOfAny(new[] { ' ', '\t', '\r', '\n', '"' }) >= 0)
            {
                throw new ArgumentException("Invalid target address.");
            }
        }
         
        /// <summary>
        /// Start the Remote Console.
        /// </summary>
        private async void remote_access_start()
        {
            // Switches the highlight to the result step and shows the busy state before any
            // network call, so the user sees progress while the Enable request runs.
            remoteAccess_Listbox_RemoteAccessCriteria.Background = Brushes.Transparent;
            remoteAccess_Listbox_Result.Background = Brushes.DarkGray;
            remoteAccess_Groupbox.Visibility = Visibility.Hidden;
            connect_remoteAccess_Label.Visibility = Visibility.Visible;
            busyIcon.Visibility = Visibility.Visible;
            fetch_remoteAccess_Label.Visibility = Visibility.Hidden;

            // IsChecked is a nullable bool, so only an explicit true selects the KVM path and both
            // false and null fall to Remote Desktop.
            if (in_Band_KVM.IsChecked == true)//KVM Redirection
            {
                // sendKVMRedirectionCmd logs request failures and host errors and does not rethrow
                // them, so the viewer is launched even when Enable reports an error.
                await sendKVMRedirectionCmd(Redirection_Action.Enable);

                try
                {
                    busyIcon.Visibility = Visibility.Hidden;
                    System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
                    string path = string.Empty;
                    string Args;
                    if (!kvmProtcol_RDP)
                    {
                        Args = string.Format("{0} {1}", targetIP, 5901);
                    }
                    else
                    {
                        Args = string.Format("{0}", targetIP);
                    }
                    try
                    {
                        // The address check runs inside the inner try, so a rejected address
                        // reaches the catch below and is shown in the status label instead of
                        // starting a process.
                        CheckCommandArgument(targetIP);
                         path = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + "RtRDViewSetup.exe";
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = path;
                        startInfo.Arguments = Args;                       
                        // The runas verb asks for elevation and is only honored with
                        // UseShellExecute set to true; if the elevation prompt is declined, Start
                        // throws and the catch below reports it.
                        startInfo.Verb="runas";
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfo.CreateNoWindow = true;
                        startInfo.UseShellExecute = true;
                        myProcess.StartInfo = startInfo;
                        // Exited fires only when EnableRaisingEvents is true; its handler
                        // Process_Exit sends Disable and SessionEnd for this instance.
                        myProcess.EnableRaisingEvents = true;
                        myProcess.Exited += new EventHandler(Process_Exit);
                        myProcess.Start();
                        // The process Id is recorded so RemoveProcess can later drop entries whose
                        // processes are gone.
                        Global.VNCProcess_List.Add(myProcess.Id);
                        Log.Trace("RtRDView successfully launched on: " + targetIP);
                        Thread.Sleep(2000);
                        this.Visibility = Visibility.Hidden;
                        this.Close();
                        dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
                        dispatcherTimer.Stop();
                        Log.Trace("DASH Remote access window closed");
                        // The password is served from a separate thread after the window closes;
                        // because sendPasswordToNamedPipeAsync is async void, the thread runs only
                        // until its first await and the rest continues on the thread pool.
                        Thread pipeThread = new Thread(sendPasswordToNamedPipeAsync);
                        pipeThread.Start();                        
                    }
                    catch (Exception ex)
                    {
                        // On failure Start stays disabled and Back and Finish are enabled, so the
                        // user must step back before retrying; the exception text is shown in red.
                        finish.IsEnabled = true;
                        start.IsEnabled = false;
                        back.IsEnabled = true;
                        remoteAccess_Listbox_RemoteAccessCriteria.Background = Brushes.Transparent;
                        remoteAccess_Listbox_Result.Background = Brushes.DarkGray;
                        Log.Trace("RtRDView launch failed. " + ex.Message);
                        connect_remoteAccess_Label.Content = "In Band KVM - " + ex.Message;
                        connect_remoteAccess_Label.Foreground = Brushes.Red;
                    }
                }

                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message + " failed with '" + ex.InnerException.Message + "' error");
                }
            }
            else //Default Remote desktop mode
            {
                // Remote Desktop sends no Enable request; it only waits for the Enumerate request
                // started when the window loaded.
                await response_Async;

                busyIcon.Visibility = Visibility.Hidden;
                start.IsEnabled = true;
                try
                {
                    CheckCommandArgument(targetIP);
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();

                    startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    startInfo.FileName = "mstsc";
                    startInfo.Arguments = "/v " + targetIP + " /w:1024 /h:768 /admin";
                    process.StartInfo = startInfo;
                    process.Start();
                    this.Close();


                    Log.Trace("DASH Remote access window closed");
                    dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
                    dispatcherTimer.Stop();
                    Log.Trace("mstsc launched on: " + targetIP);
                    // mstsc gets no Exited handler, so its Id leaves the list only when
                    // RemoveProcess runs after a KVM viewer exits.
                    Global.VNCProcess_List.Add(process.Id);
                }
                catch (Exception ex)
                {
                    finish.IsEnabled = true;
                    start.IsEnabled = false;
                    back.IsEnabled = true;
                    remoteAccess_Listbox_RemoteAccessCriteria.Background = Brushes.Transparent;
                    remoteAccess_Listbox_Result.Background = Brushes.DarkGray;
                    Log.Trace("mstsc launch failed. " + ex.Message);
                    connect_remoteAccess_Label.Content = "In Band KVM - " + ex.Message;
                    connect_remoteAccess_Label.Foreground = Brushes.Red;
                }
            }
        }

        /// <summary>
        /// This function is used to check if the remote process is closed or not and accordingly update the KVM redirection state and disable Session.
        /// </summary>
        private async void Process_Exit(object sender, EventArgs e)
        {
            Log.Trace("In band KVM Session ended on: " + targetIP);

            // Disable KVM Redirection
            await sendKVMRedirectionCmd(Redirection_Action.Disable);

            try
            {
                // End Session
                await sendKVMRedirectionCmd(Redirection_Action.SessionEnd);

                // Runs only after SessionEnd completes without an exception, so the list is pruned
                // once the session is closed.
                RemoveProcess();
            }
            catch (HostException he)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // A positive host error code carries a message worth logging; any other code
                    // is logged with a generic line.
                    if (he.ErrorCode > 0)
                    {
                        Log.Trace(he.Message);
                    }
                    else
                    {
                        Log.Trace("KVM session ended with error.");
                    }
                }));
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Log.Trace("Process Exit - " + ex.Message);
                    Log.Debug("Process Exit - " + ex.StackTrace);
                }));
            }
        }

        /// <summary>
        /// Function to remove process
        /// </summary>
        private void RemoveProcess()
        {
            // Keeps only the recorded Ids that still belong to running processes; for example a
            // list of {100, 200} with only 200 running becomes {200}, and an empty result clears
            // the list.
            if (Global.VNCProcess_List.Count > 0)              
            {
                Process[] pList = Process.GetProcesses();
                List<int> Currentprocess = pList.Select(p => p.Id).ToList();
                // Cast<int> copies the shared list into a typed list so RemoveAll can filter it
                // before the shared list is rebuilt.
                List<int>  ExistingList =Global.VNCProcess_List.Cast<int>().ToList();
                   
                ExistingList.RemoveAll((int item) => !Currentprocess.Contains(item));
                if (ExistingList.Count>0)
                {
                    Global.VNCProcess_List.Clear();
                    foreach (int processId in ExistingList)
                    {
                        Global.VNCProcess_List.Add(processId);
                    }

                }
                else
                    Global.VNCProcess_List.Clear();
            }
        }


        /// <summary>
        /// This function loads the RemoteAccess window
        /// </summary>
        /// <param name="sender"> Object that holds the reference of the sender (In this case, RemoteAccess window)</param>
        /// <param name="e"> Object that holds the loaded event data</param>
        private void RemoteAccessLoad(object sender, RoutedEventArgs e)
        {
            // Start and Finish stay disabled until the Enumerate reply arrives;
            // sendKVMRedirectionCommand enables them again on both success and failure.
            try
            {
                Log.Trace("DASH Remote access window loading");

                remoteAccess_Groupbox.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Visible;
                remoteAccess_Listbox_RemoteAccessCriteria.Background = Brushes.DarkGray;
                remoteAccess_Listbox_Result.Background = Brushes.Transparent;

                fetch_remoteAccess_Label.Visibility = Visibility.Visible;
                start.IsEnabled = false;
                finish.IsEnabled = false;


                // The task is stored, not awaited, so the handler returns at once; anything thrown
                // after the first await inside it goes into the task and not to this catch.
                response_Async = sendKVMRedirectionCommand(Redirection_Action.Enumerate);




                Log.Trace("DASH Remote access window loading completed");
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                remoteAccess_Groupbox.Visibility = Visibility.Hidden;
                error_remoteAccess_Label.Foreground = Brushes.Red;
                error_remoteAccess_Label.Content = ex.Message.ToString();
                start.IsEnabled = false;
                finish.IsEnabled = true;
            }
        }

        /// <summary>
        /// This function sends a KVM redirection command to the target and checks the host error in the response
        /// </summary>
        /// <param name="KVMRedirectionAction"> Object that holds the redirection action to be performed</param>
        private async Task<string> sendKVMRedirectionCmd(Redirection_Action KVMRedirectionAction)
        {
            string request = null;
            string response = null;
            string command = "dash-KVMRedirection";
            SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
            Session session = new Session();

            // Global.SESSIONIDJSON is awaited for the session JSON, whose UniqueID is copied into
            // the request so the server can link it to the logged-in session.
            string sessionIDJSON = await Global.SESSIONIDJSON;

            //Deserialization of session
            JsonSerializable<Session>.Deserialize(ref session, sessionIDJSON);

            //Session object initialization
            KVMRedirectionRequest.session.UniqueID = session.UniqueID;
            // targetID and redirection_Instance are cast to uint to match the request fields.
            KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
            KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = KVMRedirectionAction;
            KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;

            try
            {
                //Serialization of the KVM redirection request that is used in HTTP Request
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref request);
                //Construct HTTP Request
                httprequest = Global.ConstructHttpRequest(command, request);

                string KVMRedirectionActionStr = KVMRedirectionAction.ToString();

                Log.Trace("Sending KVM '" + KVMRedirectionActionStr + "' on instance: " + redirection_Instance.ToString());
                response = await Global.RestRequestAsync(httprequest);

                //Deserialize the json object and store the result in object that is used to get the response string in ReST request format
                DeserializeRestError win_response = new DeserializeRestError();
                // The reply is decoded in two stages: the outer object holds the error as a JSON
                // string, which is then decoded again into a WinError.
                DeserializeRestErrorStrings jsonstrResponse = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                win_response.error = (WinError)JSONDoubleSerializable.ReadToObject(jsonstrResponse.error, typeof(WinError));
                //Check the host error
                try
                {
                    // A host error is only logged here and never rethrown, so callers continue as
                    // if the action had been accepted.
                    Global.CheckForHostErrorRest(win_response.error);
                }
                catch (Exception ex)
                {
                    Log.Trace("ERROR : " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }

            // Returns the raw reply text, or null when building, sending or reading the request
            // threw.
            return response;
        }


        /// <summary>
        /// Requests the stored password for this target with an empty password field; on a host
        /// error it shows an error box on the UI thread and rethrows, so
        /// sendPasswordToNamedPipeAsync logs the error and never opens the pipe.
        /// </summary>
        private async Task<string> GetTargetPasswordForTargetID()
        {
            string request = null;
            string command = Command.GETTARGETPASSWORD;
            TargetIDPassword targetidPassword = new TargetIDPassword();

            targetidPassword.TargetID = targetID.ToString();
            targetidPassword.Password = "";

            //Serialization for Password for TargetIDPassword
            JsonSerializable<TargetIDPassword>.Serialize(targetidPassword, ref request);

            Log.Debug("Sending '" + String.Format(Command.GETTARGETPASSWORD) + "'.");

            //Response to above Request from ReST Server
            string RestResponse = await Global.RestRequestAsync(command, request);

            Log.Debug("'" + String.Format(Command.GETTARGETPASSWORD) + "' completed.");

            DeserializeRestErrorTargetPassword Deserialized = new DeserializeRestErrorTargetPassword();
            // As with the KVM replies, both the error and the password object arrive as JSON
            // strings inside the outer reply and are decoded separately.
            DeserializeRestErrorTargetPasswordStrings deserializeStringOutput = (DeserializeRestErrorTargetPasswordStrings)JSONDoubleSerializable.ReadToObject(RestResponse, typeof(DeserializeRestErrorTargetPasswordStrings));
            Deserialized.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.error, typeof(WinError));
            Deserialized.targetIDPassword = (TargetIDPassword)JSONDoubleSerializable.ReadToObject(deserializeStringOutput.targetIDPassword, typeof(TargetIDPassword));
            try
            {
                Global.CheckForHostErrorRest(Deserialized.error);
            }
            catch (HostException he)
            {
                Log.Debug(he.Message);
				string message = Global.rmLookup.GetString("AMCServiceErrorMessage");
				this.Dispatcher.Invoke((Action)(() => MessageBox.Show(this, message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK)));
                throw;
            }
            return Deserialized.targetIDPassword.Password;
        }

        /// <summary>
        /// Fetches the password, then runs one task that creates a single-instance named pipe
        /// server limited by ACL to the current user and the Administrators group, waits for one
        /// client, writes the password and returns.
        /// </summary>
        public async void sendPasswordToNamedPipeAsync()
        {
            try
            {
                string password = await GetTargetPasswordForTargetID();
                Task[] taskArray = new Task[1];
                for (int i = 0; i < taskArray.Length; i++)
                {
                    taskArray[i] = Task.Run(() =>
                    {
                        PipeSecurity pipeSecurity = new PipeSecurity();
                        using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                        {
                            pipeSecurity.AddAccessRule(new PipeAccessRule(currentIdentity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
                        }
                        // Only these two access rules are added, so other accounts do not get
                        // access through these rules.
                        pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
                        // maxNumberOfServerInstances is 1, so only one server instance of this
                        // pipe name can exist at a time.
                        using (var SendPassPipe = NamedPipeServerStreamAcl.Create("myLANLETRANamedPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, pipeSecurity))
                        {
                            StreamReader streamReader = new StreamReader(SendPassPipe);

                            // Blocks with no timeout until a client connects, so the task and the
                            // WaitAll below wait indefinitely if no client ever opens the pipe.
                            SendPassPipe.WaitForConnection();
                            StreamWriter streamWriter = new StreamWriter(SendPassPipe);
                            streamWriter.Write(password);
                            // The pipe is in byte mode and has no message boundaries, so a
                            // trailing NUL character marks where the password ends for the reader.
                            streamWriter.Write('\0');
                            streamWriter.Flush();
                            // Waits until the client has read all written bytes before the pipe is
                            // closed, so closing does not drop unread data.
                            SendPassPipe.WaitForPipeDrain();
                            SendPassPipe.Dispose();
                        }
                    });
                }
                // Blocks the continuing thread pool thread until the password has been delivered
                // or the task has failed; a failure surfaces here as an exception and is logged.
                Task.WaitAll(taskArray);
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// This function sends a KVM redirection command to the target and shows the supported KVM redirection instances
        /// </summary>
        /// <param name="KVMRedirectionAction"> Object that holds the redirection action to be performed</param>
        private async Task<string> sendKVMRedirectionCommand(Redirection_Action KVMRedirectionAction)
        {
            // Both shown callers run on the UI thread, and Dispatcher.Invoke from the owning
            // thread runs the action directly.
            this.Dispatcher.Invoke((Action)(() =>
            {

                start.IsEnabled = false;

            }));
            string request = null;
            string response = null;
            string command = "dash-KVMRedirection";
            SerializeKVMRedirectionRequest KVMRedirectionRequest = new SerializeKVMRedirectionRequest();
            Session session = new Session();

            string sessionIDJSON = await Global.SESSIONIDJSON;

            //Deserialization of session
            JsonSerializable<Session>.Deserialize(ref session, sessionIDJSON);

            //Session object initialization
            KVMRedirectionRequest.session.UniqueID = session.UniqueID;
            KVMRedirectionRequest.KVM_redirection_request.TargetID = (uint)targetID;
            KVMRedirectionRequest.KVM_redirection_request.RedirectionAction = KVMRedirectionAction;
            KVMRedirectionRequest.KVM_redirection_request.RedirectionInstance = (uint)redirection_Instance;

            try
            {
                //Serialization of the KVM redirection request that is used in HTTP Request
                JsonSerializable<SerializeKVMRedirectionRequest>.Serialize(KVMRedirectionRequest, ref request);
                //Construct HTTP Request
                httprequest = Global.ConstructHttpRequest(command, request);

                string KVMRedirectionActionStr = KVMRedirectionAction == Redirection_Action.Enumerate ? "Enumerate" : KVMRedirectionAction.ToString();

                Log.Trace("Sending KVM '" + KVMRedirectionActionStr + "' on instance: " + redirection_Instance.ToString());
                response = await Global.RestRequestAsync(httprequest);

            }
            catch (Exception ex)
            {

                error_remoteAccess_Label.Content = ex.Message;
                error_remoteAccess_Label.Foreground = Brushes.Red;
                remoteAccess_Groupbox.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
                finish.IsEnabled = true;
                return response;
            }

            // Remote Desktop is checked by default; the scan below switches to in-band KVM only if
            // a supported instance is found.
            remoteAccess_Groupbox.Visibility = Visibility.Visible;
            busyIcon.Visibility = Visibility.Hidden;
            Remote_Desktop.IsChecked = true;
            start.IsEnabled = true;

            DeserializeRestErrorKVMInstances RestResponse = new DeserializeRestErrorKVMInstances();
            // KVM_instances arrives as a list of JSON strings, and each one is decoded into its
            // own object.
            DeserializeRestErrorKVMInstancesList jsonstrResponse = (DeserializeRestErrorKVMInstancesList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorKVMInstancesList));
            RestResponse.KVM_instances = new List<KVMRedirectionEmumerate>();
            if (jsonstrResponse.KVM_instances != null)
            {
                foreach (string item in jsonstrResponse.KVM_instances)
                {
                    RestResponse.KVM_instances.Add((KVMRedirectionEmumerate)JSONDoubleSerializable.ReadToObject(item, typeof(KVMRedirectionEmumerate)));
                }
            }

            RestResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(jsonstrResponse.error, typeof(WinError));
            // The error is shown only when no instances came back and the error code is nonzero; a
            // nonzero code with instances present still goes on to the scan.
            if (RestResponse.KVM_instances.Count == 0 && RestResponse.error.ErrorCode != 0)
            {
                remoteAccessCheckSessionState.Text = RestResponse.error.ErrorMessage;
                kvmRedirectionNotSupported();
                return response;
            }
            else
            {
                bool kvmInstanceFound = false;
                if (RestResponse.KVM_instances != null)
                {
                    for (int i = 0; i < RestResponse.KVM_instances.Count; i++)
                    {
                        // Accepts RDP, or VNC-RFB only with one specific SAP name; the loop does
                        // not stop at a match, so the last matching instance wins, for example
                        // [RDP, matching VNC-RFB] leaves redirection_Instance at 1 and
                        // kvmProtcol_RDP false.
                        if (RestResponse.KVM_instances[i].RedirectionProtocol == "RDP" || (RestResponse.KVM_instances[i].RedirectionProtocol == "VNC-RFB" && RestResponse.KVM_instances[i].RedirectionSAPName == "Realtek Software KVM"))
                        {
                            kvmProtcol_RDP = RestResponse.KVM_instances[i].RedirectionProtocol == "RDP";

                            kvm_RedirectionNamelbl.IsEnabled = true;
                            systemNamelbl.IsEnabled = true;
                            kvm_RedirectionProtocollbl.IsEnabled = true;
                            kvm_RedirectionStatuslbl.IsEnabled = true;
                            kvm_RedirectionNameTbx.IsEnabled = true;
                            kvm_RedirectionProtocolTbx.IsEnabled = true;
                            kvm_RedirectionStatusTbx.IsEnabled = true;
                            systemNameTbx.IsEnabled = true;

                            kvm_RedirectionNameTbx.Content = RestResponse.KVM_instances[i].RedirectionSAPName;
                            kvm_RedirectionProtocolTbx.Content = RestResponse.KVM_instances[i].RedirectionProtocol;
                            kvm_RedirectionStatusTbx.Content = RestResponse.KVM_instances[i].RedirectionStatus;
                            // An Enabled or "Enabled but Offline" status means a session is
                            // already active, so Start is disabled until that session ends.
                            if (RestResponse.KVM_instances[i].RedirectionStatus == "Enabled" || RestResponse.KVM_instances[i].RedirectionStatus == "Enabled but Offline")
                            {
                                remoteAccessCheckSessionState.Text = "Remote Access session is in progress. Cannot launch Remote Access session till current session is completed";
                                remoteAccessCheckSessionState.Visibility = Visibility.Visible;
                                remoteAccessCheckSessionState.Foreground = Brushes.Red;
                                start.IsEnabled = false;
                                finish.IsEnabled = true;
                            }
                            if (RestResponse.KVM_instances[i].RedirectionStatus == "Disabled")
                            {
                                remoteAccessCheckSessionState.Visibility = Visibility.Hidden;
                            }
                            // The list position is stored as the instance number used by every
                            // later Enable, Disable and SessionEnd request.
                            redirection_Instance = i;
                            in_Band_KVM.IsEnabled = true;
                            in_Band_KVM.IsChecked = true;
                            Remote_Desktop.IsChecked = false;
                            kvmInstanceFound = true;
                            finish.IsEnabled = true;
                        }
                    }//for loop close
                }//if close
                // With no supported instance, KVM is disabled and Remote Desktop stays checked
                // with Start enabled from the earlier step.
                if (!kvmInstanceFound)
                {
                    remoteAccessCheckSessionState.Text = "Supported KVM Redirection Instance not found.";
                    Log.Trace("Supported KVM Redirection Instance not found");
                    kvmRedirectionNotSupported();
                    return response;
                }
            }
            return response;
        }

        /// <summary>
        /// Grays out the KVM detail labels, shows the status text in red and disables the KVM radio
        /// button; the Remote Desktop choice and Start are left as they were.
        /// </summary>
        private void kvmRedirectionNotSupported()
        {
            remoteAccess_Groupbox.Visibility = Visibility.Visible;
            busyIcon.Visibility = Visibility.Hidden;


            kvm_RedirectionNamelbl.IsEnabled = false;
            kvm_RedirectionProtocollbl.IsEnabled = false;
            kvm_RedirectionStatuslbl.IsEnabled = false;
            kvm_RedirectionNameTbx.IsEnabled = false;
            kvm_RedirectionProtocolTbx.IsEnabled = false;
            kvm_RedirectionStatusTbx.IsEnabled = false;
            systemNameTbx.IsEnabled = false;

            remoteAccessCheckSessionState.Visibility = Visibility.Visible;
            remoteAccessCheckSessionState.Foreground = Brushes.Red;

            in_Band_KVM.IsEnabled = false;
            in_Band_KVM.IsChecked = false;
            finish.IsEnabled = true;
        }

        /// <summary>
        /// Runs on every close path, including Close called from finish_Click and from
        /// remote_access_start, so the timer is stopped once the window goes away.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Remote access window closed");
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The Left arrow acts as Back only while the Back button is enabled, which is after a
            // failed launch.
            if (back.IsEnabled == true)
            {
                if (e.Key == Key.Left)
                {
                    remoteAccess_Listbox_RemoteAccessCriteria.Background = Brushes.DarkGray;
                    remoteAccess_Listbox_Result.Background = Brushes.Transparent;
                    remoteAccess_Groupbox.Visibility = Visibility.Visible;
                    back.IsEnabled = false;
                    start.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Each click sends a new Enumerate request, which resets the choice to Remote Desktop and
        /// then selects KVM again only if a supported instance is still reported.
        /// </summary>
        private async void in_Band_KVM_Click(object sender, RoutedEventArgs e)
        {
            await sendKVMRedirectionCommand(Redirection_Action.Enumerate);
        }

        private void Remote_Desktop_Click(object sender, RoutedEventArgs e)
        {
            // Selecting Remote Desktop enables Start, even when an active KVM session had disabled
            // it.
            if (Remote_Desktop.IsChecked == true)
            {
                start.IsEnabled = true;
            }
        }

    }
}
