/*
 * Handles the context-menu and tree and grid mouse actions for groups and systems: deleting and
 * renaming groups, adding systems to groups or removing them, deleting systems, showing a system's
 * authentication settings, and reading domain information and one settings value. Most actions
 * open a dialog first. They then read the session's UniqueID from the awaited
 * Global.SESSIONIDJSON, serialize a request object to JSON and send it with
 * Global.RestRequestAsync. The reply is decoded in two passes: each string field of the outer
 * object is parsed again into its own type, and Global.CheckForHostErrorRest turns a reported
 * error into a HostException. The handlers share selectedTreeItem and treeItemContainer, which the
 * tree mouse handlers set, so a context action works on the group that was last clicked.
 * Afterwards they reload the group list or the group's contents, and the group-info task is kept
 * in context_Menu_Wait.
 */
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Resources;

namespace NORLEVEL
{
    public partial class MainConsole : Window
    {
        /// <summary>
        /// Deletes any number of groups in one pass. The user picks the groups in the
        /// AddTargettoGroup picker, confirms once, and then one delete request is sent per picked
        /// group, in sequence.
        /// </summary>
        private async void contextMenuDeleteMultipleGroups(object sender, RoutedEventArgs e)
        {
            // With no item under computerGroups, even the default group is missing, so nothing can
            // be listed or deleted.
            if (computerGroups.Items.Count < 1)
            {
                MessageBox.Show(this, "Default group not found. Cannot proceed.", Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // A groupHeaders count of exactly one is treated as having no group the user can pick
            // for deletion.
            if (groupHeaders.Count == 1)
            {
                MessageBox.Show(
                        this,
                        Global.rmLookup.GetString("NoGroupsAvailable"),
                        Global.APPNAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information,
                        MessageBoxResult.OK
                        );
                return;
            }
            else
            {
                // Placeholder only; each loop pass overwrites it with the key of the group being
                // deleted.
                int GroupID = -1;
                // The add-to-group picker is reused for deletion, with only its title changed. It
                // starts from the currently selected group and offers the entries of groupHeaders;
                // its selectedGroupIds holds key/value pairs of group id and group name.
                AddTargettoGroup addTargetToGroup = new AddTargettoGroup(treeItemContainer.groupID, groupHeaders);
                addTargetToGroup.Title = " Delete Group(s)";
                addTargetToGroup.Owner = this;
                // ShowDialog returns a nullable bool, and only an explicit false ends the action
                // here.
                if (addTargetToGroup.ShowDialog() == false)
                    return;

                // Cancel is the default button, so pressing Enter does not confirm the deletion.
                MessageBoxResult Form_Result = MessageBox.Show(this, "Are you sure you want to delete group(s). ",
                    "Delete Group",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information,
                    MessageBoxResult.Cancel);
                // Requests are sent only on OK. On Cancel the code still falls through to the tree
                // refresh and the ribbon reset below.
                if (Form_Result.Equals(MessageBoxResult.OK))
                {
                    // Each group gets its own awaited request, so the deletes run one after
                    // another and a failure on one group does not stop the rest.
                    for (int i = 0; i < addTargetToGroup.selectedGroupIds.Count; i++)
                    {
                        GroupID = addTargetToGroup.selectedGroupIds.ElementAt(i).Key;
                        Log.Trace("Delete Multiple Group(s)");
                        string request = null;
                        string command = Command.GROUPCOMMAND;
                        string deleteCommand = Command.DELETEGROUP;

                        Session session = new Session();
                        // The session JSON is read and decoded again on every pass, and only its
                        // UniqueID goes into the request.
                        JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                        JsonSerializable<SerializeGroupActionRequest>.Serialize(new SerializeGroupActionRequest()
                        {
                            group_action =
                                                            {
                                                                GroupAction = Command.DELETEGROUP,
                                                                GroupID = GroupID
                                                            },
                            session =
                                                            {
                                                                UniqueID = session.UniqueID
                                                            }
                        }, ref request);

                        Log.Debug("Sending '" + deleteCommand + "' on groupID: " + GroupID.ToString());

                        string response = await Global.RestRequestAsync(command, request);

                        Log.Debug("'" + deleteCommand + "' completed.");

                        DeserializeRestError deserializedResponse = new DeserializeRestError();
                        // Two-pass decode: the reply is first read into an object whose error
                        // field is still a JSON string, and that string is then parsed into a
                        // WinError.
                        DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                        deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
                        try
                        {
                            // A reported error raises HostException. Only a positive ErrorCode
                            // shows a message box, and either way the loop moves on to the next
                            // group.
                            Global.CheckForHostErrorRest(deserializedResponse.error);
                        }
                        catch (HostException ex)
                        {
                            if (ex.ErrorCode > 0)
                            {
                                MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                        // Reset so that the next Serialize call receives null through the ref
                        // parameter, as the first call did.
                        request = null;
                    }
                }

                // Get groups
                if (computerGroups.IsExpanded)
                {
                    // The group list is rebuilt only while the group node is expanded; a collapsed
                    // node is left alone.
                    await getGroupsAsync(Global.DASH_SYSTEM_GROUPID);
                }

                // The ribbon is set as if the system group were selected, which disables Delete
                // and Rename after the groups are gone.
                Group_Ribbon_MenuItems(Global.DASH_SYSTEM_GROUPID);
            }
        }

        /// <summary>
        /// Re-reads the Tag of the selected tree item and starts reloading that group's contents.
        /// The task is kept in context_Menu_Wait rather than awaited, so the handler returns at
        /// once.
        /// </summary>
        private void contextMenuRefreshGetGroupInfo(object sender, RoutedEventArgs e)
        {
            treeItemContainer = selectedTreeItem.Tag as TreeList;
            context_Menu_Wait = getGroupInfoAsync(treeItemContainer.groupID);
        }

        /// <summary>
        /// Reloads the details of the single row in SelectedItem. With several rows selected, only
        /// that one row is refreshed, and with none nothing happens.
        /// </summary>
        private async void contextMenuRefreshGetTargetInfo(object sender, RoutedEventArgs e)
        {
            if (systemgrid.SelectedItem != null)
            {
                Targets systemGridRow = (Targets)systemgrid.SelectedItem;
                await getTargetInfo(systemGridRow.TargetID);
            }
        }
        /// <summary>
        ///  Method responsible to fetch the selected systemdata grid rows and return list of selected id's
        /// </summary>
        /// <returns>List of selected TargetIds</returns>
        private List<int> GetSystemGrid_SelectedItems()
        {
            List<int> targetIDs = new List<int>();

            // IDs are returned in SelectedItems order, and an empty selection gives an empty list.
            // Every selected row must be a Targets for the cast in the loop header.
            foreach (Targets row in systemgrid.SelectedItems)
            {
                targetIDs.Add(row.TargetID);
            }
            return targetIDs;
        }

        /// <summary>
        ///  Method to add TargetID to one or multiple groups
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void contextMenuAddTargetToGroup(object sender, RoutedEventArgs e)
        {
            // A selected row is required, both for the dialog title and for the list of TargetIDs
            // sent.
            if (systemgrid.SelectedItem == null)
            {
                MessageBox.Show(this, systemGrid_NoSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }
            treeItemContainer = selectedTreeItem.Tag as TreeList;
            Targets systemGridRow = (Targets)systemgrid.SelectedItem;
            Log.Trace("Add target to group");
            // A count of one leaves no destination group to pick.
            if (groupHeaders.Count == 1)
            {
                MessageBox.Show(
                        this,
                        Global.rmLookup.GetString("NoGroupsAvailable"),
                        Global.APPNAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information,
                        MessageBoxResult.OK
                        );
                return;
            }
            // In below scenario showing information that Cannot add systems to All Systems group. "&& because if there is some other group and all system group and try to add 
            //  then dont give this msz since we need to go ahead to add all systems to some other group.
            if (groupHeaders.Count == 2 && !treeItemContainer.groupID.Equals(Global.DASH_SYSTEM_GROUPID))
            {
                MessageBox.Show(
                       this,
                       Global.rmLookup.GetString("SystemAddedAllGroup"),
                       Global.APPNAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information,
                        MessageBoxResult.OK
                        );
                return;
            }

            string successMessage;

            // The picker starts from the selected tree group. The title names only the first
            // selected row's DNSName, even when several rows go into the request.
            AddTargettoGroup addTargetToGroup = new AddTargettoGroup(treeItemContainer.groupID, groupHeaders);
            addTargetToGroup.Title = Global.rmLookup.GetString("AddTargettoGroupWindowAddSystem") + " [" + systemGridRow.DNSName + "] " + Global.rmLookup.GetString("AddTargettoGroupWindowToGroup");

            addTargetToGroup.Owner = this;
            if (addTargetToGroup.ShowDialog() == false)
                return;

            string TargetExistedGroups = string.Empty;
            string TargetAddedtoGroups = string.Empty;

            int TargetExistedGroupCount = 0;
            int TargetAddedtoGroupCount = 0;
            successMessage = string.Empty;
            // The selection is read once, before the loop, and the same full list of TargetIDs is
            // sent to every destination group.
            List<int> total_SelectedTargets = GetSystemGrid_SelectedItems();
            // One request per destination group. A clean reply counts the group as added; any
            // HostException, whatever its code, counts it as a group that already holds the
            // system.
            for (int i = 0; i < addTargetToGroup.selectedGroupIds.Count; i++)
            {
                int destinationGroupID = addTargetToGroup.selectedGroupIds.ElementAt(i).Key;
                string destinationGroupName = addTargetToGroup.selectedGroupIds.ElementAt(i).Value;
                string request = null;
                string command = Command.TARGETCOMMAND;
                string addGroupCommand = Command.ADDTOGROUP;
                SerializeTargetActionRequest targetActionRequest = new SerializeTargetActionRequest();
                Session session = new Session();

                // The session is decoded again on each pass, as in the group deletion loop.
                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                targetActionRequest.session.UniqueID = session.UniqueID;
                targetActionRequest.target_action.TargetAction = Command.ADDTOGROUP;
                targetActionRequest.target_action.TargetID = total_SelectedTargets;
                targetActionRequest.target_action.GroupID = destinationGroupID;
                JsonSerializable<SerializeTargetActionRequest>.Serialize(targetActionRequest, ref request);
                Log.Debug("Sending '" + addGroupCommand + "' on targetID: " + systemGridRow.TargetID + " groupID: " + destinationGroupID + " Total Targets are : " + targetActionRequest.target_action.TargetID.Count);

                string response = await Global.RestRequestAsync(command, request);
                Log.Debug("'" + addGroupCommand + "' completed.");
                DeserializeRestError deserializedResponse = new DeserializeRestError();
                DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializedResponse.error);
                    TargetAddedtoGroupCount = TargetAddedtoGroupCount + 1;
                    // Each name is appended as a space, the name and ", ". For groups A and B this
                    // builds " A,  B, ", and cutting at the last comma later leaves " A,  B".
                    TargetAddedtoGroups = TargetAddedtoGroups + " " + addTargetToGroup.selectedGroupIds.ElementAt(i).Value + ", ";
                }
                catch (HostException)
                {
                    TargetExistedGroupCount = TargetExistedGroupCount + 1;
                    TargetExistedGroups = TargetExistedGroups + " " + addTargetToGroup.selectedGroupIds.ElementAt(i).Value + ", ";
                }
                request = null;
            }
            // When every picked group succeeded, no message is shown. Zero picked groups also
            // gives 0 == 0 and returns silently.
            if (TargetAddedtoGroupCount.Equals(addTargetToGroup.selectedGroupIds.Count))
                return;

            // Non-empty means at least one group succeeded. Because the all-success case has
            // already returned, at least one group also failed here, so TargetExistedGroups holds
            // a comma to cut at.
            if (!TargetAddedtoGroups.Equals(string.Empty))
            {
                int index = TargetAddedtoGroups.LastIndexOf(',');
                TargetAddedtoGroups = TargetAddedtoGroups.Remove(index);

                // More than one group switches the wording to the plural "groups".
                if (TargetAddedtoGroupCount > 1)
                {
                    successMessage = "'" + systemGridRow.DNSName + "' added to groups " + TargetAddedtoGroups + ". ";
                }
                else
                {
                    successMessage = "'" + systemGridRow.DNSName + "' added to group " + TargetAddedtoGroups + ". ";
                }
                // The already-existing part is appended after the success part, so a single
                // message box reports both outcomes.
                int indexE = TargetExistedGroups.LastIndexOf(',');
                TargetExistedGroups = TargetExistedGroups.Remove(indexE);
                if (TargetExistedGroupCount > 1)
                {
                    successMessage = successMessage + "System already exists in groups " + TargetExistedGroups + ".";
                }
                else
                {
                    successMessage = successMessage + "System already exists in group " + TargetExistedGroups + ".";
                }
                MessageBox.Show(
                        this,
                        successMessage,
                        Global.APPNAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                        );
            }
            else
            {
                // In this branch nothing was added. Not every group succeeded and the selection
                // was not empty, so every picked group failed and TargetExistedGroups is
                // non-empty.
                int indexS = TargetExistedGroups.LastIndexOf(',');
                TargetExistedGroups = TargetExistedGroups.Remove(indexS);
                if (TargetExistedGroupCount > 1)
                {
                    successMessage = "'" + systemGridRow.DNSName + "' already exists in groups " + TargetExistedGroups + ".";
                }
                else
                {
                    successMessage = "'" + systemGridRow.DNSName + "' already exists in group " + TargetExistedGroups + ".";
                }

                MessageBox.Show(
                        this,
                        successMessage,
                        Global.APPNAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                        );
            }
        }

        /// <summary>
        /// Deletes the single group under the selected tree item after the Delete_Group dialog.
        /// When selectedTreeItem is null, the dialog gets an empty name and treeItemContainer keeps
        /// the group it last held.
        /// </summary>
        private async void contextMenuDeleteGroup(object sender, RoutedEventArgs e)
        {
            TreeViewItem groupHeader = selectedTreeItem;
            string headerName = string.Empty;
            if (groupHeader != null)
            {
                treeItemContainer = groupHeader.Tag as TreeList;
                headerName = groupHeader.Header.ToString();
            }//end if(groupHeader != null)
            Delete_Group D_group = new Delete_Group(headerName);
            D_group.Owner = this;
            // Only an explicit false result from the dialog ends the action.
            if (D_group.ShowDialog() == false)
                return;

            // The request is sent only when Global.Decision is true once the dialog has closed.
            if (Global.Decision)
            {
                Log.Trace("Delete Group");
                string request = null;
                string command = Command.GROUPCOMMAND;
                string deleteCommand = Command.DELETEGROUP;
                //initialize request JSON
                Session session = new Session();

                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                // The request carries the action name, the id of the group held in
                // treeItemContainer, and the session UniqueID.
                JsonSerializable<SerializeGroupActionRequest>.Serialize(new SerializeGroupActionRequest()
                {
                    group_action =
                        {
                            GroupAction = Command.DELETEGROUP,
                            GroupID = treeItemContainer.groupID
                        },
                    session =
                        {
                            UniqueID = session.UniqueID
                        }
                }, ref request);

                Log.Debug("Sending '" + deleteCommand + "' on groupID: " + treeItemContainer.groupID.ToString());

                string response = await Global.RestRequestAsync(command, request);

                Log.Debug("'" + deleteCommand + "' completed.");

                DeserializeRestError deserializedResponse = new DeserializeRestError();
                DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializedResponse.error);
                }
                catch (HostException ex)
                {
                    if (ex.ErrorCode > 0)
                    {
                        MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                // The list is rebuilt from the system group and the ribbon is reset to it whether
                // or not the host reported an error.
                await getGroupsAsync(Global.DASH_SYSTEM_GROUPID);
                Group_Ribbon_MenuItems(Global.DASH_SYSTEM_GROUPID);
            }
        }

        /// <summary>
        /// Renames the group under the selected tree item to the text the user typed in
        /// Add_RenameGroup. The dialog receives groupHeaders, and its title shows the current
        /// header.
        /// </summary>
        private async void contextMenuRenameGroup(object sender, RoutedEventArgs e)
        {
            TreeViewItem groupHeader = selectedTreeItem as TreeViewItem;
            if (groupHeader != null)
            {
                treeItemContainer = groupHeader.Tag as TreeList;
            }

            Add_RenameGroup add_RenameGroup = new Add_RenameGroup(groupHeaders);
            add_RenameGroup.Title = "Rename Group  - " + groupHeader.Header?.ToString();
            add_RenameGroup.Owner = this;

            // Only a true result sends the rename; false or null leaves the group as it is.
            if (add_RenameGroup.ShowDialog() == true)
            {
                Log.Trace("Rename Group");
                string request = null;
                string command = Command.GROUPCOMMAND;
                string renameCommand = Command.RENAMEGROUP;
                Session session = new Session();

                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                SerializeGroupActionRequest serializedData = new SerializeGroupActionRequest();
                serializedData.group_action.GroupAction = Command.RENAMEGROUP;
                // The new name is read straight from the dialog's text box after the dialog has
                // closed.
                serializedData.group_action.GroupName = add_RenameGroup.newGroupNametextbox.Text;
                serializedData.session.UniqueID = session.UniqueID;
                serializedData.group_action.GroupID = treeItemContainer.groupID;
                JsonSerializable<SerializeGroupActionRequest>.Serialize(serializedData, ref request);

                Log.Debug("Sending '" + renameCommand + "' on groupID: " + treeItemContainer.groupID.ToString() + " to name: " + add_RenameGroup.newGroupNametextbox.Text);
                string response = await Global.RestRequestAsync(command, request);

                Log.Debug("'" + renameCommand + "' completed.");

                DeserializeRestError deserializedResponse = new DeserializeRestError();
                DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializedResponse.error);
                }
                catch (HostException ex)
                {
                    if (ex.ErrorCode > 0)
                    {
                        MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                // The group list is reloaded starting from the renamed group's id rather than the
                // system group.
                await getGroupsAsync(treeItemContainer.groupID);
            }
        }

        /// <summary>
        /// Deletes every selected system in one request and then reloads the current group's
        /// contents.
        /// </summary>
        private async void contextMenuDeleteSystem(object sender, RoutedEventArgs e)
        {
            if (systemgrid.SelectedItem == null)
            {
                MessageBox.Show(this, systemGrid_NoSystems_SelectedMessage, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }
            treeItemContainer = selectedTreeItem.Tag as TreeList;
            Targets systemGridRow = (Targets)systemgrid.SelectedItem;

            // The dialog is given the selection count and the first selected row.
            Delete_Systems D_system = new Delete_Systems(systemgrid.SelectedItems.Count, systemGridRow);
            D_system.Title = " Delete System";
            D_system.Owner = this;
            // The dialog result is not checked here; Global.Decision alone decides whether the
            // delete is sent.
            D_system.ShowDialog();

            if (Global.Decision)
            {
                Log.Trace("Delete target");
                string request = null;
                string command = Command.TARGETCOMMAND;
                string deleteCommand = Command.DELETETARGET;

                SerializeTargetActionRequest targetActionRequest = new SerializeTargetActionRequest();
                Session session = new Session();

                JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                targetActionRequest.session.UniqueID = session.UniqueID;
                targetActionRequest.target_action.TargetAction = Command.DELETETARGET;
                // All selected TargetIDs go into one request, while the log line below names only
                // the first row's id.
                targetActionRequest.target_action.TargetID = GetSystemGrid_SelectedItems();
                JsonSerializable<SerializeTargetActionRequest>.Serialize(targetActionRequest, ref request);
                Log.Debug("Sending '" + deleteCommand + "' on targetID: " + systemGridRow.TargetID);

                string response = await Global.RestRequestAsync(command, request);

                Log.Debug("'" + deleteCommand + "' completed.");

                DeserializeRestError deserializedResponse = new DeserializeRestError();
                DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
                try
                {
                    Global.CheckForHostErrorRest(deserializedResponse.error);
                }
                catch (HostException ex)
                {
                    if (ex.ErrorCode > 0)
                    {
                        MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                // The detail panel is cleared first, so it does not keep showing a deleted system
                // while the group contents reload.
                TargetInfoGrid.Children.Clear();
                treeItemContainer = selectedTreeItem.Tag as TreeList;
                context_Menu_Wait = getGroupInfoAsync(treeItemContainer.groupID);
            }
        }

        /// <summary>
        /// Fetches the settings of the first selected system and shows them in the
        /// AuthenticationInfo dialog.
        /// </summary>
        private async void contextMenuShowAuthenticationInfo(object sender, RoutedEventArgs e)
        {
            Targets systemGridRow = (Targets)systemgrid.SelectedItem;
            AuthenticationInfo authentication_Information = new AuthenticationInfo(systemGridRow.DNSName);
            authentication_Information.Owner = this;

            string request = null;
            string command = Command.GETTARGETSETTINGS;
            Session session = new Session();

            JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
            // Only the TargetID of the row in SelectedItem is sent, together with the session
            // UniqueID.
            JsonSerializable<SerializeTargetSettingsData>.Serialize(new SerializeTargetSettingsData()
            {
                session =
                                    {
                                        UniqueID = session.UniqueID
                                    },
                target_info =
                                    {
                                        TargetID = systemGridRow.TargetID
                                    }
            }, ref request);
            Log.Debug("Sending '" + command + "' on targetID: " + systemGridRow.TargetID);

            string response = await Global.RestRequestAsync(command, request);

            Log.Debug("'" + command + "' completed.");

            DeserializeRestErrorTargetSettings deserializedResponse = new DeserializeRestErrorTargetSettings();
            // Three-pass decode: the outer object keeps error and target_settings as JSON strings,
            // and each is parsed into its own type.
            DeserializeRestErrorTargetSettingsStrings deserializedResponseStrings = (DeserializeRestErrorTargetSettingsStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorTargetSettingsStrings));
            deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
            deserializedResponse.target_settings = (TargetAuthenticationInfo)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.target_settings, typeof(TargetAuthenticationInfo));

            try
            {
                // A positive ErrorCode shows the error message, and then the dialog is still
                // filled from whatever target_settings decoded to.
                Global.CheckForHostErrorRest(deserializedResponse.error);
            }
            catch (HostException ex)
            {
                if (ex.ErrorCode > 0)
                {
                    MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            TargetAuthenticationInfo targetInfo = deserializedResponse.target_settings;
            string schemeString = string.Empty;

            // Looks up a display name for the scheme value. On a miss, TryGetValue sets
            // schemeString to null and the label shows nothing.
            Authentication_Schemes.authenticationScheme_Dictionary.TryGetValue(targetInfo.Scheme, out schemeString);
            // For GSSUSER the looked-up text is replaced by the ActiveDirectory resource string
            // followed by the domain name in brackets. When the domain lookup failed, the brackets
            // hold GetDomainInfo's fallback text.
            if (targetInfo.Scheme.Equals(Authentication.GSSUSER))
            {
                schemeString = Global.rmLookup.GetString("ActiveDirectory");
                ADDomain domainInfo = await GetDomainInfo();
                schemeString = schemeString + " [" + domainInfo.DomainName + "]";
            }

            authentication_Information.authenticationContent_Label.Content = schemeString;
            authentication_Information.usernameContent_Label.Content = targetInfo.Username;
            authentication_Information.portContent_Label.Content = targetInfo.Port;
            authentication_Information.transportContent_Label.Content = targetInfo.Transport;
            authentication_Information.discoveryPortContent_Label.Content = targetInfo.DASHPort;
            authentication_Information.MACAddressContent_Label.Content = targetInfo.MACAddress;

            authentication_Information.ShowDialog();
        }

        /// <summary>
        /// Removes all selected systems from the group under the selected tree item, after the same
        /// Delete_Systems confirmation used for deletion. Without both a tree item and a grid
        /// selection, nothing happens.
        /// </summary>
        private async void contextMenuRemoveFromGroup(object sender, RoutedEventArgs e)
        {
            TreeViewItem groupHeader = selectedTreeItem as TreeViewItem;
            if (groupHeader != null && systemgrid.SelectedItem != null)
            {
                treeItemContainer = groupHeader.Tag as TreeList;
                Targets systemGridRow = (Targets)systemgrid.SelectedItem;
                Delete_Systems D_system = new Delete_Systems(systemgrid.SelectedItems.Count, systemGridRow);
                D_system.Title = " Delete System";
                D_system.Owner = this;
                // The dialog result is ignored; Global.Decision decides whether the removal
                // request is sent.
                D_system.ShowDialog();
                if (Global.Decision)
                {
                    Log.Trace("Remove target");
                    string request = null;
                    string command = Command.TARGETCOMMAND;
                    string removeCommand = Command.REMOVEFROMGROUP;
                    SerializeTargetActionRequest targetActionRequest = new SerializeTargetActionRequest();
                    Session session = new Session();

                    JsonSerializable<Session>.Deserialize(ref session, await Global.SESSIONIDJSON);
                    targetActionRequest.session.UniqueID = session.UniqueID;
                    targetActionRequest.target_action.TargetAction = Command.REMOVEFROMGROUP;
                    // All selected TargetIDs are sent in one request, together with the id of the
                    // tree item's group.
                    targetActionRequest.target_action.TargetID = GetSystemGrid_SelectedItems();
                    targetActionRequest.target_action.GroupID = treeItemContainer.groupID;
                    JsonSerializable<SerializeTargetActionRequest>.Serialize(targetActionRequest, ref request);
                    Log.Debug("Sending '" + removeCommand + "' on targetID: " + systemGridRow.DNSName + " from group: " + treeItemContainer.groupID.ToString());

                    string response = await Global.RestRequestAsync(command, request);

                    Log.Debug("'" + removeCommand + "' completed.");

                    DeserializeRestError deserializedResponse = new DeserializeRestError();
                    DeserializeRestErrorStrings deserializedResponseStrings = (DeserializeRestErrorStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorStrings));
                    deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
                    try
                    {
                        Global.CheckForHostErrorRest(deserializedResponse.error);
                    }
                    catch (HostException ex)
                    {
                        if (ex.ErrorCode > 0)
                        {
                            MessageBox.Show(this, ex.Message, Global.APPNAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    // Only the group's contents are reloaded; the group list itself is left as it
                    // is.
                    context_Menu_Wait = getGroupInfoAsync(treeItemContainer.groupID);
                }
            }
        }

        // Groups actions
        private void systemtree_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is the clicked tree item when the handler is attached to items; any other
            // sender skips to the focus branch below.
            TreeViewItem treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null && treeViewItem != selectedTreeItem)
            {
                // The previous item is cleared first, so only one tree item stays marked as
                // selected.
                selectedTreeItem.IsSelected = false;
            }
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;

                treeItemContainer = treeViewItem.Tag as TreeList;
                // The group is reloaded and the ribbon updated only when the clicked item differs
                // from the current one. This comparison must run before selectedTreeItem is
                // reassigned below.
                if (treeViewItem != selectedTreeItem)
                {
                    context_Menu_Wait = getGroupInfoAsync(treeItemContainer.groupID);
                    Group_Ribbon_MenuItems(treeItemContainer.groupID);
                }
                // Removing and then re-adding the handler keeps exactly one subscription, however
                // often the item is right-clicked. Removing a handler that was never added does
                // nothing.
                treeViewItem.ContextMenuOpening -= new ContextMenuEventHandler(Groups_ContextMenu_Opening);
                treeViewItem.ContextMenuOpening += new ContextMenuEventHandler(Groups_ContextMenu_Opening);
                selectedTreeItem = treeViewItem;
            }
            else
            {
                // A right-click on anything other than a tree item returns focus to the item
                // already selected.
                FocusManager.SetFocusedElement(this, selectedTreeItem as IInputElement);
            }
        }
        /// <summary>
        ///  Below method is set Enable or disable to Delete and Rename ribbon menu.
        /// </summary>
        /// <param name="groupID">Group ID</param>

        private void Group_Ribbon_MenuItems(int groupID)
        {
            // Delete and Rename are disabled for the system group and for id 0. Any other id
            // enables both; for example, id 5 enables them and id 0 disables them.
            if (groupID.Equals(Global.DASH_SYSTEM_GROUPID))
            {
                Delete_Group.IsEnabled = false;
                Rename_Group.IsEnabled = false;
            }
            else
            {
                if (groupID.Equals(0))
                {
                    Delete_Group.IsEnabled = false;
                    Rename_Group.IsEnabled = false;
                }
                else
                {
                    Delete_Group.IsEnabled = true;
                    Rename_Group.IsEnabled = true;
                }
            }// end else
        }// Group_Ribbon_MenuItems

        private void systemtree_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click whose original source is a Grid leaves the selection, the grid and the
            // ribbon untouched.
            var elem = e.OriginalSource as DependencyObject;
            if (elem is System.Windows.Controls.Grid)
            { return; }

            // Unlike the right-click handler, this reads the item from the tree's SelectedItem
            // rather than from the sender.
            TreeViewItem treeViewItem = systemtree.SelectedItem as TreeViewItem;
            if (treeViewItem != null && treeViewItem != selectedTreeItem)
            {
                selectedTreeItem.IsSelected = false;
            }
            if (treeViewItem != null)
            {
                try
                {
                    // The selection is stored before any reload. The group reloads on every left
                    // click, even on the item that was already selected.
                    selectedTreeItem = treeViewItem;
                    treeItemContainer = treeViewItem.Tag as TreeList;
                    int groupID = treeItemContainer.groupID;

                    // Id 0 sends no request: the system grid and the detail panel are emptied and
                    // disabled instead.
                    if (groupID == 0)
                    {
                        systemgrid.ItemsSource = null;
                        systemgrid.IsEnabled = false;
                        TargetInfoGrid.Children.Clear();
                        TargetInfoGrid.IsEnabled = false;
                    }
                    else
                    {
                        context_Menu_Wait = getGroupInfoAsync(groupID);
                    }

                    Group_Ribbon_MenuItems(groupID);
                }
                catch (Exception ex)
                {
                    // Any exception in this block, including a Tag that is not a TreeList, is
                    // written to the log instead of leaving the handler.
                    Log.Trace("Exception: " + ex.Message);
                    Log.Debug(ex.StackTrace);
                }
            }// end if (TreeViewItem != null)
        }// end systemtree_MouseLeftButtonUp


        private void treeviewitem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private bool systemInfoGridRsp()
        {
            return false;
        }

        private void systemgrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the first row once the grid loads, so handlers that read SelectedItem have a
            // row to work on.
            if (systemgrid.Items.Count > 0)
            {
                systemgrid.SelectedItem = systemgrid.Items[0];
            }
        }

        // Handle Window Close Event
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Requests the domain information. The request body is the session JSON itself, with no
        /// wrapper object around it.
        /// </summary>
        private async Task<ADDomain> GetDomainInfo()
        {
            string request = null;
            string command = Command.GETADDOMAIN;

            request = await Global.SESSIONIDJSON;
            Log.Trace("Sending '" + command + "'");
            string response = await Global.RestRequestAsync(command, request);
            Log.Trace("'" + command + "' completed");

            DeserializeRestErrorADDomain deserializedResponse = new DeserializeRestErrorADDomain();
            DeserializeRestErrorADDomainStrings deserializedResponseStrings = (DeserializeRestErrorADDomainStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorADDomainStrings));
            deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
            // The domain object is decoded before the error check, so the catch below can
            // overwrite fields on it.
            deserializedResponse.addomain = (ADDomain)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.addomain, typeof(ADDomain));
            try
            {
                Global.CheckForHostErrorRest(deserializedResponse.error);
            }
            catch (HostException)
            {
                // On a host error the decoded object is changed to report the domain as disabled,
                // with readable fallback text in DomainName, which callers show as the domain
                // name.
                deserializedResponse.addomain.DomainEnabled = false;
                deserializedResponse.addomain.DomainName = "Could not obtain domain information.";
            }
            return deserializedResponse.addomain;
        }

        /// <summary>
        /// Requests the settings value stored under one fixed key and returns it whether or not the
        /// host reported an error.
        /// </summary>
        private async Task<KeyValue> GetSettings()
        {
            string request = null;
            SerializeSettingsRequest serializedData = new SerializeSettingsRequest();
            string command = Command.GETSETTINGS;

            // The session id comes from the SessionID member rather than from awaiting
            // Global.SESSIONIDJSON as the other requests do.
            serializedData.session.UniqueID = SessionID;
            serializedData.key.Key = "AMCConfigured";
            //serialize request object and return a JSON string
            JsonSerializable<SerializeSettingsRequest>.Serialize(serializedData, ref request);
            Log.Trace("Sending '" + command + "'");
            string response = await Global.RestRequestAsync(command, request);
            Log.Trace("'" + command + "' completed");

            DeserializeRestErrorKeyValue deserializedResponse = new DeserializeRestErrorKeyValue();
            DeserializeRestErrorKeyValueStrings deserializedResponseStrings = (DeserializeRestErrorKeyValueStrings)JSONDoubleSerializable.ReadToObject(response, typeof(DeserializeRestErrorKeyValueStrings));
            deserializedResponse.error = (WinError)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.error, typeof(WinError));
            deserializedResponse.value = (KeyValue)JSONDoubleSerializable.ReadToObject(deserializedResponseStrings.value, typeof(KeyValue));
            try
            {
                // An error is only written to the trace log; the caller still receives whatever
                // the value field decoded to.
                Global.CheckForHostErrorRest(deserializedResponse.error);
            }
            catch (HostException ex)
            {
                Log.Trace(ex.Message);
            }
            return deserializedResponse.value;
        }
    } // end of MainConsole

}
