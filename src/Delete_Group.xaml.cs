namespace NORLEVEL
{
    using System.Windows;

    /// <summary>
    /// This class implements delete group window
    /// </summary>
    public partial class Delete_Group : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Delete_Group" /> class.
        /// </summary>
        /// <param name="groupname">Group to be deleted</param>
        public Delete_Group(string groupname)
        {
            this.InitializeComponent();
            // Cleared on every open so that any way of leaving the window other than the Delete
            // button counts as "do not delete"; only Delete_Click sets it back to true.
            Global.Decision = false;
            this.Title = Global.rmLookup.GetString("Title_DeleteGroup") + " '" + groupname + "'";
            this.Delete_GroupName_Label.Text = Global.rmLookup.GetString("Delete_GroupName_Label");
            this.help.Content = Global.rmLookup.GetString("help");
            this.OK_Button.Content = Global.rmLookup.GetString("close");
            this.Delete.Content = Global.rmLookup.GetString("Delete_Group");
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// This method provides an action when the delete button is clicked
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The decision is stored before DialogResult is set, because setting DialogResult
            // closes a window opened with ShowDialog.
            Global.Decision = true;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// This method provides an action when the OK button is clicked
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // This also sets DialogResult to true, so callers can tell Close from Delete only
            // through Global.Decision.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// This method provides an action when help Button is clicked
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void help_Click(object sender, RoutedEventArgs e)
        {
            // Navigate to Group Deletion part of Help file.
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_GroupDeletion, "#group-deletion");
        }
    }
}
