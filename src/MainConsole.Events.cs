/*
 * Event handlers for the main console window. Ribbon task buttons read the single selected row of
 * systemgrid and open a modal task dialog for that system, or show a message when zero or several
 * rows are selected. The severity and source combo boxes set the activity log filter fields, mark
 * the chosen entry with a check mark and refresh the log between stopping and restarting
 * dispatcherTimer. Other handlers reload the selected tree group, build context menus and keep the
 * ribbon drop-downs open or closed through the shared IsMousePressed_OutSide_Dropdown flag. The
 * remaining handlers manage window height, topmost state and a service status check.
 */
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Net.Sockets;


namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for MainConsole.xaml
    /// </summary>
    public partial class MainConsole : Window
    {
        #region Ribbon Command Button Events

        /// <summary>
        /// Opens the boot text image dialog for the system in the selected grid row. Like the other
        /// ribbon task handlers in this region, it branches on the selection count: exactly 1 opens
        /// the dialog, more than 1 shows an information box, and 0 shows a warning.
        /// </summary>
        private void BootTextImage_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItems.Count is used rather than SelectedItem, because SelectedItem alone
                // cannot tell one selected row from several.
                if (systemgrid.SelectedItems.Count == 1)
                {
                    // The cast assumes each grid row is a Targets object. Any exception from here
                    // on is caught below, logged and not shown to the user.
                    Targets selectedRow = (Targets)systemgrid.SelectedItem;
                    int lv_TargetID = selectedRow.TargetID;
                    string lv_DNSName = selectedRow.DNSName;
                    /* Boot Text Image task GUI will be displayed at the system where 
                     * AMC UI was installed. */
                    BootTextImage bootTextImageTask = new BootTextImage(lv_TargetID, lv_DNSName)
                    {
                        Owner = this
                    };
                    // ShowDialog blocks this handler until the dialog closes. Setting Owner to
                    // this keeps the dialog above the main window.
                    bootTextImageTask.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME,
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    // The warning text is the shared no-systems message with a task-specific
                    // phrase appended.
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing boot text image task.",
                        Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, with an "Exception :" prefix. The other
                // task handlers use "ERROR :".
                Log.Trace(String.Format("Exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Same selection rules as the boot text image handler. This dialog also receives the row's
        /// IPv4 address.
        /// </summary>
        private void BootToBIOS_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets selectedRow = (Targets)systemgrid.SelectedItem;
                    int lv_TargetID = selectedRow.TargetID;
                    string lv_DNSName = selectedRow.DNSName;
                    string lv_IPAddress = selectedRow.IP4Address;
                    /* Boot to bios task GUI will be displayed at the system where 
                     * AMC UI was installed. */
                    BootToBIOS bootToBIOSTask = new BootToBIOS(lv_TargetID, lv_DNSName, lv_IPAddress)
                    {
                        Owner = this
                    };
                    bootToBIOSTask.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, 
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing boot to bios task.",
                        Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(String.Format("ERROR : {0}", ex.Message));

            }
        }

        /// <summary>
        /// Opens the KVM dialog for the single selected system and passes its target ID, DNS name
        /// and IPv4 address.
        /// </summary>
        private void ribbon_KVMButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets selectedRow = (Targets)systemgrid.SelectedItem;
                    int lv_TargetID = selectedRow.TargetID;
                    string lv_DNSName = selectedRow.DNSName;
                    string lv_IPAddress = selectedRow.IP4Address;
                    /* KVM task GUI will be displayed at the system where 
                     * AMC UI was installed. */
                    KVM kvmTask = new KVM(lv_TargetID, lv_DNSName, lv_IPAddress)
                    {
                        Owner = this
                    };
                    kvmTask.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME,
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing KVM task.",
                        Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(String.Format("ERROR : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Opens the system health dialog for the single selected system, using only its target ID
        /// and DNS name.
        /// </summary>
        private void SystemHealth_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets selectedRow = (Targets)systemgrid.SelectedItem;
                    int lv_TargetID = selectedRow.TargetID;
                    string lv_DNSName = selectedRow.DNSName;

                    SystemHealth sysHealth = new SystemHealth(lv_TargetID, lv_DNSName)
                    {
                        Owner = this
                    };
                    sysHealth.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, 
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing system health task.", 
                        Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(String.Format("ERROR : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Opens the boot configuration dialog for the single selected system.
        /// </summary>
        private void Boot_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets selectedRow = (Targets)systemgrid.SelectedItem;
                    int lv_TargetID = selectedRow.TargetID;
                    string lv_DNSName = selectedRow.DNSName;

                    /* Boot configuration task GUI will be displayed at the system where 
                     * AMC UI was installed. */
                    Boot obj = new Boot(lv_TargetID, lv_DNSName)
                    {
                        Owner = this
                    };
                    obj.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, 
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing boot configuration task.",
                        Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(String.Format("ERROR : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Opens the Indication dialog for the single selected system. Its warning text calls this
        /// the alerts task.
        /// </summary>
        private void Indication_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets selectedRow = (Targets)systemgrid.SelectedItem;
                    int lv_TargetID = selectedRow.TargetID;
                    string lv_DNSName = selectedRow.DNSName;

                    Indication indicationType = new Indication(lv_TargetID, lv_DNSName)
                    {
                        Owner = this
                    };
                    indicationType.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, 
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing alerts task.", 
                        Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(String.Format("ERROR : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Opens the USB redirection dialog in USBUIMode.Both. Besides the selected system, it
        /// passes the group of the currently selected tree item and groupHeaders.
        /// </summary>
        private void USB_Redirection_Ribbon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The defaults apply when no tree item is selected: group ID 0 and a null group
                // name go to the dialog.
                int lv_TargetID; 
                int lv_GroupID = 0;
                string lv_DNSName, lv_group = null;
                if (systemgrid.SelectedItems.Count == 1)
                {
                    Targets selectedRow = (Targets)systemgrid.SelectedItem;
                    lv_TargetID = selectedRow.TargetID;
                    lv_DNSName = selectedRow.DNSName;
                    // This reads the selectedTreeItem field rather than systemtree.SelectedItem.
                    // The `as` cast yields null when that field is not a TreeViewItem, and the
                    // group defaults are then kept.
                    TreeViewItem selectedtreeItem = selectedTreeItem as TreeViewItem;
                    if (selectedtreeItem != null)
                    {
                        lv_group = selectedtreeItem.Header.ToString();
                        // This overwrites the shared treeItemContainer field. The code relies on
                        // the tree item's Tag holding a TreeList whose groupID identifies the
                        // group.
                        treeItemContainer = selectedtreeItem.Tag as TreeList;
                        lv_GroupID = treeItemContainer.groupID;
                    }

                    /* USB Redirection task GUI will be displayed at the system where 
                     * AMC UI was installed. */
                    USBRedirection objUSB = new USBRedirection(USBUIMode.Both, lv_TargetID,
                            lv_DNSName, lv_GroupID, lv_group, groupHeaders)
                    {
                        USBredirection_System_Groupbox = { Visibility = Visibility.Visible },
                        USBredirection_Group_Groupbox = {Visibility = Visibility.Visible},
                        Owner = this
                    };
                    // Both the system and group group boxes are made visible in the initializer
                    // before the modal dialog is shown.
                    objUSB.ShowDialog();
                }
                else if (systemgrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME,
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show(this, systemGrid_NoSystems_AvailableMessage + " for performing usb redirection task.", 
                        Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Log.Trace(String.Format("ERROR : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Any left-button release on the ribbon expands it if it was minimized.
        /// </summary>
        private void AMC_Ribbon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AMC_Ribbon.IsMinimized = false;
        }

        #endregion

        #region Combobox Events

        //Setting values to severity combo-box
        private void severity_Combobox_Loaded()
        {
            //Using all messageTypes below
            ComboBoxItem cbi_SelectAll = new ComboBoxItem();
            // The three leading spaces pad each entry. The selection handlers strip them with Trim
            // or TrimStart before building the check-mark text or the filter string.
            cbi_SelectAll.Content = "   " + Global.SELECT_ALL;

            // Tag 7 is the value severity_Combobox_SelectionChanged treats as "all". It hides the
            // severity filter image for that value.
            cbi_SelectAll.Tag = 7;

            ComboBoxItem cbi_Information = new ComboBoxItem();
            cbi_Information.Content = "   " + Global.INFORMATION;
            // Each Tag holds a boxed int, because the selection handler unboxes it with
            // (int)item.Tag. A Tag of any other type would throw there.
            cbi_Information.Tag = (int)Event.Information;

            ComboBoxItem cbi_Warning = new ComboBoxItem();
            cbi_Warning.Content = "   " + Global.WARNING;

            cbi_Warning.Tag = (int)Event.Warning;

            ComboBoxItem cbi_Error = new ComboBoxItem();
            cbi_Error.Content = "   " + Global.ERROR;
            cbi_Error.Tag = (int)Event.Error;
            ComboBoxItem cbi_ErrorAndWarning = new ComboBoxItem();
            cbi_ErrorAndWarning.Content = "   " + Global.ERROR + " and " + Global.WARNING;
            // The combined entry uses the literal 6 as its Tag. That value is passed to
            // RefreshActivityLog like any other severity value.
            cbi_ErrorAndWarning.Tag = 6;

            // The order of these Add calls fixes the item indexes.
            // severityCombobox_LastSelectedItem_Index stores one of these positions so the
            // original text can be restored later.
            severity_Combobox.Items.Add(cbi_SelectAll);
            severity_Combobox.Items.Add(cbi_Information);
            severity_Combobox.Items.Add(cbi_Warning);
            severity_Combobox.Items.Add(cbi_Error);
            severity_Combobox.Items.Add(cbi_ErrorAndWarning);

        }

        //Setting values to sourceSystem combo-box
        private void sourceSystem_Combobox_Loaded()
        {
            // The source entries have no Tag. source_Combobox_SelectionChanged uses the displayed
            // text, minus its leading padding, as the filter string.
            ComboBoxItem cbiLOGSOURCES_ALL = new ComboBoxItem();
            cbiLOGSOURCES_ALL.Content = "   " + Global.SELECT_ALL;
            ComboBoxItem cbiAMC = new ComboBoxItem();
            cbiAMC.Content = "   " + Global.AMC_SERVICE;
            ComboBoxItem cbiNONAMC = new ComboBoxItem();
            cbiNONAMC.Content = "   " + Global.NON_AMC_SERVICE;

            sourceSystem_Combobox.Items.Add(cbiLOGSOURCES_ALL);
            sourceSystem_Combobox.Items.Add(cbiAMC);
            sourceSystem_Combobox.Items.Add(cbiNONAMC);

        }

        //For applying OnMouseEvent on severity and sourceSystem combo-box
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // The selection handlers attach this to the check-mark TextBlocks they create, so
            // sender is expected to be a TextBlock.
            TextBlock textBlock = sender as TextBlock;
            // White text on hover, restored to black on leave, gives the marked entry a hover
            // highlight.
            textBlock.Foreground = Brushes.White;
        }

        //For applying OnMouseEvent on severity and sourceSystem combo-box
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            textBlock.Foreground = Brushes.Black;
        }

        /// <summary>
        /// This event is used to change selected error log severity item
        /// </summary>
        /// <param name="sender">ComboBox</param>
        /// <param name="e">Selection item changed arguments</param>
        private void severity_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The previously selected entry had its Content replaced by a check-mark TextBlock,
            // and its original text was saved in severityCombobox_LastSelectedItem. Putting that
            // text back first means only one entry shows the mark. The null check skips this on
            // the first selection, when nothing has been saved yet.
            if (severityCombobox_LastSelectedItem.Content != null)
            {
                ComboBoxItem comboboxItem =
                severity_Combobox.Items[severityCombobox_LastSelectedItem_Index] as ComboBoxItem;

                comboboxItem.Content = severityCombobox_LastSelectedItem.Content;
            }

            // Because of the restore above, the newly selected item's Content is its padded text
            // string again, unless it is the entry just restored.
            ComboBoxItem item = severity_Combobox.SelectedItem as ComboBoxItem;
            TextBlock tb = new TextBlock();
            // Each handler is removed before it is added, so it ends up attached exactly once. On
            // a freshly created TextBlock there is nothing to remove.
            tb.MouseEnter -= TextBlock_MouseEnter;
            tb.MouseEnter += TextBlock_MouseEnter;
            tb.MouseLeave -= TextBlock_MouseLeave;
            tb.MouseLeave += TextBlock_MouseLeave;
            // A char plus a string concatenates into a string. For example, "   " + Global.WARNING
            // becomes "√ " followed by the WARNING text.
            tb.Text = '√' + " " + item.Content.ToString().Trim();
            // The Tag becomes the severity filter, and StartLogID is reset to 0 on every severity
            // change.
            activityLogSeverityFilter_Sum = (int)item.Tag;
            StartLogID = 0;

            // Only the "all" value 7 hides the filter indicator image. Every other Tag, including
            // 6, shows it.
            if (activityLogSeverityFilter_Sum == 7)
            {
                this.severity_FilterImage.Visibility = Visibility.Hidden;
            }
            else
            {
                this.severity_FilterImage.Visibility = Visibility.Visible;
            }
            // The padded text and its index must be saved before the next-but-one line replaces
            // Content with the TextBlock. Otherwise the next change could not restore the plain
            // entry.
            severityCombobox_LastSelectedItem.Content = item.Content;
            severityCombobox_LastSelectedItem_Index  = severity_Combobox.SelectedIndex;
            item.Content = tb;
            // The first selection change only sets the filter and the check mark, then skips the
            // refresh. After the flag is cleared, later changes refresh.
            if (activityLog_SeveritySelectionChange_FirstTime)
            {
                activityLog_SeveritySelectionChange_FirstTime = false;
                return;
            }
            // Stopping and starting the DispatcherTimer around the manual refresh restarts its
            // interval. The next automatic refresh therefore comes a full interval after this one.
            dispatcherTimer.Stop();
            RefreshActivityLog(activityLogSeverityFilter_Sum, activityLogSourceSystem_String);
            dispatcherTimer.Start();

        }

        /// <summary>
        /// This event is used to change selected error log source item
        /// </summary>
        /// <param name="sender">ComboBox</param>
        /// <param name="e">Selection item changed arguments</param>
        private void source_Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same restore-and-mark scheme as the severity box, using the source fields. There is
            // no first-time flag here, so every change refreshes the log.
            if (sourceCombobox_LastSelectedItem.Content!=null)
            {
                ComboBoxItem comboboxItem =
                sourceSystem_Combobox.Items[sourceCombobox_LastSelectedItem_Index] as ComboBoxItem;

                comboboxItem.Content = sourceCombobox_LastSelectedItem.Content;
            }

            ComboBoxItem item = sourceSystem_Combobox.SelectedItem as ComboBoxItem;
            TextBlock tb = new TextBlock();
            tb.MouseEnter -= TextBlock_MouseEnter;
            tb.MouseEnter += TextBlock_MouseEnter;
            tb.MouseLeave -= TextBlock_MouseLeave;
            tb.MouseLeave += TextBlock_MouseLeave;
            // Trim removes the padding on both sides for the displayed mark.
            tb.Text = '√' + " " + item.Content.ToString().Trim();
            // TrimStart removes only the leading padding for the filter, so "   " +
            // Global.AMC_SERVICE becomes Global.AMC_SERVICE.
            activityLogSourceSystem_String = item.Content.ToString().TrimStart();
            StartLogID = 0;

            // "Select all" is turned into an empty filter string before RefreshActivityLog is
            // called.
            if (activityLogSourceSystem_String.Equals(Global.SELECT_ALL))
            {
                activityLogSourceSystem_String = string.Empty;
                this.source_FilterImage.Visibility = Visibility.Hidden;
            }
            else
            {
                this.source_FilterImage.Visibility = Visibility.Visible;
            }
            sourceCombobox_LastSelectedItem.Content = item.Content;
            sourceCombobox_LastSelectedItem_Index  = sourceSystem_Combobox.SelectedIndex;
            item.Content = tb;
            dispatcherTimer.Stop();
            RefreshActivityLog(activityLogSeverityFilter_Sum, activityLogSourceSystem_String);
            dispatcherTimer.Start();

        }

        #endregion

        #region Other events

        /// <summary>
        /// Reloads the group of the tree's selected item and tries to keep the same grid row
        /// selected. This reads systemtree.SelectedItem, not the selectedTreeItem field.
        /// </summary>
        private async void RefreshRibbon_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedItem = systemtree.SelectedItem as TreeViewItem;
            if (selectedItem != null)
            {
                try
                {
                    treeItemContainer = selectedItem.Tag as TreeList;
                    int groupID = treeItemContainer.groupID;
                    // Group ID 0 clears and disables both the system grid and the target detail
                    // grid instead of loading anything.
                    if (groupID == 0)
                    {
                        systemgrid.ItemsSource = null;
                        systemgrid.IsEnabled = false;
                        TargetInfoGrid.Children.Clear();
                        TargetInfoGrid.IsEnabled = false;
                        return;
                    }
                    // The row index is captured before the reload, so the same position can be
                    // reselected afterwards.
                    int selectedsystemcgridIndex = systemgrid.SelectedIndex;
                    // The load task is stored in the shared context_Menu_Wait field before it is
                    // awaited, replacing any task held there.
                    context_Menu_Wait = getGroupInfoAsync(groupID);
                    await context_Menu_Wait;
                    // The index is reapplied only if it is still in range. For example, index 3 is
                    // restored only when the reloaded grid has at least 4 items, and -1 (no
                    // selection) is never applied.
                    if (selectedsystemcgridIndex >= 0 && selectedsystemcgridIndex < systemgrid.Items.Count
                        && systemgrid.Items[selectedsystemcgridIndex] != null)
                    {
                        systemgrid.SelectedIndex = selectedsystemcgridIndex;
                    }
                }
                catch (Exception ex)
                {
                    // This handler is async void, so the try block is the only place exceptions
                    // from the awaited load are handled. They are logged with message and stack
                    // trace.
                    Log.Trace(String.Format("Exception: {0}", ex.Message));
                    Log.Debug(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Same reload as RefreshRibbon_Click but without restoring the grid selection. Being async
        /// void, callers cannot await its completion.
        /// </summary>
        private async void RefreshData()
        {
            TreeViewItem selectedItem = systemtree.SelectedItem as TreeViewItem;
            if (selectedItem != null)
            {
                try
                {
                    treeItemContainer = selectedItem.Tag as TreeList;
                    int groupID = treeItemContainer.groupID;
                    if (groupID == 0)
                    {
                        systemgrid.ItemsSource = null;
                        systemgrid.IsEnabled = false;
                        TargetInfoGrid.Children.Clear();
                        TargetInfoGrid.IsEnabled = false;
                        return;
                    }
                    context_Menu_Wait = getGroupInfoAsync(groupID);
                    await context_Menu_Wait;
                }
                catch (Exception ex)
                {
                    Log.Trace(String.Format("Exception: {0}", ex.Message));
                    Log.Debug(ex.StackTrace);
                }
            }
        }
              
        /// <summary>
        /// F1 opens the same layout help topic as Help_Click.
        /// </summary>
        private void mainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_LayoutOfNORLEVEL, "");
            }
        }
  
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_LayoutOfNORLEVEL, "");
        }
      
        /// <summary>
        /// A context menu is shown only when the right-click lands directly on a TextBlock that is
        /// not inside a column header. Any other target clears the menu and marks the event
        /// handled, so no menu opens.
        /// </summary>
        private void systemgrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            DependencyObject clickedObj = (DependencyObject)e.OriginalSource;
            DependencyObject columnHeaderObj = (DependencyObject)e.OriginalSource;
            // The loop walks up the visual tree from the clicked element. It stops at a
            // GridViewColumnHeader, or at the root where GetParent returns null.
            while (columnHeaderObj != null && !(columnHeaderObj is GridViewColumnHeader))
            {
                columnHeaderObj = VisualTreeHelper.GetParent(columnHeaderObj);
            }

            if (clickedObj is TextBlock)
            {
                if (columnHeaderObj is GridViewColumnHeader)
                {
                    systemgrid.ContextMenu = null;
                    e.Handled = true;
                    return;
                }
                // The menu's contents depend on the group of selectedTreeItem. The shared
                // treeItemContainer is updated here as a side effect.
                treeItemContainer = selectedTreeItem.Tag as TreeList;
                systemgrid.ContextMenu = DisplayTargetContextMenu(treeItemContainer.groupID);
            }
            else
            {
                systemgrid.ContextMenu = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// A click whose original source is a Grid gets no context menu. Any other source gets a
        /// menu built for the group held in selectedTreeItem, which this handler does not update
        /// from the click position.
        /// </summary>
        private void systemtree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;
            if (obj is Grid)
            {
                systemtree.ContextMenu = null;
                e.Handled = true;
                return;
            }
            treeItemContainer = selectedTreeItem.Tag as TreeList;
            systemtree.ContextMenu = DisplayGroupsContextMenu(treeItemContainer.groupID);
        }
    
        /// <summary>
        /// Stop followed by Start restarts the power status timer's interval, so its next tick
        /// comes a full interval after each tree selection change.
        /// </summary>
        private void systemtree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            dispatcherTimer_PowerStatus.Stop();
            dispatcherTimer_PowerStatus.Start();
        }

        #endregion

        #region Ribbon Drop Down Events
      
        /// <summary>
        /// Opens the system menu drop-down on press. IsMousePressed_OutSide_Dropdown is shared by
        /// both ribbon menus; if it is set, the drop-down is closed again in the same call.
        /// </summary>
        private void SystemRibbon_PreviewMouseDown(object sender,MouseButtonEventArgs e)
        {
            if (!this.SystemRibbon_Menu.IsDropDownOpen)
            {
                this.SystemRibbon_Menu.IsDropDownOpen = true;
            }
            if (IsMousePressed_OutSide_Dropdown)
            {
                this.SystemRibbon_Menu.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Same open-then-maybe-close logic as the system menu, applied to the group menu with the
        /// same shared flag.
        /// </summary>
        private void GroupRibbon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.GroupRibbon_Menu.IsDropDownOpen)
            {
                this.GroupRibbon_Menu.IsDropDownOpen = true;
            }
            if (IsMousePressed_OutSide_Dropdown)
            {
                this.GroupRibbon_Menu.IsDropDownOpen = false;
            }
        }

        #endregion

        #region To maintain focus and Maximised Main window

        /// <summary>
        /// A mouse press makes the window topmost. mainWindow_Deactivated clears it, so the window
        /// stays above others only while it is active.
        /// </summary>
        private void mainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Topmost = true;
        }

        /// <summary>
        /// Releases the topmost state when the main window is deactivated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mainWindow_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        /// <summary>
        /// The flag is set here and cleared only by the two DropDownClosed handlers.
        /// </summary>
        private void MainWindow_AllControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //If drop down for 2 ribbon menus are open it will close it on click of any controls in main window.
            IsMousePressed_OutSide_Dropdown = true;
        }

        /// <summary>
        /// To maintain main window height when maximized or
        /// restore down or close to required resolution.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ///Getting Viewbox actual height.
            double viewboxActualHeight = viewBox.ActualHeight;
            ///Getting Viewbox actual width
            double viewboxActualWidth = viewBox.ActualWidth;
            ///Getting previous Viewbox actual height to consider while in maximized
            Global.previousWindowHeight = viewBox.ActualHeight;
            ///With difference of newly calculated with
            ///Viewbox not to clipped in while changing viewbox
            double newWindowHeight = viewboxActualHeight + Global.requireddiffrenceHeight;
            // For example, with a viewbox height of 700 and requireddiffrenceHeight of 20,
            // newWindowHeight is 720, and Height and MinHeight become 740. The difference is added
            // twice in total.
            this.Height = newWindowHeight + Global.requireddiffrenceHeight;
            this.MinHeight = newWindowHeight + Global.requireddiffrenceHeight;
            //To set previous Viewbox height while in restore down.
            switch (this.WindowState)
            {
                // In the Normal state, the 740 from the example is overwritten with the viewbox
                // height 700 saved in Global.previousWindowHeight. Other states keep the enlarged
                // values.
                case WindowState.Normal:
                    this.Height = Global.previousWindowHeight;
                    this.MinHeight = Global.previousWindowHeight;
                    break;
                case WindowState.Minimized:
                    break;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// System ribbon drop down closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemRibbon_Menu_DropDownClosed(object sender, EventArgs e)
        {
            // If the flag was set by a click elsewhere in the window, closing clears it and
            // immediately reopens the system drop-down. The next close therefore happens with the
            // flag cleared.
            if (IsMousePressed_OutSide_Dropdown)
            {
                IsMousePressed_OutSide_Dropdown = false;
                this.SystemRibbon_Menu.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Group Ribbon drop down closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupRibbon_Menu_DropDownClosed(object sender, EventArgs e)
        {
            // Same clear-and-reopen behaviour for the group drop-down, using the flag shared with
            // the system menu.
            if (IsMousePressed_OutSide_Dropdown)
            {
                IsMousePressed_OutSide_Dropdown = false;
                this.GroupRibbon_Menu.IsDropDownOpen = true;
            }
        }

        public bool IsServiceRunning()
        {
            using ServiceController oServiceController = new ServiceController("AMCService");
            // Queries the local Windows service named AMCService. Only the Running status returns
            // true; Stopped, StartPending and any other state return false. Reading Status on a
            // service that is not installed throws InvalidOperationException, which is not caught
            // here. The using declaration disposes the controller when the method returns.
            if (oServiceController.Status == ServiceControllerStatus.Running)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
