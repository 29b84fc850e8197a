using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;

namespace NORLEVEL
{
    /// <summary>
    /// This is the class the interfaces with the Record Log API
    /// </summary>
    public partial class RecordLog : Window, IDisposable
    {
        #region Global Defines

        private string _MODULE_ ;
        private bool windowRunning = true;

        /// <summary>
        /// Number of rows displayed per page. Class Variable 
        /// </summary>
        private int paging_NoOfRowPerPage = 14;

        /// <summary>
        /// This is used to show all the available record log entries available in Record Log
        /// </summary>
        List<LogEntry> logEntries = new List<LogEntry>();

        DataTable TotalRecords = new DataTable();
        private int targetID;
        private int totRows, FirstRec, LastRec;
        string targetName;
        /// <summary>
        /// These are the class variables store individual log entry details
        /// </summary>
        public string logID;
        public string time;
        public string severity;
        public string logName;
        public string desc;
        public int rowNo;
        public int maxRowCount;
        public StatusMessageDetails smd;
        public bool firstTym = true;
        #endregion
     
        /// <summary>
        /// These are the HTTP request used to POST and GET data from DASH rest sevice
        /// </summary>
        private HttpWebRequest httprequest;

        #region Constructor Implementation

        /// <summary>
        /// This is the default constructor
        /// </summary>
        public RecordLog()
        {
        }

        /// <summary>
        /// This is the constructor that takes TargetID as a parameter
        /// </summary>
        /// <param name="TargetID"></param>
        public RecordLog(int TargetID, string TargetName)
        {
            // targetName must be set before getResourceStrings, because it builds the window title
            // from it.
            targetID = TargetID;
            targetName = TargetName;
            // The controls must exist before getResourceStrings assigns their text.
            InitializeComponent();
            getResourceStrings();
            ShowInTaskbar = false;
            RecordLog_Listview.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            // These column names and their order must match both the LogEntry properties and the
            // ItemArray indices read in SendDataToChildForm.
            TotalRecords.Columns.Add("SL");
            TotalRecords.Columns.Add("TS");
            TotalRecords.Columns.Add("SEV");
            TotalRecords.Columns.Add("LN");
            TotalRecords.Columns.Add("MSG");
        }
        #endregion

        private void getResourceStrings()
        {
            _MODULE_ = Global.rmLookup.GetString("Title_RecordLog");
            this.Title = _MODULE_ + " [" + targetName + "]";
            GroupboxHeader.Content = Global.rmLookup.GetString("RecordLog_GroupboxHeader");
            FetchingRecordLog_TextBlock.Text = Global.rmLookup.GetString("RecordLog_Fetching_Record_Log");
            close.Content = Global.rmLookup.GetString("close");
            First_Button.Content = Global.rmLookup.GetString("first");
            Previous_Button.Content = Global.rmLookup.GetString("previous");
            Next_Button.Content = Global.rmLookup.GetString("next");
            Last_Button.Content = Global.rmLookup.GetString("last");
            help.Content = Global.rmLookup.GetString("help");
        }

        #region "Service Event handlers"
        /// <summary>
        /// This is the first method called when the RecordLog GUI opens.
        /// This method sends a rest request to Administrator console to 
        /// start with REST service.
        /// LogEntryAll-System command will be sent to the NMS server and the NMS server
        /// will respond with a JSON formatted string. This is parsed and all the log entries
        /// are populated in the GUI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {                
                Log.Trace("DASH Log entry window loading");

                // Paging and Close stay disabled until the entries are loaded, so no page is
                // requested against an empty table.
                DisableButtons();

                // Show Busy Glyph
                this.FetchingRecordLog_TextBlock.Visibility = Visibility.Visible;
                this.busyIcon.Visibility = Visibility.Visible;
                RecordLog_Groupbox.Visibility = Visibility.Hidden;

                string payload = null;
                string commandGetRecordLog = "LogEntryAll-System";

                Session session = new Session();
                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);

