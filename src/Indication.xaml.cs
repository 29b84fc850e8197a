/*
 * Window that lets the user choose which alert filters a target is subscribed to and whether
 * alerts are sent over HTTP or HTTPS. The constructor starts an Enumerate request and keeps its
 * task in response_Async. Window_Loaded awaits that task, fills the left list with every available
 * filter and the right list with the subscribed ones, and ticks the matching scheme checkbox. The
 * move buttons change only rightListItems, and ApplyAlertNotification sends that list back with an
 * UpdateHTTP or UpdateHTTPS action, replacing response_Async. LoadCanvas switches between the
 * editing group box and the result canvas, and a DispatcherTimer keeps the background brushes
 * matched to the system window colour until the window closes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for Indication.xaml
    /// </summary>
    public partial class Indication : Window
    {
        /// <summary>
        /// Target sent with every indication request; its name also appears in the window title.
        /// </summary>
        private int targetID;
        private string targetName;

        /// <summary>
        /// Item sources for the two list boxes. They are plain lists and do not notify the UI, so
        /// every change is followed by an Items.Refresh call.
        /// </summary>
        private List<LeftListItems> leftListItems = new List<LeftListItems>();
        private List<RightListItems> rightListItems = new List<RightListItems>();

        /// <summary>
        /// Task of the most recent indication request: the Enumerate request from the constructor,
        /// or later the update sent by ApplyAlertNotification.
        /// </summary>
        private Task<string> response_Async;
        /// <summary>
        /// Localized module title, used in the window title and as the caption of error message
        /// boxes.
        /// </summary>
        private string _MODULE_;

        System.Windows.Threading.DispatcherTimer dispatcherTimer;
        private Boolean windowRunning = true;

        /// <summary>
        /// Last HttpWebRequest built by SendIndicationCommand, kept so cancel_Click can abort it.
        /// </summary>
        private HttpWebRequest httprequest;

        /// <summary>
        /// Text of the colour that getaccentcolor last applied. Each tick compares against it, so
        /// the brushes are only reassigned when the system glass colour changes.
        /// </summary>
        string appliedColor = String.Empty;

        /// <summary>
        /// Private, so other code must create the window through the constructor that takes a
        /// target.
        /// </summary>
        private Indication()
        {
            
        }

        public Indication(int TargetID, string TargetName)
        {
            this.targetID = TargetID;
            this.targetName = TargetName;
            // Started before InitializeComponent so the enumerate request runs while the window is
            // being built. Window_Loaded awaits this task and does not send a request of its own.
            this.response_Async = SendIndicationCommand(IndicationRequest.Indication_Action.Enumerate, null, this.targetID);
            InitializeComponent();
            getResourceStrings();
            // Opens on the task page with back, apply and close all disabled; Window_Loaded
            // enables close once the response has been checked.
            LoadCanvas(0);

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(getaccentcolor);
            // The interval is Global.ActivityLogRefresh seconds, so the first colour update
            // happens one interval after construction, not immediately.
            dispatcherTimer.Interval = new System.TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Timer handler. It casts the glass brush to SolidColorBrush to read its colour, then
        /// gives the grid and both move buttons the same brush.
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)System.Windows.SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)System.Windows.SystemParameters.WindowGlassBrush).Color.ToString();
                indication_Grid.Background = System.Windows.SystemParameters.WindowGlassBrush;
                moveRight_Button.Background = System.Windows.SystemParameters.WindowGlassBrush;
                moveLeft_Button.Background = System.Windows.SystemParameters.WindowGlassBrush;
            }
        }

        /// <summary>
        /// Sets the title as module name plus the target name in brackets, and fills the captions
        /// from the resource lookup. The two checkbox captions set here are replaced with
        /// port-bearing texts once loading succeeds.
        /// </summary>
        private void getResourceStrings()
        {
            _MODULE_ = Global.rmLookup.GetString("Title_Alerts");
            this.Title = _MODULE_ + " [" + targetName + "]";

            indication_TaskListboxItem.Content = Global.rmLookup.GetString("alerts_TaskListboxItem");
            indication_ResultListboxItem.Content = Global.rmLookup.GetString("alerts_ResultListboxItem");
            Fetching_indication_Label.Content = Global.rmLookup.GetString("alerts_Fetching_bootConfiguration_Label");
            Connecting_Host_Label.Content = Global.rmLookup.GetString("alerts_Connecting_Host_Label");
            GroupboxHeader.Text = Global.rmLookup.GetString("alerts_GroupboxHeader");
            alertport_GroupboxHeader_Label.Text = Global.rmLookup.GetString("alertport_GroupboxHeader_Label");
            https_checkbox.Content = Global.rmLookup.GetString("settings_https_checkbox");
            http_checkbox.Content = Global.rmLookup.GetString("settings_http_checkbox");
            filterCollection_Label.Content = Global.rmLookup.GetString("alerts_filterCollection_Label");
            subscribedFilter_Label.Content = Global.rmLookup.GetString("alerts_subscribedFilter_Label");
            close.Content = Global.rmLookup.GetString("close");
            apply.Content = Global.rmLookup.GetString("apply");
            back.Content = Global.rmLookup.GetString("back");
            help.Content = Global.rmLookup.GetString("help");
        }

        /// <summary>
        /// Index 0 shows the editing group box with the task item highlighted and back, apply and
        /// close disabled. Index 1 shows the result canvas with the result item highlighted, back
        /// and close enabled and apply disabled. Any other index changes nothing.
        /// </summary>
        private void LoadCanvas(int canvasIndex)
        {
            if (canvasIndex == 0)
            {
                confirmation_canvas.Visibility = Visibility.Hidden;
                back.IsEnabled = false;
                apply.IsEnabled = false;
                close.IsEnabled = false;
                indication_Groupbox.Visibility = Visibility.Visible;
                indication_TaskListboxItem.Background = Brushes.DarkGray;
                indication_ResultListboxItem.Background = Brushes.Transparent;
            }
            if (canvasIndex == 1)
            {
                confirmation_canvas.Visibility = Visibility.Visible;
                back.IsEnabled = true;
                close.IsEnabled = true;
                apply.IsEnabled = false;
                indication_Groupbox.Visibility = Visibility.Hidden;
                indication_ResultListboxItem.Background = Brushes.DarkGray;
                indication_TaskListboxItem.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Sends one indication command for the target and returns the raw response text. Callers
        /// parse it themselves. filterList is null for Enumerate and holds the right-hand filters
        /// for updates.
        /// </summary>
        private async Task<string> SendIndicationCommand(IndicationRequest.Indication_Action indicationAction, string[] filterList, int targetID)
        {
            String request = null;
            String cmd = Command.INDICATION;
            Session s = new Session();
            // The session JSON comes from an awaited global task, and only its UniqueID is copied
            // into the request.
            JsonSerializable<Session>.Deserialize(ref s, await Global.SESSIONIDJSON);
            // The nested initializers have no new, so they set properties on the session and
            // indication_req objects that SerializeAlertRequest already holds rather than creating
            // new ones.
            SerializeAlertRequest alertRequest = new SerializeAlertRequest()
                                        {
                                            session = {UniqueID = s.UniqueID},
                                            indication_req =
                                                {
                                                    TargetID = targetID,
                                                    IndicationAction = indicationAction,
                                                    FilterList = filterList,
                                                }
                                         };
            JsonSerializable<SerializeAlertRequest>.Serialize(alertRequest, ref request);
            Log.Debug("Sending '" + cmd + "'");
            // Stored in the field before sending, so a cancel click while the request is pending
            // aborts this request.
            httprequest = Global.ConstructHttpRequest(cmd, request);
            string r = await Global.RestRequestAsync(httprequest);
            Log.Debug("'" + cmd + "' Completed");
            return r;
        }

        /// <summary>
        /// Awaits the enumerate task started in the constructor, checks the host error, and then
        /// fills both lists and the scheme checkbox. Any failure is shown on the result canvas, and
        /// close is enabled so the user can leave.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Trace("DASH Alert subcription window loading");
                indication_Groupbox.Visibility = Visibility.Hidden;
                Fetching_indication_Label.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Visible;
                
                //get the json response and pass to error detection before showing items in the window
                String r = await response_Async;
                busyIcon.Visibility = Visibility.Hidden;
                Fetching_indication_Label.Visibility = Visibility.Hidden;
                indication_Groupbox.Visibility = Visibility.Visible;

                DeserializeRestErrorIndication deserializedResponse = new DeserializeRestErrorIndication();
                // The response is parsed twice: first into a wrapper whose error and
                // indication_instance fields are JSON strings, then each string is parsed into its
                // own type.
                DeserializeRestErrorIndicationStrings deserializedResponseStrings = (DeserializeRestErrorIndicationStrings)JSONDoubleSerializable.ReadToObject(r, typeof(DeserializeRestErrorIndicationStrings));
                deserializedResponse.indication_instance = new IndicationEnumerate();

                deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
                // When the instance string is absent, the empty IndicationEnumerate created above
                // stays in place. This is why the check below also tests the string field.
                if (deserializedResponseStrings.indication_instance != null) deserializedResponse.indication_instance = (IndicationEnumerate)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.indication_instance, typeof(IndicationEnumerate));

                try //error checking goes here
                {
                    // Throws HostException when the reply carries a host error. The handler shows
                    // its message and returns before any list is filled.
                    Global.CheckForHostErrorRest(deserializedResponse.error);
                }
                catch(HostException ex)
                {
                    indication_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = ex.Message;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    return;
                }
                close.IsEnabled = true;

                // Places the right-move button near the middle of the list grid. For example, an
                // ActualHeight of 300 gives a top margin of 300 / 2 - 35 = 115.
                moveRight_Button.Margin = new Thickness(15, (leftListbox_Grid.ActualHeight / 2) - 35, 0, 0);
                moveLeft_Button.Margin = new Thickness(15, 25, 0, 0);

                // Shows the no-filters text when the reply had no indication data, and leaves
                // apply disabled.
                if (deserializedResponse.indication_instance == null || deserializedResponseStrings.indication_instance == null)
                {
                    Log.Trace("No indication data found in the resposnse");
                    indication_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("indication_NoFilters");
                    confirmation_canvas.Visibility = Visibility.Visible;
                    apply.IsEnabled = false;
                    return;
                }

                IndicationEnumerate indicationInstance = deserializedResponse.indication_instance;

                if (indicationInstance == null)
                {
                    Log.Trace("Indication data found in the resposnse is not valid");
                    indication_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red; 
                    confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("indication_NoFilters");
                    confirmation_canvas.Visibility = Visibility.Visible;
                    apply.IsEnabled = false;
                    return;
                }

                if (indicationInstance.FilterCollection != null)
                {
                    // Both arrays are sorted in place, so each list shows its filter names in
                    // sorted order before they are wrapped into list items.
                    Array.Sort(indicationInstance.FilterCollection);
                    for (int i = 0; i < indicationInstance.FilterCollection.Count(); i++)
                    {
                        LeftListItems listitem = new LeftListItems();
                        listitem.getselectedItem = indicationInstance.FilterCollection.ElementAt(i);
                        leftListItems.Add(listitem);
                    }
                }
                if (indicationInstance.FiltersSubscribed != null)
                {
                    Array.Sort(indicationInstance.FiltersSubscribed);
                    for (int i = 0; i < indicationInstance.FiltersSubscribed.Count(); i++)
                    {
                        RightListItems rlistitem = new RightListItems();
                        rlistitem.getselectedItem = indicationInstance.FiltersSubscribed.ElementAt(i);
                        rightListItems.Add(rlistitem);
                    }
                }
                // Only exact, case-sensitive "HTTP" or "HTTPS" ticks a box. Any other scheme
                // leaves both checkboxes unchecked.
                if (!String.IsNullOrEmpty(indicationInstance.Scheme))
                {
                    if (indicationInstance.Scheme =="HTTP")
                    {
                        this.http_checkbox.IsChecked = true;
                    }
                    else if(indicationInstance.Scheme =="HTTPS")
                    {
                        this.https_checkbox.IsChecked = true;
                    }
                }
                // Setting IsChecked above raises the Checked handlers, which enable apply, so
                // apply is disabled again here and stays off until the user makes a change.
                apply.IsEnabled = false;

                // The captions now include the connected alert ports from Global.
                https_checkbox.Content = Global.rmLookup.GetString("indication_https_checkbox") + " (" + Global.CONNTECTED_ALERTPORT_HTTPS + " preferred" + ")";
                http_checkbox.Content = Global.rmLookup.GetString("indication_http_checkbox") + " (" + Global.CONNTECTED_ALERTPORT.ToString() + ")";

                //populate the list boxes
                Leftlstbox.ItemsSource = leftListItems;
                // Bound after both lists are complete. Later changes to these lists reach the list
                // boxes only through Items.Refresh.
                Rightlstbox.ItemsSource = rightListItems;
                Log.Trace("DASH Alert subcription window loading completed");
            }
            catch (Exception ex)
            {
                // Any other failure, including parse errors, resets the busy indicators and shows
                // the message on the result canvas, ending with a dot.
                busyIcon.Visibility = Visibility.Hidden;
                Fetching_indication_Label.Visibility = Visibility.Hidden;
                indication_Groupbox.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                confirmation_canvas.Visibility = Visibility.Visible;
                apply.IsEnabled = false;
                close.IsEnabled = true;
                Log.Trace("ERROR : " + ex.Message); 
            }
        }

        /// <summary>
        /// Aborts the request last built by SendIndicationCommand, if any, and then closes the
        /// window.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
           if (this.httprequest != null)
               this.httprequest.Abort();
            this.Close();
            // A fresh delegate still unsubscribes the handler, because delegate equality compares
            // target and method.
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Alert subcription window closed");
        }

        /// <summary>
        /// Returns to the editing page. Close is re-enabled because LoadCanvas(0) disables it.
        /// Apply stays disabled until the next edit.
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e)
        {
            LoadCanvas(0);
            close.IsEnabled = true;
        }
        private void close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Alert subcription window closed");
        }

        /// <summary>
        /// Copies the selected left filter into the right list. The left list always keeps every
        /// available filter, so moving a filter never removes it from the left.
        /// </summary>
        private void moveRight_Button_Click(object sender, RoutedEventArgs e)
        {
            bool isDuplicate = false;
            if (Leftlstbox.SelectedItem == null) return;
            string listItemToMove = (Leftlstbox.SelectedItem as LeftListItems).getselectedItem;
            
            for (int i = 0; i < Rightlstbox.Items.Count; i++)
            {
                // The duplicate test is a case-sensitive string comparison against the items the
                // right list box currently shows.
                if ((Rightlstbox.Items.GetItemAt(i) as RightListItems).getselectedItem.Equals(listItemToMove.ToString()))
                {
                    isDuplicate = true;
                    break;
                }
            }

            // Apply is enabled only when a filter was actually added; selecting a filter that is
            // already subscribed changes nothing.
            if (!isDuplicate)
            {
                RightListItems listItem = new RightListItems();
                listItem.getselectedItem = listItemToMove;
                rightListItems.Add(listItem);
                apply.IsEnabled = true;
            }
            // Refresh is needed because the bound lists do not raise change notifications.
            Rightlstbox.Items.Refresh();
            Leftlstbox.Items.Refresh();
        }

        /// <summary>
        /// Unsubscribes by removing the selected item from rightListItems only. The left list
        /// already holds every filter, so nothing is added back to it.
        /// </summary>
        private void moveLeft_Button_Click(object sender, RoutedEventArgs e)
        {
            if (Rightlstbox.SelectedItem == null) return;
            RightListItems listItem = (Rightlstbox.SelectedItem) as RightListItems;
            rightListItems.Remove(listItem);
            apply.IsEnabled = true;
            Rightlstbox.Items.Refresh();
            Leftlstbox.Items.Refresh();
        }

        private void apply_Click(object sender, RoutedEventArgs e)
        {
            ApplyAlertNotification();
        }
        /// <summary>
        /// Sends the current right-hand filters as the new subscription and then shows the result
        /// page. Enter and the apply button both use this path.
        /// </summary>
        private async void ApplyAlertNotification()
        {
            // Apply is disabled first, so neither Enter nor a click can start a second update
            // while this one is running.
            this.apply.IsEnabled = false;
            busyIcon.Visibility = Visibility.Visible;
            String cmd = Command.INDICATION;
            indication_Groupbox.Visibility = Visibility.Hidden;
            Connecting_Host_Label.Visibility = Visibility.Visible;
            // Filter names are sent in the order they appear in the right list.
            string[] itemsToAdd = new string[rightListItems.Count];
            for (int i = 0; i < rightListItems.Count; i++)
            {
                itemsToAdd[i] = rightListItems.ElementAt(i).getselectedItem;
            }
            

            // HTTPS checked gives UpdateHTTPS, otherwise HTTP checked gives UpdateHTTP, and when
            // neither is checked the update still uses UpdateHTTPS.
            if (https_checkbox.IsChecked == true)
            {
                this.response_Async = SendIndicationCommand(IndicationRequest.Indication_Action.UpdateHTTPS, itemsToAdd, this.targetID);
            }
            else if (http_checkbox.IsChecked == true)
            {
                this.response_Async = SendIndicationCommand(IndicationRequest.Indication_Action.UpdateHTTP, itemsToAdd, this.targetID);
            }
            else
            {
                this.response_Async = SendIndicationCommand(IndicationRequest.Indication_Action.UpdateHTTPS, itemsToAdd, this.targetID);
            }

            try
            {
                String r = await response_Async;
                Log.Debug("'" + cmd + "' Completed");

                Connecting_Host_Label.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
                // Shows the result canvas before parsing, so back and close are available whatever
                // the outcome.
                LoadCanvas(1);
                DeserializeRestError deserializedResponse = new DeserializeRestError();
                // Same two-step parse as in Window_Loaded, but only the error part of the reply is
                // read.
                DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(r, typeof(DeserializeRestErrorStrings));

                deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));

                try //error checking goes here
                {
                    Global.CheckForHostErrorRest(deserializedResponse.error);
                }
                catch(HostException ex)
                {
                    confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("alerts_FilterUpdateFailedResult_Label");
                    // The canvas always shows the failure label; the host message also appears in
                    // a message box only when ErrorCode is above zero.
                    if(ex.ErrorCode > 0)
                        System.Windows.MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                confirmationCanvas_Textblock.Foreground = Brushes.Green;
                confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("alerts_FilterUpdateSuccessfulResult_Label"); ;
            }
            catch (Exception ex)
            {
                // Request or parse failures, including an aborted request, also end on the result
                // canvas with the message in red.
                Connecting_Host_Label.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
                LoadCanvas(1);
                confirmationCanvas_Textblock.Foreground = Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                Log.Trace("ERROR : " + ex.Message);
            }
        }
        /// <summary>
        /// F1 opens the alerts subscription help topic. Return triggers an update only while apply
        /// is enabled.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_AlertsSubscriptionUnSubscription, "#alerts-subscription-un-subscription");
            }
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (apply.IsEnabled)
                    ApplyAlertNotification();
            }
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_AlertsSubscriptionUnSubscription, "#alerts-subscription-un-subscription");
        }
        /// <summary>
        /// The window stays on top from a mouse press until it is deactivated.
        /// </summary>
        private void indicationWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Topmost = true;
        }

        private void indicationWindow_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        private void indicationWindow_Closed(object sender, EventArgs e)
        {
            this.windowRunning = false;
        }

        /// <summary>
        /// Runs for every way the window closes, including the title bar, and stops the
        /// accent-colour timer.
        /// </summary>
        private void IndicationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Alert subcription window closed");
        }

        /// <summary>
        /// Ticking either scheme box enables apply; Window_Loaded disables it again after setting
        /// the loaded scheme.
        /// </summary>
        private void httpscheckbox_Checked(object sender, RoutedEventArgs e)
        {
            apply.IsEnabled = true;
        }

        private void httpcheckbox_Checked(object sender, RoutedEventArgs e)
        {
            apply.IsEnabled = true;
        }

        /// <summary>
        /// The Unchecked handlers do nothing, so unchecking a box by itself leaves apply unchanged.
        /// </summary>
        private void https_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void http_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Item type for the left list box. moveRight_Button_Click reads the selection with an as-cast
    /// to this type.
    /// </summary>
    public class LeftListItems
    {
        public string getselectedItem
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Item type for the right list box. Duplicate checks and removals depend on items being this
    /// type.
    /// </summary>
    public class RightListItems
    {
        public string getselectedItem
        {
            get;
            set;
        }
    }
}
