namespace NORLEVEL
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// This class implements add/rename group window behavior. 
    /// The same window is used to rename and add group because the behavior is similar
    /// </summary>
    public partial class Add_RenameGroup : Window
    {
        /// <summary>
        /// variable to hold the computer groups from parent window
        /// </summary>
        private Dictionary<string, int> ComputerGroupsHeader;

        /// <summary>
        /// Initializes a new instance of the <see cref="Add_RenameGroup" /> class.
        /// </summary>
        /// <param name="computerGroupsHeader">Computer Group Tree from Norlevel</param>
        public Add_RenameGroup(Dictionary<string, int> computerGroupsHeader)
        {
            // The named controls exist only after InitializeComponent, so their text is set after
            // it.
            this.InitializeComponent();
            this.Title = Global.rmLookup.GetString("Title_AddRenameGroupWindow");
            this.GroupName_Label.Content = Global.rmLookup.GetString("add_RenameGroup_GroupName_Label");
            this.help.Content = Global.rmLookup.GetString("help");
            this.OK_Button.Content = Global.rmLookup.GetString("OK");
            this.ComputerGroupsHeader = computerGroupsHeader;
            // Gives the name box keyboard focus when the window opens.
            FocusManager.SetFocusedElement(this, this.newGroupNametextbox);
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// This method provides the action to be taken when the OK button is clicked on the window
        /// This method validates the input text box for single quote and empty value
        /// This method checks for the existence of any other group with the same name obtained from the Computer Group Tree
        /// </summary>
        /// <param name="sender">object variable to hold the click event source</param>
        /// <param name="e">event is triggered</param>
        private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The trimmed text is written back, so the caller reads the trimmed name, and a name
            // of only spaces becomes empty and is rejected below. This assignment can fire
            // TextChanged, which hides the alert before the checks below set it again.
            this.newGroupNametextbox.Text = this.newGroupNametextbox.Text.Trim();
            if (this.newGroupNametextbox.Text.Equals(string.Empty))
            {
                this.alert_newGroupNameLabel.Content = Global.rmLookup.GetString("GroupName_CanNotbeEmpty");
                this.alert_newGroupNameLabel.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // Any single quote anywhere in the name is rejected.
            if (this.IsThereSingleQuote(this.newGroupNametextbox.Text))
            {
                this.alert_newGroupNameLabel.Content = Global.rmLookup.GetString("GroupName_CanNotContainSingleQuote");
                this.alert_newGroupNameLabel.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // checkExistingGroupNames shows its own alert, so this branch only returns.
            if (this.checkExistingGroupNames())
            {
                return;
            }

            this.alert_newGroupNameLabel.Visibility = System.Windows.Visibility.Hidden;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// This method checks for the presence of existing group
        /// </summary>
        /// <returns>bool variable to return whether the group name is present</returns>
        private bool checkExistingGroupNames()
        {
            for (int i = 0; i < this.ComputerGroupsHeader.Count; i++)
            {
                // Equals is an ordinal, case-sensitive comparison, so "Lab" and "lab" count as
                // different groups. The match is made against the already-trimmed text.
                if (this.ComputerGroupsHeader.ElementAt(i).Key.Equals(this.newGroupNametextbox.Text))
                {
                    this.alert_newGroupNameLabel.Content = Global.rmLookup.GetString("GroupName_AlreadyExist");
                    this.alert_newGroupNameLabel.Visibility = System.Windows.Visibility.Visible;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method determines whether the single quote is present in the string
        /// </summary>
        /// <param name="inputString">The Text Box Value</param>
        /// <returns>bool type variable to determine whether any single quote is there in the string</returns>
        private bool IsThereSingleQuote(string inputString)
        {
            if (inputString.Contains('\''))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This method provides action when a text in the Text Box is changed
        /// </summary>
        /// <param name="sender">object variable to hold the source of the change</param>
        /// <param name="e">event is triggered</param>
        private void newGroupNametextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit hides the alert. It shows again only on the next OK click.
            this.alert_newGroupNameLabel.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// This method validates the input string with Alphanumeric
        /// </summary>
        /// <param name="strToCheck">input string</param>
        /// <returns>boolean variable to determine whether the string is alphanumeric</returns>
        private bool isAlphaNumeric(string strToCheck)
        {
            Regex objAlphaNumericPattern = new Regex("^[a-zA-Z0-9_.-]*$");
            return objAlphaNumericPattern.IsMatch(strToCheck);
        }

        /// <summary>
        /// This method provides action when Help Button is clicked
        /// </summary>
        /// <param name="sender">object variable to hold the source object</param>
        /// <param name="e">event is triggered</param>
        private void Help_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // if title is Rename Group navigate to Rename Group else navigate to Group Creation, in Help file.
            if (this.Title.Contains("Rename Group"))
            {
                // Contains is case-sensitive, so only a title holding this exact English text
                // opens the rename topic. Any other title falls through to the group-creation
                // topic.
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_RenameGroup, "#rename-group");
            }
            else
            {
                Global.ShowHTMLHelpTopic(HelpIdDefines.HID_GroupCreation, "#group-creation");
            }
        }
    }
}
