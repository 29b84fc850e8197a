/*
 * Runs a WPF window where the user keeps a server-side list of named firmware image URLs and
 * starts a firmware upgrade on one target or on a collection. On load it asks the server for the
 * saved image list and for the firmware instances, then fills the grid and the software module
 * combo box, or shows a message instead. Grid edits write straight into DeployImageDataList, are
 * checked for blank, malformed or repeated names and URLs, and Save sends the whole list back.
 * Apply takes the checked row, or the ISO source chosen in the FetchURL control, plus the instance
 * number of the selected module, sends the start request and switches to the result view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for FirmwareUpgrade.xaml
    /// </summary>
    public partial class FirmwareUpgrade : Window
    {
        #region Declaration

        /// <summary>
        /// Window title text from the resource lookup; getResourceStrings reads it again and
        /// appends the target name to form the final title.
        /// </summary>
        private string _MODULE_ = Global.rmLookup.GetString("Title_FirmwareUpgradeWindow");
        private int targetID;
        /// <summary>
        /// Static, so every window instance shares the folder path that GetISOPath last read from
        /// the configuration file.
        /// </summary>
        static string isoFolderPath = string.Empty;
        /// <summary>
        /// Version and image name of the current choice; fwname is set when a row is checked and
        /// again when an upgrade starts, and it appears in the failure text.
        /// </summary>
        string currentVersionStr = string.Empty, newVersionStr = string.Empty, fwname=string.Empty;
        string strURL = string.Empty;
        private string targetName;
        private int GroupID;
        private string GroupName;
        private int instanceNum;
        /// <summary>
        /// Index of the grid row whose checkbox is ticked, or -1 when none is; the delete handlers
        /// shift it so it keeps pointing at the same row.
        /// </summary>
        private int checkedRow;
        /// <summary>
        /// Backing list for the grid; the grid's ItemsSource is this list, so edits made through
        /// the text boxes land here and Save sends this list.
        /// </summary>
        private List<DeployImage> DeployImageDataList;
        /// <summary>
        /// Every firmware instance returned on load; the combo box selection handler searches it to
        /// find the version and instance number.
        /// </summary>
        private List<FirmwareUpgradeEnumerate> swIdentities = new List< FirmwareUpgradeEnumerate>();
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Text built from the last applied glass brush colour, so the timer repaints the
        /// background only when the system accent colour changes.
        /// </summary>
        private string appliedColor = string.Empty;
        private string selectedSoftwareID;
        /// <summary>
        /// Number of images the server returned on load; a delete that empties the grid keeps Save
        /// enabled only when this is above zero, so an emptied list can still be saved.
        /// </summary>
        private int IMage_Count;
        /// <summary>
        /// Last HTTP request built for the enumerate, save or start calls.
        /// </summary>
        HttpWebRequest httprequest;

        /// <summary>
        /// Becomes false after the first key press in a grid text box, so Hide_AlertMessages clears
        /// every red cell border only once.
        /// </summary>
        bool imageNameTextbox_firsttime = true;

        PowerUIMode uiMode;

        #endregion Declaration

        #region Constructor
        public FirmwareUpgrade()
        {
        }
        /// <summary>
        /// InitializeComponent has to run before getResourceStrings and LoadCanvas, because both
        /// set properties on named controls that exist only after the XAML is loaded.
        /// </summary>
        public FirmwareUpgrade(PowerUIMode _uiMode, int TargetID, string TargetName, int _groupID, string _groupName)
        {
            this.Title = _MODULE_;
            targetID = TargetID;
            targetName = TargetName;

            uiMode = _uiMode;

            GroupID = _groupID;
            GroupName = _groupName;

            InitializeComponent();

            getResourceStrings();

            this.ShowInTaskbar = false;

            LoadCanvas(0);

            DeployImageDataList = new List<DeployImage>();
            switch (uiMode)
            {
                case PowerUIMode.Target:
                    {                        
                        break;
                    }
                case PowerUIMode.Group:
                    {
                        break;
                    }
                case PowerUIMode.Both:
                    {
                        break;
                    }
            }

            // Polls the system accent colour every Global.ActivityLogRefresh seconds; the timer is
            // detached and stopped in Window_Closing and close_button_Click.
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(getaccentcolor);
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();
        }
        #endregion Constructor

        /// <summary>
        /// Timer tick handler that copies the system window glass brush to the main grid
        /// background. Comparing a string that includes the colour avoids reassigning the
        /// background on every tick; the cast expects the glass brush to be a SolidColorBrush.
        /// </summary>
        private void getaccentcolor(object sender, EventArgs e)
        {
            if(appliedColor!="SystemParameters.WindowGlassBrush "+((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                this.MainGrid.Background = SystemParameters.WindowGlassBrush;
            }
        }
        /// <summary>
        /// Fills every caption, header and button label from the resource lookup and sets the title
        /// to the module title followed by the target name in square brackets.
        /// </summary>
        private void getResourceStrings()
        {
            _MODULE_ = Global.rmLookup.GetString("Title_FirmwareUpgradeWindow");
            Title = _MODULE_ + " [" + targetName + "]";

            this.GroupboxHeader.Text = Global.rmLookup.GetString("FirmwareUpgrade_GroupboxHeader").ToString();
            this.Fetching_FirmwareUpgrade_Label.Content = Global.rmLookup.GetString("FirmwareUpgrade_Fetching_Firmware_Upgrade_Instances");
            this.FirmwareUpgrade_Datagrid_Select.Header = Global.rmLookup.GetString("FirmwareUpgrade_Url_Datagrid_Select");
            this.FirmwareUpgrade_Datagrid_imageName.Header = Global.rmLookup.GetString("FirmwareUpgrade_Url_Datagrid_Name");
            this.FirmwareUpgrade_Datagrid_imageURL.Header = Global.rmLookup.GetString("FirmwareUpgrade_Url_Datagrid_Url");
            this.FirmwareUpgrade_Datagrid_deleteButton.Header = Global.rmLookup.GetString("FirmwareUpgrade_Url_Datagrid_Delete");
            this.FirmwareUpgrade_TaskListboxItem.Content = Global.rmLookup.GetString("FirmwareUpgrade_GroupboxHeader");
            this.FirmwareUpgrade_ResultListboxItem.Content = Global.rmLookup.GetString("FirmwareUpgrade_ResultListboxItem");
            this.SoftwareModuleName_Label.Content = Global.rmLookup.GetString("FirmwareUpgrade_SoftwareModuleName_Label");
            this.close.Content = Global.rmLookup.GetString("close");
            this.apply.Content = Global.rmLookup.GetString("apply");
            this.FirmwareUpgrade_Save_Button.Content = Global.rmLookup.GetString("FirmwareUpgrade_Save_Button");
            this.help.Content = Global.rmLookup.GetString("help");
            this.AddButton.Content = Global.rmLookup.GetString("FirmwareUpgrade_AddRow_Button");
            this.FirmwareUpgrade_on_DB_Radiobutton.Content = Global.rmLookup.GetString("FirmwareUpgrade_on_DB_Radiobutton");
            this.FirmwareUpgrade_on_ISO_Radiobutton.Content = Global.rmLookup.GetString("FirmwareUpgrade_on_ISO_Radiobutton");
        }

        #region UI Functions

        /// <summary>
        /// Switches between the two views: 0 shows the task group box and highlights the task list
        /// item, 1 shows the confirmation canvas and highlights the result item. Any other index
        /// changes nothing.
        /// </summary>
        private void LoadCanvas(int canvasIndex)
        {
            if (canvasIndex == 0)
            {
                confirmation_canvas.Visibility = System.Windows.Visibility.Hidden;
                FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Visible;
                FirmwareUpgrade_TaskListboxItem.Background = System.Windows.Media.Brushes.DarkGray;
                FirmwareUpgrade_ResultListboxItem.Background = System.Windows.Media.Brushes.Transparent;
            }
            if (canvasIndex == 1)
            {
                confirmation_canvas.Visibility = System.Windows.Visibility.Visible;
                FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Hidden;
                FirmwareUpgrade_ResultListboxItem.Background = System.Windows.Media.Brushes.DarkGray;
                FirmwareUpgrade_TaskListboxItem.Background = System.Windows.Media.Brushes.Transparent;
            }
        }
        /// <summary>
        /// Closing with Save still enabled means there are unsaved grid edits, so the user is asked
        /// first; choosing Cancel keeps the window open and leaves the timer running.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (FirmwareUpgrade_Save_Button.IsEnabled == true)
            {
                if (ShowMessage().Equals(MessageBoxResult.Cancel)==true)                
                {
                    e.Cancel = true;
                }
            }
            if (e.Cancel)
                return;
            // Removing with a new delegate works because delegates compare equal when they have
            // the same target and method.
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            Log.Trace("DASH Firmware upgrade window closed");
        }
       
        /// <summary>
        /// The default button is Cancel, so pressing Enter keeps the window open.
        /// </summary>
        private MessageBoxResult ShowMessage()
        {
            string txt = "There are pending changes. Do you want to continue without saving?";
            MessageBoxButton btn = MessageBoxButton.OKCancel;
            MessageBoxImage img = MessageBoxImage.Exclamation;

            return MessageBox.Show(this, txt, _MODULE_, btn, img, MessageBoxResult.Cancel);
        }
        /// <summary>
        /// Loads the window with two server calls: the saved image list, then the firmware
        /// instances for the target or the collection. Buttons are disabled while it works, and
        /// every exit path, including the catch, enables Close again.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Trace("DASH Firmware upgrade window loading");
                Fetching_FirmwareUpgrade_Label.Visibility = System.Windows.Visibility.Visible;
                busyIcon.Visibility = System.Windows.Visibility.Visible;

                apply.IsEnabled = false;
                close.IsEnabled = false;
                // No row is checked yet; the checkbox, delete and text handlers depend on -1
                // meaning none.
                checkedRow = -1;
                this.FirmwareUpgrade_Save_Button.IsEnabled = false;
                FetchURL objfetchURL;                

                busyIcon.Visibility = System.Windows.Visibility.Visible;
                FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Hidden;

                // The ISO source control is handed the Apply, Add and Save buttons and the grid,
                // and is placed in the ISO panel; FirmwareUpgradeOnTarget and
                // FirmwareUpgradeOnCollection later read its static URL and name.
                objfetchURL = new FetchURL(this.targetID, this.apply, this.AddButton, this.FirmwareUpgrade_Save_Button, this.FirmwareUpgrade_Datagrid);
                UsrControlISOSTKPnl.Children.Add(objfetchURL);
                GetISOPath();
                #region 
                string commandGetList = "Get-FWImageList";
                DeserializeRestErrorImagesList deserializeOutputGetListStrings;
                DeserializeRestErrorImages deserializeOutputGetList;
                string request;
                // The session JSON is sent unchanged as the body of the image list request.
                string tmpSESSIONIDJSON = await Global.SESSIONIDJSON;

                request = tmpSESSIONIDJSON;
                Log.Debug("Sending '" + commandGetList + "'");
                string responseXMLGetList = await Global.RestRequestAsync(commandGetList, request);
                Log.Debug("'" + commandGetList + "'completed");

                deserializeOutputGetList = new DeserializeRestErrorImages();
                // The reply is read in two passes: the outer object holds each image and the error
                // as JSON strings, and each string is then read into its own DeployImage or
                // WinError.
                deserializeOutputGetListStrings = (DeserializeRestErrorImagesList)JSONDoubleSerializable.ReadToObject(responseXMLGetList, typeof(DeserializeRestErrorImagesList));
                deserializeOutputGetList.images = new List<DeployImage>();
                if (deserializeOutputGetListStrings.images != null)
                {
                    foreach (string imageString in deserializeOutputGetListStrings.images)
                    {
                        deserializeOutputGetList.images.Add((DeployImage)JSONDoubleSerializable.ReadToObject(imageString, typeof(DeployImage)));
                    }
                }
                deserializeOutputGetList.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputGetListStrings.error, typeof(WinError));
                #endregion
                #region commndGetList
                // Target mode enumerates the instances of one target and Group mode those of a
                // collection; any other mode leaves the command empty.
                string commandGetConfig = "";
                switch (uiMode)
                {
                    case PowerUIMode.Target:
                        commandGetConfig = "EnumerateFirmwareUpgradeInstances";
                        break;
                    case PowerUIMode.Group:
                        commandGetConfig = "EnumerateFirmwareUpgradeInstancesCollection";
                        break;
                    default:
                        break;
                }
                
                SerializeTargetConfigRequest targetConfigReq = new SerializeTargetConfigRequest();
                
                Session objSession = new Session();
                tmpSESSIONIDJSON = await Global.SESSIONIDJSON;

                // The session ID is copied out of the session JSON into the request object, which
                // together with the target ID is then serialized over the request string.
                JsonSerializable<Session>.Deserialize(ref objSession, tmpSESSIONIDJSON);

                request = tmpSESSIONIDJSON;
                targetConfigReq.session.UniqueID = objSession.UniqueID;
                targetConfigReq.bticonfig_req.TargetID = targetID;

                
                JsonSerializable<SerializeTargetConfigRequest>.Serialize(targetConfigReq, ref request);

                httprequest = Global.ConstructHttpRequest(commandGetConfig, request);
                Log.Debug("Sending '" + commandGetConfig + "'");
                string responseXML = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + commandGetConfig + "'completed");

                DeserializeRestErrorFirmwareUpgradeEnumerate deserializeOutput;                

                deserializeOutput = new DeserializeRestErrorFirmwareUpgradeEnumerate();
                // Read in two passes like the image list: the outer list holds each instance as a
                // JSON string.
                var deserializeOutputStrings = (DeserializeRestErrorFirmwareUpgradeEnumerateList)JSONDoubleSerializable.ReadToObject(responseXML, typeof(DeserializeRestErrorFirmwareUpgradeEnumerateList));
                deserializeOutput.fwinstances = new List<FirmwareUpgradeEnumerate>();
                if (deserializeOutputStrings.fwinstances != null)
                {
                    foreach (string instance in deserializeOutputStrings.fwinstances)
                    {
                        deserializeOutput.fwinstances.Add((FirmwareUpgradeEnumerate)JSONDoubleSerializable.ReadToObject(instance, typeof(FirmwareUpgradeEnumerate)));
                    }
                }
                deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));
                
                // Host errors are checked only after both replies are read, so an error in either
                // call shows its message on the confirmation canvas and stops loading with only
                // Close enabled.
                try
                {
                    Global.CheckForHostErrorRest(deserializeOutputGetList.error);                    
                    Global.CheckForHostErrorRest(deserializeOutput.error);
                }
                catch (HostException err)
                {
                    Log.Trace(err.Message);
                    FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Hidden;
                    Fetching_FirmwareUpgrade_Label.Visibility = System.Windows.Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = err.Message;
                    confirmation_canvas.Visibility = System.Windows.Visibility.Visible;
                    close.IsEnabled = true;
                    return;
                }

                // No firmware instances is reported as unsupported only when the image list call
                // returned error code 0; otherwise loading carries on.
                if ((deserializeOutput.fwinstances == null || deserializeOutput.fwinstances.Count == 0))
                {
                    if (deserializeOutputGetList.error.ErrorCode == 0)
                    {
                        busyIcon.Visibility = System.Windows.Visibility.Hidden;
                        Fetching_FirmwareUpgrade_Label.Visibility = System.Windows.Visibility.Hidden;
                        confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                        confirmationCanvas_Textblock.Text = "Firmware Upgrade is not supported for this device.";
                        confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                        confirmation_canvas.Visibility = System.Windows.Visibility.Visible;
                        FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Hidden;                        
                        close.IsEnabled = true;
                        return;
                    }
                }

                if (deserializeOutput.fwinstances != null)
                {
                    // Fills the combo box; its SelectedIndex change sets instanceNum, which the
                    // upgrade requests need.
                    FillSoftwareUpdateDetails(deserializeOutput.fwinstances.ToArray());
                }

                if (deserializeOutputGetList.images == null)
                {
                    busyIcon.Visibility = System.Windows.Visibility.Hidden;
                    Fetching_FirmwareUpgrade_Label.Visibility = System.Windows.Visibility.Hidden;
                    FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Visible;

                    close.IsEnabled = true;
                    return;
                }
                #endregion

                #region SOC RELEASE 160
                if (deserializeOutputGetList.images != null)
                {
                    // Gives the images 1-based grid numbers in list order, for example three
                    // images get 1, 2 and 3.
                    for (int i = deserializeOutputGetList.images.Count, j = 1; j <= i; j++)
                    {
                        deserializeOutputGetList.images.ElementAt(j - 1).GridIndex = j;
                    }
                    DeployImageDataList = deserializeOutputGetList.images.ToList();

                    FirmwareUpgrade_Datagrid.ItemsSource = DeployImageDataList;
                    // From three rows up the grid area is fixed at 90 high, so further rows scroll
                    // inside it instead of growing the window.
                    if (DeployImageDataList.Count >= 3)
                    {
                        dataGrdHeight.Height = 90;
                    }
                }
                else
                {
                    deserializeOutputGetList.images = DeployImageDataList;                    
                }
                
                #endregion

                FirmwareUpgrade_Datagrid.Items.Refresh();
                IMage_Count = DeployImageDataList.Count();

                Fetching_FirmwareUpgrade_Label.Visibility = System.Windows.Visibility.Hidden;
                busyIcon.Visibility = System.Windows.Visibility.Hidden;
                FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Visible;

                close.IsEnabled = true;

                // Fifty rows is the limit, so Add is hidden once the list reaches it; the delete
                // handlers show it again below 50.
                if (DeployImageDataList.Count == 50)
                {
                    AddButton.Visibility = System.Windows.Visibility.Hidden;
                }
                Log.Trace("DASH Firmware upgrade window loading completed");

            }
            catch (Exception ex)
            {
                busyIcon.Visibility = System.Windows.Visibility.Hidden;
                Fetching_FirmwareUpgrade_Label.Visibility = System.Windows.Visibility.Hidden;

                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                // A load failure replaces the task view with the error text, which
                // Utils.StringEndsWithDot is given so the shown message can end with a full stop.
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                confirmation_canvas.Visibility = System.Windows.Visibility.Visible;
                FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Hidden;

                close.IsEnabled = true;
                Log.Trace("ERROR : " + ex.Message);
                return;
            }

            if (DeployImageDataList.Count >= 3)
            {
                dataGrdHeight.Height = 90;
            }            
        }

        /// <summary>
        /// Appends the instances to swIdentities and lists each software identity in the combo box.
        /// The loop leaves the last instance's version shown, but setting SelectedIndex to 0
        /// afterwards raises SelectionChanged, which shows the first instance's version and takes
        /// its instance number. Null or empty input changes nothing.
        /// </summary>
        private void FillSoftwareUpdateDetails(FirmwareUpgradeEnumerate[] objswIdentities)
        {

            if (objswIdentities == null || objswIdentities.Length < 1)
                return;

            for (int i = 0; i < objswIdentities.Length; ++i)
            {
                swIdentities.Add(objswIdentities[i]);
            }

            foreach (FirmwareUpgradeEnumerate swIdentity in swIdentities)
            {
                SoftwareModuleName_Combobox.Items.Add(swIdentity.SoftwareIdentity);
                selectedSoftwareID = swIdentity.SoftwareIdentity;
                SoftwareModuleVersionValue.Content = swIdentity.FWVersion;
                currentVersionStr = swIdentity.FWVersion;
            }

            SoftwareModuleName_Combobox.SelectedIndex = 0;
        }

        /// <summary>
        /// Marks one grid cell with a 2-pixel red border; the row container is looked up by index
        /// and the cell by column through DataGridHelper.
        /// </summary>
        private void DataGridCell_RedBorder(int row_Index, int column_Index)
        {
            System.Windows.Controls.DataGridRow selectedRow = (System.Windows.Controls.DataGridRow)FirmwareUpgrade_Datagrid.ItemContainerGenerator.ContainerFromIndex(row_Index);
            DataGridCell cell = DataGridHelper.GetCell(this.FirmwareUpgrade_Datagrid, selectedRow, column_Index);
            cell.BorderBrush = Brushes.Red;
            cell.BorderThickness = new Thickness(2);
        }

        /// <summary>
        /// Adds a blank row only when every existing row passes ValidateGridData; a failure leaves
        /// the red borders and message in place and disables Add until a text box edit enables it
        /// again.
        /// </summary>
        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                statusMessageTextBlock.Text = string.Empty;
                statusMessageTextBlock.Visibility = Visibility.Hidden;
                if (ValidateGridData(-1) == false)
                {
                    AddButton.IsEnabled = false;
                    return;
                }

                // Add stays disabled until the new row is typed into, and clearing the selection
                // keeps the text handlers from writing into another row.
                AddButton.IsEnabled = false;
                FirmwareUpgrade_Datagrid.SelectedIndex = -1;
                if (DeployImageDataList.Count <= 50)
                {
                    // The new row takes the next grid number, for example with four rows it gets
                    // GridIndex 5.
                    int count = DeployImageDataList.Count;
                    DeployImageDataList.Add(new DeployImage());
                    DeployImageDataList.ElementAt(count).GridIndex = count + 1;
                    // ItemsSource is set to the same list again and Items.Refresh makes the grid
                    // show the added row.
                    FirmwareUpgrade_Datagrid.ItemsSource = DeployImageDataList;
                    FirmwareUpgrade_Datagrid.Items.Refresh();
                    FirmwareUpgrade_Save_Button.IsEnabled = true;

                    if (DeployImageDataList.Count == 50)
                    {
                        AddButton.Visibility = Visibility.Hidden;
                    }

                }

                // Move end of list view.
                var decorator = VisualTreeHelper.GetChild(FirmwareUpgrade_Datagrid, 0) as Decorator;
                if (decorator != null)
                {
                    var scrollViewer = decorator.Child as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToEnd();
                    }
                }

                if (DeployImageDataList.Count >= 3)
{
                    dataGrdHeight.Height = 90;
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
            }
        }

        #endregion UI Functions

        /// <summary>
        /// A null or empty name fails and puts the blank-name message in the status text;
        /// whitespace-only names pass this check.
        /// </summary>
        private bool ValidateImageName(string inputString)
        {
            if (inputString == null || inputString.Equals(string.Empty))
            {
                statusMessageTextBlock.Text = Global.rmLookup.GetString("ImageNameNotBlank");
                statusMessageTextBlock.Foreground = Brushes.Red;
                statusMessageTextBlock.Visibility = Visibility.Visible;                

                return false;
            }
            return true;
        }

        private bool ValidateImageURL(string URL_String)
        {
            Boolean result = false;
            if (URL_String == null)
            {
                statusMessageTextBlock.Text = Global.rmLookup.GetString("ImageURLNotBlank");
                statusMessageTextBlock.Foreground = Brushes.Red;
                statusMessageTextBlock.Visibility = Visibility.Visible;                

                return false;
            }
            URL_String = URL_String.Trim();
            if (URL_String.Length <= 0)
            {
                statusMessageTextBlock.Text = Global.rmLookup.GetString("ImageURLNotBlank");
                statusMessageTextBlock.Foreground = Brushes.Red;
                statusMessageTextBlock.Visibility = Visibility.Visible;                

                return false;
            }
            try
            {
                if (URL_String.ToLower().Substring(0, 7).Equals("http://") == true
                    || URL_String.ToLower().Substring(0, 8).Equals("https://") == true)
                {
                    Uri test;
                    // Only an absolute URI sets the result to true.
                    if (Uri.TryCreate(URL_String, UriKind.RelativeOrAbsolute, out test))
                    {
                        if (test.IsAbsoluteUri)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        statusMessageTextBlock.Text = Global.rmLookup.GetString("URL_NotValid");
                        statusMessageTextBlock.Foreground = Brushes.Red;
                        statusMessageTextBlock.Visibility = Visibility.Visible;                        
                    }
                }
                else
                {
                    statusMessageTextBlock.Text = Global.rmLookup.GetString("URL_NotValid");
                    statusMessageTextBlock.Foreground = Brushes.Red;
                    statusMessageTextBlock.Visibility = Visibility.Visible;                    
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Log.Trace("Exception : " + ex.Message);
                result = false;
                statusMessageTextBlock.Text = Global.rmLookup.GetString("URL_NotValid");
                statusMessageTextBlock.Foreground = Brushes.Red;
                statusMessageTextBlock.Visibility = Visibility.Visible;                
            }

            return result;
        }

        /// <summary>
        /// Removes the selected row. A row with a blank name is removed at once, while a named row
        /// needs confirmation first. In both cases Apply is disabled if the removed row was the
        /// checked one, and checkedRow is moved to follow its row.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                statusMessageTextBlock.Text = string.Empty;
                statusMessageTextBlock.Visibility = Visibility.Hidden;

                if (DeployImageDataList[FirmwareUpgrade_Datagrid.SelectedIndex].ImageName == null || DeployImageDataList[FirmwareUpgrade_Datagrid.SelectedIndex].ImageName == "")
                {
                    if (DeployImageDataList.ElementAt(FirmwareUpgrade_Datagrid.SelectedIndex).IsSelectedImage == true)
                    {
                        apply.IsEnabled = false;
                    }
                    // Rows after the deleted one move up by one, so the checked index drops too,
                    // for example checked row 3 becomes 2 when row 1 is deleted; deleting the
                    // checked row itself clears it.
                    if (FirmwareUpgrade_Datagrid.SelectedIndex < checkedRow)
                    {
                        checkedRow--;
                    }
                    else if (FirmwareUpgrade_Datagrid.SelectedIndex == checkedRow)
                    {
                        checkedRow = -1;
                    }
                    DeployImageDataList.RemoveAt(FirmwareUpgrade_Datagrid.SelectedIndex);
                    FirmwareUpgrade_Datagrid.ItemsSource = DeployImageDataList;
                    FirmwareUpgrade_Datagrid.Items.Refresh();
                    FirmwareUpgrade_Save_Button.IsEnabled = true;

                    if (DeployImageDataList.Count == 0)
                    {
                        apply.IsEnabled = false;
                        FirmwareUpgrade_Save_Button.IsEnabled = false;
                    }

                    if (DeployImageDataList.Count < 50)
                    {
                        AddButton.Visibility = Visibility.Visible;
                    }
                    AddButton.IsEnabled = true;
                }
                else
                {

                    if (MessageBox.Show("Do you want to delete the URL?", "Firmware Upgrade",
                              MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    if (DeployImageDataList.ElementAt(FirmwareUpgrade_Datagrid.SelectedIndex).IsSelectedImage == true)
                    {
                        apply.IsEnabled = false;
                    }
                    if (FirmwareUpgrade_Datagrid.SelectedIndex < checkedRow)
                    {
                        checkedRow--;
                    }
                    else if (FirmwareUpgrade_Datagrid.SelectedIndex == checkedRow)
                    {
                        checkedRow = -1;
                    }
                    DeployImageDataList.RemoveAt(FirmwareUpgrade_Datagrid.SelectedIndex);
                    FirmwareUpgrade_Datagrid.ItemsSource = DeployImageDataList;
                    FirmwareUpgrade_Datagrid.Items.Refresh();
                    FirmwareUpgrade_Save_Button.IsEnabled = true;

                    // When the list becomes empty, Save stays enabled only if the server had
                    // images on load, so the empty list can be saved over them; a list that was
                    // empty from the start has nothing to save.
                    if (DeployImageDataList.Count == 0)
                    {
                        apply.IsEnabled = false;
                        if (IMage_Count > 0)
                        {
                            FirmwareUpgrade_Save_Button.IsEnabled = true;
                        }
                        else
                        {
                            FirmwareUpgrade_Save_Button.IsEnabled = false;
                        }
                    }

                    if (DeployImageDataList.Count < 50)
                    {
                        AddButton.Visibility = Visibility.Visible;
                    }

                    // At three rows or fewer the grid height goes back to automatic sizing, which
                    // undoes the fixed 90 set elsewhere.
                    if (DeployImageDataList.Count <= 3)
                    {
                        dataGrdHeight.Height = double.NaN;
                    }
                    AddButton.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps at most one row checked: every checkbox other than the clicked row's is cleared in
        /// both the grid and the list. Apply is enabled, and checkedRow and fwname are set, only if
        /// the clicked row ends up ticked.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            int _selectedIndex = FirmwareUpgrade_Datagrid.SelectedIndex;
            if (_selectedIndex == -1)
                return;            
            
            apply.IsEnabled = false;
            checkedRow = -1;
            statusMessageTextBlock.Visibility = Visibility.Visible;
            statusMessageTextBlock.Text = "";

            // A row whose container or checkbox cannot be reached throws; the exception is logged
            // and the loop moves on to the next row.
            for (int i = 0; i < FirmwareUpgrade_Datagrid.Items.Count; i++)
            {
                for (int j = 1; j < 2; j++)
                {
                    try
                    {
                        System.Windows.Controls.DataGridRow selectedRow = (System.Windows.Controls.DataGridRow)FirmwareUpgrade_Datagrid.ItemContainerGenerator.ContainerFromIndex(i);
                        DataGridCell cell = DataGridHelper.GetCell(this.FirmwareUpgrade_Datagrid, selectedRow, j);
                        CheckBox chkBox = DataGridHelper.GetVisualChild<CheckBox>(selectedRow);
                        if (i != _selectedIndex)
                        {
                            chkBox.IsChecked = false;
                            DeployImageDataList.ElementAt(i).IsSelectedImage = false;
                        }

                        if (chkBox.IsChecked == true)
                        {
                            apply.IsEnabled = true;
                            checkedRow = _selectedIndex;
                            fwname = DeployImageDataList.ElementAt(_selectedIndex).ImageName;
                            DeployImageDataList.ElementAt(_selectedIndex).IsSelectedImage = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Trace("ERROR : " + ex.Message);
                    }
                }
            }
            
        }
       
        #region Events

        /// <summary>
        /// The window stays on top after a click and drops back when another window is activated.
        /// </summary>
        private void FirmwareUpgradeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Topmost = true;
        }

        private void FirmwareUpgradeWindow_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }

        private void FirmwareUpgradeWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Tabbing into a text box selects all of its text; focus from a mouse click leaves the
        /// caret where it is.
        /// </summary>
        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab) == true)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// The tooltip is shown only while the text box is empty, so it appears as a hint for blank
        /// cells.
        /// </summary>
        private void Textbox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            TextBox tb = sender as TextBox;
            System.Windows.Controls.ToolTip tt = tb.ToolTip as System.Windows.Controls.ToolTip;
            if (tb.Text.Equals(string.Empty))
            {
                tt.Visibility = Visibility.Visible;                
            }
            else
            {
                tt.Visibility = Visibility.Collapsed;                
            }
        }

        private void imageURL_Textbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Hide_AlertMessages();
        }

        private void imageName_Textbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Hide_AlertMessages();
        }

        /// <summary>
        /// Copies the typed name into the selected row's DeployImage, clears that cell's red border
        /// and marks the list as changed. Every row is then revalidated, and Apply is enabled again
        /// only when the names are valid and the checked row's checkbox is still ticked.
        /// </summary>
        private void imageName_Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                TextBox textBox = sender as TextBox;
                int selectedIndex = FirmwareUpgrade_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    AddButton.IsEnabled = true;
                    HideCurrentCellRedBorder(selectedIndex, 2);
                    DeployImageDataList.ElementAt(selectedIndex).ImageName = textBox.Text;
                    FirmwareUpgrade_Save_Button.IsEnabled = true;

                    if (ValidateName(selectedIndex) == false)
                    {
                        AddButton.IsEnabled = false;
                        apply.IsEnabled = false;
                        return;
                    }

                    System.Windows.Controls.DataGridRow selectedRow = (System.Windows.Controls.DataGridRow)FirmwareUpgrade_Datagrid.ItemContainerGenerator.ContainerFromIndex(checkedRow);
                    DataGridCell cell = DataGridHelper.GetCell(this.FirmwareUpgrade_Datagrid, selectedRow, 1);
                    CheckBox chkBox = DataGridHelper.GetVisualChild<CheckBox>(selectedRow);
                    if (chkBox.IsChecked == true)
                    {
                        apply.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the name handler for the URL column. A URL failure also disables Add, while
        /// a name failure only disables Apply; both return before the checked row is looked up.
        /// </summary>
        private void imageURL_Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                int selectedIndex = FirmwareUpgrade_Datagrid.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    AddButton.IsEnabled = true;
                    HideCurrentCellRedBorder(selectedIndex, 3);
                    DeployImageDataList.ElementAt(selectedIndex).ImageURL = textBox.Text;
                    FirmwareUpgrade_Save_Button.IsEnabled = true;
                    if (ValidateURL(selectedIndex) == false)
                    {
                        AddButton.IsEnabled = false;
                        apply.IsEnabled = false;
                        return;
                    }
                    if (ValidateName(selectedIndex) == false)
                    {
                        apply.IsEnabled = false;
                        return;
                    }
                    System.Windows.Controls.DataGridRow selectedRow = (System.Windows.Controls.DataGridRow)FirmwareUpgrade_Datagrid.ItemContainerGenerator.ContainerFromIndex(checkedRow);
                    DataGridCell cell = DataGridHelper.GetCell(this.FirmwareUpgrade_Datagrid, selectedRow, 1);
                    CheckBox chkBox = DataGridHelper.GetVisualChild<CheckBox>(selectedRow);
                    if (chkBox.IsChecked == true)
                    {
                        apply.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
            }

        }

        /// <summary>
        /// Validates the whole grid, then sends the full DeployImageDataList to the server. On
        /// success a green saved message is shown and Save is disabled, so Window_Closing no longer
        /// asks about pending changes.
        /// </summary>
        private async void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateGridData(-1) == false)
            {
                AddButton.IsEnabled = false;
                return;
            }

            SerializeSetDeployImageRequest deployImageRequest = new SerializeSetDeployImageRequest();
            string request="";
            string command = "Set-FWImageList";

            CDeployImageList images = new CDeployImageList();
            images.DeployImageList = DeployImageDataList;

            Session objSession = new Session();
            string tmpSESSIONIDJSON = await Global.SESSIONIDJSON;

            JsonSerializable<Session>.Deserialize(ref objSession, tmpSESSIONIDJSON);

            deployImageRequest.session.UniqueID = objSession.UniqueID;
            deployImageRequest.set_deployimages_req = images;

            JsonSerializable<SerializeSetDeployImageRequest>.Serialize(deployImageRequest, ref request);

            httprequest = Global.ConstructHttpRequest(command, request);
            Log.Debug("Sending '" + command + "'");
            string responseXml = await Global.RestRequestAsync(httprequest);
            Log.Debug("'" + responseXml + "'completed");

            DeserializeRestError deserializeOutput = new DeserializeRestError();

            // Only the error part is read from the reply; it holds a JSON string that is read into
            // WinError.
            var deserializeOutputStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(responseXml, typeof(DeserializeRestErrorStrings));
            deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));            
                        
            try
            {
                Global.CheckForHostErrorRest(deserializeOutput.error);

                statusMessageTextBlock.Foreground = Brushes.Green;
                statusMessageTextBlock.Visibility = Visibility.Visible;
                statusMessageTextBlock.Text = Global.rmLookup.GetString("SavedMessage");
            }
                
            catch (HostException ex)
            {
                // On a host error Save stays enabled so the user can retry; the server message is
                // shown only when the error code is positive.
                Log.Trace(ex.Message);
                if (deserializeOutput.error.ErrorCode > 0)
                {
                    statusMessageTextBlock.Visibility = System.Windows.Visibility.Visible;
                    statusMessageTextBlock.Foreground = Brushes.Red;
                    statusMessageTextBlock.Text = deserializeOutput.error.ErrorMessage;
                }
                return;
            }
            this.FirmwareUpgrade_Save_Button.IsEnabled = false;
        }

        /// <summary>
        /// Starts the upgrade on the single target. The URL and name come from the checked grid row
        /// in list mode, or from the FetchURL control's static fields in ISO mode, and instanceNum
        /// comes from the combo box selection. It returns the text to report: an error message, the
        /// empty-URL message, or the status text on success.
        /// </summary>
        private async Task<string> FirmwareUpgradeOnTarget()
        {
            string errorResponse = string.Empty;
            #region
            try
            {
                if (FirmwareUpgrade_on_DB_Radiobutton.IsChecked == true)
                {
                    // Reads the row at checkedRow, so a checked row is required here; with
                    // checkedRow at -1 ElementAt throws and the outer catch shows the message.
                    strURL = DeployImageDataList.ElementAt(checkedRow).ImageURL;
                    fwname = DeployImageDataList.ElementAt(checkedRow).ImageName;
                }
                else if (FirmwareUpgrade_on_ISO_Radiobutton.IsChecked == true)
                {
                    strURL = FetchURL.strURLISO;
                    fwname = FetchURL.nameISO;
                }

                // If neither radio button is checked, strURL keeps whatever value it held before
                // and the empty check below decides.
                if (string.IsNullOrEmpty(strURL) == false)
                {
                    string progressText = "Upgrading firmware may take few minutes. You may close this screen or wait for status.";
                    Connecting_Host_Label.Text = progressText;
                    Connecting_Host_Label.Visibility = System.Windows.Visibility.Visible;

                    SerializeFirmwareUpgradeRequest objFirmwareUpgradeRequest = new SerializeFirmwareUpgradeRequest();
                    string request = "";
                    string command = "Start-FirmwareUpgrade";                                            

                    FirmwareUpgradeTarget objFirmwareUpgradeTarget = new FirmwareUpgradeTarget();
                    objFirmwareUpgradeTarget.TargetID = targetID;
                    objFirmwareUpgradeTarget.InstanceNum = instanceNum;
                    objFirmwareUpgradeTarget.Uri = strURL;

                    Session objSession = new Session();
                    string tmpSESSIONIDJSON = await Global.SESSIONIDJSON;

                    JsonSerializable<Session>.Deserialize(ref objSession, tmpSESSIONIDJSON);

                    objFirmwareUpgradeRequest.session.UniqueID = objSession.UniqueID;
                    objFirmwareUpgradeRequest.fwupgrade_req = objFirmwareUpgradeTarget;

                    JsonSerializable<SerializeFirmwareUpgradeRequest>.Serialize(objFirmwareUpgradeRequest, ref request);

                    httprequest = Global.ConstructHttpRequest(command, request);
                    Log.Debug("Sending '" + command + "'");
                    string responseXML = await Global.RestRequestAsync(httprequest);
                    Log.Debug("'" + responseXML + "'completed");

                    DeserializeRestError deserializeOutput = new DeserializeRestError();                    
                    var deserializeOutputStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(responseXML, typeof(DeserializeRestErrorStrings));
                    deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));

                    try
                    {
                        Global.CheckForHostErrorRest(deserializeOutput.error);
                    }
                    catch (HostException ex)
                    {
                        // A host error with an empty message is shown using the fallback text that
                        // names the firmware.
                        string failedTxt = "Firmware '" + fwname + "' Upgrade task failed.";
                        Log.Trace("Error : " + ex.Message);

                        busyIcon.Visibility = System.Windows.Visibility.Hidden;
                        Fetching_FirmwareUpgrade_Label.Visibility = System.Windows.Visibility.Hidden;
                        if (ex.Message == null || ex.Message.Equals("") == true)
                        {
                            confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                            confirmationCanvas_Textblock.Text = failedTxt;
                            confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                            LoadCanvas(1);
                            return failedTxt;
                        }
                        confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                        confirmationCanvas_Textblock.Text = ex.Message;
                        confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                        LoadCanvas(1);
                        return ex.Message;
                    }
                }
                else
                {
                    statusMessageTextBlock.Visibility = Visibility.Visible;
                    statusMessageTextBlock.Foreground = Brushes.Red;
                    statusMessageTextBlock.Text = Global.rmLookup.GetString("URL_Empty");
                    return statusMessageTextBlock.Text;
                }

            }
            catch (Exception ex)
            {
                Log.Trace("Error : " + ex.Message);
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                confirmationCanvas_Textblock.Visibility = System.Windows.Visibility.Visible;
                LoadCanvas(1);
                return ex.Message;
            }            
            finally
            {
                busyIcon.Visibility = System.Windows.Visibility.Hidden;
                FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Visible;
            }
            #endregion
            FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Hidden;
            confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Green;
            confirmationCanvas_Textblock.Text = "Firmware upgraded successfully.";
            confirmation_canvas.Visibility = System.Windows.Visibility.Visible;
            close.IsEnabled = true;
            LoadCanvas(1);
            // Returns the current status text, which is not changed on the success path.
            return statusMessageTextBlock.Text;
        }

        // For FW upgrade on collections
        private async Task<string> FirmwareUpgradeOnCollection()
        {
            string errorResponse = string.Empty;
            try
            {
                // Unlike the target version, any state other than ISO checked reads the checked
                // grid row.
                string strURL = FirmwareUpgrade_on_ISO_Radiobutton.IsChecked == true ? FetchURL.strURLISO : DeployImageDataList.ElementAt(checkedRow).ImageURL;
                fwname = FirmwareUpgrade_on_ISO_Radiobutton.IsChecked == true ? FetchURL.nameISO : DeployImageDataList.ElementAt(checkedRow).ImageName;

                if (string.IsNullOrEmpty(strURL) == false)
                {
                    #region
                    try
                    {
                        SerializeFirmwareUpgradeCollectionRequest objFirmwareUpgradeCollectionRequest = new SerializeFirmwareUpgradeCollectionRequest();
                        string request = "";
                        string command = "Start-FirmwareUpgrade";                        

                        FirmwareUpgradeCollection objFirmwareUpgradeCollection = new FirmwareUpgradeCollection();
                        objFirmwareUpgradeCollection.CollectionID = GroupID;
                        objFirmwareUpgradeCollection.InstanceNum = instanceNum;
                        objFirmwareUpgradeCollection.Uri = strURL;

                        Session objSession = new Session();
                        string tmpSESSIONIDJSON = await Global.SESSIONIDJSON;
                        
                        JsonSerializable<Session>.Deserialize(ref objSession, tmpSESSIONIDJSON);

                        objFirmwareUpgradeCollectionRequest.session.UniqueID = objSession.UniqueID;
                        objFirmwareUpgradeCollectionRequest.fwupgrade_req = objFirmwareUpgradeCollection;

                        JsonSerializable<SerializeFirmwareUpgradeCollectionRequest>.Serialize(objFirmwareUpgradeCollectionRequest, ref request);

                        httprequest = Global.ConstructHttpRequest(command, request);
                        Log.Debug("Sending '" + command + "'");
                        string responseXML = await Global.RestRequestAsync(httprequest);
                        Log.Debug("'" + responseXML + "'completed");

                        DeserializeRestError deserializeOutput = new DeserializeRestError();
                        
                        var deserializeOutputStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(responseXML, typeof(DeserializeRestErrorStrings));
                        deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));

                        try
                        {
                            Global.CheckForHostErrorRest(deserializeOutput.error);
                        }
                        catch (HostException ex)
                        {
                            busyIcon.Visibility = System.Windows.Visibility.Hidden;
                            FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Visible;
                            statusMessageTextBlock.Visibility = Visibility.Visible;
                            statusMessageTextBlock.Foreground = Brushes.Red;
                            statusMessageTextBlock.Text = ex.Message;
                            return ex.Message;
                        }
                        confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Green;
                        confirmationCanvas_Textblock.Text = "Firmware upgraded successfully.";
                        LoadCanvas(1);
                    }
                    catch (Exception ex)
                    {
                        Log.Trace("Exception : " + ex.Message);
                        statusMessageTextBlock.Visibility = Visibility.Visible;
                        statusMessageTextBlock.Foreground = Brushes.Red;
                        statusMessageTextBlock.Text = ex.Message;
                        errorResponse = ex.Message;
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                Log.Trace("Exception : " + ex.Message);
                statusMessageTextBlock.Visibility = Visibility.Visible;
                statusMessageTextBlock.Foreground = Brushes.Red;
                statusMessageTextBlock.Text = ex.Message;
                errorResponse = ex.Message;
            }
            return errorResponse;
        }

        /// <summary>
        /// Runs the upgrade for the current mode with every button disabled and the busy icon
        /// shown. Only Target and Group start an upgrade; for any other mode nothing is sent and
        /// the view is restored.
        /// </summary>
        private async void Apply_Button_Click(object sender, RoutedEventArgs e)
        {            
            if (ValidateGridData(-1) == false)
            {
                return;
            }
            busyIcon.Visibility = System.Windows.Visibility.Visible;
            FirmwareUpgrade_Groupbox.Visibility = System.Windows.Visibility.Hidden;
            close.IsEnabled = false;
            apply.IsEnabled = false;
            FirmwareUpgrade_Save_Button.IsEnabled = false;


            string resultMessage = string.Empty;
            switch (uiMode)
            {
                case PowerUIMode.Target:
                    {
                        resultMessage = await FirmwareUpgradeOnTarget();
                        break;
                    }
                case PowerUIMode.Group:
                    {
                        resultMessage = await FirmwareUpgradeOnCollection();
                        break;
                    }
            }
            busyIcon.Visibility = System.Windows.Visibility.Hidden;
            // The group box comes back only if no result canvas is showing; this hides the task
            // view again after the upgrade helpers' error paths make it visible.
            FirmwareUpgrade_Groupbox.Visibility = confirmation_canvas.Visibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            close.IsEnabled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute has to be true for a URI to open in the default handler instead of
            // being run as a program.
            Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        #endregion

        #region UI Events
        /// <summary>
        /// Close raises Window_Closing, which may prompt about unsaved changes; the timer is
        /// detached here whether or not the close is cancelled.
        /// </summary>
        private void close_button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            dispatcherTimer.Tick -= new EventHandler(getaccentcolor);
            dispatcherTimer.Stop();
            

            Log.Trace("DASH Firmware upgrade window closed");
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.BID_Alerts_Subscription, "#firmware-upgrade");
        }

        /// <summary>
        /// Clears the status text on every key press, and on the first press only also removes the
        /// red borders from columns 1 to 4 of each row that has a container. After that the flag
        /// stays false, so borders are cleared cell by cell by HideCurrentCellRedBorder.
        /// </summary>
        private void Hide_AlertMessages()
        {
            statusMessageTextBlock.Visibility = Visibility.Visible;
            statusMessageTextBlock.Text = string.Empty;

            try
            {
                if (imageNameTextbox_firsttime == true)
                {
                    for (int i = 0; i < DeployImageDataList.Count; i++)
                    {
                        for (int j = 1; j < 5; j++)
                        {
                            System.Windows.Controls.DataGridRow selectedRow = (System.Windows.Controls.DataGridRow)FirmwareUpgrade_Datagrid.ItemContainerGenerator.ContainerFromIndex(i);
                            if (selectedRow != null)
                            {
                                DataGridCell cell = DataGridHelper.GetCell(this.FirmwareUpgrade_Datagrid, selectedRow, j);
                                cell.BorderThickness = new Thickness(0);
                            }
                        }
                    }
                }
                imageNameTextbox_firsttime = false;
            }
            catch (Exception ex)
            {
                Log.Trace("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Only the thickness is reset to zero; the red brush stays on the cell and shows again
        /// when DataGridCell_RedBorder sets a thickness.
        /// </summary>
        private void HideCurrentCellRedBorder(int row, int column)
        {
            System.Windows.Controls.DataGridRow selectedRow = (System.Windows.Controls.DataGridRow)FirmwareUpgrade_Datagrid.ItemContainerGenerator.ContainerFromIndex(row);
            DataGridCell cell = DataGridHelper.GetCell(this.FirmwareUpgrade_Datagrid, selectedRow, column);
            cell.BorderThickness = new Thickness(0);
        }

        /// <summary>
        /// Checks every row's name and does not stop at the first failure, so all bad cells get a
        /// red border; the status line shows the message of the last failed check.
        /// </summary>
        private bool ValidateName(int rowIndex)
        {
            bool result = true;
            for (int i = 0; i < FirmwareUpgrade_Datagrid.Items.Count; i++)
            {
                if (ValidateImageName(DeployImageDataList.ElementAt(i).ImageName) == false)
                {
                    DataGridCell_RedBorder(i, 2);
                    result = false;
                }
                if (CheckForRepeatedImageName(i) == false)
                {
                    DataGridCell_RedBorder(i, 2);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Same pass as ValidateName for the URL column, marking column 3 on each row whose URL is
        /// invalid or repeated.
        /// </summary>
        private bool ValidateURL(int rowIndex)
        {
            bool result = true;
            for (int i = 0; i < FirmwareUpgrade_Datagrid.Items.Count; i++)
            {
                if (ValidateImageURL(DeployImageDataList.ElementAt(i).ImageURL) == false)
                {
                    DataGridCell_RedBorder(i, 3);
                    result = false;
                }
                if (CheckForRepeatedImageURL(i) == false)
                {
                    DataGridCell_RedBorder(i, 3);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Names are checked first; if any name fails, URLs are not checked, so only name errors
        /// are marked until the names are fixed.
        /// </summary>
        private bool ValidateGridData(int rowIndex)
        {
            bool result = true;
            result = ValidateName(rowIndex);
            if (result == false)
            {
                result = false;
                return result;
            }

            result = ValidateURL(rowIndex);
            if (result == false)
            {
                result = false;
                return result;
            }

            return result;
        }

        /// <summary>
        /// Compares the given row's trimmed name with each earlier row's name, so of two equal
        /// names only the later row fails. For example with names A, B, A, row 2 matches row 0 and
        /// fails, while row 0 has no earlier rows and passes. A null name on the given row also
        /// fails.
        /// </summary>
        private bool CheckForRepeatedImageName(int selectedIndex)
        {
            if (DeployImageDataList.Count > 0)
            {
                for (int i = 0; i <= selectedIndex; i++)
                {
                    if (DeployImageDataList[selectedIndex].ImageName == null)
                    {
                        return false;
                    }
                    else if (i != selectedIndex && DeployImageDataList[i].ImageName.Equals(DeployImageDataList[selectedIndex].ImageName.Trim()) == true)
                    {
                        statusMessageTextBlock.Text = Global.rmLookup.GetString("NameNotUnique");
                        statusMessageTextBlock.Foreground = Brushes.Red;
                        statusMessageTextBlock.Visibility = Visibility.Visible;
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Same earlier-rows comparison as CheckForRepeatedImageName, applied to URLs: the given
        /// row's trimmed URL is compared with each earlier row's URL as stored.
        /// </summary>
        private bool CheckForRepeatedImageURL(int selectedIndex)
        {
            if (DeployImageDataList.Count > 0)
            {
                for (int i = 0; i <= selectedIndex; i++)
                {
                    if (DeployImageDataList[selectedIndex].ImageURL == null)
                    {
                        return false;
                    }
                    else if (i != selectedIndex && DeployImageDataList[i].ImageURL.Equals(DeployImageDataList[selectedIndex].ImageURL.Trim()) == true)
                    {
                        statusMessageTextBlock.Text = Global.rmLookup.GetString("URLNotUnique");
                        statusMessageTextBlock.Foreground = Brushes.Red;
                        statusMessageTextBlock.Visibility = Visibility.Visible;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unchecking the list option and checking the ISO option both enable the ISO panel and
        /// disable the image grid; unchecking ISO does the reverse.
        /// </summary>
        private void FirmwareUpgrade_on_DB_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = true;
            DBgrd.IsEnabled = false;
        }

        private void FirmwareUpgrade_on_ISO_Radiobutton_Checked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = true;
            DBgrd.IsEnabled = false;
        }

        private void FirmwareUpgrade_on_ISO_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = false;
            DBgrd.IsEnabled = true;
        }

        /// <summary>
        /// Looks for a configuration file in the bin folder next to the executable's folder. Each
        /// line is split at its first space into a key and a value, lines without a space are
        /// skipped, and a later key overwrites an earlier one; the value of document_root is kept
        /// in isoFolderPath. For example the line "document_root D:\images" stores "D:\images".
        /// </summary>
        private void GetISOPath()
        {
            string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            DirectoryInfo dirInfo = new DirectoryInfo(exePath + @"\..\bin");

            if (dirInfo.Exists == true)
            {
                string strFile = exePath + @"\..\bin\AMC_Service";
                if (File.Exists(strFile) == true)
                {
                    string confFullname = dirInfo.GetFiles("AMC_Service")[0].FullName;
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    using (StreamReader reader = new StreamReader(confFullname))
                    {
                        while (!reader.EndOfStream)
                        {
                            string[] parts = reader.ReadLine().Split(new char[] { ' ' }, 2);
                            if (parts.Length >= 2)
                            {
                                if (parts.Length == 2)
                                {
                                    dict[parts[0].Trim()] = parts[1].Trim();
                                }
                            }
                        }
                    }
                    foreach (var pair in dict)
                    {
                        if (pair.Key == "document_root")
                        {
                            isoFolderPath = pair.Value;
                        }
                    }

                    DirectoryInfo dirInfo1 = isoFolderPath.Length > 0 ? new DirectoryInfo(isoFolderPath) : null;
                    if (dirInfo1 == null || dirInfo1.Exists == false)
                    {
                        FirmwareUpgrade_on_ISO_Radiobutton.IsEnabled = true;
                        return;
                    }
                    else
                    {
                        FirmwareUpgrade_on_ISO_Radiobutton.IsEnabled = true;
                        foreach (var iso in dirInfo1.GetFiles())
                        {
                            FirmwareUpgrade_on_ISO_Radiobutton.IsEnabled = true;
                            break;

                        }
                    }
                }
                else
                {
                    FirmwareUpgrade_on_ISO_Radiobutton.IsEnabled = true;
                    return;
                }
            }
            else
            {
                FirmwareUpgrade_on_ISO_Radiobutton.IsEnabled = true;
            }
        }

        #endregion

        #region SOC RELEASE 160


        /// <summary>
        /// Takes the instance number and firmware version of the first instance whose software
        /// identity matches the selected text; the instance number is what both upgrade requests
        /// send.
        /// </summary>
        private void SoftwareModuleName_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedSoftwareID = SoftwareModuleName_Combobox.SelectedItem.ToString();

            foreach (FirmwareUpgradeEnumerate swIdentity in swIdentities)
            {
                if (swIdentity.SoftwareIdentity.Equals(selectedSoftwareID))
                {
                    currentVersionStr = swIdentity.FWVersion;
                    SoftwareModuleVersionValue.Content = currentVersionStr;
                    instanceNum = swIdentity.InstanceNum;
                    break;
                }
            }
        }

        #endregion
    }
}
