namespace NORLEVEL
{
    using System.Windows;

    /// <summary>
    /// This class implements deleting systems from Windows Automatic Update Configration Tool
    /// </summary>
    public partial class Delete_Systems : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Delete_Systems" /> class.
        /// </summary>
        /// <param name="systems">count of selected systems</param>
        /// <param name="systemGridRow">the system row clicked to be deleted</param>
        public Delete_Systems(int systems, Targets systemGridRow)
        {
            this.InitializeComponent();
            // The DNS name is read only when exactly one system is selected. For a count of zero
            // or less the label keeps the text it was given in XAML.
            if (systems == 1)
            {
                this.Delete_Systems_Label.Text = "Are you sure you want to delete '" + systemGridRow.DNSName + "' ?";
            }
            else if (systems > 1)
            {
                this.Delete_Systems_Label.Text = "Are you sure you want to delete the selected systems?";
            }

            // Decision is reset on every open, so only the Delete button can leave it true.
            Global.Decision = false;
            this.help.Content = Global.rmLookup.GetString("help");
            this.OK_Button.Content = Global.rmLookup.GetString("close");
            this.Delete.Content = Global.rmLookup.GetString("Delete_Group");
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// This method deletes a particular system from the list or list of systems in the grid
        /// </summary>
        /// <param name="sender">object variable</param>
        /// <param name="e">event is triggered</param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons set DialogResult to true, so Decision is the only thing that tells a
            // delete from a close.
            Global.Decision = true;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// This method closes the current window once the operation is done
        /// </summary>
        /// <param name="sender">object variable</param>
        /// <param name="e">event is triggered</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing here still returns true from ShowDialog, but Decision stays false, so
            // nothing is deleted.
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
            // Navigate to Sytem deletion part of Help file.
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Sytemdeletion, "#sytem-deletion");
        }
    }
}
