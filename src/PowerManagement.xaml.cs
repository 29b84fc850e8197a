/*
 * Runs a two-page wizard window that reads and changes the power state of one managed system, or
 * schedules a power state for a group of systems, in one of three modes chosen by the constructor.
 * The constructor starts the REST requests for that mode and keeps their tasks. PowerWindowLoaded
 * awaits them, parses the nested JSON replies and fills the shared state combo box. After that,
 * selection events fetch system or group data again, and an apply click sends the chosen state and
 * switches to the result page. Shared fields hold the fetched lists, the current state and flags
 * that tell event handlers to ignore selection changes made by code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Dynamic;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Net;
using System.Windows.Media;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for PowerManagement.xaml
    /// </summary>
    public partial class PowerManagement : Window
    {
        /// <summary>
        /// Index of the wizard page that LoadCanvas shows: 0 is the task canvas and 1 the result
        /// canvas. Applying increments it and back decrements it.
        /// </summary>
        private int canvasIndex;
        //Indicates whether the power operation is initiated from the target, group or both interfaces
        private PowerUIMode uiMode;
        //Target name
        private string targetName;
        //Group name
        private string groupName;
        //Keeps track of the selected target in the list
        private int selectedItemTargetID;
        //Keeps track of the selected group in the list
        private int selectedItemGroupID;
        //Selected group from last time
        private int lastSelectedGroupID;
        //Keeps track of the powerstate values in powerstate combo box
        private int comboboxSelectedItemPowerState;

        /// <summary>
        /// Most recent request built by any request method. Each call overwrites it, so
        /// cancel_Click can abort only the request started last.
        /// </summary>
        private HttpWebRequest httprequest;

        //stores group supported power states. Used to list supported state combo box
        public List<SupportedPowerState> groupPowerStateList;
        //stores target supported power states. Used to list supported state combo box
        public List<SupportedPowerState> targetPowerStateList;
        //store group info sent from group selection
        private Dictionary<string, int> groupsInfo_Dictionary;
        //store target info sent from target selection
        private Dictionary<string, int> systemInfo_Dictionary;

        //Mapping technical names to human readable name using kvp objects to fill in powerState combobox
        Dictionary<int, object> Technical_To_HumanReadable_Name_Mapping = new Dictionary<int, object>();

        //current power state
        private PowerResponse currentPowerState = new PowerResponse();

        //current power state label string
        private string currentPowerStateLabel_String = String.Empty;

        //Response of Current power state of a target system
        private string currentPowerState_Response;
        //Response of getting supported power state to a target system
        private string TargetSupportedPowerStates_Response;
        /// <summary>
        /// Raw reply for the group's supported states, kept from the initial load.
        /// group_Name_Combobox_SelectionChanged parses this cached text again instead of sending a
        /// new request.
        /// </summary>
        private string groupSupportedPowerStates_Response;

        private bool powerState_Successed = true;
        //tells if the window is still running after operations
        private bool windowRunning = true;
        //a temp variable that holds the _MODULE_ name
        private string _MODULE_ = Global.rmLookup.GetString("Title_PowerWindow");
        //DispatchTimer to change the background of the navigation grid
        DispatcherTimer dispatcherTimer;
        //holds the applied color currently
        string appliedColor = String.Empty;
        //tells if the window has finished loading
        private bool windowLoaded = false;
        /// <summary>
        /// Set when the user opens the system drop-down, and also by targetRadio_Click.
        /// target_Name_Combobox_SelectionChanged loads system data only while it is true, so
        /// selections made by code send no request.
        /// </summary>
        private bool system_DropDownOpened = false;
        /// <summary>
        /// Tasks started by the constructor, one per mode. Only the one that matches uiMode is
        /// assigned, and PowerWindowLoaded awaits it so that request failures surface in its catch
        /// block.
        /// </summary>
        Task<bool> bBothPowerCommands_Wait;
        Task<bool> bTargetPowerCommands_Wait;
        Task<bool> bGroupPowerCommands_Wait;

        /// <summary>
        /// Lets powerStatesCombobox_SelectionChanged skip the text update on the first selection
        /// change under the target radio and handle every later one.
        /// </summary>
        bool targetRadioChanged = false;
        /// <summary>
        /// Set just before group_Name_Combobox_SelectionChanged puts the group combo box back to
        /// its previous item. The selection change raised by that revert then returns early instead
        /// of running the group load again.
        /// </summary>
        bool eventHandled = false;

#region Constructor
        /// <summary>
        /// Being private, this constructor leaves the parameterized one as the only way for other
        /// classes to create the window.
        /// </summary>
        private PowerManagement()
        { }

        /// <summary>
        /// Constructor of PowerWIndow
        /// </summary>
        /// <param name="_uiMode">Indicates whether power operation is due to target, group or both selections</param>
        /// <param name="targetID">The TargetID of selected system</param>
        /// <param name="_targetName">Name of the selected system</param>
        /// <param name="groupID">Id of the selected group</param>
        /// <param name="_groupName">Name of the selected group</param>
        /// <param name="groups_Info_Dictionary">Name and id mapping of all groups</param>
        /// <param name="system_Info_Dictionary">Name and id mapping of all systems</param>
        public PowerManagement(PowerUIMode _uiMode, int targetID, String _targetName, int groupID, String _groupName, Dictionary<string, int> groups_Info_Dictionary, Dictionary<string, int> system_Info_Dictionary)
        {
            // Must run first so the named controls exist before the mode branches below set their
            // visibility and items.
            InitializeComponent();

            // Exceptions inside the async request methods started below are stored in their tasks,
            // not thrown here. This catch therefore covers failures while the controls are set up.
            try {
                uiMode = _uiMode;

                // Target mode shows a fixed system in a read-only text box. The state lists stay
                // empty until the Loaded handler has awaited the requests, so apply starts
                // disabled and the busy icon is shown.
                if (uiMode == PowerUIMode.Target) {
                    targetName = _targetName;
                    selectedItemTargetID = targetID;
                    targetPowerStateList = new List<SupportedPowerState>();
                    // Starts the state request and the supported-states request now. The task runs
                    // on the UI thread up to its first await and then the constructor continues;
                    // PowerWindowLoaded awaits its completion before it reads the stored replies.
                    bTargetPowerCommands_Wait = RunTargetPowerCommands();
                    target_Name_Combobox.Visibility = Visibility.Collapsed;
                    target_Name_Textbox.Visibility = Visibility.Visible;
                    target_CurrentPowerState_Label.Visibility = Visibility.Hidden;
                    Grid.SetRow(target_Grid, 0);
                    PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                    Fetch_CurrentPowerState.Visibility = Visibility.Visible;
                    busyIcon.Visibility = Visibility.Visible;
                    apply.IsEnabled = false;
                    TargetComponents();
                }
                else if (uiMode == PowerUIMode.Group) {
                    groupName = _groupName;
                    selectedItemGroupID = groupID;
                    groupsInfo_Dictionary = groups_Info_Dictionary;
                    group_Name_Combobox.IsEnabled = true;
                    // Binds the combo box to the group names. Setting SelectedIndex below raises
                    // SelectionChanged, and that handler returns at once because windowLoaded is
                    // still false.
                    group_Name_Combobox.ItemsSource = groupsInfo_Dictionary.Keys;
                    if(group_Name_Combobox.Items.Count > 0) {
                        // IndexOf returns -1 when groupName is not among the keys, and that leaves
                        // the combo box with no selection.
                        group_Name_Combobox.SelectedIndex = this.group_Name_Combobox.Items.IndexOf(groupName);
                    }
                    // Created before the request starts because GetGroupSupportedPowerStates
                    // clears this list synchronously, before its first await.
                    groupPowerStateList = new List<SupportedPowerState>();
                    bGroupPowerCommands_Wait = RunGroupPowerCommands();
                    // The list is still empty at this point, so the states panel shows the
                    // no-states text and apply stays disabled until PowerWindowLoaded fills it.
                    GroupComponents();
                }
                else if (uiMode == PowerUIMode.Both) {
                    targetName = _targetName;
                    selectedItemTargetID = targetID;
                    systemInfo_Dictionary = system_Info_Dictionary;
                    target_Name_Combobox.ItemsSource = systemInfo_Dictionary.Keys;

                    // This selection is made by code, so target_Name_Combobox_SelectionChanged
                    // ignores it: the window has not loaded and no drop-down has been opened.
                    target_Name_Combobox.SelectedIndex = this.target_Name_Combobox.Items.IndexOf(targetName);

                    // Both lists must exist before RunBothPowerCommands starts, because its group
                    // request clears groupPowerStateList synchronously.
                    targetPowerStateList = new List<SupportedPowerState>();
                    groupPowerStateList = new List<SupportedPowerState>();
                    bBothPowerCommands_Wait = RunBothPowerCommands(targetID, _targetName, system_Info_Dictionary, groupID, _groupName, groups_Info_Dictionary);

                    // Runs on the target list that was just created and is still empty, so it only
                    // clears the combo box and shows the no-states placeholder.
                    powerRibbonComponents();

                    groupName = _groupName;
                    selectedItemGroupID = groupID;
                    // When the two IDs are equal, targetRadio_Click knows the group has not
                    // changed and reuses the current target list without fetching it again.
                    lastSelectedGroupID = groupID;
                    groupsInfo_Dictionary = groups_Info_Dictionary;

                    group_Name_Combobox.ItemsSource = groupsInfo_Dictionary.Keys;
                    if(group_Name_Combobox.Items.Count > 0) {
                        group_Name_Combobox.SelectedIndex = this.group_Name_Combobox.Items.IndexOf(groupName);
                    }
                    // Both mode waits with the states panel hidden and the busy icon shown until
                    // PowerWindowLoaded has parsed all three replies.
                    PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                    Fetch_CurrentPowerState.Visibility = Visibility.Visible;
                    busyIcon.Visibility = Visibility.Visible;
                    apply.IsEnabled = false;
                }

                Title = this._MODULE_;
                canvasIndex = 0;
                // Shows the task canvas, highlights the first navigation entry and disables back
                // and finish until a result or an error is shown.
                LoadCanvas(canvasIndex);
                getResourceStrings();
                // The mapping is filled only after the mode branches. The list fills those
                // branches call run on empty lists, so they never consult it.
                Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary();

                //setup a timer to change the accent color of the navigation grid
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(getaccentcolor);
                // TimeSpan(0, 0, n) is n seconds, so the accent color is checked every
                // Global.ActivityLogRefresh seconds.
                dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
                dispatcherTimer.Start();
                
                // Keeps this dialog from adding its own taskbar button.
                this.ShowInTaskbar = false;
            } catch(Exception exception) {
                // A failure during construction switches the window to the error view: the message
                // in red on the confirmation canvas, with finish enabled so the user can close the
                // window.
                Fetch_CurrentPowerState.Visibility = Visibility.Hidden;
                PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                confirmation_canvas.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmationCanvas_Textblock.Text = exception.Message;
                finish.IsEnabled = true;
                Log.Trace("ERROR : " + exception.Message);
            }
        }

        /// <summary>
        /// Awaited by PowerWindowLoaded in Group mode. The reply text is stored in a field rather
        /// than returned, and the bool result only marks completion.
        /// </summary>
        private async Task<bool> RunGroupPowerCommands()
        {
            groupSupportedPowerStates_Response = await GetGroupSupportedPowerStates();
            return true;
        }

        /// <summary>
        /// Sends the two target requests one after the other and stores each raw reply for
        /// PowerWindowLoaded to parse. An exception from either request reaches whoever awaits this
        /// task.
        /// </summary>
        private async Task<bool> RunTargetPowerCommands()
        {
            currentPowerState_Response = await GetTargetPowerState(selectedItemTargetID);
            TargetSupportedPowerStates_Response = await GetTargetSupportedPowerStates(selectedItemTargetID);
            return true;
        }

        /// <summary>
        /// Both mode loads the target state, the target's supported states and the group's
        /// supported states in that order. A failure in any step stops the steps after it.
        /// </summary>
        private async Task<bool> RunBothPowerCommands(int targetID, String _targetName, Dictionary<string, int> system_Info_Dictionary, int groupID, String _groupName, Dictionary<string, int> groups_Info_Dictionary)
        {
            currentPowerState_Response = await GetTargetPowerState(selectedItemTargetID);
            try {
                TargetSupportedPowerStates_Response = await GetTargetSupportedPowerStates(selectedItemTargetID);
            } catch(Exception exception) {
                // Logged here and rethrown so that PowerWindowLoaded's catch still shows the error
                // view.
                Log.Debug(exception.Message);
                throw;
            }
            try {
                groupSupportedPowerStates_Response = await GetGroupSupportedPowerStates();
            } catch(Exception exception) {
                Log.Debug(exception.Message);
                throw;
            }
            
            return true;
        }

#endregion




#region UI related stuff 
        /// <summary>
        /// Changes the accent color of application due to other windows user has selected
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {
            // The color string is cached in appliedColor so the background brush is assigned again
            // only when the system glass color changes between timer ticks.
            if(appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString()) {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                navigationGrid.Background = SystemParameters.WindowGlassBrush;
            }
        }

        /// <summary>
        /// To set all the resource strings for Power Controls and Messages
        /// </summary>
        private void getResourceStrings()
        {
            // Every caption comes from Global.rmLookup, so the window text follows the loaded
            // resource set.
            powerManagement_Listbox_PowerTask.Content = Global.rmLookup.GetString("powerManagement_Listbox_PowerTask");
            powerManagement_Listbox_Result.Content = Global.rmLookup.GetString("powerManagement_Listbox_Result");
            // Stored rather than shown. Later code appends the quoted state name to it, for
            // example the prefix followed by " 'On' ".
            currentPowerStateLabel_String = Global.rmLookup.GetString("powerManagement_TargetCurrentPowerState_String");
            targetRadio.Content = Global.rmLookup.GetString("powerManagement_targetRadio");
            groupRadio.Content = Global.rmLookup.GetString("powerManagement_groupRadio");
            Fetch_CurrentPowerState.Content = Global.rmLookup.GetString("powerManagement_Fetch_CurrentPowerState");
            Apply_PowerState.Content = Global.rmLookup.GetString("powerManagement_Apply_PowerState");
            powerStatetoApply_Label.Content = Global.rmLookup.GetString("powerManagement_powerStatetoApply_Label");
            help.Content = Global.rmLookup.GetString("help");
            back.Content = Global.rmLookup.GetString("back");
            apply.Content = Global.rmLookup.GetString("apply");
            finish.Content = Global.rmLookup.GetString("finish");
        }

        /// <summary>
        /// To map the obscure Power Action names to human readable names 
        /// </summary>
        private void Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary()
        {
            // Keys are the numeric state values carried in SupportedPowerState.Value and
            // PowerResponse.PowerStateValue. Each value is an anonymous object, so the dictionary
            // is typed as object and readers use dynamic to reach currentPowerStateName (the name
            // shown for a current state) and powerStateToApply (the combo box caption). The list
            // fills drop any state whose value has no key here.
            Technical_To_HumanReadable_Name_Mapping.Add(2, new { currentPowerStateName = "On", powerStateToApply = "Power On" });
            Technical_To_HumanReadable_Name_Mapping.Add(3, new { currentPowerStateName = "Sleeping Lightly", powerStateToApply = "Sleep Light" });
            Technical_To_HumanReadable_Name_Mapping.Add(4, new { currentPowerStateName = "Sleeping", powerStateToApply = "Sleep" });
            Technical_To_HumanReadable_Name_Mapping.Add(5, new { currentPowerStateName = "Power Cycle (Off Soft)", powerStateToApply = "Immediate Power Reset" });
            Technical_To_HumanReadable_Name_Mapping.Add(6, new { currentPowerStateName = "Power Off – Hard", powerStateToApply = "Power Off – Hard" });
            Technical_To_HumanReadable_Name_Mapping.Add(7, new { currentPowerStateName = "Hibernating", powerStateToApply = "Hibernate" });
            // Keys 8 and 12 both show the current state as "Off" but have different captions to
            // apply.
            Technical_To_HumanReadable_Name_Mapping.Add(8, new { currentPowerStateName = "Off", powerStateToApply = "Immediate Power Off" });
            Technical_To_HumanReadable_Name_Mapping.Add(9, new { currentPowerStateName = "Power Cycle (Off Hard)", powerStateToApply = "Power Cycle (Off Hard)" });
            Technical_To_HumanReadable_Name_Mapping.Add(10, new { currentPowerStateName = "Master Bus Reset", powerStateToApply = "Immediate Warm Reset" });
            Technical_To_HumanReadable_Name_Mapping.Add(11, new { currentPowerStateName = "Diagnostic Interrupt (NMI)", powerStateToApply = "Immediate Diagnostic Interrupt" });
            Technical_To_HumanReadable_Name_Mapping.Add(12, new { currentPowerStateName = "Off", powerStateToApply = "Shut down" });
            Technical_To_HumanReadable_Name_Mapping.Add(13, new { currentPowerStateName = "Power Off - Hard Graceful", powerStateToApply = "Power Off - Hard Graceful" });
            Technical_To_HumanReadable_Name_Mapping.Add(14, new { currentPowerStateName = "Master Bus Reset Graceful", powerStateToApply = "Warm Restart" });
            Technical_To_HumanReadable_Name_Mapping.Add(15, new { currentPowerStateName = "Power Cycle (Off – Soft Graceful)", powerStateToApply = "Restart" });
            Technical_To_HumanReadable_Name_Mapping.Add(16, new { currentPowerStateName = "Power Cycle (Off - Hard Graceful)", powerStateToApply = "Power Cycle (Off - Hard Graceful)" });
        }

#endregion

#region Power Requests (System and Group)

        //Gets Power state for the group or target system
        private async Task<string> GetTargetPowerState(int TargetID)
        {
            // Returns the raw JSON reply to a get-power-state request and leaves parsing to the
            // caller. It first sets the shared currentPowerState text to the not-applicable
            // string, so a caller that finds no state in the reply keeps that placeholder.
            string response = null;

            try {
                currentPowerState.PowerState = Global.rmLookup.GetString("NotApplicable");
                SerializePowerReqData serializeGettingPowerState = new SerializePowerReqData();
                string request = null;
                string command = Command.DASHPOWER;
                // One request type covers both reading and setting. PowerAction selects the get
                // variant here and the set variant in SetTargetPowerState.
                serializeGettingPowerState.power_req.TargetID = (uint)TargetID;
                serializeGettingPowerState.power_req.PowerAction = Command.GETPOWERSTATE;
                serializeGettingPowerState.session.UniqueID = MainConsole.SessionID;

                JsonSerializable<SerializePowerReqData>.Serialize(serializeGettingPowerState, ref request);
                Log.Debug("Sending '" + command + "'");

				// Stored in the field before the request is sent so that cancel_Click can abort
				// it.
				httprequest = Global.ConstructHttpRequest(command, request);
                response = await Global.RestRequestAsync(httprequest);
            } catch (Exception ex) {
                Log.Trace("ERROR : " + ex.Message);
                // On failure this method shows the error view and then rethrows. Callers still see
                // the exception, and their own catch blocks may replace the message shown.
                PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text =  ex.Message.ToString();
                finish.IsEnabled = true;
                throw;
            }
            return response;
        }
		
		//Gets supported power states for the target system
        public async Task<string> GetTargetSupportedPowerStates(int TargerID)
        {
            // Same pattern as GetTargetPowerState with the supported-states command: it returns
            // the raw reply, and on any exception it shows the error view and rethrows.
            string response = null;
            string request = null;

            try {
                SerializeSupportedPowerProfilesData serializeGettingPowerState = new SerializeSupportedPowerProfilesData();
                string command = Command.GETTARGETSUPPORTEDPOWERSTATES;
                serializeGettingPowerState.target.TargetID = TargerID;
                serializeGettingPowerState.session.UniqueID = MainConsole.SessionID;

                JsonSerializable<SerializeSupportedPowerProfilesData>.Serialize(serializeGettingPowerState, ref request);
                Log.Debug("Sending '" + command + "'");

				httprequest = Global.ConstructHttpRequest(command, request);
                response = await Global.RestRequestAsync(httprequest);
            } catch (Exception ex) {
                Log.Trace("ERROR : " + ex.Message);
                PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Text = ex.Message.ToString();
                finish.IsEnabled = true;
                throw;
            }
            return response;
        }

        /// <summary>
        /// Puts the targetpower state list to the combo box
        /// </summary>
        /// <param name="deserializeSupportedStates">List of complete power states supported by the system</param>
        private void GetTargetPowerStatesList(DeserializeRestErrorSupportedPowerState deserializeSupportedStates)
        {
            // Builds a new list with the reply's states in reply order and assigns it to
            // targetPowerStateList, so earlier references to the old list, or a clear of it, do
            // not affect the result. Nothing changes when the reply carried no list.
            if(deserializeSupportedStates.supported_power_states != null) {
                List<SupportedPowerState> requestedPowerStates = new List<SupportedPowerState>();
                for (int j = 0; j < deserializeSupportedStates.supported_power_states.Count; j++) {
                    SupportedPowerState value = deserializeSupportedStates.supported_power_states[j];
                    requestedPowerStates.Add(value);
                }
                targetPowerStateList = requestedPowerStates;
                Log.Trace("current power state of system '" + targetName + "' is " + currentPowerState.PowerState);
                // A known state is looked up by its numeric PowerStateValue. If that value has no
                // mapping entry, the text box and the label keep their previous content.
                if(!currentPowerState.PowerState.Equals(Global.rmLookup.GetString("NotApplicable"))) {
                    dynamic outValue;
                    if(Technical_To_HumanReadable_Name_Mapping.TryGetValue(currentPowerState.PowerStateValue, out outValue)) {
                        currentPowerStateTextbox.Text = outValue.currentPowerStateName;
                        target_CurrentPowerState_Label.Content = currentPowerStateLabel_String + " '" + outValue.currentPowerStateName + "' ";
                    }
                } else {
                    // With no known state the controls are disabled here. Callers that run
                    // Change_PowerStateComboboxItems next refill the combo box and enable apply
                    // again whenever a mapped state remains.
                    apply.IsEnabled = false;
                    powerStatesCombobox.IsEnabled = false;
                    currentPowerStateTextbox.Text = Global.rmLookup.GetString("NotApplicable");
                    target_CurrentPowerState_Label.Content = currentPowerStateLabel_String + " '" +Global.rmLookup.GetString("NotApplicable") + "' ";
                }
            }
        }
#endregion




#region Window Loading and Switching Logic

        /// <summary>
        /// Gets called when the window is first loaded
        /// </summary>
        private async void PowerWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on the Loaded event, after the constructor has started the requests. It awaits
            // the task for the current mode and then parses the stored replies; successResult and
            // errorMessage collect failures so that one error view is shown at the end.
            try {
                Log.Trace("DASH Power window loading");
                bool successResult = true;
                string errorMessage = String.Empty;

                if (uiMode == PowerUIMode.Target){
                    // Awaiting here rethrows any exception from the request methods, and the outer
                    // catch turns it into the error view.
                    await bTargetPowerCommands_Wait;
                }
                else if (uiMode == PowerUIMode.Group) {
                    await bGroupPowerCommands_Wait;
                }
                else if (uiMode == PowerUIMode.Both) {
                    await bBothPowerCommands_Wait;
                }

                if(uiMode == PowerUIMode.Target || uiMode == PowerUIMode.Both) {
                    DeserializeRestErrorPowerResponse deserializeOutput = new DeserializeRestErrorPowerResponse();
                    // The replies are nested JSON. The outer object holds the error block and the
                    // payload as JSON strings, so each string is parsed again into its own type.
                    DeserializeRestErrorPowerResponseStrings deserializedStrings = (DeserializeRestErrorPowerResponseStrings)JSONDoubleSerializable.ReadToObject(currentPowerState_Response, typeof(DeserializeRestErrorPowerResponseStrings));

                    deserializeOutput.power_response = new PowerResponse();

                    deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedStrings.error, typeof(WinError));

                    try {
                        // Throws HostException when the reply's error block reports a host error.
                        // Both catch arms only record the message, so parsing continues.
                        Global.CheckForHostErrorRest(deserializeOutput.error);
                    
                    } catch(HostException exception) {
                        Log.Trace("currentPowerStateResponse in message is " + exception.Message);
                        successResult =  false;
                        errorMessage = exception.Message;
                    } catch(Exception exception) {
                        Log.Trace("currentPowerStateResponse in message is " + exception.Message);
                        successResult =  false;
                        errorMessage = exception.Message;
                    }

                    // A missing payload sets the generic host message and replaces any message
                    // recorded just above.
                    if(deserializedStrings.power_response == null) {
                        Log.Trace("currentPowerStateResponse failed");
                        successResult = false;
                        errorMessage = Global.rmLookup.GetString("HOSTMSG_5003");
                    } else {
                        deserializeOutput.power_response = (PowerResponse)JSONDoubleSerializable.ReadToObject(deserializedStrings.power_response, typeof(PowerResponse));

                        DeserializeRestErrorSupportedPowerState deserializeSupportedStates = new DeserializeRestErrorSupportedPowerState();
                        // Each supported state arrives as its own JSON string and is parsed one at
                        // a time. A reply with no list gives an empty list, never null.
                        DeserializeRestErrorSupportedPowerStateList deserializedSupportedStates = (DeserializeRestErrorSupportedPowerStateList)JSONDoubleSerializable.ReadToObject(TargetSupportedPowerStates_Response, typeof(DeserializeRestErrorSupportedPowerStateList));
                        deserializeSupportedStates.supported_power_states = new List<SupportedPowerState>();
                        if (deserializedSupportedStates.supported_power_states != null) {
                            foreach (string supportedstate in deserializedSupportedStates.supported_power_states) {
                                deserializeSupportedStates.supported_power_states.Add((SupportedPowerState)JSONDoubleSerializable.ReadToObject(supportedstate, typeof(SupportedPowerState)));
                            }
                        }
                        deserializeSupportedStates.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedSupportedStates.error, typeof(WinError));

                        // Checked only while no earlier failure has been recorded, so the message
                        // already recorded stays in place.
                        if (successResult) {
                            try {
                                Global.CheckForHostErrorRest(deserializeSupportedStates.error);
                            } catch (HostException exception) {
                                Log.Trace("targetSupportedPowerStateResponse in message is " + exception.Message);
                                successResult = false;
                                errorMessage = exception.Message;
                            }
                        }

                        if (successResult != false) {
                            // Keeps the placeholder state set by GetTargetPowerState when the
                            // reply has no state text.
                            if (deserializeOutput.power_response.PowerState != null) {
                                currentPowerState = deserializeOutput.power_response;
                            }

                            if (deserializeSupportedStates.supported_power_states == null) {
                                Fetch_CurrentPowerState.Visibility = Visibility.Hidden;
                                PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                                confirmation_canvas.Visibility = Visibility.Visible;
                                busyIcon.Visibility = Visibility.Hidden;
                                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("NoStates");
                                finish.IsEnabled = true;
                                Log.Trace(Global.rmLookup.GetString("NoStates"));
                                return;
                            } else {
                                // Copies the parsed states into targetPowerStateList and shows the
                                // name of the current state.
                                GetTargetPowerStatesList(deserializeSupportedStates);
                            }
                        }
                    }
                }

                // The group part runs for Group and Both modes. In Both mode a target failure
                // recorded above also skips the group error check and the group list fill.
                if(uiMode == PowerUIMode.Group || uiMode == PowerUIMode.Both) {
                    DeserializeRestErrorSupportedPowerState deserializeSupportedStates = new DeserializeRestErrorSupportedPowerState();
                    DeserializeRestErrorSupportedPowerStateList deserializedSupportedStates = (DeserializeRestErrorSupportedPowerStateList)JSONDoubleSerializable.ReadToObject(groupSupportedPowerStates_Response, typeof(DeserializeRestErrorSupportedPowerStateList));
                    deserializeSupportedStates.supported_power_states = new List<SupportedPowerState>();
                    if (deserializedSupportedStates.supported_power_states != null) {
                        foreach (string supportedstate in deserializedSupportedStates.supported_power_states) {
                            deserializeSupportedStates.supported_power_states.Add((SupportedPowerState)JSONDoubleSerializable.ReadToObject(supportedstate, typeof(SupportedPowerState)));
                        }
                    }
                    deserializeSupportedStates.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedSupportedStates.error, typeof(WinError));

                    if (successResult) {
                        try {
                            Global.CheckForHostErrorRest(deserializeSupportedStates.error);
                        } catch (HostException exception) {
                            Log.Trace("groupSupportedPowerStatesResponse in message is " + exception.Message);
                            successResult = false;
                            errorMessage = exception.Message;
                        }
                    }

                    if (successResult) {
                        if (deserializeSupportedStates.supported_power_states != null) {
                            for (int j = 0; j < deserializeSupportedStates.supported_power_states.Count; j++) {
                                SupportedPowerState value = deserializeSupportedStates.supported_power_states[j];
                                // groupPowerStateList was cleared when the request began, so after
                                // this loop it holds exactly the states in this reply.
                                groupPowerStateList.Add(value);
                            }
                        }
                        // Drops unmapped states, fills the combo box and selects the first state.
                        GetGroupPowerStatesList();
                    }
                }

                // windowRunning is false once the window has closed, so no error view is drawn on
                // a closed window.
                if (windowRunning && successResult == false) {
                    Fetch_CurrentPowerState.Visibility = Visibility.Hidden;
                    PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    busyIcon.Visibility = Visibility.Hidden;
                    Log.Trace("showing messagebox");
                    confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    confirmationCanvas_Textblock.Text = errorMessage;
                    finish.IsEnabled = true;
                    return;
                }
                if(uiMode == PowerUIMode.Target || uiMode == PowerUIMode.Both) {
                    // Removes the current state from the target list so the user cannot choose the
                    // state the system is already in. In Both mode this runs after the group fill,
                    // so the combo box ends up showing target states.
                    Change_PowerStateComboboxItems(currentPowerState.PowerState);
                }
                PowerManagement_Groupbox.Visibility = Visibility.Visible;
                Fetch_CurrentPowerState.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
                // From here on, the selection-changed handlers that return early before loading
                // start to act.
                windowLoaded = true;
                Log.Trace("DASH Power window loading completed");
            } catch(Exception exception) {
                Fetch_CurrentPowerState.Visibility = Visibility.Hidden;
                PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                confirmation_canvas.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(exception.Message);
                finish.IsEnabled = true;
                Log.Trace("ERROR : " + exception.Message);
            }
        }

        #region Target Powers
        /// <summary>
        /// To load the designated components for the task 
        /// </summary>
        private void TargetComponents()
        {
            // Target-mode layout: it shows the system name read-only, hides the radio button for
            // choosing target or group, and uses a fixed caption.
            target_Grid.Visibility = Visibility.Visible;
            group_Grid.Visibility = Visibility.Collapsed;
            currentPowerState_Grid.Visibility = Visibility.Visible;
            targetRadio.Visibility = Visibility.Collapsed;
            target_Label.Visibility = Visibility.Visible;
            target_Name_Textbox.Visibility = Visibility.Visible;
            target_Name_Combobox.Visibility = Visibility.Collapsed;
            target_Name_Textbox.Text = targetName;
            target_Label.Content = Global.rmLookup.GetString("PoweronSystem");
        }
#endregion

        #region Group Powers
        /// <summary>
        /// Requests the supported Group Power States
        /// </summary>
        public async Task<string> GetGroupSupportedPowerStates()
        {
            // Clears the group list synchronously, before the first await, so callers must create
            // the list before calling. The returned text is raw JSON that the caller parses.
            groupPowerStateList.Clear();
            // The awaited session JSON is sent as the request body unchanged, with no other
            // parameters added.
            string value = await Global.SESSIONIDJSON;
            string command = Command.GETGROUPSUPPORTEDPOWERSTATES;
            Log.Debug("Sending '" + command + "'");

            httprequest = Global.ConstructHttpRequest(command, value);
            return await Global.RestRequestAsync(httprequest);
        }
        
        /// <summary>
        /// To load the designated components for the group power task 
        /// </summary>
        private void GroupComponents()
        {
            // Group-mode layout: it hides the target panels and the target/group radio, then fills
            // the combo box from the group list. That list is still empty when the constructor
            // calls this.
            target_Grid.Visibility = Visibility.Collapsed;
            currentPowerState_Grid.Visibility = Visibility.Collapsed;
            group_Grid.Visibility = Visibility.Visible;
            groupRadio.Visibility = Visibility.Collapsed;
            group_Label.Visibility = Visibility.Visible;
            group_Label.Content = Global.rmLookup.GetString("PoweronGroup");
            GetGroupPowerStatesList();
        }

        /// <summary>
        /// Fills the power state combo box with the common supported states of the group
        /// </summary>
        private void GetGroupPowerStatesList()
        {
            // Starts from the empty state (no items, no-states text, apply and combo box
            // disabled), so an empty or fully filtered list leaves the user unable to apply.
            ClearAllControls();
            apply.IsEnabled = false;
            powerStateText.Text = Global.rmLookup.GetString("NoStates");
            PowerStateDescriptionTextbox.Text = String.Empty;
            powerStatesCombobox.IsEnabled = false;
            //Keep only the states listed in the combo box, so that its index is the list index
            groupPowerStateList.RemoveAll(state => !Technical_To_HumanReadable_Name_Mapping.ContainsKey(state.Value));

            // The first entry is selected and its text and description shown. For example, list
            // values [4, 8] give the captions "Sleep" and "Immediate Power Off", with "Sleep"
            // selected and apply enabled.
            for (int i = 0; i < groupPowerStateList.Count; i++) {
                dynamic outValue;
                if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(groupPowerStateList.ElementAt(i).Value))
                {
                    Technical_To_HumanReadable_Name_Mapping.TryGetValue(groupPowerStateList.ElementAt(i).Value, out outValue);
                    powerStatesCombobox.Items.Add(outValue.powerStateToApply);
                }
                
                if (i == 0){
                    powerStateText.Text = "[" + groupPowerStateList.ElementAt(i).Text + "]";
                    PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " " + groupPowerStateList.ElementAt(i).Description;
                    powerStatesCombobox.IsEnabled = true;
                    // Setting SelectedItem raises powerStatesCombobox_SelectionChanged, which
                    // records index 0 as the chosen state.
                    powerStatesCombobox.SelectedItem = powerStatesCombobox.Items[i];
                    apply.IsEnabled = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Intializes component for Power option in ribbon
        /// </summary>
        public void powerRibbonComponents()
        {
            // Both-mode setup. It follows the fill pattern of Change_PowerStateComboboxItems on
            // the target list, but it neither removes the current state nor enables apply.
            currentPowerState_Grid.Visibility = Visibility.Collapsed;
            target_Name_Textbox.Text = targetName;
            powerStateText.Text = Global.rmLookup.GetString("NoStates");
            PowerStateDescriptionTextbox.Text = String.Empty;
            powerStatesCombobox.Items.Clear();
            for (int i = 0; i < targetPowerStateList.Count; i++) {
                dynamic outValue;
                if(Technical_To_HumanReadable_Name_Mapping.ContainsKey(targetPowerStateList.ElementAt(i).Value)) {
                    Technical_To_HumanReadable_Name_Mapping.TryGetValue(targetPowerStateList.ElementAt(i).Value, out outValue);
                    powerStatesCombobox.Items.Add(outValue.powerStateToApply);
                }
                if (i == 0) {
                    powerStateText.Text = "[" + targetPowerStateList.ElementAt(i).Text + "]";
                    PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " " + targetPowerStateList.ElementAt(i).Description;
                    powerStatesCombobox.SelectedItem = powerStatesCombobox.Items[i];
                }
            }
        }


        /// <summary>
        /// Load canvases based on the canvasIndex
        /// </summary>
        /// <param name="canvasIndex">Index value for loading canvas</param>
        private void LoadCanvas(int canvasIndex)
        {
            // Only indexes 0 and 1 are handled; any other index leaves every control as it is. The
            // navigation entry for the active page is shaded dark gray and the other entry made
            // transparent.
            if (canvasIndex == 0) {
                task_canvas.Visibility = Visibility.Visible;
                confirmation_canvas.Visibility = Visibility.Hidden;
                finish.IsEnabled = false;
                back.IsEnabled = false;
                ListBoxItem item = (ListBoxItem)powerManagement_Listbox.Items[0];
                powerManagement_GroupboxHeader.Text = Global.rmLookup.GetString("PowerManagementGroupboxTaskCanvas");
                ((ListBoxItem)powerManagement_Listbox.Items[1]).Background = Brushes.Transparent;
                item.Background = Brushes.DarkGray;
            }
            if (canvasIndex == 1) {
                task_canvas.Visibility = Visibility.Hidden;
                finish.IsEnabled = false;
                // Disabling apply here also stops Window_KeyDown's Return shortcut from sending
                // the request again while the result page is shown.
                apply.IsEnabled = false;
                ListBoxItem item = (ListBoxItem)powerManagement_Listbox.Items[1];
                powerManagement_GroupboxHeader.Text = Global.rmLookup.GetString("PowerManagementGroupboxResultCanvas");
                ((ListBoxItem)powerManagement_Listbox.Items[0]).Background = Brushes.Transparent;
                item.Background = Brushes.DarkGray;
            }
        }

        /// <summary>
        /// Handles the button click "Finish"
        /// </summary>
        private void finish_Click(object sender, RoutedEventArgs e)
        {
            // Close raises PowerWindow_Closing, which already unhooks and stops the timer.
            // Removing the handler a second time does nothing, because delegates built from the
            // same method and target compare equal and none is left.
            this.Close();
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Power window closed");
        }

        /// <summary>
        /// Handles the button click "Cancel" 
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Aborts only the request that httprequest refers to, which is the one started most
            // recently.
            if (httprequest != null) {
                httprequest.Abort();
            }
            this.Close();
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Power window closed");
        }

#endregion

#region Power Operations (System and Group)

        #region REST Systems

        /// <summary>
        /// Logic behind changing the system state
        /// </summary>
        /// <param name="TargetID">TargetID of system</param>
        /// <param name="powerState">New State</param>
        public async Task<int> SetTargetPowerState(int TargetID, UInt32 powerState)
        {
            // Returns 0 when the reply reports no host error and the HostException error code
            // otherwise; -1 is only the starting value. Other exceptions, such as a failed
            // request, propagate after the finally block has restored the indicators.
            int result = -1;
            // Shows the busy icon and the progress text while the request runs. The finally block
            // hides them again and enables finish.
            busyIcon.Visibility = Visibility.Visible;
            Apply_PowerState.Visibility = Visibility.Visible;

            SerializePowerReqData serializePowerOperation = new SerializePowerReqData();
            string request = null;
            string command = Command.DASHPOWER;
            serializePowerOperation.session.UniqueID = MainConsole.SessionID;
            serializePowerOperation.power_req.TargetID = (uint)TargetID;
            // Same request type as the state query: PowerAction selects the set variant and
            // setPowerState carries the numeric state value.
            serializePowerOperation.power_req.PowerAction = Command.SETPOWERSTATE;
            serializePowerOperation.power_req.setPowerState = powerState;
            JsonSerializable<SerializePowerReqData>.Serialize(serializePowerOperation, ref request);
            Log.Debug("Sending '" + command + "'");

			httprequest = Global.ConstructHttpRequest(command, request);
            string response = await Global.RestRequestAsync(httprequest);
            DeserializeRestError deserializeOutput = new DeserializeRestError();
            DeserializeRestErrorStrings deserializedStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
            deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedStrings.error, typeof(WinError));

            try {
                Global.CheckForHostErrorRest(deserializeOutput.error);
                result = 0;
            }
            catch (HostException exception) {
                Log.Trace(String.Format("Power state {0} failed on targetID ={1}", powerState, TargetID));
                result = exception.ErrorCode;
            }
            finally {
                busyIcon.Visibility = Visibility.Hidden;
                Apply_PowerState.Visibility = Visibility.Hidden;
                finish.IsEnabled = true;
            }
            return result;
        }
        #endregion

        #region REST Group Powers
        /// <summary>
        /// Logic behind changing the group powerstate
        /// </summary>
        /// <param name="GroupID">The Group whose powerstate has to be changed</param>
        /// <param name="powerState">New State</param>
        public async Task<int> ScheduleGroupPowerState(int GroupID, UInt32 powerState)
        {
            // Starts at 0, so a reply whose HostException code is zero or negative still counts as
            // success. Only a positive code shows a message box and becomes the result.
            int result = 0;
            busyIcon.Visibility = Visibility.Visible;
            Apply_PowerState.Visibility = Visibility.Visible;

            SerializePowerReqGroupData serializePowerOperation = new SerializePowerReqGroupData();
            string request = null;
            string command = Command.DASHPOWERGROUP;
            serializePowerOperation.power_req_g.GroupID = (uint)GroupID;
            serializePowerOperation.power_req_g.setPowerState = powerState;
            serializePowerOperation.session.UniqueID = MainConsole.SessionID;
            JsonSerializable<SerializePowerReqGroupData>.Serialize(serializePowerOperation, ref request);
            Log.Debug("Sending '" + command + "'");
			
			httprequest = Global.ConstructHttpRequest(command, request);
            string response = await Global.RestRequestAsync(httprequest);
            DeserializeRestError deserializeOutput = new DeserializeRestError();
            DeserializeRestErrorStrings deserializedStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
            deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedStrings.error, typeof(WinError));
            
            try {
                Global.CheckForHostErrorRest(deserializeOutput.error);
                // After the group state is scheduled without error, the job-queue clear command is
                // sent through the silent event call, which is not awaited here.
                Global.RestEventAsyncSilent(Command.CLEARJOBQUEUE);

            } catch (HostException exception) {
                // Report only real errors X = >0    >0 actual error.   0 = no error   <0 = action was success
                if (exception.ErrorCode > 0) {
                    MessageBox.Show(this, exception.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Hand);
                    result = exception.ErrorCode;
                }
            } finally {
                Apply_PowerState.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
                finish.IsEnabled = true;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Outputs depending upon the power state
        /// </summary>
        private void apply_Click(object sender, RoutedEventArgs e)
        {
            // Both apply and the Return key lead to SchedulePowerOperation.
            SchedulePowerOperation();
        }

        /// <summary>
        /// Device a flag depend upon target/group and call for power operation
        /// </summary>
        private async void SchedulePowerOperation()
        {
            try {
                // Moves to the result page first, which disables apply and finish while the
                // request runs.
                canvasIndex++;
                LoadCanvas(canvasIndex);
                UInt32 powerState;
                // int.MinValue marks that no request was sent. In Both mode with neither radio
                // checked it keeps this value, and the group failure text is shown.
                int resultvalue = int.MinValue;
                bool isTarget = false;

                // power option chose in target canvas
                if (this.uiMode.Equals(PowerUIMode.Target)) {
                    isTarget = true;
                    // comboboxSelectedItemPowerState indexes the list directly. This holds because
                    // the list fills drop unmapped states, so combo box index and list index
                    // match. For example, the list [8, 12] shows "Immediate Power Off" and "Shut
                    // down", and index 1 sends 12.
                    powerState = (uint)targetPowerStateList.ElementAt(comboboxSelectedItemPowerState).Value;
                    Log.Trace(String.Format("TargetID = {0}, new power state = {1}", selectedItemTargetID, powerState));
                    resultvalue = await SetTargetPowerState(selectedItemTargetID, powerState);
                }
                // power option chose in group canvas
                else if (this.uiMode.Equals(PowerUIMode.Group)) {
                    isTarget = false;
                    // The same index rule applies to the group list.
                    powerState = (uint)groupPowerStateList.ElementAt(comboboxSelectedItemPowerState).Value;
                    Log.Trace(String.Format("GroupID = {0}, new power state = {1}", selectedItemGroupID, powerState));
                    resultvalue = await ScheduleGroupPowerState(selectedItemGroupID, powerState);
                }
                //power option chose in Ribbon in MainWindow
                else if (this.uiMode.Equals(PowerUIMode.Both)) {
                    // In Both mode the radio buttons decide which request is sent.
                    if (this.targetRadio.IsChecked == true) {
                        isTarget = true;
                        powerState = (uint)targetPowerStateList.ElementAt(comboboxSelectedItemPowerState).Value;
                        Log.Trace(String.Format("TargetID = {0}, new power state = {1}", selectedItemTargetID, powerState));
                        resultvalue = await SetTargetPowerState(selectedItemTargetID, powerState);
                    }
                    else if (this.groupRadio.IsChecked == true) {
                        isTarget = false;
                        powerState = (uint)groupPowerStateList.ElementAt(comboboxSelectedItemPowerState).Value;
                        Log.Trace(String.Format("GroupID = {0}, new power state = {1}", selectedItemGroupID, powerState));
                        resultvalue = await ScheduleGroupPowerState(selectedItemGroupID, powerState);
                    }
                }
                //target operation completed
                confirmation_canvas.Visibility = Visibility.Visible;
                // Back is enabled so the user can return to the task page and apply another state.
                back.IsEnabled = true;
                if (isTarget) {
                    if (resultvalue == 0) {
                        confirmationCanvas_Textblock.Foreground = Brushes.Green;
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("PowerTaskOnSystemSuccessfull");
                    }
                    else {
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("PowerTaskOnSystemFailed");
                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    }
                }
                //group operation completed
                else {
                    if (resultvalue == 0) {
                        confirmationCanvas_Textblock.Foreground = Brushes.Green;
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("PowerTaskOnGroupSuccessfull");
                    }
                    else {
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("PowerTaskOnGroupFailed");
                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    }
                }
            } catch (Exception exception) {
                // A failure anywhere, including an index outside the list, shows the exception
                // text on the result page with back and finish enabled.
                Log.Trace("Exception: " + exception.Message);
                Log.Debug(exception.StackTrace);
                busyIcon.Visibility = Visibility.Hidden;
                Apply_PowerState.Visibility = Visibility.Hidden;
                confirmation_canvas.Visibility = Visibility.Visible;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(exception.Message);
                back.IsEnabled = true;
                finish.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handles the back button click
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e)
        {
			// Returns to the task page and enables apply again, since LoadCanvas(1) disabled it.
			canvasIndex--;
			LoadCanvas(canvasIndex);
			apply.IsEnabled = true;
        }

        /// <summary>
        /// Handles the target radio button click
        /// </summary>
        private void targetRadio_Click(object sender, RoutedEventArgs e)
        {
            // An empty target list means no target data has been loaded yet. Load_TargetPowerInfo
            // is async void, so this call returns at its first await and the steps below run on
            // the lists as they are at that moment.
            if(targetPowerStateList.Count == 0) {
                Load_TargetPowerInfo();
            }

            group_Name_Combobox.IsEnabled = false;
            
            // The group is the same as when the target view was last filled. The stored target
            // list is reused, removing the current state again if it is present, instead of
            // fetching the data again.
            if(lastSelectedGroupID == selectedItemGroupID) {
                target_Name_Combobox.IsEnabled = true;
                Change_PowerStateComboboxItems(currentPowerState.PowerState);
                // The current-state label is enabled only when more than one state is offered.
                if(powerStatesCombobox.Items.Count > 1) {
                    target_CurrentPowerState_Label.IsEnabled = true;
                }
                return;
            }
            
            // The group has changed since the target view was filled. The new group is recorded,
            // the panel cleared and the first system of the group's system list loaded.
            lastSelectedGroupID = selectedItemGroupID;
            powerStateText.Text = Global.rmLookup.GetString("NoStates");
            PowerStateDescriptionTextbox.Text = String.Empty;
            powerStatesCombobox.IsEnabled = false;
            apply.IsEnabled = false;
            powerStatesCombobox.Items.Clear();
            
            if (this.targetRadio.IsChecked == true) {
                if (powerState_Successed == false) {
                    apply.IsEnabled = false;
                }
                if (this.target_Name_Combobox.Items.Count > 0) {
                    this.target_Name_Combobox.SelectedIndex = 0;
                    // Setting the flag before the direct load also lets the next change in the
                    // system combo box load its data.
                    system_DropDownOpened = true;
                    Load_TargetPowerInfo();
                }
            }
        }

        /// <summary>
        /// Handles the group radio button click
        /// </summary>
        private async void groupRadio_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first because the target and group views share the same combo box and text
            // fields.
            powerStateText.Text = Global.rmLookup.GetString("NoStates");
            PowerStateDescriptionTextbox.Text = String.Empty;
            target_CurrentPowerState_Label.IsEnabled = false ;
            powerStatesCombobox.IsEnabled = false;
            powerStatesCombobox.Items.Clear();

            if(this.groupRadio.IsChecked == true) {
                group_Name_Combobox.IsEnabled = true;
                target_Name_Combobox.IsEnabled = false;
                groupPowerStateList.Clear();
                // Unlike a change in the group combo box, this sends a fresh request instead of
                // reusing the cached reply. The reply's error block is parsed but not checked.
                string response = await GetGroupSupportedPowerStates();

                DeserializeRestErrorSupportedPowerState outputparameters = new DeserializeRestErrorSupportedPowerState();
                DeserializeRestErrorSupportedPowerStateList deserializedSupportedStates = (DeserializeRestErrorSupportedPowerStateList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorSupportedPowerStateList));
                outputparameters.supported_power_states = new List<SupportedPowerState>();
                if (deserializedSupportedStates.supported_power_states != null) {
                    foreach (string supportedstate in deserializedSupportedStates.supported_power_states) {
                        outputparameters.supported_power_states.Add((SupportedPowerState)JSONDoubleSerializable.ReadToObject(supportedstate, typeof(SupportedPowerState)));
                    }
                }
                outputparameters.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedSupportedStates.error, typeof(WinError));

                if (outputparameters.supported_power_states != null) {
                    for (int j = 0; j < outputparameters.supported_power_states.Count; j++) {
                        SupportedPowerState value = outputparameters.supported_power_states[j];
                        groupPowerStateList.Add(value);
                    }
                }
                
                //Keep only the states listed in the combo box, so that its index is the list index
                groupPowerStateList.RemoveAll(state => !Technical_To_HumanReadable_Name_Mapping.ContainsKey(state.Value));
                //Update UI
                for (int i = 0; i < groupPowerStateList.Count; i++) {
                    dynamic outValue;

                    if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(groupPowerStateList.ElementAt(i).Value)) {
                        Technical_To_HumanReadable_Name_Mapping.TryGetValue(groupPowerStateList.ElementAt(i).Value, out outValue);//Map technical action name to human readable format
                        powerStatesCombobox.Items.Add(outValue.powerStateToApply);
                    }
                    // The first state is selected, which raises the combo box selection handler
                    // and shows that state's description.
                    if (i == 0) {
                        powerStateText.Text = "[" + groupPowerStateList.ElementAt(i).Text + "]";
                        PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " " + groupPowerStateList.ElementAt(i).Description;
                        powerStatesCombobox.IsEnabled = true;
                        powerStatesCombobox.SelectedItem = powerStatesCombobox.Items[i];
                        apply.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the power states combo box selection changed
        /// </summary>
        private void powerStatesCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the selected index for SchedulePowerOperation and shows the text and
            // description of the matching state. The list read depends on the mode: both names set
            // means Both mode, where the checked radio decides; only groupName set means Group
            // mode; otherwise Target mode.
            try {
                // Items.Clear in the fill methods raises this event with no selection, and the
                // null check skips that case.
                if (powerStatesCombobox.SelectedItem != null) {
                    comboboxSelectedItemPowerState = powerStatesCombobox.SelectedIndex;
                    if (groupName != null && targetName != null) {
                        if (this.groupRadio.IsChecked == true) {
                            powerStateText.Text = "[" + groupPowerStateList.ElementAt(comboboxSelectedItemPowerState).Text + "]";
                            PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " " + groupPowerStateList.ElementAt(comboboxSelectedItemPowerState).Description;
                        }
                        else if(this.targetRadio.IsChecked == true) {
                            // While the flag is still false, the first target selection keeps the
                            // text set by the fill method. Every later selection updates the text.
                            if (targetRadioChanged) {
                                powerStateText.Text = "[" + targetPowerStateList.ElementAt(comboboxSelectedItemPowerState).Text + "]";
                                PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " " + targetPowerStateList.ElementAt(comboboxSelectedItemPowerState).Description;
                            }
                            targetRadioChanged = true;
                        }
                    }
                    else if (groupName != null) {
                        powerStateText.Text = "[" + groupPowerStateList.ElementAt(comboboxSelectedItemPowerState).Text + "]";
                        PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " " + groupPowerStateList.ElementAt(comboboxSelectedItemPowerState).Description;
                    }
                    else {
                        powerStateText.Text = "[" + targetPowerStateList.ElementAt(comboboxSelectedItemPowerState).Text + "]";
                        PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " " + targetPowerStateList.ElementAt(comboboxSelectedItemPowerState).Description;
                    }
                }
            } catch (Exception exception) {
                // An index outside the list throws above and is only logged, so the previous text
                // stays shown.
                Log.Trace("Exception: " + exception.Message);
                Log.Debug(exception.StackTrace);
            }
        }

        /// <summary>
        /// Handles the event when group selection in combobox has changed
        /// </summary>
        private async void group_Name_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while the constructor sets the initial selection, so no request is sent
            // before the window has loaded.
            if (!windowLoaded) {
                return;
            }

            
            if (group_Name_Combobox.SelectedItem != null) {
                string selectedGroupName = group_Name_Combobox.SelectedItem.ToString();
                // The ID is looked up before the eventHandled check, so the revert path below also
                // restores selectedItemGroupID to the previous group. A name that is not found
                // sets it to 0.
                groupsInfo_Dictionary.TryGetValue(selectedGroupName, out selectedItemGroupID);
                

                // Consumes the flag set when the selection is reverted, so the revert does not
                // fetch the data again.
                if(eventHandled) {
                    eventHandled = false;
                    return;
                }
                try {
                    busyIcon.Visibility = Visibility.Visible;
                    DisableUserControls();
                    ClearAllControls();

                    groupPowerStateList.Clear();
                    DeserializeRestErrorSupportedPowerState outputparameters = new DeserializeRestErrorSupportedPowerState();
                    // The supported-state list is rebuilt from the reply cached at load time, and
                    // its host error is only logged.
                    DeserializeRestErrorSupportedPowerStateList deserializedSupportedStates = (DeserializeRestErrorSupportedPowerStateList)JSONDoubleSerializable.ReadToObject(groupSupportedPowerStates_Response, typeof(DeserializeRestErrorSupportedPowerStateList));
                    outputparameters.supported_power_states = new List<SupportedPowerState>();

                    if (deserializedSupportedStates.supported_power_states != null) {
                        foreach (string supportedstate in deserializedSupportedStates.supported_power_states) {
                            outputparameters.supported_power_states.Add((SupportedPowerState)JSONDoubleSerializable.ReadToObject(supportedstate, typeof(SupportedPowerState)));
                        }
                    }
                    outputparameters.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedSupportedStates.error, typeof(WinError));

                    try {
                        Global.CheckForHostErrorRest(outputparameters.error);
                    }
                    catch (HostException exception) {
                        Log.Trace("groupSupportedPowerStatesResponse exception message is " + exception.Message);
                    }

                    //Update groupPowerStateList
                    if (outputparameters.supported_power_states != null) {
                        for (int j = 0; j < outputparameters.supported_power_states.Count; j++) {
                            SupportedPowerState value = outputparameters.supported_power_states[j];
                            groupPowerStateList.Add(value);
                        }
                    }

                    string request = null;
                    string command = Command.GETGROUPINFO;
                    Session session = new Session();
                    // The session JSON is parsed into a Session so its UniqueID can be put into
                    // the group info request.
                    string sessionResponse = await Global.SESSIONIDJSON;

                    JsonSerializable<Session>.Deserialize(ref session, sessionResponse);
                    SerializeGroupInfoRequest serializeGroupInfoRequest = new SerializeGroupInfoRequest();
                    serializeGroupInfoRequest.group.GroupID = selectedItemGroupID;
                    serializeGroupInfoRequest.session.UniqueID = session.UniqueID;

                    JsonSerializable<SerializeGroupInfoRequest>.Serialize(serializeGroupInfoRequest, ref request);
                    Log.Debug("Sending '" + command + "' with Group ID " + selectedItemGroupID.ToString());

                    String response = await Global.RestRequestAsync(command, request);

                    Log.Debug("'" + command + "' completed with Group ID " + selectedItemGroupID.ToString());

                    //Check to see if the member GroupId = 0
                    DeserializeRestErrorTargets outputParameters = new DeserializeRestErrorTargets();
                    // The group info reply lists the member systems, each as its own JSON string.
                    DeserializeRestErrorTargetsList deserializedTargets = (DeserializeRestErrorTargetsList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorTargetsList));
                    outputParameters.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedTargets.error, typeof(WinError));
                    if (deserializedTargets.target != null) {
                        outputParameters.target = new List<Targets>();
                        foreach (string target in deserializedTargets.target) {
                            outputParameters.target.Add((Targets)JSONDoubleSerializable.ReadToObject(target, typeof(Targets)));
                        }
                    }

                    try {
                        Global.CheckForHostErrorRest(outputParameters.error);
                    }
                    catch (HostException exception) {
                        // Report only real errors X = >0 >0 actual error.     0 = no error     <0 = action was success        
                        if (exception.ErrorCode > 0)
                            MessageBox.Show(this, exception.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    // A group with no systems is rejected: a message is shown and the combo box
                    // goes back to the previous item. The return still runs the finally block,
                    // which hides the busy icon and refills the group states.
                    if (outputParameters.target == null) {
                        string message = " '" + selectedGroupName + "' " + Global.rmLookup.GetString("GroupWithNoSystems_ErrorMessage");
                        MessageBox.Show(this, message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Hand);
                        ComboBox cbCopy = (ComboBox)sender;
                        eventHandled = true; //To prevent the SelectionChanged executed again when calling cbCopy.SelectedItem = e.RemovedItems[0]
                        cbCopy.SelectedItem = e.RemovedItems[0]; //set back the combobox selectedItem to the last selection that is not empty
                        return;
                    }

                    // The items source is cleared before the new system dictionary is built, so
                    // the system combo box never shows names from the old group.
                    target_Name_Combobox.ItemsSource = null; //Reset target combobox
                    //Update systemInfo_Dictionary
                    Dictionary<string, int> systemInfo = new Dictionary<string, int>();
                    for (int j = 0; j < outputParameters.target.Count; j++) {
                        Targets target = outputParameters.target[j];
                        // Keys are DNS names. Dictionary.Add throws on a repeated name; the catch
                        // below logs it, and the system combo box is left without items.
                        systemInfo.Add(target.DNSName, target.TargetID);
                    }
                    systemInfo_Dictionary = systemInfo;
                    
                    target_Name_Combobox.ItemsSource = systemInfo.Keys;
                    // This selection is made by code, so it loads no system data unless the
                    // drop-down flag is set.
                    target_Name_Combobox.SelectedIndex = 0;
                }
                catch(Exception exception) {
                    Log.Trace("Exception: " + exception.Message);
                    Log.Debug(exception.StackTrace);
                }
                finally {
                    busyIcon.Visibility = Visibility.Hidden;
                    // Runs on every path, failures included, so the combo box is refilled from
                    // whatever groupPowerStateList holds at that point.
                    GetGroupPowerStatesList();
                    EnableUserControls();
                }
            }
        }

        /// <summary>
        /// Handles the key down event
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the help topic for the current mode, using the same mapping as help_Click.
            // Return applies only while apply is enabled.
            if (e.Key == Key.F1) {
                HelpIdDefines helpWindowId = HelpIdDefines.HID_Power;
                string helpTopic = "#power";
                if (uiMode == PowerUIMode.Target) {
                    helpWindowId = HelpIdDefines.HID_PowerOperationOnASingleSystem;
                    helpTopic = "#power-operation-on-a-single-system";
                }
                else if (uiMode == PowerUIMode.Group) {
                    helpWindowId = HelpIdDefines.HID_PowerOperationOnAGroupOfSystems;
                    helpTopic = "#power-operation-on-a-group-of-systems";
                }
                else if (uiMode == PowerUIMode.Both) {
                    helpWindowId = HelpIdDefines.HID_PoweOperOnASystOrGrouOfSyst;
                    helpTopic = "#power-operation-on-a-system-or-group-of-systems";
                }
                Global.ShowHTMLHelpTopic(helpWindowId, helpTopic);
            }
            else if (e.Key == Key.Return && apply.IsEnabled) {
                SchedulePowerOperation();
            }
        }

        /// <summary>
        /// Handles the help button click
        /// </summary>
        private void help_Click(object sender, RoutedEventArgs e)
        {
            // The generic power topic is the default when uiMode matches none of the branches.
            HelpIdDefines helpWindowId = HelpIdDefines.HID_Power;
            string helpTopic = "#power";
            if (uiMode == PowerUIMode.Target) {
                helpWindowId = HelpIdDefines.HID_PowerOperationOnASingleSystem;
                helpTopic = "#power-operation-on-a-single-system";
            }
            else if (uiMode == PowerUIMode.Group) {
                helpWindowId = HelpIdDefines.HID_PowerOperationOnAGroupOfSystems;
                helpTopic = "#power-operation-on-a-group-of-systems";
            }
            else if (uiMode == PowerUIMode.Both) {
                helpWindowId = HelpIdDefines.HID_PoweOperOnASystOrGrouOfSyst;
                helpTopic = "#power-operation-on-a-system-or-group-of-systems";
            }
            Global.ShowHTMLHelpTopic(helpWindowId, helpTopic);
        }

        /// <summary>
        /// Handles the Target radio button loaded event
        /// </summary>
        private void targetRadio_Loaded(object sender, RoutedEventArgs e)
        {
            // Enables the system combo box when the target radio starts out checked.
            if (this.targetRadio.IsChecked == true) {
                target_Name_Combobox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handles the event when the system selection in combobox has changed
        /// </summary>
        private void target_Name_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only changes made by the user load data: the drop-down must have been opened, or the
            // flag set by targetRadio_Click, and the window must have loaded.
            if(!windowLoaded || !system_DropDownOpened) {
                return; 
            }
            // Clears a pending eventHandled flag, so the next group selection change is handled
            // rather than skipped.
            if(eventHandled) {
                eventHandled = false;
            }

            Load_TargetPowerInfo();
            // Reset right after the load starts, because the async void load returns at its first
            // await. The next change then needs the drop-down to be opened again.
            system_DropDownOpened = false;
        }

        /// <summary>
        /// Clears all the required controls 
        /// </summary>
        private void ClearAllControls()
        {
            // Clearing the items raises powerStatesCombobox_SelectionChanged with no selection,
            // and that handler ignores it.
            this.powerStatesCombobox.Items.Clear();
            powerStateText.Text = String.Empty;
            PowerStateDescriptionTextbox.Text = String.Empty;
        }

        /// <summary>
        /// Requests the Current Power states and Supported Target Power States
        /// </summary>
        private async void Load_TargetPowerInfo()
        {
            // Declared outside the try so the catch can prefer the host error message from the
            // reply over the exception text.
            DeserializeRestErrorPowerResponse deserializeOutput = new DeserializeRestErrorPowerResponse();
            try {
                // Runs only when a system name is selected. Its ID comes from
                // systemInfo_Dictionary, and a name that is not found gives ID 0.
                String selectedSystem = target_Name_Combobox.SelectedItem as String;
                if(selectedSystem != null) {
                    busyIcon.Visibility = Visibility.Visible;
                    DisableUserControls();
                    systemInfo_Dictionary.TryGetValue(selectedSystem, out selectedItemTargetID);
                    // Both requests start before either is awaited, so they run at the same time.
                    // Each one sets httprequest as it starts, so the field ends up holding the
                    // supported-states request. GetTargetPowerState also resets the shared
                    // current-state text synchronously.
                    Task<string> powerstate_Wait = GetTargetPowerState(selectedItemTargetID);
                    Task<string> TargetSupportedPowerStates_Wait = GetTargetSupportedPowerStates(selectedItemTargetID);
                    // Cleared only after both requests have started, so the UI is emptied while
                    // they run.
                    targetPowerStateList.Clear();
                    ClearAllControls();
                    target_CurrentPowerState_Label.Content = String.Empty;
                    bool successResult = true;

                    // The state reply is awaited and parsed first, then the supported-states reply
                    // is awaited and parsed the same way.
                    DeserializeRestErrorPowerResponseStrings deserializedStrings = (DeserializeRestErrorPowerResponseStrings)JSONDoubleSerializable.ReadToObject(await powerstate_Wait, typeof(DeserializeRestErrorPowerResponseStrings));

                    deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedStrings.error, typeof(WinError));
                    deserializeOutput.power_response = (PowerResponse)JSONDoubleSerializable.ReadToObject(deserializedStrings.power_response, typeof(PowerResponse));

                    DeserializeRestErrorSupportedPowerState deserializeSupportedStates = new DeserializeRestErrorSupportedPowerState();
                    DeserializeRestErrorSupportedPowerStateList deserializedSupportedStates = (DeserializeRestErrorSupportedPowerStateList)JSONDoubleSerializable.ReadToObject(await TargetSupportedPowerStates_Wait, typeof(DeserializeRestErrorSupportedPowerStateList));
                    deserializeSupportedStates.supported_power_states = new List<SupportedPowerState>();

                    if (deserializedSupportedStates.supported_power_states != null) {
                        foreach (string supportedstate in deserializedSupportedStates.supported_power_states) {
                            deserializeSupportedStates.supported_power_states.Add((SupportedPowerState)JSONDoubleSerializable.ReadToObject(supportedstate, typeof(SupportedPowerState)));
                        }
                    }
                    deserializeSupportedStates.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedSupportedStates.error, typeof(WinError));

                    try {
                        // A host error in the state reply ends the load with the error view while
                        // the window is open. After the window has closed, the load continues with
                        // successResult false.
                        Global.CheckForHostErrorRest(deserializeOutput.error);
                    } catch(HostException exception) {
                        Log.Trace("currentPowerStateResponse exception message is " + exception.Message);
                        successResult = false;

                        if (windowRunning && successResult == false) {
                            Fetch_CurrentPowerState.Visibility = Visibility.Hidden;
                            PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                            confirmation_canvas.Visibility = Visibility.Visible;
                            busyIcon.Visibility = Visibility.Hidden;
                            confirmationCanvas_Textblock.Foreground = Brushes.Red;
                            confirmationCanvas_Textblock.Text = exception.Message;
                            finish.IsEnabled = true;
                            return;
                        }
                    }

                    // A host error in the supported states is only shown in a message box, and the
                    // load continues with whatever states were parsed.
                    if (successResult) {
                        try {
                            Global.CheckForHostErrorRest(deserializeSupportedStates.error);
                        } catch(HostException exception) {
                            Log.Trace("targetSupportedPowerStateResponse exception message is " + exception.Message);
                            MessageBox.Show(this, exception.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }

                    //The target could be offline
                    if (deserializeOutput.power_response != null && deserializeOutput.power_response.PowerState != null)
                    {
                        currentPowerState = deserializeOutput.power_response;
                    }
                    // For example, a reply whose PowerState is an empty string replaces
                    // currentPowerState, and then this branch sets the not-applicable text and
                    // disables the controls.
                    if (String.IsNullOrEmpty(currentPowerState.PowerState)) {
                        currentPowerState.PowerState = Global.rmLookup.GetString("NotApplicable");
                        powerStatesCombobox.Items.Clear();
                        powerStatesCombobox.IsEnabled = false;
                        powerStateText.Text = Global.rmLookup.GetString("NoStates");
                        PowerStateDescriptionTextbox.Text = String.Empty;
                        apply.IsEnabled = false;
                    }

                    // Fills the target list, shows the name of the current state, then rebuilds
                    // the combo box without the current state.
                    if (deserializeSupportedStates.supported_power_states != null) {
                        GetTargetPowerStatesList(deserializeSupportedStates);
                        Change_PowerStateComboboxItems(currentPowerState.PowerState);
                    }
                    // Overwrites the label set by GetTargetPowerStatesList with the raw state text
                    // rather than the mapped name.
                    target_CurrentPowerState_Label.Content = currentPowerStateLabel_String + " '" + currentPowerState.PowerState + "' ";

                    target_CurrentPowerState_Label.IsEnabled = true;
                    busyIcon.Visibility = Visibility.Hidden;
                    EnableUserControls();
                }
            } catch (Exception exception) {
                Log.Trace("Exception: " + exception.Message);
                Log.Debug(exception.StackTrace);
                Fetch_CurrentPowerState.Visibility = Visibility.Hidden;
                PowerManagement_Groupbox.Visibility = Visibility.Hidden;
                confirmation_canvas.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                // Prefers the reply's own error message when it carries a nonzero code, and
                // otherwise shows the exception text.
                confirmationCanvas_Textblock.Text = deserializeOutput.error != null && deserializeOutput.error.ErrorCode != 0 ? deserializeOutput.error.ErrorMessage : exception.Message;
                finish.IsEnabled = true;
            }
        }

        /// <summary>
        /// Changes the power states list by taking out the current power state of the target
        /// </summary>
        /// <param name="currentState">The current power state of the target</param>
        private void Change_PowerStateComboboxItems(string currentState)
        {
            // With no states there is nothing to rebuild, so the combo box is left unchanged.
            if (targetPowerStateList.Count == 0) {
                return;
            }

            // Removes the first state whose Text equals the current state text. The break is
            // needed because removing from a List during foreach would make the next iteration
            // throw.
            foreach (SupportedPowerState item in targetPowerStateList) {
                if (String.Equals(item.Text, currentState)) {
                    targetPowerStateList.Remove(item);
                    break;
                }
            }

            // Starts from the empty, disabled state, so if every state is filtered out the user
            // cannot apply.
            powerStatesCombobox.Items.Clear();
            apply.IsEnabled = false;
            powerStatesCombobox.IsEnabled = false;
            powerStateText.Text = Global.rmLookup.GetString("NoStates");
            PowerStateDescriptionTextbox.Text = String.Empty;
            //Keep only the states listed in the combo box, so that its index is the list index
            targetPowerStateList.RemoveAll(state => !Technical_To_HumanReadable_Name_Mapping.ContainsKey(state.Value));

            // For example, list values [2, 8, 12], where the current state text matches the entry
            // with value 2, become [8, 12]. They are shown as "Immediate Power Off" and "Shut
            // down", with the first selected and apply enabled.
            for (int i = 0; i < targetPowerStateList.Count; i++) {
                dynamic outValue;
                if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(targetPowerStateList.ElementAt(i).Value)) {
                    Technical_To_HumanReadable_Name_Mapping.TryGetValue(targetPowerStateList.ElementAt(i).Value, out outValue);
                    powerStatesCombobox.Items.Add(outValue.powerStateToApply);
                }
                if (i == 0) {
                    powerStateText.Text = "[" + targetPowerStateList.ElementAt(i).Text + "]";
                    PowerStateDescriptionTextbox.Text = Global.rmLookup.GetString("Description_Text") + " "+ targetPowerStateList.ElementAt(i).Description;
                    powerStatesCombobox.SelectedItem = powerStatesCombobox.Items[i];
                    powerStatesCombobox.IsEnabled = true;
                    apply.IsEnabled = true;
                }
            }
        }


        /// <summary>
        /// Disables the user controls when a target or group change occurs
        /// </summary>
        private void DisableUserControls()
        {
            // Locks both radio buttons, apply, the state combo box and the name combo box of the
            // checked radio while a target or group load runs.
            targetRadio.IsEnabled = false;
            groupRadio.IsEnabled = false;
            apply.IsEnabled = false;
            powerStatesCombobox.IsEnabled = false;
            
            if (this.targetRadio.IsChecked == true){
                this.target_Name_Combobox.IsEnabled = false;
            }
            else if (this.groupRadio.IsChecked == true) {
                this.group_Name_Combobox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables the user controls when a target or group change occurs
        /// </summary>
        private void EnableUserControls()
        {
            // Does not enable apply or the state combo box again. The list fill methods enable
            // those only when a state is available.
            targetRadio.IsEnabled = true;
            groupRadio.IsEnabled = true;

            if (this.targetRadio.IsChecked == true) {
                this.target_Name_Combobox.IsEnabled = true;
            }
            else if (this.groupRadio.IsChecked == true) {
                this.group_Name_Combobox.IsEnabled = true;
            }
        }


        /// <summary>
        /// Remove dispatch timer on closing 
        /// </summary>
        private void PowerWindow_Closing(object sender, CancelEventArgs e)
        {
            // Runs inside Close, so for finish and cancel the timer is already stopped by the time
            // their own unhook lines run.
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Power window closed");
        }


        /// <summary>
        /// When the dropdown is opened, wait for user to select the system
        /// </summary>
        private void target_Name_Combobox_DropDownOpened(object sender, EventArgs e)
        {
            // Marks the next selection change as made by the user, so
            // target_Name_Combobox_SelectionChanged loads the chosen system.
            system_DropDownOpened = true;
        }
#region Window focus related events
        /// <summary>
        /// Keeps the window above other windows once it is clicked. PowerWindow_Deactivated removes
        /// that again when focus moves elsewhere.
        /// </summary>
        private void PowerWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Topmost = true;
        }

        private void PowerWindow_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }
#endregion

        /// <summary>
        /// Read by PowerWindowLoaded and Load_TargetPowerInfo, so a load that finishes after the
        /// window has closed skips its error view.
        /// </summary>
        private void PowerWindow_Closed(object sender, EventArgs e)
        {
            windowRunning = false;
        }
#endregion
    }
}
