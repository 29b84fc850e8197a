/*
 * Builds the group-related parts of the main console window: a handler that opens an inventory
 * refresh dialog for one selected system, a cell template that shows an icon beside text, and two
 * context menu builders. DisplayComputerGroupsContextMenu returns a fixed two-item menu.
 * DisplayGroupsContextMenu picks its items by group ID: the dashboard group gets power, USB
 * redirection and firmware upgrade only, and any other group also gets a separator plus
 * add-systems, delete and rename items. Every label is looked up through Global.rmLookup by
 * resource key, and every icon is a 17x16 image loaded from a relative URI. Each builder creates a
 * new menu on every call and keeps no state of its own, so the caller must attach the returned
 * menu.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
namespace NORLEVEL
{
    using System.Windows.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for MainConsole.xaml
    /// </summary>
    public partial class MainConsole : Window
    {
        /// <summary>
        /// Handles the inventory refresh command for the systems grid. Exactly one selected row
        /// opens the dialog for that system. More than one row shows the multiple-systems message
        /// instead. No selection falls through both branches and does nothing.
        /// </summary>
        private void BGInventoryRefresh(object sender, RoutedEventArgs e)
        {
            if (systemgrid.SelectedItems.Count == 1)
            {
                // The cast assumes the grid rows are Targets objects; a row of any other type
                // would throw InvalidCastException here.
                Targets selectedRow = (Targets)systemgrid.SelectedItem;
                int targetID = selectedRow.TargetID;
                string dnsName = selectedRow.DNSName;
                // The dialog receives only the row's target ID and DNS name, not the row object
                // itself.
                InventoryRefresh objInventoryRefresh = new InventoryRefresh(targetID, dnsName);
                // With this window as Owner, the dialog stays above the console and is kept with
                // it in WPF window handling; ShowDialog then blocks this handler until the dialog
                // closes.
                objInventoryRefresh.Owner = this;
                objInventoryRefresh.ShowDialog();
            }
            else if (systemgrid.SelectedItems.Count > 1)
                MessageBox.Show(this, systemGrid_MultipleSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }

        /// <summary>
        /// To display template for first column of datagrid while displaying systems for particular groups
        /// </summary>
        /// <returns>dataTemplate - the template to be set for first column</returns>
        private DataTemplate GetHeaderTemplate()
        {
            //Create the DataTemplate
            DataTemplate dataTemplate = new DataTemplate();
            //Get a StackPanel with horizontol orientation
            FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            // Horizontal orientation places the icon to the left of the text in each cell.
            stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            //Get an image
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            // The right margin of 5 separates the icon from the text, and the top margin of 3
            // lowers it slightly to line up with the text's first line.
            image.SetValue(Image.MarginProperty, new Thickness(0, 3, 5, 0));
            // Width and Height are double dependency properties, so the values are passed as
            // doubles rather than ints.
            image.SetValue(Image.WidthProperty, Convert.ToDouble(20));
            image.SetValue(Image.HeightProperty, Convert.ToDouble(20));
            image.SetValue(Image.VerticalAlignmentProperty, VerticalAlignment.Top);
            image.SetValue(Image.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            // A Binding with no path binds to the cell's whole data item, so
            // CustomImagePathConverter receives the item itself and must return something usable
            // as an image source.
            image.SetBinding(Image.SourceProperty, new Binding()
            {
                Converter = new CustomImagePathConverter()
            });
            // The image is appended before the text block, and that order is what keeps the icon
            // on the left.
            stackPanel.AppendChild(image);

            FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
            // This is also a pathless binding, so the text shows the bound item's string form.
            textBlock.SetBinding(TextBlock.TextProperty, new Binding());
            // ToolTipProperty is declared on FrameworkElement, so referring to it through Image
            // still targets the TextBlock being built.
            textBlock.SetValue(Image.ToolTipProperty, new Binding());
            stackPanel.AppendChild(textBlock);

            // The factory tree is only a description; WPF creates a new StackPanel, Image and
            // TextBlock for each cell that uses the template.
            dataTemplate.VisualTree = stackPanel;
            return dataTemplate;
        }

        /// <summary>
        /// Assigns the menu items to the Context menu of the Collection Grid
        /// </summary>
        /// <returns></returns>
        public ContextMenu DisplayComputerGroupsContextMenu()
        {
            // The menu is named so it can be identified among other elements. Items are added
            // straight into Items, unlike the list-based approach in DisplayGroupsContextMenu.
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Name = "CollectionContextMenu";
            MenuItem menuitemAddGroup = new MenuItem();//Class used for creation of menu items
            menuitemAddGroup.Header = Global.rmLookup.GetString("MenuItem_AddGroup");
            // The item was just created, so this removal finds nothing. The -=/+= pair leaves
            // exactly one Click subscription.
            menuitemAddGroup.Click -= new RoutedEventHandler(contextMenuAddGroup);
            menuitemAddGroup.Click += new RoutedEventHandler(contextMenuAddGroup);//Event handler for click on the context menu
            menuitemAddGroup.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            menuitemAddGroup.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            Image img;
            // The relative URI is resolved against the application's base location, so Group.png
            // has to be present at that path.
            img = new Image() { Source = new BitmapImage(new Uri(@"/images/Group.png", UriKind.Relative)) };
            img.Width = 17;
            img.Height = 16;
            menuitemAddGroup.Icon = img;
            // Menu order follows the order of Items.Add calls, so Add Group appears first.
            contextMenu.Items.Add(menuitemAddGroup);//Adding Add group item

            MenuItem menuitemDeleteMultipleGroups = new MenuItem();
            // The delete-multiple item reuses the People icon that the single-group delete and
            // rename items also use.
            menuitemDeleteMultipleGroups.Header = Global.rmLookup.GetString("MenuItem_DeleteMultipleGroups");
            menuitemDeleteMultipleGroups.Click -= new RoutedEventHandler(contextMenuDeleteMultipleGroups);
            menuitemDeleteMultipleGroups.Click += new RoutedEventHandler(contextMenuDeleteMultipleGroups);
            menuitemDeleteMultipleGroups.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            menuitemDeleteMultipleGroups.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            img = new Image() { Source = new BitmapImage(new Uri(@"/images/People.png", UriKind.Relative)) };
            img.Width = 17;
            img.Height = 16;
            menuitemDeleteMultipleGroups.Icon = img;
            contextMenu.Items.Add(menuitemDeleteMultipleGroups);

            // No target element is set here; the caller decides where the menu is opened and what
            // it applies to.
            return contextMenu;
        }

        /// <summary>
        /// Assigns the menu items to the Context menu of the  Grid
        /// </summary>
        /// <returns></returns>
        private ContextMenu DisplayGroupsContextMenu(int groupID)
        {
            // Items are collected into ListMenu and bound through ItemsSource at the end instead
            // of being added to Items one at a time.
            ContextMenu contextMenu = new ContextMenu();
            // The list is typed as object so that MenuItem and Separator entries can share it.
            List<object> ListMenu = new List<object>();
            // The dashboard group ID selects the reduced menu, which has no add-systems, delete or
            // rename entries. groupID is used only to pick this branch and is not passed to any
            // handler, so each handler must find the target group by other means.
            if (groupID == Global.DASH_SYSTEM_GROUPID)//Dashboard group
            {
                
                MenuItem menuitemPowerManagement = new MenuItem();//Class used for creation of menu items
                menuitemPowerManagement.Header = Global.rmLookup.GetString("MenuItem_Power");
                menuitemPowerManagement.Click -= new RoutedEventHandler(LaunchPowerManagementOnGroup);
                menuitemPowerManagement.Click += new RoutedEventHandler(LaunchPowerManagementOnGroup);//Event handler for click on the context menu

                menuitemPowerManagement.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                menuitemPowerManagement.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                Image img;
                img = new Image() { Source = new BitmapImage(new Uri(@"/images/Power-icon.png", UriKind.Relative)) };
                img.Width = 17;
                img.Height = 16;
                menuitemPowerManagement.Icon = img;
                ListMenu.Add(menuitemPowerManagement);


                MenuItem menuitemusbRedirection = new MenuItem();//Class used for creation of menu items
                menuitemusbRedirection.Header = Global.rmLookup.GetString("MenuItem_USBRedirection");
                menuitemusbRedirection.Click -= new RoutedEventHandler(Launch_USBredirection_On_Group);
                menuitemusbRedirection.Click += new RoutedEventHandler(Launch_USBredirection_On_Group);//Event handler for click on the context menu

                menuitemusbRedirection.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                menuitemusbRedirection.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                img = new Image() { Source = new BitmapImage(new Uri(@"/images/USBRedirection.png", UriKind.Relative)) };
                img.Width = 17;
                img.Height = 16;
                menuitemusbRedirection.Icon = img;
                ListMenu.Add(menuitemusbRedirection);

                // The firmware item sets its header and alignment in one initializer, unlike the
                // two items before it.
                MenuItem menuitemFirmwareUpgrade = new MenuItem() { Header = Global.rmLookup.GetString("MenuItem_FirmwareUpgrade"), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch };
                // Only += is used here; since the item is new, this gives the same single
                // subscription as the -=/+= pairs above.
                menuitemFirmwareUpgrade.Click += new RoutedEventHandler(LaunchFirmwareUpgradeOnGroup);
                menuitemFirmwareUpgrade.Icon = new Image() { Source = new BitmapImage(new Uri(@"/images/FirmwareUpgrade.png", UriKind.Relative)), Width = 17, Height = 16 };
                ListMenu.Add(menuitemFirmwareUpgrade);
            }
            else
            {
                // This branch opens with the same three action items as the dashboard branch, in
                // the same order, so both menus begin identically.
                MenuItem menuitemPowerManagement = new MenuItem();//Class used for creation of menu items
                menuitemPowerManagement.Header = Global.rmLookup.GetString("MenuItem_Power");
                menuitemPowerManagement.Click -= new RoutedEventHandler(LaunchPowerManagementOnGroup);
                menuitemPowerManagement.Click += new RoutedEventHandler(LaunchPowerManagementOnGroup);//Event handler for click on the context menu

                menuitemPowerManagement.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                menuitemPowerManagement.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                Image img;
                img = new Image() { Source = new BitmapImage(new Uri(@"/images/Power-icon.png", UriKind.Relative)) };
                img.Width = 17;
                img.Height = 16;
                menuitemPowerManagement.Icon = img;
                ListMenu.Add(menuitemPowerManagement);


                MenuItem menuitemusbRedirection = new MenuItem();//Class used for creation of menu items
                menuitemusbRedirection.Header = Global.rmLookup.GetString("MenuItem_USBRedirection");
                menuitemusbRedirection.Click -= new RoutedEventHandler(Launch_USBredirection_On_Group);
                menuitemusbRedirection.Click += new RoutedEventHandler(Launch_USBredirection_On_Group);//Event handler for click on the context menu

                menuitemusbRedirection.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                menuitemusbRedirection.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                img = new Image() { Source = new BitmapImage(new Uri(@"/images/USBRedirection.png", UriKind.Relative)) };
                img.Width = 17;
                img.Height = 16;
                menuitemusbRedirection.Icon = img;
                ListMenu.Add(menuitemusbRedirection);

                MenuItem menuitemFirmwareUpgrade = new MenuItem() { Header = Global.rmLookup.GetString("MenuItem_FirmwareUpgrade"), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch };
                menuitemFirmwareUpgrade.Click += new RoutedEventHandler(LaunchFirmwareUpgradeOnGroup);
                menuitemFirmwareUpgrade.Icon = new Image() { Source = new BitmapImage(new Uri(@"/images/FirmwareUpgrade.png", UriKind.Relative)), Width = 17, Height = 16 };
                ListMenu.Add(menuitemFirmwareUpgrade);


                // The separator divides the system actions above from the group editing items
                // below. Only non-dashboard menus have it.
                Separator separator = new Separator();
                ListMenu.Add(separator);

                // The variable name says AddGroup, but the header key is MenuItem_AddSystems and
                // the click opens Launch_AddSystems_To_SelectedGroup.
                MenuItem menuitemAddGroup = new MenuItem();
                menuitemAddGroup.Header = Global.rmLookup.GetString("MenuItem_AddSystems");


                menuitemAddGroup.Click -= new RoutedEventHandler(Launch_AddSystems_To_SelectedGroup);
                menuitemAddGroup.Click += new RoutedEventHandler(Launch_AddSystems_To_SelectedGroup);

                menuitemAddGroup.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                menuitemAddGroup.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                // Laptop.png gives the add-systems item its own icon, while the delete and rename
                // items below share People.png.
                img = new Image() { Source = new BitmapImage(new Uri(@"/images/Laptop.png", UriKind.Relative)) };
                img.Width = 17;
                img.Height = 16;
                menuitemAddGroup.Icon = img;
                ListMenu.Add(menuitemAddGroup);

                // The single-group delete item is offered only outside the dashboard branch, so
                // the dashboard group's menu cannot trigger a delete.
                MenuItem menuitemDeleteGroup = new MenuItem();//Class used for creation of menu items
                menuitemDeleteGroup.Header = Global.rmLookup.GetString("MenuItem_DeleteGroup");
                menuitemDeleteGroup.Click -= new RoutedEventHandler(contextMenuDeleteGroup);
                menuitemDeleteGroup.Click += new RoutedEventHandler(contextMenuDeleteGroup);//Event handler for click on the context menu

                menuitemDeleteGroup.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                menuitemDeleteGroup.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                img = new Image() { Source = new BitmapImage(new Uri(@"/images/People.png", UriKind.Relative)) };
                img.Width = 17;
                img.Height = 16;
                menuitemDeleteGroup.Icon = img;
                ListMenu.Add(menuitemDeleteGroup);

                // Rename is the last entry, so any new group item added after this would appear
                // below it.
                MenuItem menuitemGroupRename = new MenuItem();//Class used for creation of menu items
                menuitemGroupRename.Header = Global.rmLookup.GetString("MenuItem_RenameGroup");
                menuitemGroupRename.Click -= new RoutedEventHandler(contextMenuRenameGroup);
                menuitemGroupRename.Click += new RoutedEventHandler(contextMenuRenameGroup);//Event handler for click on the context menu

                menuitemGroupRename.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                menuitemGroupRename.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                img = new Image() { Source = new BitmapImage(new Uri(@"/images/People.png", UriKind.Relative)) };
                img.Width = 17;
                img.Height = 16;
                menuitemGroupRename.Icon = img;
                ListMenu.Add(menuitemGroupRename);
            }
            // Once ItemsSource is set, WPF makes the Items collection read-only, and adding to
            // contextMenu.Items afterwards would throw InvalidOperationException; later changes
            // have to go into ListMenu before this line.
            contextMenu.ItemsSource = ListMenu;
            return contextMenu;
        }
    }
}
