/*
 * Lists the selected organization's groups in a grid and lets the user add, rename and delete them
 * through prompts. Each change is written through a database call, and then GetGroups reloads the
 * whole grid from the database instead of editing it in place. Demo mode blocks each change only
 * after the user's input has been accepted, showing a notification instead.
 */
namespace lorvaNia.AppConfigPages
{
    using Newtonsoft.Json;
    using Syncfusion.UI.Xaml.Grid;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    public partial class GroupsPage
    {
        /// <summary>
        /// Hosting window, set on load and used only to close it.
        /// </summary>
        private AppConfigure myWindow;

        public GroupsPage() => this.InitializeComponent();

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.myWindow = Window.GetWindow(this) as AppConfigure;

                await this.GetGroups();
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        /// <summary>
        /// Replaces the grid's source with a fresh query result; errors are shown here and not
        /// rethrown, so the callers' catch blocks never see a failed reload.
        /// </summary>
        private async Task GetGroups()
        {
            try
            {
                var srcGroup = JsonConvert.DeserializeObject<IEnumerable<OrgGroup>>(await SQL.GetOrgGroups(Global.selectedOrgID));
                this.dataGrid.ItemsSource = srcGroup;
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.myWindow.Close();
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        private async void BtnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null result makes no call, and names shorter than 3 characters are dropped
                // without a message; for example "HR" is ignored while "Ops" is added.
                var result = PromptDialog.Prompt("Enter the name for the new group.", Global.AppTitle, string.Empty, PromptDialog.InputType.Text);
                if (result != null)
                {
                    if (result.Length >= 3)
                    {
                        if (Global.inDemoMode)
                        {
                            Global.ToastNotification($"{Global.AppTitle} Demo Mode", "You can not add a group in demo mode.", Notification.Wpf.NotificationType.Information);
                            return;
                        }

                        await SQL.AddOrgGroup(Global.selectedOrgID, result);
                        await this.GetGroups();
                    }
                }
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        private async void BtnDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's DataContext is the grid row's OrgGroup, which supplies the
                // group id and the name shown in the prompt.
                var row = (OrgGroup)((FrameworkElement)e.Source).DataContext;
                // The confirmation defaults to No, and only Yes goes on to delete.
                if (MessageBox.Show($"Are you sure you want to permanently delete the '{row.Groupname}' groups?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (Global.inDemoMode)
                    {
                        Global.ToastNotification($"{Global.AppTitle} Demo Mode", "You can not delete a group in demo mode.", Notification.Wpf.NotificationType.Information);
                        return;
                    }

                    await SQL.DeleteOrgGroup(Global.selectedOrgID, row.Groupid);
                    await this.GetGroups();
                }
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        private async void BtnRenameUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var row = (OrgGroup)((FrameworkElement)e.Source).DataContext;
                // The prompt is prefilled with the current name so that an unchanged answer can be
                // recognised below.
                var result = PromptDialog.Prompt("Enter the new name for the group.", Global.AppTitle, row.Groupname, PromptDialog.InputType.Text);
                // An unchanged name makes no call, and as with add, names shorter than 3
                // characters are ignored without a message.
                if (result != null && result.Length >= 3 && result != row.Groupname)
                {
                    if (Global.inDemoMode)
                    {
                        Global.ToastNotification($"{Global.AppTitle} Demo Mode", "You can not rename a group in demo mode.", Notification.Wpf.NotificationType.Information);
                        return;
                    }

                    // The group is renamed by id within the selected organization, and the grid is
                    // then reloaded to show the new name.
                    await SQL.RenameOrgGroup(Global.selectedOrgID, row.Groupid, result);
                    await this.GetGroups();
                }
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }
    }
}
