/*
 * A two-page wizard window that gathers a DASH discovery target, checks it, sends it to the
 * service as a JSON REST request and shows what comes back. The target can be one host name, one
 * IPv4 address, an IPv4 range or a directory domain. The Next button and the Enter key both run
 * StartDiscovery, which checks the selected mode, fills the shared discoveryReq and starts the
 * async dashDiscover before it switches to the result page. dashDiscover keeps the HTTP request in
 * a field so that Cancel can abort it, decodes the two-level JSON reply and fills the result
 * controls. A DispatcherTimer keeps the navigation strip in step with the system accent colour
 * until the window closes.
 */
using System;
using System.Windows;
using System.Net.NetworkInformation;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Net;
using System.IO.Compression;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Resources;
using System.Windows.Threading;


namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for Discovery.xaml
    /// </summary>
    public partial class Discovery : Window
    {

        /// <summary>
        /// Localized window title, also used as the caption of the large-range confirmation box in
        /// StartDiscovery.
        /// </summary>
        string _MODULE_ = Global.rmLookup.GetString("Title_DiscveryWindow");
        /// <summary>
        /// Page index: 0 is the criteria page and 1 is the result page. StartDiscovery raises it
        /// and back_Click lowers it, and LoadCanvas ignores any other value.
        /// </summary>
        int canvasIndex;
        /// <summary>
        /// One request object is reused across attempts, and each mode overwrites only its own
        /// fields, so values from an earlier mode stay in it.
        /// </summary>
        DASHDiscoveryRequest discoveryReq = new DASHDiscoveryRequest();
        /// <summary>
        /// The last request built by dashDiscover, kept here so that cancel_Click can abort a call
        /// that is still running.
        /// </summary>
        System.Net.HttpWebRequest httprequest;
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Holds the text built from the last accent colour applied. It starts empty, so the first
        /// timer tick always applies the brush.
        /// </summary>
        string appliedColor = string.Empty;
        public Discovery()
        {
            // InitializeComponent has to run first because getResourceStrings and LoadCanvas both
            // use the named XAML controls.
            InitializeComponent();
            Title = _MODULE_;
            getResourceStrings();
            canvasIndex = 0;
            // LoadCanvas(0) replaces the group box header that getResourceStrings just set with
            // the header for the criteria page.
            LoadCanvas(canvasIndex);
            ShowInTaskbar = false;
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(getaccentcolor);
            // The interval is Global.ActivityLogRefresh whole seconds, so a value of 5 means the
            // accent colour is checked every 5 seconds.
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Timer handler that builds a text key from the current window glass colour and sets the
        /// navigation grid background only when that key differs from the one last applied. Ticks
        /// with an unchanged theme therefore do nothing.
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {
            // Color.ToString gives #AARRGGBB, so a blue accent yields a key such as
            // "SystemParameters.WindowGlassBrush #FF0078D7".
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                this.navigationGrid.Background = SystemParameters.WindowGlassBrush;
            }
        }

        /// <summary>
        /// Fills every static label, radio button, tooltip and button caption from the resource
        /// manager Global.rmLookup by key, so a renamed key has to be renamed in the resources as
        /// well.
        /// </summary>
        private void getResourceStrings()
        {
            discovery_GroupboxHeader.Text = Global.rmLookup.GetString("discovery_Groupbox+Header");
            discovery_Listbox_DiscoveryCriteria.Content = Global.rmLookup.GetString("discovery_Listbox_DiscoveryCriteria");
            discovery_Listbox_Result.Content = Global.rmLookup.GetString("discovery_Listbox_Result");
            ip_host_radio.Content = Global.rmLookup.GetString("discovery_ip_host_radio");
            alert_IPHostname.Text = Global.rmLookup.GetString("discovery_alert_IPHostname");
            ip_only_radio.Content = Global.rmLookup.GetString("discovery_ip_only_radio");
            alert_IPonly.Text = Global.rmLookup.GetString("discovery_alert_IPonly");
            tcp_ipsubnet_radio.Content = Global.rmLookup.GetString("discovery_tcp_ipsubnet_radio");
            Start_IP_Address_Label.Content = Global.rmLookup.GetString("discovery_Start_IP_Address_Label");
            End_IP_Address_Label.Content = Global.rmLookup.GetString("discovery_End_IP_Address_Label");
            alert_start_IP.Text = Global.rmLookup.GetString("discovery_alert_start_IP");
            alert_invalid_ip_range.Content = Global.rmLookup.GetString("discovery_alert_invalid_ip_range");
            alert_end_IP.Text = Global.rmLookup.GetString("discovery_alert_end_IP");
            active_directory_radio.Content = Global.rmLookup.GetString("discovery_activ_directory_radio");
            IP_Range_Result_Textbox.Text = Global.rmLookup.GetString("discovery_IP_Range_Result_Textbox");
            Note.Text = Global.rmLookup.GetString("Note");
            Note_Description.Text = Global.rmLookup.GetString("Note_Description");
            Discovery_Port.Content = Global.rmLookup.GetString("discovery_Discovery_Port");
            DASH_Version.Content = Global.rmLookup.GetString("discovery_DASH_Version");
            Product_Vendor.Content = Global.rmLookup.GetString("discovery_Product_Vendor");
            Product_Version.Content = Global.rmLookup.GetString("discovery_Product_Version");
            Protocol_Version.Content = Global.rmLookup.GetString("discovery_Protocol_Version");
            Security_Profiles.Content = Global.rmLookup.GetString("discovery_Security_Profiles");
            DiscoveryStatus_Label.Content = Global.rmLookup.GetString("discovery_DiscoveryStatus_Label");
            DiscoveryStarted.Content = Global.rmLookup.GetString("discovery_DiscoveryStarted");
            ip_hostname_textbox_ToolTip.Content = Global.rmLookup.GetString("discovery_ip_hostname_textbox_ToolTip");
            ip_only_textbox_ToolTip.Content = Global.rmLookup.GetString("discovery_ip_only_textbox_ToolTip");
            start_ip_textbox_ToolTip.Content = Global.rmLookup.GetString("discovery_start_ip_textbox_ToolTip");
            end_ip_text_box_ToolTip.Content = Global.rmLookup.GetString("end_ip_text_box_ToolTip");
            help.Content = Global.rmLookup.GetString("help");
            back.Content = Global.rmLookup.GetString("back");
            next.Content = Global.rmLookup.GetString("next");
            finish.Content = Global.rmLookup.GetString("finish");
        }

        /// <summary>
        /// Shows one of the two canvases, sets which wizard buttons are enabled and highlights the
        /// matching entry in the left-hand list. The list must hold at least two ListBoxItem
        /// entries.
        /// </summary>
        private void LoadCanvas(int canvasIndex)
        {
            if (canvasIndex == 0)
            {
                task_canvas.Visibility = Visibility.Visible;
                confirmation_canvas.Visibility = Visibility.Hidden;
                // On the criteria page Back and Finish are off, and Next is the only way forward.
                back.IsEnabled = false;
                finish.IsEnabled = false;
                next.IsEnabled = true;
                help.IsEnabled = true;
                ListBoxItem task = (ListBoxItem)(this.discovery_Listbox).Items[0];
                discovery_GroupboxHeader.Text = Global.rmLookup.GetString("DiscoveryGroupboxTaskCanvas");
                // The item for the active page turns dark grey and the other item is reset, so
                // only one step looks selected.
                task.Background = Brushes.DarkGray;
                ((ListBoxItem)(this.discovery_Listbox).Items[1]).Background = Brushes.Transparent;
                FocusManager.SetFocusedElement(this, ip_hostname_textbox);
            }//For discovery canvas   

            else if(canvasIndex==1)
            {
                confirmation_canvas.Visibility = Visibility.Visible;
                task_canvas.Visibility = Visibility.Hidden;
                back.IsEnabled = true;
                // Next and Finish stay off on the result page. dashDiscover turns Finish and Back
                // on once the REST reply arrives.
                finish.IsEnabled = false;
                next.IsEnabled = false;
                help.IsEnabled = true;
                // Help stays enabled but cannot be clicked while the request runs. dashDiscover
                // restores IsHitTestVisible after the reply, and returning to page 0 does not
                // reset it.
                help.IsHitTestVisible = false;
                ListBoxItem result = (ListBoxItem)(this.discovery_Listbox).Items[1];
                discovery_GroupboxHeader.Text = Global.rmLookup.GetString("DiscoveryGroupboxResultCanvas");
                result.Background = Brushes.DarkGray;
                ((ListBoxItem)(this.discovery_Listbox).Items[0]).Background = Brushes.Transparent;

            }               
        }

        /// <summary>
        /// Closes the window and detaches the accent timer. The Closing handler does the same
        /// detaching and logging again.
        /// </summary>
        private void finish_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH discovery window closed");
        }

        /// <summary>
        /// Aborts the HTTP request of a discovery that is still running, if one was built, and then
        /// closes the window.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            //Cancel Discovery Request
            if (httprequest != null)
                httprequest.Abort();
            Close();
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH discovery window closed");
        }

        /// <summary>
        /// Runs the same path as pressing Enter on the criteria page (see Window_KeyDown).
        /// </summary>
        private void next_Click(object sender, RoutedEventArgs e)
        {
            StartDiscovery();
        }


        /// <summary>
        /// Checks the input of whichever radio button is selected. It marks a bad field with a red
        /// border and alert text and writes the mode's fields into discoveryReq. Only while
        /// validated stays true does it start dashDiscover and move to the result page. Any
        /// exception is logged and not shown to the user.
        /// </summary>
        private void StartDiscovery()
        {
            try
            {
                //For discovery canvas
                Boolean validated = true;
                // Host-name mode. The trimmed text is written back into the box, so the value
                // shown is the value sent.
                if (ip_host_radio.IsChecked == true)
                {
                    //IP address/Hostname Radio button: To perform Single Host discovery
                    ip_hostname_textbox.Text = ip_hostname_textbox.Text.Trim();
                    string ip_hostname = ip_hostname_textbox.Text.Trim();
                    // An empty box shows the generic host alert text instead of the invalid-name
                    // text used below.
                    if (!ip_hostname_textbox.Text.Equals(string.Empty))
                    { 
                        //if Hostname validation is passed
                        if (ValidateHostName(ip_hostname))
                        {                          
                            // The regex allows only ASCII letters, digits, dots and hyphens, so
                            // the byte count equals the character count.
                            byte[] hostnameBytes = Encoding.ASCII.GetBytes(ip_hostname);
                            if (!char.IsNumber(ip_hostname[0]))
                            {
                               
                                // 253 characters is the DNS limit for a full name in text form.
                                // For example, "srv-01.corp.local" is 17 bytes and passes.
                                if (hostnameBytes.Count() <= 253)
                                {                                    
                                    ip_hostname_textbox.BorderBrush = Brushes.Black;
                                    alert_IPHostname.Visibility = Visibility.Hidden;
                                    // Host names and single IPs both use the SingleHost type, and
                                    // the target goes in the SingleHost string.
                                    discoveryReq.DiscoveryType = DASHDiscoveryRequest.Discoverytype.SingleHost;
                                    discoveryReq.SingleHost = ip_hostname_textbox.Text;
                                    Log.Trace("Hostname Discovery on "+ ip_hostname_textbox.Text);                             
                                }
                                else
                                { 
                                    ip_hostname_textbox.BorderBrush = Brushes.Red;
                                    alert_IPHostname.Visibility = Visibility.Visible;
                                    alert_IPHostname.Text = Global.rmLookup.GetString("Discovery_Invalid_HostName"); 
                                    // Every failure path hides the result panel and status label
                                    // so that output from an earlier run is not shown next to the
                                    // error.
                                    IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                                    DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                                    validated = false;

                                }
                            }
                            else
                            {
                                ip_hostname_textbox.BorderBrush = Brushes.Red;
                                alert_IPHostname.Visibility = Visibility.Visible;
                                alert_IPHostname.Text = Global.rmLookup.GetString("Discovery_Invalid_HostName"); 
                                IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                                DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                                validated = false;
                            }
                                                                                        
                        }
                        //if Hostname validation fails
                        else
                        {
                            ip_hostname_textbox.BorderBrush = Brushes.Red;
                            alert_IPHostname.Visibility = Visibility.Visible;
                            alert_IPHostname.Text = Global.rmLookup.GetString("Discovery_Invalid_HostName");  
                            IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                            DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                            validated = false;
                        }
                    }
                    //if IP address/Hostname textbox is empty
                    else
                    {
                        ip_hostname_textbox.BorderBrush = Brushes.Red;
                        alert_IPHostname.Visibility = Visibility.Visible;
                        alert_IPHostname.Text = Global.rmLookup.GetString("discovery_alert_IPHostname"); 
                        IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                        DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                        validated = false;
                    }

                }
                else if (ip_only_radio.IsChecked == true)
                {
                    //IP address radio button: To perform Single IP address discovery
                    ip_only_textbox.Text = ip_only_textbox.Text.Trim();
                    // When the box is empty, the alert keeps whatever text it already has: the
                    // resource text at first, or "IPAddress_NotValid" after an earlier invalid
                    // attempt.
                    if (!ip_only_textbox.Text.Equals(string.Empty))
                    {
                        //IP address validation verification
                        if (IsValidIPAddress(ip_only_textbox.Text))
                        {
                            ip_only_textbox.BorderBrush = Brushes.Black;
                            alert_IPonly.Visibility = Visibility.Hidden;
                            discoveryReq.DiscoveryType = DASHDiscoveryRequest.Discoverytype.SingleHost;
                            discoveryReq.SingleHost = ip_only_textbox.Text;
                            Log.Trace("Single IP Discovery on  "+ ip_only_textbox.Text);
                        }
                        //Invalid IP address
                        else
                        {
                            ip_only_textbox.BorderBrush = Brushes.Red;
                            alert_IPonly.Text = Global.rmLookup.GetString("IPAddress_NotValid");
                            alert_IPonly.Visibility = Visibility.Visible;
                            IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                            DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                            validated = false;
                        }
                    }
                    //if IP only textbox is empty
                    else
                    {
                        ip_only_textbox.BorderBrush = Brushes.Red;
                        alert_IPonly.Visibility = Visibility.Visible;
                        IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                        DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                        validated = false;
                    }

                }
                else if (tcp_ipsubnet_radio.IsChecked == true)
                {
                    //IP Subnet Range textbox: To perform discovery based on IP Range (start IP-end IP)
                    //Both start ip and end ip should be completed
                    start_ip_textbox.BorderBrush = Brushes.Black;
                    // Borders and alerts are reset first so that each click judges both range
                    // fields afresh.
                    end_ip_text_box.BorderBrush = Brushes.Black;
                    alert_start_IP.Visibility = Visibility.Hidden;
                    alert_end_IP.Visibility = Visibility.Hidden;
                    alert_invalid_ip_range.Visibility = Visibility.Hidden;
                    start_ip_textbox.Text = start_ip_textbox.Text.Trim();
                    end_ip_text_box.Text = end_ip_text_box.Text.Trim();
                    // The start and end checks are separate if chains, so errors on both fields
                    // can show at the same time.
                    if (start_ip_textbox.Text.Equals(string.Empty))
                    {
                        alert_start_IP.Text = Global.rmLookup.GetString("discovery_alert_IPonly");
                        alert_start_IP.Visibility = Visibility.Visible;
                        start_ip_textbox.BorderBrush = Brushes.Red;
                        validated = false;
                    }
                    else if (!IsValidIPAddress(start_ip_textbox.Text))
                    {
                        alert_start_IP.Text = Global.rmLookup.GetString("discovery_alert_start_IP");
                        alert_start_IP.Visibility = Visibility.Visible;
                        start_ip_textbox.BorderBrush = Brushes.Red;
                        validated = false;
                    }
                    if (end_ip_text_box.Text.Equals(string.Empty))
                    {
                        alert_end_IP.Text = Global.rmLookup.GetString("discovery_alert_IPonly");
                        alert_end_IP.Visibility = Visibility.Visible;
                        end_ip_text_box.BorderBrush = Brushes.Red;
                        validated = false;
                    }
                    else if (!IsValidIPAddress(end_ip_text_box.Text))
                    {
                        alert_end_IP.Text = Global.rmLookup.GetString("discovery_alert_end_IP");
                        alert_end_IP.Visibility = Visibility.Visible;
                        end_ip_text_box.BorderBrush = Brushes.Red;
                        validated = false;
                    }
                    //validating IP Range
                    uint startip = GetIPBits(start_ip_textbox.Text);
                    uint endip = GetIPBits(end_ip_text_box.Text);
                    if ((validated) && (startip >= endip))
                    {
                        alert_invalid_ip_range.Visibility = Visibility.Visible;
                        alert_invalid_ip_range.BorderBrush = Brushes.Red;
                        validated = false;
                    }
                    else if (validated && (startip < endip))
                    {
                        long ipcount = (long)endip - (long)startip + 1;
                        if (ipcount > 100)
                        {
                            ipcount = (ipcount / 100) * 100;
                            string message = "More than " + ipcount.ToString() + " IP address selected for discovery. This task might take few minutes. Proceed?";
                            // Cancel is the default button. Choosing it leaves the user on the
                            // criteria page with no alert.
                            if (MessageBoxResult.Cancel == MessageBox.Show(this, message, _MODULE_, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel))
                            {
                                validated = false;
                            }
                        }

                    }
                    // The range fields and the IPRange type are written only after every range
                    // check and the confirmation have passed.
                    if (validated)
                    {
                        discoveryReq.DiscoveryType = DASHDiscoveryRequest.Discoverytype.IPRange;
                        discoveryReq.IPStartRange = start_ip_textbox.Text;
                        discoveryReq.IPEndRange = end_ip_text_box.Text;
                    }


                }
                else if (active_directory_radio.IsChecked == true)
                {
                    //Active_Directory textbox: To perfrom discovery on AD domain
                    discoveryReq.DiscoveryType = DASHDiscoveryRequest.Discoverytype.Domain;
                    // Domain mode has no input check. The combobox text, which can be empty, is
                    // sent as it is.
                    discoveryReq.DomainName = active_directory_combobox.Text;
                    IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                    DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                }

                //Initiate discovery               
                if (validated)
                {
                    // dashDiscover is async void, so it returns at its first unfinished await, and
                    // the lines below run while the request is still in progress.
                    dashDiscover();
                    IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                    DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                    //Show Request Sent Successfully message and Loading image in confirmation screen.
                    if (tcp_ipsubnet_radio.IsChecked == true)
                    {
                        IP_Range_Result.Visibility = Visibility.Visible;
                        Hostname_Result_Label.Visibility = Visibility.Hidden;

                    }
                    else if (active_directory_radio.IsChecked == true)
                    {
                        IP_Range_Result.Visibility = Visibility.Hidden;
                        Hostname_Result_Label.Visibility = Visibility.Visible;
                        Hostname_Result_Label.Text = Global.rmLookup.GetString("Domain_discovery");
                    }
                    else
                    {
                        IP_Range_Result.Visibility = Visibility.Hidden;
                        Hostname_Result_Label.Visibility = Visibility.Hidden;
                    }
                    //Loading Next Canvas for Result
                    canvasIndex++;
                    // LoadCanvas(1) turns Back on, which is why the next line turns it off again.
                    LoadCanvas(canvasIndex);
                    //Prevent going back when request is sent since we are not going to cancel the discovery.
                    back.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Log.Trace("Exception: " + ex.Message);
                Log.Debug(ex.StackTrace);
            }
            


        }

        private uint GetIPBits(string ipaddress)
        {
            byte[] address = IPAddress.Parse(ipaddress).GetAddressBytes();
            Array.Reverse(address);
            return BitConverter.ToUInt32(address, 0);
        }

        //To verify Hostname is well formed
        private bool ValidateHostName(string strToCheck)
        {
            // Dot-separated labels of letters, digits and hyphens, where each label starts and
            // ends with a letter or digit. "srv-01.corp" matches, while "-srv", "srv..corp", a
            // trailing dot and underscores do not.
            Regex objAlphaPattern = new Regex("^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\\-]*[a-zA-Z0-9])\\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\\-]*[A-Za-z0-9])$");
            return objAlphaPattern.IsMatch(strToCheck);

        }

        //To verify IP adress has correct synatx
        private bool IsValidIPAddress(string ip_address)
        {
            IPAddress res;

            if (ip_address.Contains('.'))
            {
                string[] item = ip_address.Split('.');
                if (item.Length == 4)
                {
                    for (int index = 0; index < 4; index++)
                    {
                        // A part such as "000" trims to "" and PadLeft brings it back to "0".
                        // Empty parts, as in "1..2.3", stay empty and fail TryParse.
                        if (item[index].Length > 1)
                            item[index] = item[index].TrimStart('0').PadLeft(1, '0');
                    }

                    ip_address = String.Join(".", item);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            if (!System.Net.IPAddress.TryParse(ip_address, out res))
            {
                return false;
            }
            else
            {
                return true;
            }
        }



        /// <summary>
        /// Sends the prepared discoveryReq and shows the reply. It shows the busy state, reads the
        /// session id, serializes the request, builds and stores the HTTP request, and awaits the
        /// REST reply. It then decodes a two-level JSON reply and fills the result controls for the
        /// mode. The finally block restores the group box and hides the busy indicators on every
        /// exit, including the early returns.
        /// </summary>
        private async void dashDiscover()
        {
            try
            {
                busyIcon.Visibility = Visibility.Visible;
                DiscoveryStarted.Visibility = Visibility.Visible;
                // The criteria/result group box is hidden while the busy icon and "started" text
                // are shown.
                this.discovery_Groupbox.Visibility = Visibility.Hidden;
                Log.Trace("DASH discovery started");
                SerializeDiscoveryRequest discoveryRequest = new SerializeDiscoveryRequest();
                string request = null;

                Session session = new Session();
                // The session JSON is awaited and decoded so its UniqueID can go into the outgoing
                // request.
                string json_session = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref session, json_session);
                discoveryRequest.session.UniqueID = session.UniqueID;
                discoveryRequest.disocvery_req = discoveryReq;
                JsonSerializable<SerializeDiscoveryRequest>.Serialize(discoveryRequest, ref request);
                // Stored in the field before the await so that cancel_Click can abort it while the
                // reply is pending.
                httprequest=Global.ConstructHttpRequest(Command.DASHDISCOVER, request);
                string rest_response = await Global.RestRequestAsync(httprequest);
                // If the REST call throws, these lines are skipped, so Back and Finish stay off
                // and Help stays unclickable. The user then has only Cancel or closing the window.
                back.IsEnabled = true;
                finish.IsEnabled = true;
                help.IsHitTestVisible = true;
                DeserializeRestErrorDiscoveryResponse rest_result = new DeserializeRestErrorDiscoveryResponse();
                // The outer reply holds error and disocvery_res as JSON strings, and each is
                // decoded again into its own type below.
                DeserializeRestErrorDiscoveryResponseStrings result_string = (DeserializeRestErrorDiscoveryResponseStrings)JSONDoubleSerializable.ReadToObject(rest_response, typeof(DeserializeRestErrorDiscoveryResponseStrings));                       
                rest_result.disocvery_res = new DASHDiscoveryResponse();
                // The error part is decoded whether or not a discovery result is present.
                rest_result.error = (WinError)JSONDoubleSerializable.ReadToObject(result_string.error, typeof(WinError));
                if (result_string.disocvery_res != null)
                {
                    rest_result.disocvery_res = (DASHDiscoveryResponse)JSONDoubleSerializable.ReadToObject(result_string.disocvery_res, typeof(DASHDiscoveryResponse));
                    try
                    {
                        // A HostException from this check is reported as a localized failure, and
                        // no result fields are filled.
                        Global.CheckForHostErrorRest(rest_result.error);
                    }
                    catch (HostException he)
                    {
                        Log.Trace("Discovery exception is : " + he.Message);
                        Hostname_Result_Label.Text = Global.rmLookup.GetString("discovery_Failed");
                        Hostname_Result_Label.Foreground = Brushes.Red;
                        Hostname_Result_Label.Visibility = Visibility.Visible;
                        return;
                    }

                    //Update GroupBox 'IP Address/Hostname:' result
                    if (discoveryReq.DiscoveryType == DASHDiscoveryRequest.Discoverytype.SingleHost)
                    {
                        Hostname_Result_Label.Foreground = Brushes.Black;
                        Hostname_Result_Label.Visibility = Visibility.Visible;
                        if (rest_result.disocvery_res.DASHCapable)
                        {                            
                            IP_Hostname_scrollViewer.Visibility = Visibility.Visible;
                            DiscoveryStatus_Label.Visibility = Visibility.Visible;
                            Hostname_Result_Label.Text = "'" + rest_result.disocvery_res.Hostname + "' is DASH capable.";
                            DiscoveryPort_label.Content = rest_result.disocvery_res.DASHPort;
                            DASHversion_label.Content = rest_result.disocvery_res.DASHVersion;
                            ProductVendor_label.Content = rest_result.disocvery_res.ProductVendor;
                            ProductVersion_label.Content = rest_result.disocvery_res.ProductVersion;
                            ProtocolVersion_label.Content = rest_result.disocvery_res.ProtocolVersion;
                            // The list is cleared first so that a repeated run does not add to
                            // older entries.
                            SecurityProfile_listView.Items.Clear();
                            if (rest_result.disocvery_res.SecurityProfiles != null)
                            {
                                // Entries are numbered from 1, for example "1. X" and "2. Y", so
                                // count is always result_index + 1.
                                int count = 1;
                                for (int result_index = 0; result_index < rest_result.disocvery_res.SecurityProfiles.Count(); result_index++)
                                {
                                    SecurityProfile_listView.Items.Add(count.ToString() + ". " + rest_result.disocvery_res.SecurityProfiles[result_index].ToString());
                                    count++;
                                }
                            }
                        }
                        else
                        {
                            IP_Hostname_scrollViewer.Visibility = Visibility.Hidden;
                            DiscoveryStatus_Label.Visibility = Visibility.Hidden;
                            Hostname_Result_Label.Text = "'" + rest_result.disocvery_res.Hostname + "' is not DASH capable.";
                        }
                        // Both branches that receive a result send CLEARJOBQUEUE after the reply
                        // has been handled.
                        Global.RestEventAsyncSilent(Command.CLEARJOBQUEUE);
                    }

                    //Update GroupBox 'Active Directory:' result
                    else
                    {
                        // Range and domain runs that return a result hide the text label and show
                        // the range result panel instead.
                        Hostname_Result_Label.Visibility = Visibility.Hidden;
                        IP_Range_Result.Visibility = Visibility.Visible;
                        Global.RestEventAsyncSilent(Command.CLEARJOBQUEUE);
                    }
                }
                else if (result_string.disocvery_res == null && discoveryReq.DiscoveryType == DASHDiscoveryRequest.Discoverytype.Domain)
                {
                    try
                    {
                        Global.CheckForHostErrorRest(rest_result.error);
                    }
                    catch (HostException he)
                    {
                        Log.Trace("Domain Discovery exception is : " + he.Message);
                        Hostname_Result_Label.Text = Global.rmLookup.GetString("discovery_Failed");
                        Hostname_Result_Label.Foreground = Brushes.Red;
                        Hostname_Result_Label.Visibility = Visibility.Visible;
                        return;
                    }
                }
                Log.Trace("DASH discovery completed");
            }

            catch (Exception ex)
            {
                // Any other failure, including a failed session or REST call, shows the localized
                // failure text in red.
                Hostname_Result_Label.Text = Global.rmLookup.GetString("discovery_Failed");
                Hostname_Result_Label.Foreground = Brushes.Red;
                Hostname_Result_Label.Visibility = Visibility.Visible;
                Log.Trace("Exception: " + ex.Message);
                Log.Debug(ex.StackTrace);
                return;
            }
            finally
            {
                this.discovery_Groupbox.Visibility = Visibility.Visible;
                DiscoveryStarted.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Goes back from the result page. Back is off on page 0, so the index does not drop below
        /// 0 this way. The criteria page's host and IP-range alerts are cleared before it is shown
        /// again.
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e)
        {
            // Reset the Red border and alert       
            this.alert_IPHostname.Visibility = Visibility.Hidden;
            this.alert_start_IP.Visibility = Visibility.Hidden;
            this.alert_end_IP.Visibility = Visibility.Hidden;         
            ip_hostname_textbox.BorderBrush = Brushes.Black;
            canvasIndex--;
            LoadCanvas(canvasIndex);
        }

        //handler to set AD a default textbox in case no change take place in the textbox

        private void active_directory_textbox_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the first entry when the combobox loads, so the domain text is not empty if
            // the user never changes it.
            active_directory_combobox.SelectedIndex = 0;
        }

        //Handler for IP address/ Hostname radio button selection
        private void ip_host_radio_Click(object sender, RoutedEventArgs e)
        {
            // Enables only the host-name box, unchecks the other modes, clears their red borders
            // and alerts, and moves focus to the host box.
            if (ip_host_radio.IsChecked == true)
            {
                ip_hostname_textbox.IsEnabled = true;
                start_ip_textbox.IsEnabled = false;
                end_ip_text_box.IsEnabled = false;
                alert_invalid_ip_range.Visibility = Visibility.Hidden;
                ip_only_textbox.IsEnabled = false;
                active_directory_combobox.IsEnabled = false;
                next.IsEnabled = true;
                ip_only_radio.IsChecked = false;
                tcp_ipsubnet_radio.IsChecked = false;
                active_directory_radio.IsChecked = false;
                start_ip_textbox.BorderBrush = Brushes.Black;
                alert_start_IP.Visibility = Visibility.Hidden;
                end_ip_text_box.BorderBrush = Brushes.Black;
                alert_end_IP.Visibility = Visibility.Hidden;
                ip_only_textbox.BorderBrush = Brushes.Black;
                alert_IPonly.Visibility = Visibility.Hidden;
                FocusManager.SetFocusedElement(this, ip_hostname_textbox);
            }
        }

        //Handler for IP address only radio button selection

        private void ip_only_radio_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the IP-only mode: only its box is enabled, and the other fields'
            // errors are cleared.
            if (ip_only_radio.IsChecked == true)
            {
                ip_only_textbox.IsEnabled = true;
                start_ip_textbox.IsEnabled = false;
                end_ip_text_box.IsEnabled = false;
                alert_invalid_ip_range.Visibility = Visibility.Hidden;
                ip_hostname_textbox.IsEnabled = false;
                active_directory_combobox.IsEnabled = false;
                next.IsEnabled = true;
                ip_host_radio.IsChecked = false;
                tcp_ipsubnet_radio.IsChecked = false;
                active_directory_radio.IsChecked = false;
                start_ip_textbox.BorderBrush = Brushes.Black;
                alert_start_IP.Visibility = Visibility.Hidden;
                end_ip_text_box.BorderBrush = Brushes.Black;
                alert_end_IP.Visibility = Visibility.Hidden;
                ip_hostname_textbox.BorderBrush = Brushes.Black;
                alert_IPHostname.Visibility = Visibility.Hidden;
                FocusManager.SetFocusedElement(this, ip_only_textbox);
            }
        }


        //Handler for IP subnet(start address - end address) radio button selection and IP range validation

        private void tcp_ipsubnet_radio_Click(object sender, RoutedEventArgs e)
        {
            // Enables both range boxes, turns the others off, and puts focus on the start address.
            if (tcp_ipsubnet_radio.IsChecked == true)
            {
                ip_hostname_textbox.IsEnabled = false;
                ip_only_textbox.IsEnabled = false;
                start_ip_textbox.IsEnabled = true;
                end_ip_text_box.IsEnabled = true;
                active_directory_combobox.IsEnabled = false;
                next.IsEnabled = true;
                ip_host_radio.IsChecked = false;
                active_directory_radio.IsChecked = false;
                ip_hostname_textbox.BorderBrush = Brushes.Black;
                alert_IPHostname.Visibility = Visibility.Hidden;
                ip_only_textbox.BorderBrush = Brushes.Black;
                alert_IPonly.Visibility = Visibility.Hidden;
                FocusManager.SetFocusedElement(this, start_ip_textbox);
            }
        }

        /// <summary>
        /// Marks the box red when TryParse fails. Unlike IsValidIPAddress, it parses the text
        /// directly, so short forms such as "10.1" pass.
        /// </summary>
        private bool check_ip_textbox(ref TextBox ip_textbox)
        {

            IPAddress res;
            if (!System.Net.IPAddress.TryParse(ip_textbox.Text, out res))
            {
                ip_textbox.BorderBrush = Brushes.Red;
                return false;
            }
            return true;
        }
    

        //Handler for Active_directory textbox radio button selection
        private void activ_directory_radio_Click(object sender, RoutedEventArgs e)
        {
            // Enables only the domain combobox and clears the error state of all four text boxes.
            if (active_directory_radio.IsChecked == true)
            {
                ip_hostname_textbox.IsEnabled = false;
                ip_only_textbox.IsEnabled = false;
                start_ip_textbox.IsEnabled = false;
                end_ip_text_box.IsEnabled = false;
                active_directory_combobox.IsEnabled = true;
                next.IsEnabled = true;
                ip_host_radio.IsChecked = false;
                tcp_ipsubnet_radio.IsChecked = false;
                ip_hostname_textbox.BorderBrush = Brushes.Black;
                alert_IPHostname.Visibility = Visibility.Hidden;
                ip_only_textbox.BorderBrush = Brushes.Black;
                alert_IPonly.Visibility = Visibility.Hidden;
                start_ip_textbox.BorderBrush = Brushes.Black;
                alert_start_IP.Visibility = Visibility.Hidden;
                end_ip_text_box.BorderBrush = Brushes.Black;
                alert_end_IP.Visibility = Visibility.Hidden;
            }
        }

        //Handler for highliting textbox border and alert text
        private void ip_hostname_textbox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // Returning to a field clears its error highlight, so stale red borders do not outlast
            // the correction.
            ip_hostname_textbox.BorderBrush = Brushes.Black;
            alert_IPHostname.Visibility = Visibility.Hidden;
        }
        //Handler for highliting textbox border and alert text
        private void start_ip_textbox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            start_ip_textbox.BorderBrush = Brushes.Black;
            alert_start_IP.Visibility = Visibility.Hidden;
            // Either range field getting focus also hides the invalid-range alert, because that
            // alert is about both fields together.
            alert_invalid_ip_range.Visibility = Visibility.Hidden;
        }
        //Handler for highliting textbox border and alert text
        private void end_ip_text_box_GotFocus_1(object sender, RoutedEventArgs e)
        {
            end_ip_text_box.BorderBrush = Brushes.Black;
            alert_end_IP.Visibility = Visibility.Hidden;
            alert_invalid_ip_range.Visibility = Visibility.Hidden;
        }

        //Handler for highliting textbox border and alert text
        private void ip_only_textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            ip_only_textbox.BorderBrush = Brushes.Black;
            alert_IPonly.Visibility = Visibility.Hidden;
        }

        //Handler for selecting the text on single mouse click on Text box 
        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects all text only when focus arrived with Tab held down, so a mouse click still
            // places the caret normally.
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
                ((TextBox)sender).SelectAll();
        }

        //0Handle for help button
        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Discovery, "#discovery");
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the same help topic as the Help button.
            if (e.Key == Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Discovery, "#discovery");
            }
            else if (e.Key == Key.Enter && this.next.IsEnabled == true)
            {
                StartDiscovery();
            }
        }

        /// <summary>
        /// Shows the textbox's ToolTip only while the box is empty, and collapses it once there is
        /// text. The sender must be a TextBox whose ToolTip is a ToolTip object.
        /// </summary>
        private void Textbox_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBox textbox = (sender as TextBox);
            ToolTip tooltip = (textbox.ToolTip) as ToolTip;
            if (textbox.Text.Equals(string.Empty))
            {
                tooltip.Visibility = Visibility.Visible;
            }
            else
            {
                tooltip.Visibility = Visibility.Collapsed;
            }
        }
        private void discoveryWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The window stays on top after a mouse press and gives that up when it loses
            // activation, so other applications can come forward again.
            Topmost = true;
        }

        private void discoveryWindow_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }

        /// <summary>
        /// Runs on every close path, including Finish and Cancel. It detaches and stops the accent
        /// timer and clears the task canvas children.
        /// </summary>
        private void DiscoveryWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            task_canvas.Children.Clear();            
            Log.Trace("DASH discovery window closed");
        }

    }
}
