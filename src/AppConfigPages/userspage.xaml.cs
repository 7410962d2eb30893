/*
 * Shows an organisation's users in a grid and lets the operator add, edit and remove users or
 * switch their admin rights. On load it finds the hosting AppConfigure window and fills the grid
 * through GetUsers, which deserializes the JSON that SQL.GetOrgUsers returns for
 * Global.selectedOrgID. The add, edit, remove and admin handlers change data through SQL calls,
 * RemoveUser, AdminUser or the EditUser dialog, then call GetUsers again so the grid shows the
 * stored state. RemoveUser and AdminUser check admin status, the operator's own account and demo
 * mode before writing anything, and failures are shown through Global.ShowErrorMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Notification.Wpf;
using Syncfusion.UI.Xaml.Grid;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;

namespace lorvaNia.AppConfigPages
{
    /// <summary>
    /// Interaction logic for UsersPage.xaml
    /// </summary>
    public partial class UsersPage : UserControl
    {
        /// <summary>
        /// Set only in UserControl_Loaded; the as-cast leaves it null when the hosting window is
        /// not an AppConfigure, and BtnClose_Click calls Close on it.
        /// </summary>
        private AppConfigure myWindow;

        public UsersPage()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                myWindow = Window.GetWindow(this) as AppConfigure;

                await GetUsers();
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async Task GetUsers()
        {
            try
            {
                // Replaces the whole ItemsSource with a fresh list from the database rather than
                // editing rows in place, so every reload reflects the server's current user set.
                var newUsers = JsonConvert.DeserializeObject<IEnumerable<OrgUsers>>(await SQL.GetOrgUsers(Global.selectedOrgID));

                dataGrid.ItemsSource = newUsers;
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            myWindow.Close();
        }

        private async void BtnRemoveUsers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Counts the rows the operator has selected in the grid; zero stops here with a
                // hint instead of asking for confirmation.
                var userCount = dataGrid.SelectedItems.Count;
                if (userCount == 0)
                {
                    MessageBox.Show("No users selected, check the user you wish to remove.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // MessageBoxResult.No is the default button, so pressing Enter does not remove
                // anything.
                var result = MessageBox.Show("Are you sure you want to remove " + userCount.ToString() + " users?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes)
                {
                    // Each user goes through RemoveUser, which may skip an admin or show a
                    // demo-mode toast for each user, so the count in the prompt can exceed the
                    // users actually removed. The grid is reloaded only after the loop, so the
                    // selection being iterated is not replaced partway through.
                    foreach (OrgUsers user in dataGrid.SelectedItems)
                    {
                        await RemoveUser(user);
                    }

                    await GetUsers();
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async Task RemoveUser(OrgUsers user)
        {
            try
            {
                // The admin check comes before the demo-mode check, so admins get this message
                // even in demo mode.
                if (user.Admin)
                {
                    MessageBox.Show(user.User + " is an administrator and cannot be removed from the client.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (Global.inDemoMode)
                {
                    Global.ToastNotification(Global.AppTitle + " Demo Mode", "You can not remove a user in demo mode.", NotificationType.Information);
                    return;
                }

                await SQL.RemoveOrgUser(Global.selectedOrgID, user.UserKey);
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async Task AdminUser(OrgUsers user)
        {
            try
            {
                // Only demoting one's own account is blocked, matched by comparing UserKey with
                // User.hash; granting admin to oneself is not blocked here.
                if (user.Admin == true && user.UserKey == User.hash)
                {
                    MessageBox.Show("You cannot remove admin rights from your own account.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (Global.inDemoMode)
                {
                    Global.ToastNotification(Global.AppTitle + " Demo Mode", "You can not add or remove a user's admin rights in demo mode.", NotificationType.Information);
                    return;
                }

                // Sends the negation of the current flag, so the call toggles admin rights: an
                // admin becomes a normal user and the reverse.
                await SQL.AdminOrgUser(Global.selectedOrgID, user.UserKey, !(user.Admin));
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async void BtnAddUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A cancelled or blank prompt gives a null or empty string, and the handler then
                // does nothing.
                var newEmail = PromptDialog.Prompt("Please enter the email address for the user you wish to add.", Global.AppTitle, "", PromptDialog.InputType.Text);

                if (!String.IsNullOrEmpty(newEmail))
                {
                    if (Global.IsValidEmail(newEmail))
                    {
                        if (Global.inDemoMode)
                        {
                            Global.ToastNotification(Global.AppTitle + " Demo Mode", "You can not add a user in demo mode.", NotificationType.Information);
                            return;
                        }

                        string storeEmail;
                        if (Global.storeUserEmail)
                        {
                            storeEmail = newEmail.ToLower();
                        }
                        else
                        {
                            storeEmail = newEmail.Substring(0, newEmail.LastIndexOf('@') + 1).ToLower();
                        }

                        await SQL.AddOrgUser(Global.selectedOrgID, storeEmail);

                        await GetUsers();
                    }
                    else
                    {
                        MessageBox.Show("Supplied email is invalid.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async void BtnEditUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's DataContext is the OrgUsers row it sits in, so the handler
                // acts on that row and not on the grid selection.
                var selectedUser = (OrgUsers)((FrameworkElement)e.Source).DataContext;

                var editUser = new EditUser { orgUsers = selectedUser };

                // ShowDialog blocks until the dialog closes, and the grid is reloaded whether or
                // not anything was changed.
                editUser.ShowDialog();

                await GetUsers();
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async void BtnRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var user = (OrgUsers)((FrameworkElement)e.Source).DataContext;

                var result = MessageBox.Show("Are you sure you want to remove " + user.User + " ?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes)
                {
                    await RemoveUser(user);

                    await GetUsers();
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async void BtnUserAdmin_Click(object sender, RoutedEventArgs e)
        {
            var user = (OrgUsers)((FrameworkElement)e.Source).DataContext;

            // The wording follows the user's current Admin flag, matching the toggle that
            // AdminUser performs.
            var result = MessageBox.Show("Are you sure you want to " + (user.Admin ? "remove " : "add ") + user.User + " as an administrator?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (result == MessageBoxResult.Yes)
            {
                await AdminUser(user);

                await GetUsers();
            }
        }
    }
}
