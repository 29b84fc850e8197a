/*
 * A WPF dialog that asks the server for one target system's health data and shows each returned
 * inventory item as a collapsible section of key/value rows. The constructor stores the target,
 * fills the localized text, then starts the async getTargetInfo. That method sends a JSON request
 * carrying the session's UniqueID, decodes a response whose items are themselves JSON strings, and
 * shows either a message or one Expander per item. The expander array it fills is shared with the
 * expand-all handlers, which keep the expandAll control and its header in step with the individual
 * sections. Other handlers manage Topmost, help and closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace NORLEVEL
{
    public partial class SystemHealth : Window
    {
        /// <summary>
        /// Localized window title, looked up once when the instance is created.
        /// </summary>
        private string _MODULE_ = (Global.rmLookup.GetString("Title_SystemHealth"));

        /// <summary>
        /// Server-side id of the system whose health is shown; -1 means no system was chosen and no
        /// request is sent.
        /// </summary>
        private int targetID;
        private string targetName;
        /// <summary>
        /// One entry per inventory item, in the order the items were added to
        /// overallHealth_Expander; the expand-all handlers index this array by that panel's child
        /// positions.
        /// </summary>
        private Expander[] expander;

        private ScrollViewer scrollViewer = new ScrollViewer();
        private StackPanel overallHealth_StackPanel = new StackPanel();
        /// <summary>
        /// Cleared while expandAll_Expanded or expandAll_GotMouseCapture changes every section, and
        /// set again when they finish. While it is false and expandAll is open, the individual
        /// Expanded/Collapsed handlers return at once, so the bulk change is not re-examined
        /// section by section.
        /// </summary>
        private bool expandAll_Expanded_IsCheckedBefore = false;

        /// <summary>
        /// Message shown when the dialog is opened with targetID -1, loaded by getResourceStrings.
        /// </summary>
        private string systemGrid_NoSystem_SelectedMessage;

        private bool windowRunning = true;
        private HttpWebRequest httprequest;

        public SystemHealth()
        {
        }

        /// <summary>
        /// InitializeComponent must run first because getResourceStrings writes to named XAML
        /// controls. getResourceStrings must run before getTargetInfo, because the -1 check there
        /// shows systemGrid_NoSystem_SelectedMessage. getTargetInfo is async void, so the
        /// constructor returns as soon as the request is under way.
        /// </summary>
        public SystemHealth( int TargetID, string TargetName)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            targetID = TargetID;
            targetName = TargetName;
            getResourceStrings();
            getTargetInfo(targetID);
        }

        /** 
              * Function Name	: getResourceStrings
              * Parameters	: None
              * Returns	: void
              * Description	: 1. This function assigns the strings to display to the labels, text fields based on the culture.
              */
        private void getResourceStrings()
        {
            Title = Global.rmLookup.GetString("Title_SystemHealth") + " " + "[" + targetName + "]";
            help.Content = Global.rmLookup.GetString("help");
            OK_Button.Content = Global.rmLookup.GetString("OK");

            // The group box header is a Label built in code so it can carry a larger font and the
            // target name; targetName must already be set.
            Label systemHealthHeader = new Label();
            systemHealthHeader.Name = "systemHealthHeader";
            systemHealthHeader.FontSize = 16;
            systemHealthHeader.HorizontalAlignment = HorizontalAlignment.Left;
            systemHealthHeader.Content = (Global.rmLookup.GetString("systemHealth_Groupbox_Header") + " " + targetName);

            systemHealth_Groupbox.Header = systemHealthHeader;
            systemHealth_Groupbox.Margin = new Thickness(10, 0, 10, 0);
            FetchingHealth_TextBlock.Text = Global.rmLookup.GetString("SystemHealth_Fetching_Health");
            confirmation_Textblock.Text = Global.rmLookup.GetString("systemHealth_Failed_Label");
            systemGrid_NoSystem_SelectedMessage = Global.rmLookup.GetString("SystemGrid_NoSystems_Selected");
            // The two trailing spaces are repeated wherever the header is set back to ExpandAll,
            // so its width stays the same.
            expandAll.Header = Global.rmLookup.GetString("ExpandAll") + "  ";
        }

        /** 
              * Function Name	: getTargetInfo
              * Parameters	: int
              * Returns	: void
              * Description	: 1. This function contacts the server and fetches the Health Information for the given system   
              */
        private async void getTargetInfo(int targetID)
        {
            // The message box is the only output on this path; the busy state below is never shown
            // and the OK button is not disabled.
            if (targetID == -1)
            {
                MessageBox.Show(this, systemGrid_NoSystem_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            try
            {
                Log.Trace("DASH System health window loading");
                String command = Command.SYSTEMHEALTH;
                // Show the busy state and disable OK, so neither the button nor the Return key can
                // close the dialog while the request is pending.
                scrollViewer.Content = overallHealth_StackPanel;
                FetchingHealth_TextBlock.Visibility = Visibility.Visible;
                busyIcon.Visibility = Visibility.Visible;
                ExpanderCollection_Grid.Visibility = Visibility.Hidden;
                OK_Button.IsEnabled = false;

                Log.Debug("'" + command + "'" + " of target id = " + targetID);

                String request = null;
                Session session = new Session();
                DeserializeRestErrorInventoryItem deserializeInventoryItem;
                SerializeSytemHealthRequest restRequest = new SerializeSytemHealthRequest();
                restRequest.target.TargetID = targetID;
                // Waits for the stored session JSON and copies only its UniqueID into the request,
                // next to the target id.
                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                restRequest.session.UniqueID = session.UniqueID;
                JsonSerializable<SerializeSytemHealthRequest>.Serialize(restRequest, ref request);

                httprequest = Global.ConstructHttpRequest(command, request);
                // This await hands control back to the dispatcher, so the busy indicator can draw.
                // The rest of the method resumes on the UI thread, which the control updates
                // require.
                string response = await Global.RestRequestAsync(httprequest);

                Log.Debug("'" + command + "'" + " completed of target id = " + targetID);
                // From here on, OK is enabled on every path, including the early returns below, so
                // the dialog can always be closed once a response has arrived.
                FetchingHealth_TextBlock.Visibility = Visibility.Hidden;
                busyIcon.Visibility = Visibility.Hidden;
                ExpanderCollection_Grid.Visibility = Visibility.Visible;
                OK_Button.IsEnabled = true;

                deserializeInventoryItem = new DeserializeRestErrorInventoryItem();
                // The response is decoded in two stages. The outer object holds the inventory as a
                // list of strings and the error as a string, and each of these is JSON decoded
                // again into InventoryItem or WinError.
                DeserializeRestErrorInventoryItemList deserializeInventoryItemList = (DeserializeRestErrorInventoryItemList)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorInventoryItemList));
                deserializeInventoryItem.inventory = new System.Collections.Generic.List<InventoryItem>();
                // A missing inventory list leaves the new empty list in place, so the no-data
                // branch below handles it.
                if (deserializeInventoryItemList.inventory != null)
                {
                    foreach (String str in deserializeInventoryItemList.inventory)
                    {
                        deserializeInventoryItem.inventory.Add((InventoryItem)JSONDoubleSerializable.ReadToObject(str, typeof(InventoryItem)));
                    }
                }
                deserializeInventoryItem.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializeInventoryItemList.error, typeof(WinError));

                try
                {
                    // A host error reported by the server is raised here as a HostException, and
                    // its message replaces the health view.
                    Global.CheckForHostErrorRest(deserializeInventoryItem.error);
                }
                catch (HostException hostExc)
                {
                    FetchingHealth_TextBlock.Visibility = Visibility.Hidden;
                    systemHealth_Groupbox.Visibility = Visibility.Hidden;
                    confirmation_Textblock.Visibility = Visibility.Visible;
                    confirmation_Textblock.Text = hostExc.Message;
                    confirmation_Textblock.Visibility = Visibility.Visible;
                    return;
                }
                // The inventory was created as a list just above, so in practice this branch fires
                // when the server returned no items.
                if (deserializeInventoryItem.inventory == null || deserializeInventoryItem.inventory.Count == 0)
                {
                    Log.Trace("No indication data found in the resposnse");
                    FetchingHealth_TextBlock.Visibility = Visibility.Hidden;
                    systemHealth_Groupbox.Visibility = Visibility.Hidden;
                    confirmation_Textblock.Text = Global.rmLookup.GetString("systemHealth_NoSystemHealthInfo");
                    confirmation_Textblock.Visibility = Visibility.Visible;
                    return;
                }

                expander = new Expander[deserializeInventoryItem.inventory.Count];
                // FindResource throws if the style is missing from the application resources, and
                // that case ends in the general catch below.
                object PlusMinusExpanderStyle = Application.Current.FindResource("PlusMinusExpanderStyle");

                // exh advances with i, so item i is always stored at expander[i] and becomes the
                // i-th child added to the panel.
                for (int i = 0, exh = 0; i < deserializeInventoryItem.inventory.Count; i++, exh++)
                {
                    InventoryItem inventoryItem = deserializeInventoryItem.inventory[i];

                    // One null item abandons the whole display with the no-data message, not only
                    // that section.
                    if (inventoryItem == null)
                    {
                        Log.Trace("System Health data found in the resposnse is not valid");
                        FetchingHealth_TextBlock.Visibility = Visibility.Hidden;
                        systemHealth_Groupbox.Visibility = Visibility.Hidden;
                        confirmation_Textblock.Text = Global.rmLookup.GetString("systemHealth_NoSystemHealthInfo");
                        confirmation_Textblock.Visibility = Visibility.Visible;
                        return;
                    }
                    Grid expanderContentGrid = new Grid();
                    // Clicking inside a section's content raises the window to Topmost, the same
                    // as clicking the section itself.
                    expanderContentGrid.MouseDown += new MouseButtonEventHandler(systemHealthWindow_MouseDown);
                    // Each key/value pair gets one star-sized row with three TextBoxes in the same
                    // cell, placed side by side only by their left margins: key at 20, value at
                    // 200, and a hidden box at 600. Read-only, borderless TextBoxes let the user
                    // select and copy the text.
                    for (int j = 0; j < inventoryItem.KeyValuePair.Count; j++)
                    {
                        RowDefinition expanderContentGrid_gd = new RowDefinition();
                        expanderContentGrid_gd.Height = new GridLength(1, GridUnitType.Star);
                        expanderContentGrid.RowDefinitions.Add(expanderContentGrid_gd);

                        TextBox keys_Textblock = new TextBox();
                        keys_Textblock.Margin = new Thickness(20,0,0,0);
                        keys_Textblock.IsReadOnly = true;
                        keys_Textblock.Text = inventoryItem.KeyValuePair.ElementAt(j).Key.ToString();
                        keys_Textblock.TextWrapping = TextWrapping.Wrap;
                        keys_Textblock.BorderThickness = new Thickness(0);

                        TextBox values_Textblock = new TextBox();
                        values_Textblock.Margin = new Thickness(200, 0, 0, 0);
                        values_Textblock.IsReadOnly= true;
                        values_Textblock.Text = inventoryItem.KeyValuePair.ElementAt(j).Value.ToString();
                        values_Textblock.TextWrapping = TextWrapping.Wrap;
                        values_Textblock.BorderThickness = new Thickness(0);

                        TextBox seperator_Textblock = new TextBox();
                        seperator_Textblock.Margin = new Thickness(600, 0, 0, 0);
                        seperator_Textblock.Visibility = Visibility.Hidden;
                        seperator_Textblock.IsReadOnly = true;

                        // Alternate shading: with five pairs, rows 0, 2 and 4 get the colour named
                        // by the SilverColourCode resource string, and rows 1 and 3 stay
                        // transparent.
                        if (j % 2 == 0)
                        {
                            BrushConverter brushConverter = new BrushConverter();
                            Brush rowsBackColor = (Brush)brushConverter.ConvertFromString(Global.rmLookup.GetString("SilverColourCode"));


                            keys_Textblock.Background = rowsBackColor;
                            values_Textblock.Background = rowsBackColor;
                        }
                        else
                        {
                            keys_Textblock.Background = Brushes.Transparent;
                            values_Textblock.Background = Brushes.Transparent;
                        }
                        Grid.SetRow(keys_Textblock, j);
                        Grid.SetRow(values_Textblock, j);
                        Grid.SetRow(seperator_Textblock, j);
                        expanderContentGrid.Children.Add(keys_Textblock);
                        expanderContentGrid.Children.Add(values_Textblock);
                        expanderContentGrid.Children.Add(seperator_Textblock);
                    }
                    // A final row with a 20-unit minimum height leaves space below the last pair.
                    RowDefinition expanderContentGrid_gd1 = new RowDefinition();
                    expanderContentGrid_gd1.MinHeight = 20;
                    expanderContentGrid.RowDefinitions.Add(expanderContentGrid_gd1);

                    expander[exh] = new global::System.Windows.Controls.Expander();
                    // Names follow the index, for example expander0 and expander1.
                    expander[exh].Name = ("expander" + exh.ToString());
                    expander[exh].HorizontalAlignment = HorizontalAlignment.Left;
                    Label expanderHeader = new Label();
                    expanderHeader.Content = inventoryItem.Header.ToString();
                    expanderHeader.FontWeight = FontWeights.UltraBold;
                    // The negative left margin pulls the bold header text toward the expander's
                    // toggle glyph.
                    expanderHeader.Margin = new Thickness(-5, 1, 0, 0); ;
                    expander[exh].Header = expanderHeader;
                    expanderContentGrid.Margin = new Thickness(0, 2, 0, 0);
                    expander[exh].Content = expanderContentGrid;
                    expander[exh].Margin = new Thickness(15, 1, 0, 0);
                    expander[exh].Style = (Style)PlusMinusExpanderStyle;
                    expander[exh].MouseDown += new MouseButtonEventHandler(systemHealthWindow_MouseDown);
                    // These handlers are attached only to expanders in the array, so the array is
                    // already set whenever they run.
                    expander[exh].Expanded += new RoutedEventHandler(Individual_Expanders_Expanded);
                    expander[exh].Collapsed += new RoutedEventHandler(Individual_Expanders_Collapsed);

                    overallHealth_Expander.Children.Add(expander[exh]);
                    Log.Trace("DASH System health window loading completed");
                }
            }
            catch (Exception exc)
            {
                FetchingHealth_TextBlock.Visibility = Visibility.Hidden;
                systemHealth_Groupbox.Visibility = Visibility.Hidden;
                confirmation_Textblock.Foreground = Brushes.Red;
                confirmation_Textblock.Text = Utils.StringEndsWithDot(exc.Message);
                confirmation_Textblock.Visibility = Visibility.Visible;
                OK_Button.IsEnabled = true;

                Log.Trace("ERROR: " + exc.Message);
                Log.Debug(exc.StackTrace);
            }
            finally
            {
                Log.Debug("SystemHealth UI updated of target id = " + targetID);
            }
        }

        /** 
              * Function Name	: Individual_Expanders_Expanded
              * Parameters	: object, RoutedEventArgs
              * Returns	: void
              * Description	: 1. Checks if all the expanders are expanded. If so, expands the expanderAll and changes the title to "CollapseAll".
              */
        private void Individual_Expanders_Expanded(object sender, RoutedEventArgs e)
        {
            // Skips the check while expandAll is open and a bulk expand or collapse is in
            // progress; see expandAll_Expanded_IsCheckedBefore.
            if (expandAll.IsExpanded && expandAll_Expanded_IsCheckedBefore == false)
                return;
            bool expanderAllChecked = true;

            // Stops at the first collapsed section; only when every section is open is expandAll
            // opened and given the CollapseAll header.
            foreach (Expander expanderIndividual in expander)
            {
                if (!expanderIndividual.IsExpanded)
                {
                    expanderAllChecked = false;
                    break;
                }
            }
            if (expanderAllChecked)
            {
                expandAll.IsExpanded = true;
                expandAll.Header = Global.rmLookup.GetString("CollapseAll"); ;
            }
        }

        /** 
              * Function Name	: Individual_Expanders_Collapsed
              * Parameters	: object, RoutedEventArgs
              * Returns	: void
              * Description	: 1. Checks if all the expanders are collapsed. If so, collapsesthe expanderAll and changes the title to "ExpandAll".
              */
        private void Individual_Expanders_Collapsed(object sender, RoutedEventArgs e)
        {
            // Same guard as the Expanded handler, so collapses made by expandAll_GotMouseCapture
            // do not trigger this check.
            if (expandAll.IsExpanded && expandAll_Expanded_IsCheckedBefore == false)
                return;
            bool expanderAllChecked = true;

            // Stops at the first open section; only when all sections are closed is expandAll
            // closed and relabelled ExpandAll.
            foreach (Expander expanderIndividual in expander)
            {
                if (expanderIndividual.IsExpanded)
                {
                    expanderAllChecked = false;
                    break;
                }
            }
            if (expanderAllChecked)
            {
                expandAll.IsExpanded = false;
                expandAll.Header = Global.rmLookup.GetString("ExpandAll") + "  ";
            }
        }

        /** 
              * Function Name	: expandAll_Expanded
              * Parameters	: object, RoutedEventArgs
              * Returns	: void
              * Description	: 1. Expands all the expanders available and changes the title to "CollapseAll".
              */
        private void expandAll_Expanded(object sender, RoutedEventArgs e)
        {
            // With the flag cleared, each section's Expanded event returns early while expandAll
            // is open. The flag is set again at the end so that later single-section clicks are
            // checked.
            expandAll_Expanded_IsCheckedBefore = false;
            // Uses the panel's child count as the array bound. This relies on each child being the
            // expander at the same index, as getTargetInfo adds them. After a failed load both are
            // empty, so nothing runs.
            for (int expanders = 0; expanders < overallHealth_Expander.Children.Count; expanders++)
            {
                this.expander[expanders].IsExpanded = true;
            }
            expandAll.Header = Global.rmLookup.GetString("CollapseAll");
            expandAll_Expanded_IsCheckedBefore = true;
        }

        /** 
              * Function Name	: expandAll_GotMouseCapture
              * Parameters	: object, MouseEventArgs
              * Returns	: void
              * Description	: 1. Collapses all the expanders available and changes the title to "ExpandAll".
              */
        private void expandAll_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Fires when expandAll takes mouse capture. If it is open at that moment, every
            // section is collapsed and the header reset before expandAll itself closes. If it is
            // closed, only the flag is cleared, and expandAll_Expanded then handles the opening.
            expandAll_Expanded_IsCheckedBefore = false;
            if (expandAll.IsExpanded)
            {
                for (int expanders = 0; expanders < overallHealth_Expander.Children.Count; expanders++)
                {
                    this.expander[expanders].IsExpanded = false;
                }
                expandAll.Header = Global.rmLookup.GetString("ExpandAll") + "  ";
                expandAll_Expanded_IsCheckedBefore = true;
            }
        }
        
        /** 
              * Function Name	: OK_Button_Click
              * Parameters	:  object, RoutedEventArgs
              * Returns	: void
              * Description	: 1. This function is an event handler when the OK button is clicked.
              */
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises the Closed event, where systemHealthWindow_Closed also writes a trace
            // line.
            this.Close();
            Log.Trace("DASH System health window closed");
        }

        /** 
              * Function Name	: Window_KeyDown
              * Parameters	:  Object, KeyEventArgs
              * Returns	: void
              * Description	: 1. Checks for key events on the window and calls its helpers to display the help information or to close the window when Enter is pressed.
              */
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Health, "#health");
                    break;

                // Return closes the dialog only when OK is enabled, so it has no effect while the
                // health request is still pending.
                case Key.Return:
                    if (OK_Button.IsEnabled)
                    {
                        this.Close();
                        Log.Trace("DASH System health window closed");
                    }
                    break;
            }
        }

        /** 
              * Function Name	: help_Click
              * Parameters	: object, RoutedEventArgs
              * Returns	: void
              * Description	: 1. This function is an event handler when the help button is clicked.
              */
        private void help_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowHTMLHelpTopic(HelpIdDefines.HID_Health, "#health");
        }

        /** 
              * Function Name	: systemHealthWindow_MouseDown
              * Parameters	: object, MouseButtonEventArgs
              * Returns	: void
              * Description	: 1. This function brings the dialog box to the front.
              */
        private void systemHealthWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Set on mouse-down over the window, a section or its content, and cleared again in
            // systemHealthWindow_Deactivated. The dialog therefore stays above other windows only
            // while the user is working in it.
            this.Topmost = true;
        }

        /** 
              * Function Name	: systemHealthWindow_Deactivated
              * Parameters	: object, EventArgs
              * Returns	: void
              * Description	: 1. This function sets the topmost to false if the window loses focus.
              */
        private void systemHealthWindow_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        /** 
              * Function Name	: systemHealthWindow_Closed
              * Parameters	: object, EventArgs
              * Returns	: void
              * Description	: 1. This function sets the status of the system Health window.
              */
        private void systemHealthWindow_Closed(object sender, EventArgs e)
        {
            // Records that the dialog has closed, in the windowRunning field.
            windowRunning = false;
            Log.Trace("DASH System health window closed");
        }
        private void expandAll_Collapsed(object sender, RoutedEventArgs e)
        {

        }

        private void ExpandAll_Expanded_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
