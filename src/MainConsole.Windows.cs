/*
 * Handles the main console window's ribbon, menu and lifecycle events. Each action handler checks
 * the system-grid selection or the selected group tree item, then opens the matching modal dialog
 * owned by this window: power, USB redirection, remote access, text redirection, firmware upgrade,
 * log entry, settings or discovery. Several handlers copy the selected tree item's TreeList into
 * the shared treeItemContainer field. The closing handler saves that field's groupID, along with
 * the activity-log filters, to the custom UI settings file, and the Loaded handler reads them back
 * before requesting the groups list. A group of expander handlers keeps the Expand All expander in
 * step with the individual detail expanders through the expandAll_Expanded_IsCheckedBefore flag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace NORLEVEL
{
    public partial class MainConsole : Window
    {
        /// <summary>
        /// Opens the discovery dialog only when the configuration reports AMC as configured. The
        /// settings and the Active Directory domain info are requested as tasks before the dialog
        /// is built, so both fetches run while the window is prepared, and each is awaited only
        /// where its result is needed. Because this is async void, an exception would otherwise
        /// reach the dispatcher, so the outer catch logs it instead.
        /// </summary>
        private async void discover_Click(object sender, RoutedEventArgs e)
        {

            try
            {


                // Yes serves as "no prompt was shown", and only this initial value lets the
                // discovery dialog open. The warning prompt below can only return OK or Cancel, so
                // once it appears discovery is skipped for this click, even if the user then opens
                // Settings.
                MessageBoxResult msgResult = MessageBoxResult.Yes;



                Task<KeyValue> task_getSettings = GetSettings();

                Task<ADDomain> task_getActiveDirectory = GetDomainInfo();

                Discovery discoveryWindow = new Discovery();
                // The Active Directory choices start disabled and empty. The radio button is
                // enabled below only when the domain lookup reports an enabled domain.
                discoveryWindow.active_directory_radio.IsEnabled = false;
                discoveryWindow.active_directory_combobox.Items.Clear();
                discoveryWindow.active_directory_combobox.IsEnabled = false;

                KeyValue kVal = await task_getSettings;
                // A null settings result means the configuration could not be read, so the user
                // sees an error and nothing else runs.
                if (kVal == null)
                {
                    string msg1 = "Unable to fetch configuration data.";
                    MessageBoxButton btn1 = MessageBoxButton.OK;
                    MessageBoxImage img1 = MessageBoxImage.Error;
                    MessageBox.Show(this, msg1, Global.APPNAME, btn1, img1, MessageBoxResult.OK);
                    return;

                }

                String amcStatus_String = kVal.Value;

                // The comparison is exact and case-sensitive, so only the string "Yes" counts as
                // configured and any other value, including "yes", shows the warning.
                if (!amcStatus_String.Equals("Yes"))
                {
                    Log.Trace("AMC is not configured.");
                    string msg = "AMC is not configured. Configure to perform DASH operations.";
                    MessageBoxButton btn = MessageBoxButton.OKCancel;
                    MessageBoxImage img = MessageBoxImage.Warning;
                    // Cancel is the default button, so pressing Enter declines opening Settings
                    // and leaves msgResult at Cancel.
                    msgResult = MessageBox.Show(this, msg, Global.APPNAME, btn, img, MessageBoxResult.Cancel);
                    if (msgResult == MessageBoxResult.OK)
                    {
                        Settings settingsWindow = new Settings();
                        settingsWindow.Owner = this;
                        settingsWindow.ShowDialog();
                    }
                }
                if (msgResult.Equals(MessageBoxResult.Yes))
                {
                    // The domain task is awaited only on this path, so its result is not read when
                    // the warning was shown.
                    ADDomain ad = await task_getActiveDirectory;
                    if (ad.DomainEnabled == true)
                    {
                        Log.Trace("Active directory discovery enabled.");
                        discoveryWindow.active_directory_radio.IsEnabled = true;
                        // The domain name becomes the combobox's only item because Items was
                        // cleared above.
                        discoveryWindow.active_directory_combobox.Items.Add(ad.DomainName);
                    }
                    discoveryWindow.Owner = this;

                    discoveryWindow.ShowDialog();
                    // Runs only after the modal discovery dialog has closed, so the main view
                    // shows whatever discovery changed.
                    RefreshData();
                }
            }
            catch (Exception callerEx)
            {
                Log.Trace("ERROR : " + callerEx.Message);
            }
        }
        private void settings_Click_1(object sender, RoutedEventArgs e)
        {

            // Opens Settings modally with this window as owner.
            Settings settingsWindow = new Settings();

            settingsWindow.Owner = this;

            settingsWindow.ShowDialog();

        }

        /// <summary>
        /// Opens power management in Both mode for the single selected system. It also passes the
        /// selected tree group's ID and name, which stay 0 and null when no group is selected.
        /// Reading the group overwrites the shared treeItemContainer field, which the closing
        /// handler later saves as the selected group.
        /// </summary>
        private void power_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection count picks the path: exactly one opens the dialog, and more than
                // one or none shows a message. The three branches cover every possible count.
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets target = (Targets)systemgrid.SelectedItem;

                    int id = target.TargetID;
                    String dnsName = target.DNSName;
                    int groupId = 0;
                    String groupName = null;

                    TreeViewItem selectedGroup = selectedTreeItem;
                    if (selectedGroup != null)
                    {
                        groupName = selectedGroup.Header.ToString();
                        // The as-cast gives null when the Tag is not a TreeList, and reading
                        // groupID on the next line then throws into the outer catch.
                        treeItemContainer = selectedGroup.Tag as TreeList;
                        groupId = treeItemContainer.groupID;
                    }

                    PowerManagement objPower = new PowerManagement(PowerUIMode.Both, id, dnsName, groupId, groupName, groupHeaders, systemHeaders);
                    objPower.Owner = this;
                    // If ShowDialog throws, the dialog window is closed before the error is
                    // logged.
                    try
                    {
                        objPower.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        objPower.Close();
                        Log.Trace("ERROR : " + ex.Message);

                    }
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else if (systemgrid.SelectedItems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing power task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }
        }
        /// <summary>
        /// Opens USB redirection in Target mode for the single selected system, with group ID 0 and
        /// null group data. The object initializer sets properties on controls that the dialog's
        /// constructor has already created, switching the dialog to its system-only layout.
        /// </summary>
        private void Launch_USBredirection_On_System(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets target = (Targets)systemgrid.SelectedItem;

                    int id = target.TargetID;
                    String dnsName = target.DNSName;

                    // Nested member initializers such as USBredirection_ISO = { ... } assign
                    // properties on the existing control object rather than replacing it.
                    USBRedirection objUSB = new USBRedirection(USBUIMode.Target,
                        id, dnsName, 0, null, null)
                    {
                        USBredirection_on_System_Radiobutton = { IsChecked = true, Visibility = System.Windows.Visibility.Visible },
                        USBredirection_System_Grid = { Visibility = System.Windows.Visibility.Visible },
                        USBredirection_System_Groupbox =
		            {
            			Visibility = System.Windows.Visibility.Visible
			        },
                        USBredirection_on_System_Label =
		            {
            			Visibility = System.Windows.Visibility.Collapsed
			        },
                        USBredirection_GroupboxHeader =
		            {
            			Text = "USB Redirection System"
			        },
                        USBredirection_ISO =
		            {
            			Visibility = System.Windows.Visibility.Visible
			        },
                        USBredirection_URLTemplate_Grid = { Visibility = System.Windows.Visibility.Visible }
                    };
                    // Rows are set after construction: the ISO controls move to grid row 3 and the
                    // URL template grid to row 2, which puts the template above the ISO section.
                    objUSB.USBredirection_ISO.SetValue(Grid.RowProperty, 3);
                    objUSB.USBredirection_URLTemplate_Grid.SetValue(Grid.RowProperty, 2);
                    // The group-only grid is hidden so only the system layout is visible.
                    objUSB.USBredirection_Group_Grid.Visibility = System.Windows.Visibility.Collapsed;
                    objUSB.Owner = this;
                    objUSB.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else if (systemgrid.SelectedItems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing usb redirection task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }

        }

        /// <summary>
        /// Lets the user pick systems to add to the group selected in the tree, sends an
        /// add-to-group request to the host, then reloads that group. The full candidate list comes
        /// from the group with ID Global.DASH_SYSTEM_GROUPID and is stored in the allSystems field.
        /// </summary>
        private async void Launch_AddSystems_To_SelectedGroup(object sender, RoutedEventArgs e)
        {
            try
            {
                allSystems = await getAllSystems(Global.DASH_SYSTEM_GROUPID);
                // With no systems known at all there is nothing to add, so the user is warned
                // before any dialog opens.
                if (allSystems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for adding into group.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }

                TreeViewItem selectedGroup = selectedTreeItem;
                // With no tree item selected, the method ends without showing a message.
                if (selectedGroup != null)
                {
                    String groupName = selectedGroup.Header.ToString();
                    treeItemContainer = selectedGroup.Tag as TreeList;

                    // The rows currently in the grid are collected as the systems already shown,
                    // and the picker receives them alongside the full list. A row that is not a
                    // Targets is added as null by the as-cast.
                    List<Targets> existingSystems = new List<Targets>();
                    for (Int32 i = 0; i < systemgrid.Items.Count; i++)
                    {
                        Targets obj = systemgrid.Items.GetItemAt(i) as Targets;
                        existingSystems.Add(obj);
                    }

                    if (allSystems.Count == 0)
                    {
                        allSystems = await getAllSystems(Global.DASH_SYSTEM_GROUPID);
                    }

                    AddSystemsToSelectedGroup addSystems = new AddSystemsToSelectedGroup(allSystems, existingSystems);
                    // The group name is appended in brackets, so a group named Lab gives "<title>
                    // [Lab]".
                    addSystems.Title = addSystems.Title + " [" + groupName + "]";
                    addSystems.Owner = this;
                    _ = addSystems.ShowDialog();
                    // Only an explicit false result stops here. Otherwise the dialog's
                    // selectedTargets is read below.
                    if (addSystems.DialogResult == false)
                    {
                        return;
                    }

                    int destinationGroupID = treeItemContainer.groupID;
                    String request = null;
                    String command = Command.TARGETCOMMAND;

                    String actionTarget = Command.ADDTOGROUP;

                    SerializeTargetActionRequest targetActionRequest = new SerializeTargetActionRequest();
                    Session session = new Session();
                    // The session ID is parsed from the awaited Global.SESSIONIDJSON JSON and
                    // copied into the request's session block.
                    JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                    targetActionRequest.session.UniqueID = session.UniqueID;

                    // The request carries the add-to-group action, the picked target IDs and the
                    // destination group ID, and is then serialized into request through the ref
                    // parameter.
                    targetActionRequest.target_action.TargetAction = Command.ADDTOGROUP;
                    targetActionRequest.target_action.TargetID = addSystems.selectedTargets;
                    targetActionRequest.target_action.GroupID = destinationGroupID;

                    JsonSerializable<SerializeTargetActionRequest>.Serialize(targetActionRequest, ref request);
                    Log.Debug("Sending '" + actionTarget + "' on targetID ");
                    String response_String = await Global.RestRequestAsync(command, request);
                    Log.Debug("'" + actionTarget + "' completed.");

                    DeserializeRestError dsRestErr = new DeserializeRestError();
                    // The response is read in two stages: first into an object whose fields are
                    // strings, then its error string is itself parsed as JSON into a WinError.
                    DeserializeRestErrorStrings dsRestErrorStrngs = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response_String,
                        typeof(DeserializeRestErrorStrings));

                    dsRestErr.error = (WinError)JSONDoubleSerializable.ReadToObject(dsRestErrorStrngs.error,
                        typeof(WinError));

                    // A host error is shown to the user but not rethrown, so the group is still
                    // reloaded and the view refreshed after a failed add.
                    try
                    {
                        Global.CheckForHostErrorRest(dsRestErr.error);
                    }
                    catch (HostException hstEx)
                    {
                        MessageBox.Show(this, hstEx.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // The reload task is stored in the shared context_Menu_Wait field as well as
                    // awaited here.
                    context_Menu_Wait = getGroupInfoAsync(destinationGroupID);
                    await context_Menu_Wait;
                    RefreshData();
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }

        }
        /// <summary>
        /// Opens remote access for the single selected system, using its IPv4 address rather than
        /// its DNS name. The dialog gets no taskbar button.
        /// </summary>
        private void RemoteAccess_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets target = (Targets)systemgrid.SelectedItem;

                    int id = target.TargetID;
                    String ipaddress = target.IP4Address;
                    RemoteAccess objRemote = new RemoteAccess(id, ipaddress);
                    objRemote.ShowInTaskbar = false;
                    objRemote.Owner = this;
                    _ = objRemote.ShowDialog();

                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else if (systemgrid.SelectedItems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing Remote Access task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }
        }
        /// <summary>
        /// Opens USB redirection in Group mode for the group selected in the tree, with target ID 0
        /// and a null DNS name. The initializer shows the group controls, enables the group
        /// combobox and URL textbox, and hides the system groupbox.
        /// </summary>
        private void Launch_USBredirection_On_Group(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem selectedGroup = selectedTreeItem;
                if (selectedGroup != null)
                {
                    String groupName = selectedGroup.Header.ToString();
                    treeItemContainer = selectedGroup.Tag as TreeList;

                    USBRedirection objUSB = new USBRedirection(USBUIMode.Group, 0, null, treeItemContainer.groupID, groupName, groupHeaders)
                    {
                        USBredirection_Group_Grid = { Visibility = System.Windows.Visibility.Visible },
                        USBredirection_System_Groupbox =
		            {
            			Visibility = System.Windows.Visibility.Collapsed
			        },
                        group_Name_Combobox = { IsEnabled = true },
                        Group_present_URL_Textbox = { IsEnabled = true },
                        USBredirection_GroupboxHeader =
		            {
            			Text = "USB Redirection Group"
			        },
                        USBredirection_on_Group_Radiobutton =
		            {
            			IsChecked = true,
            			Visibility = System.Windows.Visibility.Visible
			        },
                        USBredirection_Group_Groupbox =
		            {
            			Visibility = System.Windows.Visibility.Visible
			        },
                        USBredirection_on_Group_Label =
		            {
            			Visibility = System.Windows.Visibility.Collapsed
			        },
                        USBredirection_ISO =
		            {
            			Visibility = System.Windows.Visibility.Visible
			        }
                    };

                    // The template grid moves to row 4 with its margin cleared, which places it
                    // below the group section.
                    objUSB.USBredirection_URLTemplate_Grid.SetValue(Grid.RowProperty, 4);
                    objUSB.USBredirection_URLTemplate_Grid.Margin = new Thickness(0, 0, 0, 0);
                    objUSB.USBredirection_URLTemplate_Grid.Visibility = Visibility.Visible;
                    objUSB.Owner = this;
                    objUSB.ShowDialog();

                }
                else
                {
                    // No tree selection means there is no group to act on, so the user is warned
                    // instead.
                    MessageBox.Show(this, systemTree_NoGroups_SelectedMessage + " for performing usb redirection task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }
        }

        /// <summary>
        /// Tab index 1 hides the right-hand ribbon panel. Every other index shows it, including -1
        /// when no tab is selected.
        /// </summary>
        private void AMC_Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AMC_Ribbon.SelectedIndex == 1)
            {
                ribbon_RightStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ribbon_RightStackPanel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens power management in Target mode for the single selected system, with no group
        /// data. The window title gets the DNS name in brackets.
        /// </summary>
        private void LaunchPowerManagementOnTarget(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets target = (Targets)systemgrid.SelectedItem;
                    int id = target.TargetID;
                    String dnsName = target.DNSName;
                    PowerManagement objPower = new PowerManagement(PowerUIMode.Target, id, dnsName, 0, null, null, null);

                    objPower.Title = objPower.Title + " [" + dnsName + "]";
                    objPower.Owner = this;
                    objPower.ShowDialog();

                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else if (systemgrid.SelectedItems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing power task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }
        }

        /// <summary>
        /// Opens power management in Group mode for the tree's selected group. There is no
        /// try/catch here, so an exception from this code goes to the dispatcher's
        /// unhandled-exception handling.
        /// </summary>
        private void LaunchPowerManagementOnGroup(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedGroup = selectedTreeItem;
            if (selectedGroup != null)
            {
                String groupName = selectedGroup.Header.ToString();
                treeItemContainer = selectedGroup.Tag as TreeList;

                PowerManagement objPower = new PowerManagement(PowerUIMode.Group, 0, null, treeItemContainer.groupID, groupName, groupHeaders, null);
                objPower.Title = objPower.Title + " [" + groupName + "]";
                objPower.Owner = this;
                objPower.ShowDialog();
            }
            else
            {
                MessageBox.Show(this, systemTree_NoGroups_SelectedMessage + " for performing power task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Marks the Expand All expander as expanded once every individual expander is open. The
        /// early return applies while expandAll is expanded and the flag is false. That is the
        /// state during the bulk loops in expandAll_Expanded and expandAll_GotMouseCapture, so
        /// their per-expander events do not recompute anything.
        /// </summary>
        private void Individual_Expanders_Expanded(object sender, RoutedEventArgs e)
        {
            if ((expandAll.IsExpanded == true) && (expandAll_Expanded_IsCheckedBefore == false))
                return;

            // The scan stops at the first closed expander, and one closed expander is enough to
            // leave expandAll unchanged.
            bool all_expanded = true;

            foreach (Expander exp in expander)
            {
                if (exp.IsExpanded == false)
                {
                    all_expanded = false;
                    break;
                }
            }

            if (all_expanded)
            {
                // Setting expandAll.IsExpanded raises its Expanded event, whose handler sets every
                // expander to expanded even though all are already open.
                expandAll.IsExpanded = true;
                expandAll.Header = Global.rmLookup.GetString("CollapseAll");
            }

        }

        /// <summary>
        /// Mirrors the expanded case. When no individual expander is open, expandAll is collapsed
        /// and its header is reset. Collapsing raises expandAll_Collapsed, which does nothing.
        /// </summary>
        private void Individual_Expanders_Collapsed(object sender, RoutedEventArgs e)
        {
            if ((expandAll.IsExpanded == true) && (expandAll_Expanded_IsCheckedBefore == false))
                return;

            bool none_expanded = true;
            foreach (Expander exp in expander)
            {
                if ((exp.IsExpanded == true))
                {
                    none_expanded = false;
                    break;
                }
            }
            if (none_expanded)
            {
                expandAll.IsExpanded = false;

                // The header gets two trailing spaces here, matching the text set in
                // expandAll_GotMouseCapture.
                expandAll.Header = Global.rmLookup.GetString("ExpandAll") + "  ";
            }

        }

        /// <summary>
        /// Opens every detail expander. The flag is cleared during the loop so the individual
        /// Expanded handlers return early, then set afterwards so later single clicks are tracked
        /// again.
        /// </summary>
        private void expandAll_Expanded(object sender, RoutedEventArgs e)
        {
            expandAll_Expanded_IsCheckedBefore = false;

            // The loop bound is TargetInfoGrid's child count, so expander must hold at least that
            // many entries or indexing throws.
            for (Int32 i = 0; i < TargetInfoGrid.Children.Count; i++)
            {
                expander[i].IsExpanded = true;
            }

            expandAll.Header = Global.rmLookup.GetString("CollapseAll");

            expandAll_Expanded_IsCheckedBefore = true;
        }

        /// <summary>
        /// Left empty; collapsing all expanders is done in expandAll_GotMouseCapture, so a collapse
        /// of expandAll raised from the individual handlers has no further effect.
        /// </summary>
        private void expandAll_Collapsed(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Collapses all detail expanders when the Expand All expander is clicked while it is
        /// expanded. The hand cursor is forced for the duration and cleared at the end.
        /// </summary>
        private void expandAll_GotMouseCapture(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
            // Cleared before the loop so that, while expandAll is still expanded,
            // Individual_Expanders_Collapsed returns early for each child.
            expandAll_Expanded_IsCheckedBefore = false;
            if (expandAll.IsExpanded == true)
            {
                for (Int32 i = 0; i < TargetInfoGrid.Children.Count; i++)
                {
                    expander[i].IsExpanded = false;

                }
                expandAll.Header = Global.rmLookup.GetString("ExpandAll") + "  ";

                // Set after the loop so individual collapses made later are tracked again.
                expandAll_Expanded_IsCheckedBefore = true;
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// When the root group node is collapsed, the groups for the selected tree item are
        /// reloaded. When it is expanded, the root is selected and both the system grid and the
        /// detail panel are emptied.
        /// </summary>
        private async void ComputerGroups_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (!computerGroups.IsExpanded)
            {

                TreeViewItem selectedGroup = selectedTreeItem;
                if (selectedGroup != null)
                {
                    treeItemContainer = selectedGroup.Tag as TreeList;
                    // The selected item's Tag must hold a TreeList, and its groupID decides which
                    // groups are loaded.
                    await getGroupsAsync(treeItemContainer.groupID);
                    TreeList container = (TreeList)computerGroups.Tag;

                }
            }
            else
            {
                computerGroups.IsSelected = true;
                systemgrid.ItemsSource = null;
                if (TargetInfoGrid.Children.Count > 0)
                {
                    TargetInfoGrid.Children.Clear();
                }
            }
        }

        /// <summary>
        /// Creates the activity-log status timer, which calls getStatusInfo every
        /// Global.ActivityLogRefresh seconds, and starts it.
        /// </summary>
        private void startStatusGridTimer()
        {
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick -= new EventHandler(getStatusInfo);
            dispatcherTimer.Tick += new EventHandler(getStatusInfo);
            // TimeSpan(0, 0, n) means hours, minutes and seconds, so a value of 30 gives a
            // 30-second interval.
            dispatcherTimer.Interval = new TimeSpan(0, 0, Global.ActivityLogRefresh);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Creates and configures the power-state timer, which calls getSystemPowerStates every
        /// Global.PowerStateRefresh seconds. Unlike the status timer, it is not started in this
        /// method.
        /// </summary>
        private void PowerStatusTimer_Initialize()
        {
            dispatcherTimer_PowerStatus = new System.Windows.Threading.DispatcherTimer();

            dispatcherTimer_PowerStatus.Tick -= new EventHandler(getSystemPowerStates);

            dispatcherTimer_PowerStatus.Tick += new EventHandler(getSystemPowerStates);

            dispatcherTimer_PowerStatus.Interval = new TimeSpan(0, 0, Global.PowerStateRefresh);
        }

        /// <summary>
        /// Opens text redirection for the single selected system, identified by its target ID and
        /// DNS name.
        /// </summary>
        private void Text_Redirection_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets target = (Targets)systemgrid.SelectedItem;

                    Int32 id = target.TargetID;
                    String systemName = target.DNSName;
                    TextRedirection objTextRedirection = new TextRedirection(id, systemName);
                    objTextRedirection.Owner = this;
                    objTextRedirection.ShowDialog();

                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else if (systemgrid.SelectedItems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing text redirection task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }
        }

        /// <summary>
        /// Cancels closing while text redirection sessions or VNC viewer sessions are active.
        /// Otherwise it saves the activity-log filters and the selected group ID to the custom UI
        /// settings file, which mainWindow_Loaded reads on the next start.
        /// </summary>
        private void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // TextRedirection.totalPutty counts open sessions. The count only chooses between
            // singular and plural wording, and both cases cancel.
            if (TextRedirection.totalPutty == 1)
            {
                MessageBox.Show(this, "Text redirection session is in progress. End the session and try again.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Cancel = true;
            }
            else if (TextRedirection.totalPutty > 1)
            {
                MessageBox.Show(this, "Text redirection sessions are in progress. End all the sessions and try again.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Cancel = true;
            }
            else if (IsRemoteViewerRunning())
            {
                // A running viewer process does not block closing by itself; only a non-empty
                // Global.VNCProcess_List does.
                if (Global.VNCProcess_List.Count > 0)
                {
                    MessageBox.Show(this, "VNC Viewer is in Progress.Close all the active VNC Viewer sessions before closing AMC.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    e.Cancel = true;
                }
                else
                {
                    CustomUI_Settings customSettings = new CustomUI_Settings();
                    // Existing settings are read first, so fields this method does not set, such
                    // as BootConfigAdvanced, are written back unchanged.
                    if (File.Exists(Global.CUSTOM_UI_SETTINGS_PATH))
                    {
                        JsonSerializable<CustomUI_Settings>.FileDeserialize(ref customSettings, Global.CUSTOM_UI_SETTINGS_PATH);
                    }
                    customSettings.SeverityFilter = this.activityLogSeverityFilter_Sum;
                    customSettings.SourceFilter = this.activityLogSourceSystem_String;
                    // treeItemContainer must be non-null here, because its groupID becomes the
                    // group restored on the next load.
                    customSettings.SelectedGroupID = treeItemContainer.groupID;
                    // A failed write is logged and closing continues.
                    try
                    {
                        JsonSerializable<CustomUI_Settings>.FileSerialize(customSettings, Global.CUSTOM_UI_SETTINGS_PATH);
                    }
                    catch (Exception ex)
                    {
                        Log.Trace(ex.Message);
                    }

                }

            }
            else
            {
                CustomUI_Settings customSettings = new CustomUI_Settings();
                if (File.Exists(Global.CUSTOM_UI_SETTINGS_PATH))
                {
                    JsonSerializable<CustomUI_Settings>.FileDeserialize(ref customSettings, Global.CUSTOM_UI_SETTINGS_PATH);
                }
                customSettings.SeverityFilter = this.activityLogSeverityFilter_Sum;
                customSettings.SourceFilter = this.activityLogSourceSystem_String;
                customSettings.SelectedGroupID = treeItemContainer.groupID;
                try
                {
                    JsonSerializable<CustomUI_Settings>.FileSerialize(customSettings, Global.CUSTOM_UI_SETTINGS_PATH);
                }
                catch (Exception ex)
                {
                    Log.Trace(ex.Message);
                }
                // The VNC process list is cleared only on this no-viewer path.
                Global.VNCProcess_List.Clear();
            }
            // When the window really closes, the grid's source is replaced with an empty list.
            if (!e.Cancel)
            {
                systemgrid.ItemsSource = new List<string>();
            }
        }

        /// <summary>
        /// Kills the first running process whose ID equals pid and stops there. If no process
        /// matches, nothing happens.
        /// </summary>
        private void KillProcess(int pid)
        {
            foreach (System.Diagnostics.Process myproc in
                System.Diagnostics.Process.GetProcesses())
            {
                if (myproc.Id == pid)
                {
                    myproc.Kill();
                    return;

                }
            }
            return;

        }

        /// <summary>
        /// Returns true as soon as any running process has one of the listed names. ProcessName
        /// carries no file extension, and == is an ordinal, case-sensitive comparison.
        /// </summary>
        private bool IsRemoteViewerRunning()
        {
            bool ret = false;
            foreach (System.Diagnostics.Process myproc in
               System.Diagnostics.Process.GetProcesses())
            {
                if ((myproc.ProcessName == "AMDKVMConnect") || (myproc.ProcessName == "AMDKVMViewer") || (myproc.ProcessName == "RtRDViewSetup") || (myproc.ProcessName == "mstsc"))
                {
                    ret = true;
                    return ret;
                }
                else
                {
                    ret = false;
                }

            }
            return ret;
        }

        /// <summary>
        /// Startup order matters. The timers and filter comboboxes are set up first, saved settings
        /// then restore the filters and selected group ID, and only after that is the groups list
        /// requested for that ID.
        /// </summary>
        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            startStatusGridTimer();
            PowerStatusTimer_Initialize();
            severity_Combobox_Loaded();
            sourceSystem_Combobox_Loaded();
            // Without a settings file, the filter fields and treeItemContainer.groupID keep their
            // current values.
            if (File.Exists(Global.CUSTOM_UI_SETTINGS_PATH))
            {
                CustomUI_Settings customSettings = new CustomUI_Settings();
                JsonSerializable<CustomUI_Settings>.FileDeserialize(ref customSettings, Global.CUSTOM_UI_SETTINGS_PATH);
                Global.BOOT_CONFIG_ADVANCED = customSettings.BootConfigAdvanced;
                activityLogSeverityFilter_Sum = customSettings.SeverityFilter;
                activityLogSourceSystem_String = customSettings.SourceFilter;
                treeItemContainer.groupID = customSettings.SelectedGroupID;
            }
            Log.Trace("Getting groups list.");
            // The task is stored in loadComplete rather than awaited, so the combobox selection
            // below runs while the groups may still be loading.
            loadComplete = getGroupsAsync(treeItemContainer.groupID);
            After_Window_Loaded();

            // The severity item is chosen by calling Equals on its Tag with the saved sum, so the
            // Tag must hold the same type and value. With no match, the selection stays as it was.
            for (Int32 i = 0; i < severity_Combobox.Items.Count; i++)
            {
                ComboBoxItem cb = severity_Combobox.Items[i] as ComboBoxItem;
                if (cb.Tag.Equals(activityLogSeverityFilter_Sum))
                {
                    Log.Trace("Applying severity filter");
                    severity_Combobox.SelectedItem = cb;
                    break;
                }
            }
            // An empty saved source selects the first item. Otherwise an item's text, with leading
            // spaces trimmed, must equal the saved string exactly.
            if (activityLogSourceSystem_String.Equals(string.Empty))
            {
                sourceSystem_Combobox.SelectedIndex = 0;
            }
            else
            {
                for (Int32 i = 0; i < sourceSystem_Combobox.Items.Count; i++)
                {
                    ComboBoxItem cb = sourceSystem_Combobox.Items[i] as ComboBoxItem;
                    if (cb.Content.ToString().TrimStart().Equals(activityLogSourceSystem_String))
                    {
                        Log.Trace("Applying source filter");
                        sourceSystem_Combobox.SelectedItem = cb;
                        break;
                    }
                }
            }
            MainConsole window = sender as MainConsole;
            // The style lookup happens only when the sender is a MainConsole; otherwise
            // expanderStyle keeps its previous value.
            if (window != null)
                expanderStyle = window.Resources["PlusMinusExpanderStyle"] as Style;
            // Themes are applied last, after the filters and styles are in place.
            Global.Applyingthemes();
        }
        /// <summary>
        /// Opens firmware upgrade in Target mode for the single selected system. Reading the
        /// selected tree item updates the shared treeItemContainer field, while the dialog itself
        /// is opened with group ID 0 and no group name.
        /// </summary>
        private void FirmwareUpgrade_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets target = (Targets)systemgrid.SelectedItem;

                    int id = target.TargetID;
                    String dnsName = target.DNSName;
                    int groupId = 0;
                    String groupName = null;

                    TreeViewItem selectedGroup = selectedTreeItem;
                    if (selectedGroup != null)
                    {
                        groupName = selectedGroup.Header.ToString();
                        treeItemContainer = selectedGroup.Tag as TreeList;
                        groupId = treeItemContainer.groupID;
                    }
                    FirmwareUpgrade objFirm = new FirmwareUpgrade(
                         PowerUIMode.Target, id, dnsName, 0, null);

                    objFirm.Owner = this;
                    objFirm.ShowDialog();

                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else if (systemgrid.SelectedItems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing firmware upgrade task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }
        }
        /// <summary>
        /// Opens firmware upgrade in Group mode for the tree's selected group, passing the group
        /// name both as the third argument and as the group name. There is no try/catch here.
        /// </summary>
        private void LaunchFirmwareUpgradeOnGroup(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedGroup = selectedTreeItem;
            if (selectedGroup != null)
            {
                String groupName = selectedGroup.Header.ToString();
                treeItemContainer = selectedGroup.Tag as TreeList;

                FirmwareUpgrade objFirm = new FirmwareUpgrade(
                     PowerUIMode.Group, 0, groupName, treeItemContainer.groupID, groupName);
                objFirm.Owner = this;
                _ = objFirm.ShowDialog();

            }
            else
            {
                MessageBox.Show(this, systemTree_NoGroups_SelectedMessage + " for performing firmware upgrade task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Opens firmware upgrade in Target mode for the single selected system, without reading
        /// the tree selection and without a try/catch.
        /// </summary>
        private void LaunchFirmwareUpgradeOnTarget(object sender, RoutedEventArgs e)
        {
            if (systemgrid.SelectedItems.Count == 1)
            {
                Targets target = (Targets)systemgrid.SelectedItem;

                int id = target.TargetID;
                String dnsName = target.DNSName;

                FirmwareUpgrade objFirm = new FirmwareUpgrade(
                     PowerUIMode.Target, id, dnsName, 0, null);
                objFirm.Owner = this;
                _ = objFirm.ShowDialog();

            }
            else if (systemgrid.SelectedItems.Count > 1)
            {
                MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
            else if (systemgrid.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing firmware upgrade task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens the log entry dialog for the single selected system, identified by its target ID
        /// and DNS name.
        /// </summary>
        private void RecordLog_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets target = (Targets)systemgrid.SelectedItem;

                    int id = target.TargetID;
                    String dnsName = target.DNSName;

                    RecordLog objRecord = new RecordLog(id, dnsName);
                    objRecord.Owner = this;
                    objRecord.ShowDialog();

                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else if (systemgrid.SelectedItems.Count == 0)
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing Log Entry task.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

            }
            catch (Exception ex)
            {
                Log.Trace("ERROR : " + ex.Message);

            }
        }
    }
}
