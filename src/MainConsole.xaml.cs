/*
 * Colors the main console window with the system glass brush, fills its captions from localized
 * resources, and opens a session with the backend service. ApplyingAccentcolors paints the parts
 * of the ribbon's vector icons, then hands off to ApplycoloronLabels for text and grid headers,
 * and finally records the color in two string fields. heloAMCAsync sends a host-connect request
 * and reads a reply whose error and session parts are each nested JSON strings. It stores the
 * session ID and the AMCConfigured flag, and After_Window_Loaded waits on the loadComplete task
 * before reading that flag to decide whether to offer the Settings dialog. Any failure in the
 * connect path logs the exception and asks the application to shut down with exit code -1.
 */
namespace NORLEVEL
{
#region  NameSpaces.

using NORLEVEL.Properties;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Controls.Ribbon;

#endregion

#region MainConsole

/// <summary>
/// Provide the main functionality of AMC.
/// </summary>
public partial class MainConsole : Window
    {
        #region Methods

        #region Defaults

        /// <summary>
        /// Apply accent color based on using OS theme.
        /// </summary>
        private void ApplyingAccentcolors()
        {
            // Global.Applyingthemes runs before any brush is assigned. Each assignment below reads
            // SystemParameters.WindowGlassBrush itself rather than going through one local
            // variable.
            Global.Applyingthemes();

            // The parts below are named drawing elements of the ribbon icons, grouped by icon,
            // with names ending in geometry or pen. All of them get the same system brush, so
            // every icon follows one color. A new icon part must be added to this list, or it
            // keeps whatever color it was given elsewhere.
            discoverytop.Brush=SystemParameters.WindowGlassBrush;
            discoverymiddle.Brush = SystemParameters.WindowGlassBrush;
            discoverybottom.Brush = SystemParameters.WindowGlassBrush;
            discoverystand1.Brush = SystemParameters.WindowGlassBrush;
            Discoverygrometry1.Brush = SystemParameters.WindowGlassBrush;
            Discoverygrometry2.Brush = SystemParameters.WindowGlassBrush;
            Discoverygrometry3.Brush = SystemParameters.WindowGlassBrush;
            Discoverygrometry4.Brush = SystemParameters.WindowGlassBrush;
            Discoverypen2.Brush = SystemParameters.WindowGlassBrush;
            Discoverypen3.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry1.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry2.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry3.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry4.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry5.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry6.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry7.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry8.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry9.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry10.Brush = SystemParameters.WindowGlassBrush;
            Bootgeometry11.Brush = SystemParameters.WindowGlassBrush;
            Bootpen1.Brush = SystemParameters.WindowGlassBrush;
            Bootpen2.Brush = SystemParameters.WindowGlassBrush;
            Bootpen3.Brush = SystemParameters.WindowGlassBrush;
            Bootpen4.Brush = SystemParameters.WindowGlassBrush;
            Bootpen5.Brush = SystemParameters.WindowGlassBrush;
            Bootpen6.Brush = SystemParameters.WindowGlassBrush;
            Bootpen7.Brush = SystemParameters.WindowGlassBrush;
            Bootpen8.Brush = SystemParameters.WindowGlassBrush;
            Bootpen9.Brush = SystemParameters.WindowGlassBrush;
            Bootpen10.Brush = SystemParameters.WindowGlassBrush;
            Bootpen11.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry1.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry2.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry3.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry4.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry5.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry6.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry7.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry8.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry9.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry10.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry11.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry12.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry13.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry14.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry15.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry16.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry17.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry18.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry19.Brush = SystemParameters.WindowGlassBrush;
            Systemgeometry20.Brush = SystemParameters.WindowGlassBrush;
            Systempen1.Brush = SystemParameters.WindowGlassBrush;
            Systempen2.Brush = SystemParameters.WindowGlassBrush;
            Systempen3.Brush = SystemParameters.WindowGlassBrush;
            Systempen4.Brush = SystemParameters.WindowGlassBrush;
            Systempen5.Brush = SystemParameters.WindowGlassBrush;
            Systempen6.Brush = SystemParameters.WindowGlassBrush;
            Systempen7.Brush = SystemParameters.WindowGlassBrush;
            Systempen8.Brush = SystemParameters.WindowGlassBrush;
            Systempen9.Brush = SystemParameters.WindowGlassBrush;
            Systempen10.Brush = SystemParameters.WindowGlassBrush;
            Systempen11.Brush = SystemParameters.WindowGlassBrush;
            Systempen12.Brush = SystemParameters.WindowGlassBrush;
            Systempen13.Brush = SystemParameters.WindowGlassBrush;
            Powergeometry1.Brush = SystemParameters.WindowGlassBrush;
            Powerpen1.Brush = SystemParameters.WindowGlassBrush;
            Powerpen2.Brush = SystemParameters.WindowGlassBrush;
            Helpgeometry.Brush = SystemParameters.WindowGlassBrush;
            Settingspen1.Brush = SystemParameters.WindowGlassBrush;
            Settingspen2.Brush = SystemParameters.WindowGlassBrush;
            Settingspen3.Brush = SystemParameters.WindowGlassBrush;
            Settingspen4.Brush = SystemParameters.WindowGlassBrush;
            Settingsgeometry1.Brush = SystemParameters.WindowGlassBrush;
            Textredirectiongeometry1.Brush = SystemParameters.WindowGlassBrush;
            Textredirectionpen1.Brush = SystemParameters.WindowGlassBrush;
            Textredirectionpen2.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry1.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry2.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry3.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry4.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry5.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry6.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry7.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry8.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry9.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry10.Brush = SystemParameters.WindowGlassBrush;
            USBredirectiongeometry11.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen1.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen2.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen3.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen4.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen5.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen6.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen7.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen8.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen9.Brush = SystemParameters.WindowGlassBrush;
            USBredirectionpen10.Brush = SystemParameters.WindowGlassBrush;
            KVMpen1.Brush = SystemParameters.WindowGlassBrush;
            KVMpen2.Brush = SystemParameters.WindowGlassBrush;
            KVMpen3.Brush = SystemParameters.WindowGlassBrush;
            KVMpen4.Brush = SystemParameters.WindowGlassBrush;
            BoottoTextpen1.Brush = SystemParameters.WindowGlassBrush;
            BoottoTextpen2.Brush = SystemParameters.WindowGlassBrush;
            BoottoTextpen3.Brush = SystemParameters.WindowGlassBrush;
            BoottoTextpen4.Brush = SystemParameters.WindowGlassBrush;
            BoottoTextpen5.Brush = SystemParameters.WindowGlassBrush;
            BoottoTextgeometry1.Brush = SystemParameters.WindowGlassBrush;
            BoottoTextgeometry2.Brush = SystemParameters.WindowGlassBrush;
            Alertgeometry1.Brush = SystemParameters.WindowGlassBrush;
            Alertpen1.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradegeometry1.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen1.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen1.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen2.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen3.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen4.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen5.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen6.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen15.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen8.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen9.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen10.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen11.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen12.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen13.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen16.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen17.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen18.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen19.Brush = SystemParameters.WindowGlassBrush;
            Firmwareupgradepen20.Brush = SystemParameters.WindowGlassBrush;
            Logentrygeometry1.Brush = SystemParameters.WindowGlassBrush;
            Logentrygeometry2.Brush = SystemParameters.WindowGlassBrush;
            Logentrygeometry3.Brush = SystemParameters.WindowGlassBrush;
            Logentrygeometry4.Brush = SystemParameters.WindowGlassBrush;
            Logentrygeometry5.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen1.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen2.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen3.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen4.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen5.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen6.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen7.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen8.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen9.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen10.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen11.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen12.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen13.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen14.Brush = SystemParameters.WindowGlassBrush;
            Logentrypen15.Brush = SystemParameters.WindowGlassBrush;
            // This element takes its color through ForegroundBrush instead of Brush because of its
            // element type. It is the only part in this list colored that way.
            Boottobiosgeometry3.ForegroundBrush=SystemParameters.WindowGlassBrush;
            Boottobiosgeometry1.Brush = SystemParameters.WindowGlassBrush;
            Boottobiosgeometry2.Brush = SystemParameters.WindowGlassBrush;
            Boottobiospen1.Brush = SystemParameters.WindowGlassBrush;
            Boottobiospen2.Brush = SystemParameters.WindowGlassBrush;
            Boottobiospen3.Brush = SystemParameters.WindowGlassBrush;
            Boottobiospen4.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccessgeometry1.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccessgeometry2.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccessgeometry3.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccessgeometry4.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccessgeometry5.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccessgeometry6.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccesspen1.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccesspen2.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccesspen3.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccesspen4.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccesspen5.Brush = SystemParameters.WindowGlassBrush;
            Remoteaccesspen6.Brush = SystemParameters.WindowGlassBrush;
            Refreshpen1.Brush = SystemParameters.WindowGlassBrush;
            Refreshpen2.Brush = SystemParameters.WindowGlassBrush;
            Refreshpen3.Brush = SystemParameters.WindowGlassBrush;
            Refreshpen4.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry1.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry2.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry3.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry4.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry5.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry6.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry7.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry8.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry9.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry10.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry11.Brush = SystemParameters.WindowGlassBrush;
            Groupgeometry12.Brush = SystemParameters.WindowGlassBrush;
            Grouppen1.Brush = SystemParameters.WindowGlassBrush;
            Grouppen2.Brush = SystemParameters.WindowGlassBrush;
            Grouppen3.Brush = SystemParameters.WindowGlassBrush;
            Grouppen4.Brush = SystemParameters.WindowGlassBrush;
            Grouppen5.Brush = SystemParameters.WindowGlassBrush;
            Grouppen6.Brush = SystemParameters.WindowGlassBrush;
            Grouppen7.Brush = SystemParameters.WindowGlassBrush;
            Grouppen8.Brush = SystemParameters.WindowGlassBrush;
            Grouppen9.Brush = SystemParameters.WindowGlassBrush;
            Grouppen10.Brush = SystemParameters.WindowGlassBrush;
            Grouppen11.Brush = SystemParameters.WindowGlassBrush;
            Grouppen12.Brush = SystemParameters.WindowGlassBrush;
            Grouppen13.Brush = SystemParameters.WindowGlassBrush;
            healthtop.Brush = SystemParameters.WindowGlassBrush;
            healthmiddle.Brush = SystemParameters.WindowGlassBrush;
            healthbottom.Brush = SystemParameters.WindowGlassBrush;
            healthstand.Brush = SystemParameters.WindowGlassBrush;
            healthstandbottom.Brush = SystemParameters.WindowGlassBrush;
            healthbottom1.Brush = SystemParameters.WindowGlassBrush;
            healthbottom2.Brush = SystemParameters.WindowGlassBrush;
            // Text and header colors are applied after the icons, so a single call to this method
            // recolors both.
            ApplycoloronLabels();
            // The cast to SolidColorBrush requires the system glass brush to be a solid color. Any
            // other brush type throws InvalidCastException here, after all icon parts have already
            // been recolored. The stored text is the prefix plus the color in #AARRGGBB form; for
            // example, an opaque blue gives "SystemParameters.WindowGlassBrush #FF0078D7".
            appliedColor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
            // straccentcolor receives exactly the same string as appliedColor, so readers of
            // either field see the same value.
            straccentcolor = "SystemParameters.WindowGlassBrush " + ((SolidColorBrush)SystemParameters.WindowGlassBrush).Color.ToString();
        }

