/*
 * Implements a settings window that loads the host's configuration over REST, lets the user edit
 * authentication rows, HTTP/HTTPS ports and transports, the self-signed certificate option and a
 * cloud server name, and sends the result back. Window_Loaded stores the server copy in
 * getSettings and builds the editable rows in selectedItem_Authentication, which is bound to the
 * data grid; row i of one list matches row i of the other. Change handlers compare each edit with
 * getSettings, set dirty flags, and call ChangeApplyButtonAuthentication, which turns those flags
 * into the Validate/Save button state and labels. ValidateEntry checks the input. SaveSettings
 * checks it again, verifies GSSUSER accounts with CHECKDOMAINACCOUNT, sends SETSETTINGS, and
 * copies the saved values back into getSettings. Handlers stay inert until loading sets
 * ConnectivityApplyValidity and until the user first touches the relevant editor.
 */
using NORLEVEL.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using MessageBox = System.Windows.MessageBox;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace NORLEVEL
{
    public partial class Settings : Window
    {
        /// <summary>
        /// Localized window caption. It is used as the window title and as the caption of the
        /// message boxes raised in this window.
        /// </summary>
        private readonly String _MODULE_ = Global.rmLookup.GetString("Title_SettingsWindow");

        /// <summary>
        /// Server-side baseline: the settings received on load, patched after each successful save
        /// and on row add or delete. Change detection compares the editable rows against its
        /// AuthenticationList by index, so the two lists must keep the same length and order. It
        /// stays null until Window_Loaded receives settings.
        /// </summary>
        private SettingClass getSettings;
        /// <summary>
        /// Stays false while Window_Loaded fills the controls. Setting the text boxes and
        /// checkboxes during load raises their TextChanged/Checked handlers, and this gate keeps
        /// those events from being counted as user edits.
        /// </summary>
        private bool ConnectivityApplyValidity = false;
        /// <summary>
        /// Set by Scheme_Combobox_SelectionChanged when a row's scheme differs from the stored one,
        /// and cleared by authenticationLostFocus. ChangeApplyButtonAuthentication uses it to
        /// enable Validate. Load_SetSettings uses it to set AuthenticationListChanged in the
        /// outgoing request.
        /// </summary>
        private bool AuthenticationChanged = false;
        /// <summary>
        /// Written by both port text handlers: true while the text just edited differs from the
        /// stored port string.
        /// </summary>
        private bool PortChanged = false;
        /// <summary>
        /// Set by any transport checkbox Checked/Unchecked event after load. No handler compares it
        /// back to the stored transport. Only authenticationLostFocus clears it.
        /// </summary>
        private bool RadioButtonChanged = false;
        /// <summary>
        /// Set when the cloud checkbox is toggled after load or when the server name text differs
        /// from the stored one. It is folded into the per-row change test in
        /// ChangeApplyButtonAuthentication.
        /// </summary>
        private bool ServerNameChanged = false;
        /// <summary>
        /// Set by the server-name handler when the cloud checkbox state no longer matches the
        /// stored Enable value.
        /// </summary>
        private bool EnablecloudStatusChanged = false;
        /// <summary>
        /// True while the self-signed checkbox differs from SelfSignedCert.CertStatus. It is
        /// readable outside the class but written only by the two checkbox handlers here.
        /// </summary>
        public bool CertificateChanged { get; private set; }
        /// <summary>
        /// Placeholder list built during load. Window_Loaded then points it at the server's
        /// priority-sorted list.
        /// </summary>
        private List<AuthenticationList> authenticationList;
        /// <summary>
        /// Number of authentication rows the server holds. It is taken from the response on load
        /// and, after a successful save, set to the count of rows whose scheme is not NOTUSED.
        /// </summary>
        private int number_Of_ValidAuthentications = 0;
        /// <summary>
        /// Grid row index recorded on each selection change.
        /// </summary>
        private int _SelectedTextBoxIndex;
        /// <summary>
        /// These first-time flags keep the row editors' change handlers silent while binding fills
        /// them. Each flag is cleared by the first key press or drop-down on its editor, and
        /// authenticationLostFocus sets all of them again after rebinding the grid.
        /// </summary>
        private bool passWordbox_firsttime = true;
        private bool confirmPasswordbox_firsttime = true;
        /// <summary>
        /// Cleared by opening the scheme drop-down, by pressing Down, or by pressing D or A in the
        /// combo box.
        /// </summary>
        private bool authenticationSchemeCombobox_firsttime = true;
        private bool userNameTextbox_firsttime = true;
        private bool authIdentifierTextbox_FirstTime = true;
        /// <summary>
        /// One-shot flag. When it is set, the next grid SelectionChanged selects row 0 and clears
        /// the flag. It is set at the end of loading and whenever the rows are rebuilt.
        /// </summary>
        private bool windowLoadCompleted = false;
        /// <summary>
        /// Row limit. Once the editable list holds this many rows the Add button is hidden; for
        /// example, adding to 3 rows gives 4 and hides it.
        /// </summary>
        const int AUTHENTICATION_MAX_COUNT = 4;
        /// <summary>
        /// Editable rows shown in the grid. Password and ConfirmPassword hold the real typed text,
        /// while the grid cells show only bullet characters. Each row also carries per-field
        /// Changed flags used by change detection.
        /// </summary>
        private List<AuthenticationList_ConfirmPassword> selectedItem_Authentication;
        /// <summary>
        /// Cache key combining a prefix with the current glass colour. getaccentcolor reapplies
        /// brushes only when this string changes.
        /// </summary>
        private string appliedColor = string.Empty;
        /// <summary>
        /// Last scheme text picked in a row's combo box. It is only stored.
        /// </summary>
        private string schemeComboboxSelectedItem = null;
        System.Windows.Threading.DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Named controls exist only after InitializeComponent, so the resource labels are applied
        /// after it. The global row add/delete flags are reset so that edits from an earlier
        /// instance of this window do not enable Validate.
        /// </summary>
        public Settings()
        {
            InitializeComponent();
            getResourceStrings();
            this.busyIcon.Visibility = System.Windows.Visibility.Visible;
            ShowInTaskbar = false;
            Global.IsrowAdded = false;
            Global.IsrowDeleted = false;
            this.Title = _MODULE_;

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += getaccentcolor;
            // The interval is Global.ActivityLogRefresh whole seconds; for example, 5 gives a tick
            // every 5 seconds. The accent colour is first applied on the first tick, not at
            // construction.
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();

        }
        /// <summary>
        /// Runs on the UI thread at each timer tick. It reads SystemParameters.WindowGlassBrush
        /// and, only when its colour string differs from appliedColor, repaints the navigation grid
        /// and the About pens and geometries with it.
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {
            // Comparing the formatted colour string avoids reassigning fourteen brushes on every
            // tick when the system accent has not changed.
            if (appliedColor != ("SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString()))
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                Navigationgrid.Background = SystemParameters.WindowGlassBrush;
                Aboutpen1.Brush = SystemParameters.WindowGlassBrush;
                Aboutpen2.Brush = SystemParameters.WindowGlassBrush;
                Aboutpen3.Brush = SystemParameters.WindowGlassBrush;
                Aboutpen4.Brush = SystemParameters.WindowGlassBrush;
                Aboutpen5.Brush = SystemParameters.WindowGlassBrush;
                Aboutpen6.Brush = SystemParameters.WindowGlassBrush;
                Aboutpen7.Brush = SystemParameters.WindowGlassBrush;
                Aboutpen8.Brush = SystemParameters.WindowGlassBrush;
                Aboutgeometry1.Brush = SystemParameters.WindowGlassBrush;
                Aboutgeometry2.Brush = SystemParameters.WindowGlassBrush;
                Aboutgeometry3.Brush = SystemParameters.WindowGlassBrush;
                Aboutgeometry4.Brush = SystemParameters.WindowGlassBrush;
                Aboutgeometry5.Brush = SystemParameters.WindowGlassBrush;
            }
        }
        /// <summary>
        /// Initializes the Resource strings
        /// </summary>
        private void getResourceStrings()
        {
            this.authenticationSchemes_GroupboxHeader.Text = Global.rmLookup.GetString("settings_AuthenticationSchemes_GroupboxHeader");
            this.authentication_Datagrid_AuthIdentifier.Header = Global.rmLookup.GetString("settings_Authentication_Datagrid_AuthentificationIdentifier");
            this.authentication_Datagrid_Scheme.Header = Global.rmLookup.GetString("settings_Authentication_Datagrid_Scheme");
            this.authentication_Datagrid_Username.Header = Global.rmLookup.GetString("settings_Authentication_Datagrid_Username");
            this.authentication_Datagrid_Password.Header = Global.rmLookup.GetString("settings_Authentication_Datagrid_Password");
            this.authentication_Datagrid_ConfirmPassword.Header = Global.rmLookup.GetString("settings_Authentication_Datagrid_ConfirmPassword");
            this.authentication_ActiveDirectory_domainName_Label.Content = Global.rmLookup.GetString("settings_activeDirectory_DomainName_Label");
            this.authentication_button.Content = Global.rmLookup.GetString("settings_authentication_button");
            this.authentication_apply_button.Content = Global.rmLookup.GetString("settings_authentication_apply_button");
            this.authentication_help_button.Content = Global.rmLookup.GetString("help");
            this.authentication_close_button.Content = Global.rmLookup.GetString("close");

            this.connectivityPort_GroupboxHeader_Label.Text = Global.rmLookup.GetString("settings_connectivityPort_Groupbox_Header");
            this.httpPort_Label.Content = Global.rmLookup.GetString("settings_httpPort_Label");
            this.alert_HTTPport.Text = Global.rmLookup.GetString("settings_alert_HTTPport");
            this.alert_CloudDetails.Text = Global.rmLookup.GetString("settings_alert_CloudDetails");
            this.httpsPort_Label.Content = Global.rmLookup.GetString("settings_httpsPort_Label");
            this.alert_HTTPSport.Text = Global.rmLookup.GetString("settings_alert_HTTPSport");
            this.connectivityTransport_GroupboxHeader_Label.Text = Global.rmLookup.GetString("settings_connectivityTransport_Groupbox_Header");
            this.https_checkbox.Content = Global.rmLookup.GetString("settings_https_checkbox");
            this.http_checkbox.Content = Global.rmLookup.GetString("settings_http_checkbox");
            this.about_button.Content = Global.rmLookup.GetString("settings_about_button");
            this.credentials_button.Content = Global.rmLookup.GetString("credentials_button");
            this.credentials_next_button.Content = Global.rmLookup.GetString("credentials_next_button");
            this.about_Name_Label.Content = Global.rmLookup.GetString("settings_about_Name_Label");
            this.about_Version_Label.Content = Global.rmLookup.GetString("settings_about_Version_Label");
            this.about_WebService.Content = Global.rmLookup.GetString("settings_about_WebService_Label");
            this.about_WebPort.Content = Global.rmLookup.GetString("settings_about_WebPort_Label");
            this.about_AlertPort.Content = Global.rmLookup.GetString("settings_about_AlertPort_Label_HTTP");
            this.about_AlertPortHTTPS.Content = Global.rmLookup.GetString("settings_about_AlertPort_Label_HTTPS");
            this.about_help_button.Content = Global.rmLookup.GetString("help");
            this.credential_help_button.Content = Global.rmLookup.GetString("help");
            this.about_close_button.Content = Global.rmLookup.GetString("close");
            this.SelfSigned_GroupboxHeader_Label.Text = Global.rmLookup.GetString("settings_SelfSigned_Groupbox_Header");
            this.SelfSigned_Checkbox.Content = Global.rmLookup.GetString("SelfSigned_Checkbox");
            this.Checkupdate_help_button.Content = Global.rmLookup.GetString("Checkupdate_help_button");
            this.SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked");
            this.back_button.Content = Global.rmLookup.GetString("btnBack");
            this.Enable_cloud_details_checkbox.Content = Global.rmLookup.GetString("Enable_cloud_details_checkbox");
            this.Cloud_Details_GroupboxHeader_Label.Text = Global.rmLookup.GetString("Cloud_Details_GroupboxHeader_Label");
            this.servername_Label.Content = Global.rmLookup.GetString("servername_Label");
            this.AddButton.Content = Global.rmLookup.GetString("btnAddScheme");
        }

        /// <summary>
        /// Clears the port and credential alerts and the red border on each keystroke. After
        /// loading, it compares the raw text with the stored HttpPort as strings, so "080" counts
        /// as different from "80". It then lets ChangeApplyButtonAuthentication decide the button
        /// state. Exceptions, for example while getSettings is still null, are logged and shown.
        /// </summary>
        private void httptxtbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.alert_Authentication.Visibility = Visibility.Hidden;
                this.alert_credentials.Visibility = Visibility.Hidden;
                this.alert_HTTPport.Visibility = Visibility.Hidden;
                http_Textbox.BorderBrush = Brushes.Black;
                http_Textbox.BorderThickness = new Thickness(1);
                if (this.ConnectivityApplyValidity)
                {
                    if (getSettings.HttpPort.Equals(http_Textbox.Text))
                    {
                        PortChanged = false;
                        ChangeApplyButtonAuthentication();
                    }
                    else
                    {
                        PortChanged = true;
                        ChangeApplyButtonAuthentication();
                        authentication_apply_button.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #region private Methods
        /// <summary>
        /// Fills the theme combo with the ThemeTypes names in enum order. On the very first load it
        /// selects index 0 and records Aero2. Later it restores 1 for any stored value other than
        /// Aero2 or -1. SelectionChanged stores SelectedIndex into the same global that is compared
        /// here with (int)ThemeTypes.Aero2, so the enum's numeric values must equal their list
        /// positions.
        /// </summary>
        private void Cmb_selecttheme_Loaded(object sender, RoutedEventArgs e)
        {
            cmb_selecttheme.Items.Clear();
            foreach (var item in Enum.GetValues(typeof(ThemeTypes)).Cast<ThemeTypes>().Select(t => new Themetype { Id = (int)t, Name = t.ToString() }))
            {
                cmb_selecttheme.Items.Add(item.Name);
            }
            if (Global._LoadingSettingsWindowfirsttime)
            {

                cmb_selecttheme.SelectedIndex = 0;
                Global.cmb_selectthemeValue = (int)ThemeTypes.Aero2;
            }
            else
            {
                if (Global.cmb_selectthemeValue == (int)ThemeTypes.Aero2 || Global.cmb_selectthemeValue == -1)
                {

                    cmb_selecttheme.SelectedIndex = 0;

                }
                else
                {

                    cmb_selecttheme.SelectedIndex = 1;

                }
            }
        }
        /// <summary>
        /// Items.Clear in the Loaded handler drops the selection to -1, and the &gt;= 0 test skips
        /// that. Selecting the index already stored also does nothing. Otherwise the global is
        /// updated before Global.Applyingthemes is called.
        /// </summary>
        private void Cmb_selecttheme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_selecttheme.SelectedIndex >= 0 && cmb_selecttheme.SelectedIndex != Global.cmb_selectthemeValue)
            {
                Global.cmb_selectthemeValue = cmb_selecttheme.SelectedIndex;
                Global.Applyingthemes();
            }
        }
        /// <summary>
        /// Restores both port alerts and text box borders to their neutral state before a new
        /// validation pass marks errors again.
        /// </summary>
        private void Hide_PortMessages()
        {
            alert_HTTPport.Visibility = Visibility.Hidden;
            alert_HTTPSport.Visibility = Visibility.Hidden;
            http_Textbox.BorderBrush = Brushes.Black;
            https_Textbox.BorderBrush = Brushes.Black;
            http_Textbox.BorderThickness = new Thickness(1);
            https_Textbox.BorderThickness = new Thickness(1);
        }                          
        /// <summary>
        /// The button works in two steps, chosen by its caption. A caption equal to "Validate" runs
        /// ValidateEntry; a caption equal to "Save" runs SaveSettings. The captions are set from
        /// the ValidateSave/ValidatedSave resource keys, so those resource values must match these
        /// literals for a click to do anything. After validation the button stays enabled either
        /// way.
        /// </summary>
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            if (authentication_apply_button.Content.ToString().Equals("Save"))
            {
                SaveSettings();
            }
            else if (authentication_apply_button.Content.ToString().Equals("Validate"))
            {
                if (ValidateEntry())
                {
                    authentication_apply_button.IsEnabled = true;
                    authentication_apply_button.Content = Global.rmLookup.GetString("ValidatedSave");
                    // IsChecked can also be null on a three-state checkbox. Neither branch matches
                    // then, and the label keeps its text.
                    if (SelfSigned_Checkbox.IsChecked == true)
                    {
                        SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Save");
                    }
                    else if (SelfSigned_Checkbox.IsChecked == false)
                    {
                        SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Save");
                    }
                }
                else
                {
                    authentication_apply_button.IsEnabled = true;
                    authentication_apply_button.Content = Global.rmLookup.GetString("ValidateSave");
                }
            }
        }
        /// <summary>
        /// Checks rows in order and stops at the first failing row. The port fields, the transport
        /// checkboxes and the cloud server name are then checked whatever the row result. Failures
        /// turn grid cells red (column 1 identifier, 2 scheme, 3 username, 4 password, 5 confirm),
        /// put the matching message in alert_credentials, and switch to the credentials tab. The
        /// result is false when anything failed.
        /// </summary>
        private bool ValidateEntry()
        {
            bool applyStatus = true;
            List<int> ActiveDirectoryUser_Index = new List<int>();
            Hide_PortMessages();
            Hide_AlertMessages();
            for (int i = 0; i < selectedItem_Authentication.Count; i++)
            {
                // ValidateAuthIdentifier writes the alert text as a side effect. Here it is
                // applied to every row, including NOTUSED rows, which SaveSettings skips.
                if (selectedItem_Authentication != null && !ValidateAuthIdentifier(selectedItem_Authentication.ElementAt(i).Identifier, selectedItem_Authentication))
                {
                    // Collects non-empty identifiers used by more than one row. Only the first
                    // such key is highlighted. For example, rows "admin", "ops", "admin" give
                    // ["admin"], so the identifier cells of rows 0 and 2 turn red.
                    var list = selectedItem_Authentication
                                 .Where(x => x.Identifier != string.Empty).GroupBy(x => x.Identifier).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                    if (list.Count > 0)
                    {
                        for (int j = 0; j < selectedItem_Authentication.Count; j++)
                        {
                            if (list[0] == selectedItem_Authentication.ElementAt(j).Identifier)
                            {
                                var row = (DataGridRow)authentication_Datagrid.ItemContainerGenerator.ContainerFromIndex(j);
                                var cell = DataGridHelper.GetCell(authentication_Datagrid, row, 1);
                                cell.BorderBrush = Brushes.Red;
                                cell.BorderThickness = new Thickness(2);
                                this.alert_credentials.Visibility = Visibility.Visible;
                                Credentials_tabitem.IsSelected = true;
                                credentialsFocus();
                                applyStatus = false;
                            }

                        }

                    }
                    else
                    {
                        var row = (DataGridRow)authentication_Datagrid.ItemContainerGenerator.ContainerFromIndex(i);
                        var cell = DataGridHelper.GetCell(authentication_Datagrid, row, 1);
                        cell.BorderBrush = Brushes.Red;
                        cell.BorderThickness = new Thickness(2);
                        this.alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                    }
                    // Stops the row loop after any identifier failure, so only one identifier
                    // message is shown and later rows are not checked.
                    break;

                }
                if (selectedItem_Authentication.ElementAt(i).Scheme.Equals(Authentication.GSSUSER))
                {
                    ActiveDirectoryUser_Index.Add(i);
                }
                // A row left as NOTUSED fails validation here. With a single row the message asks
                // for a scheme; with several rows it points at the selected row. Column 2 holds
                // the scheme.
                if (selectedItem_Authentication.ElementAt(i).Scheme.Equals(Authentication.NOTUSED))
                {
                    if (selectedItem_Authentication.Count == 1)
                    {
                        alert_credentials.Text = Global.rmLookup.GetString("settings_AuthenticationSchemeNotSelected");
                        alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                        DataGridCell_RedBorder(i, 2);
                        break;

                    }
                    else if (selectedItem_Authentication.Count > 1)
                    {
                        alert_credentials.Text = Global.rmLookup.GetString("settings_AuthenticationSelectedrowSchemeNotSelected");
                        alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                        DataGridCell_RedBorder(i, 2);
                        break;
                    }
                }
                // Username, password and confirmation are checked in that order. Each validator
                // sets its own message, and the first failure ends the row loop.
                if (!ValidateUsername(selectedItem_Authentication.ElementAt(i).Username))
                {
                    DataGridCell_RedBorder(i, 3);
                    this.alert_credentials.Visibility = Visibility.Visible;
                    Credentials_tabitem.IsSelected = true;
                    credentialsFocus();
                    applyStatus = false;
                    break;
                }
                if (!ValidatePassword(selectedItem_Authentication.ElementAt(i).Password))
                {

                    DataGridCell_RedBorder(i, 4);
                    this.alert_credentials.Visibility = Visibility.Visible;
                    Credentials_tabitem.IsSelected = true;
                    credentialsFocus();
                    applyStatus = false;
                    break;
                }
                if (!ValidateConfirmPassword(selectedItem_Authentication.ElementAt(i).ConfirmPassword))
                {
                    DataGridCell_RedBorder(i, 5);
                    this.alert_credentials.Visibility = Visibility.Visible;
                    Credentials_tabitem.IsSelected = true;
                    credentialsFocus();
                    applyStatus = false;
                    break;
                }
                // The match check runs only after both values have passed the blank and length
                // checks, and compares them ordinally.
                if(!selectedItem_Authentication.ElementAt(i).Password.Equals(selectedItem_Authentication.ElementAt(i).ConfirmPassword))
                {
                    DataGridCell_RedBorder(i, 5);
                    this.alert_credentials.Text = Global.rmLookup.GetString("RePasswordNotMatch");
                    this.alert_credentials.Visibility = Visibility.Visible;
                    Credentials_tabitem.IsSelected = true;
                    credentialsFocus();
                    applyStatus = false;
                    break;

                }
            }
            // check_PortValidity codes: 0 valid, 1 blank, 2 outside 1-65535, 3 not an integer. Any
            // non-zero code shows the message and a thin red border.
            int HttpPortValidity = check_PortValidity(http_Textbox.Text);
            if (HttpPortValidity != 0)
            {
                switch (HttpPortValidity)
                {
                    case 1:
                        alert_HTTPport.Text = Global.rmLookup.GetString("PortCanNotbeBlank");
                        alert_HTTPport.Foreground = new SolidColorBrush(Colors.Red);
                        break;
                    case 2:
                        alert_HTTPport.Text = Global.rmLookup.GetString("PortNotInRange");
                        alert_HTTPport.Foreground = new SolidColorBrush(Colors.Red);
                        break;
                    case 3:
                        alert_HTTPport.Text = Global.rmLookup.GetString("PortNotValid");
                        alert_HTTPport.Foreground = new SolidColorBrush(Colors.Red);
                        break;
                }
                alert_HTTPport.Visibility = Visibility.Visible;
                http_Textbox.BorderBrush = Brushes.Red;
                http_Textbox.BorderThickness = new Thickness(1.1);
                applyStatus = false;
            }
            int HttpsPortValidity = check_PortValidity(https_Textbox.Text);
            if (HttpsPortValidity != 0)
            {
                switch (HttpsPortValidity)
                {
                    case 1:
                        alert_HTTPSport.Text = Global.rmLookup.GetString("PortCanNotbeBlank");
                        break;
                    case 2:
                        alert_HTTPSport.Text = Global.rmLookup.GetString("PortNotInRange");
                        break;
                    case 3:
                        alert_HTTPSport.Text = Global.rmLookup.GetString("PortNotValid");
                        break;
                }
                alert_HTTPSport.Visibility = Visibility.Visible;
                https_Textbox.BorderBrush = Brushes.Red;
                https_Textbox.BorderThickness = new Thickness(1.1);
                applyStatus = false;
            }
            // At least one transport must stay selected.
            if (https_checkbox.IsChecked == false && http_checkbox.IsChecked == false)
            {
                alert_managementports.Content = Global.rmLookup.GetString("httporhttps_EmptyError");
                alert_managementports.Visibility = Visibility.Visible;
                applyStatus = false;
            }
            // The server name is required only while cloud details are enabled. Otherwise the
            // alert is hidden so an earlier failure does not linger.
            if (Enable_cloud_details_checkbox.IsChecked == true && (servername_Textbox.Text.Equals(string.Empty)))
            {
                alert_CloudDetails.Visibility = Visibility.Visible;
                applyStatus = false;
            }
            else
            {
                alert_CloudDetails.Visibility = Visibility.Hidden;
            }
            return applyStatus;

        }

        /// <summary>
        /// Runs without being awaited by its callers, so each await returns to the UI thread and
        /// exceptions are handled inside. It repeats the row checks, skipping NOTUSED rows, and the
        /// two port checks, but not the transport or cloud checks. If they pass, it verifies each
        /// GSSUSER row with the host one at a time, builds the request from the used rows, sends
        /// SETSETTINGS, and on success copies the screen values into getSettings.
        /// </summary>
        private async void SaveSettings()
        {
            bool applyStatus = true;
            List<int> ActiveDirectoryUser_Index = new List<int>();
            Hide_PortMessages();
            Hide_AlertMessages();

            for (int i = 0; i < selectedItem_Authentication.Count; i++)
            {
                // NOTUSED rows are skipped entirely. An unused blank row therefore does not block
                // saving, and getValid_AuthenticationList drops it from the request.
                if (!selectedItem_Authentication.ElementAt(i).Scheme.Equals(Authentication.NOTUSED))
                {
                    if (selectedItem_Authentication.ElementAt(i).Scheme.Equals(Authentication.GSSUSER))
                    {
                        ActiveDirectoryUser_Index.Add(i);
                    }
                    if (selectedItem_Authentication != null && !ValidateAuthIdentifier(selectedItem_Authentication.ElementAt(i).Identifier, selectedItem_Authentication))
                    {
                        // Unlike ValidateEntry, this grouping includes empty identifiers. When any
                        // duplicate exists the loop only shows the message set by
                        // ValidateAuthIdentifier and stops, without marking cells.
                        var list = selectedItem_Authentication
                                 .GroupBy(x => x.Identifier).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                        if (list.Count > 0)
                        {
                            this.alert_credentials.Visibility = Visibility.Visible;
                            applyStatus = false;
                            break;
                        }

                        // Reached when the identifier is blank or badly formed rather than
                        // duplicated, so only this row's identifier cell is marked.
                        var row = (DataGridRow)authentication_Datagrid.ItemContainerGenerator.ContainerFromIndex(i);
                        var cell = DataGridHelper.GetCell(authentication_Datagrid, row, 1);
                        cell.BorderBrush = Brushes.Red;
                        cell.BorderThickness = new Thickness(2);
                        this.alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                        break;
                    }
                    if (!ValidateUsername(selectedItem_Authentication.ElementAt(i).Username))
                    {
                        DataGridCell_RedBorder(i, 3);
                        this.alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                        break;
                    }
                    if (!ValidatePassword(selectedItem_Authentication.ElementAt(i).Password))
                    {
                        DataGridCell_RedBorder(i, 4);
                        this.alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                        break;
                    }
                    if (!ValidateConfirmPassword(selectedItem_Authentication.ElementAt(i).ConfirmPassword))
                    {
                        DataGridCell_RedBorder(i, 5);
                        this.alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                        break;
                    }
                    if (!selectedItem_Authentication.ElementAt(i).Password.Equals(selectedItem_Authentication.ElementAt(i).ConfirmPassword))
                    {
                        DataGridCell_RedBorder(i, 5);
                        this.alert_credentials.Text = Global.rmLookup.GetString("RePasswordNotMatch");
                        this.alert_credentials.Visibility = Visibility.Visible;
                        Credentials_tabitem.IsSelected = true;
                        credentialsFocus();
                        applyStatus = false;
                        break;

                    }
                }

            }

            int HttpPortValidity = check_PortValidity(http_Textbox.Text);
            if (HttpPortValidity != 0)
            {
                switch (HttpPortValidity)
                {
                    case 1:
                        alert_HTTPport.Text = Global.rmLookup.GetString("PortCanNotbeBlank");
                        break;
                    case 2:
                        alert_HTTPport.Text = Global.rmLookup.GetString("PortNotInRange");
                        break;
                    case 3:
                        alert_HTTPport.Text = Global.rmLookup.GetString("PortNotValid");
                        break;
                }
                alert_HTTPport.Visibility = Visibility.Visible;
                http_Textbox.BorderBrush = Brushes.Red;
                http_Textbox.BorderThickness = new Thickness(1.1);
                applyStatus = false;
            }
            int HttpsPortValidity = check_PortValidity(https_Textbox.Text);
            if (HttpsPortValidity != 0)
            {
                switch (HttpsPortValidity)
                {
                    case 1:
                        alert_HTTPSport.Text = Global.rmLookup.GetString("PortCanNotbeBlank");
                        break;
                    case 2:
                        alert_HTTPSport.Text = Global.rmLookup.GetString("PortNotInRange");
                        break;
                    case 3:
                        alert_HTTPSport.Text = Global.rmLookup.GetString("PortNotValid");
                        break;
                }
                alert_HTTPSport.Visibility = Visibility.Visible;
                https_Textbox.BorderBrush = Brushes.Red;
                https_Textbox.BorderThickness = new Thickness(1.1);
                applyStatus = false;
            }
            // The host is contacted only when every local check passed. A failure leaves the
            // button as it was and shows the marks set above.
            if (applyStatus)
            {
                if (ActiveDirectoryUser_Index.Count > 0)
                {
                    // Keeping the button disabled while requests are awaited also blocks the
                    // Enter-key paths, which check IsEnabled before calling SaveSettings.
                    authentication_apply_button.IsEnabled = false;
                    try
                    {
                        for (int j = 0; j < ActiveDirectoryUser_Index.Count; j++)
                        {
                            string request = null;
                            // One round trip per GSSUSER row. Each iteration reads the session
                            // JSON, takes its UniqueID, sends that row's username and password as
                            // CHECKDOMAINACCOUNT, and checks the reply before moving to the next
                            // row.
                            string command = Command.CHECKDOMAINACCOUNT;
                            Session requestsession = new Session();
                            string session = await Global.SESSIONIDJSON;
                            JsonSerializable<Session>.Deserialize(ref requestsession, session);
                            SerializeDomainAccountRequest checkdomainaccount = new SerializeDomainAccountRequest();
                            AuthenticationList domainuser = selectedItem_Authentication.ElementAt(ActiveDirectoryUser_Index.ElementAt(j));
                            checkdomainaccount.domain_account.Username = domainuser.Username;
                            checkdomainaccount.domain_account.Password = domainuser.Password;
                            checkdomainaccount.session.UniqueID = requestsession.UniqueID;
                            JsonSerializable<SerializeDomainAccountRequest>.Serialize(checkdomainaccount, ref request);
                            Log.Trace("Sending '" + command + "'.");
                            string response = await Global.RestRequestAsync(command, request);

                            DeserializeRestError responseCheckValidDomainUser = new DeserializeRestError();
                            // The reply is decoded twice: the outer object carries the error as a
                            // JSON string, which is parsed again into WinError.
                            DeserializeRestErrorStrings responseCheckValidDomainUserStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                            responseCheckValidDomainUser.error = (WinError)JSONDoubleSerializable.ReadToObject(responseCheckValidDomainUserStrings.error, typeof(WinError));
                            try
                            {
                                // CheckForHostErrorRest reports a host failure by throwing
                                // HostException.
                                Global.CheckForHostErrorRest(responseCheckValidDomainUser.error);

                            }
                            catch (HostException he)
                            {
                                Log.Trace(he.Message);
                                // For error code 0x1007 the fixed incorrect-credentials message is
                                // shown. Any other positive code shows the host's message. Both
                                // cases end the save with the button re-enabled, and codes at or
                                // below zero let the loop continue.
                                if (he.ErrorCode == 0x1007)
                                {
                                    MessageBox.Show(this, "The domain user name or password is incorrect.", _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);

                                    applyStatus = false;
                                    this.authentication_apply_button.IsEnabled = true;
                                    return;

                                }
                                else if (he.ErrorCode > 0)
                                {
                                    MessageBox.Show(this, he.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);
                                    this.authentication_apply_button.IsEnabled = true;
                                    return;
                                }
                            }
                            request = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Trace("Exception : " + ex.Message);
                        MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);
                        this.authentication_apply_button.IsEnabled = true;
                        return;
                    }
                }
                // Only rows whose scheme is not NOTUSED go into the request, and Load_SetSettings
                // numbers their priorities from 1. For example, rows [DIGEST, NOTUSED, GSSUSER]
                // are sent as two entries with priorities 1 and 2.
                List<AuthenticationList_ConfirmPassword> validAuthentication_List = new List<AuthenticationList_ConfirmPassword>();
                getValid_AuthenticationList(ref validAuthentication_List);
                SettingClass setSettings = new SettingClass();
                Load_SetSettings(ref setSettings, ref validAuthentication_List);
                Session requestsession1 = new Session();
                string session1 = await Global.SESSIONIDJSON;
                JsonSerializable<Session>.Deserialize(ref requestsession1, session1);
                SerializeSetSettingsRequest Apply_Settings = new SerializeSetSettingsRequest();
                Apply_Settings.settings = setSettings;
                Apply_Settings.session.UniqueID = requestsession1.UniqueID;
                // Stays disabled on success, which leaves no pending changes for Window_Closing
                // and the About button to warn about. Only the failure branches below re-enable
                // it.
                authentication_apply_button.IsEnabled = false;
                try
                {
                    string request = null;
                    string command = Command.SETSETTINGS;
                    JsonSerializable<SerializeSetSettingsRequest>.Serialize(Apply_Settings, ref request);
                    Log.Trace("Sending '" + command + "'.");
                    string response = await Global.RestRequestAsync(command, request);

                    DeserializeRestError responseApply_Settings = new DeserializeRestError();
                    DeserializeRestErrorStrings responseApply_SettingsStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                    responseApply_Settings.error = (WinError)JSONDoubleSerializable.ReadToObject(responseApply_SettingsStrings.error, typeof(WinError));
                    try
                    {

                        // On success Load_GetSettings writes the screen values into getSettings,
                        // so later edits are compared against what was just saved. The
                        // confirmation is coloured green after Hide_AlertMessages had reset the
                        // foreground to red.
                        Global.CheckForHostErrorRest(responseApply_Settings.error);
                        Load_GetSettings(ref setSettings);
                        this.alert_Authentication.Text = Global.rmLookup.GetString("settings_ConfigurationSavedMessage");
                        authentication_apply_button.Content = Global.rmLookup.GetString("ValidatedSave");
                        this.alert_Authentication.Foreground = new SolidColorBrush(Colors.Green);
                        this.alert_Authentication.Visibility = Visibility.Visible;
                        number_Of_ValidAuthentications = validAuthentication_List.Count;
                    }
                    catch (HostException he)
                    {
                        // Host errors with a positive code are shown. Others are only logged, and
                        // either way the button is re-enabled for another try.
                        if (he.ErrorCode > 0)
                        {
                            MessageBox.Show(this, he.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        Log.Trace(he.Message);
                        authentication_apply_button.IsEnabled = true;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Trace("Exception : " + ex.Message);
                    MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);
                    authentication_apply_button.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Returns false and sets the alert text for the first rule broken: blank or
        /// whitespace-only; a first character that is not a Unicode letter or digit; or any two
        /// non-empty identifiers in the whole list being equal. The duplicate rule is list-wide:
        /// for rows "a", "a", "b", validating row "b" also returns false.
        /// </summary>
        private bool ValidateAuthIdentifier(String authIdentifier, List<AuthenticationList_ConfirmPassword> selectedItem_Authentication)
        {

            bool validationStatus = false;
            if (string.IsNullOrWhiteSpace(authIdentifier))
            {
                alert_credentials.Text = Global.rmLookup.GetString("Settings_EnterAuthIdentifierMessage");
                validationStatus = false;
            }
            else if (!Char.IsLetterOrDigit(authIdentifier.ToCharArray()[0]))
            {
                alert_credentials.Text = Global.rmLookup.GetString("Settings_AuthIdentifierWrongFormat");
                validationStatus = false;
            }
            else if (selectedItem_Authentication.Where(x => x.Identifier != string.Empty).GroupBy(x => x.Identifier).Where(p => p.Count() > 1).Any())
            {
                alert_credentials.Text = Global.rmLookup.GetString("Settings_EnterUniqueAuthIdentifierMessage");
                validationStatus = false;
            }
            else
            {
                validationStatus = true;
            }
            return validationStatus;
        }
        /// <summary>
        /// Builds fresh AuthenticationList objects from the used rows, so the request shares no
        /// objects with the grid. It then sets ports, transports, the certificate option and cloud
        /// details from the controls. Int32.Parse relies on the ports having passed
        /// check_PortValidity first. It also clears the per-row Changed flags of the editable rows
        /// and updates SelfSignedCert.CertStatus, both before the request is sent.
        /// </summary>
        private void Load_SetSettings(ref SettingClass setSettings, ref List<AuthenticationList_ConfirmPassword> validAuthentication_List)
        {
            this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidateSave");
            List<AuthenticationList> authList = new List<AuthenticationList>();
            for (int i = 0; i < validAuthentication_List.Count; i++)
            {
                authList.Add(new AuthenticationList());
            }
            setSettings.AuthenticationList = authList;
            for (int i = 0; i < validAuthentication_List.Count; i++)
            {
                setSettings.AuthenticationList.ElementAt(i).Identifier = validAuthentication_List.ElementAt(i).Identifier;
                setSettings.AuthenticationList.ElementAt(i).Username = validAuthentication_List.ElementAt(i).Username;
                setSettings.AuthenticationList.ElementAt(i).Password = validAuthentication_List.ElementAt(i).Password;
                setSettings.AuthenticationList.ElementAt(i).Priority = validAuthentication_List.ElementAt(i).Priority;
                setSettings.AuthenticationList.ElementAt(i).Scheme = validAuthentication_List.ElementAt(i).Scheme;
                setSettings.AuthenticationList.ElementAt(i).SchemeString = validAuthentication_List.ElementAt(i).SchemeString;
                // Per-row port follows the transport choice: both boxes checked gives the HTTPS
                // port and Both; HTTP only gives the HTTP port; otherwise the HTTPS port. For
                // example, with HTTP 8080, HTTPS 8443 and both checked, every row gets 8443.
                if ((http_checkbox.IsChecked == true) && (https_checkbox.IsChecked == true))
                {
                    setSettings.AuthenticationList.ElementAt(i).Port = Int32.Parse(https_Textbox.Text);
                    setSettings.AuthenticationList.ElementAt(i).Transport = Transport.Both;
                }
                else if ((http_checkbox.IsChecked == true))
                {
                    setSettings.AuthenticationList.ElementAt(i).Port = Int32.Parse(http_Textbox.Text);
                    setSettings.AuthenticationList.ElementAt(i).Transport = Transport.HTTP;
                }
                else
                {
                    setSettings.AuthenticationList.ElementAt(i).Port = Int32.Parse(https_Textbox.Text);
                    setSettings.AuthenticationList.ElementAt(i).Transport = Transport.HTTPS;
                }
            }
            // Priorities are renumbered in list order, replacing the copied values, so the host
            // receives 1..n without gaps.
            for (int i = 0; i < validAuthentication_List.Count; i++)
            {
                setSettings.AuthenticationList.ElementAt(i).Priority = i + 1;
            }
            setSettings.HttpPort = http_Textbox.Text;
            setSettings.HttpsPort = https_Textbox.Text;
            if ((http_checkbox.IsChecked == true) && (https_checkbox.IsChecked == true))
                setSettings.DefaultTransport = Transport.Both;
            else if ((http_checkbox.IsChecked == true))
                setSettings.DefaultTransport = Transport.HTTP;
            else
                setSettings.DefaultTransport = Transport.HTTPS;
            // Only scheme changes and per-row field flags count here; the certificate and cloud
            // flags do not set AuthenticationListChanged. The matching flags are then reset so the
            // saved rows no longer read as edited.
            bool authenticationEntryChanged = selectedItem_Authentication.Exists(x => (x.UsernameChanged || x.PasswordChanged || x.ConfirmPasswordChanged || x.AuthIdentifierChanged));
            if (AuthenticationChanged || authenticationEntryChanged)
            {
                setSettings.AuthenticationListChanged = true;
                selectedItem_Authentication.FindAll(x => x.UsernameChanged || x.PasswordChanged || x.ConfirmPasswordChanged || x.AuthIdentifierChanged).ForEach((x) =>
                {
                    x.UsernameChanged = x.PasswordChanged = x.ConfirmPasswordChanged = x.AuthIdentifierChanged = false;
                }
                );
            }
            this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidatedSave");
            // SelfSignedCert.CertStatus is the baseline the self-signed checkbox handlers compare
            // against, so writing it here makes the current checkbox state the unchanged state.
            if (SelfSigned_Checkbox.IsChecked == true)
            {
                SelfSignedCert.CertStatus = true;
                setSettings.IgnoreCertificate = true;
                SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked");
            }
            else
            {
                SelfSignedCert.CertStatus = false;
                setSettings.IgnoreCertificate = false;
                SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked");
            }
            // The self-signed option is enabled whenever HTTPS is part of the transport and
            // disabled for HTTP only. When neither box is checked it is left as it was.
            if ((http_checkbox.IsChecked == true) && (https_checkbox.IsChecked == true))
            {
                SelfSigned_Checkbox.IsEnabled = true;
            }
            else if (https_checkbox.IsChecked == true)
            {
                SelfSigned_Checkbox.IsEnabled = true;
            }
            else if (http_checkbox.IsChecked == true)
            {
                SelfSigned_Checkbox.IsEnabled = false;
            }
            // Cloud details are filled only when enabled. The certificate paths are built under a
            // certs folder in the parent of the process's current working directory, not the
            // executable's folder. The key and certificate paths name the same PEM file.
            if (Enable_cloud_details_checkbox.IsChecked == true)
            {
                setSettings.acmsSettings = new ACMSSettings();
                setSettings.acmsSettings.Enable = true;
                setSettings.acmsSettings.ServerName = servername_Textbox.Text;
                string dashdirectory = Directory.GetParent(Directory.GetCurrentDirectory()).ToString();
                setSettings.acmsSettings.CaPath = Path.Combine(dashdirectory, "certs", "acmscert.pem");
                setSettings.acmsSettings.KeyPath = Path.Combine(dashdirectory, "certs", "consolecert.pem");
                setSettings.acmsSettings.CertPath = Path.Combine(dashdirectory, "certs", "consolecert.pem");
            }
        }
        /// <summary>
        /// Appends, in grid order, the same row objects whose scheme is not NOTUSED. The caller's
        /// list must start empty.
        /// </summary>
        private void getValid_AuthenticationList(ref List<AuthenticationList_ConfirmPassword> validAuthentication_List)
        {
            for (int i = 0; i < selectedItem_Authentication.Count; i++)
            {
                if (!selectedItem_Authentication.ElementAt(i).Scheme.Equals(Authentication.NOTUSED))
                {
                    validAuthentication_List.Add(selectedItem_Authentication.ElementAt(i));
                }
            }
        }
        /// <summary>
        /// Marks one cell with a 2-pixel red border. The row container exists only once the grid
        /// has generated it, which is why Window_Loaded calls UpdateLayout before its first marking
        /// pass.
        /// </summary>
        private void DataGridCell_RedBorder(int row_Index, int column_Index)
        {
            DataGridRow currentRow = (DataGridRow)authentication_Datagrid.ItemContainerGenerator.ContainerFromIndex(row_Index);
            var cell = DataGridHelper.GetCell(authentication_Datagrid, currentRow, column_Index);
            cell.BorderBrush = Brushes.Red;
            cell.BorderThickness = new Thickness(2);

        }
        /// <summary>
        /// Copies every editable row, including NOTUSED ones, into getSettings.AuthenticationList
        /// by index, plus the transport, ports and certificate flag from the request just sent. It
        /// needs getSettings to hold at least as many rows as the editable list, which AddRow and
        /// Delete maintain. The self-signed label changes only when the button caption equals
        /// "Save".
        /// </summary>
        private void Load_GetSettings(ref SettingClass setSettings)
        {
            for (int i = 0; i < selectedItem_Authentication.Count; i++)
            {
                getSettings.AuthenticationList.ElementAt(i).Identifier = selectedItem_Authentication.ElementAt(i).Identifier;
                getSettings.AuthenticationList.ElementAt(i).Username = selectedItem_Authentication.ElementAt(i).Username;
                getSettings.AuthenticationList.ElementAt(i).Password = selectedItem_Authentication.ElementAt(i).Password;
                getSettings.AuthenticationList.ElementAt(i).Priority = selectedItem_Authentication.ElementAt(i).Priority;
                getSettings.AuthenticationList.ElementAt(i).Scheme = selectedItem_Authentication.ElementAt(i).Scheme;
                getSettings.AuthenticationList.ElementAt(i).SchemeString = selectedItem_Authentication.ElementAt(i).SchemeString;
                if ((http_checkbox.IsChecked == true) && (https_checkbox.IsChecked == true))
                {
                    getSettings.AuthenticationList.ElementAt(i).Port = Int32.Parse(https_Textbox.Text);
                    getSettings.AuthenticationList.ElementAt(i).Transport = Transport.Both;
                }
                else if ((http_checkbox.IsChecked == true))
                {
                    getSettings.AuthenticationList.ElementAt(i).Port = Int32.Parse(http_Textbox.Text);
                    getSettings.AuthenticationList.ElementAt(i).Transport = Transport.HTTP;
                }
                else
                {
                    getSettings.AuthenticationList.ElementAt(i).Port = Int32.Parse(https_Textbox.Text);
                    getSettings.AuthenticationList.ElementAt(i).Transport = Transport.HTTPS;
                }
            }
            getSettings.DefaultTransport = setSettings.DefaultTransport;
            getSettings.HttpPort = setSettings.HttpPort;
            getSettings.HttpsPort = setSettings.HttpsPort;
            getSettings.IgnoreCertificate = setSettings.IgnoreCertificate;
            this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidatedSave");
            if (SelfSigned_Checkbox.IsChecked == true)
            {
                SelfSignedCert.CertStatus = true;
                setSettings.IgnoreCertificate = true;
                if (authentication_apply_button.Content.ToString().Equals("Save"))
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Save");
                }
            }
            else
            {
                SelfSignedCert.CertStatus = false;
                setSettings.IgnoreCertificate = false;
                if (authentication_apply_button.Content.ToString().Equals("Save"))
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Save");
                }

            }
            if ((http_checkbox.IsChecked == true) && (https_checkbox.IsChecked == true))
            {
                SelfSigned_Checkbox.IsEnabled = true;
            }
            else if (https_checkbox.IsChecked == true)
            {
                SelfSigned_Checkbox.IsEnabled = true;
            }
            else if (http_checkbox.IsChecked == true)
            {
                SelfSigned_Checkbox.IsEnabled = false;
            }
        }
        /// <summary>
        /// Worked cases: "" gives 1; "80" gives 0; "0", "-5" and "70000" give 2; "abc" and
        /// "99999999999" give 3, because TryParse rejects values that overflow int. Leading or
        /// trailing spaces are accepted by int.TryParse, so " 80" is valid, and Int32.Parse later
        /// reads it the same way.
        /// </summary>
        private int check_PortValidity(String inputString)
        {

            if (inputString.Equals(string.Empty))
                return 1;
            int value;
            if (int.TryParse(inputString, out value))
            {
                if (value <= 0 || value > 65535)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 3;
            }

        }
        /// <summary>
        /// Rejects blank or whitespace-only values and anything longer than Global.PASSWORD_LENGTH,
        /// setting the matching alert text.
        /// </summary>
        private bool ValidatePassword(String inputString)
        {
            if (string.IsNullOrWhiteSpace(inputString))
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("PasswordNotBlank");
                return false;
            }
            if (inputString.Length > Global.PASSWORD_LENGTH)
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("PasswordLengthLimit");
                return false;
            }
            return true;

        }
        /// <summary>
        /// Same rules as ValidatePassword, with a separate blank-value message.
        /// </summary>
        private bool ValidateConfirmPassword(String inputString)
        {
            if (string.IsNullOrWhiteSpace(inputString))
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("ConfirmPasswordNotBlank");
                return false;
            }
            if (inputString.Length > Global.PASSWORD_LENGTH)
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("PasswordLengthLimit");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks in order: blank, contains a space, first character not a letter or digit, longer
        /// than Global.DIGEST_USERNAME_LENGTH. For example, "1admin" passes and ".admin" fails on
        /// the first character. The same length limit applies to every scheme, GSSUSER included.
        /// </summary>
        private bool ValidateUsername(String inputString)
        {

            if (string.IsNullOrWhiteSpace(inputString))
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("UsernameNotBlank");
                return false;
            }
            if (inputString.Contains(" "))
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("Settings_Usernamewithwhitespace");
                return false;
            }
            if (!Char.IsLetterOrDigit(inputString.ToCharArray()[0]))
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("Settings_UsernameWrongFormat");
                return false;
            }
            if (inputString.Length > Global.DIGEST_USERNAME_LENGTH)
            {
                this.alert_credentials.Text = Global.rmLookup.GetString("UsernameLengthLimit");
                return false;
            }
            return true;

        }
        /// <summary>
        /// Returns 0 for a usable name, 1 for blank or whitespace-only, and 2 when longer than
        /// Global.AD_USERNAME_LENGTH. Unlike the other validators it sets no alert text.
        /// </summary>
        private int ValidateActiveDirectoryUsername(String inputString)
        {
            if (string.IsNullOrWhiteSpace(inputString))
            {
                return 1;
            }
            if (inputString.Length > Global.AD_USERNAME_LENGTH)
            {
                return 2;
            }
            return 0;

        }

        /// <summary>
        /// Cancel is the default result, so dismissing the dialog keeps the pending edits. Callers
        /// treat any result other than Cancel as permission to discard.
        /// </summary>
        private MessageBoxResult ShowMessage()
        {
            string _dialogMessage = "There are pending changes. Do you want to continue without saving?";
            MessageBoxButton _messageBoxButton = MessageBoxButton.OKCancel;
            MessageBoxImage _messageBoxImage = MessageBoxImage.Exclamation;
            MessageBoxResult _messageBoxResult = MessageBox.Show(this, _dialogMessage, _MODULE_, _messageBoxButton, _messageBoxImage, MessageBoxResult.Cancel);
            return _messageBoxResult;
        }
        #endregion
        /// <summary>
        /// Mirror of the HTTP port handler for the HTTPS text box. It compares against the stored
        /// HttpsPort and writes the same PortChanged flag.
        /// </summary>
        private void httpstxtbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.alert_Authentication.Visibility = Visibility.Hidden;
                this.alert_credentials.Visibility = Visibility.Hidden;
                this.alert_HTTPSport.Visibility = Visibility.Hidden;
                https_Textbox.BorderBrush = Brushes.Black;
                https_Textbox.BorderThickness = new Thickness(1);
                if (this.ConnectivityApplyValidity)
                {

                    if (getSettings.HttpsPort.Equals(https_Textbox.Text))
                    {
                        PortChanged = false;
                        ChangeApplyButtonAuthentication();
                    }
                    else
                    {
                        PortChanged = true;
                        ChangeApplyButtonAuthentication();
                        authentication_apply_button.IsEnabled = true;

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Single place that turns the dirty state into UI state. In order of precedence: any
        /// authentication, certificate or cloud change; a port or transport change; a row added; a
        /// row deleted. Any of these enables the button with the Validate caption. Otherwise the
        /// button is disabled with the Save caption. It returns early before the rows exist, and
        /// finally sets the self-signed checkbox's enablement from the transport boxes.
        /// </summary>
        private void ChangeApplyButtonAuthentication()
        {
            if (selectedItem_Authentication == null)
            {
                return;
            }
            // The certificate and cloud flags sit inside the per-row Exists predicate, and Exists
            // on an empty list is false, so those flags count only while at least one row exists.
            bool authenticationEntryChanged = selectedItem_Authentication.Exists(x => (x.UsernameChanged || x.PasswordChanged || x.ConfirmPasswordChanged || x.AuthIdentifierChanged || CertificateChanged || ServerNameChanged || EnablecloudStatusChanged));
            if (AuthenticationChanged || authenticationEntryChanged)
            {
                this.authentication_apply_button.IsEnabled = true;
                this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidateSave");
                this.credentials_next_button.Content = Global.rmLookup.GetString("ValidateSave");
                if (SelfSigned_Checkbox.IsChecked == true)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Validate");
                }
                else if (SelfSigned_Checkbox.IsChecked == false)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Validate");
                }

            }
            else if (PortChanged || RadioButtonChanged)
            {
                this.authentication_apply_button.IsEnabled = true;
                this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidateSave");
                this.credentials_next_button.Content = Global.rmLookup.GetString("ValidateSave");
                if (SelfSigned_Checkbox.IsChecked == true)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Validate");
                }
                else if (SelfSigned_Checkbox.IsChecked == false)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Validate");
                }


            }
            else if (Global.IsrowAdded)
            {


                this.authentication_apply_button.IsEnabled = true;
                this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidateSave");
                this.credentials_next_button.Content = Global.rmLookup.GetString("ValidateSave");
                if (SelfSigned_Checkbox.IsChecked == true)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Validate");
                }
                else if (SelfSigned_Checkbox.IsChecked == false)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Validate");
                }

            }
            else if (Global.IsrowDeleted)
            {


                this.authentication_apply_button.IsEnabled = true;
                this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidateSave");
                this.credentials_next_button.Content = Global.rmLookup.GetString("ValidateSave");
                if (SelfSigned_Checkbox.IsChecked == true)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Validate");
                }
                else if (SelfSigned_Checkbox.IsChecked == false)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Validate");
                }

            }
            else
            {
                // Nothing differs from the baseline, so the button is disabled. Window_Closing and
                // the About button treat a disabled button as having no unsaved edits.
                this.authentication_apply_button.IsEnabled = false;
                this.authentication_apply_button.Content = Global.rmLookup.GetString("ValidatedSave");
                this.credentials_next_button.Content = Global.rmLookup.GetString("ValidateSave");
                if (SelfSigned_Checkbox.IsChecked == true)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Save");
                }
                else if (SelfSigned_Checkbox.IsChecked == false)
                {
                    SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Save");
                }

            }
            // HTTPS alone or together with HTTP enables the self-signed option; HTTP alone or no
            // transport disables it.
            if ((http_checkbox.IsChecked == true) && (https_checkbox.IsChecked == true))
            {
                SelfSigned_Checkbox.IsEnabled = true;
            }
            else if (https_checkbox.IsChecked == true)
            {
                SelfSigned_Checkbox.IsEnabled = true;
            }
            else if ((http_checkbox.IsChecked == true))
            {
                SelfSigned_Checkbox.IsEnabled = false;
            }
            else if (http_checkbox.IsChecked == false)
            {
                SelfSigned_Checkbox.IsEnabled = false;
            }
            else if (https_checkbox.IsChecked == false)
            {
                SelfSigned_Checkbox.IsEnabled = false;
            }

        }

        /// <summary>
        /// The apply button's enabled state is the unsaved-changes signal. Cancelling the prompt
        /// returns to the Authentication tab and keeps the window open. Otherwise the timer is
        /// detached and stopped so it no longer ticks against a closed window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (authentication_apply_button.IsEnabled)
            {
                MessageBoxResult messageBoxResult = ShowMessage();
                if (messageBoxResult.Equals(MessageBoxResult.Cancel))
                {
                    this.authenticationFocus();
                    e.Cancel = true;
                    return;
                }
            }
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH Settings window closed");
        }

        /// <summary>
        /// Hides stale alerts and re-enables the self-signed option. After load it records a
        /// transport change, and ChangeApplyButtonAuthentication then sets the final self-signed
        /// enablement.
        /// </summary>
        private void httpcheckbox_Checked(object sender, RoutedEventArgs e)
        {
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;
            this.alert_managementports.Visibility = Visibility.Hidden;
            SelfSigned_Checkbox.IsEnabled = true;
            if (this.ConnectivityApplyValidity)
            {
                RadioButtonChanged = true;
                ChangeApplyButtonAuthentication();
                authentication_apply_button.IsEnabled = true;
            }
        }
        /// <summary>
        /// Same as the HTTP handler for the HTTPS checkbox.
        /// </summary>
        private void httpscheckbox_Checked(object sender, RoutedEventArgs e)
        {
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;
            SelfSigned_Checkbox.IsEnabled = true;
            this.alert_managementports.Visibility = Visibility.Hidden;
            if (this.ConnectivityApplyValidity)
            {
                RadioButtonChanged = true;
                authentication_apply_button.IsEnabled = true;
                ChangeApplyButtonAuthentication();
            }
        }


        /// <summary>
        /// Sends GETALLSETTINGS with the session JSON as the body and decodes the reply in two
        /// passes. A host error is shown but does not stop loading if settings came back. It fills
        /// the controls, builds the row lists and labels, and only then sets
        /// ConnectivityApplyValidity, so the events raised while filling are not treated as edits.
        /// With no settings in the reply, nothing below runs: the busy icon stays and the grid
        /// stays hidden.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                Log.Trace("DASH Settings window loading");
                this.busyIcon.Visibility = Visibility.Visible;
                Authentication_grid.Visibility = Visibility.Hidden;
                string command = Command.GETALLSETTINGS;
                string request = await Global.SESSIONIDJSON;
                Log.Debug("Sending '" + command + "'.");
                string response = await Global.RestRequestAsync(command, request);
                Log.Debug("'" + command + "' completed");

                DeserializeRestErrorSettings responseSettings = new DeserializeRestErrorSettings();
                DeserializeRestErrorSettingsStrings responseSettingsStrings = (DeserializeRestErrorSettingsStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorSettingsStrings));
                responseSettings.error = (WinError)JSONDoubleSerializable.ReadToObject(responseSettingsStrings.error, typeof(WinError));
                responseSettings.settings = (SettingClass)JSONDoubleSerializable.ReadToObject(responseSettingsStrings.settings, typeof(SettingClass));
                try
                {
                    Global.CheckForHostErrorRest(responseSettings.error);
                }
                catch (HostException he)
                {
                    Log.Trace(he.Message);
                    if (he.ErrorCode > 0)
                    {
                        MessageBox.Show(this, he.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);

                    }

                }
                if (responseSettings.settings != null)
                {
                    getSettings = responseSettings.settings;
                    // Assumes the reply always includes acmsSettings. The server name box is
                    // usable only while cloud details are enabled.
                    Enable_cloud_details_checkbox.IsChecked = responseSettings.settings.acmsSettings.Enable;
                    if (responseSettings.settings.acmsSettings.Enable)
                    {
                        servername_Textbox.IsEnabled = true;
                        servername_Textbox.Text = responseSettings.settings.acmsSettings.ServerName;
                    }
                    else
                    {
                        servername_Textbox.IsEnabled = false;
                    }

                    http_Textbox.Text = responseSettings.settings.HttpPort;
                    https_Textbox.Text = responseSettings.settings.HttpsPort;
                    // Any transport other than Both or HTTP checks only HTTPS. The Checked events
                    // raised here do not mark changes because the load gate is still closed.
                    if (responseSettings.settings.DefaultTransport.Equals(Transport.Both))
                    {
                        http_checkbox.IsChecked = true;
                        https_checkbox.IsChecked = true;
                    }
                    else if (responseSettings.settings.DefaultTransport.Equals(Transport.HTTP))
                    {
                        http_checkbox.IsChecked = true;
                    }
                    else
                    {
                        https_checkbox.IsChecked = true;
                    }
                    // When the host reports no domain support, GSSUSER is removed from the scheme
                    // dictionary that the row combo boxes list. The dictionary is reached through
                    // its type, so the removal is not confined to this window. Otherwise the
                    // domain name is appended to the label and shown.
                    if (!responseSettings.settings.DomainEnabled)
                    {
                        Authentication_Schemes.authenticationScheme_Dictionary.Remove(Authentication.GSSUSER);
                    }
                    else
                    {
                        this.authentication_ActiveDirectory_domainName_Label.Content += " '" + responseSettings.settings.DomainName + "' ";
                        this.authentication_ActiveDirectory_domainName_Label.Visibility = Visibility.Visible;
                    }
                    // Server rows are sorted by priority and renumbered 1..n. For example,
                    // priorities [3, 1, 2] become rows ordered 1, 2, 3. The editable list gets one
                    // empty row per server row, filled further down.
                    if (responseSettings.settings.AuthenticationList != null)
                    {
                        number_Of_ValidAuthentications = responseSettings.settings.AuthenticationList.Count;
                        responseSettings.settings.AuthenticationList =
                            responseSettings.settings.AuthenticationList.OrderBy(o => o.Priority).ToList();
                        selectedItem_Authentication = new List<AuthenticationList_ConfirmPassword>();
                        for (int i = 0; i < responseSettings.settings.AuthenticationList.Count; i++)
                        {
                            selectedItem_Authentication.Add(new AuthenticationList_ConfirmPassword());
                        }

                        authenticationList = new List<AuthenticationList>();

                        for (int i = 0; i < responseSettings.settings.AuthenticationList.Count; i++)
                        {
                            authenticationList.Add(new AuthenticationList { Priority = 1, Scheme = Authentication.NOTUSED });
                        }
                        if (responseSettings.settings.AuthenticationList.Count != authenticationList.Count)
                        {
                            for (int i = responseSettings.settings.AuthenticationList.Count; i < authenticationList.Count; i++)
                            {
                                responseSettings.settings.AuthenticationList.Add(authenticationList.ElementAt(i));
                            }
                        }
                        for (int i = 0; i < responseSettings.settings.AuthenticationList.Count; i++)
                        {
                            responseSettings.settings.AuthenticationList.ElementAt(i).Priority = i + 1;
                        }
                        authenticationList = responseSettings.settings.AuthenticationList;
                        authentication_Datagrid.ItemsSource = selectedItem_Authentication;
                    }
                    else
                    {
                        number_Of_ValidAuthentications = 0;
                        selectedItem_Authentication = new List<AuthenticationList_ConfirmPassword>();
                        selectedItem_Authentication.Add(new AuthenticationList_ConfirmPassword());
                        authenticationList = new List<AuthenticationList>();
                        authenticationList.Add(new AuthenticationList { Priority = 1, Scheme = Authentication.NOTUSED });
                        responseSettings.settings.AuthenticationList = authenticationList;
                        authentication_Datagrid.ItemsSource = selectedItem_Authentication;
                        this.ChangeApplyButtonAuthentication();
                        this.EnableAddbutton();
                    }
                    // SchemeString is the display text for each row's scheme. Any scheme other
                    // than DIGEST or GSSUSER is shown with the NOTUSED text.
                    for (int i = 0; i < responseSettings.settings.AuthenticationList.Count; i++)
                    {
                        AuthenticationList currentRow = responseSettings.settings.AuthenticationList.ElementAt(i);
                        if (currentRow.Scheme.Equals(Authentication.DIGEST))
                        {
                            responseSettings.settings.AuthenticationList.ElementAt(i).SchemeString = Authentication_Schemes.authenticationScheme_Dictionary[Authentication.DIGEST];
                        }
                        else if (currentRow.Scheme.Equals(Authentication.GSSUSER))
                        {
                            responseSettings.settings.AuthenticationList.ElementAt(i).SchemeString = Authentication_Schemes.authenticationScheme_Dictionary[Authentication.GSSUSER]; ;
                        }
                        else
                        {
                            responseSettings.settings.AuthenticationList.ElementAt(i).SchemeString = Authentication_Schemes.authenticationScheme_Dictionary[Authentication.NOTUSED];
                        }

                    }
                    if (selectedItem_Authentication.Count >= AUTHENTICATION_MAX_COUNT)
                    {
                        AddButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        AddButton.Visibility = Visibility.Visible;
                    }
                    // Sets both the checkbox and the CertStatus baseline from the host value, so
                    // the checkbox starts out as unchanged.
                    if (!responseSettings.settings.IgnoreCertificate)
                    {
                        SelfSigned_Checkbox.IsChecked = false;
                        SelfSignedCert.CertStatus = false;
                        SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_UnCheked_Save");
                    }
                    else
                    {
                        SelfSigned_Checkbox.IsChecked = true;
                        SelfSignedCert.CertStatus = true;
                        SelfSigned_Validate_Label.Text = Global.rmLookup.GetString("SelfSigned_Validate_Label_Cheked_Save");
                    }
                    if ((http_checkbox.IsChecked == true) && (https_checkbox.IsChecked == true))
                    {
                        SelfSigned_Checkbox.IsEnabled = true;
                    }
                    else if (https_checkbox.IsChecked == true)
                    {
                        SelfSigned_Checkbox.IsEnabled = true;
                    }
                    else if (http_checkbox.IsChecked == true)
                    {
                        SelfSigned_Checkbox.IsEnabled = false;
                    }
                    // Fills the editable rows from the server rows. ConfirmPassword is seeded with
                    // the stored password, so unchanged rows pass the confirmation check without
                    // retyping.
                    for (int i = 0; i < responseSettings.settings.AuthenticationList.Count; i++)
                    {
                        selectedItem_Authentication.ElementAt(i).Identifier = responseSettings.settings.AuthenticationList.ElementAt(i).Identifier;
                        selectedItem_Authentication.ElementAt(i).Username = responseSettings.settings.AuthenticationList.ElementAt(i).Username;
                        selectedItem_Authentication.ElementAt(i).Password = responseSettings.settings.AuthenticationList.ElementAt(i).Password;
                        selectedItem_Authentication.ElementAt(i).ConfirmPassword = responseSettings.settings.AuthenticationList.ElementAt(i).Password;
                        selectedItem_Authentication.ElementAt(i).Scheme = responseSettings.settings.AuthenticationList.ElementAt(i).Scheme;
                        selectedItem_Authentication.ElementAt(i).Port = responseSettings.settings.AuthenticationList.ElementAt(i).Port;
                        selectedItem_Authentication.ElementAt(i).Transport = responseSettings.settings.AuthenticationList.ElementAt(i).Transport;
                        selectedItem_Authentication.ElementAt(i).SchemeString = responseSettings.settings.AuthenticationList.ElementAt(i).SchemeString;
                        selectedItem_Authentication.ElementAt(i).Priority = responseSettings.settings.AuthenticationList.ElementAt(i).Priority;
                    }
                    authentication_Datagrid.Items.Refresh();
                    ApplicationName.Content = responseSettings.settings.AppName;
                    ApplicationVersion.Content = responseSettings.settings.AppVersion;
                    WebService.Content = Global.CONNECTED_WEBSERVICE;
                    WebPort.Content = Global.CONNECTED_WEBPORT;
                    AlertPort.Content = Global.CONNTECTED_ALERTPORT;
                    AlertPortHTTPS.Content = Global.CONNTECTED_ALERTPORT_HTTPS;
                    // Opens the change-detection gate, arms the one-shot row-0 selection, and
                    // marks that the theme combo should restore the stored choice on later loads.
                    this.ConnectivityApplyValidity = true;
                    windowLoadCompleted = true;
                    Global._LoadingSettingsWindowfirsttime = false;
                    this.credentialsFocus();
                    // Forces the grid to generate row containers so the cell lookups in the
                    // identifier check below can find cells.
                    this.authentication_Datagrid.UpdateLayout();
                    // Marks identifiers on used rows that already break the identifier rules in
                    // the data received from the server.
                    for (int i = 0; i < selectedItem_Authentication.Count; i++)
                    {
                        if (selectedItem_Authentication != null && !selectedItem_Authentication[i].Scheme.Equals(Authentication.NOTUSED) && !ValidateAuthIdentifier(selectedItem_Authentication.ElementAt(i).Identifier, selectedItem_Authentication))
                        {
                            DataGridCell_RedBorder(i, 1);
                            this.alert_credentials.Visibility = Visibility.Visible;
                        }
                    }
                    Authentication_grid.Visibility = Visibility.Visible;
                    this.busyIcon.Visibility = Visibility.Hidden;
                    Log.Trace("DASH Settings window loading completed");
                }
            }
            catch (Exception ex)
            {
                Log.Trace("Exception : " + ex.Message);
                this.busyIcon.Visibility = Visibility.Hidden;
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Setting SelectedIndex inside the handler raises SelectionChanged again. The flag is
        /// cleared first, so the nested call only records the index. The Add button state is then
        /// refreshed for the new selection.
        /// </summary>
        private void authentication_Datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (windowLoadCompleted)
            {
                windowLoadCompleted = false;
                authentication_Datagrid.SelectedIndex = 0;

            }
            _SelectedTextBoxIndex = authentication_Datagrid.SelectedIndex;
            this.EnableAddbutton();

        }

        /// <summary>
        /// When there are pending edits and the user accepts discarding them, the rows are rebuilt
        /// from getSettings and the About tab is shown, which disables the button. The port texts,
        /// transport checkboxes and self-signed checkbox are then restored from getSettings.
        /// Cancelling goes back to the Authentication tab.
        /// </summary>
        private void about_button_Click(object sender, RoutedEventArgs e)
        {
            if (authentication_apply_button.IsEnabled)
            {
                MessageBoxResult messageBoxResult = ShowMessage();
                if (messageBoxResult.Equals(MessageBoxResult.Cancel))
                {
                    this.authenticationFocus();
                    return;
                }
                else
                {

                    authenticationLostFocus();
                    aboutFocus();

                    http_Textbox.Text = getSettings.HttpPort;
                    https_Textbox.Text = getSettings.HttpsPort;

                    if (getSettings.DefaultTransport.Equals(Transport.Both))
                    {
                        http_checkbox.IsChecked = true;
                        https_checkbox.IsChecked = true;
                    }
                    else if (getSettings.DefaultTransport.Equals(Transport.HTTP))
                    {
                        http_checkbox.IsChecked = true;
                    }
                    else
                    {
                        https_checkbox.IsChecked = true;
                    }
                    if (getSettings.IgnoreCertificate)
                    {
                        SelfSigned_Checkbox.IsChecked = true;
                    }
                    else
                    {
                        SelfSigned_Checkbox.IsChecked = false;
                    }
                }
            }
            else
            {
                this.aboutFocus();
            }
        }
        private void authentication_button_Click(object sender, RoutedEventArgs e)
        {
            this.authenticationFocus();
        }
        /// <summary>
        /// Discards row edits by rebuilding the editable list as new objects copied from
        /// getSettings, with ConfirmPassword seeded from the stored password. The first-time flags
        /// are re-armed so the editors' binding-driven text changes are ignored again. The scheme,
        /// port and transport flags are cleared; the certificate and cloud flags are not.
        /// </summary>
        private void authenticationLostFocus()
        {
            authenticationSchemeCombobox_firsttime = true;
            authIdentifierTextbox_FirstTime = true;
            userNameTextbox_firsttime = true;
            passWordbox_firsttime = true;
            confirmPasswordbox_firsttime = true;
            AuthenticationChanged = false;
            PortChanged = false;
            RadioButtonChanged = false;
            authentication_Datagrid.ItemsSource = null;
            windowLoadCompleted = true;
            selectedItem_Authentication = getSettings.AuthenticationList.Select(stored => new AuthenticationList_ConfirmPassword
            {
                Identifier = stored.Identifier, Username = stored.Username, Password = stored.Password, ConfirmPassword = stored.Password,
                Scheme = stored.Scheme, Port = stored.Port, Transport = stored.Transport, SchemeString = stored.SchemeString, Priority = stored.Priority
            }).ToList();
            authentication_Datagrid.ItemsSource = selectedItem_Authentication;
            authentication_Datagrid.Items.Refresh();
        }
        /// <summary>
        /// Selects the Authentication tab and shows it as active: dark gray for the active tab and
        /// its button, light gray for the others.
        /// </summary>
        private void authenticationFocus()
        {
            this.Authentication_tabitem.IsSelected = true;
            this.Authentication_tabitem.Background = System.Windows.Media.Brushes.DarkGray;
            this.authentication_button.Background = System.Windows.Media.Brushes.DarkGray;
            this.About_tabitem.Background = System.Windows.Media.Brushes.LightGray;
            this.about_button.Background = System.Windows.Media.Brushes.LightGray;
            this.Credentials_tabitem.Background = System.Windows.Media.Brushes.LightGray;
            this.credentials_button.Background = System.Windows.Media.Brushes.LightGray;
        }
        /// <summary>
        /// Besides switching tabs, this disables the apply button and hides the alerts, which also
        /// clears the pending-changes signal checked on close.
        /// </summary>
        private void aboutFocus()
        {
            this.About_tabitem.IsSelected = true;
            this.About_tabitem.Background = System.Windows.Media.Brushes.DarkGray;
            this.Authentication_tabitem.Background = System.Windows.Media.Brushes.LightGray;
            this.Credentials_tabitem.Background = System.Windows.Media.Brushes.LightGray;
            this.credentials_button.Background = System.Windows.Media.Brushes.LightGray;
            this.about_button.Background = System.Windows.Media.Brushes.DarkGray;
            this.authentication_button.Background = System.Windows.Media.Brushes.LightGray;
            this.authentication_apply_button.IsEnabled = false;
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;

            this.about_button.Focus();

        }
        /// <summary>
        /// Selects the whole text only when focus arrived by Tab, detected by the Tab key still
        /// being down, so a mouse click places the caret normally.
        /// </summary>
        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                ((TextBox)sender).SelectAll();
            }
        }
        private void Passwordbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                ((PasswordBox)sender).SelectAll();
            }
        }
        /// <summary>
        /// Copy is always refused on the password editors. CanExecute is queried at many moments,
        /// so the warning appears only when the C key is physically down at that moment.
        /// </summary>
        private void Password_CommandBinding_CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {

            e.CanExecute = false;
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.C))
            {
                alert_credentials.Text = Global.rmLookup.GetString("settings_PasswordCopyMessage");
                alert_credentials.Foreground = System.Windows.Media.Brushes.Red;
                alert_credentials.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Same as the copy handler for Cut, keyed on X.
        /// </summary>
        private void Password_CommandBinding_CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.X))
            {
                alert_credentials.Text = Global.rmLookup.GetString("settings_PasswordCutMessage");
                alert_credentials.Foreground = System.Windows.Media.Brushes.Red;
                alert_credentials.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Paste is refused too, which means the stored password is built only from typed
        /// characters. The warning appears only while V is down.
        /// </summary>
        private void Password_CommandBinding_CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.V))
            {
                alert_credentials.Text = Global.rmLookup.GetString("settings_PasswordPasteMessage");
                alert_credentials.Foreground = System.Windows.Media.Brushes.Red;
                alert_credentials.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// F1 on the About tab opens the About help topic.
        /// </summary>
        private void About_tabitem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_About, "#about");
            }
        }
        /// <summary>
        /// The connectivity tab uses the authentication help topic.
        /// </summary>
        private void Connectivity_tabitem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Authentication, "#authentication");
            }
        }
        private void Authentication_tabitem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Authentication, "#authentication");
            }
        }
        private void authentication_help_button_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Authentication, "#authentication");
        }
        private void connectivity_help_button_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Authentication, "#authentication");
        }

        private void about_help_button_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_About, "#about");
        }

        /// <summary>
        /// UseShellExecute is set explicitly because on .NET Core and later it defaults to false,
        /// and a URL can be opened only through the shell.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// After the user agrees to discard, the button is disabled before Close so that
        /// Window_Closing, which Close raises, does not ask a second time.
        /// </summary>
        private void close_button_Click(object sender, RoutedEventArgs e)
        {
            if (authentication_apply_button.IsEnabled)
            {
                MessageBoxResult messageBoxResult = ShowMessage();
                if (messageBoxResult.Equals(MessageBoxResult.Cancel))
                {
                    this.authenticationFocus();
                    return;
                }
                authentication_apply_button.IsEnabled = false;
            }
            dispatcherTimer.Tick -= getaccentcolor;
            this.Close();
            dispatcherTimer.Stop();
            Log.Trace("DASH Settings window closed");
        }

        /// <summary>
        /// Ignored until the user first interacts with a scheme combo, because binding its initial
        /// value also raises SelectionChanged. The selected text is mapped to a scheme by matching
        /// the resource texts; unknown text keeps the old scheme but still updates SchemeString.
        /// Rows are then compared with getSettings by index. The first differing scheme sets
        /// AuthenticationChanged, and a matching NOTUSED row ends the scan. For example, stored
        /// [DIGEST, DIGEST] with row 1 changed to GSSUSER gives true.
        /// </summary>
        private void Scheme_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (authenticationSchemeCombobox_firsttime)
            {
                return;
            }
            Hide_AlertMessages();
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;
            string selectedText = (sender as ComboBox).SelectedItem as string;
            schemeComboboxSelectedItem = selectedText;
            int selectedIndex = this.authentication_Datagrid.SelectedIndex;
            if (selectedIndex >= 0)
            {
                var row = (DataGridRow)authentication_Datagrid.ItemContainerGenerator.ContainerFromIndex(selectedIndex);
                if (selectedText.Equals(Global.rmLookup.GetString("Digest")))
                {
                    selectedItem_Authentication.ElementAt(selectedIndex).Scheme = Authentication.DIGEST;
                }
                else if (selectedText.Equals(Authentication_Schemes.activeDirectoryString))
                {
                    selectedItem_Authentication.ElementAt(selectedIndex).Scheme = Authentication.GSSUSER;
                }
                else if (selectedText.Equals(Global.rmLookup.GetString("NotUsed")))
                {
                    selectedItem_Authentication.ElementAt(selectedIndex).Scheme = Authentication.NOTUSED;
                }
                selectedItem_Authentication.ElementAt(selectedIndex).SchemeString = selectedText;
                row.IsSelected = true;
            }
            for (int i = 0; i < getSettings.AuthenticationList.Count; i++)
            {
                if (getSettings.AuthenticationList.ElementAt(i).Scheme.Equals(selectedItem_Authentication.ElementAt(i).Scheme))
                {
                    AuthenticationChanged = false;
                    ChangeApplyButtonAuthentication();
                    if (selectedItem_Authentication.ElementAt(i).Scheme.Equals(Authentication.NOTUSED))
                    {
                        break;

                    }
                }
                else
                {
                    AuthenticationChanged = true;
                    authentication_apply_button.IsEnabled = true;
                    break;
                }
            }
            ChangeApplyButtonAuthentication();
            this.EnableAddbutton();
        }

        /// <summary>
        /// Close raises Window_Closing, which prompts when the apply button is enabled and may
        /// cancel the close.
        /// </summary>
        private void about_close_button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            dispatcherTimer.Tick -= getaccentcolor;
            dispatcherTimer.Stop();
            Log.Trace("DASH Settings window closed");
        }

        /// <summary>
        /// Stores the typed text in the selected row. A NOTUSED row keeps the text without counting
        /// as a change. Otherwise the text is compared with the stored username at the same index,
        /// and the row's UsernameChanged flag is set or cleared before the button state is
        /// refreshed.
        /// </summary>
        private void userName_Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (userNameTextbox_firsttime)
                {
                    return;
                }
                Hide_AlertMessages();
                this.alert_Authentication.Visibility = Visibility.Hidden;
                this.alert_credentials.Visibility = Visibility.Hidden;
                TextBox textbox = sender as TextBox;
                int selectedIndex = this.authentication_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    selectedItem_Authentication.ElementAt(selectedIndex).Username = textbox.Text;
                    if (selectedItem_Authentication.ElementAt(selectedIndex).Scheme.Equals(Authentication.NOTUSED))
                    {
                        return;
                    }
                    if (getSettings.AuthenticationList.ElementAt(selectedIndex).Username.Equals(textbox.Text))
                    {

                        selectedItem_Authentication.ElementAt(selectedIndex).UsernameChanged = false;
                        ChangeApplyButtonAuthentication();
                    }
                    else
                    {
                        selectedItem_Authentication.ElementAt(selectedIndex).UsernameChanged = true;
                        authentication_apply_button.IsEnabled = true;
                        ChangeApplyButtonAuthentication();
                    }
                }
                this.EnableAddbutton();
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Clears both alert texts, resets their foreground to red, and removes the borders of
        /// cells 1-5 in each row. The loop runs over getSettings.AuthenticationList.Count, which
        /// matches the editable row count only while the two lists are kept in step.
        /// </summary>
        private void Hide_AlertMessages()
        {

             alert_Authentication.Text = string.Empty;
            alert_Authentication.Foreground = new SolidColorBrush(Colors.Red);
            alert_Authentication.Visibility = Visibility.Hidden;

            alert_credentials.Text = string.Empty;
            alert_credentials.Foreground = new SolidColorBrush(Colors.Red);
            alert_credentials.Visibility = Visibility.Hidden;
            for (int i = 0; i < getSettings.AuthenticationList.Count; i++)
            {
                DataGridRow currentRow1 = (DataGridRow)authentication_Datagrid.ItemContainerGenerator.ContainerFromIndex(i);
                var cell = DataGridHelper.GetCell(authentication_Datagrid, currentRow1, 1);
                cell.BorderThickness = new Thickness(0);
                var cell2 = DataGridHelper.GetCell(authentication_Datagrid, currentRow1, 2);
                cell2.BorderThickness = new Thickness(0);
                var cell3 = DataGridHelper.GetCell(authentication_Datagrid, currentRow1, 3);
                cell3.BorderThickness = new Thickness(0);
                var cell4 = DataGridHelper.GetCell(authentication_Datagrid, currentRow1, 4);
                cell4.BorderThickness = new Thickness(0);
                var cell5 = DataGridHelper.GetCell(authentication_Datagrid, currentRow1, 5);
                cell5.BorderThickness = new Thickness(0);

            }
        }

        /// <summary>
        /// The box shows one bullet per trimmed visible character, while the real value is kept in
        /// the row's ConfirmPassword by the PreviewTextInput and PreviewKeyDown handlers. The caret
        /// is sent to the end because the masked text is rewritten on each change. The stored
        /// password is then compared with the typed confirmation to set ConfirmPasswordChanged.
        /// </summary>
        private void confirmPasswordbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                (sender as TextBox).CaretIndex = int.MaxValue;
                TextBox textbox = sender as TextBox;
                string current_password = textbox.Text.Trim();
                string current_password_dot = new string('●', current_password.Length);
                textbox.Text = current_password_dot;
                if (confirmPasswordbox_firsttime)
                {
                    return;
                }
                Hide_AlertMessages();
                this.alert_Authentication.Visibility = Visibility.Hidden;
                this.alert_credentials.Visibility = Visibility.Hidden;
                int selectedIndex = this.authentication_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    if (selectedItem_Authentication.ElementAt(selectedIndex).Scheme.Equals(Authentication.NOTUSED))
                    {
                        return;
                    }
                    if (getSettings.AuthenticationList.ElementAt(selectedIndex).Password.Equals(selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPassword))
                    {
                        selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPasswordChanged = false;
                        ChangeApplyButtonAuthentication();
                    }
                    else
                    {
                        selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPasswordChanged = true;
                        authentication_apply_button.IsEnabled = true;
                        ChangeApplyButtonAuthentication();
                    }
                }
                this.EnableAddbutton();
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Password counterpart of the confirmation handler. It masks the box and compares the
        /// row's real Password, not the bullet text, against the stored password.
        /// </summary>
        private void PassBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                (sender as TextBox).CaretIndex = int.MaxValue;
                TextBox textbox = sender as TextBox;
                string current_password = textbox.Text.Trim();
                string current_password_dot = new string('●', current_password.Length);
                textbox.Text = current_password_dot;
                if (passWordbox_firsttime)
                {
                    return;
                }
                Hide_AlertMessages();
                this.alert_Authentication.Visibility = Visibility.Hidden;
                this.alert_credentials.Visibility = Visibility.Hidden;
                int selectedIndex = this.authentication_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    if (selectedItem_Authentication.ElementAt(selectedIndex).Scheme.Equals(Authentication.NOTUSED))
                    {
                        return;
                    }
                    if (getSettings.AuthenticationList.ElementAt(selectedIndex).Password.Equals(selectedItem_Authentication.ElementAt(selectedIndex).Password))
                    {
                        selectedItem_Authentication.ElementAt(selectedIndex).PasswordChanged = false;
                        ChangeApplyButtonAuthentication();
                    }
                    else
                    {
                        selectedItem_Authentication.ElementAt(selectedIndex).PasswordChanged = true;
                        authentication_apply_button.IsEnabled = true;
                        ChangeApplyButtonAuthentication();
                    }
                }
                this.EnableAddbutton();
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Typing over a selection replaces it, so first as many characters as are selected are
        /// dropped from the end of the stored value, then the typed text is appended. For example,
        /// stored "abcd", two bullets selected, type "x" gives "abx". Edits always work at the end
        /// of the stored value.
        /// </summary>
        private void PassBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            removeSelectedPasswordText(textbox.SelectionLength);
            int selectedIndex = this.authentication_Datagrid.SelectedIndex;
            if (selectedIndex >= 0)
            {
                selectedItem_Authentication.ElementAt(selectedIndex).Password = selectedItem_Authentication.ElementAt(selectedIndex).Password + e.Text;
            }
        }

        /// <summary>
        /// Space is swallowed, so it never reaches the box or the stored value. The first key arms
        /// the change handler, and Tab moves focus to the confirm cell (column 5) of the same row.
        /// Back, or Delete when something lies after the caret or is selected, first drops the
        /// selected count; with no selection it removes one trailing character, for example "abc"
        /// becomes "ab".
        /// </summary>
        private void PassBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
            if (passWordbox_firsttime)
            {
                passWordbox_firsttime = false;
            }
            if (e.Key == Key.Tab)
            {

                ChangeCursorFocus(this.authentication_Datagrid.SelectedIndex, 5);
            }
            TextBox textbox = sender as TextBox;
            if (((e.Key == Key.Back) && textbox.Text.Count() > 0) || ((e.Key == Key.Delete) && (textbox.SelectionLength > 0 || textbox.CaretIndex < textbox.Text.Length)))
            {
                removeSelectedPasswordText(textbox.SelectionLength);
                if (textbox.SelectionLength > 0)
                {
                    return;
                }
                int selectedIndex = this.authentication_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    string password = selectedItem_Authentication.ElementAt(selectedIndex).Password;
                    if (password.Length > 0)
                    {
                        password = password.Remove(password.Length - 1);
                    }
                    selectedItem_Authentication.ElementAt(selectedIndex).Password = password;
                }
            }
        }
        /// <summary>
        /// Removes count characters from the end of the selected row's stored password; a count of
        /// 0 leaves it unchanged.
        /// </summary>
        private void removeSelectedPasswordText(int count)
        {
            int selectedIndex = this.authentication_Datagrid.SelectedIndex;
            if (selectedIndex >= 0)
            {
                string password = selectedItem_Authentication.ElementAt(selectedIndex).Password;

                for (int i = 0; i < count; i++)
                {
                    password = password.Remove(password.Length - 1);
                }
                selectedItem_Authentication.ElementAt(selectedIndex).Password = password;
            }
        }

        /// <summary>
        /// Confirmation counterpart of PassBox_PreviewTextInput, working on ConfirmPassword.
        /// </summary>
        private void confirmPasswordbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            removeSelectedConfirmPasswordText(textbox.SelectionLength);
            int selectedIndex = this.authentication_Datagrid.SelectedIndex;
            if (selectedIndex >= 0)
            {
                selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPassword = selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPassword + e.Text;
            }
        }

        /// <summary>
        /// Same key handling as the password box, except that Tab moves to the identifier cell
        /// (column 1) of the next row.
        /// </summary>
        private void confirmPasswordbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
            if (confirmPasswordbox_firsttime)
            {
                confirmPasswordbox_firsttime = false;
            }
            if (e.Key == Key.Tab)
            {

                ChangeCursorFocus(this.authentication_Datagrid.SelectedIndex + 1, 1);
            }
            TextBox textbox = sender as TextBox;
            if (((e.Key == Key.Back) && textbox.Text.Count() > 0) || ((e.Key == Key.Delete) && (textbox.SelectionLength > 0 || textbox.CaretIndex < textbox.Text.Length)))
            {
                removeSelectedConfirmPasswordText(textbox.SelectionLength);
                if (textbox.SelectionLength > 0)
                {
                    return;
                }
                int selectedIndex = this.authentication_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    string confirmPassword = selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPassword;
                    if (confirmPassword.Length > 0)
                    {
                        confirmPassword = confirmPassword.Remove(confirmPassword.Length - 1);
                    }
                    selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPassword = confirmPassword;
                }
            }
        }

        /// <summary>
        /// Removes count characters from the end of the selected row's stored confirmation.
        /// </summary>
        private void removeSelectedConfirmPasswordText(int count)
        {
            int selectedIndex = this.authentication_Datagrid.SelectedIndex;
            if (selectedIndex >= 0)
            {
                string confirmPassword = selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPassword;
                for (int i = 0; i < count; i++)
                {
                    confirmPassword = confirmPassword.Remove(confirmPassword.Length - 1);
                }
                selectedItem_Authentication.ElementAt(selectedIndex).ConfirmPassword = confirmPassword;
            }
        }


        /// <summary>
        /// Opening the drop-down shows the user is choosing a scheme, so later SelectionChanged
        /// events are processed.
        /// </summary>
        private void SchemeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            authenticationSchemeCombobox_firsttime = false;
        }

        /// <summary>
        /// The first key press arms the username change handler. Tab moves focus to the password
        /// cell (column 4).
        /// </summary>
        private void userName_Textbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            userNameTextbox_firsttime = false;
            if (e.Key == Key.Tab)
            {

                ChangeCursorFocus(this.authentication_Datagrid.SelectedIndex, 4);
            }

        }


        /// <summary>
        /// Each row's combo lists the current values of the shared scheme dictionary, so a GSSUSER
        /// entry removed during load is not offered.
        /// </summary>
        private void SchemeCombobox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).ItemsSource = Authentication_Schemes.authenticationScheme_Dictionary.Values;

        }

        /// <summary>
        /// Tab moves to the username cell (column 3). Enter with the button enabled calls
        /// SaveSettings directly, skipping the Validate step. D or A enables the button and arms
        /// the selection handler.
        /// </summary>
        private void SchemeCombobox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {

                ChangeCursorFocus(this.authentication_Datagrid.SelectedIndex, 3);
            }
            else if ((e.Key == Key.Return) && authentication_apply_button.IsEnabled)
            {
                SaveSettings();
            }
            if (e.Key == Key.D || e.Key == Key.A)
            {
                authentication_apply_button.IsEnabled = true;
                authenticationSchemeCombobox_firsttime = false;
            }
        }
        /// <summary>
        /// Gives the cell logical focus within the window's focus scope. The target row must
        /// already have a generated container.
        /// </summary>
        private void ChangeCursorFocus(int rowIndex, int columnIndex)
        {
            DataGridRow row0 = (DataGridRow)authentication_Datagrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            DataGridCell cell = DataGridHelper.GetCell(authentication_Datagrid, row0, columnIndex);
            FocusManager.SetFocusedElement(this, cell);
        }

        private void SchemeCombobox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                authenticationSchemeCombobox_firsttime = false;
            }
        }

        /// <summary>
        /// The first key press arms the identifier change handler. Tab moves focus to the scheme
        /// cell (column 2).
        /// </summary>
        private void auth_Identifier_Textbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            authIdentifierTextbox_FirstTime = false;

            if (e.Key == Key.Tab)
            {

                ChangeCursorFocus(this.authentication_Datagrid.SelectedIndex, 2);
            }

        }

        /// <summary>
        /// The pattern matches any character outside ASCII letters, digits, '_' and '-'. Setting
        /// Handled drops that character, so "a" is typed and "@" is not.
        /// </summary>
        private void AuthenticationIdentifier_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string checkValidInput = e.Text;
            Regex regEx = new Regex("[^a-zA-Z0-9_-]");
            if (regEx.IsMatch(checkValidInput))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// CertStatus holds the last loaded or saved state. A checkbox value equal to it clears
        /// CertificateChanged, and any other value sets it.
        /// </summary>
        private void SelfSigned_Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;
            if (this.ConnectivityApplyValidity)
            {
                if (SelfSignedCert.CertStatus.Equals(SelfSigned_Checkbox.IsChecked))
                {
                    CertificateChanged = false;
                    ChangeApplyButtonAuthentication();
                }
                else
                {
                    CertificateChanged = true;
                    authentication_apply_button.IsEnabled = true;
                    ChangeApplyButtonAuthentication();
                }
            }
        }

        /// <summary>
        /// Same comparison as the Checked handler. Here the button is left to
        /// ChangeApplyButtonAuthentication instead of being forced on.
        /// </summary>
        private void SelfSigned_Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;
            if (this.ConnectivityApplyValidity)
            {
                if (SelfSignedCert.CertStatus.Equals(SelfSigned_Checkbox.IsChecked))
                {
                    CertificateChanged = false;
                    ChangeApplyButtonAuthentication();
                }
                else
                {
                    CertificateChanged = true;
                    ChangeApplyButtonAuthentication();
                }
            }
        }

        /// <summary>
        /// Starts the auto-update executable from its fixed install folder with the fixed argument
        /// string. The "runas" verb with UseShellExecute asks Windows for elevation. If the file is
        /// missing, an information message is shown instead. Failures to start, including a
        /// declined elevation prompt, are logged and shown.
        /// </summary>
        private void Checkupdate_help_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String s1 = "C:\\Program Files (x86)\\LANLETRA\\AutoUpdate";
                String s2 = " 005";
                FileInfo di = new FileInfo(@Path.Combine(@s1, "LANLETRAAutoUpdate.exe"));
                Process process = new Process();
                if (di.Exists)
                {
                    s1 = "C:\\Program Files (x86)\\LANLETRA\\AutoUpdate\\LANLETRAAutoUpdate.exe";
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = s1;
                    startInfo.Arguments = s2;
                    startInfo.Verb = "runas";
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = true;
                    process.StartInfo = startInfo;
                    process.EnableRaisingEvents = true;
                    process.Start();

                }
                else
                {
                    MessageBox.Show(this, "Auto upgrade functionality not supported on this system.", _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }

        /// <summary>
        /// The tooltip hint is attached only while the box is empty.
        /// </summary>
        private void Https_Textbox_MouseMove(object sender, MouseEventArgs e)
        {
            if (https_Textbox.Text.Equals(string.Empty))
            {
                https_Textbox.ToolTip = Global.rmLookup.GetString("settings_httpsPort_Tooltip");
            }
            else
            {
                https_Textbox.ToolTip = null;
            }
        }

        private void Http_Textbox_MouseMove(object sender, MouseEventArgs e)
        {
            if (http_Textbox.Text.Equals(string.Empty))
            {
                http_Textbox.ToolTip = Global.rmLookup.GetString("settings_httpsPort_Tooltip");
            }
            else
            {
                http_Textbox.ToolTip = null;
            }
        }

        private void credentials_button_Click(object sender, RoutedEventArgs e)
        {
            credentialsFocus();
        }

        /// <summary>
        /// Selects the Credentials tab and highlights it. Unlike aboutFocus, it leaves the apply
        /// button and alerts alone, so pending edits stay pending.
        /// </summary>
        private void credentialsFocus()
        {
            this.Credentials_tabitem.IsSelected = true;
            this.Credentials_tabitem.Background = System.Windows.Media.Brushes.DarkGray;
            this.About_tabitem.Background = System.Windows.Media.Brushes.LightGray;
            this.Authentication_tabitem.Background = System.Windows.Media.Brushes.LightGray;
            this.authentication_button.Background = Brushes.LightGray;
            this.credentials_button.Background = Brushes.DarkGray;
            this.about_button.Background = Brushes.LightGray;
        }

        /// <summary>
        /// Two-step button driven by its caption. "Next" moves to the Authentication tab;
        /// "Validate" runs ValidateEntry and changes the caption to the ValidatedNext text on
        /// success. As with the apply button, the resource values must equal these literals for the
        /// steps to advance.
        /// </summary>
        private void credentials_next_button_Click(object sender, RoutedEventArgs e)
        {
            if (credentials_next_button.Content.ToString().Equals("Next"))
            {

                this.authenticationFocus();
            }
            else if (credentials_next_button.Content.ToString().Equals("Validate"))
            {
                if (ValidateEntry())
                {
                    this.credentials_next_button.Content = Global.rmLookup.GetString("ValidatedNext");
                }
                else
                {
                    this.credentials_next_button.Content = Global.rmLookup.GetString("ValidateSave");
                }
            }
        }

        private void Back_button_Click(object sender, RoutedEventArgs e)
        {
            credentialsFocus();
        }

        /// <summary>
        /// After load, unchecking HTTPS counts as a transport change and enables the apply button.
        /// </summary>
        private void https_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;
            SelfSigned_Checkbox.IsEnabled = true;
            if (this.ConnectivityApplyValidity)
            {
                RadioButtonChanged = true;
                authentication_apply_button.IsEnabled = true;
                ChangeApplyButtonAuthentication();
            }
        }

        /// <summary>
        /// Enabling cloud details unlocks the server name box and, after load, counts as a change.
        /// </summary>
        private void cloud_details_Checked(object sender, RoutedEventArgs e)
        {
            servername_Textbox.IsEnabled = true;
            if (this.ConnectivityApplyValidity)
            {
                ServerNameChanged = true;
                ChangeApplyButtonAuthentication();
                authentication_apply_button.IsEnabled = true;
            }
        }

        /// <summary>
        /// Disabling locks the server name box. After load it also counts as a change, even when
        /// the result matches the stored Enable value.
        /// </summary>
        private void cloud_details_Unchecked(object sender, RoutedEventArgs e)
        {
            servername_Textbox.IsEnabled = false;
            if (this.ConnectivityApplyValidity)
            {
                ServerNameChanged = true;
                ChangeApplyButtonAuthentication();
                authentication_apply_button.IsEnabled = true;
            }
        }

        private void http_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.alert_Authentication.Visibility = Visibility.Hidden;
            this.alert_credentials.Visibility = Visibility.Hidden;
            SelfSigned_Checkbox.IsEnabled = true;
            if (this.ConnectivityApplyValidity)
            {
                RadioButtonChanged = true;
                ChangeApplyButtonAuthentication();
                authentication_apply_button.IsEnabled = true;
            }
        }

        private void credential_help_button_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Authentication, "#authentication");
        }

        /// <summary>
        /// Appends a NOTUSED row with the next priority, for example 3 when two rows exist. The row
        /// is flagged as changed, and a matching baseline row is added to getSettings so
        /// index-based comparisons stay aligned. ItemsSource is reset to null and set again because
        /// a plain List raises no change notifications. The Add button is then hidden at the row
        /// limit and the button states are refreshed.
        /// </summary>
        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int count = selectedItem_Authentication.Count();
                selectedItem_Authentication.Add(new AuthenticationList_ConfirmPassword { Priority = count + 1, Scheme = Authentication.NOTUSED, AuthIdentifierChanged = true });
                Global.IsrowAdded = true;
                for (int i = 0; i < selectedItem_Authentication.Count; i++)
                {
                    AuthenticationList_ConfirmPassword currentRow = selectedItem_Authentication.ElementAt(i);
                    if (currentRow.Scheme.Equals(Authentication.DIGEST))
                    {
                        selectedItem_Authentication.ElementAt(i).SchemeString = Authentication_Schemes.authenticationScheme_Dictionary[Authentication.DIGEST];
                    }
                    else if (currentRow.Scheme.Equals(Authentication.GSSUSER))
                    {
                        selectedItem_Authentication.ElementAt(i).SchemeString = Authentication_Schemes.authenticationScheme_Dictionary[Authentication.GSSUSER]; ;
                    }
                    else
                    {
                        selectedItem_Authentication.ElementAt(i).SchemeString = Authentication_Schemes.authenticationScheme_Dictionary[Authentication.NOTUSED];
                    }
                }
                getSettings.AuthenticationList.Add(new AuthenticationList { Priority = count + 1, Scheme = Authentication.NOTUSED });
                for (int i = count; i < selectedItem_Authentication.Count; i++)
                {
                    getSettings.AuthenticationList.ElementAt(i).Identifier = selectedItem_Authentication.ElementAt(i).Identifier;
                    getSettings.AuthenticationList.ElementAt(i).Username = selectedItem_Authentication.ElementAt(i).Username;
                    getSettings.AuthenticationList.ElementAt(i).Password = selectedItem_Authentication.ElementAt(i).Password;
                    getSettings.AuthenticationList.ElementAt(i).Priority = selectedItem_Authentication.ElementAt(i).Priority;
                    getSettings.AuthenticationList.ElementAt(i).Scheme = selectedItem_Authentication.ElementAt(i).Scheme;
                    getSettings.AuthenticationList.ElementAt(i).SchemeString = selectedItem_Authentication.ElementAt(i).SchemeString;

                }
                authentication_Datagrid.ItemsSource = null;
                authentication_Datagrid.ItemsSource = selectedItem_Authentication;
                authentication_Datagrid.Items.Refresh();
                if (selectedItem_Authentication.Count >= AUTHENTICATION_MAX_COUNT)
                {
                    this.AddButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.AddButton.Visibility = Visibility.Visible;
                }
                Global.IsrowDeleted = true;
                this.ChangeApplyButtonAuthentication();
                this.EnableAddbutton();
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Refuses to remove the last row and asks for confirmation first. Both removals use the
        /// grid's selected index, so the editable list and getSettings lose the same row.
        /// Priorities are renumbered 1..n in both. The first remaining row is flagged as changed so
        /// the deletion registers as a pending edit. An invalid index throws, and the catch reports
        /// it.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem_Authentication.Count == 1)
                {
                    MessageBox.Show("Atleast one athentication scheme must be present", "Firmware Upgrade", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (MessageBox.Show("Do you want to delete the selected Scheme?", "Firmware Upgrade", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                {
                    return;
                }
                selectedItem_Authentication.RemoveAt(authentication_Datagrid.SelectedIndex);
                getSettings.AuthenticationList.RemoveAt(authentication_Datagrid.SelectedIndex);
                for (int i = 0; i < getSettings.AuthenticationList.Count; i++)
                {
                    getSettings.AuthenticationList.ElementAt(i).Priority = i + 1;
                }
                bool PriorityChanged = false;
                for (int i = 0; i < selectedItem_Authentication.Count; i++)
                {
                    if (!PriorityChanged)
                    {
                        PriorityChanged = true;
                        selectedItem_Authentication.ElementAt(i).AuthIdentifierChanged = true;
                    }
                    selectedItem_Authentication.ElementAt(i).Priority = i + 1;
                }
                authentication_Datagrid.ItemsSource = selectedItem_Authentication;
                authentication_Datagrid.Items.Refresh();
                if (selectedItem_Authentication.Count >= AUTHENTICATION_MAX_COUNT)
                {
                    this.AddButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.AddButton.Visibility = Visibility.Visible;
                }
                Global.IsrowDeleted = true;
                this.ChangeApplyButtonAuthentication();
                this.EnableAddbutton();

            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Stores the typed identifier in the selected row. NOTUSED rows do not count as changed.
        /// Otherwise the text is compared with the stored identifier at the same index to set
        /// AuthIdentifierChanged.
        /// </summary>
        private void AuthIdentifier_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (authIdentifierTextbox_FirstTime)
                {
                    return;
                }
                Hide_AlertMessages();
                this.alert_Authentication.Visibility = Visibility.Hidden;
                this.alert_credentials.Visibility = Visibility.Hidden;
                TextBox textbox = sender as TextBox;
                int selectedIndex = this.authentication_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    selectedItem_Authentication.ElementAt(selectedIndex).Identifier = textbox.Text;
                    if (selectedItem_Authentication.ElementAt(selectedIndex).Scheme.Equals(Authentication.NOTUSED))
                    {
                        return;
                    }
                    if (getSettings.AuthenticationList.ElementAt(selectedIndex).Identifier.Equals(textbox.Text))
                    {

                        selectedItem_Authentication.ElementAt(selectedIndex).AuthIdentifierChanged = false;
                        ChangeApplyButtonAuthentication();
                    }
                    else
                    {
                        selectedItem_Authentication.ElementAt(selectedIndex).AuthIdentifierChanged = true;
                        authentication_apply_button.IsEnabled = true;
                        ChangeApplyButtonAuthentication();
                    }
                }
                this.EnableAddbutton();
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void servername_Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// Compares the text with the stored server name. When it differs, it also records whether
        /// the checkbox state differs from the stored Enable value, and counts the edit as a
        /// change. Restoring the stored name clears ServerNameChanged but leaves
        /// EnablecloudStatusChanged as it was.
        /// </summary>
        private void servername_Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.alert_CloudDetails.Visibility = Visibility.Hidden;
                this.alert_Authentication.Visibility = Visibility.Hidden;
                this.alert_credentials.Visibility = Visibility.Hidden;
                this.alert_HTTPport.Visibility = Visibility.Hidden;
                servername_Textbox.BorderBrush = Brushes.Black;
                servername_Textbox.BorderThickness = new Thickness(1);
                if (this.ConnectivityApplyValidity)
                {
                    if (getSettings.acmsSettings.ServerName.Equals(servername_Textbox.Text))
                    {
                        ServerNameChanged = false;
                        ChangeApplyButtonAuthentication();
                    }
                    else
                    {
                        if (getSettings.acmsSettings.Enable.Equals(Enable_cloud_details_checkbox.IsChecked))
                        {
                            EnablecloudStatusChanged = false;
                            ServerNameChanged = true;
                            ChangeApplyButtonAuthentication();
                            authentication_apply_button.IsEnabled = true;
                        }
                        else
                        {
                            EnablecloudStatusChanged = true;
                            ServerNameChanged = true;
                            authentication_apply_button.IsEnabled = true;
                            ChangeApplyButtonAuthentication();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
                MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void servername_Textbox_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Add is disabled as soon as any row has an empty identifier, username, password or
        /// confirmation, or is still NOTUSED. Empty means equal to string.Empty, so null values do
        /// not count. An empty list leaves the button unchanged.
        /// </summary>
        private void EnableAddbutton()
        {
            foreach (var item in selectedItem_Authentication)
            {
                if (item.Identifier == string.Empty || item.Scheme == Authentication.NOTUSED || item.Username == string.Empty || item.Password == string.Empty || item.ConfirmPassword == string.Empty)
                {
                    AddButton.IsEnabled = false;
                    return;
                }
                else
                {
                    AddButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Expects the text box's ToolTip to be a ToolTip object. The hint is shown only while the
        /// box is empty.
        /// </summary>
        private void Textbox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.IsInitialized)
                return;
            TextBox sdr = sender as TextBox;
            var toolTip = sdr.ToolTip as ToolTip;
            if (sdr.Text == string.Empty)
            {
                toolTip.Visibility = System.Windows.Visibility.Visible;    
            }
            else
            {
                toolTip.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clicking the window keeps it above other windows. Topmost is released when the window is
        /// deactivated.
        /// </summary>
        private void settingsWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Topmost = true;
        }

        private void settingsWindow_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        /// <summary>
        /// Enter anywhere in the window saves while the apply button is enabled. This goes straight
        /// to SaveSettings, which does not run ValidateEntry's transport and cloud checks.
        /// </summary>
        private void settingsWindow_KeyDown(object sender, KeyEventArgs e)
        {

            if ((e.Key == Key.Return) && authentication_apply_button.IsEnabled)
            {
                SaveSettings();
            }

        }
    }

}
