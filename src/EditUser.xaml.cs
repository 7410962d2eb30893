/*
 * Shows which groups of the selected organization a user belongs to and saves membership changes
 * as soon as they are made. On load it fetches all the organization's groups and the user's groups
 * as JSON, adds one combo box item per group, and preselects the user's groups through a single
 * observable collection that is bound as the box's selected items. Only after that does it
 * subscribe to that collection's change events, so each later add or remove in the box calls the
 * matching SQL add or delete for that group, unless demo mode is on.
 */
using Newtonsoft.Json;
using Notification.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace lorvaNia
{
    /// <summary>
    /// Interaction logic for EditUser.xaml
    /// </summary>
    public partial class EditUser : Window
    {
        /// <summary>
        /// Must hold the user before the window loads, because Window_Loaded reads its User and
        /// UserKey.
        /// </summary>
        public OrgUsers orgUsers = new OrgUsers();
        /// <summary>
        /// Bound to cboGroups.SelectedItems, so selection changes in the box show up as this
        /// collection's change events.
        /// </summary>
        private readonly ObservableCollection<object> _selectedGroups = new ObservableCollection<object>();

        public EditUser()
        {
            InitializeComponent();
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                lblUserName.Content = "User Groups for " + orgUsers.User;
                string results = await SQL.GetOrgGroups(Global.selectedOrgID);
                IEnumerable<OrgGroup> orgGroupResults = JsonConvert.DeserializeObject<IEnumerable<OrgGroup>>(results);

                string userResults = await SQL.GetUserOrgGroups(Global.selectedOrgID,orgUsers.UserKey);

                IEnumerable<OrgGroup> userGroupResults = JsonConvert.DeserializeObject<IEnumerable<OrgGroup>>(userResults);

                // An org with no groups gives a null result and an empty list.
                foreach (var item in orgGroupResults ?? new List<OrgGroup>())
                {

                    // Tag holds the group id, which CollectionChangedMethod casts back to int when
                    // saving.
                    var comboBoxItem = new Syncfusion.Windows.Tools.Controls.ComboBoxItemAdv() { Tag = item.Groupid, Content = item.Groupname };
                    cboGroups.Items.Add(comboBoxItem);

                    if(userGroupResults!=null)
                    {
                        foreach (var ug in userGroupResults)
                        {
                            // An item is added once for every matching user group row, so a
                            // duplicate row would add the same item twice.
                            if (ug.Groupid == item.Groupid)
                            {
                                _selectedGroups.Add(comboBoxItem);
                            }
                        }
                    }

                }

                cboGroups.SelectedItems = _selectedGroups;
                // Subscribing after the preload keeps the initial selection from being written
                // back as new memberships.
                _selectedGroups.CollectionChanged += CollectionChangedMethod;
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }
        private async void CollectionChangedMethod(object sender, NotifyCollectionChangedEventArgs e)
        {
            // In demo mode the selection still changes on screen, but nothing is saved.
            if (Global.inDemoMode)
            {
                Global.ToastNotification(Global.AppTitle + " Demo Mode", "You can not add or remove a users from groups in demo mode, these changes will not be saved..", NotificationType.Information);
                return;
            }
            try
            {

                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var t in (e.NewItems))
                    {
                        Syncfusion.Windows.Tools.Controls.ComboBoxItemAdv citem = t as Syncfusion.Windows.Tools.Controls.ComboBoxItemAdv;
                        // Groups are saved one at a time; a failure skips the rest of the batch
                        // and shows the error.
                        await SQL.AddUserGroup(orgUsers.UserKey, (int)citem.Tag);
                    }
                }


                // Actions other than Add and Remove, such as Reset, save nothing.
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var t in (e.OldItems))
                    {
                        Syncfusion.Windows.Tools.Controls.ComboBoxItemAdv citem = t as Syncfusion.Windows.Tools.Controls.ComboBoxItemAdv;
                        await SQL.DeleteUserGroup(orgUsers.UserKey, (int)citem.Tag);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);

            }
        }

    }
}