        /// <summary>
        /// Apply Accent color for labels.
        /// </summary>
        private void ApplycoloronLabels()
        {
            // Datagrid header style
            Style grdViewColumnHeaderStyle = new Style();
            // One Style object is built and shared by all seven column headers, so changing its
            // setters changes every column at once. TargetType must be GridViewColumnHeader, the
            // container a GridViewColumn header is wrapped in; otherwise, applying it as
            // HeaderContainerStyle fails.
            grdViewColumnHeaderStyle.TargetType = typeof(GridViewColumnHeader);
            // Foreground comes from the system glass brush, as it does for the icons. FontWeight
            // is fixed at bold and does not follow the theme.
            grdViewColumnHeaderStyle.Setters.Add(new Setter() { Property = Control.ForegroundProperty, Value = SystemParameters.WindowGlassBrush });
            grdViewColumnHeaderStyle.Setters.Add(new Setter() { Property = Control.FontWeightProperty, Value = FontWeights.Bold });

            // Apply style to datagrid header
            InventoryHeader.Foreground = SystemParameters.WindowGlassBrush;
            // HeaderContainerStyle styles the header container rather than the header content, so
            // these setters reach the container's own Foreground and FontWeight.
            this.systemGrid_Name.HeaderContainerStyle = grdViewColumnHeaderStyle;
            this.systemGrid_IPAddress.HeaderContainerStyle = grdViewColumnHeaderStyle;
            this.systemGrid_PowerStatus.HeaderContainerStyle = grdViewColumnHeaderStyle;
            this.systemGrid_OperatingSystem.HeaderContainerStyle = grdViewColumnHeaderStyle;
            this.systemGrid_Memory.HeaderContainerStyle = grdViewColumnHeaderStyle;
            this.systemGrid_Processor.HeaderContainerStyle = grdViewColumnHeaderStyle;
            this.systemGrid_Chassis.HeaderContainerStyle = grdViewColumnHeaderStyle;
            // Ribbon foreground
            this.AMC_Ribbon.Foreground = SystemParameters.WindowGlassBrush;
            // Ribbon top custom panel
            this.ribbon_DiscoverLabel.Foreground = SystemParameters.WindowGlassBrush;
            // These top-panel labels and text blocks are the same controls that getResourceStrings
            // fills with text, so a control added to one list usually belongs in the other as
            // well.
            this.datetime_label.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_PowerLabel.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_BootLabel.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_RedirectionLabel.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_AlertsLabel.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_BootTextImageTextBlock.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_BootToBIOSTextBlock.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_LogEntryTextBlock.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_RemoteAccessTextBlock.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_FirmwareUpgradeTextBlock.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_HealthLabel.Foreground = SystemParameters.WindowGlassBrush;
            this.ribbon_ConfigurationLabel.Foreground = SystemParameters.WindowGlassBrush;
            // Ribbon tab headers
            this.Home_RibbonTab.Foreground = SystemParameters.WindowGlassBrush;
            // RefreshRibbon_Label, severity_label and source_Label sit in this group even though
            // they are not tab headers.
            this.Configuration_RibbonTab.Foreground = SystemParameters.WindowGlassBrush;
            this.RefreshRibbon_Label.Foreground = SystemParameters.WindowGlassBrush;
            this.severity_label.Foreground = SystemParameters.WindowGlassBrush;
            this.source_Label.Foreground = SystemParameters.WindowGlassBrush;
            // The menu label is also loaded here, from the same resource key that
            // getResourceStrings uses. Both calls therefore assign the same lookup result, and
            // whichever runs last sets the final value.
            this.SystemRibbon_Menu.Label = Global.rmLookup.GetString("SystemRibbon_Menu");
            this.GroupRibbon_Menu.Foreground = SystemParameters.WindowGlassBrush;
            this.SystemRibbon_Menu.Foreground = SystemParameters.WindowGlassBrush;
            // Fly out menu text
            this.Add_Group.Foreground = SystemParameters.WindowGlassBrush;
            // These are the group and system menu entries. DeleteSystem and DeleteSystems are
            // separate controls, and each needs its own color.
            this.Delete_Group.Foreground = SystemParameters.WindowGlassBrush;
            this.Rename_Group.Foreground = SystemParameters.WindowGlassBrush;
            this.AddtoGroup.Foreground = SystemParameters.WindowGlassBrush;
            this.DeleteSystem.Foreground = SystemParameters.WindowGlassBrush;
            this.DeleteSystems.Foreground = SystemParameters.WindowGlassBrush;
            this.RemovefromGroup.Foreground = SystemParameters.WindowGlassBrush;
            //Secondary Log Panel
            this.Description_label.Foreground = SystemParameters.WindowGlassBrush;
        }

