namespace NORLEVEL
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// This class implements adding a target to a group
    /// </summary>
    public partial class AddTargettoGroup : Window
    {
        /// <summary>
        /// Variable to store the selected group ids
        /// </summary>
        public Dictionary<int, string> selectedGroupIds = new Dictionary<int, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AddTargettoGroup" /> class.
        /// </summary>
        /// <param name="currentGroupID">The group to which this window to be shown</param>
        /// <param name="groupHeaders">List of all the groups</param>
        public AddTargettoGroup(int currentGroupID, Dictionary<string, int> groupHeaders)
        {
            this.InitializeComponent();

            this.Title = Global.rmLookup.GetString("Title_AddTargettoGroupWindow");
            this.OK_Button.Content = Global.rmLookup.GetString("OK");
            this.help.Content = Global.rmLookup.GetString("help");

            ListBox groupListBox = new ListBox();
            groupListBox.Name = "groupListBox";
            int groupCount = 0;

            //// Adding list of group for subsriber to map
            for (int i = 0; i < groupHeaders.Count; i++)
            {
                // ElementAt walks the dictionary from its start on every call, so the list follows
                // the dictionary's enumeration order.
                int groupID = groupHeaders.ElementAt(i).Value;
                // Groups with ids below 100 and the group this window was opened for are not
                // offered.
                if (groupID >= 100 && groupID != currentGroupID)
                {
                    CheckBox groupNameCheckBox = new CheckBox();
                    groupNameCheckBox.Name = "groupNameCheckBox";
                    groupNameCheckBox.FontSize = 12;
                    groupNameCheckBox.Content = groupHeaders.ElementAt(i).Key;
                    // The id is stored in Tag as an int, and the handlers read it back through
                    // ToString and int.Parse.
                    groupNameCheckBox.Tag = groupHeaders.ElementAt(i).Value;
                    groupNameCheckBox.Checked += new RoutedEventHandler(this.CheckboxChecked);
                    groupNameCheckBox.Unchecked += new RoutedEventHandler(this.CheckboxUnChecked);
                    groupNameCheckBox.Margin = new Thickness(3, 3, 0, 3);
                    groupListBox.Items.Add(groupNameCheckBox);
                    groupCount++;
                }
            }

            // With no eligible group the list is not added and OK stays disabled.
            if (groupCount > 0)
            {
                this.groupsStackpanel.Children.Add(groupListBox);
            }
            else
            {
                this.OK_Button.IsEnabled = false;
            }

            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// This method provides the action after a check box is checked
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void CheckboxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox clickedElement = sender as CheckBox;
            // Dictionary.Add throws on a repeated key. Checked fires only on a change from
            // unchecked, so each id is added once per check.
            this.selectedGroupIds.Add(int.Parse(clickedElement.Tag.ToString()), clickedElement.Content.ToString());
            this.OK_Button.IsEnabled = true;
        }

        /// <summary>
        /// This method provides the action after a check box is unchecked
        /// This method finds the source of the checked check box and removes that from the key Tag
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void CheckboxUnChecked(object sender, RoutedEventArgs e)
        {
            CheckBox clickedElement = sender as CheckBox;
            this.selectedGroupIds.Remove(int.Parse(clickedElement.Tag.ToString()));

            //// Disable the Add button if there are no other checked checkboxes
            if (this.selectedGroupIds.Count == 0)
            {
                this.OK_Button.IsEnabled = false;
            }
        }

        /// <summary>
        /// This method provides the action if the button is clicked
        /// This method closes the current window and provides the result True to the caller window
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// This method provides an action when a group scrollviewer is tried to scroll
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void groupScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch moves exactly one line, whatever the size of Delta. Setting Handled
            // stops the ScrollViewer's own wheel scrolling from adding to it.
            this.groupScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            ScrollViewer senderScrollViewer = sender as ScrollViewer;
            if (e.Delta > 0)
            {
                senderScrollViewer.LineUp();
            }
            else
            {
                senderScrollViewer.LineDown();
            }

            e.Handled = true;
        }

        /// <summary>
        /// This method provides an action when Help Button is clicked
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void help_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Navigate to Add System to Selected Group part of Help file.
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_AddSytemtoSelectedGroup, "#add-system-to-selected-group");
        }
    }
}