                // Prepare payload for posting data.
                SerializeRecordLogRequest rr;
                rr = new SerializeRecordLogRequest();
                rr.session.UniqueID = session.UniqueID;
                rr.bticonfig_req.TargetID = targetID;
                JsonSerializable<SerializeRecordLogRequest>.Serialize(rr, ref payload);

                httprequest = Global.ConstructHttpRequest(commandGetRecordLog, payload);
                Log.Debug("Sending command 'LogEntryAll-System'");

                string response = await Global.RestRequestAsync(httprequest);

                Log.Debug("'LogEntryAll-System' completed");

                this.FetchingRecordLog_TextBlock.Visibility = Visibility.Hidden;
                this.busyIcon.Visibility = Visibility.Hidden;

                DeserializeRestErrorLogEntry recLog = new DeserializeRestErrorLogEntry();
                DeserializeRestErrorLogEntryList r = (DeserializeRestErrorLogEntryList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorLogEntryList));

                recLog.reclogs = new List<LogEntry>();
                if (r.reclogs != null)
                {
                    // Each element of reclogs is itself a JSON string, so every entry is decoded a
                    // second time into a LogEntry.
                    foreach (string reclogentry in r.reclogs)
                    {
                        recLog.reclogs.Add((LogEntry)JSONDoubleSerializable.ReadToObject(reclogentry, typeof(LogEntry)));
                    }
                }

                recLog.error = (WinError)JSONDoubleSerializable.ReadToObject(r.error, typeof(WinError));

                try
                {
                    Global.CheckForHostErrorRest(recLog.error);
                }
                catch (HostException he)
                {
                    Log.Trace(he.Message);
                    RecordLog_Groupbox.Visibility = Visibility.Hidden;
                    confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                    confirmationCanvas_Textblock.Text = he.Message;
                    confirmation_canvas.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    // The window may have been closed while the request was pending, so the
                    // fallback text is only set while it is still open.
                    if (windowRunning && (he.ErrorCode > 0) && confirmationCanvas_Textblock.Text.Trim() == "")
                    {
                        confirmationCanvas_Textblock.Foreground = Brushes.Red;
                        confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("LogEntry_ConformationCanvasFailedResult_Label");
                    }
                    return;
                }

                if (recLog.reclogs == null)
                {
                    this.busyIcon.Visibility = Visibility.Hidden;
                    RecordLog_Groupbox.Visibility = Visibility.Visible;
                    confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("LogEntry_ConformationCanvasFailedResult_Label");
                    confirmation_canvas.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    return;
                }

                // An empty log gets the same failure message as a missing one, and no pages are
                // built.
                if (recLog.reclogs.Count == 0)
                {
                    this.busyIcon.Visibility = Visibility.Hidden;
                    RecordLog_Groupbox.Visibility = Visibility.Visible;
                    confirmationCanvas_Textblock.Foreground = Brushes.Red;
                    confirmationCanvas_Textblock.Text = Global.rmLookup.GetString("LogEntry_ConformationCanvasFailedResult_Label");
                    confirmation_canvas.Visibility = Visibility.Visible;
                    close.IsEnabled = true;
                    return;
                }

                // Populate the log entry details on the UI.
                PopulateUI(recLog.reclogs.ToArray());

                // First Time while opening the window, set current Bottom record as First Record
                totRows = logEntries.Count;
                TotalRecords = ConvertListToDataTable(logEntries);
                // The first page covers SL totRows - 13 through totRows. This assumes SL runs from
                // 1 to the number of entries.
                GetTopRecords(totRows, totRows - paging_NoOfRowPerPage);

                // Hide Busy Glyph
                this.busyIcon.Visibility = Visibility.Hidden;
                RecordLog_Groupbox.Visibility = Visibility.Visible;
                EnableButtons();

                Log.Trace("DASH Log entry window loading completed");
            }
            catch (Exception ex)
            {
                this.FetchingRecordLog_TextBlock.Visibility = Visibility.Hidden;
                this.busyIcon.Visibility = Visibility.Hidden;
                RecordLog_Groupbox.Visibility = Visibility.Hidden;

                confirmationCanvas_Textblock.Foreground = System.Windows.Media.Brushes.Red;
                confirmationCanvas_Textblock.Text = Utils.StringEndsWithDot(ex.Message);
                confirmation_canvas.Visibility = Visibility.Visible;
                close.IsEnabled = true;
                Log.Trace("ERROR -" + ex.Message);
            }
        }

        /// <summary>
        /// This event handler is called when the Close button is pressed.
        /// This closes the Record Log window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Log.Trace("DASH Log entry window closed");
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.BID_Inventory_1, "#log-entry-profile");
                return;
            }

            // Return closes the window only while Close is enabled, so it does nothing during
            // loading or paging.
            if (e.Key == Key.Return && close.IsEnabled == true)
            {
                Close();
                Log.Trace("DASH Log entry window closed");
            }
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.BID_Inventory_1, "#log-entry-profile");
        }

        /// <summary>
        /// This event handler is called whenever the mouse button is down in any location
        /// on the Record Log window.
        /// This makes the window focus and above other application windows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordLogWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Topmost is set on click and cleared on deactivation, so the window stays in front
            // only while it is being used.
            Topmost = true;
        }

        /// <summary>
        /// This event handler is called whenever the RecordLog GUI loses focus
        /// so that this window can be hidden behind other application window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordLogWindow_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }

        /// <summary>
        /// This event handler is called whenever the RecordLog GUI is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordLogWindow_Closed(object sender, EventArgs e)
        {
            windowRunning = false;
            Log.Trace("DASH Log entry window closed");
     
        }
        #endregion

        #region "Pagination Event Handlers"

        private void btnFirst_Click(object sender, EventArgs e)
        {
            DisableButtons();

            // Show Busy Glyph
            this.busyIcon.Visibility = Visibility.Visible;
            RecordLog_Groupbox.Visibility = Visibility.Hidden;

            GetTopRecords(totRows, totRows - paging_NoOfRowPerPage);

            maxRowCount = RecordLog_Listview.Items.Count;

            // Hide Busy Glyph
            this.busyIcon.Visibility = Visibility.Hidden;
            RecordLog_Groupbox.Visibility = Visibility.Visible;

            EnableButtons();
        }

        private void btnPrev_Click(object sender, EventArgs e)
        {
            DisableButtons();

            // Show Busy Glyph
            this.busyIcon.Visibility = Visibility.Visible;
            RecordLog_Groupbox.Visibility = Visibility.Hidden;

            // Previous shows the SL values in (FirstRec, FirstRec + 14], which is the page just
            // above the current one.
            GetTopRecords(FirstRec + paging_NoOfRowPerPage, FirstRec);

            maxRowCount = RecordLog_Listview.Items.Count;

            // Hide Busy Glyph
            this.busyIcon.Visibility = Visibility.Hidden;
            RecordLog_Groupbox.Visibility = Visibility.Visible;

            EnableButtons();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            DisableButtons();

            // Show Busy Glyph
            this.busyIcon.Visibility = Visibility.Visible;
            RecordLog_Groupbox.Visibility = Visibility.Hidden;

            // Next shows the 14 SL values just below LastRec, which the bounds treat as the lowest
            // SL on the current page. With 40 rows: First shows 27..40, Next shows 13..26, then
            // 1..12 and LastRec becomes 1. The 15 here is the page size plus one, so it has to
            // change along with paging_NoOfRowPerPage.
            GetTopRecords(LastRec - 1, LastRec - 15);

            maxRowCount = RecordLog_Listview.Items.Count;

            // Hide Busy Glyph
            this.busyIcon.Visibility = Visibility.Hidden;
            RecordLog_Groupbox.Visibility = Visibility.Visible;

            EnableButtons();
        }

        private void btnLast_Click(object sender, EventArgs e)
        {
            DisableButtons();

            // Show Busy Glyph
            this.busyIcon.Visibility = Visibility.Visible;
            RecordLog_Groupbox.Visibility = Visibility.Hidden;

            // Last always shows SL 1..14 as a full page, so its rows can differ from the final
            // page reached by repeated Next (1..12 in the 40-row example).
            GetTopRecords(paging_NoOfRowPerPage, 0);

            maxRowCount = RecordLog_Listview.Items.Count;

            // Hide Busy Glyph
            this.busyIcon.Visibility = Visibility.Hidden;
            RecordLog_Groupbox.Visibility = Visibility.Visible;

            EnableButtons();
        }

        // Disable All Butttons method defination
        private void DisableButtons()
        {
            close.IsEnabled = false;
            First_Button.IsEnabled = false;
            Previous_Button.IsEnabled = false;
            Next_Button.IsEnabled = false;
            Last_Button.IsEnabled = false;
        }

        private void EnableButtons()
        {
            close.IsEnabled = true;
            First_Button.IsEnabled = true;
            Next_Button.IsEnabled = true;
            Previous_Button.IsEnabled = true;
            Last_Button.IsEnabled = true;

            // LastRec of 1 means the page already holds the lowest SL, so there is nothing further
            // to step to.
            if (LastRec <= 1)
            {
                    Next_Button.IsEnabled = false;
            }

            // LastRec of totRows - 13 or higher means the first page is on screen, since that
            // page's lowest SL is totRows - 13. The 13 is the page size minus one.
            if (LastRec >= totRows - 13)
            {
                    Previous_Button.IsEnabled = false;

            }

            if (totRows <= paging_NoOfRowPerPage)
            {
                    Last_Button.IsEnabled = false;
            }
        }


        // This method will limit users to view only 14 rows per page
        private void GetTopRecords(int start, int end)
        {
            try
            {
                RecordLog_Listview.ItemsSource = null;

                // Clearing ItemsSource first drops the old view before the new one is bound.
                DataTable cloned = TotalRecords.Copy();
                // The page holds the SL values in (end, start], so at most 14 rows when start -
                // end is the page size. The filter is set on a copy, which leaves the DefaultView
                // of TotalRecords unfiltered.
                cloned.DefaultView.RowFilter = "[SL] > " + end.ToString() + " AND [SL] <= " + start.ToString();

                RecordLog_Listview.ItemsSource = cloned.DefaultView;
                maxRowCount = RecordLog_Listview.Items.Count;

                // If the page is empty, GetItemAt(-1) throws and is caught below, so FirstRec and
                // LastRec keep their values from the previous page.
                LastRec = Int32.Parse(((System.Data.DataRowView)(RecordLog_Listview.Items.GetItemAt(maxRowCount - 1))).Row.ItemArray[0].ToString());
                FirstRec = Int32.Parse(((System.Data.DataRowView)(RecordLog_Listview.Items.GetItemAt(0))).Row.ItemArray[0].ToString());
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR -" + ex.Message);
            }
        }
        #endregion

        #region "Populate UI methods"
        /// <summary>
        /// This method populates all the log entries from the REST response to the GUI using a List.
        /// </summary>
        /// <param name="response"></param>
        private void PopulateUI(LogEntry[] response)
        {
            for (int i = 0; i < response.Length; i++)
            {
                LogEntry l = response[i];

                //convert epoch to yyyy-MM-ddTHH:mm:ss formatted string
                l.TS = Epoch2String(l.TS);

                // Enum.Parse accepts either a name or a numeric string, so a numeric SEV is shown
                // by its Event name. An unknown name throws and aborts the whole load.
                Event level = (Event)Enum.Parse(typeof(Event), l.SEV.ToString());
                l.SEV = level.ToString();

                logEntries.Add(l);
            }
        }

        /// <summary>
        /// This method convert the epoch timestamp into a equivalent readable form
        /// </summary>
        /// <param name="TS"></param>
        /// <returns></returns>
        private string Epoch2String(string TS)
        {
            // A value that is non-numeric or negative throws here. The exception passes through
            // PopulateUI to the catch in Window_Loaded, which shows the message instead of the
            // list.
            ulong convertEpoch = Convert.ToUInt64(TS);

            // finer than microseconds (100 ns ticks, nanoseconds): scale down to the 10 digits of seconds
            if (TS.Length > 16)
                convertEpoch /= (ulong)Math.Pow(10, TS.Length - 10);
            else
                convertEpoch /= 1000000;

            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds((double)convertEpoch);

            // The "s" format writes the UTC time with no offset marker.
            return dateTime.ToString("s");
        }

        /// <summary>
        /// This method converts the List of log entries into a DataTable
        /// This is used to sort the log entries based on filter string
        /// </summary>
        /// <param name="logentries"></param>
        private DataTable ConvertListToDataTable(List<LogEntry> logentries)
        {
            try
            {
                // Values go into the table in reflection order, and that order must line up with
                // the SL, TS, SEV, LN, MSG columns. GetProperties does not promise any particular
                // order.
                PropertyInfo[] properties = typeof(LogEntry).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (var item in logentries)
                {
                    var values = new object[properties.Length];
                    for (var i = 0; i < properties.Length; i++)
                        values[i] = properties[i].GetValue(item, null);

                    // Rows are appended to the existing table, so calling this twice duplicates
                    // every entry. If a row has more values than there are columns, it throws and
                    // the table is returned with only the rows added so far.
                    TotalRecords.Rows.Add(values);
                }

            }
            catch (Exception e)
            {
                Log.Trace("ERROR -" + e.Message);
            }

            return TotalRecords;
        }
        #endregion // POPULATE

        #region "Double Click Listview"

        /// <summary>
        /// This event handler handles the mouse Double Click event on the Listview
        /// This displays the log entry details window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordLog_Listview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int index = RecordLog_Listview.SelectedIndex;

            DependencyObject ViewItem = (DependencyObject)e.OriginalSource;

            // The walk goes up from the clicked element toward the ListView, so only double clicks
            // inside a row open details. Clicks on the header or on empty space are ignored.
            while ((ViewItem != null) && (ViewItem != RecordLog_Listview))
            {
                if (ViewItem.GetType() == typeof(ListViewItem))
                {
                    rowNo = index;

                    // The row fields are filled before the details window is constructed with this
                    // window.
                    SendDataToChildForm(rowNo);
                    smd = new StatusMessageDetails(this);
                    smd.ShowInTaskbar = false;
                    smd.Owner = this; 
                    smd.ShowDialog();

                    return;
                }

                ViewItem = VisualTreeHelper.GetParent(ViewItem);
            }
        }

        /// <summary>
        /// This method sends the selected log entry details to the Message details form 
        /// when a listview item is double clicked.
        /// </summary>
        public void SendDataToChildForm(int row)
        {
            rowNo = row;

            // An index of -1 (no selection) or one past the page leaves the previous row's fields
            // unchanged.
            if ((rowNo < RecordLog_Listview.Items.Count) && (rowNo >= 0))
            {
                RecordLog_Listview.SelectedIndex = rowNo;

                // Send the row details.
                logID = ((System.Data.DataRowView)(RecordLog_Listview.Items.GetItemAt(rowNo))).Row.ItemArray[0].ToString();
                time = ((System.Data.DataRowView)(RecordLog_Listview.Items.GetItemAt(rowNo))).Row.ItemArray[1].ToString();
                severity = ((System.Data.DataRowView)(RecordLog_Listview.Items.GetItemAt(rowNo))).Row.ItemArray[2].ToString();
                logName = ((System.Data.DataRowView)(RecordLog_Listview.Items.GetItemAt(rowNo))).Row.ItemArray[3].ToString();
                desc = ((System.Data.DataRowView)(RecordLog_Listview.Items.GetItemAt(rowNo))).Row.ItemArray[4].ToString();
                if (!firstTym)
                {
                    smd.UpdateData(this);
                }
            } 
        }

        #endregion
        #region IDisposable Support


        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls a no-op.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (TotalRecords != null)
                    {
                        TotalRecords.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }

}