        /// <summary>
        /// Load localized ressource strings.
        /// </summary>
        private void getResourceStrings()
        {
            // Labels get their text through Content, text blocks through Text, and tabs through
            // Header. Each resource key goes to Global.rmLookup.GetString, and the result is
            // assigned as is.
            ribbon_DiscoverLabel.Content = Global.rmLookup.GetString("ribbon_DiscoverLabel");
            datetime_label.Content = Global.rmLookup.GetString("datetime_label");
            ribbon_PowerLabel.Content = Global.rmLookup.GetString("ribbon_PowerLabel");
            ribbon_BootLabel.Content = Global.rmLookup.GetString("ribbon_BootLabel");
            ribbon_RedirectionLabel.Content = Global.rmLookup.GetString("ribbon_RedirectionLabel");
            ribbon_AlertsLabel.Content = Global.rmLookup.GetString("ribbon_AlertsLabel");
            ribbon_BootTextImageTextBlock.Text = Global.rmLookup.GetString("ribbon_BootTextImageTextBlock");
            ribbon_BootToBIOSTextBlock.Text = Global.rmLookup.GetString("ribbon_BootToBIOSTextBlock");
            // Resource keys do not always match control names. This text block reads
            // "ribbon_RecordLogTextBlock", the configuration label reads "ribbon_SettingsLabel",
            // the refresh label reads "Refresh", and the description label reads
            // "StatusMsgGrid_Description_Header". Renaming a control therefore does not rename its
            // key, and the key string must match the resource entry exactly.
            ribbon_LogEntryTextBlock.Text = Global.rmLookup.GetString("ribbon_RecordLogTextBlock");
            ribbon_RemoteAccessTextBlock.Text = Global.rmLookup.GetString("ribbon_RemoteAccessTextBlock");
            ribbon_FirmwareUpgradeTextBlock.Text = Global.rmLookup.GetString("ribbon_FirmwareUpgradeTextBlock");
            ribbon_HealthLabel.Content = Global.rmLookup.GetString("ribbon_HealthLabel");
            ribbon_ConfigurationLabel.Content = Global.rmLookup.GetString("ribbon_SettingsLabel");
            Home_RibbonTab.Header = Global.rmLookup.GetString("Home_RibbonTab");
            Configuration_RibbonTab.Header = Global.rmLookup.GetString("Configuration_RibbonTab");
            RefreshRibbon_Label.Content = Global.rmLookup.GetString("Refresh");
            SystemRibbon_Menu.Label = Global.rmLookup.GetString("SystemRibbon_Menu");
            GroupRibbon_Menu.Label = Global.rmLookup.GetString("GroupRibbon_Menu");

            // The messages for no group selected, several systems selected, no system selected and
            // no systems available are stored in fields rather than placed on a control.
            systemTree_NoGroups_SelectedMessage = Global.rmLookup.GetString("SystemTree_NoGroups_Selected");
            systemGrid_IPAddress.Header = Global.rmLookup.GetString("systemGrid_IPAddress_Header");
            systemGrid_Memory.Header = Global.rmLookup.GetString("systemGrid_Memory_Header");
            systemGrid_Name.Header = Global.rmLookup.GetString("systemGrid_Name_Header");
            systemGrid_OperatingSystem.Header = Global.rmLookup.GetString("systemGrid_OperatingSystem_Header");
            systemGrid_PowerStatus.Header = Global.rmLookup.GetString("systemGrid_PowerStatus_Header");
            systemGrid_Chassis.Header = Global.rmLookup.GetString("systemGrid_Chassis_Header");
            systemGrid_Processor.Header = Global.rmLookup.GetString("systemGrid_Processor_Header");
            systemGrid_MultipleSystems_SelectedMessage = Global.rmLookup.GetString("SystemGrid_MultpleSystems_Selected");
            systemGrid_NoSystems_SelectedMessage = Global.rmLookup.GetString("SystemGrid_NoSystems_Selected");
            Description_label.Content = Global.rmLookup.GetString("StatusMsgGrid_Description_Header");
            systemGrid_NoSystems_AvailableMessage = Global.rmLookup.GetString("SystemGrid_NoSystems_Available");
        }

