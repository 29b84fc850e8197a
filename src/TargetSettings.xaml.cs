using System.Text;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Resources;
using System.Windows.Controls;
using System.Security.Cryptography.X509Certificates;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for the Targets Settings popup window.
    /// </summary>
    public partial class AuthenticationInfo : Window
    {
        #region "Global variables"
        private string systemName = string.Empty; 
        #endregion

        #region "Constructor"
        public AuthenticationInfo(string SystemName)
        {
            // This must run first because the named labels and OK_Button do not exist until it
            // does, and getResourceStrings writes to them.
            InitializeComponent();
            systemName = SystemName;
            // Call this only after systemName is assigned, since the title embeds it. Otherwise
            // the window would show "[] ".
            getResourceStrings();
        }
        #endregion

        #region "Functions"

        #region getResourceStrings
        /// <summary>
        /// Function to set the resource strings into the UI controls
        /// </summary>
        private void getResourceStrings()
        {
            // The bracketed system name prefixes the looked-up title. For a system named A, the
            // title reads "[A] " followed by that text.
            Title = "[" + systemName + "] " + Global.rmLookup.GetString("Title_SystemSettings");
            OK_Button.Content = Global.rmLookup.GetString("OK");
            authenticationHeader_Label.Content = Global.rmLookup.GetString("Authentication");
            usernameHeader_Label.Content = Global.rmLookup.GetString("Username");
            portHeader_Label.Content = Global.rmLookup.GetString("Port");
            transportHeader_Label.Content = Global.rmLookup.GetString("Transport");            
            discoveryPortHeader_Label.Content = Global.rmLookup.GetString("Discovery_Port");
            MACAddressHeader_Label.Content = Global.rmLookup.GetString("MAC_Address");
        } 
        #endregion

        #endregion

        #region "EventHandlers"

        /// <summary>
        /// Event handler for the OK button click event.
        /// Closes the settings window on Ok click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ok_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();   
        }  
        #endregion       
    }
}
