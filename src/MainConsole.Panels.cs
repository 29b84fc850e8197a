using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace NORLEVEL
{
    /// <summary>
    /// The main console's state, its start and the calls that fill the group tree, the systems list,
    /// the inventory panel, the power column and the activity log.
    /// </summary>
    public partial class MainConsole : Window
    {
        #region Fields

        /// <summary>
        /// Session unique id given by the AMC service at registration (read by PowerManagement).
        /// </summary>
        public static string SessionID;

        private bool AMCConfigured;
        private Task loadComplete;
        private Task context_Menu_Wait;

        /// <summary>
        /// Group whose systems are shown; a fresh object so that mainWindow_Loaded can write the saved group into it.
        /// </summary>
        private TreeList treeItemContainer = new TreeList { groupID = Global.DASH_SYSTEM_GROUPID };
        private TreeViewItem selectedTreeItem;

        /// <summary>
        /// Group name to group id of every group (All Systems included, the root not).
        /// </summary>
        private Dictionary<string, int> groupHeaders = new Dictionary<string, int>();

        /// <summary>
        /// DNS name to target id of the systems shown.
        /// </summary>
        private Dictionary<string, int> systemHeaders = new Dictionary<string, int>();

        /// <summary>
        /// The systems of All Systems, as last loaded.
        /// </summary>
        private List<Targets> allSystems = new List<Targets>();

        private string systemGrid_MultipleSystems_SelectedMessage;
        private string systemGrid_NoSystems_AvailableMessage;
        private string systemGrid_NoSystems_SelectedMessage;
        private string systemTree_NoGroups_SelectedMessage;

        // Activity log: severity bitmask (1 information, 2 warning, 4 error, 7 all), source ("" all) and last log id read.
        private const int ActivityLogMaxRows = 100;
        /// <summary>
        /// 7 is 1 | 2 | 4, which means every severity.
        /// </summary>
        private int activityLogSeverityFilter_Sum = 7;
        private string activityLogSourceSystem_String = string.Empty;
        private bool activityLog_SeveritySelectionChange_FirstTime = true;
        /// <summary>
        /// 0 makes the next refresh empty the list and start reading again.
        /// </summary>
        private int StartLogID;
        private ComboBoxItem severityCombobox_LastSelectedItem = new ComboBoxItem();
        private ComboBoxItem sourceCombobox_LastSelectedItem = new ComboBoxItem();
        private int severityCombobox_LastSelectedItem_Index;
        private int sourceCombobox_LastSelectedItem_Index;

        private DispatcherTimer dispatcherTimer;
        private DispatcherTimer dispatcherTimer_PowerStatus;

        private bool IsMousePressed_OutSide_Dropdown;

        // Inventory panel
        private bool expandAll_Expanded_IsCheckedBefore;
        private Expander[] expander;
        private Style expanderStyle;

        private string appliedColor;
        private string straccentcolor;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the window and registers with the AMC service; mainWindow_Loaded does the rest.
        /// </summary>
        public MainConsole()
        {
            InitializeComponent();
            // Starts on the root so that selectedTreeItem is not null before a group is chosen;
            // getSystemPowerStates reads its Tag.
            selectedTreeItem = computerGroups;
            // Registration is started without awaiting it. Every request awaits this task before
            // it reads the session.
            Global.SESSIONIDJSON = heloAMCAsync();
            getResourceStrings();
            ApplyingAccentcolors();
            // The two trailing spaces match the ExpandAll header set in getTargetInfo.
            expandAll.Header = Global.rmLookup.GetString("ExpandAll") + "  ";
        }

        #endregion

        #region Groups and systems

        /// <summary>
        /// Fetches the groups and rebuilds the tree under the root, All Systems first; selects the given group
        /// (All Systems when it is the root or no longer exists) and loads its systems.
        /// </summary>
        /// <param name="groupID">Group to select.</param>
        private async Task getGroupsAsync(int groupID)
        {
            string command = Command.GETGROUPS;
            // SESSIONIDJSON is the registration task started in the constructor. Awaiting it holds
            // the request until registration is done, and later awaits of the finished task return
            // at once.
            string request = await Global.SESSIONIDJSON;

            Log.Debug("Sending '" + command + "'.");
            string response = await Global.RestRequestAsync(command, request);
            Log.Debug("'" + command + "' completed.");

            DeserializeRestErrorGroups groupsResponse = new DeserializeRestErrorGroups();
            DeserializeRestErrorGroupsList groupsList = (DeserializeRestErrorGroupsList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorGroupsList));
            groupsResponse.group = new List<Groups>();
            if (groupsList.group != null)
            {
                foreach (string group in groupsList.group)
                {
                    groupsResponse.group.Add((Groups)JSONDoubleSerializable.ReadToObject(group, typeof(Groups)));
                }
            }
            groupsResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(groupsList.error, typeof(WinError));
            try
            {
                Global.CheckForHostErrorRest(groupsResponse.error);
            }
            catch (HostException ex)
            {
                Log.Trace(ex.Message);
                if (ex.ErrorCode > 0)
                {
                    MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }

            // The tree is cleared only after the error check has passed, so a failed request keeps
            // the previous tree.
            computerGroups.Items.Clear();
            groupHeaders.Clear();
            TreeViewItem groupToSelect = null;
            // All Systems first
            foreach (Groups group in groupsResponse.group.OrderBy(g => g.GroupID != Global.DASH_SYSTEM_GROUPID))
            {
                TreeViewItem groupItem = new TreeViewItem();
                groupItem.Header = group.GroupName;
                groupItem.Tag = new TreeList { groupID = group.GroupID };
                groupItem.MouseRightButtonUp += systemtree_MouseRightButtonUp;
                computerGroups.Items.Add(groupItem);
                // If two groups share a name, the later one's id replaces the earlier one's.
                groupHeaders[group.GroupName] = group.GroupID;
                if (group.GroupID == groupID)
                {
                    groupToSelect = groupItem;
                }
            }
            if (groupToSelect == null)
            {
                // Because of the ordering above, item 0 is All Systems whenever the service
                // returned it.
                groupToSelect = computerGroups.Items[0] as TreeViewItem;
            }

            selectedTreeItem = groupToSelect;
            // Replaced by the selected item's own TreeList, so it no longer refers to the object
            // that mainWindow_Loaded wrote into.
            treeItemContainer = groupToSelect.Tag as TreeList;
            groupToSelect.IsSelected = true;
            Group_Ribbon_MenuItems(treeItemContainer.groupID);

            // The task is stored before it is awaited, so context_Menu_Wait refers to the load in
            // progress.
            context_Menu_Wait = getGroupInfoAsync(treeItemContainer.groupID);
            await context_Menu_Wait;
        }

        /// <summary>
        /// Shows the systems of a group in the systems list and selects the first one.
        /// </summary>
        /// <param name="groupID">Group whose systems are shown.</param>
        private async Task getGroupInfoAsync(int groupID)
        {
            List<Targets> targets = await getAllSystems(groupID);

            systemgrid.ItemsSource = targets;
            systemgrid.IsEnabled = true;
            TargetInfoGrid.IsEnabled = true;

            systemHeaders.Clear();
            foreach (Targets target in targets)
            {
                // If two systems share a DNS name, the later one's id replaces the earlier one's.
                systemHeaders[target.DNSName] = target.TargetID;
            }
            if (groupID == Global.DASH_SYSTEM_GROUPID)
            {
                // allSystems changes only when All Systems is the group shown.
                allSystems = targets;
            }

            if (systemgrid.Items.Count > 0)
            {
                // Its SelectionChanged loads the inventory panel.
                systemgrid.SelectedIndex = 0;
            }
            else
            {
                // With no rows there is no selection to load the inventory, so the previous
                // system's inventory is removed here.
                TargetInfoGrid.Children.Clear();
            }
        }

        /// <summary>
        /// Fetches the systems of a group.
        /// </summary>
        /// <param name="groupID">Group whose systems are fetched.</param>
        /// <returns>The systems; empty when the service reports an error.</returns>
        private async Task<List<Targets>> getAllSystems(int groupID)
        {
            string request = null;
            string command = Command.GETGROUPINFO;
            Session session = new Session();
            JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);

            SerializeGroupInfoRequest groupInfoRequest = new SerializeGroupInfoRequest();
            groupInfoRequest.group.GroupID = groupID;
            groupInfoRequest.session.UniqueID = session.UniqueID;
            JsonSerializable<SerializeGroupInfoRequest>.Serialize(groupInfoRequest, ref request);

            Log.Debug("Sending '" + command + "' with Group ID " + groupID.ToString());
            string response = await Global.RestRequestAsync(command, request);
            Log.Debug("'" + command + "' completed with Group ID " + groupID.ToString());

            DeserializeRestErrorTargets targetsResponse = new DeserializeRestErrorTargets();
            DeserializeRestErrorTargetsList targetsList = (DeserializeRestErrorTargetsList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorTargetsList));
            targetsResponse.target = new List<Targets>();
            if (targetsList.target != null)
            {
                foreach (string target in targetsList.target)
                {
                    targetsResponse.target.Add((Targets)JSONDoubleSerializable.ReadToObject(target, typeof(Targets)));
                }
            }
            targetsResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(targetsList.error, typeof(WinError));
            try
            {
                // Unlike getGroupsAsync, this path does not return on an error, so the caller
                // still gets whatever targets were parsed.
                Global.CheckForHostErrorRest(targetsResponse.error);
            }
            catch (HostException ex)
            {
                Log.Trace(ex.Message);
                // Only positive error codes are shown to the user; the others are only traced.
                if (ex.ErrorCode > 0)
                {
                    MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            return targetsResponse.target;
        }

        /// <summary>
        /// Gives the tree the context menu of the item it opens on: the root's (add, delete groups) or a group's.
        /// </summary>
        private void Groups_ContextMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            // e.Source, not sender: the event bubbles from a group item up through the root.
            TreeList container = (e.Source as TreeViewItem).Tag as TreeList;
            // Group id 0 marks the root item.
            if (container.groupID == 0)
            {
                systemtree.ContextMenu = DisplayComputerGroupsContextMenu();
            }
            else
            {
                systemtree.ContextMenu = DisplayGroupsContextMenu(container.groupID);
            }
        }

        #endregion

        #region Inventory panel

        /// <summary>
        /// Shows the inventory of a system in the inventory panel, one expander per inventory item.
        /// </summary>
        /// <param name="targetID">System whose inventory is shown.</param>
        private async Task getTargetInfo(int targetID)
        {
            string request = null;
            string command = Command.GETTARGETINFO;
            Session session = new Session();
            JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);

            SerializeInventoryRequest inventoryRequest = new SerializeInventoryRequest();
            inventoryRequest.target.TargetID = targetID;
            inventoryRequest.session.UniqueID = session.UniqueID;
            JsonSerializable<SerializeInventoryRequest>.Serialize(inventoryRequest, ref request);

            Log.Debug("Sending '" + command + "' of target id = " + targetID.ToString());
            string response = await Global.RestRequestAsync(command, request);
            Log.Debug("'" + command + "' completed of target id = " + targetID.ToString());
            // A reply for a system that is no longer selected would overwrite the newer selection's inventory.
            if ((systemgrid.SelectedItem as Targets)?.TargetID != targetID)
                return;

            DeserializeRestErrorInventoryItem inventoryResponse = new DeserializeRestErrorInventoryItem();
            DeserializeRestErrorInventoryItemList inventoryList = (DeserializeRestErrorInventoryItemList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorInventoryItemList));
            inventoryResponse.inventory = new List<InventoryItem>();
            if (inventoryList.inventory != null)
            {
                foreach (string item in inventoryList.inventory)
                {
                    inventoryResponse.inventory.Add((InventoryItem)JSONDoubleSerializable.ReadToObject(item, typeof(InventoryItem)));
                }
            }
            inventoryResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(inventoryList.error, typeof(WinError));

            // Cleared before the error check, so an error leaves the panel empty instead of
            // showing the previously selected system.
            TargetInfoGrid.Children.Clear();
            try
            {
                Global.CheckForHostErrorRest(inventoryResponse.error);
            }
            catch (HostException ex)
            {
                Log.Trace(ex.Message);
                if (ex.ErrorCode > 0)
                {
                    MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }

            Brush silver = (Brush)new BrushConverter().ConvertFromString(Global.rmLookup.GetString("SilverColourCode"));
            // The array is replaced on every load, with one slot per inventory item. An empty
            // inventory gives an empty array and an empty panel.
            expander = new Expander[inventoryResponse.inventory.Count];
            for (int i = 0; i < inventoryResponse.inventory.Count; i++)
            {
                InventoryItem inventoryItem = inventoryResponse.inventory[i];

                // Key and value in two columns, every other row on silver. TextBlocks, because a click that
                // captures the mouse in the panel reaches expandAll_GotMouseCapture (a TextBox would capture it).
                Grid expanderContentGrid = new Grid();
                expanderContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                expanderContentGrid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int j = 0; j < inventoryItem.KeyValuePair.Count; j++)
                {
                    expanderContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    TextBlock key = new TextBlock { Text = inventoryItem.KeyValuePair[j].Key, Padding = new Thickness(20, 1, 10, 1) };
                    TextBlock value = new TextBlock { Text = inventoryItem.KeyValuePair[j].Value, Padding = new Thickness(0, 1, 5, 1), TextWrapping = TextWrapping.Wrap };
                    // Rows 0, 2, 4 and so on get the silver background, and the odd rows stay
                    // transparent.
                    key.Background = value.Background = (j % 2 == 0) ? silver : Brushes.Transparent;
                    Grid.SetRow(key, j);
                    Grid.SetRow(value, j);
                    Grid.SetColumn(value, 1);
                    expanderContentGrid.Children.Add(key);
                    expanderContentGrid.Children.Add(value);
                }

                expander[i] = new Expander();
                expander[i].Header = new Label { Content = inventoryItem.Header, FontWeight = FontWeights.Bold };
                expander[i].Content = expanderContentGrid;
                expander[i].Margin = new Thickness(15, 1, 0, 0);
                expander[i].Style = expanderStyle;
                // The sections follow "Expand all" / "Collapse all".
                expander[i].IsExpanded = expandAll.IsExpanded;
                expander[i].Expanded += new RoutedEventHandler(Individual_Expanders_Expanded);
                expander[i].Collapsed += new RoutedEventHandler(Individual_Expanders_Collapsed);
                TargetInfoGrid.Children.Add(expander[i]);
            }
            // The header offers the opposite of the current state: Collapse all while expanded,
            // Expand all while collapsed.
            expandAll.Header = expandAll.IsExpanded ? Global.rmLookup.GetString("CollapseAll") : Global.rmLookup.GetString("ExpandAll") + "  ";
        }

        #endregion

        #region Power column

        /// <summary>
        /// dispatcherTimer_PowerStatus tick: updates the power state of the systems shown.
        /// </summary>
        private async void getSystemPowerStates(object sender, EventArgs e)
        {
            // With no systems shown there is nothing to update, so no request is sent.
            if (systemgrid.Items.Count == 0)
            {
                return;
            }

            string request = null;
            string command = Command.POWERSTATUS;
            // The group is read before the awaits. If another group is selected meanwhile, the
            // loop below still matches by TargetID against the systems now shown, so only systems
            // that are still listed get a state.
            int groupID = (selectedTreeItem.Tag as TreeList).groupID;
            Session session = new Session();
            JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);

            SerializeGroupPowerRequest groupPowerRequest = new SerializeGroupPowerRequest();
            groupPowerRequest.group_power.GroupID = groupID;
            groupPowerRequest.session.UniqueID = session.UniqueID;
            JsonSerializable<SerializeGroupPowerRequest>.Serialize(groupPowerRequest, ref request);

            Log.Debug("Sending '" + command + "' with Group ID " + groupID.ToString());
            string response = await Global.RestRequestAsync(command, request);
            Log.Debug("'" + command + "' completed with Group ID " + groupID.ToString());

            DeserializeRestErrorPowerGroupTarget powerResponse = new DeserializeRestErrorPowerGroupTarget();
            DeserializeRestErrorPowerGroupTargetList powerList = (DeserializeRestErrorPowerGroupTargetList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorPowerGroupTargetList));
            powerResponse.target_power_info = new List<TargetPowerResponse>();
            if (powerList.target_power_info != null)
            {
                foreach (string targetPower in powerList.target_power_info)
                {
                    powerResponse.target_power_info.Add((TargetPowerResponse)JSONDoubleSerializable.ReadToObject(targetPower, typeof(TargetPowerResponse)));
                }
            }
            powerResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(powerList.error, typeof(WinError));
            try
            {
                Global.CheckForHostErrorRest(powerResponse.error);
            }
            catch (HostException ex)
            {
                Log.Trace(ex.Message);
                // Only traced, with no message box, because this runs on every timer tick and a
                // box would come up again for as long as the error lasts.
                return;
            }

            foreach (TargetPowerResponse targetPower in powerResponse.target_power_info)
            {
                // Every reply entry is compared with every row. A TargetID that is not shown is
                // ignored.
                foreach (Targets target in systemgrid.Items)
                {
                    if (target.TargetID == targetPower.TargetID)
                    {
                        target.LastPowerState = targetPower.LastPowerState;
                    }
                }
            }
            // Targets does not notify changes.
            systemgrid.Items.Refresh();
        }

        #endregion

        #region Activity log

        /// <summary>
        /// dispatcherTimer tick: adds the new activity log entries.
        /// </summary>
        private void getStatusInfo(object sender, EventArgs e)
        {
            // The tick uses the filters currently stored in the fields, so a filter change takes
            // effect from the next tick.
            RefreshActivityLog(activityLogSeverityFilter_Sum, activityLogSourceSystem_String);
        }

        /// <summary>
        /// Adds to the activity log the entries after StartLogID that pass the filters, newest on top;
        /// the list is emptied first when StartLogID is 0 (start, or a filter changed).
        /// </summary>
        /// <param name="severity">Severity bitmask (1 information, 2 warning, 4 error).</param>
        /// <param name="sourceSystem">Source system, or "" for all.</param>
        private async void RefreshActivityLog(int severity, string sourceSystem)
        {
            string request = null;
            string command = Command.ACTIVITYLOG;
            // The start id is read before any await, so that after the reply it can be compared
            // with StartLogID to tell whether a filter change or another tick moved it while this
            // request was on its way.
            int startLogID = StartLogID;
            Session session = new Session();
            JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);

            SerializeActivityLogData activityLogData = new SerializeActivityLogData();
            // At most ActivityLogMaxRows entries are asked for in one call, and StartLogID moves
            // past the ones received.
            activityLogData.activity_log_req.ActivityLogMaxRows = ActivityLogMaxRows;
            activityLogData.activity_log_req.ActivityLogStartLogID = startLogID;
            activityLogData.activity_log_req.Severity = severity;
            activityLogData.activity_log_req.SourceSystem = sourceSystem;
            activityLogData.session.UniqueID = session.UniqueID;
            JsonSerializable<SerializeActivityLogData>.Serialize(activityLogData, ref request);

            Log.Debug("Sending '" + command + "' from log id " + startLogID.ToString());
            string response = await Global.RestRequestAsync(command, request);
            Log.Debug("'" + command + "' completed.");

            DeserializeRestErrorActivtyLogResponse logResponse = new DeserializeRestErrorActivtyLogResponse();
            DeserializeRestErrorActivtyLogResponseList logList = (DeserializeRestErrorActivtyLogResponseList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorActivtyLogResponseList));
            logResponse.activity_log_response = new List<ActivtyLogResponse>();
            if (logList.activity_log_response != null)
            {
                foreach (string entry in logList.activity_log_response)
                {
                    logResponse.activity_log_response.Add((ActivtyLogResponse)JSONDoubleSerializable.ReadToObject(entry, typeof(ActivtyLogResponse)));
                }
            }
            logResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(logList.error, typeof(WinError));
            try
            {
                Global.CheckForHostErrorRest(logResponse.error);
            }
            catch (HostException ex)
            {
                Log.Trace(ex.Message);
                return;
            }

            // A filter changed, or another call already added these entries, while this one was on its way.
            if (StartLogID != startLogID)
            {
                return;
            }
            if (startLogID == 0)
            {
                // The list is emptied only once a reply for start 0 has passed the error check, so
                // a failed request leaves the old entries on screen.
                activityLog_ListView.Items.Clear();
            }
            foreach (ActivtyLogResponse entry in logResponse.activity_log_response)
            {
                // StartLogID takes the last entry's LogID, so the reply is read as oldest first;
                // inserting each entry at index 0 leaves the last one on top. For example, entries
                // 11, 12, 13 show as 13, 12, 11 above the older rows.
                activityLog_ListView.Items.Insert(0, entry);
            }
            if (logResponse.activity_log_response.Count > 0)
            {
                // The next call asks for the entries after this id. An empty reply leaves
                // StartLogID as it was, so the next tick asks again from the same place.
                StartLogID = logResponse.activity_log_response.Last().LogID;
            }
        }

        #endregion
    }
}