        /// <summary>
        /// Wait for loadComplete to return and shows waning dialog as is not configured.
        /// </summary>
        private async void After_Window_Loaded()
        {
            // Because the method is async void, its caller does not wait for it. An exception
            // raised after the await goes to the dispatcher rather than back to the caller.
            Log.Debug("Check if all settings are saved before.");
            // Awaiting loadComplete hands control back to the caller; the rest of the method
            // resumes on the captured context once that task finishes, so the prompt cannot appear
            // before loading is done. If the task faults, its exception is rethrown here and the
            // prompt is skipped.
            await this.loadComplete; // This will hold up the result till all controls loads.

            // AMCConfigured is set from the service reply in heloAMCAsync. If that assignment has
            // not run by the time loadComplete finishes, this check sees the field's earlier
            // value.
            if (!AMCConfigured)
            {
                Log.Trace("Settings are not saved before.");
                // The box is owned by this window and offers OK and Cancel, with OK as the
                // default. Only OK opens Settings; Cancel, or closing the box, ends the method
                // with no further prompt.
                if (MessageBox.Show(this, "AMC is not configured. Configure now?", Global.APPNAME, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    Settings newSettings = new Settings
                    {
                        Owner = this
                    };
                    // ShowDialog blocks this method until the Settings window closes. Its result
                    // is not read, and AMCConfigured is not checked again afterwards.
                    newSettings.ShowDialog();
                }
            }
            else
            {
                Log.Debug("Settings are saved before.");
            }
        }

        /// <summary>
        /// Register the client to AMC service backend.
        /// </summary>
        /// <returns>It returns a string indicating registration has been complete or not.</returns>
        private async Task<string> heloAMCAsync()
        {
            // This starts empty and is replaced only after the session reply parses and passes the
            // error check. Every failure path therefore stores and returns an empty string.
            string sessionIDJSON = string.Empty;
            try
            {
                // Passing Session, Command info to AMC service
                string jsonSession = null;
                string command = Command.HOSTCONNECT;
                Session session = new Session()
                {
                    ApplicationString = Global.APPLICATIONSTRING,
                    Hostname = Dns.GetHostName().ToString(),
                    IPAddress = Dns.GetHostAddresses(Dns.GetHostName()).OrderBy(address => address.AddressFamily != AddressFamily.InterNetwork).First().ToString(),
                    UniqueID = string.Empty,
                    Username = WindowsIdentity.GetCurrent().Name.ToString()
                };
                session.Username = System.Web.HttpUtility.UrlEncode(session.Username);
                // Serialize writes the JSON through the ref parameter, replacing the null that
                // jsonSession starts with before the request is sent.
                JsonSerializable<Session>.Serialize(session, ref jsonSession);

                // Register(Helo) to AMC service and get a sessionID.
                Log.Debug("Sending '" + command + "'.");
                // RestRequestAsync sends the HOSTCONNECT command with the session JSON and returns
                // the reply body as a string, which the lines below parse.
                string responseStr = await Global.RestRequestAsync(command, jsonSession);
                Log.Debug("'" + command + "' completed.");

                // sessionResponse is only a holder. Its session is set to an empty Session so it
                // is non-null during the error check, and it is replaced only after that check
                // passes.
                DeserializeRestErrorSession sessionResponse = new DeserializeRestErrorSession();

                // The reply is double-encoded: the outer object carries error and session as JSON
                // strings. Each one therefore needs a second ReadToObject call into its own type.
                DeserializeRestErrorSessionStrings rcvobj = (DeserializeRestErrorSessionStrings)JSONDoubleSerializable.ReadToObject(responseStr, typeof(DeserializeRestErrorSessionStrings));
                sessionResponse.session = new Session();
                sessionResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(rcvobj.error, typeof(WinError));

                try
                {
                    // CheckForHostErrorRest throws HostException when the reply's error reports a
                    // failure. An exception of any other type skips the message box and goes
                    // straight to the outer handler.
                    Global.CheckForHostErrorRest(sessionResponse.error);
                }
                catch (HostException ex)
                {
                    // The user sees the service error message here. The exception is then rethrown
                    // so the outer handler logs it and shuts down, and the session part of the
                    // reply is never read in this case.
                    Log.Debug(ex.Message);
                    string messageStr = Global.rmLookup.GetString("AMCServiceErrorMessage");
                    MessageBox.Show(this, messageStr, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    throw;
                }
                // This line is reached only after the error check passes. Parsing the session
                // string gives the UniqueID and the AMCConfigured value read below.
                sessionResponse.session = (Session)JSONDoubleSerializable.ReadToObject(rcvobj.session, typeof(Session));

                // The bare ID goes to SessionID. A SessionUniqueID wrapping the same ID is
                // serialized to JSON for Global.sessionID, so the two fields hold one ID in two
                // forms.
                SessionUniqueID sessionId = new SessionUniqueID();
                // Unique ID is a string and used to restore info into Global while multiwindow is enabled.
                SessionID = sessionResponse.session.UniqueID;

                sessionId.UniqueID = sessionResponse.session.UniqueID;
                // This is the flag that After_Window_Loaded reads to decide whether to offer the
                // Settings dialog.
                AMCConfigured = sessionResponse.session.AMCConfigured;
                Log.Trace("Session id is  " + sessionId.UniqueID);

                // Serializing the SessionUniqueID Object to JSON format.
                JsonSerializable<SessionUniqueID>.Serialize(sessionId, ref sessionIDJSON);
            }
            catch (Exception ex)
            {
                // Every failure in the block ends here, from the DNS lookup and the request
                // through parsing to a rethrown HostException.
                Log.exception(ex);
                // Shutdown with exit code -1 does not stop this method. Execution continues past
                // the catch, so Global.sessionID is still assigned and the method returns with
                // sessionIDJSON still empty.
                Application.Current.Shutdown(-1);
            }
            // Global.sessionID holds the serialized SessionUniqueID JSON, not the bare ID. After a
            // failure, it is set to the empty string.
            Global.sessionID = sessionIDJSON;

            // Callers can detect failure by an empty result, since a successful path always
            // returns the serialized JSON.
            return sessionIDJSON;
        }

#endregion

#endregion
    }
    #endregion
}
