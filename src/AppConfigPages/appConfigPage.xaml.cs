/*
 * Edits one application's settings in a form bound to the hosting AppConfigure window's appConfig,
 * and links the application to organization groups. On load the page fills the group selector from
 * the database, marks the groups the app already belongs to, and then starts a binding edit
 * session. Group selection changes are written to the database at once by the collection handler,
 * while other edits wait in the BindingGroup until the update button commits them. The same page
 * adds a new app when no AppKey exists or updates an existing one, and after an add it switches
 * itself to update mode. Zip packages are picked and uploaded to a primary and then a secondary
 * storage account, and their names and upload dates are written back to the form and config.
 */
namespace lorvaNia.AppConfigPages
{
    using Newtonsoft.Json;
    using Notification.Wpf;
    using Syncfusion.UI.Xaml.NavigationDrawer;
    using Syncfusion.Windows.Tools.Controls;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    public partial class AppConfigPage
    {
        /// <summary>
        /// Selected group items; this same instance is handed to cboGroups.SelectedItems, and its
        /// changes drive the database add and remove calls in CollectionChangedMethod.
        /// </summary>
        private readonly ObservableCollection<object> _selectedGroups = new ObservableCollection<object>();
        /// <summary>
        /// Hosting window, set on load; it owns appConfig, the isNew flag and the AppList
        /// navigation, so the handlers below rely on the page having loaded first.
        /// </summary>
        private AppConfigure myWindow;

        private IEnumerable<OrgGroup> orgGroupResults;
        /// <summary>
        /// Key of the app being edited; null means the app has not been added yet, which puts the
        /// page in add mode.
        /// </summary>
        private string currentAppKey;

        public AppConfigPage() => this.InitializeComponent();

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.myWindow = Window.GetWindow(this) as AppConfigure;

                // bind app properties to form controls
                this.currentAppKey = this.myWindow.appConfig.AppKey;
                // Form controls bind to the window's config object, so committed edits land in
                // that object directly.
                this.DataContext = this.myWindow.appConfig;

                // load all organization groups
                this.orgGroupResults = JsonConvert.DeserializeObject<IEnumerable<OrgGroup>>(await SQL.GetOrgGroups(Global.selectedOrgID));
                // The database returns JSON text; if it deserializes to null, the selector stays
                // empty and SelectedItems is never assigned.
                if (this.orgGroupResults != null)
                {
                    foreach (var grp in this.orgGroupResults)
                    {
                        var item = new ComboBoxItemAdv
                        {
                            Tag = grp.Groupid,
                            Content = grp.Groupname,
                        };
                        this.cboGroups.Items.Add(item);

                        // see if the app belongs to this group
                        if (this.currentAppKey != null)
                        {
                            // The app's memberships are fetched again for each organization group
                            // and matched on Groupid; an app with a null key has none to match.
                            var appGroupResults = JsonConvert.DeserializeObject<IEnumerable<OrgGroup>>(await SQL.GetAppGroups(this.currentAppKey));
                            if (appGroupResults != null)
                            {
                                foreach (var appGroup in appGroupResults)
                                {
                                    if (appGroup.Groupid == grp.Groupid)
                                    {
                                        this._selectedGroups.Add(item);
                                    }
                                }
                            }
                        }
                    }

                    // Pre-selection happens before the CollectionChanged handler is registered
                    // below, so marking existing memberships makes no AddAppGroup calls, and the
                    // binding edit session is begun last so IsDirty reflects only the user's
                    // edits.
                    this.cboGroups.SelectedItems = this._selectedGroups;
                }

                // Register method to the CollectionChanged event
                this._selectedGroups.CollectionChanged += this.CollectionChangedMethod;

                // set labels
                this.UpdateEditAddState();

                // now that everything is all set, begin binding edits
                this.dock.BindingGroup.BeginEdit();
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Sets add or update mode from currentAppKey on both the window's isNew flag and the
        /// button label; groups are disabled in add mode because group links need an app key that
        /// only exists after the add.
        /// </summary>
        private void UpdateEditAddState()
        {
            // label buttons appropriately
            if (this.currentAppKey == null)
            {
                this.myWindow.isNew = true;
                this.BtnUpdate.Content = "Add";
                this.cboGroups.IsEnabled = false;
            }
            else
            {
                this.myWindow.isNew = false;
                this.BtnUpdate.Content = "Update";
                this.cboGroups.IsEnabled = true;
            }
        }

        private async void CollectionChangedMethod(object sender, NotifyCollectionChangedEventArgs e)
        {
            // In demo mode the change stays visible in the selector, but no database call is made.
            if (Global.inDemoMode)
            {
                Global.ToastNotification(Global.AppTitle + " Demo Mode", "You can not add or remove an application from groups in demo mode, these changes will not be saved..", NotificationType.Information);
                return;
            }

            try
            {
                // Each item's Tag holds the group id set on load and is cast back to int for the
                // link call; actions other than Add and Remove make no call.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (ComboBoxItemAdv item in e.NewItems)
                    {
                        await SQL.AddAppGroup(this.currentAppKey, (int)item.Tag);
                    }
                }

                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (ComboBoxItemAdv item in e.OldItems)
                    {
                        await SQL.DeleteAppGroup(this.currentAppKey, (int)item.Tag);
                    }
                }
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Demo mode skips both the discard prompt and the revert, and just closes the window.
            if (!Global.inDemoMode)
            {
                if (this.dock.BindingGroup.IsDirty)
                {
                    // The prompt defaults to No, and answering No keeps the page open with its
                    // edits.
                    if (MessageBox.Show("Do you want to discard your changes?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                // undo changes on bindings if closing
                this.dock.BindingGroup.CancelEdit();
                // CancelEdit restores the bound values from the source, and a new edit session is
                // begun at once so IsDirty keeps tracking changes.
                this.dock.BindingGroup.BeginEdit();
            }

            this.myWindow.Close();
        }

        private async void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.UpdateSettings();
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        /// <summary>
        /// Nothing is saved unless a bound value changed. The archive confirmation, validation and
        /// demo mode check run in that order, and any of them returns before CommitEdit, which
        /// leaves the edit uncommitted and still open.
        /// </summary>
        public async Task UpdateSettings()
        {
            if (this.dock.BindingGroup.IsDirty)
            {
                if (this.chkArchived.IsChecked == true)
                {
                    if (MessageBox.Show("Are you sure you want to archive this application?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                // validate
                if (!this.ValidateAppSettings())
                {
                    return;
                }

                if (Global.inDemoMode)
                {
                    Global.ToastNotification($"{Global.AppTitle} Demo Mode", "You can not edit an application in demo mode.", NotificationType.Information);
                    return;
                }

                // commit edits
                this.dock.BindingGroup.CommitEdit();

                // get current instance of main window
                var mainWindow = Application.Current.Windows[0] as MainWindow;

                // addapp or update app
                if (this.myWindow.isNew)
                {
                    // CommitEdit above has pushed the form values into appConfig, so the add sends
                    // them. The returned key is stored both here and on the config so that later
                    // group links and updates use it.
                    this.currentAppKey = await SQL.AppConfigAdd(this.myWindow.appConfig, Global.selectedOrgID);
                    this.myWindow.appConfig.AppKey = this.currentAppKey;
                    // Clearing isNew, together with UpdateEditAddState at the end, switches the
                    // page to update mode and enables group selection now that a key exists.
                    this.myWindow.isNew = false;

                    // add to side navigation
                    var navigationItem = new NavigationItem() { Header = this.myWindow.appConfig.AppName, Tag = this.currentAppKey };
                    this.myWindow.AppList.Items.Add(navigationItem);

                    // After an add, the main window's app list is reloaded for the selected
                    // organization.
                    await mainWindow.GetApps(Global.selectedOrgID);
                }
                else
                {
                    // After an update, if the main window finds no element for this key, the whole
                    // app list is reloaded; otherwise only that app's button is refreshed from the
                    // bound config.
                    await SQL.AppConfigUpdate(this.myWindow.appConfig);

                    // update app bar button
                    if (MainWindow.FindUid(this.myWindow.appConfig.AppKey) == null)
                    {
                        await mainWindow.GetApps(Global.selectedOrgID);
                    }
                    else
                    {
                        MainWindow.UpdateButton((AppConfig)this.DataContext);
                    }
                }

                // revert to edit and not add
                this.UpdateEditAddState();
            }
        }

        /// <summary>
        /// Reads the text boxes directly and stops at the first failing check, showing a message
        /// and focusing the field. Only one architecture is required: for example, an empty
        /// TxtZip86 with TxtZip64 filled passes the zip check.
        /// </summary>
        private bool ValidateAppSettings()
        {
            if (string.IsNullOrEmpty(this.TxtAppName.Text))
            {
                MessageBox.Show("Please enter a name for this application.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.TxtAppName.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.TxtDeployPath.Text))
            {
                MessageBox.Show("Please enter a deployment folder name.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.TxtDeployPath.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.TxtZip86.Text) && string.IsNullOrEmpty(this.TxtZip64.Text))
            {
                MessageBox.Show("Please upload a Zip file for x86 or x64.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.TxtZip86.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.TxtStartCommand86.Text) && string.IsNullOrEmpty(this.TxtStartCommand64.Text))
            {
                MessageBox.Show("Please enter an Access file to start for x86 or x64.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.TxtStartCommand86.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, the primary upload returns no date, or an
        /// exception occurs; callers then leave the form unchanged.
        /// </summary>
        private async Task<UploadResults> UploadZip()
        {
            var uploadResults = new UploadResults();

            try
            {
                // show dialog to user to pick a file
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    DefaultExt = ".zip",
                    Filter = "Zip Files (.zip)|*.zip",
                };

                // Show open file dialog box
                var results = openFileDialog.ShowDialog();
                if (results == true)
                {
                    var uploadFile = new FileInfo(openFileDialog.FileName);

                    // In demo mode nothing is uploaded, but the file name and the current UTC time
                    // are still returned so the form shows a result.
                    if (Global.inDemoMode)
                    {
                        Global.ToastNotification($"{Global.AppTitle} Demo Mode", "Zip file will not be uploaded in demo mode.", NotificationType.Information);
                        uploadResults.FileName = uploadFile.Name;
                        uploadResults.UploadDate = DateTime.UtcNow;
                        return uploadResults;
                    }
                    else
                    {
                        // The secondary upload runs only after the primary returns a date, and its
                        // own result is not checked; the reported date comes from the primary
                        // upload.
                        var uploadDate = await BlobHelper.Upload(Global.primaryStorageName, Global.primaryStorageKey, Global.selectedOrgID, uploadFile, true);
                        if (uploadDate != null)
                        {
                            await BlobHelper.Upload(Global.secondaryStorageName, Global.secondaryStorageKey, Global.selectedOrgID, uploadFile, false);
                            Global.ToastNotification(Global.AppTitle, "Zip file successfully uploaded.", NotificationType.Success);
                            uploadResults.FileName = uploadFile.Name;
                            uploadResults.UploadDate = uploadDate;
                            return uploadResults;
                        }
                        else
                        {
                            Global.ToastNotification(Global.AppTitle, "Zip file uploaded failed.", NotificationType.Error);
                            return null;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
                return null;
            }
        }

        /// <summary>
        /// The file name goes into the text box and the upload date straight onto the config
        /// object; the two x86 and x64 handlers differ only in which pair they set.
        /// </summary>
        private async void Upload64_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var uploadResults = await this.UploadZip();
                if (uploadResults != null)
                {
                    this.TxtZip64.Text = uploadResults.FileName;
                    this.myWindow.appConfig.ZipUploadDate64 = uploadResults.UploadDate;
                }
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        private async void Upload86_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var uploadResults = await this.UploadZip();
                if (uploadResults != null)
                {
                    this.TxtZip86.Text = uploadResults.FileName;
                    this.myWindow.appConfig.ZipUploadDate86 = uploadResults.UploadDate;
                }
            }
            catch (Exception x)
            {
                Global.ShowErrorMsg(x);
            }
        }

        /// <summary>
        /// Clearing both fields can make the zip check in ValidateAppSettings fail if the other
        /// architecture is also empty.
        /// </summary>
        private void BtnClearZip86_Click(object sender, RoutedEventArgs e)
        {
            this.TxtZip86.Text = null;
            this.myWindow.appConfig.ZipUploadDate86 = null;
        }

        private void BtnClearZip64_Click(object sender, RoutedEventArgs e)
        {
            this.TxtZip64.Text = null;
            this.myWindow.appConfig.ZipUploadDate64 = null;
        }

        private void BtnClearMaintenanceMessage_Click(object sender, RoutedEventArgs e) => this.TxtMaintenanceMessage.Text = null;
    }
}
