/*
 * Code-behind for the launcher's main window. It signs the user in, fills orgList with the user's
 * organizations, and, for the chosen organization, builds one launch button per app in wrapPanel,
 * then sizes the window and docks it at the bottom-right of the work area. Each app button keeps
 * its app key in Uid and its AppConfig in Tag, and later steps use those two values to find and
 * restyle buttons: maintenance polling, UpdateButton, FindUid and command-line launches. Two
 * DispatcherTimers started in the constructor drive update checks and maintenance polling. Several
 * static members reach the window through Application.Current.Windows[0], so they rely on the main
 * window being the first window.
 */
using AutoUpdaterDotNET;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using lorvaNia.Properties;
using Notification.Wpf;
using Newtonsoft.Json;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using System.Windows.Input;
using DeviceId;
using System.Windows.Threading;
using appLauncherClient;

namespace lorvaNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Base address for the HTTP app list, used when SQL Server is off. GetApps appends the org
        /// ID straight after it, so the value has to keep its trailing slash.
        /// </summary>
        private readonly string azureLogicApp = "https://api-host.example/api/GetApps/";
        /// <summary>
        /// Button size used both when buttons are created and in ResizeWindow's size calculation,
        /// so changing it also changes the window dimensions.
        /// </summary>
        private readonly int buttonWidth = 250;
        private readonly int buttonHeight = 70;
        /// <summary>
        /// Resting opacity of the add button. BtnAdd_MouseEnter raises it to 1.0 and
        /// BtnAdd_MouseLeave puts this value back.
        /// </summary>
        private readonly double addButtonOpacity = 0.4;

        /// <summary>
        /// Set only at the end of a successful GetApps. Until it is true, HandleMessages and
        /// LaunchAppStartup ignore any pending app launch.
        /// </summary>
        static bool appsLoaded;
        /// <summary>
        /// Records that the previous maintenance poll returned data. When a later poll returns
        /// null, the badges are then cleared once and the flag drops back to false.
        /// </summary>
        static bool appsMaintenaceMode;
        /// <summary>
        /// Stops a second startup launch from beginning while one is still running. HandleMessages
        /// sets it and AppLoadComplete clears it.
        /// </summary>
        static bool loadingApp;
        /// <summary>
        /// Recomputed from the selected org's expiry date on each org change. While it is true,
        /// LaunchApp_Click refuses to start any app.
        /// </summary>
        static bool isOrgExpired;
        /// <summary>
        /// True when an unpaid org's trial ends within seven days. While it is true, the private
        /// label branding is not applied.
        /// </summary>
        static bool hasTrialExpired;
        static int trialDaysLeft;
        /// <summary>
        /// Window handle captured in the Loaded handler, once a handle exists, and used to attach
        /// the HandleMessages hook.
        /// </summary>
        public static nint WindowHandle { get; private set; }

        /// <summary>
        /// Backup path that the running exe is moved to during a self-update. DeleteBackup assigns
        /// it, so DeleteBackup must run before the update handler moves the file.
        /// </summary>
        private string exeBak;
        /// <summary>
        /// The "Updates" folder beside the running exe, for example C:\App\client.exe gives
        /// C:\App\Updates. AutoUpdater downloads into it and the update handler waits for the new
        /// exe to appear there.
        /// </summary>
        private string downloadPath;

        public MainWindow()
        {
            InitializeComponent();

            // The client version comes from the file version resource of the executing assembly,
            // not from its assembly version.
            Global.Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            Global.LogEvent("Client Version: " + Global.Version,true);
            
            Global.LoadAccessVersions();

            //updates position of window
            PositionWindow();

            //trigger hander when windows is fully loaded
            Loaded += (s, e) =>
            {
                // The hook has to wait for Loaded because the window has no HWND before then. It
                // routes messages sent to this window through HandleMessages.
                WindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                HwndSource source = HwndSource.FromHwnd(WindowHandle);
                source?.AddHook(HandleMessages);
            };

            //setup updater
            AutoUpdater.ApplicationExitEvent += AutoUpdater_ApplicationExitEvent;
            // Handling CheckForUpdateEvent means this window shows its own update dialogs and
            // swaps the exe files itself.
            AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;

            downloadPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Updates");
            AutoUpdater.DownloadPath = downloadPath;
            AutoUpdater.RunUpdateAsAdmin = false;

            // The first tick fires updateTimerInitalSec seconds after startup. The tick then
            // switches the interval to updateTimerMin minutes, so the first check comes quickly
            // and later checks repeat at the slower rate.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(Global.updateTimerInitalSec);
            timer.Tick += delegate (object sender, EventArgs e)
            {
                AutoUpdater.Start(Global.UpdateAppCast);

                timer.Interval = TimeSpan.FromMinutes(Global.updateTimerMin);
            };
            timer.Start();

            // Removes a .bak left behind by an earlier self-update and fills in exeBak as a side
            // effect.
            DeleteBackup();

            //maintenance mode timer
            DispatcherTimer timerMaintenance = new DispatcherTimer();
            // Follows the same pattern as the update timer: the first poll comes after
            // maintenanceModeInital minutes, and each later poll after maintenanceMode minutes.
            timerMaintenance.Interval = TimeSpan.FromMinutes(Global.maintenanceModeInital);
            timerMaintenance.Tick += delegate (object sender, EventArgs e)
            {
                CheckForMaintenance();

                timerMaintenance.Interval = TimeSpan.FromMinutes(Global.maintenanceMode);
            };
            timerMaintenance.Start();
        }

        /// <summary>
        /// Handles an AutoUpdater result. A mandatory update offers only OK; an optional one asks
        /// Yes or No. Accepting downloads the new exe, moves the running exe aside to the .bak
        /// path, moves the download into its place and shuts the client down.
        /// </summary>
        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    MessageBoxResult dialogResult = MessageBoxResult.None;
                    if (args.Mandatory.Value)
                    {
                        dialogResult = Global.ShowInfoMsg($"There is new version {args.CurrentVersion} available. " +
                            $"You are using version {args.InstalledVersion}. " +
                            $"This is required update. {Environment.NewLine}{Environment.NewLine}{Environment.NewLine}" +
                            $"Press Ok to begin updating the application.","Required Update", TaskDialogIcon.Shield,false,false);
                    }
                    else
                    {
                        dialogResult = Global.ShowInfoMsg($"There is new version {args.CurrentVersion} available. " +
                                $"You are using version {args.InstalledVersion}.{Environment.NewLine}{Environment.NewLine}" +
                                $"Do you want to update the application now?",
                                "Update Available", TaskDialogIcon.Custom, true,false);
                    }

                    // Yes comes from the optional dialog and OK from the mandatory one; any other
                    // answer leaves the current version running.
                    if (dialogResult.Equals(MessageBoxResult.Yes) || dialogResult.Equals(MessageBoxResult.OK))
                    {
                        try
                        {
                            if (AutoUpdater.DownloadUpdate(args))
                            {
                                // Clears any old backup first, because File.Move throws when the
                                // destination already exists.
                                DeleteBackup();
                                string newExe = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), Global.ClientExeName);

                                //allow some time for AutoUpdater to download file
                                DateTime startTime = DateTime.UtcNow;
                                // Polls for the downloaded exe. After 30 seconds without it the
                                // user gets a warning and the method returns before any file has
                                // been moved, so the installed exe stays untouched.
                                while (!File.Exists(Path.Combine(downloadPath, Global.ClientExeName)))
                                {
                                    if(startTime.AddSeconds(30) < DateTime.UtcNow)
                                    {
                                        Global.ShowInfoMsg($"Please try again later.","The downloading of the new version is taking longer than expected", TaskDialogIcon.Warning, false, false);
                                        return;
                                    }
                                }
                                //allow some time for locks to be released.
                                Thread.Sleep(500);

                                // The running exe is moved aside before the new one is moved in.
                                // The reverse order would fail because the target name would still
                                // be taken.
                                File.Move(Process.GetCurrentProcess().MainModule.FileName, exeBak);
                                //allow some time for locks to be released.
                                Thread.Sleep(1000);
                                File.Move(Path.Combine(downloadPath, Global.ClientExeName), newExe);

                                // Closes the client once the new exe sits at the original path.
                                Program.Shutdown();
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }
                }
            }
            else
            {
                //no netowrk found, just skip
                if (args.Error is WebException)
                {
                    return;
                }

                Global.ShowErrorMsg(args.Error);
            }
        }

        private void AutoUpdater_ApplicationExitEvent()
        {

        }

        /// <summary>
        /// The backup path is the exe path with ".exe" replaced by ".bak", for example
        /// C:\App\client.exe becomes C:\App\client.bak. File.Delete does nothing when that file
        /// does not exist.
        /// </summary>
        private void DeleteBackup()
        {
            //delete bak EXE
            exeBak = Process.GetCurrentProcess().MainModule.FileName.Replace(".exe", ".bak");
            File.Delete(exeBak);
        }

        /// <summary>
        /// Polls maintenance data for the selected org and user. Non-null data sets
        /// appsMaintenaceMode and applies each check in turn. Null data clears every button, but
        /// only if the previous poll had set the flag.
        /// </summary>
        private static async Task CheckForMaintenance()
        {
            string json = await SQL.GetAppsMaintenance(Global.selectedOrgID, User.hash);
            var maintenanceChecks = JsonConvert.DeserializeObject<IEnumerable<MaintenanceCheck>>(json);
            if (maintenanceChecks != null)
            {
                appsMaintenaceMode = true;

                foreach (MaintenanceCheck maintenanceCheck in maintenanceChecks)
                {
                    // Each call restyles every button, and a button missing from a given check is
                    // reset to normal. With several checks, a button ends up in the state set by
                    // the last check.
                    ClearMaintenanceMode(maintenanceCheck);
                }
            }
            else
            {
                //turn off maintenance mode for all apps if endpoint not found
                if(appsMaintenaceMode)
                {
                    // Passing null matches no product, so every app button gets a null message and
                    // null dates. The buttons are re-enabled, and the badges are hidden because
                    // IsDownloadCurrent returns true when both dates are null.
                    ClearMaintenanceMode(null);
                    appsMaintenaceMode = false;
                }
            }
        }

        /// <summary>
        /// Walks every button in wrapPanel. It looks up the button's app in the check to get the
        /// server zip dates and any maintenance message. If the app is running and can be brought
        /// to the front, a blocking modal is shown. Finally the result is applied through
        /// SetMaintenanceMode.
        /// </summary>
        private static void ClearMaintenanceMode(MaintenanceCheck maintenanceCheck)
        {
            foreach (Button button in ((MainWindow)Application.Current.Windows[0]).wrapPanel.Children)
            {
                DateTime? remoteZipUpload86 = null;
                DateTime? remoteZipUpload64 = null;
                // App buttons carry an AppConfig in Tag. The add and sample buttons have none, so
                // this value is null for them.
                AppConfig appConfig = (AppConfig)button.Tag;
                string maintenanceMessage = null;

                //The API can return a product for all orgs, so only process the product for the org we are logged into.
                if(maintenanceCheck != null)
                {
                    foreach (MaintenanceApps product in maintenanceCheck.Applications)
                    {
                        if (product.AppKey == button.Uid)
                        {
                            remoteZipUpload86 = product.ZipUploadDate86;
                            remoteZipUpload64 = product.ZipUploadDate64;

                            //check if maintenance was turned on
                            if (!String.IsNullOrEmpty(product.MaintenanceMessage))
                            {
                                //show system overriding modal if program is running
                                maintenanceMessage = product.MaintenanceMessage;
                                if (Global.runningApps.ContainsKey(product.AppKey))
                                {
                                    // runningApps stores process IDs as strings, so a value that
                                    // is not numeric makes int.Parse throw.
                                    if (Global.SetAppFocus(int.Parse(Global.runningApps[product.AppKey])))
                                    {
                                        //pop up modal to override user
                                        MaintenaceModePrompt(Process.GetProcessById(int.Parse(Global.runningApps[product.AppKey])), appConfig, maintenanceMessage);
                                    }
                                }
                            }
                        }
                    }
                }

                // The add button and the sample button have no badge image and no AppConfig tag,
                // so they are skipped.
                if (button.Name != "btnAdd" && appConfig != null)
                {
                    // The dates and message are reset for every button, so a button not listed in
                    // the check is drawn with no maintenance and treated as up to date.
                    SetMaintenanceMode(appConfig, button, maintenanceMessage, remoteZipUpload86, remoteZipUpload64);
                }
            }

            //reset last toast notificaiton check if time passed
            if (Global.lastToastNotification == null || Global.lastToastNotification <= DateTime.UtcNow.AddMinutes(Global.lastToastNotificationInterval))
            {
                Global.lastToastNotification = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// ShowDialog blocks, so the maintenance pass waits until the user closes the prompt before
        /// it moves on to the next product.
        /// </summary>
        private static void MaintenaceModePrompt(Process appProcess, AppConfig appConfig, string shutdownMessage)
        {
            MaintenaceMessage maintenaceMessage = new MaintenaceMessage { appProcess = appProcess, appConfig = appConfig, shutdownMessage = shutdownMessage, Topmost = true };
            maintenaceMessage.ShowDialog();
        }

        internal static void HandleParameter(string[] args)
        {
            if (args.Length > 0)
            {
                // Joined first so that a shortcut path containing spaces is recognised. Anything
                // else is read as an app id followed by an org id, so two arguments are expected
                // and a single one is ignored.
                // The path is lower-cased before the extension test, so appExtention must be lower
                // case to match.
                string str = string.Join(" ", args);
                if (File.Exists(str) && str.ToLower().EndsWith(Global.appExtention))
                {
                    // The shortcut file is JSON holding the app ID and org ID. These are only
                    // stored here; HandleMessages starts the launch once apps are loaded.
                    ShortcutFile shortcut = JsonConvert.DeserializeObject<ShortcutFile>(File.ReadAllText(str));
                    Global.appToLaunch = shortcut.AppID;
                    Global.orgToLaunch = shortcut.OrgID;
                }
                else if (args.Length > 1)
                {
                    Global.appToLaunch = args[0];
                    Global.orgToLaunch = args[1];
                }
            }
        }

        /// <summary>
        /// Does nothing until GetApps has finished. It finds the app's button by Uid, starts the
        /// app, then calls AppLoadComplete so that the next requested launch can be accepted.
        /// </summary>
        public static async void LaunchAppStartup(string appId)
        {
            if (appsLoaded && !string.IsNullOrEmpty(appId))
            {
                await LaunchApps.AppStart(FindUid(appId));
                AppLoadComplete();
            }
        }

        /// <summary>
        /// Resets the startup-launch state so HandleMessages can accept a new request.
        /// </summary>
        public static void AppLoadComplete()
        {
            try
            {
                //clear for next load
                Global.appToLaunch = null;
                //reset flag
                loadingApp = false;
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Scans wrapPanel's visual children and returns the first one whose Uid equals the given
        /// key. It returns null when there are no children, when nothing matches, or after an error
        /// has been shown.
        /// </summary>
        public static Button FindUid(string uid)
        {
            try
            {
                var wrapPanel = ((MainWindow)Application.Current.Windows[0]).wrapPanel;
                int count = VisualTreeHelper.GetChildrenCount(wrapPanel);
                if (count == 0)
                    return null;

                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(wrapPanel, i) as UIElement;
                    if (child != null && child.Uid == uid)
                        return (Button)child;
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }

            return null;
        }

        /// <summary>
        /// Hook on every message sent to the window. UnsafeNative.GetMessage extracts a parameter
        /// string when there is one; it is split on spaces, and HandleParameter joins it back
        /// together to test for a shortcut path. Because the launch check runs on every message, a
        /// request stored before the apps finished loading is picked up by the first message after
        /// appsLoaded becomes true.
        /// </summary>
        static IntPtr HandleMessages(IntPtr handle, int message, IntPtr wParameter, IntPtr lParameter, ref bool handled)
        {
            string Parameter = UnsafeNative.GetMessage(message, lParameter);
            if (Parameter != null)
            {
                HandleParameter(Parameter.Split(' '));
                handled = true;
            }

            if (appsLoaded && loadingApp == false && !string.IsNullOrEmpty(Global.appToLaunch))
            {
                loadingApp = true;

                LaunchAppStartup(Global.appToLaunch);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Docks the window at the bottom-right of the work area. For example, with a 1920x1040
        /// work area and an 805x260 window, Top becomes 780 and Left 1115.
        /// </summary>
        public void PositionWindow()
        {
            try
            {
                Top = SystemParameters.WorkArea.Height - this.Height;
                Left = SystemParameters.WorkArea.Width - this.Width;

            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Loads organizations only when login produced an auth result, so a cancelled or failed
        /// login leaves the org list untouched.
        /// </summary>
        private async Task LoginUser()
        {
            //try login
            await User.Login();

            if (User.authResult != null)
            {
                await GetOrgs();
            }
        }

        /// <summary>
        /// Without an internet connection the client shows a warning and shuts down instead of
        /// attempting a login.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //check internet
            if (await Global.IsConnectedToInternetAsync())
            {
                //login interactivly
                await LoginUser();
            }
            else
            {
                MessageBox.Show("No internet connection found.  Please check your connection and try again."
                    , Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                Program.Shutdown();   
            }
        }

        /// <summary>
        /// Changing the sign-in method goes through the sign-out handler, which either logs out or
        /// logs in again depending on the current state, and then closes the settings panel.
        /// </summary>
        private void UseWam_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SignOutButton_Click(sender, e);

            //close settings
            Tg_Btn.IsChecked = false;
        }

        /// <summary>
        /// Fetches the user's organizations from SQL; in demo mode it first switches to a fixed
        /// demo identity. No organizations means only the sample button is shown. Otherwise it
        /// migrates settings on the first run of a new version, binds orgList and selects the last
        /// org used, which starts the app load.
        /// </summary>
        public async Task GetOrgs(bool demoMode=false)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                Global.SetStatus($"Getting user's organizations...");
                string json;
                if (demoMode)
                {
                    //set demo mode parameters
                    User.email = "demouser@demo.example";
                    // In demo mode the hash is computed from a fixed name, so every demo session
                    // sees the same organizations.
                    User.hash = HashHelper.SHA256Hash("demouser");
                    json = await SQL.GetOrgs(User.hash);
                    //setup for demo user
                    Global.GetDeviceID();
                    Global.inDemoMode = true;
                }
                else
                {
                    json = await SQL.GetOrgs(User.hash);
                    Global.inDemoMode = false;
                }
                
                var orgRoots = JsonConvert.DeserializeObject<IEnumerable<OrgRoot>>(json);
                int orgCount = 0;
                if (orgRoots != null)
                {
                    orgCount = orgRoots.Count();
                }
                if (orgCount == 0)
                {
                    Global.SetStatus("No organizations found");
                    AddSampleButton();
                }
                else
                {
                    //reset app if it has been upgraded
                    if (user.Default.settingsMigrated != true)
                    {
                        user.Default.Upgrade();
                        user.Default.settingsMigrated = true;
                        user.Default.Save();
                        //cleanup old files
                        var parent = Path.GetFullPath(Path.Combine(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath, "..\\..\\"));
                        //delete all old exes
                        foreach (string dir in Directory.GetDirectories(parent))
                        {
                            //skip current folder
                            if (dir != parent + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString())
                            {
                                Directory.Delete(dir,true);
                            }
                        }

                    }
                    else
                    {
                        // When no migration is needed, the saved settings are re-read from disk so
                        // lastSelectedOrg is current.
                        user.Default.Reload();
                    }



                    List<OrgComboBoxPairs> cbp = new List<OrgComboBoxPairs>();
                    int lastOrg = 0;
                    int i = 0;
                    foreach (OrgRoot org in orgRoots)
                    {
                        cbp.Add(new OrgComboBoxPairs(org.OrgKey, org.Orgname, org.PrimaryStorageService, org.SecondaryStorageService, org.LogMachineName, org.StoreUserEmail
                            , org.PrivateLabel, org.PrivateLabelImage, org.PrivateLabelName, org.PrivateLabelUrl, org.IsAdmin, org.ExpiredDate, org.TrialEndDate
                            , org.PaidTenant, org.UsersGroups));
                        // Remembers the index of the last org the user picked. If that org is no
                        // longer in the list, lastOrg stays at 0 and the first org is selected.
                        if (org.OrgKey == user.Default.lastSelectedOrg)
                        {
                            lastOrg = i;
                        }
                        i += 1;
                    }

                    watch.Stop();
                    // Records how long the org fetch took, in milliseconds, as telemetry with code
                    // 10; GetApps uses code 20 for the same kind of record.
                    await SQL.LogTelemetry(User.session, 10, Global.useSQLServer, User.hash, null, null, (int)watch.ElapsedMilliseconds);
                    Global.LogEvent($"Get orgs: {watch.ElapsedMilliseconds} ms",false);

                    //tell List where information
                    orgList.DisplayMemberPath = "OrgName";
                    orgList.SelectedValuePath = "OrgId";

                    //bind list
                    orgList.SelectedIndex = lastOrg;
                    orgList.ItemsSource = cbp;
                    //select first item
                    orgList.SelectedIndex = lastOrg;
                    orgList.Visibility = Visibility.Visible;
                }
                // Marked as loaded even when no organizations were found, but not when an
                // exception skipped this line.
                Global.clientLoaded = true;
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Gets the org's apps either from SQL or, when SQL Server is off, over HTTP. It rebuilds
        /// wrapPanel with one button per app, or the sample button if there are none. Admins also
        /// get the add button. Finally it resizes the window and sets appsLoaded.
        /// </summary>
        public async Task GetApps(string orgID)
        {
            try
            {
                 Stopwatch watch = new Stopwatch();
                watch.Start();

                Global.SetStatus($"Getting user's applications...");
                string json;

                if (Global.useSQLServer)
                {
                    json = await SQL.GetApps(orgID, User.hash, User.isAdmin);
                }
                else
                {
                    // The HTTP address is the base plus the org ID, for example base + "42". Demo
                    // mode sends no access token.
                    var dataSource = azureLogicApp + orgID;
                    
                    //flex for demoMode
                    if(Global.inDemoMode)
                        json = await Global.GetHttpContentWithToken(dataSource);
                    else
                        json = await Global.GetHttpContentWithToken(dataSource, User.authResult.AccessToken);
                }

                var appRoots = JsonConvert.DeserializeObject<IEnumerable<AppRoot>>(json);

                // The panel is cleared only after deserialization succeeds, so a bad response
                // leaves the existing buttons in place.
                wrapPanel.Children.Clear();
                int itemCount = 0;
                if (appRoots != null)
                {
                    itemCount = appRoots.Count();
                }
                if (itemCount == 0)
                {
                    //load sample data
                    AddSampleButton();
                }
                else
                {
                    foreach (AppRoot appRoot in appRoots)
                    {
                        if (appRoot.Applications != null)
                        {
                            foreach (AppConfig appConfig in appRoot.Applications)
                            {
                                AddAppButton(appConfig);
                            }
                        }
                        // The stopwatch stops at the first org root, so any further roots report
                        // that same elapsed time.
                        watch.Stop();
                        await SQL.LogTelemetry(User.session, 20, Global.useSQLServer, User.hash, orgID, null, (int)watch.ElapsedMilliseconds);
                        Global.LogEvent($"Get apps for {appRoot.Orgname}: {watch.ElapsedMilliseconds} ms", true);
                    }
                }

                if (User.isAdmin)
                {
                    // Added last so it sits at the end of the grid; it also counts toward the
                    // button total used by ResizeWindow.
                    AddAddAppButton();
                }

                ResizeWindow();
                appsLoaded = true;
                Global.lastAppLoad = DateTime.UtcNow;

                Global.SetStatus("Ready");

            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Lays the buttons out in columns of appMax rows: 3 rows, or 4 when there are more than 6
        /// buttons. appRow is really the column count, the button count divided by appMax and
        /// rounded up. For example, 7 buttons give 4 rows and 2 columns, so Width = 255*2+40+10 =
        /// 560 and Height = 75*4+25+10 = 335. An empty panel gives 0 columns and a Width of 50.
        /// </summary>
        private void ResizeWindow()
        {
            try
            {
                int appMax = 3; //keep at 3 to limit size
                int appMargin = 5;
                int appCount = wrapPanel.Children.Count;

                if (appCount > 6)
                {
                    appMax += 1;
                }

                int appRow = appCount / appMax;
                //add extra row
                appRow += appCount % appMax == 0 ? 0 : 1;
                Width = (buttonWidth + appMargin) * appRow + 40 + (appMargin * 2);
                Height = (buttonHeight + appMargin) * appMax + 25 + (appMargin * 2);
                PositionWindow();
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// The add button has no Uid or Tag and its panel holds only two children. Its Name
        /// "btnAdd" is what ClearMaintenanceMode checks so that it never reaches
        /// SetMaintenanceMode, which reads a third child.
        /// </summary>
        private void AddAddAppButton()
        {
            try
            {
                DockPanel buttonPanel = new DockPanel { };
                //add image
                System.Windows.Controls.Image img = new System.Windows.Controls.Image()
                {
                    Height = 40,
                    Width = 40,
                    Margin = new Thickness(5, 0, 0, 0),
                    Source = ImageHelper.GetAssetImage("dbLauncherAdd-40.png"),
                };

                DockPanel.SetDock(img, Dock.Right);

                Border buttonBorder = new Border
                {
                    BorderBrush = Brushes.Transparent,
                    Height = 60,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    VerticalAlignment = VerticalAlignment.Center,
                };

                TextBlock textApp = new TextBlock
                {
                    Text = "Add New Application",
                    Width = 180,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                DockPanel.SetDock(textApp, Dock.Right);

                buttonBorder.Child = textApp;

                buttonPanel.Children.Add(img);
                buttonPanel.Children.Add(buttonBorder);

                TextBlock newToolTip = new TextBlock()
                {
                    Text = "Add a new application.",
                    Width = 200,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center
                };

                Button button = new Button()
                {
                    Name = "btnAdd",
                    Content = buttonPanel,
                    Width = buttonWidth,
                    Height = buttonHeight,
                    BorderThickness = new Thickness(5, 5, 5, 5),
                    BorderBrush = Brushes.Transparent,
                    Opacity = addButtonOpacity,
                    ToolTip = newToolTip,
                };
                button.Click += AddNewApp_Click;
                button.MouseEnter += BtnAdd_MouseEnter;
                button.MouseLeave += BtnAdd_MouseLeave;

                wrapPanel.Children.Add(button);
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// The configuration dialog opens without an app key, which distinguishes adding an app
        /// from editing one.
        /// </summary>
        private void AddNewApp_Click(object sender, RoutedEventArgs e)
        {
            AppConfigure appConfigure = new AppConfigure();
            appConfigure.ShowDialog();
        }

        private void BtnAdd_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Button btn = (Button)sender;
            btn.Opacity = 1.0;
        }

        private void BtnAdd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Button btn = (Button)sender;
            btn.Opacity = addButtonOpacity;
        }

        /// <summary>
        /// The order of the panel's children is relied on elsewhere: [0] is the icon, [1] is the
        /// Border holding the title TextBlock, and [2] is the update badge. SetMaintenanceMode and
        /// UpdateButton reach these by index, so reordering them breaks both.
        /// </summary>
        private void AddAppButton(AppConfig appConfig)
        {
            try
            {
                DockPanel buttonPanel = new DockPanel { };

                // new Uri(string) throws for a relative path, so the icon path must be absolute.
                // If it is not, the exception is shown and the button is not added.
                string imgPath = Global.GetIconPath(appConfig);

                //add image
                System.Windows.Controls.Image img = new System.Windows.Controls.Image()
                {
                    Height = 40,
                    Width = 40,
                    Margin = new Thickness(5, 0, 0, 0),
                    Source = ImageHelper.GetLocalBitmapImage(new Uri(imgPath)),
                };

                DockPanel.SetDock(img, Dock.Left);

                Border buttonBorder = new Border
                {
                    BorderBrush = Brushes.Transparent,
                    Height = 60,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    VerticalAlignment = VerticalAlignment.Center,
                };

                TextBlock textApp = new TextBlock
                {
                    Text = GetAppTitle(appConfig),
                    Width = 180,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                DockPanel.SetDock(textApp, Dock.Right);

                buttonBorder.Child = textApp;

                // The negative margin moves the badge up and to the left from its slot. The badge
                // starts hidden, and SetMaintenanceMode decides whether it is visible.
                System.Windows.Controls.Image maintenanceIcon = new System.Windows.Controls.Image()
                {
                    Height = 20,
                    Width = 20,
                    Margin = new Thickness(-13, -38, 0, 0),
                    Source = ImageHelper.GetAssetImage("Notification-20.png"),
                    Visibility = Visibility.Hidden,
                };

                buttonPanel.Children.Add(img);
                buttonPanel.Children.Add(buttonBorder);
                buttonPanel.Children.Add(maintenanceIcon);
                

                // Uid carries the app key that FindUid, RemoveButton and the maintenance pass
                // match on. Tag carries the config read by the launch and context-menu handlers.
                Button button = new Button()
                {
                    Uid = appConfig.AppKey,
                    Content = buttonPanel,
                    Tag = appConfig,
                    Width = buttonWidth,
                    Height = buttonHeight,
                    BorderThickness = new Thickness(5, 5, 5, 5),
                    BorderBrush = Brushes.Transparent,
                    ContextMenu = BuildContext(),
                };

                TextBlock newToolTip = BuildToolTip(appConfig);
                // A tooltip is attached only when there is text, so an app with no description and
                // no version notes shows none.
                if (!String.IsNullOrEmpty(newToolTip.Text))
                    button.ToolTip = newToolTip;

                // The button's initial state comes from the config's own maintenance message and
                // zip dates; later polls replace these values.
                SetMaintenanceMode(appConfig, button, appConfig.MaintenanceMessage, appConfig.ZipUploadDate86, appConfig.ZipUploadDate64);

                button.Click += LaunchApp_Click;
                wrapPanel.Children.Add(button);
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private static string GetAppTitle(AppConfig appConfig)
        {
            return GetAppTitle(appConfig, appConfig.MaintenanceMessage);
        }

        /// <summary>
        /// Puts a maintenance line in front of the name when a message is present, and uses the
        /// display name when there is one. For example, message "x", an empty DisplayName and
        /// AppName "Foo" give "(Maintenance Mode)" + newline + "Foo".
        /// </summary>
        private static string GetAppTitle(AppConfig appConfig, string maintenanceMessage)
        {
            return (!string.IsNullOrEmpty(maintenanceMessage) ? "(Maintenance Mode)" + Environment.NewLine : "") + (string.IsNullOrEmpty(appConfig.DisplayName) ? appConfig.AppName : appConfig.DisplayName);
        }

        /// <summary>
        /// Only works on buttons built by AddAppButton, because it reads the badge at Children[2].
        /// A maintenance message dims the button to 0.8 and disables it for non-admins; no message
        /// enables it at full opacity. The badge shows only when the local download is out of date
        /// and there is no maintenance.
        /// </summary>
        private static void SetMaintenanceMode(AppConfig appConfig, Button btn, string maintenanceMessage, DateTime? lastZipUpload86, DateTime? lastZipUpload64)
        {
            DockPanel buttonPanel = (DockPanel)(btn.Content);
            System.Windows.Controls.Image mainIcon = (System.Windows.Controls.Image)(buttonPanel.Children[2]);
            if (!string.IsNullOrEmpty(maintenanceMessage))
            {
                // Allow admins to use app during maintenance.
                if(!User.isAdmin)
                    btn.IsEnabled = false;

                btn.Opacity = 0.8;
            }
            else
            {
                btn.IsEnabled = true;
                btn.Opacity = 1.0;
            }

            //display update icon if new version is availible
            if (!IsDownloadCurrent(appConfig, lastZipUpload86, lastZipUpload64) && String.IsNullOrEmpty(maintenanceMessage))
            {
                mainIcon.Visibility = Visibility.Visible;
                //display notification if not already sent (throttle messages)
                if(Global.lastToastNotification != null && Global.lastToastNotification <= DateTime.UtcNow.AddMinutes(Global.lastToastNotificationInterval))
                {
                    var value = !string.IsNullOrEmpty(appConfig.DisplayName) ? appConfig.DisplayName : appConfig.AppName;
                    Global.ToastNotification(Global.AppTitle, "Update availible for " + value, NotificationType.Success);
                }
            }
            else
            {
                mainIcon.Visibility = Visibility.Hidden;
            }
            ((TextBlock)((Border)buttonPanel.Children[1]).Child).Text = GetAppTitle(((AppConfig)btn.Tag), maintenanceMessage);
        }

        /// <summary>
        /// Returns false only when a server date is known, the local zip exists, and the zip's UTC
        /// last-write time differs from that date, even by a fraction of a second. A missing local
        /// zip, two null dates or any exception all count as current. On 64-bit systems the 64-bit
        /// zip and date are used when a 64-bit location is set.
        /// </summary>
        private static bool IsDownloadCurrent(AppConfig appConfig, DateTime? lastZipUpload86, DateTime? lastZipUpload64)
        {
            try
            {
                if (lastZipUpload86 != null || lastZipUpload64 != null)
                {
                    DateTime? lastZipModified = Global.is64Bit && !String.IsNullOrEmpty(appConfig.ZipLocation64) ? lastZipUpload64 : lastZipUpload86;
                    string zipPath = Global.is64Bit && !String.IsNullOrEmpty(appConfig.ZipLocation64) ? appConfig.ZipLocation64 : appConfig.ZipLocation86;
                    // The local zip is looked for under installPath, then the org name, then
                    // BlobHelper.zipPath, then the zip location. A null zip location makes
                    // Path.Combine throw, and the catch treats that as current.
                    string localZipPath = System.IO.Path.Combine(Global.installPath, Global.selectedOrg, BlobHelper.zipPath, zipPath);
                    if (File.Exists(localZipPath) && lastZipModified!=null)
                    {
                        DateTime localZipModified = File.GetLastWriteTimeUtc(localZipPath);
                        if (localZipModified != lastZipModified)
                        {
                            return false;
                        }
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return true;
            }
        }

        /// <summary>
        /// Removes the first button whose Uid matches and resizes the window. The break is needed
        /// because changing Children while enumerating it throws on the next step.
        /// </summary>
        static void RemoveButton(Button dropButton)
        {
            var mainWindow = ((MainWindow)Application.Current.Windows[0]);

            foreach (Button button in mainWindow.wrapPanel.Children)
            {
                if (button.Uid == dropButton.Uid)
                {
                    mainWindow.wrapPanel.Children.Remove(button);
                    mainWindow.ResizeWindow();
                    break;
                }
            }
        }

        /// <summary>
        /// Applies an edited config to the existing button: an archived app's button is removed,
        /// otherwise its title, icon, tooltip and maintenance state are refreshed. An app with no
        /// button makes FindUid return null, and the resulting exception is shown; no new button is
        /// created here.
        /// </summary>
        public static void UpdateButton(AppConfig appConfig)
        {
            try
            {
                //get the button
                Button button = FindUid(appConfig.AppKey);

                if (appConfig.Archived)
                {
                    RemoveButton(button);
                }
                else
                {
                    //set the new config
                    button.Tag = appConfig;
                    //update the button
                    DockPanel buttonPanel = ((DockPanel)button.Content);

                    TextBlock text = ((TextBlock)((Border)buttonPanel.Children[1]).Child);
                    text.Text = GetAppTitle(appConfig);

                    System.Windows.Controls.Image img = ((System.Windows.Controls.Image)(buttonPanel.Children[0]));

                    string imgPath = Global.GetIconPath(appConfig);

                    img.Source = ImageHelper.GetLocalBitmapImage(new Uri(imgPath));

                    TextBlock newToolTip = BuildToolTip(appConfig);
                    if (!String.IsNullOrEmpty(newToolTip.Text))
                        button.ToolTip = newToolTip;
                    else
                        button.ToolTip = null;

                    button.UpdateLayout();

                    SetMaintenanceMode(appConfig, button, appConfig.MaintenanceMessage, appConfig.ZipUploadDate86, appConfig.ZipUploadDate64);
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Replaces every button with a single button, without Uid or Tag, that loads the demo
        /// organization's apps, and resizes the window to fit it.
        /// </summary>
        public void AddSampleButton()
        {
            try
            {
                wrapPanel.Children.Clear();

                DockPanel buttonPanel = new DockPanel { };
                //add image
                System.Windows.Controls.Image img = new System.Windows.Controls.Image()
                {
                    Height = 40,
                    Width = 40,
                    Margin = new Thickness(5, 0, 0, 0),
                    Source = ImageHelper.GetAssetImage("dbLauncher-40.png"),
                };

                DockPanel.SetDock(img, Dock.Left);

                Border buttonBorder = new Border
                {
                    BorderBrush = Brushes.Transparent,
                    Height = 60,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    VerticalAlignment = VerticalAlignment.Center,
                };

                TextBlock textApp = new TextBlock
                {
                    Text = "Load Sample Applications",
                    Width = 180,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                DockPanel.SetDock(textApp, Dock.Right);

                buttonBorder.Child = textApp;

                buttonPanel.Children.Add(img);
                buttonPanel.Children.Add(buttonBorder);

                Button button = new Button()
                {
                    Content = buttonPanel,
                    Width = buttonWidth,
                    Height = buttonHeight,
                    BorderThickness = new Thickness(5, 5, 5, 5),
                    BorderBrush = Brushes.Transparent,
                    ContextMenu = BuildContext(),
                };

                button.Click += LoadSample_Click;
                wrapPanel.Children.Add(button);

                ResizeWindow();
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// A signed-in user must confirm, because loading the samples logs them out, and declining
        /// returns without changes. A session ID is created if none exists, since the telemetry
        /// calls in GetOrgs and GetApps send it.
        /// </summary>
        private async void LoadSample_Click(object sender, RoutedEventArgs e)
        {
            if (User.authResult != null)
            {
                if (Global.ShowInfoMsg("Loading the Sample Application will log you out." + Environment.NewLine + "Do you want to continue to load the sample applications?", "Load Sample Applications", TaskDialogIcon.Custom, true, false) == MessageBoxResult.Yes)
                {
                    await User.LogOut();
                }
                else
                {
                    return;
                }
            }

            if(string.IsNullOrEmpty(User.session))
                User.session = Guid.NewGuid().ToString();


            await GetOrgs(true);
        }

        /// <summary>
        /// Starts from the app's own tooltip text. A target version other than 255 adds an "Only
        /// works with" note. A minimum version adds a "Requires ... or later" note, but only when
        /// there is no target version at all, so a target of 255 together with a minimum adds
        /// neither note. The version names come from dictAccessVersions.
        /// </summary>
        private static TextBlock BuildToolTip(AppConfig appConfig)
        {
            string description = appConfig.ToolTip;
            if (appConfig.AccessTargetVersion != null && appConfig.AccessTargetVersion != 255)
            {
                if (!String.IsNullOrEmpty(description))
                    description += Environment.NewLine;

                var value = Global.dictAccessVersions.FirstOrDefault(x => x.Key == appConfig.AccessTargetVersion);
                description += "(Only works with " + value.Value + ")";
            }

            if (appConfig.AccessMinimumVersion != null && appConfig.AccessTargetVersion == null)
            {
                if (!String.IsNullOrEmpty(description))
                    description += Environment.NewLine;

                var value = Global.dictAccessVersions.FirstOrDefault(x => x.Key == appConfig.AccessMinimumVersion);
                description += "(Requires " + value.Value + " or later)";
            }

            TextBlock newToolTip = new TextBlock()
            {
                Text = description,
                Width = 200,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
            };
            return newToolTip;
        }

        /// <summary>
        /// Builds a new menu for each button. The configure item is added only if the user is an
        /// admin when the menu is built. The handlers find their button through the menu's
        /// PlacementTarget.
        /// </summary>
        private System.Windows.Controls.ContextMenu BuildContext()
        {
            System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();

            MenuItem downloadGroup = new MenuItem
            {
                Header = "Download & Force Update",
                Icon = new System.Windows.Controls.Image() { Source = ImageHelper.GetAssetBitmapImage(@"desktop-download-16.png") },
            };
            downloadGroup.Click += ContextDownload_Click;
            contextMenu.Items.Add(downloadGroup);

            MenuItem addShortcut = new MenuItem
            {
                Header = "Create Desktop Shortcut",
                Icon = new System.Windows.Controls.Image() { Source = ImageHelper.GetAssetBitmapImage(@"shortcut-16.png") },
            };
            addShortcut.Click += ContextAddShortcut_Click;
            contextMenu.Items.Add(addShortcut);

            if (User.isAdmin)
            {
                contextMenu.Items.Add(new Separator());

                MenuItem configNew = new MenuItem
                {
                    Header = "Configure App",
                    Icon = new System.Windows.Controls.Image() { Source = ImageHelper.GetAssetBitmapImage(@"administrative-tools-16.png") },
                };
                configNew.Click += ContextConfigNew_Click;
                contextMenu.Items.Add(configNew);
            }
            return contextMenu;
        }

        private void ContextAddShortcut_Click(object sender, RoutedEventArgs e)
        {
            var senderMenu = sender as MenuItem;
            if (senderMenu != null)
            {
                var cm = (System.Windows.Controls.ContextMenu)senderMenu.Parent;
                var button = cm.PlacementTarget as Button;

                // The shortcut is created only when CheckFileAssoc returns true.
                if (Global.CheckFileAssoc())
                    LaunchApps.CreateDesktopShortcut((AppConfig)button.Tag, orgList);
            }
        }

        /// <summary>
        /// Starts the app with the second AppStart argument set to true for a download and forced
        /// update. The login is extended first, and the wait cursor is shown during the work.
        /// </summary>
        private async void ContextDownload_Click(object sender, RoutedEventArgs e)
        {
            Button cmdButton = null;
            var senderMenu = sender as MenuItem;
            if (senderMenu != null)
            {
                var cm = (System.Windows.Controls.ContextMenu)senderMenu.Parent;
                cmdButton = cm.PlacementTarget as Button;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            await User.ExtendLogin();
            await LaunchApps.AppStart(cmdButton, true);
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void ContextConfigNew_Click(object sender, RoutedEventArgs e)
        {
            var senderMenu = sender as MenuItem;
            if (senderMenu != null)
            {
                var cm = (System.Windows.Controls.ContextMenu)senderMenu.Parent;
                var button = cm.PlacementTarget as Button;

                // Pre-setting appKey opens the dialog on this button's app rather than on a new
                // one.
                AppConfigure appConfigure = new AppConfigure();
                appConfigure.appKey = button.Uid;

                appConfigure.ShowDialog();
            }
        }

        private async void ContextReload_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the buttons for the org that is currently selected, without fetching the org
            // list again.
            await GetApps(Global.selectedOrgID);
        }

        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // While the menu toggle is checked, the item tooltips are collapsed; otherwise they
            // are shown.
            if (Tg_Btn.IsChecked == true)
            {
                tt_home.Visibility = System.Windows.Visibility.Collapsed;
                tt_contacts.Visibility = System.Windows.Visibility.Collapsed;
                tt_messages.Visibility = System.Windows.Visibility.Collapsed;
                tt_maps.Visibility = System.Windows.Visibility.Collapsed;
                tt_settings.Visibility = System.Windows.Visibility.Collapsed;
                tt_signout.Visibility = System.Windows.Visibility.Collapsed;
                tt_exit.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                tt_home.Visibility = System.Windows.Visibility.Visible;
                tt_contacts.Visibility = System.Windows.Visibility.Visible;
                tt_messages.Visibility = System.Windows.Visibility.Visible;
                tt_maps.Visibility = System.Windows.Visibility.Visible;
                tt_settings.Visibility = System.Windows.Visibility.Visible;
                tt_signout.Visibility = System.Windows.Visibility.Visible;
                tt_exit.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Tg_Btn_Unchecked(object sender, RoutedEventArgs e)
        {
            tabControl.Opacity = 1.0;
        }

        private void Tg_Btn_Checked(object sender, RoutedEventArgs e)
        {
            // Dims the tab content while the menu toggle is on; Tg_Btn_Unchecked restores full
            // opacity.
            tabControl.Opacity = .30;
        }

        private void BG_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the background closes the menu toggle.
            Tg_Btn.IsChecked = false;
        }

        private async void SignOutButton_Click(object sender, RoutedEventArgs e)
        {
            //check if element is visible and supposed to show login button for (demo mode and sign in with a different account)
            if (Global.inDemoMode | orgList.Visibility == Visibility.Hidden)
            {
                await LoginUser();
            }
            else
            {
                await User.LogOut();
            }
            //close settings
            Tg_Btn.IsChecked = false;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private async void LvSignOut_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //check if element is visible and supposed to show login button for (demo mode and sign in with a different account)
            if (User.authResult == null && Global.inDemoMode | orgList.Visibility == Visibility.Hidden)
            {
                await LoginUser();
            }
            else
            {
                await User.LogOut();
                tabApps.IsSelected = true;
            }
        }

        private void LviExit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The client shuts down only after the user confirms.
            if (Global.ShowInfoMsg("Are you sure you want to exit?", "Quit the " + Global.AppTitle, TaskDialogIcon.Custom, true, false) == MessageBoxResult.Yes)
            {
                Program.Shutdown();
            }
        }

        private void ImgApps_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Switches to the apps tab and closes the menu toggle; the log handler below does the
            // same for the log tab.
            tabApps.IsSelected = true;
            Tg_Btn.IsChecked = false;
        }

        private void LvLogs_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tabLog.IsSelected = true;
            Tg_Btn.IsChecked = false;
        }

        /// <summary>
        /// An expired org blocks every launch with a warning. Otherwise the login is extended
        /// before the app starts, and the wait cursor is shown while it runs.
        /// </summary>
        private async void LaunchApp_Click(object sender, RoutedEventArgs e)
        {
            if (isOrgExpired)
            {
                MessageBox.Show($"{Global.selectedOrg} has expired.  Please contact your IT department to re-enable.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            { 
                Mouse.OverrideCursor = Cursors.Wait;
                await User.ExtendLogin(); 
                await LaunchApps.AppStart((Button)sender);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private async void OrgList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // When nothing is selected, SelectedItem is null and the cast just gives null; the
                // index check below stops any use of it.
                var selectedItem = (OrgComboBoxPairs)orgList.SelectedItem;

                if (orgList.SelectedIndex != -1)
                {
                    // The org settings are copied into Global before GetApps runs, because GetApps
                    // and the maintenance polling read selectedOrgID from there.
                    Global.selectedOrgID = selectedItem.OrgId;
                    Global.selectedOrg = selectedItem.OrgName;
                    Global.primaryStorageName = selectedItem.PrimaryStorageService;
                    Global.secondaryStorageName = selectedItem.SecondaryStorageService;
                    Global.storeUserEmail = selectedItem.StoreUserEmail;
                    User.groups = selectedItem.UsersGroups;
                    // Both sides are UTC dates, so an expiry equal to today is still valid and one
                    // from yesterday counts as expired.
                    if (selectedItem.ExpiredDate < DateTime.UtcNow.Date)
                    {
                        isOrgExpired = true;
                    }
                    else
                    {
                        isOrgExpired = false;
                    }
                    // An unpaid trial ending fewer than seven days from today sets the flag. For
                    // example, an end date 3 days away gives trialDaysLeft = 3, one that ended 2
                    // days ago gives -2, and one exactly 7 days away does not set the flag.
                    if (!selectedItem.PaidTenant && selectedItem.TrialEndDate < DateTime.UtcNow.Date.AddDays(7))
                    {
                        trialDaysLeft = (selectedItem.TrialEndDate - DateTime.UtcNow.Date).Days;
                        //allow clients time to upgrade
                        hasTrialExpired = true;
                    }
                    else
                    {
                        hasTrialExpired = false;
                    }

                    // Private label branding is applied only when the org is neither expired nor
                    // inside the trial window; otherwise the default name, link and background are
                    // used.
                    if (!isOrgExpired && !hasTrialExpired && selectedItem.PrivateLabel)
                    {
                        Global.PrivateLabelName = selectedItem.PrivateLabelName;
                        Global.PrivateLabelUrl = selectedItem.PrivateLabelUrl;
                        img_bg.ImageSource = await ImageHelper.GetPrivateLabelBackground(selectedItem);
                    }
                    else
                    {
                        Global.PrivateLabelName = "DalroNia";
                        Global.PrivateLabelUrl = "https://www.vendor.example";
                        img_bg.ImageSource = await ImageHelper.GetPrivateLabelBackground(null);
                    }

                    Global.AppTitle = Global.PrivateLabelName + " " + Global.AppName;
                    Title = Global.AppTitle + User.loginMessage;
                    User.isAdmin = selectedItem.IsAdmin;

                    // Saved so that the next GetOrgs pre-selects this org.
                    user.Default.lastSelectedOrg = Global.selectedOrgID;
                    user.Default.Save();

                    //load apps
                    await GetApps(Global.selectedOrgID);

                    //download cert for storage account
                    Global.primaryStorageKey = await KeyVaultHelper.GetSecret(Global.primaryStorageName + "-key",Global.LogEventsTypes.GetStoreKey);

                    //load the app tab
                    tabApps.IsSelected = true;

                    //close settings
                    Tg_Btn.IsChecked = false;

                    // Cleared only when everything above succeeds; an exception leaves orgChanging
                    // as it was.
                    Global.orgChanging = false;
                }


            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        private async void ImgRefresh_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Fetches the org list again and rebinds it, which through the selection reloads the
            // apps.
            await GetOrgs();
        }

        private void CmdMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the window instead of closing it.
            this.WindowState = WindowState.Minimized;
        }
    }
}
