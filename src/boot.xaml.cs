/*
 * Lets the user view and change the boot configurations of one target host through REST commands.
 * The constructor starts an Enumerate request before the UI is built, and Window_Loaded awaits it.
 * It parses each returned instance into bootConfigurationResponse_List and fills the element
 * combobox, whose selection handler copies the chosen instance into the device lists, the default
 * checkbox and the next-use radio buttons. Each later change to these controls runs
 * ValidateConfigurationSettings, which sets IsDefaultchanged and IsNextchanged and decides whether
 * Next is enabled. ApplyBootOrder then sends up to three requests in a fixed order (new boot
 * order, next-use value, default flag) and shows one result line per sent request on the result
 * canvas. A dispatcher timer keeps the window background in step with the system accent color
 * until the window closes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Interop;
using System.ServiceProcess;
using System.Diagnostics;
using System.Data;
using System.Xml.Serialization;
using System.ComponentModel;

using System.Net.Sockets;
using System.Windows.Threading;
using System.Windows.Markup;

namespace NORLEVEL
{
    public partial class Boot : Window
    {
        #region Private Variables

        /// <summary>
        /// Target id of the host; every request sends it, cast to uint, as the target of the boot
        /// configuration action.
        /// </summary>
        private int targetID;

        /// <summary>
        /// Shown in square brackets after the localized module name in the window title.
        /// </summary>
        private string targetName;

        /// <summary>
        /// Holds the Enumerate task started in the constructor and awaited in Window_Loaded;
        /// ApplyBootOrder later reuses the field for the ChangeBootOrder request.
        /// </summary>
        private Task<string> response_Async;
        /// <summary>
        /// Tasks of the SetDefault and SetNext requests sent by ApplyBootOrder; each is awaited
        /// right after it is started.
        /// </summary>
        private Task<string> IsDefaultresponse_Async;
        private Task<string> IsNextresponse_Async;

        /// <summary>
        /// Instances parsed from the Enumerate response, in response order. Lookups find an
        /// instance by comparing its BootConfigName with the combobox text and take the first
        /// match.
        /// </summary>
        private List<BootConfigEmumerate> bootConfigurationResponse_List = new List<BootConfigEmumerate>();

        /// <summary>
        /// Localized module title, used in the window title and as the caption of every message
        /// box.
        /// </summary>
        private string _MODULE_;

        /// <summary>
        /// Boot devices of the selected instance. The same list object stays bound as
        /// Leftlstbox.ItemsSource and is refilled in place, so the listbox has to be refreshed
        /// after each refill.
        /// </summary>
        private List<string> listboxItems = new List<string>();
        /// <summary>
        /// Index that is put back when the user cancels discarding a pending new boot order.
        /// </summary>
        private int combobox_LastSelectedIndex;
        /// <summary>
        /// Set just before the combobox index is restored after a cancel. The SelectionChanged
        /// event raised by that restore is then swallowed once instead of prompting the user again.
        /// </summary>
        private bool comboboxSelectionchanged_EventHandeled = false;

        /// <summary>
        /// Maps a next-use value to its localized text. It is filled once when
        /// bootConfig_Selection_Combobox loads and has no entry for BootConfigNextOff.
        /// </summary>
        private Dictionary<int, string> bootConfig_Dictionary = new Dictionary<int, string>();

        private bool windowRunning = true;

        /// <summary>
        /// Last HTTP request built by any of the send methods; kept so cancel_Click can abort a
        /// request still in flight.
        /// </summary>
        private HttpWebRequest httprequest;

        /// <summary>
        /// Set by the Checked handler of IsNext or IsNextSingle and read by the Click handler of
        /// the same button, which runs next. This tells a click that just checked the button apart
        /// from a click on a button that was already checked.
        /// </summary>
        private bool NextRadiobuttonchecked = false;
        private bool NextSingleRadiobuttonchecked = false;
        /// <summary>
        /// Set by ValidateConfigurationSettings when the default flag or the next-use value shown
        /// differs from the selected instance; ApplyBootOrder picks which requests to send from
        /// these two flags.
        /// </summary>
        private bool IsDefaultchanged = false;
        private bool IsNextchanged = false;
        #endregion

        #region private Constructor
        /// <summary>
        /// Private, so code outside the class can only create the window with a target id and a
        /// target name.
        /// </summary>
        private Boot()
        {

        }
        #endregion

        #region Constructor

        public Boot(int TargetID, string TargetName)
        {
            targetID = TargetID;
            targetName = TargetName;
            // The Enumerate request needs no device order or instance, so it starts here with null
            // and 0. It runs over the network while the XAML is built and the strings are loaded.
            response_Async = SendBootConfigCommand(BootConfigRequest.BootConfig_Action.Enumerate, null, 0);
            InitializeComponent();
            getResourceStrings();
            // The configuration canvas disables Back, Next and Close; Window_Loaded re-enables
            // Close once loading ends.
            LoadCanvas((int)BootConfigurationWindowCanvasItems.BootConfigurationCanvas);
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();                                               // colortheme change
            dispatcherTimer.Tick += new EventHandler(getaccentcolor);
            // The tick period is Global.ActivityLogRefresh seconds; for example, a value of 5
            // rechecks the accent color every five seconds.
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();  
        }
        #endregion colortheme change
        /// <summary>
        /// Key of the last applied accent color; it starts empty so the first tick always applies
        /// the brush.
        /// </summary>
        string appliedColor = string.Empty;

        /// <summary>
        /// Builds a key from the current glass brush color, compares it with the last applied key,
        /// and repaints the main grid and both move buttons only when the color has changed. The
        /// cast requires WindowGlassBrush to be a SolidColorBrush.
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((System.Windows.Media.SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((System.Windows.Media.SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                MainGrid.Background = SystemParameters.WindowGlassBrush;
                moveRight_Button.Background = SystemParameters.WindowGlassBrush;
                moveLeft_Button.Background = SystemParameters.WindowGlassBrush;
            }
        }



        #region Private Methods
        /// <summary>
        /// It will fetch the string value from resource manager for all the UI controls
        /// </summary>
        private void getResourceStrings()
        {
            _MODULE_ = Global.rmLookup.GetString("Title_BootConfiguration");
            // The module name is stored in _MODULE_ before the title is built, because the message
            // boxes reuse it later.
            this.Title = _MODULE_ + " [" + targetName + "]";
            bootConfiguration_TaskListboxItem.Content = Global.rmLookup.GetString("bootConfiguration_TaskListboxItem");
            bootConfiguration_ResultListboxItem.Content = Global.rmLookup.GetString("bootConfiguration_ResultListboxItem");
            Fetching_bootConfiguration_Label.Content = Global.rmLookup.GetString("bootConfiguration_Fetching_bootConfiguration_Label");
            Connecting_Host_Label.Content = Global.rmLookup.GetString("bootConfiguration_Connecting_Host_Label");
            GroupboxHeader.Text = Global.rmLookup.GetString("bootConfiguration_GroupboxHeader");
            elementName_Label.Content = Global.rmLookup.GetString("bootConfiguration_elementName_Label");
            bootOrder_Label.Content = Global.rmLookup.GetString("bootConfiguration_bootOrder_Label");
            bootOrder_Checkbox.Content = Global.rmLookup.GetString("bootConfiguration_bootOrder_Checkbox");
            currentBootOrder_Label.Content = Global.rmLookup.GetString("bootConfiguration_CurrentBootOrder_Label");
            newBootOrder_Label.Content = Global.rmLookup.GetString("bootConfiguration_NewBootOrder_Label");
            bootConfig_Selection_Textblock.Text = Global.rmLookup.GetString("bootConfiguration_Single_Permanent_Textblock");
            
            close.Content = Global.rmLookup.GetString("close");
            next.Content = Global.rmLookup.GetString("next");
            back.Content = Global.rmLookup.GetString("back");
            help.Content = Global.rmLookup.GetString("help");
            IsDefault.Content = Global.rmLookup.GetString("IsDefault");
            IsCurrent.Content = Global.rmLookup.GetString("IsCurrent");
            IsNext.Content = Global.rmLookup.GetString("IsNext");
            IsNextSingle.Content = Global.rmLookup.GetString("IsNextSingle");
        }

        /// <summary>
        /// Loads the required canvas items in the UI based on the canvas index.
        /// </summary>
        /// <param name="canvasIndex"></param>
        private void LoadCanvas(int canvasIndex)
        {
            // The two canvas states exclude each other. Callers of the configuration state must
            // turn Close and Next back on themselves: Close in Window_Loaded and back_Click, Next
            // in the move buttons and in ValidateConfigurationSettings.
            if (canvasIndex == (int)BootConfigurationWindowCanvasItems.BootConfigurationCanvas)
            {
                confirmation_canvas.Visibility = System.Windows.Visibility.Hidden;
                back.IsEnabled = false;
                next.IsEnabled = false;
                close.IsEnabled = false;
                this.bootConfiguration_Groupbox.Visibility = System.Windows.Visibility.Visible;
                bootConfiguration_TaskListboxItem.Background = System.Windows.Media.Brushes.DarkGray;
                bootConfiguration_ResultListboxItem.Background = System.Windows.Media.Brushes.Transparent;

            }
            // The result canvas offers Back and Close but keeps Next disabled, so the same
            // settings cannot be sent again from the result view.
            if (canvasIndex == (int)BootConfigurationWindowCanvasItems.BootConfigurationResultCanvas)
            {
                confirmation_canvas.Visibility = System.Windows.Visibility.Visible;
                back.IsEnabled = true;
                close.IsEnabled = true;
                next.IsEnabled = false;
                this.bootConfiguration_Groupbox.Visibility = System.Windows.Visibility.Hidden;
                bootConfiguration_ResultListboxItem.Background = System.Windows.Media.Brushes.DarkGray;
                bootConfiguration_TaskListboxItem.Background = System.Windows.Media.Brushes.Transparent;
            }
        }

        /// <summary>
        /// This function will create the boot configuration request string and send it to the host
        /// using the information specified in the UI.
        /// </summary>
        /// <param name="bootConfigurationAction"></param>
        /// <param name="bootOrder"></param>
        /// <param name="bootInstance"></param>
        private async Task<string> SendBootConfigCommand(BootConfigRequest.BootConfig_Action bootConfigurationAction, string[] bootOrder, int bootInstance)
        {

            // Builds a JSON request from the session and the boot_config fields, sends it with
            // Global.RestRequestAsync, and returns the raw response text. Exceptions are logged
            // and rethrown, so the callers' catch blocks can show the message.
            string httpresponse = null;
            try
            {
                string request = null;
                string command = Command.BOOTCONFIG;

                SerializeBootconfigRequest serialize = new SerializeBootconfigRequest();
                Session session = new Session();

                // Each request carries the session parsed from Global.SESSIONIDJSON.
                string response = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref session, response);
                serialize.session = session;
                serialize.boot_config.TargetID = (uint)targetID;
                // The instance number is the element combobox index. It matches the position in
                // the Enumerate response because Window_Loaded adds the combobox items in response
                // order.
                serialize.boot_config.BootConfigInstance = (uint)bootInstance;
                serialize.boot_config.BootConfigAction = bootConfigurationAction;
                // Null for Enumerate; for ChangeBootOrder it is the complete device list in the
                // new order.
                serialize.boot_config.BootDevicesNewOrder = bootOrder;

                JsonSerializable<SerializeBootconfigRequest>.Serialize(serialize, ref request);

                Log.Debug("Sending '" + command + "'");

                // Stored in the field before sending so cancel_Click can abort it while it is
                // pending.
                httprequest = Global.ConstructHttpRequest(command, request);
                httpresponse = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + command + "' Completed.");
            }
            catch (Exception e)
            {
                Log.Debug("'" + string.Format(Command.BOOTCONFIG) + "' exception: " + e.Message);
                throw;
            }
            return httpresponse;
        }

        
        /// <summary>
        /// Builds the same request as SendBootConfigCommand and adds BootConfigIsDefault. That
        /// value is read from the IsDefault checkbox when the method runs, so the checkbox must
        /// already hold the wanted value and the call must run on the UI thread.
        /// </summary>
        private async Task<string> SendDefaultConfigCommand(BootConfigRequest.BootConfig_Action bootConfigurationAction, string[] bootOrder, int bootInstance)
        {

            string httpresponse = null;
            try
            {
                string request = null;
                string command = Command.BOOTCONFIG;

                SerializeBootconfigRequest serialize = new SerializeBootconfigRequest();
                Session session = new Session();

                string response = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref session, response);
                serialize.session = session;
                serialize.boot_config.TargetID = (uint)targetID;
                serialize.boot_config.BootConfigInstance = (uint)bootInstance;
                serialize.boot_config.BootConfigAction = bootConfigurationAction;
                serialize.boot_config.BootDevicesNewOrder = bootOrder;
                serialize.boot_config.BootConfigIsDefault = (bool)IsDefault.IsChecked == true ? true : false;

                JsonSerializable<SerializeBootconfigRequest>.Serialize(serialize, ref request);

                Log.Debug("Sending '" + command + "'");

                httprequest = Global.ConstructHttpRequest(command, request);
                httpresponse = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + command + "' Completed.");
            }
            catch (Exception e)
            {
                Log.Debug("'" + string.Format(Command.BOOTCONFIG) + "' exception: " + e.Message);
                throw;
            }
            return httpresponse;
        }

        /// <summary>
        /// Builds the same request as SendBootConfigCommand and adds BootConfigIsNext, set to the
        /// next-use value that ApplyBootOrder derived from the radio buttons.
        /// </summary>
        private async Task<string> SendIsnextConfigCommand(BootConfigRequest.BootConfig_Action bootConfigurationAction, string[] bootOrder, int bootInstance, int Isnext)
        {

            string httpresponse = null;
            try
            {
                string request = null;
                string command = Command.BOOTCONFIG;

                SerializeBootconfigRequest serialize = new SerializeBootconfigRequest();
                Session session = new Session();

                string response = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref session, response);
                serialize.session = session;
                serialize.boot_config.TargetID = (uint)targetID;
                serialize.boot_config.BootConfigInstance = (uint)bootInstance;
                serialize.boot_config.BootConfigAction = bootConfigurationAction;
                serialize.boot_config.BootDevicesNewOrder = bootOrder;
                serialize.boot_config.BootConfigIsNext = Isnext;

                JsonSerializable<SerializeBootconfigRequest>.Serialize(serialize, ref request);

                Log.Debug("Sending '" + command + "'");

                httprequest = Global.ConstructHttpRequest(command, request);
                httpresponse = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + command + "' Completed.");
            }
            catch (Exception e)
            {
                Log.Debug("'" + string.Format(Command.BOOTCONFIG) + "' exception: " + e.Message);
                throw;
            }
            return httpresponse;
        }

        /// <summary>
        /// The selected boot configuration, with or without with new boot order is sent to the host. 
        /// If the task was successful the result canvas displays the new boot order.
        /// </summary>
        private async void ApplyBootOrder()
        {
            bool newBootOrderSelected = false;
            // If the user moved only some devices, the devices not moved are appended in their
            // current order, so the host always receives a complete list. Example: current order
            // [A, B, C]; moving C then A gives [C, A], which is padded to [C, A, B].
            if (Rightlstbox.Items.Count != 0)
            {
                if (Leftlstbox.Items.Count != Rightlstbox.Items.Count)
                {
                    for (int i = 0; i < Leftlstbox.Items.Count; i++)
                    {
                        if (!Rightlstbox.Items.Contains(Leftlstbox.Items.GetItemAt(i)))
                            Rightlstbox.Items.Add(Leftlstbox.Items.GetItemAt(i));
                    }
                }
            }
            string[] newBootOrder = new string[Rightlstbox.Items.Count];
            for (int i = 0; i < Rightlstbox.Items.Count; i++)
            {
                newBootOrder[i] = Rightlstbox.Items[i].ToString();
            }
            // After padding, both lists hold the same devices, so any position that differs means
            // a new order. Moving A then B pads [A, B] to [A, B, C], which equals the current
            // order and is rejected. An empty right list means no order change was asked for, and
            // it passes so that default or next-use changes can be sent alone.
            if (Rightlstbox.Items.Count != 0)
            {
                for (int i = 0; i < Leftlstbox.Items.Count; i++)
                {
                    if (Rightlstbox.Items.GetItemAt(i).ToString() != Leftlstbox.Items.GetItemAt(i).ToString())
                        newBootOrderSelected = true;

                }
            }
            else
                newBootOrderSelected = true;
            // The warning clears the user's new order and disables Next; no request is sent.
            if (!newBootOrderSelected)
            {
                MessageBox.Show(this, "New boot order should be different from the current boot order.", _MODULE_, MessageBoxButton.OK, MessageBoxImage.Warning);
                Rightlstbox.Items.Clear();
                Rightlstbox.ItemsSource = null;
                next.IsEnabled = false;
            }
            else
            {
                // Hides the settings and shows the busy state while the requests run.
                next.IsEnabled = false;
                busyIcon.Visibility = Visibility.Visible;
                bootConfiguration_Groupbox.Visibility = System.Windows.Visibility.Hidden;
                Connecting_Host_Label.Visibility = System.Windows.Visibility.Visible;
                // Derives the requested next-use value from the radio buttons. Both disabled gives
                // Off, only IsNext gives Permanent, only IsNextSingle gives Single, and neither
                // gives Set. If both are checked, the value stays 0. ValidateConfigurationSettings
                // uses the same mapping, so the two agree on the value.
                int ChangedNextConfiguration = 0;
                if (!IsNext.IsEnabled && !IsNextSingle.IsEnabled)
                    ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextOff;

                // Only IsNext is checked
                else if ((bool)IsNext.IsChecked == true && (bool)IsNextSingle.IsChecked == false)
                    ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextPermanent; // Will Be Used Next

                // Only IsNextSingle is CHecked
                else if ((bool)IsNext.IsChecked == false && (bool)IsNextSingle.IsChecked == true)
                    ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextSingle; // Will Only Be Used Next

                else if ((bool)IsNext.IsChecked == false && (bool)IsNextSingle.IsChecked == false)
                    ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextSet; // Will Not Be Used Next

                // A response stays empty when its request is not sent. The result section parses
                // only the responses whose order or change flag shows they were sent.
                string response = string.Empty;
                string Isdefaultresponse = string.Empty;
                string Isnextresponse = string.Empty;
                try
                {
                    // At most one of these blocks matches each combination of a non-empty order
                    // and the two change flags. Requests always go in the order boot order, then
                    // next-use, then default, and each is awaited before the next one starts. With
                    // no order and neither flag set, nothing is sent.
                    if (newBootOrder.Count() != 0 && !IsDefaultchanged && !IsNextchanged)
                    {
                        response_Async = SendBootConfigCommand(BootConfigRequest.BootConfig_Action.ChangeBootOrder, newBootOrder, elementName_Combobox.SelectedIndex);
                        response = await response_Async;
                    }
                    if (newBootOrder.Count() != 0 && IsDefaultchanged && !IsNextchanged)
                    {
                        response_Async = SendBootConfigCommand(BootConfigRequest.BootConfig_Action.ChangeBootOrder, newBootOrder, elementName_Combobox.SelectedIndex);
                        response = await response_Async;
                        IsDefaultresponse_Async = SendDefaultConfigCommand(BootConfigRequest.BootConfig_Action.SetDefault, null, elementName_Combobox.SelectedIndex);
                        Isdefaultresponse = await IsDefaultresponse_Async;
                    }
                    if (newBootOrder.Count() != 0 && IsDefaultchanged && IsNextchanged)
                    {   
                        response_Async = SendBootConfigCommand(BootConfigRequest.BootConfig_Action.ChangeBootOrder, newBootOrder, elementName_Combobox.SelectedIndex);
                        response = await response_Async;
                        IsNextresponse_Async = SendIsnextConfigCommand(BootConfigRequest.BootConfig_Action.SetNext, null, elementName_Combobox.SelectedIndex, ChangedNextConfiguration);
                        Isnextresponse = await IsNextresponse_Async;
                        IsDefaultresponse_Async = SendDefaultConfigCommand(BootConfigRequest.BootConfig_Action.SetDefault, null, elementName_Combobox.SelectedIndex);
                        Isdefaultresponse = await IsDefaultresponse_Async;
                    }
                    if (newBootOrder.Count() != 0 && !IsDefaultchanged && IsNextchanged)
                    {
                        response_Async = SendBootConfigCommand(BootConfigRequest.BootConfig_Action.ChangeBootOrder, newBootOrder, elementName_Combobox.SelectedIndex);
                        response = await response_Async;
                        IsNextresponse_Async = SendIsnextConfigCommand(BootConfigRequest.BootConfig_Action.SetNext, null, elementName_Combobox.SelectedIndex, ChangedNextConfiguration);
                        Isnextresponse = await IsNextresponse_Async;
                    }
                    if (newBootOrder.Count() == 0 && IsDefaultchanged && !IsNextchanged)
                    {                    
                        IsDefaultresponse_Async = SendDefaultConfigCommand(BootConfigRequest.BootConfig_Action.SetDefault, null, elementName_Combobox.SelectedIndex);
                        Isdefaultresponse = await IsDefaultresponse_Async;
                    }
                    if (newBootOrder.Count() == 0 && IsDefaultchanged && IsNextchanged)
                    {
                        IsNextresponse_Async = SendIsnextConfigCommand(BootConfigRequest.BootConfig_Action.SetNext, null, elementName_Combobox.SelectedIndex, ChangedNextConfiguration);
                        Isnextresponse = await IsNextresponse_Async;
                        IsDefaultresponse_Async = SendDefaultConfigCommand(BootConfigRequest.BootConfig_Action.SetDefault, null, elementName_Combobox.SelectedIndex);
                        Isdefaultresponse = await IsDefaultresponse_Async;
                    }
                    if (newBootOrder.Count() == 0 && !IsDefaultchanged && IsNextchanged)
                    {
                        IsNextresponse_Async = SendIsnextConfigCommand(BootConfigRequest.BootConfig_Action.SetNext, null, elementName_Combobox.SelectedIndex, ChangedNextConfiguration);
                        Isnextresponse = await IsNextresponse_Async;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any request, including a later one after earlier requests went
                    // through, replaces all result lines with the exception text in red; results
                    // of requests already sent are not shown.
                    Log.Trace("ERROR : " + ex.Message);
                    Connecting_Host_Label.Visibility = System.Windows.Visibility.Hidden;
                    busyIcon.Visibility = System.Windows.Visibility.Hidden;
                    LoadCanvas((int)BootConfigurationWindowCanvasItems.BootConfigurationResultCanvas);
                    confirmationCanvas_Textblock_IsDefault.Visibility = System.Windows.Visibility.Collapsed;
                    confirmationCanvas_Textblock_Isnext.Visibility = System.Windows.Visibility.Collapsed;
                    confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                    return;
                }

                Log.Debug("'" + Command.BOOTCONFIG + "' Completed.");

                Connecting_Host_Label.Visibility = System.Windows.Visibility.Hidden;
                busyIcon.Visibility = System.Windows.Visibility.Hidden;


                // All three result lines start collapsed, and each one is shown only for a request
                // that was sent.
                LoadCanvas((int)BootConfigurationWindowCanvasItems.BootConfigurationResultCanvas);
                confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Collapsed;
                confirmationCanvas_Textblock_IsDefault.Visibility = System.Windows.Visibility.Collapsed;
                confirmationCanvas_Textblock_Isnext.Visibility = System.Windows.Visibility.Collapsed;
                // Each response is read in two steps: the outer object holds the error as a JSON
                // string, which is parsed again into a WinError. An ErrorCode above 0 shows the
                // failure text in red; 0 or less shows the success text in green.
                if (newBootOrder.Count() != 0)
                {
                    DeserializeRestError deserializeRestError = new DeserializeRestError();
                    DeserializeRestErrorStrings deserializeErrorStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                    deserializeRestError.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeErrorStrings.error, typeof(WinError));
                    if (deserializeRestError.error.ErrorCode > 0)
                    {
                        confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                        confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("bootConfiguration_BootOrderFailedResult_Label");
                    }

                    else
                    {
                        confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                        confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Green;
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("bootConfiguration_BootOrderSuccessfulResult_Label");
                    }
                }

                // Reads the SetDefault response, which every block sends whenever IsDefaultchanged
                // is set.
                if (IsDefaultchanged)
                {
                    DeserializeRestError deserializeRestError = new DeserializeRestError();
                    DeserializeRestErrorStrings deserializeErrorStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(Isdefaultresponse, typeof(DeserializeRestErrorStrings));
                    deserializeRestError.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeErrorStrings.error, typeof(WinError));
                    if (deserializeRestError.error.ErrorCode > 0)
                    {
                        confirmationCanvas_Textblock_IsDefault.Visibility = System.Windows.Visibility.Visible;
                        confirmationCanvas_Textblock_IsDefault.Foreground = System.Windows.Media.Brushes.Red;
                        confirmationCanvas_Textblock_IsDefault.Text = Global.rmLookup.GetString("bootConfiguration_IsDefaultFailedResult_Label");
                    }

                    else
                    {
                        confirmationCanvas_Textblock_IsDefault.Visibility = System.Windows.Visibility.Visible;
                        confirmationCanvas_Textblock_IsDefault.Foreground = System.Windows.Media.Brushes.Green;
                        confirmationCanvas_Textblock_IsDefault.Text = Global.rmLookup.GetString("bootConfiguration_IsDefaultSuccessfulResult_Label");
                    }
                }
                // Only Permanent and Single have result texts. When the requested value is Set or
                // Off, the next-use line stays collapsed whatever the response contains.
                if (IsNextchanged)
                {
                    DeserializeRestError deserializeRestError = new DeserializeRestError();
                    DeserializeRestErrorStrings deserializeErrorStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(Isnextresponse, typeof(DeserializeRestErrorStrings));
                    deserializeRestError.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeErrorStrings.error, typeof(WinError));
                    if (deserializeRestError.error.ErrorCode > 0)
                    {
                        if (ChangedNextConfiguration == (int)BootConfigNextValues.BootConfigNextPermanent)
                        {
                            confirmationCanvas_Textblock_Isnext.Visibility = System.Windows.Visibility.Visible;
                            confirmationCanvas_Textblock_Isnext.Foreground = System.Windows.Media.Brushes.Red;
                            confirmationCanvas_Textblock_Isnext.Text = Global.rmLookup.GetString("bootConfiguration_IsNextFailedResult_Label");
                        }
                        else if (ChangedNextConfiguration == (int)BootConfigNextValues.BootConfigNextSingle)
                        {
                            confirmationCanvas_Textblock_Isnext.Visibility = System.Windows.Visibility.Visible;
                            confirmationCanvas_Textblock_Isnext.Foreground = System.Windows.Media.Brushes.Red;
                            confirmationCanvas_Textblock_Isnext.Text = Global.rmLookup.GetString("bootConfiguration_IsNextSingleFailedResult_Label");
                        }
                    }
                    else
                    {
                        if (ChangedNextConfiguration == (int)BootConfigNextValues.BootConfigNextPermanent)
                        {
                            confirmationCanvas_Textblock_Isnext.Visibility = System.Windows.Visibility.Visible;
                            confirmationCanvas_Textblock_Isnext.Foreground = System.Windows.Media.Brushes.Green;
                            confirmationCanvas_Textblock_Isnext.Text = Global.rmLookup.GetString("bootConfiguration_IsNextSuccessfulResult_Label");
                        }
                        else if(ChangedNextConfiguration == (int)BootConfigNextValues.BootConfigNextSingle)
                        {
                            confirmationCanvas_Textblock_Isnext.Visibility = System.Windows.Visibility.Visible;
                            confirmationCanvas_Textblock_Isnext.Foreground = System.Windows.Media.Brushes.Green;
                            confirmationCanvas_Textblock_Isnext.Text = Global.rmLookup.GetString("bootConfiguration_IsNextSingleSuccessfulResult_Label");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If there's any change in the boot configuration window settings events,
        /// these settings will be discarded unless the user confirms OK for 
        /// the message box shown in the UI.
        /// </summary>
        /// <returns></returns>
        private MessageBoxResult  ShowMessage()
        {
            // Returns OK or Cancel; callers treat Cancel as keeping the pending changes.
            string message = "There are changes to Boot configuration. To discard the changes, click OK.";
            MessageBoxButton button = MessageBoxButton.OKCancel;
            MessageBoxImage icon = MessageBoxImage.Warning;
            MessageBoxResult result = MessageBox.Show(this, message, _MODULE_, button, icon);
            return result;
        }
        #endregion

        #region UI Events Handling

        /// <summary>
        /// Select the ElementName from Combobox: 
        /// Displays the corresponding boot configuration and boot order in the UI.
        /// 
        /// </summary>
        private void elementName_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A non-empty right list means a new boot order is pending, so the user is asked
            // before switching. Cancel restores the last index, and that restore raises this
            // handler again; the flag makes the second call only clear itself and return. Example:
            // the last index is 0, the user picks 1 and cancels; the flag is set and the index
            // goes back to 0. The handler runs again, clears the flag, and the lists stay as they
            // were.
            if (Rightlstbox.Items.Count > 0)

            {
                if (!comboboxSelectionchanged_EventHandeled)
                {
                    if(ShowMessage().Equals(MessageBoxResult.Cancel))
                    {
                        comboboxSelectionchanged_EventHandeled = true;
                        elementName_Combobox.SelectedIndex = combobox_LastSelectedIndex;
                        return;
                    }  
                    
                    // OK discards the pending order: the new index is remembered and the lists are
                    // rebuilt from the newly chosen instance.
                    combobox_LastSelectedIndex = elementName_Combobox.SelectedIndex;
                    comboboxSelectedItem_BootConfiguration();
                    return;
                }
                        comboboxSelectionchanged_EventHandeled = false;                
                return;
            }
            // With no pending order, the new selection is applied directly.
            combobox_LastSelectedIndex = elementName_Combobox.SelectedIndex;
            comboboxSelectedItem_BootConfiguration();
        }

        /// <summary>
        /// Copies the instance whose name equals the selected combobox text into the UI, then runs
        /// validation so Next matches the fresh, unchanged state. With duplicate names, the first
        /// matching instance wins because of the break.
        /// </summary>
        private void comboboxSelectedItem_BootConfiguration()
        {
            Rightlstbox.Items.Clear();
            // If the box was checked, unchecking it raises its Unchecked handler, which hides the
            // move buttons and the right list and disables Next.
            this.bootOrder_Checkbox.IsChecked = false;
            string elementname = elementName_Combobox.SelectedItem.ToString();
            for (int i = 0; i < bootConfigurationResponse_List.Count; i++)
            {
                BootConfigEmumerate Itemselected = bootConfigurationResponse_List.ElementAt(i);
                if (Itemselected.BootConfigName.Equals(elementname))
                {
                    string bootConfig_Text;
                    // The lookup gives null for BootConfigNextOff, which has no dictionary entry,
                    // and for any value before the dictionary is filled. In both cases the
                    // selection and the text are cleared.
                    bootConfig_Dictionary.TryGetValue(Itemselected.BootConfigIsNext, out bootConfig_Text);
                    if (bootConfig_Text != null)
                    {
                        bootConfig_Selection_Combobox.SelectedItem = bootConfig_Text;
                        bootConfig_Textblock.Text = bootConfig_Text + ".";
                    }
                    else
                    {
                        bootConfig_Selection_Combobox.SelectedItem = null;
                        bootConfig_Textblock.Text = String.Empty;
                    }
                    // Refilled in place because this list object is bound as
                    // Leftlstbox.ItemsSource; a List gives the listbox no change notice, so the
                    // Refresh call below makes it show the new devices.
                    listboxItems.Clear();
                    foreach (string str in Itemselected.BootDevices)
                    {
                        listboxItems.Add(str);
                    }
                    // Changing IsChecked here and below also raises the controls' Checked or
                    // Unchecked events. The validation call at the end runs once all controls
                    // match the instance.
                    if (Itemselected.BootConfigIsDefault)
                    {
                        IsDefault.IsChecked = true;
                    }
                    else
                        IsDefault.IsChecked = false;

                    if (Itemselected.BootConfigIsCurrent)
                    {
                        IsCurrent_label.Text = "Yes";
                        bootConfiguration_Status.Text = "This boot configuration was used during last boot.";
                    }
                    else
                    {
                        IsCurrent_label.Text = "No";
                        bootConfiguration_Status.Text = "This boot configuration was not used during last boot.";
                    }
                    // Both next-use buttons are enabled first. Off then unchecks and disables
                    // both, and this disabled pair is how ApplyBootOrder and
                    // ValidateConfigurationSettings recognise Off. The other values only set which
                    // button is checked.
                    IsNext.IsEnabled = true;
                    IsNextSingle.IsEnabled = true;
                    if (Itemselected.BootConfigIsNext == (int)BootConfigNextValues.BootConfigNextOff)
                    {
                        IsNext.IsChecked = false;
                        IsNextSingle.IsChecked = false;
                        IsNext.IsEnabled = false;
                        IsNextSingle.IsEnabled = false;
                    }
                    else if (Itemselected.BootConfigIsNext == (int)BootConfigNextValues.BootConfigNextPermanent)
                    {
                        IsNext.IsChecked = true;
                        IsNextSingle.IsChecked = false;
                    }
                    else if (Itemselected.BootConfigIsNext == (int)BootConfigNextValues.BootConfigNextSet)
                    {
                        IsNext.IsChecked = false;
                        IsNextSingle.IsChecked = false;
                    }
                    else if (Itemselected.BootConfigIsNext == (int)BootConfigNextValues.BootConfigNextSingle)
                    {
                        IsNext.IsChecked = false;
                        IsNextSingle.IsChecked = true;
                    }
                    // Rebinding and refreshing here shows the devices of the instance just
                    // selected, in the order the host reported them.
                    Leftlstbox.ItemsSource = listboxItems;
                    Leftlstbox.Items.Refresh();
                    break;
                }
            }
            ValidateConfigurationSettings();
        }


        /// <summary>
        /// Aborts the http request and closes the boot configuration window with out applying any changes.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Aborts a request that is still pending before the window closes.
            if (httprequest != null)
                httprequest.Abort();
            Close();

            // Detaches and stops the accent color timer so its handler no longer runs for this
            // window.
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            bootConfigurationGroupbox_Grid.Children.Clear();  
            Log.Trace("DASH Boot window closed");
        }

        /// <summary>
        /// Boot configuration window back button:
        /// From boot configuration result window, takes the user back to boot configuration main window.
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e)
        {
            // Showing the configuration canvas disables Close, so Close is turned back on here.
            // Next stays disabled until a move or a validation enables it.
            LoadCanvas((int)BootConfigurationWindowCanvasItems.BootConfigurationCanvas);
            close.IsEnabled = true;
        }

        /// <summary>
        /// Boot configuration next button: applies the selected settings.
        /// </summary>
        private void next_Click(object sender, RoutedEventArgs e)
        {
            ApplyBootOrder();
        }

        /// <summary>
        /// Boot configuration close button. 
        /// closes the boot configuration window but doesn't apply any of the user settings.
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without sending anything, then detaches and stops the accent color timer.
            Close();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            bootConfigurationGroupbox_Grid.Children.Clear();                                                                // colortheme change
            Log.Trace("DASH Boot window closed");
        }

        /// <summary>
        /// Waits for the request sent to the host when the boot configuration window was created.
        /// Informs the user about the host connection and gets the information of 
        /// the hosts to be populated in the comboboxes.
        /// 
        /// Populates the comboboxes based on the host response.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Trace("DASH Boot window opened");
                Fetching_bootConfiguration_Label.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Visible;
                bootConfiguration_Groupbox.Visibility = Visibility.Hidden;
                // Awaits the Enumerate task started in the constructor; until it completes, only
                // the fetching label and the busy icon are visible.
                string response = await response_Async;
                bootConfiguration_Groupbox.Visibility = Visibility.Visible;
                Fetching_bootConfiguration_Label.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;

                Log.Debug("'" + Command.BOOTCONFIG + "' Completed.");
                // Parsing takes two steps: the outer object holds each instance and the error as
                // JSON strings, and each string is parsed again into its own type. A missing
                // instance array leaves an empty list, which goes to the no-instances branch
                // below.
                DeserializeRestErrorBootConfig deserializeRestError = new DeserializeRestErrorBootConfig();
                DeserializeRestErrorBootConfigList deserializeErrorStrings =
                    (DeserializeRestErrorBootConfigList)JSONDoubleSerializable.ReadToObject(response,
                        typeof(DeserializeRestErrorBootConfigList));
                deserializeRestError.boot_config_instances = new List<BootConfigEmumerate>();
                if (deserializeErrorStrings.boot_config_instances != null)
                    foreach (string bootconfig in deserializeErrorStrings.boot_config_instances)
                        deserializeRestError.boot_config_instances.Add((BootConfigEmumerate)JSONDoubleSerializable
                            .ReadToObject(bootconfig, typeof(BootConfigEmumerate)));
                deserializeRestError.error = (WinError)JSONDoubleSerializable
                    .ReadToObject(deserializeErrorStrings.error, typeof(WinError));
                try
                {
                    // A host-side error is thrown as a HostException. It is shown in red on the
                    // confirmation canvas, and only Close is left usable.
                    Global.CheckForHostErrorRest(deserializeRestError.error);
                }
                catch (HostException hex)
                {
                    this.bootConfiguration_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = hex.Message;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    close.IsEnabled = true;

                    return;
                }
                // Close is enabled only here, after a response without host error, because the
                // configuration canvas disabled it.
                close.IsEnabled = true;
                if (deserializeRestError.boot_config_instances != null && deserializeRestError.boot_config_instances.Count > 0)
                {
                    for (int i = 0; i < deserializeRestError.boot_config_instances.Count; i++)
                    {
                        // One instance that failed to parse stops the whole display: the groupbox
                        // is hidden, the no-instances text is shown, and Next stays disabled.
                        if (deserializeRestError.boot_config_instances[i] == null)
                        {
                            Log.Trace("Boot configuration data found in the resposnse is not valid.");
                            this.bootConfiguration_Groupbox.Visibility = Visibility.Hidden;
                            confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                            confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("bootConfiguration_NoBootInstances");
                            confirmation_canvas.Visibility = Visibility.Visible;
                            next.IsEnabled = false;

                            return;
                        }
                        // Advanced mode shows the editable next-use combobox and the status text;
                        // otherwise a textblock shows the same value as text. Every pass of the
                        // loop applies the same settings.
                        if (Global.BOOT_CONFIG_ADVANCED)
                        {
                            bootConfig_Selection_Combobox.IsEnabled = true;
                            bootConfiguration_Status.Visibility = System.Windows.Visibility.Visible;
                            bootConfig_Selection_Combobox.Visibility = System.Windows.Visibility.Visible;
                            bootConfig_Textblock.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            bootConfig_Selection_Combobox.IsEnabled = false;
                            bootConfiguration_Status.Visibility = System.Windows.Visibility.Collapsed;
                            bootConfig_Selection_Combobox.Visibility = System.Windows.Visibility.Collapsed;

                            bootConfig_Textblock.Visibility = System.Windows.Visibility.Visible;
                        }
                        // Instances and combobox items are added in the same order, so a combobox
                        // index equals the instance number that the send methods transmit.
                        bootConfigurationResponse_List.Add(deserializeRestError.boot_config_instances[i]);
                        elementName_Combobox.Items.Add(deserializeRestError.boot_config_instances[i].BootConfigName);
                    }

                    // Selecting the first element raises SelectionChanged, which fills the lists
                    // and checkboxes from the first instance.
                    elementName_Combobox.SelectedIndex = 0;

                    
                }
                else
                {
                    // An empty instance list shows the no-instances text and leaves only Close
                    // usable.
                    Log.Trace("No boot configuration data found in the response");
                    this.bootConfiguration_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("bootConfiguration_NoBootInstances");
                    confirmation_canvas.Visibility = Visibility.Visible;


                    next.IsEnabled = false;
                    return;
                }
                Log.Trace("DASH Boot window loading completed");
            }
            catch (Exception ex)
            {
                // Any failure while loading or parsing shows the exception text and leaves only
                // Close usable.
                busyIcon.Visibility = Visibility.Hidden;
                bootConfiguration_Groupbox.Visibility = System.Windows.Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                confirmation_canvas.Visibility = Visibility.Visible;

                next.IsEnabled = false;
                close.IsEnabled = true;
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        private void bootOrder_Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            // Only reveals the move buttons and the right list; Next keeps its state until a
            // device is moved.
            this.moveButton_Grid.Visibility = Visibility.Visible;
            rightListbox_Grid.Visibility = Visibility.Visible;

        }

        private void bootOrder_Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking drops any pending new order and disables Next, even when a default or
            // next-use change is pending; the next validation call turns Next back on in that
            // case.
            next.IsEnabled = false;
            Rightlstbox.Items.Clear();
            this.moveButton_Grid.Visibility = Visibility.Hidden;
            rightListbox_Grid.Visibility = Visibility.Hidden;

        }

        private void moveRight_Button_Click(object sender, RoutedEventArgs e)
        {

            // Copies the selected device to the end of the right list and ignores a device that is
            // already there, compared by text. The right list therefore holds each device at most
            // once, in the order the user picked them.
            bool itemalreadyexists = false;
            if (Leftlstbox.SelectedItem == null)
                return;
            string item = Leftlstbox.SelectedItem.ToString();
            for (int i = 0; i < Rightlstbox.Items.Count; i++)
            {
                if (Rightlstbox.Items.GetItemAt(i).ToString().Equals(item.ToString()))
                {
                    itemalreadyexists = true;
                    break;
                }
            }
            if (!itemalreadyexists)
            {
                Rightlstbox.Items.Add(item.ToString());
                // Next is enabled for each added device, and the validation that follows keeps it
                // on because the right list is no longer empty.
                if (!next.IsEnabled)
                {
                    next.IsEnabled = true;
                }
                ValidateConfigurationSettings();
            }
        }

        private void moveLeft_Button_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection. Removing the last device disables Next, but the
            // validation call afterwards turns it back on while a default or next-use change is
            // still pending.
            if (Rightlstbox.SelectedItem == null)
                return;
            Rightlstbox.Items.Remove(Rightlstbox.SelectedItem);
            if (Rightlstbox.Items.Count > 0)
            {
                next.IsEnabled = true;
            }
            else
            {
                next.IsEnabled = false;
            }
            ValidateConfigurationSettings();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens the boot help topic. Return applies only when Next is enabled and the right
            // list is not empty, so a change to the default flag or next-use value alone is
            // applied only through the Next button.
            if (e.Key == Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Boot, "#boot");
            }
            else if (e.Key == Key.Return)
            {
                if (next.IsEnabled == true)
                {
                    if (Rightlstbox.Items.Count > 0)
                    {
                        ApplyBootOrder();
                    }
                }
            }

        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Boot, "#boot");
        }

        private void bootConfig_Selection_Combobox_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the dictionary and the combobox source only once; the Count check keeps a
            // second Loaded event from adding the same keys again, which Dictionary.Add would
            // reject with an exception.
            if (bootConfig_Dictionary.Count == 0)
            {
                bootConfig_Dictionary.Add((int)BootConfigNextValues.BootConfigNextPermanent, Global.rmLookup.GetString("Will_Be_UsedNext"));
                bootConfig_Dictionary.Add((int)BootConfigNextValues.BootConfigNextSet, Global.rmLookup.GetString("Will_Notbe_UsedNext"));
                bootConfig_Dictionary.Add((int)BootConfigNextValues.BootConfigNextSingle, Global.rmLookup.GetString("Will_Onlybe_UsedNext"));
                bootConfig_Selection_Combobox.ItemsSource = bootConfig_Dictionary.Values;
            }

        }

        private void bootConfigurationWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Keeps the window above others while the user works in it; the Deactivated handler
            // clears this again.
            Topmost = true;
        }

        private void bootConfigurationWindow_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }
        private void bootConfigurationWindow_Closed(object sender, EventArgs e)
        {
            windowRunning = false;
        }
        private void DefaultConfiguration_Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            ValidateConfigurationSettings();
        }

        private void DefaultConfiguration_Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            ValidateConfigurationSettings();
        }

        private void CurrentConfiguration_Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            ValidateConfigurationSettings();
        }

        private void CurrentConfiguration_Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            ValidateConfigurationSettings();
        }

        /// <summary>
        /// Compares the UI with the selected instance, sets IsDefaultchanged and IsNextchanged, and
        /// decides whether Next is enabled. A changed default flag or next-use value always enables
        /// Next. With neither changed, Next is enabled only when the right list holds a new order.
        /// Example: the instance is not default and the user checks IsDefault; IsDefaultchanged
        /// becomes true and Next is enabled even with an empty right list.
        /// </summary>
        private void ValidateConfigurationSettings()
        {
            // Both flags are reset first, so they stay false when no instance matches the selected
            // name.
            IsDefaultchanged = false;
            IsNextchanged = false;
            string elementname = elementName_Combobox.SelectedItem.ToString();
            for (int i = 0; i < bootConfigurationResponse_List.Count; i++)
            {
                BootConfigEmumerate Itemselected = bootConfigurationResponse_List.ElementAt(i);
                if (Itemselected.BootConfigName.Equals(elementname))
                {
                    bool IsDefaultChecked = (bool)IsDefault.IsChecked == true ? true : false;
                    // The current state is read back from the label text, which
                    // comboboxSelectedItem_BootConfiguration sets to "Yes" or "No" from the same
                    // instance.
                    bool IsCurrentChecked = IsCurrent_label.Text.Trim() == "Yes" ? true : false;
                    // Same radio-button mapping as in ApplyBootOrder; if both buttons are checked,
                    // the value stays 0.
                    int ChangedNextConfiguration = 0;
                    if (!IsNext.IsEnabled && !IsNextSingle.IsEnabled)
                        ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextOff;

                    // Only IsNext is checked
                    else if ((bool)IsNext.IsChecked == true && (bool)IsNextSingle.IsChecked == false)
                        ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextPermanent; // Will Be Used Next

                    // Only IsNextSingle is CHecked
                    else if ((bool)IsNext.IsChecked == false && (bool)IsNextSingle.IsChecked == true)
                        ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextSingle; // Will Only Be Used Next

                    else if ((bool)IsNext.IsChecked == false && (bool)IsNextSingle.IsChecked == false)
                        ChangedNextConfiguration = (int)BootConfigNextValues.BootConfigNextSet; // Will Not Be Used Next

                    // With the default flag unchanged but a different current state, Next is
                    // enabled while IsNextchanged stays false.
                    if (Itemselected.BootConfigIsDefault == IsDefaultChecked)
                    {
                        IsDefaultchanged = false;
                        if (Itemselected.BootConfigIsCurrent == IsCurrentChecked)
                        {
                            if (Itemselected.BootConfigIsNext == ChangedNextConfiguration)
                            {
                                IsNextchanged = false;
                                if (Rightlstbox.Items.Count > 0)
                                {
                                    next.IsEnabled = true;
                                }
                                else
                                    next.IsEnabled = false;
                            }
                            else
                            {
                                IsNextchanged = true;
                                next.IsEnabled = true;
                            }
                        }
                        else
                            next.IsEnabled = true;
                    }
                    else
                    {
                        // The next-use value is compared separately here, so a default change and
                        // a next-use change can both be sent in one apply.
                        IsDefaultchanged = true;
                        next.IsEnabled = true;
                        if (Itemselected.BootConfigIsNext != ChangedNextConfiguration)
                        {
                            IsNextchanged = true;
                        }
                        else
                            IsNextchanged = false;
                    }
                }
            }
        }

        private void NextSingleConfiguration_Radiobutton_Checked(object sender, RoutedEventArgs e)
        {
            ValidateConfigurationSettings();
        }

        private void NextSingleConfiguration_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            IsNextSingle.IsChecked = false;
            ValidateConfigurationSettings();
        }

        private void IsNext_Checked(object sender, RoutedEventArgs e)
        {
            // Checked is raised before Click for the same mouse click, so this flag tells
            // IsNext_Click that the click has just checked the button.
            NextRadiobuttonchecked = true;
            ValidateConfigurationSettings();
        }

        /// <summary>
        /// Lets the radio button toggle. A click that has just checked it only clears the flag,
        /// while a click on a button that was already checked raises no Checked event and unchecks
        /// it. Example: IsNext is checked and the user clicks it again; the flag is false,
        /// IsChecked becomes false, and validation sees neither button checked, which maps to Set.
        /// </summary>
        private void IsNext_Click(object sender, RoutedEventArgs e)
        {
            if (NextRadiobuttonchecked)
            {
                NextRadiobuttonchecked = false;
                e.Handled = true;
                return;
            }
            else
            {
                if ((bool)IsNext.IsChecked == true)
                {
                    IsNext.IsChecked = false;
                }
            }
            ValidateConfigurationSettings();
        }

        private void IsNextSingle_Checked(object sender, RoutedEventArgs e)
        {
            // Same role as in IsNext_Checked: tells IsNextSingle_Click that this click has just
            // checked the button.
            NextSingleRadiobuttonchecked = true;
            ValidateConfigurationSettings();
        }

        /// <summary>
        /// Same toggle pattern as IsNext_Click, applied to IsNextSingle.
        /// </summary>
        private void IsNextSingle_Click(object sender, RoutedEventArgs e)
        {
            if (NextSingleRadiobuttonchecked)
            {
                NextSingleRadiobuttonchecked = false;
                e.Handled = true;
                return;
            }
            else
            {
                if ((bool)IsNextSingle.IsChecked == true)
                {
                    IsNextSingle.IsChecked = false;
                }
            }
            ValidateConfigurationSettings();
        }
        /// <summary>
        /// Accent color timer, created in the constructor and stopped and detached when the window
        /// closes.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Runs for each way the window closes, including the title-bar button, so the timer is
        /// always detached and stopped here.
        /// </summary>
        private void BootConfigurationWindow_Closing(object sender, CancelEventArgs e)
        {
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            bootConfigurationGroupbox_Grid.Children.Clear();                                                                // colortheme change
            Log.Trace("DASH Boot window closed");
        }
    }
    #endregion
}
