/*
 * Provides a window where the user keeps a list of named image URLs for one target and boots that
 * target from one of them. The boot source is either a checked grid row or an ISO picked in an
 * embedded FetchURL control. On load, it asks the host service for the saved image list and the
 * current boot-to-image configuration. It fills the grid and re-checks the row whose URL matches
 * the active redirection URI. Edits go through handlers that revalidate the whole grid and track
 * the single checked row in checkedRow, and Save sends the list back. Start connects text
 * redirection, asks the host to boot from the chosen URL, and then closes the window and launches
 * PuTTY, whose exit sends the matching Disable request.
 */
using NORLEVEL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for BootTextImage.xaml
    /// </summary>
    public partial class BootTextImage : Window, IDisposable
    {
        /// <summary>
        /// Localised window title; getResourceStrings reloads it, and it is used as the caption of
        /// message boxes.
        /// </summary>
        private string _MODULE_ = Global.rmLookup.GetString("Title_BootTextImageWindow");

        /// <summary>
        /// Target identifier sent in every request and shown in the title; both come from the
        /// two-argument constructor.
        /// </summary>
        private int targetID;
        private string targetName;
        /// <summary>
        /// Index of the row whose checkbox is ticked, or -1 when none is; deletes shift it down so
        /// it keeps pointing at the same image.
        /// </summary>
        private int checkedRow;
        
        /// <summary>
        /// Backing list of the data grid, assigned as its ItemsSource, so model edits show after
        /// Items.Refresh.
        /// </summary>
        private List<DeployImage> DeployImageDataList;
        
        private bool isRedirectionProgress;
        
        System.Windows.Threading.DispatcherTimer dispatcherTimer = null;
        
        /// <summary>
        /// PuTTY process launched by Start; Dispose releases it.
        /// </summary>
        private Process process = new Process();
        
        private HttpWebRequest httprequest;
        private Task<string> response_Async;
        /// <summary>
        /// Static, so a document_root found by GetISOPath stays in effect for later windows of this
        /// class as well.
        /// </summary>
        private static string isoFolderPath = string.Empty;
        /// <summary>
        /// Count of PuTTY sessions started from this window class; incremented after a successful
        /// launch and decremented in Process_Exit, both with Interlocked because Exited may fire
        /// off the UI thread.
        /// </summary>
        public static int totalPutty = 0;
        /// <summary>
        /// Sent as RedirectionInstance in both the Connect and the Disable requests, so both
        /// address the same redirection session.
        /// </summary>
        private int redirection_Instance = 1;
        /// <summary>
        /// Number of images the server returned on load; DeleteButton_Click uses it to decide
        /// whether emptying the grid is still a change worth saving.
        /// </summary>
        private int IMage_Count;
        private bool disposedValue;
        
        /// <summary>
        /// Last accent colour applied to the background, stored as text so the timer tick can tell
        /// whether the system colour changed.
        /// </summary>
        string appliedColor = string.Empty;

        /// <summary>
        /// True until Hide_AlertMessages has managed to clear the red cell borders once.
        /// </summary>
        private bool imageNameTextbox_firsttime = true;

        public BootTextImage()
        {
        }
         
        public BootTextImage(int TargetID, string TargetName)
        {
            // The title set here is replaced by getResourceStrings, which adds the target name in
            // brackets.
            this.Title = _MODULE_;

            this.targetID = TargetID;
            this.targetName = TargetName;

            // Must run before getResourceStrings and LoadCanvas, which write to controls that
            // InitializeComponent creates.
            InitializeComponent();
            getResourceStrings();
            ShowInTaskbar = false;

            LoadCanvas(0);

            DeployImageDataList = new List<DeployImage>();
            
            // The timer polls the system accent colour every Global.ActivityLogRefresh seconds
            // (the TimeSpan arguments are hours, minutes, seconds). Window_Closing and
            // TextRedirectionConnect detach and stop it.
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(this.getaccentcolor);
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh); 
            dispatcherTimer.Start();
        }
        
        private void getaccentcolor(object sender, EventArgs e)
        {
            // Comparing the formatted colour string means the background brush is only reassigned
            // when the system colour actually changed since the last tick. The cast assumes
            // WindowGlassBrush is a SolidColorBrush.
            if (appliedColor != "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString())
            {
                appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
                MainGrid.Background = SystemParameters.WindowGlassBrush;
            }
        }
        
        private void getResourceStrings()
        {
            // Sets every visible caption from the resource lookup, so the window follows the
            // language of Global.rmLookup.
            _MODULE_ = Global.rmLookup.GetString("Title_BootTextImageWindow");
            Title = _MODULE_ + " [" + targetName + "]";
            Fetching_BootTextImage_Label.Content = Global.rmLookup.GetString("BootTextImage_Fetch_Boot_Text_Instance");
            
            GroupboxHeader.Text = Global.rmLookup.GetString("BootTextImage_GroupboxHeader");

            BootTextImage_Datagrid_Select.Header = Global.rmLookup.GetString("BootTextImage_Url_Datagrid_Select");
            BootTextImage_Datagrid_ImageName.Header = Global.rmLookup.GetString("BootTextImage_Url_Datagrid_Name");
            BootTextImage_Datagrid_ImageURL.Header = Global.rmLookup.GetString("BootTextImage_Url_Datagrid_Url");
            BootTextImage_Datagrid_DeleteButton.Header = Global.rmLookup.GetString("BootTextImage_Url_Datagrid_Delete");

            BootTextImage_TaskListboxItem.Content = Global.rmLookup.GetString("BootTextImage_GroupboxHeader");
            BootTextImage_ResultListboxItem.Content = Global.rmLookup.GetString("BootTextImage_ResultListboxItem");

            close.Content = Global.rmLookup.GetString("close");
            start.Content = Global.rmLookup.GetString("start");
            BootTextImage_Save_Button.Content = Global.rmLookup.GetString("BootTextImage_Save_Button");
            help.Content = Global.rmLookup.GetString("help");
            AddButton.Content = Global.rmLookup.GetString("BootTextImage_AddRow_Button");

            BootTextImage_on_ISO_Radiobutton.Content = Global.rmLookup.GetString("BootTextImage_on_ISO_Radiobutton");
            BootTextImage_on_DB_Radiobutton.Content = Global.rmLookup.GetString("BootTextImage_on_DB_Radiobutton");
            
        }
        
        private void LoadCanvas(int canvasIndex)
        {
            // Index 0 shows the task group box and highlights the task list item; index 1 shows
            // the result canvas and highlights the result item. Any other value leaves the view
            // unchanged.
            if (canvasIndex == 0)
            {

                this.confirmation_canvas.Visibility = Visibility.Hidden;
                this.BootTextImage_Groupbox.Visibility = Visibility.Visible;
                BootTextImage_TaskListboxItem.Background = Brushes.DarkGray;
                BootTextImage_ResultListboxItem.Background = Brushes.Transparent;

            }
            if (canvasIndex == 1)
            {

                this.confirmation_canvas.Visibility = Visibility.Visible;
                this.BootTextImage_Groupbox.Visibility = Visibility.Hidden;
                BootTextImage_ResultListboxItem.Background = Brushes.DarkGray;
                BootTextImage_TaskListboxItem.Background = Brushes.Transparent;

            }
        }
        
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // An enabled Save button is how this window marks unsaved edits, so only then is the
            // user asked before closing.
            if (this.BootTextImage_Save_Button.IsEnabled)
            {
                if (ShowMessage().Equals(MessageBoxResult.Cancel))
                    e.Cancel = true;
            }
            if (e.Cancel)
                return;
                // Detaching the handler and stopping the timer keeps ticks from touching controls
                // of the closed window.
                dispatcherTimer.Tick -= new EventHandler(this.getaccentcolor);
                dispatcherTimer.Stop();
                BootTextImageGroupbox_Grid.Children.Clear();
                Log.Trace("DASH Boot Text image window closed");
        }
        
        private MessageBoxResult ShowMessage()
        {
            string msgText = "There are pending changes. Do you want to continue without saving?";
            MessageBoxButton button = MessageBoxButton.OKCancel;
            MessageBoxImage icon = MessageBoxImage.Warning;

            // The default result is Cancel, so dismissing the dialog keeps the window open.
            return MessageBox.Show(this, msgText, _MODULE_, button, icon, MessageBoxResult.Cancel, MessageBoxOptions.None);

        }
        
        // Fetch DeployImage processes and populate the Boot text Image List

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads in this order: lock the UI, add the ISO picker, read the ISO folder, fetch the
            // image list, and fetch the boot configuration. Both host errors are checked before
            // anything is shown. Each failure ends on the result canvas with only Close enabled.
            try
            {
                Log.Trace("DASH Boot Text image window loading");
                Fetching_BootTextImage_Label.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Visible;
                BootTextImage_Groupbox.Visibility = Visibility.Hidden;

                start.IsEnabled = false;
                close.IsEnabled = false;
                // No row is checked until the configuration lookup below finds a matching URL.
                checkedRow = -1;

                BootTextImage_Save_Button.IsEnabled = false;
                
                string command = Command.GETDEPLOYIMAGELIST;
                // The raw session JSON is the body of the list request; the same variable is later
                // overwritten with the serialized configuration request.
                string request = await Global.SESSIONIDJSON;
                
                // adds the UI element to fetch URL/ISO path for DeployImage Directory
                FetchURL fetchURL = new FetchURL(targetID, start, AddButton, BootTextImage_Save_Button, DeployImageList);
                UsrControlISOSTKPnl.Children.Add(fetchURL);

                //get the DeployImage Directory path if configured in AMC's service.
                GetISOPath();

                Log.Debug("Sending '" + command + "'");
                string response = await Global.RestRequestAsync(command, request);
                Log.Debug("'" + command + "'completed");

                DeserializeRestErrorImages deserializeOutputGetList = new DeserializeRestErrorImages();
                // The reply is doubly encoded: the outer object holds each image and the error as
                // JSON strings, which are read one by one into typed objects.
                DeserializeRestErrorImagesList deserializeOutputGetListStrings = (DeserializeRestErrorImagesList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorImagesList));

                deserializeOutputGetList.images = new List<DeployImage>();
                if (deserializeOutputGetListStrings.images != null)
                {
                    foreach (string image in deserializeOutputGetListStrings.images) {
                        deserializeOutputGetList.images.Add( (DeployImage)JSONDoubleSerializable.ReadToObject(image, typeof(DeployImage)) );
                    }
                }
                deserializeOutputGetList.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputGetListStrings.error, typeof(WinError));

                string commandGetConfig = "Get-BootToImageConfiguration";
                Session session = new Session();
                string sessionJson = await Global.SESSIONIDJSON;
                // The session id is parsed from the shared session JSON and copied into the typed
                // configuration request.
                JsonSerializable<Session>.Deserialize(ref session, sessionJson);

                SerializeTargetConfigRequest btiConfigRequest = new SerializeTargetConfigRequest();
                btiConfigRequest.session.UniqueID = session.UniqueID;
                btiConfigRequest.bticonfig_req.TargetID = targetID;

                JsonSerializable<SerializeTargetConfigRequest>.Serialize(btiConfigRequest, ref request);

                httprequest = Global.ConstructHttpRequest(commandGetConfig, request);
                Log.Debug("Sending '" + commandGetConfig + "'");
                string responseGetConfig = await Global.RestRequestAsync(httprequest);
                Log.Debug("'" + commandGetConfig + "'completed");

                DeserializeRestErrorBootTextImage deserializeOutputGetConfig = new DeserializeRestErrorBootTextImage();
                DeserializeRestErrorBootTextImageStrings deserializeOutputGetConfigStrings =
                    (DeserializeRestErrorBootTextImageStrings)JSONDoubleSerializable.ReadToObject(responseGetConfig, typeof(DeserializeRestErrorBootTextImageStrings));

                deserializeOutputGetConfig.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputGetConfigStrings.error, typeof(WinError));
                
                try
                {
                    // Both replies are checked only after both requests complete; the first
                    // HostException replaces the form with its message in red.
                    Global.CheckForHostErrorRest(deserializeOutputGetList.error);
                    Global.CheckForHostErrorRest(deserializeOutputGetConfig.error);
                }
                catch (HostException ex)
                {
                    Log.Trace(ex.Message);
                    this.BootTextImage_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = ex.Message;
                    this.confirmation_canvas.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    start.IsEnabled = false;
                    return;
                }


                deserializeOutputGetConfig.btiConfig = new BootToImageConfiguration();
                // Without a configuration object the window cannot preselect a row, so it stops
                // with an error rather than showing the grid.
                if( deserializeOutputGetConfigStrings.btiConfig != null ) {
                    deserializeOutputGetConfig.btiConfig = (BootToImageConfiguration)JSONDoubleSerializable.ReadToObject(deserializeOutputGetConfigStrings.btiConfig, typeof(BootToImageConfiguration));
                }
                else {
                    string msg = "No BootToTextImage data found in the resposnse";
                    Log.Trace(msg);
                    busyIcon.Visibility = Visibility.Hidden;
                    Fetching_BootTextImage_Label.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(msg);
                    confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                    this.confirmation_canvas.Visibility = Visibility.Visible;
                    this.BootTextImage_Groupbox.Visibility = Visibility.Hidden;
                    close.IsEnabled = true;
                    start.IsEnabled = false;
                    return;
                }

                if (deserializeOutputGetList.images == null)
                {
                    busyIcon.Visibility = Visibility.Hidden;
                    BootTextImage_Groupbox.Visibility = Visibility.Visible;

                    close.IsEnabled = true;
                    start.IsEnabled = true;
                    return;
                }

                if (deserializeOutputGetList.images != null)
                {
                    // GridIndex is numbered from 1 in list order; three images get 1, 2 and 3.
                    for (int ctr = deserializeOutputGetList.images.Count, i = 1; i <= ctr; i++)
                    {
                        deserializeOutputGetList.images[i - 1].GridIndex = i;
                    }

                    DeployImageDataList = deserializeOutputGetList.images;

                    // Above three rows the grid area is fixed at 88 so that it scrolls instead of
                    // growing.
                    if (deserializeOutputGetList.images.Count > 3)
                        dataGrdHeight.Height = 88;
                    
                    DeployImageList.ItemsSource = DeployImageDataList;
                }
                else {
                    deserializeOutputGetList.images = DeployImageDataList;
                }

                DeployImageList.Items.Refresh();


                IMage_Count = DeployImageDataList.Count();

                Fetching_BootTextImage_Label.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
                BootTextImage_Groupbox.Visibility = Visibility.Visible;

                close.IsEnabled = true;

                // Fifty images is the limit; at that count Add is hidden until a delete brings the
                // list below it.
                if (DeployImageDataList.Count == 50)
                    AddButton.Visibility = Visibility.Hidden;

                // Preselection needs a configured redirection URI, a non-empty URL state and at
                // least one image. The first row whose ImageURL equals RedirectionUSBUri[0] is
                // ticked only when URLState is "Enabled". That row becomes checkedRow and enables
                // Start.
                if (deserializeOutputGetConfig.btiConfig.RedirectionUSBUri != null && deserializeOutputGetConfig.btiConfig.URLState != "" &&
                    deserializeOutputGetConfig.btiConfig.RedirectionUSBUri[0] != "" && DeployImageDataList.Count > 0)
                {
                    for (int ctr = 0; ctr < DeployImageDataList.Count; ctr++)
                    {
                        string redirectionUri = deserializeOutputGetConfig.btiConfig.RedirectionUSBUri[0];
                        if (DeployImageDataList[ctr].ImageURL.Equals(redirectionUri))
                        {
                            isRedirectionProgress = deserializeOutputGetConfig.btiConfig.IsTRedirectionActive;

                            if (deserializeOutputGetConfig.btiConfig.URLState == "Enabled")
                            {
                                DeployImageDataList[ctr].IsSelectedImage = true;
                                DeployImageList.Items.Refresh();
                                start.IsEnabled = true;
                                checkedRow = ctr;
                                break;
                            }
                        }
                    }
                }
                Log.Trace("DASH Boot Text image window loading completed");
            }
            catch (Exception ex)
            {
                busyIcon.Visibility = Visibility.Hidden;
                Fetching_BootTextImage_Label.Visibility = Visibility.Hidden;
                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                confirmationCanvas_Textblock.Visibility = Visibility.Visible;
                this.confirmation_canvas.Visibility = Visibility.Visible;
                this.BootTextImage_Groupbox.Visibility = Visibility.Hidden;
                close.IsEnabled = true;
                start.IsEnabled = false;
                Log.Trace("ERROR : " + ex.Message);
                return;
            }
            // Applies the fixed height at three rows as well, unlike the check above, which needs
            // more than three.
            if (DeployImageDataList.Count >= 3)
                dataGrdHeight.Height = 88;
        }

        
        
        // actions updates on deployImage Process fetched

        private void DataGridCell_RedBorder(int row_Index, int column_Index)
        {
            // Works on the grid's generated row container, so it depends on the grid having
            // produced a container for that row. Column 2 is the name cell and column 3 the URL
            // cell, as the validators pass them.
            DataGridRow row = (DataGridRow)DeployImageList.ItemContainerGenerator.ContainerFromIndex(row_Index);
           
            DataGridCell cell = DataGridHelper.GetCell(DeployImageList, row, column_Index);

            cell.BorderBrush = System.Windows.Media.Brushes.Red;
            cell.BorderThickness = new Thickness(2);
        }

        /// <summary>
        /// Add only proceeds when every existing row is valid, so the user cannot stack several
        /// empty rows.
        /// </summary>
        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                statusMessageTextBlock.Text = string.Empty;
                statusMessageTextBlock.Visibility = Visibility.Hidden;
                // Add stays disabled after a failed check until a text change re-enables it.
                if (!ValidateGridData(-1))
                {
                    AddButton.IsEnabled = false;
                    return;
                }
                    
                
                AddButton.IsEnabled = false;
                DeployImageList.SelectedIndex = -1;

                // create a new object and add it to the list
                if (DeployImageDataList.Count <= 50)
                {
                    // The new row is appended and numbered one past the old count; with two rows
                    // it lands at index 2 with GridIndex 3.
                    int gridIndex = DeployImageDataList.Count;
                    DeployImageDataList.Add(new DeployImage());
                    
                    DeployImageDataList.ElementAt(gridIndex).GridIndex = gridIndex + 1;
                    DeployImageList.ItemsSource = DeployImageDataList;
                    DeployImageList.Items.Refresh();

                    // A blank row counts as an unsaved change.
                    BootTextImage_Save_Button.IsEnabled = true;
                    if (DeployImageDataList.Count == 50)
                        AddButton.Visibility = Visibility.Hidden;
                    
                }

                if (DeployImageDataList.Count >= 3)
                    dataGrdHeight.Height = 88;
                

                //scroll down the dataset to focus the newly added row
                var border = VisualTreeHelper.GetChild(DeployImageList, 0) as Decorator;
                // The grid's first visual child is expected to be a Decorator wrapping its
                // ScrollViewer; scrolling to the end brings the new row into view.
                if (border != null)
                {
                    var scroll = border.Child as ScrollViewer;
                    if (scroll != null) scroll.ScrollToEnd();
                }
            }
            catch (Exception ex)
            {
                Log.Trace(ex.Message);
            }
        }

        
        #region Validate data in datagrid

        /// <summary>
        /// Null or empty names fail; whitespace-only names pass this check.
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
            bool isValidURL = false;
             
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
                if (URL_String.ToLower().Substring(0, 7).Equals("http://") || URL_String.ToLower().Substring(0, 8).Equals("https://"))
                {
                    Uri validatedUri;
                    if (Uri.TryCreate(URL_String, UriKind.RelativeOrAbsolute, out validatedUri))
                    {
                        // Relative URIs leave isValidURL false and do not set a message.
                        if (validatedUri.IsAbsoluteUri)
                            isValidURL = true;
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
            catch (ArgumentOutOfRangeException e)
            {
                Log.Trace("Exception : " + e.Message);
                isValidURL = false;
                statusMessageTextBlock.Text = Global.rmLookup.GetString("URL_NotValid");
                statusMessageTextBlock.Foreground = Brushes.Red;
                statusMessageTextBlock.Visibility = Visibility.Visible;
            }
            return isValidURL;
        }
        #endregion

        /// <summary>
        /// Relies on the click selecting the button's row, so SelectedIndex names the row to
        /// remove.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                statusMessageTextBlock.Text = string.Empty;
                statusMessageTextBlock.Visibility = Visibility.Hidden;
                // A row with no name is dropped without confirmation; rows with a name need the
                // user's OK below.
                if (DeployImageDataList[DeployImageList.SelectedIndex].ImageName == null || DeployImageDataList[DeployImageList.SelectedIndex].ImageName == "")
                {
                    if (DeployImageDataList.ElementAt(DeployImageList.SelectedIndex).IsSelectedImage)
                        start.IsEnabled = false;

                    // checkedRow follows its image. With checkedRow 3, deleting row 1 makes it 2,
                    // and deleting row 3 clears it to -1.
                    if (DeployImageList.SelectedIndex < checkedRow)
                        checkedRow--;
                    else if (DeployImageList.SelectedIndex == checkedRow)
                        checkedRow = -1;
                    DeployImageDataList.RemoveAt(DeployImageList.SelectedIndex);
                
                    DeployImageList.ItemsSource = DeployImageDataList;
                    DeployImageList.Items.Refresh();
                    
                    BootTextImage_Save_Button.IsEnabled = true;
                    // An emptied grid that never had saved rows has nothing to save, so Save and
                    // Start are both turned off.
                    if (DeployImageDataList.Count == 0)
                    {
                        start.IsEnabled = false;
                        BootTextImage_Save_Button.IsEnabled = false;
                    }

                    if (DeployImageDataList.Count < 50)
                        AddButton.Visibility = Visibility.Visible;
                    AddButton.IsEnabled = true;
                    return;
                }
                if (MessageBox.Show("Do you want to delete the URL?", "Boot Text Image", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    return;

                if (DeployImageDataList.ElementAt(DeployImageList.SelectedIndex).IsSelectedImage)
                    start.IsEnabled = false;

                if (DeployImageList.SelectedIndex < checkedRow)
                    checkedRow--;
                else if (DeployImageList.SelectedIndex == checkedRow)
                    checkedRow = -1;
                DeployImageDataList.RemoveAt(DeployImageList.SelectedIndex);

                DeployImageList.ItemsSource = DeployImageDataList;
                DeployImageList.Items.Refresh();

                BootTextImage_Save_Button.IsEnabled = true;
                // When the last named row is removed, Save stays on only if the server held images
                // on load, because saving the empty list then still changes them.
                if (DeployImageDataList.Count == 0)
                {
                    start.IsEnabled = false;
                    if (IMage_Count > 0)
                        BootTextImage_Save_Button.IsEnabled = true;
                    else
                        BootTextImage_Save_Button.IsEnabled = false;
                }

                if (DeployImageDataList.Count < 50)
                    AddButton.Visibility = Visibility.Visible;

                // At three rows or fewer the grid returns to automatic height.
                if (DeployImageDataList.Count <= 3)
                    dataGrdHeight.Height = Double.NaN;

                AddButton.IsEnabled = true;

            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps at most one row ticked: every other row's checkbox and IsSelectedImage are
        /// cleared. checkedRow and Start are set only if the clicked row's box ends up checked.
        /// Unticking the only row leaves checkedRow at -1 and Start disabled.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            int selectedRowIndex = DeployImageList.SelectedIndex;

            if (selectedRowIndex == -1)
            {
                return;
            }

            start.IsEnabled = false;

            checkedRow = -1;

            statusMessageTextBlock.Visibility = Visibility.Visible;
            statusMessageTextBlock.Text = "";

            for (int i = 0; i < (DeployImageList.Items.Count); i++)
            {
                // The inner loop runs once per row; the checkbox is found in the row's visual tree
                // rather than through the cell.
                for (int j = 1; j < 2; j++)
                {
                    try
                    {
                        DataGridRow row = (DataGridRow)DeployImageList.ItemContainerGenerator.ContainerFromIndex(i);
                        DataGridCell cell = DataGridHelper.GetCell(DeployImageList, row, 1);

                        var cb = DataGridHelper.GetVisualChild<CheckBox>(row);
                        if (i != selectedRowIndex)
                        {
                            cb.IsChecked = false;
                            DeployImageDataList.ElementAt(i).IsSelectedImage = false;
                        }
                        if (cb.IsChecked == true)
                        {
                            start.IsEnabled = true;
                            checkedRow = selectedRowIndex;
                            DeployImageDataList.ElementAt(selectedRowIndex).IsSelectedImage = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Trace("ERROR : " + ex.Message);
                    }
                }
            }
        }

        #region Control focus & On Data changed events

        /// <summary>
        /// Clicking raises the window above others until it is deactivated.
        /// </summary>
        private void BootTextImageWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Topmost = true;
        }

        private void BootTextImageWindow_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }

        private void BootTextImageWindow_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Textbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects all text only when focus arrives by Tab, so a mouse click still places the
            // caret.
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
                ((TextBox)sender).SelectAll();
        }

        private void Textbox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The handler can run before the window is initialised, and then it does nothing.
            if (!this.IsInitialized)
                return;

            TextBox tb = sender as TextBox;
            ToolTip toolTip = tb.ToolTip as ToolTip;
            
            // The hint tooltip is only visible over an empty text box.
            if (tb.Text.Equals(string.Empty))
                toolTip.Visibility = Visibility.Visible;
            else
                toolTip.Visibility = Visibility.Collapsed;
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
        /// Copies the text into the selected row's model and marks the form as changed. It then
        /// revalidates every name; a failure disables Add and Start. Start is re-enabled only if
        /// the row in checkedRow still shows a ticked checkbox, and lookup errors are logged.
        /// </summary>
        private void imageName_Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textbox = sender as TextBox;
                int selectedIndex = DeployImageList.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    AddButton.IsEnabled = true;
                    // Clears the border on this name cell first; ValidateName puts it back if the
                    // row is still invalid.
                    HideCurrentCellRedBorder(selectedIndex, 2);
                    DeployImageDataList.ElementAt(selectedIndex).ImageName = textbox.Text;
                    
                    BootTextImage_Save_Button.IsEnabled = true;
                    if (!ValidateName(selectedIndex))
                    {
                        AddButton.IsEnabled = false;
                        start.IsEnabled = false;
                        return;
                    }

                    DataGridRow row = (DataGridRow)DeployImageList.ItemContainerGenerator.ContainerFromIndex(checkedRow);
                    DataGridCell cell = DataGridHelper.GetCell(DeployImageList, row, 1);
                    var cb = DataGridHelper.GetVisualChild<CheckBox>(row);
                    if (cb.IsChecked == true)
                    {
                        start.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Same flow as the name handler for the URL column. URLs are checked first, and a failure
        /// disables Add and Start. Names are checked next, and a failure disables only Start.
        /// </summary>
        private void imageURL_Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textbox = sender as TextBox;
                int selectedIndex = DeployImageList.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    AddButton.IsEnabled = true;
                    HideCurrentCellRedBorder(selectedIndex, 3);
                    DeployImageDataList.ElementAt(selectedIndex).ImageURL = textbox.Text;
                    
                    BootTextImage_Save_Button.IsEnabled = true;
                    if (!ValidateURL(selectedIndex))
                    {
                        AddButton.IsEnabled = false;
                        start.IsEnabled = false;
                        return;
                    }
                    if (!ValidateName(selectedIndex))
                    {
                        start.IsEnabled = false;
                        return;
                    }
                    DataGridRow row = (DataGridRow)DeployImageList.ItemContainerGenerator.ContainerFromIndex(checkedRow);
                    DataGridCell cell = DataGridHelper.GetCell(DeployImageList, row, 1);
                    var cb = DataGridHelper.GetVisualChild<CheckBox>(row);
                    if (cb.IsChecked == true)
                    {
                        start.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);
            }
        }

        #endregion Control focus & On Data changed events
        
        /// <summary>
        /// Sends the whole grid as the new image list. Success shows the saved message and disables
        /// Save, which also stops the close prompt. A host error leaves Save enabled so the user
        /// can retry.
        /// </summary>
        private async void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent while any row fails validation.
            if (!ValidateGridData(-1))
            {
                AddButton.IsEnabled = false;
                return;
            }

             SerializeSetDeployImageRequest deployImageRequest = new SerializeSetDeployImageRequest();
             string request = string.Empty;
             string command = Command.SETDEPLOYIMAGELIST;

             CDeployImageList images = new CDeployImageList();
             images.DeployImageList = DeployImageDataList;

             Session session = new Session();
             string sessionJson = await Global.SESSIONIDJSON;
             JsonSerializable<Session>.Deserialize(ref session, sessionJson);

             deployImageRequest.session.UniqueID = session.UniqueID;
             deployImageRequest.set_deployimages_req = images;
                
             JsonSerializable<SerializeSetDeployImageRequest>.Serialize(deployImageRequest, ref request);
            
             httprequest = Global.ConstructHttpRequest(command, request);
             Log.Debug("Sending '" + command + "'");
             string response = await Global.RestRequestAsync(httprequest);
             Log.Debug("'" + response + "'completed");

             DeserializeRestError deserializeOutput = new DeserializeRestError();
             DeserializeRestErrorStrings deserializeOutputStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
             deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));
            
             try
             {
                Global.CheckForHostErrorRest(deserializeOutput.error);
                
                //No exception implies its success
                statusMessageTextBlock.Foreground = Brushes.Green;
                // Reached only when CheckForHostErrorRest did not throw.
                statusMessageTextBlock.Visibility = Visibility.Visible;
                statusMessageTextBlock.Text = Global.rmLookup.GetString("SavedMessage");
                
            }
            catch (HostException ex)
            {
            Log.Trace(ex.Message);
                // The host's own message is shown only for a positive error code.
                if (deserializeOutput.error.ErrorCode > 0)
                {
                    statusMessageTextBlock.Visibility = Visibility.Visible;
                    statusMessageTextBlock.Foreground = Brushes.Red;
                    statusMessageTextBlock.Text = deserializeOutput.error.ErrorMessage;
                }
                return;
            }
            BootTextImage_Save_Button.IsEnabled = false;
            return;
        }

        /// <summary>
        /// Order matters. Text redirection is connected first; if that fails the form is restored
        /// and nothing else happens. Then the host is asked to boot from the chosen URL. If that
        /// fails, redirection is disabled again. Only on success is PuTTY started with the details
        /// from the Connect reply.
        /// </summary>
        private async void Start_Button_Click(object sender, RoutedEventArgs e)
        {
            string strURL = string.Empty;
            if (!ValidateGridData(-1))
                return;
            
            // The user must confirm, since the action attaches a USB device and changes boot
            // order.
            if (MessageBox.Show("This action will attach the selected URL as a USB device and will modify the boot order. After completing, you must\r\n\r\n\t1. Disconnect USB Redirection\r\n\t2. Change boot order\r\n\r\nDo you wish to continue ?", "Boot Text Image", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                return;

            Fetching_BootTextImage_Label.Visibility = Visibility.Hidden;
            busyIcon.Visibility = Visibility.Visible;
            BootTextImage_Groupbox.Visibility = Visibility.Hidden;

            close.IsEnabled = false;
            start.IsEnabled = false;

            BootTextImage_Save_Button.IsEnabled = false;

            // The task is kept in a field and awaited right after the connecting label is set, so
            // the label shows while the request runs.
            response_Async = sendTextRedirectionCommand(Redirection_Action.Connect);

            busyIcon.Visibility = Visibility.Visible;
            Connecting_Host_Label.Content = Global.rmLookup.GetString("textRedirection_Connecting_Host_Label");

            string response = await response_Async;
            
            DeserializeRestErrorTextConnect deserializeOutputConnect = new DeserializeRestErrorTextConnect();
            DeserializeRestErrorTextConnectStrings deserializeOutputConnectStrings = (DeserializeRestErrorTextConnectStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorTextConnectStrings));

            deserializeOutputConnect.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputConnectStrings.error, typeof(WinError));
            // The text_connect part holds the host, port, protocol and credentials later handed to
            // PuTTY.
            deserializeOutputConnect.text_connect = (TextRedirectionConnect)JSONDoubleSerializable.ReadToObject(deserializeOutputConnectStrings.text_connect, typeof(TextRedirectionConnect));
            
            // Failed to connect Boot To URL, unable to start operation
            try {
                Global.CheckForHostErrorRest(deserializeOutputConnect.error);
            }
            catch(HostException ex) {
                // Only positive error codes are shown; the form is restored either way.
                if (ex.ErrorCode > 0) {
                    MessageBox.Show(this, ex.Message, _MODULE_, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                busyIcon.Visibility = Visibility.Hidden;
                BootTextImage_Groupbox.Visibility = Visibility.Visible;
                close.IsEnabled = true;
                start.IsEnabled = true;
                return;
            }
            busyIcon.Visibility = Visibility.Visible;
            BootTextImage_Groupbox.Visibility = Visibility.Hidden;
            close.IsEnabled = false;
            start.IsEnabled = false;

            // If the Boot to Image is selected from DB Image, use the URL of the checked row

            if (BootTextImage_on_DB_Radiobutton.IsChecked == true)
            {
                BootTextImage_Save_Button.IsEnabled = false;
                // Uses the image in checkedRow, the row whose checkbox is ticked.
                strURL = DeployImageDataList.ElementAt(checkedRow).ImageURL;
            }
            else if (BootTextImage_on_ISO_Radiobutton.IsChecked == true) {
                // if the Boot To Image is selected from ISO, use the ISO URL.
                strURL = FetchURL.strURLISO;
            }

            SerializeBootToImageRequest objBootImageRequest = new SerializeBootToImageRequest();
            string request = "";
            string command = "BootToImageStart-System";

            BootToImage objBootToImage = new BootToImage();
            objBootToImage.TargetID = targetID;
            objBootToImage.RedirectionUSBUri = strURL;
            
            Session session = new Session();
            string sessionJson = await Global.SESSIONIDJSON;
            JsonSerializable<Session>.Deserialize(ref session, sessionJson);

            objBootImageRequest.session.UniqueID = session.UniqueID;
            objBootImageRequest.boottoimage_req = objBootToImage;

            JsonSerializable<SerializeBootToImageRequest>.Serialize(objBootImageRequest, ref request);

            httprequest = Global.ConstructHttpRequest(command, request);
            Log.Debug("Sending '" + command + "'");
            response = await Global.RestRequestAsync(httprequest);
            Log.Debug("'" + response + "'completed");

            busyIcon.Visibility = Visibility.Hidden;
            BootTextImage_Groupbox.Visibility = Visibility.Visible;
            close.IsEnabled = true;
            start.IsEnabled = true;

            DeserializeRestError deserializeOutput = new DeserializeRestError();
            DeserializeRestErrorStrings deserializeOutputStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
            deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));

            try
            {
                Global.CheckForHostErrorRest(deserializeOutput.error);
            }
            catch (HostException ex)
            {
                if (ex.ErrorCode > 0)
                {
                    statusMessageTextBlock.Visibility = Visibility.Visible;
                    statusMessageTextBlock.Foreground = Brushes.Red;
                    statusMessageTextBlock.Text = ex.Message;
                }
                // Undoes the Connect made above, so a failed boot request does not leave
                // redirection open.
                await sendTextRedirectionCommand(Redirection_Action.Disable);
                return;
            }
            
            // The Connect reply from the first request supplies the PuTTY session details.
            TextRedirectionConnect(deserializeOutputConnect.text_connect);
        }
        
        // Text Redirection process with two mode SSH and Telnet. 
        // Amt Commander uses PuTTy plugin to execute redirection process.
        // Launches "Putty.exe" file with redirection arguments in a new process.
        // Boot Text Image uses same plugins & arguments.
        private void TextRedirectionConnect(TextRedirectionConnect connect)
        {
            // A missing connect reply means there is nothing to launch. The window is closed
            // before PuTTY starts, and Save is already disabled by Start, so no unsaved-changes
            // prompt appears.
            if (connect == null)
                return;
            
            // close the boot Text Image window.
            Close();

            // Repeats the timer shutdown of Window_Closing, so the timer is stopped even if that
            // path was skipped.
            dispatcherTimer.Tick -= new EventHandler(this.getaccentcolor);
            dispatcherTimer.Stop();
            // Process_Exit is attached so that closing PuTTY disables the redirection for this
            // target.
            process = StartPutty(connect, new EventHandler(Process_Exit));
            if (process != null)
                System.Threading.Interlocked.Increment(ref totalPutty);
        }

        // Builds the PuTTY arguments of the Connect reply and starts "putty.exe" (TextRedirection starts it the same way).
        // Returns the process, whose Exited calls exited, or null when PuTTY does not start.
        // An SSH password goes to PuTTY in a file of the user's temp folder (-pwfile), not on its command line
        // where other processes can read it; the file is deleted when PuTTY exits or does not start.
        internal static Process StartPutty(TextRedirectionConnect connect, EventHandler exited)
        {
            TextRedirectionConnect textRedirectionConnectInfo = connect;

            // The protocol is compared in lower case, and the same word becomes PuTTY's protocol
            // switch, for example -ssh or -telnet. Any other protocol leaves the arguments empty.
            string connectionmode = textRedirectionConnectInfo.RedirectionProtocol.ToLower();
            string putty_arguments = string.Empty;
            string passwordFile = null;

            if (connectionmode.Equals("ssh"))
            {
                // The user and password are only passed for SSH when both are non-empty. For user
                // "u", port 22 and host "h" the arguments read -ssh -P "22" -l "u" -pwfile "<temp
                // file>" "h".
                if (textRedirectionConnectInfo.RedirectionUser != "" && textRedirectionConnectInfo.RedirectionPassword != "")
                {
                    passwordFile = Path.GetTempFileName();
                    File.WriteAllText(passwordFile, textRedirectionConnectInfo.RedirectionPassword);
                    putty_arguments = String.Format(@"-{0} -P ""{1}"" -l ""{2}"" -pwfile ""{3}"" ""{4}""",connectionmode,textRedirectionConnectInfo.RedirectionPort, textRedirectionConnectInfo.RedirectionUser, passwordFile, textRedirectionConnectInfo.Hostname);
                }
                else
                    putty_arguments = String.Format(@"-{0} -P ""{1}"" ""{2}""",connectionmode,textRedirectionConnectInfo.RedirectionPort, textRedirectionConnectInfo.Hostname);
                }
            else if (connectionmode.Equals("telnet"))
                putty_arguments = String.Format(@"-{0} -P ""{1}"" ""{2}""",connectionmode,textRedirectionConnectInfo.RedirectionPort, textRedirectionConnectInfo.Hostname);
            
            string putty_path = string.Empty;
            try {
                    // PuTTY is expected beside the application's own files in its base directory.
                    putty_path = Path.Combine(AppContext.BaseDirectory, "putty.exe");
                   
                    Process process = Process.Start(putty_path, putty_arguments);
                    // EnableRaisingEvents is required for Exited to fire. The temp-file delete is
                    // attached before the caller's handler, so it runs first.
                    process.EnableRaisingEvents = true;
                    if (passwordFile != null)
                        process.Exited += (sender, e) => File.Delete(passwordFile);
                    process.Exited += exited;
                    return process;
            }
            catch (Exception e) {
                Log.Trace( "putty error: <"+putty_path+"> "+e.Message );
            }
            // Reached only when the start failed, so the password file is removed here instead of
            // on exit.
            if (passwordFile != null)
                File.Delete(passwordFile);
            return null;
        }

        // Function calls when PuTTY process exists.
        // initiate process of disconnect text redirection
        private async void Process_Exit(object sender, EventArgs e)
        {
            // Balances the increment done when the process started, then sends Disable with the
            // same target and redirection instance as the Connect.
            System.Threading.Interlocked.Decrement(ref totalPutty);
            string request = null;
            string command = Command.TEXTREDIRECTION;
            SerializeTextRedirectionRequest textRedirectionRequest = new SerializeTextRedirectionRequest();

            Session session = new Session();
            string sessionJson = await Global.SESSIONIDJSON;
            JsonSerializable<Session>.Deserialize(ref session, sessionJson);

            textRedirectionRequest.session.UniqueID = session.UniqueID;
            textRedirectionRequest.text_redirection_request.TargetID = (uint)targetID;
            textRedirectionRequest.text_redirection_request.RedirectionAction = Redirection_Action.Disable;
            textRedirectionRequest.text_redirection_request.RedirectionInstance = (uint)redirection_Instance;

            JsonSerializable<SerializeTextRedirectionRequest>.Serialize(textRedirectionRequest, ref request);

            //call disable textRedirection
            Log.Debug("Sending '" + command + "' Disable sending");
            httprequest = Global.ConstructHttpRequest(command, request);
            string response = await Global.RestRequestAsync(httprequest);
            Log.Debug("'" + command + "' Disable completed.");

            DeserializeRestError deserializeOutput = new DeserializeRestError();
            DeserializeRestErrorStrings deserializeOutputStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
            deserializeOutput.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeOutputStrings.error, typeof(WinError));
            
            // Exception while disconnect text redirection
            try
            {
                Global.CheckForHostErrorRest(deserializeOutput.error);
            }
            catch (HostException ex)
            {
                // Only positive error codes are reported, in a box captioned with the window title
                // and target name.
                if (ex.ErrorCode > 0)
                {
                    string msgCaption = _MODULE_ + " [" + targetName + "]";
                    MessageBox.Show(ex.Message, msgCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        
        // function provides implementation to send text redirection command through REST.
        private async Task<string> sendTextRedirectionCommand(Redirection_Action textRedirectionAction)
        {
            // Builds and sends one text redirection request with the given action for this target
            // and instance. The raw reply text is returned for the caller to parse.
            string request = null;
            string command = Command.TEXTREDIRECTION;
            SerializeTextRedirectionRequest textRedirectionRequest = new SerializeTextRedirectionRequest();

            Session session = new Session();
            string sessionJson = await Global.SESSIONIDJSON;
            JsonSerializable<Session>.Deserialize(ref session, sessionJson);

            textRedirectionRequest.session.UniqueID = session.UniqueID;
            textRedirectionRequest.text_redirection_request.TargetID = (uint)targetID;
            textRedirectionRequest.text_redirection_request.RedirectionAction = textRedirectionAction;
            textRedirectionRequest.text_redirection_request.RedirectionInstance = (uint)redirection_Instance;

            JsonSerializable<SerializeTextRedirectionRequest>.Serialize(textRedirectionRequest, ref request);

            Log.Debug("Sending '" + command + "' Connect sending");
            httprequest = Global.ConstructHttpRequest(command, request);
            string response = await Global.RestRequestAsync(httprequest);
            Log.Debug("'" + command + "' Connect completed.");
            return response;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the shared help topic at the boot-to-text-image section.
            Global.ShowHTMLHelpTopic(HelpIdDefines.BID_Activity_Log_Alerts, "#boot-to-text-image");
        }
        
        private void Hide_AlertMessages()
        {
            // Any key press in a name or URL box blanks the status message.
            statusMessageTextBlock.Visibility = Visibility.Visible;
            statusMessageTextBlock.Text = string.Empty;
            try
            {
                // Only the first key press clears the borders on columns 1 to 4 of every row. If a
                // lookup throws, the flag is not cleared and the next key press tries again.
                if (imageNameTextbox_firsttime)
                {
                    for (int rw = 0; rw < DeployImageDataList.Count; rw++)
                    {
                        for (int cl = 1; cl < 5; cl++)
                        {
                            DataGridRow rowData = (DataGridRow)DeployImageList.ItemContainerGenerator.ContainerFromIndex(rw);
                            DataGridCell cell = DataGridHelper.GetCell(DeployImageList, rowData, cl);
                            cell.BorderThickness = new Thickness(0);
                        }
                    }
                }
                imageNameTextbox_firsttime = false;
            
            }
            catch (Exception) { 
            }
            
        }

        /// <summary>
        /// Clears one cell's border before the text handlers revalidate it.
        /// </summary>
        private void HideCurrentCellRedBorder(int row, int column)
        {
            DataGridRow rowData = (DataGridRow)DeployImageList.ItemContainerGenerator.ContainerFromIndex(row);
            DataGridCell cell = DataGridHelper.GetCell(DeployImageList, rowData, column);
            cell.BorderThickness = new Thickness(0);
        }
        
        #region Validate Data
        
        /// <summary>
        /// Checks every row, not only rowIndex: an empty name or a name repeated from an earlier
        /// row gets a red border in column 2. The status text shows the last failure found, and the
        /// result is false if any row failed.
        /// </summary>
        private bool ValidateName(int rowIndex)
        {
            bool isValidEntry = true;
            // Validate Name
            for (int rw = 0; rw < DeployImageList.Items.Count; rw++)
            {
                if (!ValidateImageName(DeployImageDataList.ElementAt(rw).ImageName))
                {
                    DataGridCell_RedBorder(rw, 2);
                    isValidEntry = false;
                }
                if (!CheckForRepeatedImageName(rw))
                {
                    DataGridCell_RedBorder(rw, 2);
                    isValidEntry = false;
                }
            }
            return isValidEntry;
        }

        /// <summary>
        /// Same scan as ValidateName for the URL column, using the URL rules and the duplicate
        /// check, with red borders in column 3.
        /// </summary>
        private bool ValidateURL(int rowIndex)
        {
            bool isValidEntry = true;

            // Validate URL Path
            for (int rw = 0; rw < DeployImageList.Items.Count; rw++)
            {
                if (!ValidateImageURL(DeployImageDataList.ElementAt(rw).ImageURL))
                {
                    DataGridCell_RedBorder(rw, 3);
                    isValidEntry = false;
                }
                if (!CheckForRepeatedImageURL(rw))
                {
                    DataGridCell_RedBorder(rw, 3);
                    isValidEntry = false;
                }
            }
            return isValidEntry;
        }
        
        /// <summary>
        /// Names are checked before URLs. A name failure returns at once, so URL borders and
        /// messages for that pass are not shown.
        /// </summary>
        private bool ValidateGridData(int rowIndex)
        {
            bool isValidEntry = true;

            isValidEntry = ValidateName(rowIndex);
            if (!isValidEntry)
            {
                isValidEntry = false;
                return isValidEntry;
            }

            isValidEntry = ValidateURL(rowIndex);
            if (!isValidEntry)
            {
                isValidEntry = false;
                return isValidEntry;
            }
            return isValidEntry;
        }

        /// <summary>
        /// Compares the row's name, trimmed, with each earlier row's name as stored. For names "a",
        /// "b", "a", row 2 fails on row 0 and gets the border, while row 0 passes. A null name at
        /// the checked row also fails.
        /// </summary>
        private bool CheckForRepeatedImageName(int selectedIndex)
        {
            if (DeployImageDataList.Count > 0)
            {
                for (int i = 0; i <= selectedIndex; i++)
                {
                    if (DeployImageDataList[selectedIndex].ImageName == null)
                        return false;

                    if (i != selectedIndex && DeployImageDataList[i].ImageName.Equals(DeployImageDataList[selectedIndex].ImageName.Trim()))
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
        /// Same duplicate check for URLs: only earlier rows are compared, with the checked row's
        /// URL trimmed and the earlier URLs as stored.
        /// </summary>
        private bool CheckForRepeatedImageURL(int selectedIndex)
        {
            if (DeployImageDataList.Count > 0)
            {
                for (int i = 0; i <= selectedIndex; i++)
                {
                    if (DeployImageDataList[selectedIndex].ImageURL == null)
                        return false;
                    if (i != selectedIndex && DeployImageDataList[i].ImageURL.Equals(DeployImageDataList[selectedIndex].ImageURL.Trim()))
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

        private void DeployImageList_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DeployImageList.IsEnabled = true;
        }

        /// <summary>
        /// The ISO and list sources exclude each other: checking ISO enables the FetchURL panel and
        /// disables the grid, and the other handlers mirror this.
        /// </summary>
        private void BootTextImage_on_ISO_Radiobutton_Checked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = true;
            DBgrd.IsEnabled = false;
        }

        private void BootTextImage_on_DB_Radiobutton_Checked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = false;
            DBgrd.IsEnabled = true;
        }

        private void BootTextImage_on_DB_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = true;
            DBgrd.IsEnabled = false;
        }

        private void BootTextImage_on_ISO_Radiobutton_Unchecked(object sender, RoutedEventArgs e)
        {
            UsrControlISOSTKPnl.IsEnabled = false;
            DBgrd.IsEnabled = true;
        }

        /// <summary>
        /// Looks for a file named AMC_Service in the bin folder beside the application's parent
        /// folder. It reads each line as a key and a value split at the first space and keeps the
        /// value of document_root as the ISO folder. Each branch enables the ISO radio button.
        /// </summary>
        private void GetISOPath()
        {
            string exe_path = System.IO.Path.GetDirectoryName(
              System.Reflection.Assembly.GetEntryAssembly().Location);

            DirectoryInfo d = new DirectoryInfo(@"" + exe_path + "\\..\\bin");
            if (d.Exists)
            {
                if (File.Exists(exe_path + "\\..\\bin\\AMC_Service"))
                {
                    string fileName = d.GetFiles("AMC_Service")[0].FullName;
                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    using (StreamReader sr = new StreamReader(fileName))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Split with a count of 2 gives at most two parts. "document_root
                            // /srv/iso" gives the key document_root and the value "/srv/iso".
                            // Lines without a space are skipped, and a repeated key keeps its last
                            // value.
                            string[] splits = sr.ReadLine().Split(new char[] { ' ' }, 2);
                            if (splits.Length >= 2)
                            {
                                if (splits.Length == 2)
                                {
                                    dict[splits[0].Trim()] = splits[1].Trim();
                                }
                            }
                        }
                    }

                    foreach (KeyValuePair<string, string> kvp in dict) {
                        if (kvp.Key == "document_root")
                        {
                            isoFolderPath = kvp.Value;
                        }
                    }

                    // An empty path gives no DirectoryInfo, which leads to the else branch.
                    DirectoryInfo iso = isoFolderPath.Length > 0 ? new DirectoryInfo(@"" + isoFolderPath) : null;
                    if (iso != null && iso.Exists)
                    {
                        this.BootTextImage_on_ISO_Radiobutton.IsEnabled = true;

                        string[] files = Directory.GetFiles(@"" + isoFolderPath);

                        foreach (string file in files) {
                            this.BootTextImage_on_ISO_Radiobutton.IsEnabled = true;
                            break;
                        }
                    }
                    else {
                        this.BootTextImage_on_ISO_Radiobutton.IsEnabled = true;
                    }
                }
                else
                    this.BootTextImage_on_ISO_Radiobutton.IsEnabled = true;
            }
            else
            {
                this.BootTextImage_on_ISO_Radiobutton.IsEnabled = true;
            }
        }
        #region IDisposable Support

        /// <summary>
        /// disposedValue makes repeated calls harmless. Only the PuTTY process object is released,
        /// and only when called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    if(process != null) process.Dispose();
                    
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
        #endregion Validate Data
    }
}
