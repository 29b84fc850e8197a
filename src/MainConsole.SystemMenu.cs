/*
 * Builds the right-click menu for a system node in the target tree and handles the Add Group
 * command from that tree. DisplayTargetContextMenu picks one of two fixed item layouts depending
 * on whether the group ID equals Global.DASH_SYSTEM_GROUPID. Each item gets a localized header, a
 * 17 by 16 icon and an existing click handler of this class. contextMenuAddGroup opens a naming
 * dialog, sends an add-group REST request tagged with the current session's unique ID, and shows
 * host errors that carry a positive code. It then refreshes the group tree and the ribbon. Both
 * methods rely on shared window state: the computerGroups tree item, groupHeaders, and the session
 * JSON held in Global.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Media.Animation;



namespace NORLEVEL
{
    /// <summary>
    /// Interaction logic for MainConsole.xaml
    /// </summary>

    using Bitmap = System.Drawing.Bitmap;

    public partial class MainConsole : Window
    {

        #region Group Level Functions

        // Context menu for a target in the Target TreeView
        private System.Windows.Controls.ContextMenu DisplayTargetContextMenu(int groupID)
        {
            // The menu is built from scratch on every call and nothing is cached. Each call
            // therefore yields new items, icons and handler subscriptions that belong only to the
            // returned menu.
            System.Windows.Controls.ContextMenu targetContextMenu = new System.Windows.Controls.ContextMenu();
            // The list is typed as object because it mixes MenuItem and Separator entries. Both
            // are UI elements, so the menu uses them directly as its own item containers, and the
            // list order is the display order.
            List<object> menuItemList = new List<object>();
            // Both layouts hold 15 items and 4 separators. In the Global.DASH_SYSTEM_GROUPID
            // layout, KVM sits right after USB redirection and the group section ends with a
            // delete-system item. Any other group ID places KVM just before Inventory and offers
            // remove-from-group in place of delete-system.
            if (groupID == Global.DASH_SYSTEM_GROUPID)
            {
                // The first item opens power management through LaunchPowerManagementOnTarget. Its
                // header text is fetched from Global.rmLookup by resource key, so changing a key
                // means changing the resource entry too.
                System.Windows.Controls.MenuItem contextmenuPower = new System.Windows.Controls.MenuItem();
                contextmenuPower.Header = Global.rmLookup.GetString("MenuItem_Power");
                // Removing the handler and then adding it leaves exactly one subscription on the
                // item. The same pattern is repeated for every item below.
                contextmenuPower.Click -= LaunchPowerManagementOnTarget;
                contextmenuPower.Click += LaunchPowerManagementOnTarget;
                // Stretch alignment lets the header content fill the item's full width and height
                // instead of shrinking to fit its text.
                contextmenuPower.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuPower.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                // Every item needs its own Image because a WPF element can have only one parent.
                // The powerimg variable is reused below, but a new Image instance is created for
                // each icon.
                System.Windows.Controls.Image powerimg = new System.Windows.Controls.Image();
                // The icon is loaded from a relative path under the images folder. A file renamed
                // there must be renamed here and in the matching line of the other branch.
                powerimg.Source = new BitmapImage(new Uri(@"/images/Power-icon.png", UriKind.Relative));
                // Every icon in this menu is shown at 17 by 16 so the rows line up; change all of
                // them together to keep the column even.
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuPower.Icon = powerimg;
                menuItemList.Add(contextmenuPower);

                // The boot item is wired to the handler named Boot_Ribbon_Click, so this entry and
                // that handler share one code path.
                System.Windows.Controls.MenuItem contextmenuBoot = new System.Windows.Controls.MenuItem();
                contextmenuBoot.Header = Global.rmLookup.GetString("MenuItem_Boot");
                contextmenuBoot.Click -= Boot_Ribbon_Click;
                contextmenuBoot.Click += Boot_Ribbon_Click;
                contextmenuBoot.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuBoot.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Boot.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuBoot.Icon = powerimg;
                menuItemList.Add(contextmenuBoot);

                // The text redirection item calls Text_Redirection_Ribbon_Click and uses the
                // MenuItem_TextRedirection resource key.
                System.Windows.Controls.MenuItem contextmenuTextRedirection = new System.Windows.Controls.MenuItem();
                contextmenuTextRedirection.Header = Global.rmLookup.GetString("MenuItem_TextRedirection");
                contextmenuTextRedirection.Click -= Text_Redirection_Ribbon_Click;
                contextmenuTextRedirection.Click += Text_Redirection_Ribbon_Click;
                contextmenuTextRedirection.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuTextRedirection.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/TextRedirection.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuTextRedirection.Icon = powerimg;
                menuItemList.Add(contextmenuTextRedirection);

                // The USB redirection item calls Launch_USBredirection_On_System and uses the
                // MenuItem_USBRedirection resource key.
                System.Windows.Controls.MenuItem contextmenuUSBRedirection = new System.Windows.Controls.MenuItem();
                contextmenuUSBRedirection.Header = Global.rmLookup.GetString("MenuItem_USBRedirection");
                contextmenuUSBRedirection.Click -= Launch_USBredirection_On_System;
                contextmenuUSBRedirection.Click += Launch_USBredirection_On_System;
                contextmenuUSBRedirection.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuUSBRedirection.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/USBRedirection.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuUSBRedirection.Icon = powerimg;
                menuItemList.Add(contextmenuUSBRedirection);
                
                // In this layout only, KVM comes fifth, directly after USB redirection. The other
                // branch adds it after the second separator.
                System.Windows.Controls.MenuItem contextmenuKVM = new System.Windows.Controls.MenuItem();
                contextmenuKVM.Header = Global.rmLookup.GetString("MenuItem_KVM");
                contextmenuKVM.Click -= ribbon_KVMButton_Click;
                contextmenuKVM.Click += ribbon_KVMButton_Click;
                contextmenuKVM.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuKVM.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/kvm_AMC.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuKVM.Icon = powerimg;
                menuItemList.Add(contextmenuKVM);

                // The header key here is MenuItem_Alerts but the handler is
                // Indication_Ribbon_Click and the icon is Indication.png. Search for both names
                // when tracing this entry.
                System.Windows.Controls.MenuItem contextmenuAlerts = new System.Windows.Controls.MenuItem();
                contextmenuAlerts.Header = Global.rmLookup.GetString("MenuItem_Alerts");
                contextmenuAlerts.Click -= Indication_Ribbon_Click;
                contextmenuAlerts.Click += Indication_Ribbon_Click;
                contextmenuAlerts.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuAlerts.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Indication.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuAlerts.Icon = powerimg;
                menuItemList.Add(contextmenuAlerts);

                // The firmware upgrade item calls LaunchFirmwareUpgradeOnTarget.
                System.Windows.Controls.MenuItem contextmenuFirmwareUpgrades = new System.Windows.Controls.MenuItem();
                contextmenuFirmwareUpgrades.Header = Global.rmLookup.GetString("MenuItem_FirmwareUpgrade");
                contextmenuFirmwareUpgrades.Click -= LaunchFirmwareUpgradeOnTarget;
                contextmenuFirmwareUpgrades.Click += LaunchFirmwareUpgradeOnTarget;
                contextmenuFirmwareUpgrades.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuFirmwareUpgrades.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/FirmwareUpgrade.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuFirmwareUpgrades.Icon = powerimg;
                menuItemList.Add(contextmenuFirmwareUpgrades);

                // The record log item calls RecordLog_Ribbon_Click.
                System.Windows.Controls.MenuItem contextmenuRecordLog = new System.Windows.Controls.MenuItem();
                contextmenuRecordLog.Header = Global.rmLookup.GetString("MenuItem_RecordLog");
                contextmenuRecordLog.Click -= RecordLog_Ribbon_Click;
                contextmenuRecordLog.Click += RecordLog_Ribbon_Click;
                contextmenuRecordLog.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuRecordLog.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/RecordLog.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuRecordLog.Icon = powerimg;
                menuItemList.Add(contextmenuRecordLog);

                // The health item calls SystemHealth_Ribbon_Click and closes the first block of
                // nine entries in this layout.
                System.Windows.Controls.MenuItem contextmenuHealth = new System.Windows.Controls.MenuItem();
                contextmenuHealth.Header = Global.rmLookup.GetString("MenuItem_SystemHealth");
                contextmenuHealth.Click -= SystemHealth_Ribbon_Click;
                contextmenuHealth.Click += SystemHealth_Ribbon_Click;
                contextmenuHealth.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuHealth.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Health.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuHealth.Icon = powerimg;
                menuItemList.Add(contextmenuHealth);

                // This separator ends the first block. A new Separator is created for each gap
                // because the same element instance cannot sit in the menu twice.
                System.Windows.Controls.Separator contextmenuSeparator1 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator1);

                // The header key MenuItem_BootToImage is paired with the handler
                // BootTextImage_Ribbon_Click and the Deploy.png icon; the three names differ from
                // each other.
                System.Windows.Controls.MenuItem contextmenuDeployment = new System.Windows.Controls.MenuItem();
                contextmenuDeployment.Header = Global.rmLookup.GetString("MenuItem_BootToImage");
                contextmenuDeployment.Click -= BootTextImage_Ribbon_Click;
                contextmenuDeployment.Click += BootTextImage_Ribbon_Click;
                contextmenuDeployment.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuDeployment.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Deploy.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuDeployment.Icon = powerimg;
                menuItemList.Add(contextmenuDeployment);

                // The BIOS item calls BootToBIOS_Ribbon_Click and uses the MenuItem_BootToBIOS
                // resource key.
                System.Windows.Controls.MenuItem contextmenuBios = new System.Windows.Controls.MenuItem();
                contextmenuBios.Header = Global.rmLookup.GetString("MenuItem_BootToBIOS");
                contextmenuBios.Click -= BootToBIOS_Ribbon_Click;
                contextmenuBios.Click += BootToBIOS_Ribbon_Click;
                contextmenuBios.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuBios.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Bios.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuBios.Icon = powerimg;
                menuItemList.Add(contextmenuBios);

                // The variable is pointed at a fresh Separator rather than re-adding the earlier
                // one, for the single-parent reason given above.
                contextmenuSeparator1 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator1);

                // The inventory item calls BGInventoryRefresh and sits alone between two
                // separators in this layout.
                System.Windows.Controls.MenuItem contextmenuInventory = new System.Windows.Controls.MenuItem();
                contextmenuInventory.Header = Global.rmLookup.GetString("MenuItem_Inventory");
                contextmenuInventory.Click -= BGInventoryRefresh;
                contextmenuInventory.Click += BGInventoryRefresh;
                contextmenuInventory.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuInventory.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Inventory.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuInventory.Icon = powerimg;
                menuItemList.Add(contextmenuInventory);

                // This separator opens the group-membership block.
                contextmenuSeparator1 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator1);

                // The add-to-group item calls contextMenuAddTargetToGroup and appears in both
                // layouts with the same icon.
                System.Windows.Controls.MenuItem contextmenuAddtoGroup = new System.Windows.Controls.MenuItem();
                contextmenuAddtoGroup.Header = Global.rmLookup.GetString("MenuItem_AddtoGroup");
                contextmenuAddtoGroup.Click -= contextMenuAddTargetToGroup;
                contextmenuAddtoGroup.Click += contextMenuAddTargetToGroup;
                contextmenuAddtoGroup.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuAddtoGroup.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/People.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuAddtoGroup.Icon = powerimg;
                menuItemList.Add(contextmenuAddtoGroup);

                // Only this layout offers delete-system, wired to contextMenuDeleteSystem. It
                // reuses the Laptop.png icon that the other branch gives to remove-from-group.
                System.Windows.Controls.MenuItem contextmenuDeleteSystem = new System.Windows.Controls.MenuItem();
                contextmenuDeleteSystem.Header = Global.rmLookup.GetString("MenuItem_DeleteSystem");
                contextmenuDeleteSystem.Click -= contextMenuDeleteSystem;
                contextmenuDeleteSystem.Click += contextMenuDeleteSystem;
                contextmenuDeleteSystem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuDeleteSystem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Laptop.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuDeleteSystem.Icon = powerimg;
                menuItemList.Add(contextmenuDeleteSystem);

                // This separator puts authentication info last and on its own.
                System.Windows.Controls.Separator contextmenuSeparator3 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator3);

                // Authentication info is the final entry in both layouts and calls
                // contextMenuShowAuthenticationInfo.
                System.Windows.Controls.MenuItem contextmenuAuthenticationInfo = new System.Windows.Controls.MenuItem();
                contextmenuAuthenticationInfo.Header = Global.rmLookup.GetString("MenuItem_AuthenticationInfo");
                contextmenuAuthenticationInfo.Click -= contextMenuShowAuthenticationInfo;
                contextmenuAuthenticationInfo.Click += contextMenuShowAuthenticationInfo;
                contextmenuAuthenticationInfo.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuAuthenticationInfo.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Application.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuAuthenticationInfo.Icon = powerimg;
                menuItemList.Add(contextmenuAuthenticationInfo);
                
            }
            else
            {
                // This branch covers every group ID other than Global.DASH_SYSTEM_GROUPID, and its
                // first four entries match the branch above in order and wiring.
                System.Windows.Controls.MenuItem contextmenuPower = new System.Windows.Controls.MenuItem();
                contextmenuPower.Header = Global.rmLookup.GetString("MenuItem_Power");
                contextmenuPower.Click -= LaunchPowerManagementOnTarget;
                contextmenuPower.Click += LaunchPowerManagementOnTarget;
                contextmenuPower.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuPower.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                System.Windows.Controls.Image powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Power-icon.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuPower.Icon = powerimg;
                menuItemList.Add(contextmenuPower);

                System.Windows.Controls.MenuItem contextmenuBoot = new System.Windows.Controls.MenuItem();
                contextmenuBoot.Header = Global.rmLookup.GetString("MenuItem_Boot");
                contextmenuBoot.Click -= Boot_Ribbon_Click;
                contextmenuBoot.Click += Boot_Ribbon_Click;
                contextmenuBoot.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuBoot.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Boot.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuBoot.Icon = powerimg;
                menuItemList.Add(contextmenuBoot);

                System.Windows.Controls.MenuItem contextmenuTextRedirection = new System.Windows.Controls.MenuItem();
                contextmenuTextRedirection.Header = Global.rmLookup.GetString("MenuItem_TextRedirection");
                contextmenuTextRedirection.Click -= Text_Redirection_Ribbon_Click;
                contextmenuTextRedirection.Click += Text_Redirection_Ribbon_Click;
                contextmenuTextRedirection.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuTextRedirection.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/TextRedirection.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuTextRedirection.Icon = powerimg;
                menuItemList.Add(contextmenuTextRedirection);

                System.Windows.Controls.MenuItem contextmenuUSBRedirection = new System.Windows.Controls.MenuItem();
                contextmenuUSBRedirection.Header = Global.rmLookup.GetString("MenuItem_USBRedirection");
                contextmenuUSBRedirection.Click -= Launch_USBredirection_On_System;
                contextmenuUSBRedirection.Click += Launch_USBredirection_On_System;
                contextmenuUSBRedirection.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuUSBRedirection.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/USBRedirection.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuUSBRedirection.Icon = powerimg;
                menuItemList.Add(contextmenuUSBRedirection);
                
                // With KVM moved further down, alerts follows USB redirection directly in this
                // layout.
                System.Windows.Controls.MenuItem contextmenuAlerts = new System.Windows.Controls.MenuItem();
                contextmenuAlerts.Header = Global.rmLookup.GetString("MenuItem_Alerts");
                contextmenuAlerts.Click -= Indication_Ribbon_Click;
                contextmenuAlerts.Click += Indication_Ribbon_Click;
                contextmenuAlerts.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuAlerts.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Indication.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuAlerts.Icon = powerimg;
                menuItemList.Add(contextmenuAlerts);

                // Firmware upgrade is the sixth entry here, one position earlier than in the other
                // layout, because KVM is not above it.
                System.Windows.Controls.MenuItem contextmenuFirmwareUpgrades = new System.Windows.Controls.MenuItem();
                contextmenuFirmwareUpgrades.Header = Global.rmLookup.GetString("MenuItem_FirmwareUpgrade");
                contextmenuFirmwareUpgrades.Click -= LaunchFirmwareUpgradeOnTarget;
                contextmenuFirmwareUpgrades.Click += LaunchFirmwareUpgradeOnTarget;
                contextmenuFirmwareUpgrades.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuFirmwareUpgrades.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/FirmwareUpgrade.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuFirmwareUpgrades.Icon = powerimg;
                menuItemList.Add(contextmenuFirmwareUpgrades);

                System.Windows.Controls.MenuItem contextmenuRecordLog = new System.Windows.Controls.MenuItem();
                contextmenuRecordLog.Header = Global.rmLookup.GetString("MenuItem_RecordLog");
                contextmenuRecordLog.Click -= RecordLog_Ribbon_Click;
                contextmenuRecordLog.Click += RecordLog_Ribbon_Click;
                contextmenuRecordLog.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuRecordLog.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/RecordLog.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuRecordLog.Icon = powerimg;
                menuItemList.Add(contextmenuRecordLog);

                // Health again closes the first block, which here has eight entries.
                System.Windows.Controls.MenuItem contextmenuHealth = new System.Windows.Controls.MenuItem();
                contextmenuHealth.Header = Global.rmLookup.GetString("MenuItem_SystemHealth");
                contextmenuHealth.Click -= SystemHealth_Ribbon_Click;
                contextmenuHealth.Click += SystemHealth_Ribbon_Click;
                contextmenuHealth.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuHealth.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Health.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuHealth.Icon = powerimg;
                menuItemList.Add(contextmenuHealth);

                // This separator sits between the monitoring block and the boot-target items, as
                // in the other layout.
                System.Windows.Controls.Separator contextmenuSeparator1 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator1);

                // The deploy entry keeps the same key, handler and icon as in the other branch.
                System.Windows.Controls.MenuItem contextmenuDeployment = new System.Windows.Controls.MenuItem();
                contextmenuDeployment.Header = Global.rmLookup.GetString("MenuItem_BootToImage");
                contextmenuDeployment.Click -= BootTextImage_Ribbon_Click;
                contextmenuDeployment.Click += BootTextImage_Ribbon_Click;
                contextmenuDeployment.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuDeployment.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Deploy.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuDeployment.Icon = powerimg;
                menuItemList.Add(contextmenuDeployment);

                System.Windows.Controls.MenuItem contextmenuBios = new System.Windows.Controls.MenuItem();
                contextmenuBios.Header = Global.rmLookup.GetString("MenuItem_BootToBIOS");
                contextmenuBios.Click -= BootToBIOS_Ribbon_Click;
                contextmenuBios.Click += BootToBIOS_Ribbon_Click;
                contextmenuBios.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuBios.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Bios.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuBios.Icon = powerimg;
                menuItemList.Add(contextmenuBios);

                // This is a fresh Separator for the second gap; it is reassigned rather than
                // reused.
                contextmenuSeparator1 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator1);
				
                // In this layout KVM opens the third block and sits just above Inventory.
                System.Windows.Controls.MenuItem contextmenuKVM = new System.Windows.Controls.MenuItem();
                contextmenuKVM.Header = Global.rmLookup.GetString("MenuItem_KVM");
                contextmenuKVM.Click -= ribbon_KVMButton_Click;
                contextmenuKVM.Click += ribbon_KVMButton_Click;
                contextmenuKVM.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuKVM.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/kvm_AMC.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuKVM.Icon = powerimg;
                menuItemList.Add(contextmenuKVM);

                // Inventory shares its block with KVM here instead of standing alone.
                System.Windows.Controls.MenuItem contextmenuInventory = new System.Windows.Controls.MenuItem();
                contextmenuInventory.Header = Global.rmLookup.GetString("MenuItem_Inventory");
                contextmenuInventory.Click -= BGInventoryRefresh;
                contextmenuInventory.Click += BGInventoryRefresh;
                contextmenuInventory.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuInventory.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Inventory.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuInventory.Icon = powerimg;
                menuItemList.Add(contextmenuInventory);

                // This separator opens the group-membership block.
                contextmenuSeparator1 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator1);

                System.Windows.Controls.MenuItem contextmenuAddtoGroup = new System.Windows.Controls.MenuItem();
                contextmenuAddtoGroup.Header = Global.rmLookup.GetString("MenuItem_AddtoGroup");
                contextmenuAddtoGroup.Click -= contextMenuAddTargetToGroup;
                contextmenuAddtoGroup.Click += contextMenuAddTargetToGroup;
                contextmenuAddtoGroup.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuAddtoGroup.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/People.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuAddtoGroup.Icon = powerimg;
                menuItemList.Add(contextmenuAddtoGroup);

                // Remove-from-group, wired to contextMenuRemoveFromGroup, takes the slot that
                // delete-system holds in the other layout. The header key is
                // MenuItem_RemovefromGroup.
                System.Windows.Controls.MenuItem contextmenuDeleteFromGroup = new System.Windows.Controls.MenuItem();
                contextmenuDeleteFromGroup.Header = Global.rmLookup.GetString("MenuItem_RemovefromGroup");
                contextmenuDeleteFromGroup.Click -= contextMenuRemoveFromGroup;
                contextmenuDeleteFromGroup.Click += contextMenuRemoveFromGroup;
                contextmenuDeleteFromGroup.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuDeleteFromGroup.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Laptop.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuDeleteFromGroup.Icon = powerimg;
                menuItemList.Add(contextmenuDeleteFromGroup);

                // This separator sets off the final authentication entry.
                System.Windows.Controls.Separator contextmenuSeparator3 = new System.Windows.Controls.Separator();
                menuItemList.Add(contextmenuSeparator3);

                System.Windows.Controls.MenuItem contextmenuAuthenticationInfo = new System.Windows.Controls.MenuItem();
                contextmenuAuthenticationInfo.Header = Global.rmLookup.GetString("MenuItem_AuthenticationInfo");
                contextmenuAuthenticationInfo.Click -= contextMenuShowAuthenticationInfo;
                contextmenuAuthenticationInfo.Click += contextMenuShowAuthenticationInfo;
                contextmenuAuthenticationInfo.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                contextmenuAuthenticationInfo.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

                powerimg = new System.Windows.Controls.Image();
                powerimg.Source = new BitmapImage(new Uri(@"/images/Application.png", UriKind.Relative));
                powerimg.Width = 17;
                powerimg.Height = 16;
                contextmenuAuthenticationInfo.Icon = powerimg;
                menuItemList.Add(contextmenuAuthenticationInfo);

            }
            

            // ItemsSource is assigned only after the list is complete. A plain List does not
            // report changes, so any entry added after this line would not appear in the menu.
            targetContextMenu.ItemsSource = menuItemList;
            return targetContextMenu;

        }

        // Add Group menu Item in Target TreeView  
        private async void contextMenuAddGroup(object sender, RoutedEventArgs e)
        {
           
            // The guard checks whether the groups tree item has any child items. With none, an
            // error box is shown and the handler returns before the dialog opens. Neither the
            // request nor the refresh at the end runs in that case.
            if (computerGroups.Items.Count < 1)
            {
                System.Windows.MessageBox.Show(this, "Default group not found. Cannot proceed.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The dialog receives groupHeaders. Setting Owner makes it modal to this window and
            // keeps it above the window.
            Add_RenameGroup Add_Group_window = new Add_RenameGroup(groupHeaders);
            Add_Group_window.Owner = this;
            // ShowDialog blocks until the dialog closes and returns a nullable bool. Only true
            // sends the request; false or null skips it but still falls through to the refresh
            // below.
            bool? dialogresult = Add_Group_window.ShowDialog();
            if (dialogresult == true)
            {
                // This trace line and the debug lines below bracket the REST round trip in the
                // log.
                Log.Trace("Add New Group");
                string jsonResponse = null;
                string jsonRequest = null;
                // Every group operation goes through the same command, Command.GROUPCOMMAND. The
                // specific action is carried inside the request body.
                string command = Command.GROUPCOMMAND;
                Session session = new Session();
                // The session is rebuilt from the awaited Global.SESSIONIDJSON on every add. Only
                // its UniqueID is copied into the request.
                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                SerializeGroupActionRequest request = new SerializeGroupActionRequest();
                // Command.ADDGROUP tells the shared group command which operation to run. The new
                // name is read from the dialog's textbox, which stays readable after the dialog
                // has closed.
                request.group_action.GroupAction = Command.ADDGROUP;
                request.group_action.GroupName = Add_Group_window.newGroupNametextbox.Text;
                request.session.UniqueID = session.UniqueID;

                Log.Debug("Sending '" + command + "' for group: " + Add_Group_window.newGroupNametextbox.Text);
                // Serialize writes the JSON text into jsonRequest through the ref parameter, so
                // jsonRequest is null only until this call.
                JsonSerializable<SerializeGroupActionRequest>.Serialize(request, ref jsonRequest);
                // The await yields the UI thread while the request runs. In WPF the rest of the
                // method resumes on the UI thread, so the owned MessageBox below can use this
                // window.
                jsonResponse = await Global.RestRequestAsync(command, jsonRequest);
                Log.Debug("'" + command + "' completed.");
                DeserializeRestError dre = new DeserializeRestError();
                // The response is parsed in two stages. First the outer object is read into
                // DeserializeRestErrorStrings. Its error member is itself JSON text, which the
                // second read turns into a WinError.
                DeserializeRestErrorStrings restErrorStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(jsonResponse, typeof(DeserializeRestErrorStrings));
                dre.error = (WinError)JSONDoubleSerializable.ReadToObject(restErrorStrings.error, typeof(WinError));
                try
                {
                    // CheckForHostErrorRest signals failure by throwing HostException. That is the
                    // only exception type caught here.
                    Global.CheckForHostErrorRest(dre.error);
                }
                catch (HostException hex)
                {
                    // Only a positive ErrorCode produces a message. A HostException with code zero
                    // or below is swallowed silently, and execution continues to the refresh.
                    if (hex.ErrorCode > 0)
                    {
                        System.Windows.MessageBox.Show(this, hex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            
                // This refresh runs whether the dialog was confirmed or cancelled and whether the
                // request succeeded. Despite the indentation, only the await on the next line
                // depends on IsExpanded; the ribbon call always runs.
                if(computerGroups.IsExpanded)
                await getGroupsAsync(Global.DASH_SYSTEM_GROUPID); 
                // The ribbon items are rebuilt for Global.DASH_SYSTEM_GROUPID every time,
                // whichever group was selected before.
                Group_Ribbon_MenuItems(Global.DASH_SYSTEM_GROUPID);
        }
        #endregion
    }
}
