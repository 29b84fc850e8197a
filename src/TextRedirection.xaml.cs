/*
 * Asks the host, through REST commands, for the text redirection instances of one system, lets the
 * user pick one, connects it and starts a console process for it, then disables that instance
 * again when the process ends. Window_Loaded sends Enumerate, connect_Click sends Connect and
 * passes the reply to BootTextImage.StartPutty, and Process_Exit, or a failed start, sends
 * Disable. All three go through sendTextRedirectionCommand, which wraps the action, target and
 * instance with the session ID. The chosen instance stays in redirection_Instance, so Disable can
 * still name it after the window has closed. Failures while loading or connecting end on the
 * result canvas through ShowError. A dispatcher timer keeps the grid background in step with the
 * system accent color until the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for TextRedirection.xaml.
    /// Lists the text redirection instances of a system, connects the chosen one and opens its text console in PuTTY;
    /// when PuTTY exits, that instance is disabled again.
    /// </summary>
    public partial class TextRedirection : Window
    {
        #region Declaration

        /// <summary>
        /// Looked up once when the window is built; it is used in the title and as the caption of
        /// the Disable error message box.
        /// </summary>
        private string _MODULE_ = Global.rmLookup.GetString("Title_TextRedirectionWindow");
        private int targetID;
        private string targetName;
        /// <summary>
        /// Set in connect_Click before the Connect request is sent. DisableTextRedirection reads it
        /// later, possibly after the window has closed, so it has to keep the value of the
        /// connected instance.
        /// </summary>
        private int redirection_Instance;
        /// <summary>
        /// Polls the accent color while the window is open; stopped and unhooked in Window_Closing.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Holds the text of the last color applied. Starting empty means the first tick always
        /// differs and sets the background.
        /// </summary>
        private string appliedColor = string.Empty;

        /// <summary>
        /// PuTTY sessions running; the main window does not close while there is one.
        /// Changed through Interlocked, since PuTTY's Exited comes on a pool thread.
        /// </summary>
        public static int totalPutty = 0;

        #endregion Declaration

        #region Constructor

        /// <summary>
        /// InitializeComponent has to run before getResourceStrings and LoadCanvas, because both
        /// write to the named controls it creates.
        /// </summary>
        public TextRedirection(int TargetID, string TargetName)
        {
            targetID = TargetID;
            targetName = TargetName;

            InitializeComponent();
            getResourceStrings();
            ShowInTaskbar = false;

            // Shows the instance page at first; Window_Loaded then hides its group box and shows
            // the busy indicator until the enumeration returns.
            LoadCanvas(0);

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += getaccentcolor;
            // TimeSpan(0, 0, n) is n seconds, so with Global.ActivityLogRefresh at 5 the color is
            // checked every 5 seconds. The first tick comes only after one full interval.
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();
        }

        #endregion Constructor

        #region UI Functions

        /// <summary>
        /// Builds a text from the current accent color and replaces the background only when that
        /// text differs from the one last applied. A user who changes the accent color sees it
        /// within one timer interval.
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                MainGrid.Background = SystemParameters.WindowGlassBrush;
            }
        }

        private void getResourceStrings()
        {
            // The title reads the module name followed by the target name in brackets, for example
            // "Text Redirection [host1]", the same text DisableTextRedirection uses as its message
            // box caption.
            Title = _MODULE_ + " [" + targetName + "]";
            GroupboxHeader.Text = Global.rmLookup.GetString("TextRedirection_GroupboxHeader");
            Fetching_TextRedirection_Label.Content = Global.rmLookup.GetString("TextRedirection_Fetching_TextRedirection_Label");
            Connecting_Host_Label.Content = Global.rmLookup.GetString("textRedirection_Connecting_Host_Label");
            // The task entry of the side list reuses the group box header text instead of a string
            // of its own.
            TextRedirection_TaskListboxItem.Content = Global.rmLookup.GetString("TextRedirection_GroupboxHeader");
            TextRedirection_ResultListboxItem.Content = Global.rmLookup.GetString("TextRedirection_ResultListboxItem");
            TextRedirection_Datagrid_Name.Header = Global.rmLookup.GetString("TextRedirection_Datagrid_Name");
            TextRedirection_Datagrid_Protocol.Header = Global.rmLookup.GetString("TextRedirection_Datagrid_Protocol");
            TextRedirection_Datagrid_Port.Header = Global.rmLookup.GetString("TextRedirection_Datagrid_Port");
            TextRedirection_Datagrid_Status.Header = Global.rmLookup.GetString("TextRedirection_Datagrid_Status");
            help.Content = Global.rmLookup.GetString("help");
            connect.Content = Global.rmLookup.GetString("connect");
            close.Content = Global.rmLookup.GetString("close");
        }

        /// <summary>
        /// Index 0 shows the instance list and highlights the task entry; index 1 shows the result
        /// canvas and highlights the result entry. Any other value leaves the page as it is.
        /// </summary>
        private void LoadCanvas(int canvasIndex)
        {
            if (canvasIndex == 0)
            {
                confirmation_canvas.Visibility = Visibility.Hidden;
                TextRedirection_Groupbox.Visibility = Visibility.Visible;
                TextRedirection_TaskListboxItem.Background = Brushes.DarkGray;
                TextRedirection_ResultListboxItem.Background = Brushes.Transparent;
            }
            if (canvasIndex == 1)
            {
                confirmation_canvas.Visibility = Visibility.Visible;
                TextRedirection_Groupbox.Visibility = Visibility.Hidden;
                TextRedirection_ResultListboxItem.Background = Brushes.DarkGray;
                TextRedirection_TaskListboxItem.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Shows an error on the result canvas; only Close (and Help) remain.
        /// </summary>
        private void ShowError(string message)
        {
            // All busy indicators are hidden, since ShowError is reached both from the enumerate
            // phase and from the connect phase.
            busyIcon.Visibility = Visibility.Hidden;
            Fetching_TextRedirection_Label.Visibility = Visibility.Hidden;
            Connecting_Host_Label.Visibility = Visibility.Hidden;
            confirmationCanvas_Textblock.Foreground = Brushes.Red;
            confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(message);
            LoadCanvas(1);
            // Connect stays disabled, so after an error the user can only close the window and
            // open it again to retry.
            connect.IsEnabled = false;
            close.IsEnabled = true;
        }

        #endregion UI Functions

        #region Text redirection

        // Enumerate the text redirection instances of the system and list them.
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Trace("DASH Text redirection window loading");
                // Both buttons are disabled while the request is pending; Close is enabled again
                // only on success or through ShowError.
                Fetching_TextRedirection_Label.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Visible;
                TextRedirection_Groupbox.Visibility = Visibility.Hidden;
                connect.IsEnabled = false;
                close.IsEnabled = false;

                // Enumerate names no instance, so 0 is sent as the instance number.
                string response = await sendTextRedirectionCommand(Redirection_Action.Enumerate, 0);

                DeserializeRestErrorTextRedirectionEmumerate deserializeOutput = new DeserializeRestErrorTextRedirectionEmumerate();
                // The reply is JSON nested in JSON. The outer object carries each instance and the
                // error as JSON strings, and each of them is parsed again into its own type.
                DeserializeRestErrorTextRedirectionEmumerateList deserializeOutputStrings = (DeserializeRestErrorTextRedirectionEmumerateList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorTextRedirectionEmumerateList));

                deserializeOutput.text_instances = new List<TextRedirectionEmumerate>();
                // A missing instance list is treated as an empty one. Unless the host reports an
                // error, that ends in the "no instances" message below.
                if (deserializeOutputStrings.text_instances != null)
                {
                    foreach (string instance in deserializeOutputStrings.text_instances)
                    {
                        deserializeOutput.text_instances.Add((TextRedirectionEmumerate)JSONDoubleSerializable.ReadToObject(instance, typeof(TextRedirectionEmumerate)));
                    }
                }
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));

                try
                {
                    // The host error is checked before the instance count, so a failing host shows
                    // its own message rather than "no instances". A HostException is handled here;
                    // any other exception goes to the outer catch.
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }
                catch (HostException ex)
                {
                    Log.Trace(ex.Message);
                    ShowError(ex.Message);
                    return;
                }

                if (deserializeOutput.text_instances.Count == 0)
                {
                    Log.Trace("No text redirection instance found in the response");
                    ShowError(Global.rmLookup.GetString("TextRedirection_NoInstances"));
                    return;
                }

                TextRedirection_Datagrid.ItemsSource = deserializeOutput.text_instances;
                // Selecting the first row raises SelectionChanged, which is what enables Connect;
                // this method itself enables only Close.
                TextRedirection_Datagrid.SelectedIndex = 0;

                busyIcon.Visibility = Visibility.Hidden;
                Fetching_TextRedirection_Label.Visibility = Visibility.Hidden;
                TextRedirection_Groupbox.Visibility = Visibility.Visible;
                close.IsEnabled = true;
                Log.Trace("DASH Text redirection window loading completed");
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                ShowError(ex.Message);
            }
        }

        private void TextRedirection_Datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Connect is usable only while a row is selected, so connect_Click can cast
            // SelectedItem without a null check.
            connect.IsEnabled = TextRedirection_Datagrid.SelectedItem != null;
        }

        // Connect the selected instance, then open PuTTY with the reply as BootTextImage does, and close the window.
        private async void connect_Click(object sender, RoutedEventArgs e)
        {
            // Stored in the field before sending, because the later Disable, run from Process_Exit
            // or after a failed start, reads the instance from there.
            redirection_Instance = ((TextRedirectionEmumerate)TextRedirection_Datagrid.SelectedItem).RedirectionInstance;

            busyIcon.Visibility = Visibility.Visible;
            Connecting_Host_Label.Visibility = Visibility.Visible;
            TextRedirection_Groupbox.Visibility = Visibility.Hidden;
            connect.IsEnabled = false;
            close.IsEnabled = false;

            try
            {
                string response = await sendTextRedirectionCommand(Redirection_Action.Connect, redirection_Instance);

                DeserializeRestErrorTextConnect deserializeOutputConnect = new DeserializeRestErrorTextConnect();
                DeserializeRestErrorTextConnectStrings deserializeOutputConnectStrings = (DeserializeRestErrorTextConnectStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorTextConnectStrings));
                deserializeOutputConnect.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputConnectStrings.error, typeof(WinError));

                try
                {
                    Global.CheckForHostErrorRest(deserializeOutputConnect.error);
                }
                catch (HostException ex)
                {
                    Log.Trace(ex.Message);
                    ShowError(ex.Message);
                    return;
                }
                // The connection details are parsed only after the host has reported no error.
                deserializeOutputConnect.text_connect = (TextRedirectionConnect)JSONDoubleSerializable.ReadToObject(deserializeOutputConnectStrings.text_connect, typeof(TextRedirectionConnect));

                // Process_Exit is bound to this window, so the handler keeps the window object
                // reachable and can still use redirection_Instance and targetName after Close.
                Process process = BootTextImage.StartPutty(deserializeOutputConnect.text_connect, new EventHandler(Process_Exit));
                if (process == null)
                {
                    // PuTTY did not start: the instance just connected is disabled again.
                    ShowError(Global.rmLookup.GetString("TextRedirection_PuttyNotStarted"));
                    // The instance is already connected on the host, so it is disabled here. Any
                    // error from that shows in a message box on top of the error canvas.
                    await DisableTextRedirection();
                    return;
                }
                // Counted only once the process has started; Process_Exit decrements the count, so
                // each increment has exactly one matching decrement.
                Interlocked.Increment(ref totalPutty);
                Log.Trace("PuTTY started for text redirection instance " + redirection_Instance + " of " + targetName);
                // The window closes while the console process keeps running, and the instance
                // stays connected until that process exits.
                Close();
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                ShowError(ex.Message);
            }
        }

        // Called on a pool thread when PuTTY exits: disable the instance it was connected to.
        private async void Process_Exit(object sender, EventArgs e)
        {
            // Decremented before the awaited Disable, so the count drops as soon as the process
            // ends, even while the Disable request is still in flight.
            Interlocked.Decrement(ref totalPutty);
            await DisableTextRedirection();
        }

        /// <summary>
        /// Sends Disable for the connected instance; an error is shown in a MessageBox without owner,
        /// since the window is closed by then.
        /// </summary>
        private async Task DisableTextRedirection()
        {
            try
            {
                string response = await sendTextRedirectionCommand(Redirection_Action.Disable, redirection_Instance);

                DeserializeRestError deserializeOutput = new DeserializeRestError();
                DeserializeRestErrorStrings deserializeOutputStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));

                // A host error throws here and is caught below with any other failure. Nothing is
                // passed back to the caller, so awaiting this method does not end in an exception
                // from the request.
                Global.CheckForHostErrorRest(deserializeOutput.error);
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
                MessageBox.Show(Utils.StringEndsWithDot(ex.Message), _MODULE_ + " [" + targetName + "]", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Sends a text redirection command through REST for the given instance.
        private async Task<string> sendTextRedirectionCommand(Redirection_Action textRedirectionAction, int instance)
        {
            string request = null;
            string command = Command.TEXTREDIRECTION;
            SerializeTextRedirectionRequest textRedirectionRequest = new SerializeTextRedirectionRequest();

            Session session = new Session();
            // The session JSON is awaited on every command, and only its UniqueID is copied into
            // the request.
            string sessionJson = await Global.SESSIONIDJSON;
            JsonSerializable<Session>.Deserialize(ref session, sessionJson);

            textRedirectionRequest.session.UniqueID = session.UniqueID;
            // The signed target ID and instance number are cast to uint for the request; for
            // Enumerate the instance is 0.
            textRedirectionRequest.text_redirection_request.TargetID = (uint)targetID;
            textRedirectionRequest.text_redirection_request.RedirectionAction = textRedirectionAction;
            textRedirectionRequest.text_redirection_request.RedirectionInstance = (uint)instance;

            JsonSerializable<SerializeTextRedirectionRequest>.Serialize(textRedirectionRequest, ref request);

            Log.Debug("Sending '" + command + "' " + textRedirectionAction);
            // Returns the raw response text. Each caller parses it into the reply type of its own
            // action.
            string response = await Global.RestRequestAsync(Global.ConstructHttpRequest(command, request));
            Log.Debug("'" + command + "' " + textRedirectionAction + " completed.");
            return response;
        }

        #endregion Text redirection

        #region UI Events

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close, whether from the Close button, a successful connect or the
            // title bar, so the timer never ticks on a closed window.
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH Text redirection window closed");
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.BID_Activity_Log_Alerts, "#text-redirection");
        }

        #endregion UI Events
    }
}
