/*
 * Window that asks the host to run a background inventory on one target as soon as it loads, then
 * reports whether the job was scheduled. Window_Loaded builds the request from the session and
 * target, parses the error from the reply, and shows either a scheduled message or the host error.
 * OK closes the window.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for InventoryRefresh.xaml
    /// </summary>
    public partial class InventoryRefresh : Window
    {
        #region Declarations

        /// <summary>
        /// The field initializer runs before the constructor body, so the title text is ready when
        /// the constructor assigns it.
        /// </summary>
        private String _MODULE_ = Global.rmLookup.GetString("Title_InventoryRefreshWindow");
        private int TargetID;
        private string TargetName;

        #endregion

        #region Constructor

        public InventoryRefresh(int targetID, string targetName)
        {
            this.TargetID = targetID;
            this.TargetName = targetName;
            InitializeComponent();
            OK_Button.Content = Global.rmLookup.GetString("OK");
            this.ShowInTaskbar = false;
            this.Title = _MODULE_;
        }

        #endregion

        #region Events
        /// <summary>
        /// The busy icon stays visible while the session is read and the request is awaited.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            busyIcon.Visibility = Visibility.Visible;

            Session s = new Session();
            JsonSerializable<Session>.Deserialize(ref s, await Global.SESSIONIDJSON);

            SerializeInventoryRequest inventoryRequest = new SerializeInventoryRequest() { target = { TargetID = this.TargetID }, session = { UniqueID = s.UniqueID } };
            String jsonString = null;
            JsonSerializable<SerializeInventoryRequest>.Serialize(inventoryRequest, ref jsonString);
            // Sent through the overload that takes a command name and a JSON body.
            String responseString = await Global.RestRequestAsync(Command.BGINVENTORY, jsonString);
            busyIcon.Visibility = Visibility.Hidden;

            DeserializeRestError deserializedResponse = new DeserializeRestError();
            DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(responseString, typeof(DeserializeRestErrorStrings));

            deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
            try
            {
                Global.CheckForHostErrorRest(deserializedResponse.error);

                // Names longer than 25 characters are cut to 25 and get " ... " appended; for
                // example, a 30-character name shows its first 25. A name of exactly 25 characters
                // is shown whole.
                int fixCount = 25;
                string displayName = TargetName;               
                if (TargetName.Length > fixCount)
                {
                    displayName = TargetName.Substring(0, fixCount);
                    displayName = displayName + " ... ";
                }
                resultMessage.Text = "Inventory is scheduled on '" + displayName + "' .\nStatus of completion will be updated in the activity log.";
                // Called without awaiting after the job has been scheduled.
                Global.RestEventAsyncSilent(Command.CLEARJOBQUEUE);
            }
            catch (HostException host)
            {
                Log.Trace("Exception is" + host.Message);
                resultMessage.Text = host.Message;
            }
            finally
            {
                // OK is enabled whether scheduling succeeded or the host returned an error.
                OK_Button.IsEnabled = true;
            }
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
