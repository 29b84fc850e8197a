/*
 * Runs a WPF dialog that sets up or removes USB redirection for one target system, for a group of
 * systems, or for either, as chosen by USBUIMode. In Target and Both modes the constructor starts
 * an enumerate request right away. Window_Loaded awaits it, unpacks the two-stage JSON reply and
 * fills the instance combo box and the button states. Connect and Disconnect read the URL from
 * whichever radio button is checked, route it through Connect_Disconnect to the system or group
 * REST command, and show the outcome on the result page. Shared fields carry the pending request
 * task, the selected instance index and the chosen group ID between handlers, and a dispatcher
 * timer keeps the background in step with the system accent colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static NORLEVEL.Global;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for USBRedirectionWindow.xaml
    /// </summary>
    public partial class USBRedirection : Window
    {
        /// <summary>
        /// Target system ID sent in every single-system request; only the constructor sets it.
        /// </summary>
        int targetID;
        /// <summary>
        /// Group ID sent in group requests. It starts from the constructor argument and is replaced
        /// when the group combo box selection changes. It becomes 0 if the chosen name is not a key
        /// of groupsInfo_Dictionary.
        /// </summary>
        int groupID;
        string targetName;
        string groupName;
        /// <summary>
        /// Enumerated instances in reply order. The position of an entry here is what is stored in
        /// redirection_Instance and sent back to the host, so it must stay aligned with the combo
        /// box items added alongside it.
        /// </summary>
        List<USBRedirectionEmumerate> usbRedirectionEnumeration_List = new List<USBRedirectionEmumerate>();
        /// <summary>
        /// The one REST call in flight. The constructor starts it for the enumerate step,
        /// Window_Loaded awaits it, and Connect_Disconnect later reassigns it. In Group mode the
        /// constructor never sets it, so nothing may await it before a connect or disconnect.
        /// </summary>
        Task<string> response_Async;
        DispatcherTimer dispatcherTimer;
        string _MODULE_ = Global.rmLookup.GetString("Title_USBRedirection");
        /// <summary>
        /// Last accent colour applied to MainGrid, kept as a text key so the timer reassigns the
        /// background only when the colour actually changes.
        /// </summary>
        string appliedColor = String.Empty;
        /// <summary>
        /// True when the enumerated system instance is in the enabled (already redirected) state
        /// and false when it is disabled. It decides which buttons the system radio button turns
        /// on.
        /// </summary>
        bool System_IsEnabled = true;
        /// <summary>
        /// Latest request built by either send method, kept so cancel_Click can abort it while it
        /// is pending.
        /// </summary>
        HttpWebRequest httprequest;
        /// <summary>
        /// URL picked by GetCurrentURL from the checked source; if no tested radio button is
        /// checked it keeps its previous value.
        /// </summary>
        string URL_current_string = String.Empty;
        /// <summary>
        /// Static, so the document root found by one window's GetISOPath stays in place for later
        /// windows, even if their config has no such key.
        /// </summary>
        static string isoFolderPath = String.Empty;
        System.IO.FileInfo[] FilesAMC = null;
        USBUIMode uiMode;
        Dictionary<string, int> groupsInfo_Dictionary;
        /// <summary>
        /// Index into usbRedirectionEnumeration_List of the selected instance, sent with every
        /// system command. It stays 0 until the instance combo box selection names another entry.
        /// </summary>
        uint redirection_Instance = 0;
        bool windowRunning = true;

        /// <summary>
        /// Private, so the window can only be built through the constructor that supplies the mode,
        /// target and group data.
        /// </summary>
        private USBRedirection()
        {
        }

        /// <summary>
        /// Sets the identity fields first, because the enumerate request started below reads
        /// targetID and redirection_Instance when it builds its body.
        /// </summary>
        public USBRedirection(USBUIMode UIMode, int TargetID, string TargetName, int GroupID, string GroupName, Dictionary<string, int> groups_Info_Dictionary)
        {
            //initialise variables
            redirection_Instance = 0;
            targetID = TargetID;
            targetName = TargetName;
            groupID = GroupID;
            groupName = GroupName;
            uiMode = UIMode;
            Title = _MODULE_;

            this.groupsInfo_Dictionary = groups_Info_Dictionary;
            if (uiMode == USBUIMode.Target || uiMode == USBUIMode.Both)
            {
                // Starts the enumerate call before the XAML is loaded, so the network round trip
                // overlaps window creation; Window_Loaded awaits the task. Group mode skips it,
                // and Window_Loaded returns before its await in that mode.
                response_Async = sendUSBRedirectionCommand(Redirection_Action.Enumerate, null);
            }

            // Controls exist only after InitializeComponent, so the resource strings and the first
            // page must be applied after it.
            InitializeComponent();
            getResourceStrings();
            LoadCanvas(0);

            // Polls the accent colour every ActivityLogRefresh seconds. The handler is unhooked
            // and the timer stopped on Cancel, on Finish and on Closing.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += getaccentcolor;
            dispatcherTimer.Interval = new TimeSpan(0, 0, ActivityLogRefresh);
            dispatcherTimer.Start();
        }

        private void getaccentcolor(object sender, EventArgs e)
        {
            // Builds a text key from the glass brush colour and compares it with the last one
            // applied. A real colour change triggers one background update, while ticks with an
            // unchanged colour do nothing. The brush is cast to SolidColorBrush to read its
            // colour.
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                MainGrid.Background = SystemParameters.WindowGlassBrush;
            }

        }

        /// <summary>
        /// Fills labels, buttons and radio buttons with text looked up by key in rmLookup. The two
        /// URL alert labels start with the invalid-URL text and are later overwritten by Set_Alert
        /// or by the load step.
        /// </summary>
        private void getResourceStrings()
        {
            USBredirection_Listbox_RedirectionTask.Content = rmLookup.GetString("USBredirection_Listbox_RedirectionTask");
            USBredirection_Listbox_Result.Content = rmLookup.GetString("USBredirection_Listbox_Result");
            USBredirection_on_System_Label.Content = rmLookup.GetString("USBredirection_On_System");
            USBredirection_on_Group_Label.Content = rmLookup.GetString("USBredirection_On_Group");
            USBredirection_on_System_Radiobutton.Content = rmLookup.GetString("USBredirection_On_System");
            USBredirection_on_Group_Radiobutton.Content = rmLookup.GetString("USBredirection_On_Group");
            System_Label.Content = rmLookup.GetString("Name");
            System_URL_Label.Content = rmLookup.GetString("USBredirection_URL_Label");
            System_USB_Redirection_Instance.Content = rmLookup.GetString("System_USB_Redirection_Instance");
            System_ConnectionMode.Content = rmLookup.GetString("System_ConnectionMode");
            Group_Label.Content = rmLookup.GetString("Name");
            Group_URL_Label.Content = rmLookup.GetString("USBredirection_URL_Label");
            System_Enabled_State.Content = rmLookup.GetString("Enabled_State");
            System_Element_Name.Content = rmLookup.GetString("Element_Name");
            alert_System_present_URL.Content = rmLookup.GetString("URL_NotValid");
            alert_Group_present_URL.Content = rmLookup.GetString("URL_NotValid");
            Fetching_USBRedirection_Label.Content = rmLookup.GetString("USBRedirection_Fetching_USBRedirection_Label");
            Connecting_Host_Label.Content = rmLookup.GetString("USBRedirection_Connecting_Host_Label");
            Disconnecting_Host_Label.Content = rmLookup.GetString("USBRedirection_Disconnecting_Host_Label");
            apply_System_URL.Content = rmLookup.GetString("USBredirection_apply_System_URL");
            help.Content = rmLookup.GetString("help");
            disconnect.Content = rmLookup.GetString("disconnect");
            connect.Content = rmLookup.GetString("connect");
            finish.Content = rmLookup.GetString("finish");
            USBredirection_on_ISO_Radiobutton.Content = rmLookup.GetString("USBredirection_on_ISO_Radiobutton");
            USBredirection_on_ISO_Label.Content = rmLookup.GetString("USBredirection_on_ISO_Label");
        }

        /// <summary>
        /// Switches between the two wizard pages by highlighting the first (task) or second
        /// (result) list box entry and setting the matching header and button states. Any index
        /// other than 0 or 1 changes nothing. Page 1 enables Finish and disables Connect, and
        /// leaves Help enabled but no longer hit-testable, so it ignores mouse clicks.
        /// </summary>
        private void LoadCanvas(int canvasIndex)
        {
            if (canvasIndex == 0)
            {
                finish.IsEnabled = false;
                connect.IsEnabled = true;
                help.IsEnabled = true;
                ListBoxItem item0 = (ListBoxItem)USBredirection_Listbox.Items[0];
                USBredirection_GroupboxHeader.Text = Global.rmLookup.GetString("USBredirection_GroupboxHeader_TaskCanvas");
                ((ListBoxItem)USBredirection_Listbox.Items[1]).Background = Brushes.Transparent;
                item0.Background = Brushes.DarkGray;

                USB_Redirection_URL_Label.Visibility = Visibility.Hidden;
            }
            if (canvasIndex == 1)
            {
                confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                finish.IsEnabled = true;
                help.IsHitTestVisible = false;
                connect.IsEnabled = false;
                help.IsEnabled = true;
                ListBoxItem item1 = (ListBoxItem)USBredirection_Listbox.Items[1];
                USBredirection_GroupboxHeader.Text = Global.rmLookup.GetString("USBredirection_GroupboxHeader_ResultCanvas");
                ((ListBoxItem)USBredirection_Listbox.Items[0]).Background = Brushes.Transparent;
                item1.Background = Brushes.DarkGray;

                USB_Redirection_URL_Label.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sends a group-wide redirection command. It awaits the session JSON and takes its
        /// UniqueID, then serialises the group ID (as uint), the action and the URI into the
        /// request body. It stores the built request in httprequest so Cancel can abort it, and
        /// returns the raw response text for the caller to parse.
        /// </summary>
        private async Task<string> sendUSBRedirectionGroupCommand(Redirection_Action usbRedirectionAction, string USBUri)
        {
            string request = null;
            string command = Command.USBGROUP;
            Session session = new Session();
            String strsessionID = await SESSIONIDJSON;
            JsonSerializable<Session>.Deserialize(ref session, strsessionID);
            JsonSerializable<SerializeUSBRedirectionGroupRequest>.Serialize(new SerializeUSBRedirectionGroupRequest()
            {
                session = { UniqueID = session.UniqueID },
                USB_group_redirection = { GroupID = (uint)groupID, RedirectionUSBUri = USBUri, RedirectionAction = usbRedirectionAction }
            }, ref request);
            Log.Debug("Sending '" + String.Format(Command.USBGROUP) + "' Connect sending");
            httprequest = Global.ConstructHttpRequest(command, request);
            string response = await RestRequestAsync(httprequest);
            Log.Debug("'" + String.Format(Command.USBGROUP) + "' Connect completed");
            return response;
        }

        /// <summary>
        /// Single-system counterpart of sendUSBRedirectionGroupCommand. It reads targetID and
        /// redirection_Instance only after the session lookup, when the body is built, so the
        /// instance selected in the combo box by then is the one addressed.
        /// </summary>
        private async Task<string> sendUSBRedirectionCommand(Redirection_Action usbRedirectionAction, string USBUri)
        {
            string request = null;
            string command = Command.USBREDIRECTION;
            Session session = new Session();
            String strsessionID = await SESSIONIDJSON;
            JsonSerializable<Session>.Deserialize(ref session, strsessionID);
            JsonSerializable<SerializeUSBRedirectionRequest>.Serialize(new SerializeUSBRedirectionRequest()
            {
                session = { UniqueID = session.UniqueID },
                USB_redirection_request = { TargetID = targetID, RedirectionAction = usbRedirectionAction, RedirectionInstance = redirection_Instance, RedirectionUSBUri = USBUri }
            }, ref request);
            Log.Debug("Sending '" + command + "' Connect sending");
            httprequest = Global.ConstructHttpRequest(command, request);
            string response = await RestRequestAsync(httprequest);
            Log.Debug("'" + command + "' Connect completed");
            return response;
        }

        /// <summary>
        /// Runs once the window is shown. It lays out the controls for the mode, then (in Target
        /// and Both modes only) awaits the enumerate reply started in the constructor and fills in
        /// the instance data. Failures end on the result text block with a host error, a
        /// no-instances message or the exception text. The exception is Both mode with no
        /// instances, which falls back to the group option instead.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Trace("DASH USB redirection window loading");
                string System_present_URL = "";

                if (uiMode == USBUIMode.Target)
                {
                    // Names longer than 40 characters are cut for the text box: a 50-character
                    // name shows its first 40 characters followed by " ...", while the title keeps
                    // the full name.
                    int maxLength = 40;
                    string targetName_temp = targetName;
                    if (targetName.Length > maxLength)
                    {
                        targetName_temp = targetName_temp.Substring(0, maxLength);
                        targetName_temp = targetName_temp + " ...";
                    }
                    system_Name_Textbox.Text = targetName_temp;
                    Title = Title + " [" + targetName + "]";
                    // Adds the URL-fetch user control to the ISO panel, constructed with the
                    // system URL text box. GetISOPath then sets the ISO radio button state.
                    FetchURL usrControlFrwURLFetch = new FetchURL(System_present_URL_Textbox, true);
                    UsrControlISOSTKPnl.Children.Add(usrControlFrwURLFetch);
                    GetISOPath();
                }
                else if (uiMode == USBUIMode.Group)
                {
                    // Group names come from the dictionary keys, and the preselected entry is the
                    // one matching groupName. IndexOf returns -1, which leaves nothing selected,
                    // when the name is absent.
                    group_Name_Combobox.ItemsSource = groupsInfo_Dictionary.Keys;
                    if (group_Name_Combobox.Items.Count > 0)
                    {
                        int index = group_Name_Combobox.Items.IndexOf(groupName);
                        group_Name_Combobox.SelectedIndex = index;
                    }
                    FetchURL usrControlFrwURLFetch1 = new FetchURL(Group_present_URL_Textbox, true);
                    UsrControlISOSTKPnl.Children.Add(usrControlFrwURLFetch1);
                    GetISOPath();
                    Title = Title + " [" + groupName + "]";
                    // Group mode stops here: response_Async was never started for it, so the
                    // enumerate handling below must not run.
                    return;
                }
                else if (uiMode == USBUIMode.Both)
                {
                    int maxLength = 40;
                    string targetName_temp = targetName;
                    if (targetName.Length > maxLength)
                    {
                        targetName_temp = targetName_temp.Substring(0, maxLength);
                        targetName_temp = targetName_temp + " ...";
                    }
                    system_Name_Textbox.Text = targetName_temp;
                    group_Name_Combobox.ItemsSource = groupsInfo_Dictionary.Keys;
                    if (group_Name_Combobox.Items.Count > 0)
                    {
                        int index = group_Name_Combobox.Items.IndexOf(groupName);
                        group_Name_Combobox.SelectedIndex = index;
                    }
                    // Both mode starts with the system option. The system grid and the URL
                    // template grid are shown and the group grid is collapsed. The URL template
                    // and ISO grids are moved to rows 2 and 3, and the header set by LoadCanvas is
                    // replaced with fixed text.
                    USBredirection_on_System_Radiobutton.IsChecked = true;
                    USBredirection_on_System_Radiobutton.Visibility = Visibility.Visible;
                    USBredirection_System_Grid.Visibility = Visibility.Visible;
                    USBredirection_System_Groupbox.Visibility = Visibility.Visible;
                    USBredirection_on_System_Label.Visibility = Visibility.Collapsed;
                    USBredirection_ISO.Visibility = Visibility.Visible;
                    USBredirection_URLTemplate_Grid.Visibility = Visibility.Visible;
                    USBredirection_Group_Groupbox.Visibility = Visibility.Hidden;
                    USBredirection_Group_Grid.Visibility = Visibility.Collapsed;
                    USBredirection_GroupboxHeader.Text = "USB Redirection System";

                    USBredirection_ISO.SetValue(Grid.RowProperty, 3);
                    USBredirection_URLTemplate_Grid.SetValue(Grid.RowProperty, 2);

                    FetchURL usrControlFrwURLFetch = new FetchURL(System_present_URL_Textbox, true);
                    UsrControlISOSTKPnl.Children.Add(usrControlFrwURLFetch);
                    GetISOPath();
                }

                // Shows the busy state and disables both buttons while the enumerate reply is
                // awaited. Connect is turned back on here only when the reply carries no host
                // error.
                busyIcon.Visibility = Visibility.Visible;
                Fetching_USBRedirection_Label.Visibility = Visibility.Visible;
                connect.IsEnabled = false;
                disconnect.IsEnabled = false;
                USBredirection_Groupbox.Visibility = Visibility.Hidden;

                Connecting_Host_Label.Visibility = Visibility.Hidden;
                Log.Debug("Sending '" + Command.USBREDIRECTION + "' for target ID " + targetID);
                string response = await response_Async;
                busyIcon.Visibility = Visibility.Hidden;
                DeserializeRestErrorUSBRedirectionEmumerate deserializedResponse = new DeserializeRestErrorUSBRedirectionEmumerate();
                // The reply is parsed in two stages. The outer object holds each instance and the
                // error as JSON strings, and each string is read again into
                // USBRedirectionEmumerate or WinError. A null instance array leaves an empty list.
                DeserializeRestErrorUSBRedirectionEmumerateList UpdatedResponse = (DeserializeRestErrorUSBRedirectionEmumerateList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorUSBRedirectionEmumerateList));


                deserializedResponse.USB_instances = new List<USBRedirectionEmumerate>();
                if (UpdatedResponse.USB_instances != null)
                {
                    foreach (string USB_Instance in UpdatedResponse.USB_instances)
                    {
                        deserializedResponse.USB_instances.Add((USBRedirectionEmumerate)JSONDoubleSerializable.ReadToObject(USB_Instance, typeof(USBRedirectionEmumerate)));
                    }
                }
                deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(UpdatedResponse.error, typeof(WinError));

                try
                {
                    // When CheckForHostErrorRest throws HostException, Connect stays disabled.
                    // Target mode then stays on the task page with the message, while Both mode
                    // moves to the result page.
                    CheckForHostErrorRest(deserializedResponse.error);
                    connect.IsEnabled = true;
                }
                catch (HostException hostError)
                {
                    if (uiMode == USBUIMode.Target)
                    {

                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
                        confirmationCanvas_Textblock.Text = hostError.Message + " " + Global.rmLookup.GetString("Verify_System_USBRedirection_Support");
                        confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                        Fetching_USBRedirection_Label.Visibility = Visibility.Hidden;
                        return;
                    }
                    else if (uiMode == USBUIMode.Both)
                    {
                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
                        confirmationCanvas_Textblock.Text = hostError.Message + " " + Global.rmLookup.GetString("Verify_System_USBRedirection_Support");
                        confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                        Fetching_USBRedirection_Label.Visibility = Visibility.Hidden;
                        LoadCanvas(1);
                        return;
                    }
                }

                // With no instances, Target mode has nothing to redirect and ends on the result
                // page. Both mode instead disables the system option, checks the group option,
                // shows the message as a red alert and carries on through an empty instance loop.
                if (deserializedResponse.USB_instances == null || deserializedResponse.USB_instances.Count == 0)
                {
                    if (uiMode == USBUIMode.Target)
                    {
                        Log.Trace("No USB Redirection data found in the resposnse");
                        USBredirection_Groupbox.Visibility = Visibility.Hidden;
                        Fetching_USBRedirection_Label.Visibility = Visibility.Hidden;
                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("USBRedirection_NoInstances");
                        confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                        LoadCanvas(1);
                        return;
                    }
                    else if (uiMode == USBUIMode.Both)
                    {
                        USBredirection_on_System_Radiobutton.IsEnabled = false;
                        USBredirection_on_System_Radiobutton.IsChecked = false;
                        USBredirection_on_Group_Radiobutton.IsChecked = true;
                        alert_System_present_URL.Content = Global.rmLookup.GetString("USBRedirection_NoInstances");
                        alert_System_present_URL.Foreground = Brushes.Red;
                        alert_System_present_URL.Visibility = Visibility.Visible;
                        connect.IsEnabled = true;
                    }
                }

                if (deserializedResponse.USB_instances != null)
                {
                    // Each instance is added to both the combo box and
                    // usbRedirectionEnumeration_List before SelectedIndex is set. That order lets
                    // the SelectionChanged handler, fired when index 0 is first selected, find the
                    // entry by name. A null entry or a null SAP name anywhere aborts the whole
                    // load with the no-instances message.
                    for (int counter = 0; counter < deserializedResponse.USB_instances.Count; counter++)
                    {
                        USBRedirectionEmumerate usb_Redirection_Emumerate = deserializedResponse.USB_instances[counter];
                        if (usb_Redirection_Emumerate == null || usb_Redirection_Emumerate.RedirectionSAPName == null)
                        {
                            Log.Trace("USB Redirection data found in the resposnse is not valid.");
                            USBredirection_Groupbox.Visibility = Visibility.Hidden;
                            Fetching_USBRedirection_Label.Visibility = Visibility.Hidden;
                            confirmationCanvas_Textblock.Foreground = Brushes.Red;
                            confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("USBRedirection_NoInstances");
                            confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                            LoadCanvas(1);
                            return;
                        }
                        string receivedRedirectionSAPName = deserializedResponse.USB_instances[counter].RedirectionSAPName.ToString();

                        System_USB_Redirection_Instance_ComboBox.Items.Add(receivedRedirectionSAPName);
                        usbRedirectionEnumeration_List.Add(usb_Redirection_Emumerate);
                        if (System_USB_Redirection_Instance_ComboBox.Items.Count > 0)
                        {
                            System_USB_Redirection_Instance_ComboBox.SelectedIndex = 0;
                        }

                        // The URL, mode and state labels always show the first instance, whatever
                        // the loop position.
                        System_present_URL = deserializedResponse.USB_instances[0].RedirectionUSBUri;
                        System_ConnectionMode_Label.Content = deserializedResponse.USB_instances[0].ConnectionMode;
                        System_Enabled_State_Label.Content = deserializedResponse.USB_instances[0].EnabledState;
                        // The button states come from the current instance, so with several
                        // instances the last one whose mode equals the localised "connect" text
                        // decides them. A disabled instance leaves the URL editable with Connect
                        // on. An enabled one locks the URL, turns on Disconnect and offers the
                        // modify check box with an already-redirected notice.
                        if (usb_Redirection_Emumerate.ConnectionMode == Global.rmLookup.GetString("connect"))
                        {
                            if (usb_Redirection_Emumerate.EnabledState == Global.rmLookup.GetString("disabled"))
                            {
                                System_present_URL_Textbox.IsEnabled = true;
                                connect.IsEnabled = true;
                                disconnect.IsEnabled = false;
                                URL_Modify_Checkbox.Visibility = Visibility.Collapsed;
                                System_IsEnabled = false;
                            }
                            else
                            {
                                System_present_URL_Textbox.IsEnabled = false;
                                connect.IsEnabled = false;
                                disconnect.IsEnabled = true;
                                URL_Modify_Checkbox.Visibility = Visibility.Visible;
                                alert_System_present_URL.Content = Global.rmLookup.GetString("USBRedirection_AlreadyRedirected");
                                alert_System_present_URL.Foreground = Brushes.Green;
                                alert_System_present_URL.Visibility = Visibility.Visible;
                                System_IsEnabled = true;
                            }
                        }
                    }
                }

                // Reached on success and in Both mode with no instances. The URL text box gets the
                // first instance's URI, or stays empty when there were none.
                USBredirection_Groupbox.Visibility = Visibility.Visible;
                Fetching_USBRedirection_Label.Visibility = Visibility.Hidden;
                System_present_URL_Textbox.Text = System_present_URL;
                Log.Trace("DASH USB redirection window loading completed");
            }
            catch (Exception ex)
            {
                // Any exception from the await, the parsing or the UI updates lands here. The busy
                // and fetch indicators are hidden, the message is shown in red and Finish is
                // enabled.
                busyIcon.Visibility = Visibility.Hidden;
                USBredirection_Groupbox.Visibility = Visibility.Hidden;
                Fetching_USBRedirection_Label.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                finish.IsEnabled = true;
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Aborts the pending REST request, if one was built, before closing. Unhooking the timer
        /// again after Closing has done it has no effect, since removing a missing handler and
        /// stopping a stopped timer do nothing.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            if (httprequest != null)
            {
                httprequest.Abort();
            }
            Close();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH USB redirection window closed");
        }

        /// <summary>
        /// Chooses the URL source from the checked radio button: the system text box, the ISO
        /// choice held in FetchURL.strURLISO, or the group text box. In Group mode the system
        /// option is not consulted. If none of the tested radio buttons is checked,
        /// URL_current_string keeps its last value.
        /// </summary>
        private void GetCurrentURL()
        {
            if (uiMode == USBUIMode.Target || uiMode == USBUIMode.Both)
            {
                if (USBredirection_on_System_Radiobutton.IsChecked == true)
                {
                    URL_current_string = System_present_URL_Textbox.Text;
                }
                else if (USBredirection_on_ISO_Radiobutton.IsChecked == true)
                {
                    URL_current_string = FetchURL.strURLISO;
                }
                else if (USBredirection_on_Group_Radiobutton.IsChecked == true)
                {
                    URL_current_string = Group_present_URL_Textbox.Text;
                }
            }
            else if (uiMode == USBUIMode.Group)
            {
                if (USBredirection_on_Group_Radiobutton.IsChecked == true)
                {
                    URL_current_string = Group_present_URL_Textbox.Text;
                }
                else if (USBredirection_on_ISO_Radiobutton.IsChecked == true)
                {
                    URL_current_string = FetchURL.strURLISO;
                }
            }
        }

        /// <summary>
        /// Accepts only absolute URIs whose trimmed text starts with "http:" or "https:" in any
        /// case. Strings shorter than the prefix make Substring throw ArgumentOutOfRangeException,
        /// which is caught and treated as invalid. For example, "http" fails on the 5-character
        /// slice, and "https" gets past that slice but fails the 6-character one. An all-space
        /// string trims to empty and returns false at once.
        /// </summary>
        private bool ValidateURL(string URL_String)
        {
            URL_String = URL_String.Trim();

            if (URL_String.Length <= 0)
            {
                return false;
            }

            bool result = false;
            try
            {
                if (URL_String.ToLower().Substring(0, 5).Equals("http:") || URL_String.ToLower().Substring(0, 6).Equals("https:"))
                {

                    Uri validatedURI;
                    if (Uri.TryCreate(URL_String, UriKind.RelativeOrAbsolute, out validatedURI))
                    {
                        if (validatedURI.IsAbsoluteUri)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Shows an alert next to whichever source is active. The system URL alert is red. The
        /// group URL alert keeps its colour and returns early, leaving the ISO label alone. The ISO
        /// option gets a fixed "Select the Image" label, red only in Target and Both modes.
        /// </summary>
        private void Set_Alert(string alert_Message)
        {
            if (uiMode == USBUIMode.Target || uiMode == USBUIMode.Both)
            {
                if (USBredirection_on_System_Radiobutton.IsChecked == true)
                {
                    alert_System_present_URL.Content = alert_Message;
                    alert_System_present_URL.Foreground = Brushes.Red;
                    alert_System_present_URL.Visibility = Visibility.Visible;
                }
            }
            if (uiMode == USBUIMode.Group || uiMode == USBUIMode.Both)
            {
                if (USBredirection_on_Group_Radiobutton.IsChecked == true)
                {
                    alert_Group_present_URL.Content = alert_Message;
                    alert_Group_present_URL.Visibility = Visibility.Visible;
                    return;
                }
            }
            if (USBredirection_on_ISO_Radiobutton.IsChecked == true)
            {
                if (uiMode == USBUIMode.Target || uiMode == USBUIMode.Both)
                {
                    USB_Redirection_URL_Label.Content = "Select the Image";
                    USB_Redirection_URL_Label.Foreground = Brushes.Red;
                    USB_Redirection_URL_Label.Visibility = Visibility.Visible;
                }
                else if (uiMode == USBUIMode.Group)
                {
                    USB_Redirection_URL_Label.Content = "Select the Image";
                    USB_Redirection_URL_Label.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Closes the window and unhooks the accent timer: the same steps as cancel_Click without
        /// the request abort.
        /// </summary>
        private void finish_Click(object sender, RoutedEventArgs e)
        {
            Close();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH USB redirection window closed");
        }

        /// <summary>
        /// Choosing the group option enables both action buttons, the group picker and the group
        /// URL box, and focuses that box.
        /// </summary>
        private void USBredirection_on_Group_Radiobutton_Checked(object sender, RoutedEventArgs e)
        {
            connect.IsEnabled = true;
            disconnect.IsEnabled = true;
            group_Name_Combobox.IsEnabled = true;
            Group_present_URL_Textbox.IsEnabled = true;
            FocusManager.SetFocusedElement(this, Group_present_URL_Textbox);
        }

        /// <summary>
        /// Leaving the group option disables both action buttons, the group picker and the ISO
        /// label, and hides the group alert.
        /// </summary>
        private void USBredirection_on_Group_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            disconnect.IsEnabled = false;
            connect.IsEnabled = false;
            group_Name_Combobox.IsEnabled = false;
            USB_Redirection_URL_Label.IsEnabled = false;
            alert_Group_present_URL.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Toggles the check box by hand on mouse capture. Ticking it unlocks the system URL for
        /// editing and swaps to Connect; unticking relocks it and swaps back to Disconnect. The
        /// handler assigns IsChecked itself, so the state shown is the one set here.
        /// </summary>
        private void URL_Modify_Checkbox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (URL_Modify_Checkbox.IsChecked == false)
            {
                System_present_URL_Textbox.IsEnabled = true;
                URL_Modify_Checkbox.IsChecked = true;
                connect.IsEnabled = true;
                disconnect.IsEnabled = false;
                FocusManager.SetFocusedElement(this, System_present_URL_Textbox);
            }
            else
            {
                System_present_URL_Textbox.IsEnabled = false;
                connect.IsEnabled = false;
                disconnect.IsEnabled = true;
                URL_Modify_Checkbox.IsChecked = false;
            }
        }

        /// <summary>
        /// For an already-enabled instance, the outcome depends on the modify check box. Ticked
        /// gives an editable URL with Connect, unticked gives Disconnect, and if the check box is
        /// not visible the buttons are left as they are. For a disabled instance the URL is
        /// editable with Connect on.
        /// </summary>
        private void USBredirection_on_System_Radiobutton_Checked(object sender, RoutedEventArgs e)
        {
            if (System_IsEnabled)
            {
                if (URL_Modify_Checkbox.IsVisible && URL_Modify_Checkbox.IsChecked == true)
                {
                    connect.IsEnabled = true;
                    disconnect.IsEnabled = false;
                    URL_Modify_Checkbox.IsEnabled = true;
                    System_present_URL_Textbox.IsEnabled = true;
                    USB_Redirection_URL_Label.Visibility = Visibility.Hidden;
                    FocusManager.SetFocusedElement(this, System_present_URL_Textbox);
                }
                else if (URL_Modify_Checkbox.IsVisible)
                {
                    connect.IsEnabled = false;
                    disconnect.IsEnabled = true;
                    URL_Modify_Checkbox.IsEnabled = true;
                    USB_Redirection_URL_Label.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                connect.IsEnabled = true;
                disconnect.IsEnabled = false;
                System_present_URL_Textbox.IsEnabled = true;
                USB_Redirection_URL_Label.Visibility = Visibility.Hidden;
                FocusManager.SetFocusedElement(this, System_present_URL_Textbox);
            }
        }

        /// <summary>
        /// Locks the system URL and its modify check box and hides the system alert.
        /// </summary>
        private void USBredirection_on_System_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            URL_Modify_Checkbox.IsEnabled = false;
            System_present_URL_Textbox.IsEnabled = false;
            alert_System_present_URL.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Looks the chosen name up in groupsInfo_Dictionary and writes the ID straight into
        /// groupID; TryGetValue writes 0 when the name is not a key.
        /// </summary>
        private void group_Name_Combobox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (group_Name_Combobox.SelectedItem != null)
            {
                groupsInfo_Dictionary.TryGetValue(group_Name_Combobox.SelectedItem.ToString(), out groupID);
            }
        }

        /// <summary>
        /// Shared path for connect and disconnect, where callers pass Redirection_Action.Default
        /// for the side not in use. A Default group action in Target or Both mode sends the system
        /// command; otherwise Group or Both mode sends the group command. The label reads
        /// Connecting when either action is Connect and Disconnecting when either is Disable. After
        /// the await only the indicators are hidden; the buttons stay disabled and the group box
        /// hidden.
        /// </summary>
        private async Task<string> Connect_Disconnect(Redirection_Action usbRedirectionAction_System, Redirection_Action usbRedirectionAction_Group, string USBUri)
        {
            busyIcon.Visibility = Visibility.Visible;
            if (usbRedirectionAction_System == Redirection_Action.Connect || usbRedirectionAction_Group == Redirection_Action.Connect)
            {
                Connecting_Host_Label.Visibility = Visibility.Visible;
                Disconnecting_Host_Label.Visibility = Visibility.Hidden;
            }
            else if (usbRedirectionAction_System == Redirection_Action.Disable || usbRedirectionAction_Group == Redirection_Action.Disable)
            {
                Connecting_Host_Label.Visibility = Visibility.Hidden;
                Disconnecting_Host_Label.Visibility = Visibility.Visible;
            }
            connect.IsEnabled = false;
            disconnect.IsEnabled = false;
            USBredirection_Groupbox.Visibility = Visibility.Hidden;
            USB_Redirection_URL_Label.Visibility = Visibility.Hidden;

            if ((uiMode == USBUIMode.Target || uiMode == USBUIMode.Both) && usbRedirectionAction_Group == Redirection_Action.Default)
            {
                response_Async = sendUSBRedirectionCommand(usbRedirectionAction_System, USBUri);
            }
            else if (uiMode == USBUIMode.Group || uiMode == USBUIMode.Both)
            {
                response_Async = sendUSBRedirectionGroupCommand(usbRedirectionAction_Group, USBUri);
            }

            string response = await response_Async;
            busyIcon.Visibility = Visibility.Hidden;
            Connecting_Host_Label.Visibility = Visibility.Hidden;
            Disconnecting_Host_Label.Visibility = Visibility.Hidden;

            return response;
        }

        private void connect_Click(object sender, RoutedEventArgs e)
        {
            USBRedirectionConnect();
        }

        /// <summary>
        /// Connect flow: pick the URL, reject it with an alert if it is empty or not an absolute
        /// http(s) URI, then send it. The system command is used when the system option is checked,
        /// in Target mode, or in Both mode unless the group option is checked; otherwise the group
        /// command is used. For example, Target mode with the ISO option sends the ISO URL to the
        /// system, and Group mode with only the ISO option checked sends it to the group.
        /// </summary>
        private async void USBRedirectionConnect()
        {
            GetCurrentURL();

            if (URL_current_string.Equals(string.Empty))
            {
                Set_Alert(Global.rmLookup.GetString("URL_Empty"));
                return;
            }
            if (!ValidateURL(URL_current_string))
            {
                Set_Alert(Global.rmLookup.GetString("URL_NotValid"));
                return;
            }

            string response = null;
            if (USBredirection_on_System_Radiobutton.IsChecked == true || uiMode == USBUIMode.Target || (uiMode == USBUIMode.Both && USBredirection_on_Group_Radiobutton.IsChecked != true))
            {
                response = await Connect_Disconnect(Redirection_Action.Connect, Redirection_Action.Default, URL_current_string);
                // The success text is set before the reply is checked and is replaced if the host
                // reports an error.
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("USBredirection_conformation_System_CanvasLabel");
            }
            else if (USBredirection_on_Group_Radiobutton.IsChecked == true || uiMode == USBUIMode.Group)
            {
                response = await Connect_Disconnect(Redirection_Action.Default, Redirection_Action.Connect, URL_current_string);
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("USBredirection_conformation_Group_CanvasLabel");
            }
            DeserializeRestError deserializedResponse = new DeserializeRestError();
            // The reply is read in two stages like the enumerate reply, with the error string
            // parsed again into WinError.
            DeserializeRestErrorStrings UpdatedResponse = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));

            deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(UpdatedResponse.error, typeof(WinError));

            try
            {
                CheckForHostErrorRest(deserializedResponse.error);
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                LoadCanvas(1);
            }
            catch (HostException hostError)
            {
                // Host error 6504 gets the no-instances hint and every other error gets the hint
                // to check that the URL exists. Either way the result page is shown in red.
                if(hostError.ErrorCode == 6504)
                {
                    confirmationCanvas_Textblock.Text = hostError.Message + " " + Global.rmLookup.GetString("USBRedirection_NoInstances");
                }
                else
                {
                    confirmationCanvas_Textblock.Text = hostError.Message + " " + Global.rmLookup.GetString("Verify_URL_Exists");
                }
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                LoadCanvas(1);
            }
        }

        /// <summary>
        /// Mirrors USBRedirectionConnect with Disable as the action, but without the empty and
        /// format checks. Whatever URL GetCurrentURL produced, an empty one included, is sent, and
        /// every host error gets the URL hint.
        /// </summary>
        private async void USBRedirectionDisconnect()
        {
            GetCurrentURL();

            string response = null;
            if (USBredirection_on_System_Radiobutton.IsChecked == true || uiMode == USBUIMode.Target || (uiMode == USBUIMode.Both && USBredirection_on_Group_Radiobutton.IsChecked != true))
            {
                response = await Connect_Disconnect(Redirection_Action.Disable, Redirection_Action.Default, URL_current_string);
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("USBredirection_disconnect_System_CanvasLabel");
            }
            else if (USBredirection_on_Group_Radiobutton.IsChecked == true || uiMode == USBUIMode.Group)
            {
                response = await Connect_Disconnect(Redirection_Action.Default, Redirection_Action.Disable, URL_current_string);
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("USBredirection_disconnect_Group_CanvasLabel");
            }
            DeserializeRestError deserializedResponse = new DeserializeRestError();
            DeserializeRestErrorStrings UpdatedResponse = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));

            deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(UpdatedResponse.error, typeof(WinError));

            try
            {
                CheckForHostErrorRest(deserializedResponse.error);
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                LoadCanvas(1);
            }
            catch (HostException hostError)
            {
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmationCanvas_Textblock.Text = hostError.Message + " " + Global.rmLookup.GetString("Verify_URL_Exists");
                confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                LoadCanvas(1);
            }
        }

        private void disconnect_Click(object sender, RoutedEventArgs e)
        {
            USBRedirectionDisconnect();
        }

        /// <summary>
        /// F1 opens the help topic for the current mode, falling back to the general topic. Enter
        /// runs Connect when it is enabled, otherwise Disconnect when that is enabled, so at most
        /// one action fires per key press.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpIdDefines HelpID = HelpIdDefines.HID_USBRedirection;
                String HelpPath = "#usb-redirection";
                if (uiMode == USBUIMode.Target)
                {
                    HelpID = HelpIdDefines.HID_RedirectUSBForASingleSystem;
                    HelpPath = "#redirect-usb-for-a-single-system";
                }
                else if (uiMode == USBUIMode.Group)
                {
                    HelpID = HelpIdDefines.HID_USBRediOperOnAGrouOfSyst;
                    HelpPath = "#usb-redirection-operation-on-a-group-of-systems";
                }
                else if (uiMode == USBUIMode.Both)
                {
                    HelpID = HelpIdDefines.HID_USBRediOnASystOrGrouOfSyst;
                    HelpPath = "#usb-redirection-on-a-system-or-group-of-systems";
                }
                ShowHTMLHelpTopic(HelpID, HelpPath);
            }
            else if (e.Key == Key.Return && connect.IsEnabled == true)
            {
                USBRedirectionConnect();
            }
            else if (e.Key == Key.Return && disconnect.IsEnabled == true)
            {
                USBRedirectionDisconnect();
            }
        }

        /// <summary>
        /// Picks the topic for the current mode in the same way as the F1 key, using its own anchor
        /// strings.
        /// </summary>
        private void help_Click(object sender, RoutedEventArgs e)
        {
            HelpIdDefines HelpID = HelpIdDefines.HID_USBRedirection;
            String HelpPath = "#usb-redirection";
            if (uiMode == USBUIMode.Target)
            {
                HelpID = HelpIdDefines.HID_RedirectUSBForASingleSystem;
                HelpPath = "#redirect-usb-for-a-single-system";
            }
            else if (uiMode == USBUIMode.Group)
            {
                HelpID = HelpIdDefines.HID_USBRediOperOnAGrouOfSyst;
                HelpPath = "#usb-redirection-on-a-group-of-systems";
            }
            else if (uiMode == USBUIMode.Both)
            {
                HelpID = HelpIdDefines.HID_USBRediOnASystOrGrouOfSyst;
                HelpPath = "#usb-redirection-on-a-system-or-group-of-systems";
            }
            ShowHTMLHelpTopic(HelpID, HelpPath);
        }

        /// <summary>
        /// A click pins the window above others, and the Deactivated handler below unpins it once
        /// another window is activated.
        /// </summary>
        private void USBRedirectionWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Topmost = true;
        }

        private void USBRedirectionWindow_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }

        /// <summary>
        /// Finds the instance whose SAP name matches the chosen text and shows its URL, mode, state
        /// and element name. Its list index becomes redirection_Instance for later system commands.
        /// Connect is enabled only when the mode is exactly "Connect". If names repeat, the last
        /// match wins.
        /// </summary>
        private void System_USB_Redirection_Instance_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedInstance = System_USB_Redirection_Instance_ComboBox.SelectedItem.ToString();
            for (int counter = 0; counter < usbRedirectionEnumeration_List.Count; counter++)
            {
                USBRedirectionEmumerate tempInstance = usbRedirectionEnumeration_List.ElementAt(counter);
                if (tempInstance.RedirectionSAPName.Equals(selectedInstance))
                {
                    redirection_Instance = (uint)counter;
                    System_present_URL_Textbox.Text = tempInstance.RedirectionUSBUri;
                    System_ConnectionMode_Label.Content = tempInstance.ConnectionMode;
                    System_Enabled_State_Label.Content = tempInstance.EnabledState;
                    System_Element_Name_Label.Content = tempInstance.ElementName;
                    if (tempInstance.ConnectionMode == "Connect")
                    {
                        connect.IsEnabled = true;
                    }
                    else
                    {
                        connect.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Enables the ISO user-control panel. In Group mode it also turns the action buttons and
        /// group controls back on, since the group option's Unchecked handler disables them.
        /// </summary>
        private void USBredirection_on_ISO_Radiobutton_Checked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = true;
            alert_System_present_URL.Visibility = Visibility.Hidden;
            if (uiMode == USBUIMode.Group)
            {
                connect.IsEnabled = true;
                disconnect.IsEnabled = true;
                group_Name_Combobox.IsEnabled = true;
                Group_present_URL_Textbox.IsEnabled = true;
            }
        }

        private void USBredirection_on_ISO_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = false;
            alert_System_present_URL.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Selects the whole text only when focus arrives while Tab is down. Keyboard navigation
        /// then highlights the field, while a mouse click still just places the caret.
        /// </summary>
        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                TextBox textbox = (TextBox)sender;
                textbox.SelectAll();
            }
        }

        /// <summary>
        /// Runs for every close path, the title bar included, so the timer is released however the
        /// window ends.
        /// </summary>
        private void USBRedirectionWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH USB redirection window closed");
        }

        private void USBRedirectionWindow_Closed(object sender, EventArgs e)
        {
            windowRunning = false;
        }

        /// <summary>
        /// Looks for the AMC_Service file in a bin folder beside the executable's folder and reads
        /// it as space-separated key and value lines. The value of document_root becomes
        /// isoFolderPath. Every path that finishes normally leaves the ISO radio button enabled,
        /// whether or not the folder, file or key is found.
        /// </summary>
        public void GetISOPath()
        {
            var appFolderPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var dirInfo = new System.IO.DirectoryInfo(appFolderPath + @"\..\bin");

            if (dirInfo.Exists)
            {
                var fileName = System.IO.Path.Combine(appFolderPath, @"..\bin", "AMC_Service");
                if (System.IO.File.Exists(fileName))
                {
                    FilesAMC = dirInfo.GetFiles("AMC_Service");
                    string AMCCustomConfigFileName = FilesAMC[0].FullName;
                    var keyValue = new Dictionary<string, string>();
                    using (var sr = new System.IO.StreamReader(AMCCustomConfigFileName))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Each line is split at its first space only, so "document_root some
                            // folder" gives the key "document_root" and the value "some folder".
                            // Lines with no space are skipped, and a later line with the same key
                            // replaces the earlier one.
                            var pair = sr.ReadLine().Split(new[] { ' ' }, 2);
                            if (pair.Length >= 2)
                            {
                                if (pair.Length == 2)
                                {
                                    keyValue[pair[0].Trim()] = pair[1].Trim();
                                    continue;
                                }
                            }
                        }
                    }
                    foreach (var entry in keyValue)
                    {
                        if (entry.Key == "document_root")
                        {
                            isoFolderPath = entry.Value;
                        }
                    }
                    // An empty path gives null rather than a DirectoryInfo. When the folder
                    // exists, the loop returns on its first file, and the button is already
                    // enabled either way.
                    System.IO.DirectoryInfo dirInfo2 = isoFolderPath.Length > 0 ? new System.IO.DirectoryInfo(isoFolderPath) : null;
                    if (dirInfo2 != null && dirInfo2.Exists)
                    {
                        USBredirection_on_ISO_Radiobutton.IsEnabled = true;
                        {
                            System.IO.FileInfo[] Files = dirInfo2.GetFiles();
                            foreach (System.IO.FileInfo fi in Files)
                            {
                                USBredirection_on_ISO_Radiobutton.IsEnabled = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        USBredirection_on_ISO_Radiobutton.IsEnabled = true;
                    }
                }
                else
                {
                    USBredirection_on_ISO_Radiobutton.IsEnabled = true;
                }
            }
            else
            {
                USBredirection_on_ISO_Radiobutton.IsEnabled = true;
            }
        }
    }
}
