namespace NORLEVEL
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Add Systems to the Selected Group
    /// This class implements populate the targets present in the selected group
    /// </summary>
    public partial class AddSystemsToSelectedGroup : Window
    {
        /// <summary>
        /// Declare the variable to get the selected targets
        /// </summary>
        public List<int> selectedTargets = new List<int>();

        /// <summary>
        /// Holds the subscriber's information
        /// </summary>
        private List<Targets> targetInfo = new List<Targets>();

        /// <summary>
        /// Holds the list of systems in the group
        /// </summary>
        private List<Targets> existingSystems = new List<Targets>();

        /// <summary>
        /// Declare the variable to know the window is loaded
        /// </summary>
        private bool windowLoadedComplete;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddSystemsToSelectedGroup" /> class.
        /// </summary>
        /// <param name="TargetInfo">Holds the information on the target systems </param>
        /// <param name="ExistingSystems">Holds the information on the existing systems</param>
        public AddSystemsToSelectedGroup(List<Targets> TargetInfo, List<Targets> ExistingSystems)
        {
            // The named controls exist only after InitializeComponent, so it must run before
            // getResourceStrings sets their headers and text.
            this.InitializeComponent();
            this.getResourceStrings();
            // Both lists are stored by reference, not copied, so the IsRowChecked changes made in
            // Loaded land on the caller's Targets objects.
            this.targetInfo = TargetInfo;
            this.existingSystems = ExistingSystems;
        }

        /// <summary>
        /// Loading UI Literals
        /// </summary>
        private void getResourceStrings()
        {
            this.Title = Global.rmLookup.GetString("Title_AddSystemsToGroupWindow");
            this.systemGrid_IPAddress.Header = Global.rmLookup.GetString("systemGrid_IPAddress_Header");
            this.systemGrid_Memory.Header = Global.rmLookup.GetString("systemGrid_Memory_Header");
            this.systemGrid_Name.Header = Global.rmLookup.GetString("systemGrid_Name_Header");
            this.systemGrid_OperatingSystem.Header = Global.rmLookup.GetString("systemGrid_OperatingSystem_Header");
            this.systemGrid_Chassis.Header = Global.rmLookup.GetString("systemGrid_Chassis_Header");
            this.systemGrid_Processor.Header = Global.rmLookup.GetString("systemGrid_Processor_Header");
            this.OK_Button.Content = Global.rmLookup.GetString("OK");
            this.Cancel_Button.Content = Global.rmLookup.GetString("cancel");
        }

        /// <summary>
        /// This method helps to define the action for the OK button on the action filter
        /// </summary>
        /// <param name="sender">Object Variable to hold the weather OK button is clicked</param>
        /// <param name="e">event is triggered</param>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource is cleared before Items.Clear because WPF does not allow Items to be
            // modified while ItemsSource is set.
            this.systemgrid.ItemsSource = null;
            this.systemgrid.Items.Clear();
            // A true result tells the caller that selectedTargets holds the IDs to add.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// This method helps to define the action for the check box after the checkbox is checked on the list view
        /// </summary>
        /// <param name="sender">Object Variable to hold the weather checkbox checked</param>
        /// <param name="e">event is triggered</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checked events raised before Loaded finishes are ignored, so rows pre-checked for
            // existing members never enter selectedTargets.
            if (this.windowLoadedComplete)
            {
                // Walks up from the clicked checkbox to its ListViewItem and takes the bound
                // Targets row.
                Targets seletedrow = (this.systemgrid.ContainerFromElement(e.OriginalSource as DependencyObject) as ListViewItem).Content as Targets;
                // selectedTargets is a List, so each Checked adds one entry and each Unchecked
                // removes one.
                this.selectedTargets.Add(seletedrow.TargetID);
                this.OK_Button.IsEnabled = true;
            }
        }

        /// <summary>
        /// This method helps to define the action for the check box after the checkbox is unchecked on the list view
        /// </summary>
        /// <param name="sender">Object Variable to hold the weather checkbox is unchecked</param>
        /// <param name="e">event is triggered</param>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.windowLoadedComplete)
            {
                Targets unseletedrow = (this.systemgrid.ContainerFromElement(e.OriginalSource as DependencyObject) as ListViewItem).Content as Targets;
                this.selectedTargets.Remove(unseletedrow.TargetID);
                // OK is disabled only when the last selected ID is removed.
                if (this.selectedTargets.Count == 0)
                {
                    this.OK_Button.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// This method helps to define the action for the Cancel button on the action filter
        /// </summary>
        /// <param name="sender">Object Variable to hold the weather cancel is done</param>
        /// <param name="e">event is triggered</param>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.systemgrid.ItemsSource = null;
            this.systemgrid.Items.Clear();
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Populates the Target Systems 
        /// </summary>
        /// <param name="sender">Object Variable to hold the weather OK button is clicked</param>
        /// <param name="e">event is triggered</param>
        private void AddSystemsToSelectedGroupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            List<int> indexes = new List<int>();

            //// uncheck all the rows
            this.targetInfo.FindAll(system => system.IsRowChecked == "True").ForEach(system => { system.IsRowChecked = "False"; });

            //// goto the existing systems of the group and check to the rows of the targetinfo
            for (int i = 0; i < this.existingSystems.Count; i++)
            {
                // FindIndex returns -1 for an existing system missing from targetInfo, and the
                // next test skips it.
                int selectedIndex = this.targetInfo.FindIndex(system => system.TargetID.Equals(this.existingSystems.ElementAt(i).TargetID));
                if (selectedIndex >= 0)
                {
                    this.targetInfo.ElementAt(selectedIndex).IsRowChecked = "True";
                    // Indexes are kept because row containers can only be looked up after
                    // ItemsSource is bound.
                    indexes.Add(selectedIndex);
                }
            }

            //// Populates rows in the main table for all the targets
            this.systemgrid.ItemsSource = this.targetInfo;

            //// disable the rows of the systems that are already in the group
            foreach (int index in indexes)
            {
                // Selecting, updating layout and scrolling makes the grid build a container for
                // this row, which might not exist for rows off screen.
                this.systemgrid.SelectedIndex = index;
                this.systemgrid.UpdateLayout();
                this.systemgrid.ScrollIntoView(this.systemgrid.Items[index]);
                ListViewItem item = (ListViewItem)this.systemgrid.ItemContainerGenerator.ContainerFromIndex(index);

                // ContainerFromIndex can still return null, and then that row is simply left
                // enabled.
                if (item != null)
                {
                    // Disabling the row stops an existing member from being unchecked or picked
                    // again.
                    item.IsEnabled = false;
                }
            }

            // The loop leaves the last existing member selected, so selection is moved back to the
            // first row. Skipped when the list is empty.
            if (this.systemgrid.Items.Count > 0)
            {
                this.systemgrid.SelectedIndex = 0;
            }

            //// communicate that load is complete
            this.windowLoadedComplete = true;
        }

        /// <summary>
        /// This method prevents a list view from sorting its members after the click event on GridViewColumnHeader
        /// </summary>
        /// <param name="sender">object variable to generate data</param>
        /// <param name="e">event is triggered</param>
        private void systemgrid_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            // Marking the event handled cancels the grid's sort, which keeps the row order
            // matching targetInfo and the indexes used in Loaded.
            e.Handled = true;
        }
    }
}
