/*
 * Downloads, unpacks and starts an organisation's application from a button in the main window,
 * and writes desktop shortcuts that reopen it. AppStart checks that Access is installed and the
 * user session is live, then either focuses a copy it already started or fetches the zip through
 * BlobHelper. UnzipApp extracts that zip, and RunApp picks a starter by the start file's
 * extension: RunOtherApp for executables, scripts and Office files, and RunAccessApp for
 * everything else. Global.runningApps links the two ends: RunAccessApp records the started Access
 * process id, and AppStart reads it to bring that window forward instead of launching again.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using WshShell = IWshRuntimeLibrary.WshShell;
using ShortcutFile = appLauncherClient.ShortcutFile;
using System.IO.Compression;
using Newtonsoft.Json;
using Cursors = System.Windows.Forms.Cursors;
using Control = System.Windows.Controls.Control;

namespace lorvaNia
{
    class LaunchApps
    {
        /// <summary>
        /// Read once, when the class is first used, from the first open window; if that window is
        /// not a MainWindow this is null and every use of it below fails.
        /// </summary>
        private static readonly MainWindow mainWindow = System.Windows.Application.Current.Windows[0] as MainWindow;
        /// <summary>
        /// A null cmdButton means the launch is driven by Global.orgToLaunch and Global.appToLaunch
        /// instead of a click. Returns without launching when Access is missing, the session has
        /// expired, or the button cannot be found.
        /// </summary>
        public static async System.Threading.Tasks.Task AppStart(Button cmdButton, bool forceDownload = false)
        {
            try
            {
                // RunAccessApp calls First() on this dictionary, so on the AppStart path this
                // check keeps that call from failing on an empty dictionary.
                if (Global.dictInstalledAccessVersions.Count == 0)
                {
                    Global.ShowInfoMsg("There doesn't appear to be a version of Access or the Access Runtime installed on this machine."
                        + Environment.NewLine + Environment.NewLine +
                        "Please install Access or the Access Runtime and restart the " + Global.AppName + ".", "Microsoft Access Missing", TaskDialogIcon.Warning, false, false);
                    return;
                }

                if (!Global.inDemoMode)
                {
                    // Outside demo mode, a token expiring at or before the current UTC time counts
                    // as logged out.
                    if (User.authResult == null || User.authResult.ExpiresOn.ToUniversalTime() <= DateTime.UtcNow)
                    {
                        MessageBox.Show("User session has expired, or they are logged out",
                                   Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // When no button was given but the wanted org is already selected, cmdButton stays
                // null and the user gets the "no longer have access" message below.
                if (cmdButton == null && Global.selectedOrgID != Global.orgToLaunch)
                {
                    int itemToSelect = 0;
                    int counter = 0;
                    // Finds the position of the wanted org in the combo box; the last match wins
                    // and 0 is kept when none matches, e.g. ids [5, 9, 7] with orgToLaunch 9 gives
                    // index 1.
                    foreach (var o in mainWindow.orgList.ItemsSource)
                    {
                        if (((OrgComboBoxPairs)o).OrgId == Global.orgToLaunch)
                            itemToSelect = counter;
                        counter++;
                    }

                    Global.orgChanging = true;
                    mainWindow.orgList.SelectedIndex = itemToSelect;

                    // Polls every 100 ms until Global.orgChanging is cleared, so the org's buttons
                    // exist before FindUid looks for the app.
                    while (Global.orgChanging == true)
                    {
                        await System.Threading.Tasks.Task.Delay(100);
                    }

                    cmdButton = MainWindow.FindUid(Global.appToLaunch);
                }

                if (cmdButton == null)
                {
                    Global.ShowInfoMsg("You no longer have access to run this application.", "Missing Permissions", TaskDialogIcon.Information, false, false);
                    return;
                }

                bool appIsRunning = false;
                AppConfig appConfig = (AppConfig)cmdButton.Tag;
                if (Global.runningApps.ContainsKey(appConfig.AppKey))
                {
                    // If focusing the recorded process fails, appIsRunning stays false and the app
                    // is downloaded and started again.
                    appIsRunning = Global.SetAppFocus(int.Parse(Global.runningApps[appConfig.AppKey]));
                }
                if (!appIsRunning)
                {
                    if (appConfig.DeployPath == null)
                    {
                        MessageBox.Show("Missing Deployment Path", Global.AppTitle,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The button stays disabled and the wait cursor shown until the cleanup after
                    // the launch or the catch block below.
                    cmdButton.IsEnabled = false;
                    System.Windows.Forms.Application.UseWaitCursor = true;
                    Stopwatch watch = new Stopwatch();
                    watch.Start();

                    Global.LogEvent("Launch: " + appConfig.DisplayName);
                    Global.SetStatus("Downloading application...");
                    var cbp = (OrgComboBoxPairs)mainWindow.orgList.SelectedItem;
                    // While the org list is being reloaded no org is selected, so this waits for
                    // the selection to come back.
                    if (cbp == null)
                        do
                        {
                            await System.Threading.Tasks.Task.Delay(100);
                            cbp = (OrgComboBoxPairs)mainWindow.orgList.SelectedItem;
                        }
                        while (cbp == null);

                    string zipFileName;
                    if (Global.is64Bit)
                    {
                        // On 64-bit the x64 zip is used, falling back to the x86 one when no x64
                        // zip is configured; 32-bit always takes the x86 zip.
                        zipFileName = string.IsNullOrEmpty(appConfig.ZipLocation64) ? appConfig.ZipLocation86 : appConfig.ZipLocation64;
                    }
                    else
                    {
                        zipFileName = appConfig.ZipLocation86;
                    }
                    // Each org gets its own folder under the install path, named after the org.
                    string fullInstallPath = Path.Combine(Global.installPath, cbp.OrgName);
                    var downloadResults = await BlobHelper.Download(cbp.OrgId, fullInstallPath, zipFileName, forceDownload);

                    watch.Stop();
                    await SQL.LogTelemetry(User.session, 30, Global.useSQLServer, User.hash, cbp.OrgId, appConfig.AppKey, (int)watch.ElapsedMilliseconds);
                    Global.LogEvent("Get Zip: " + watch.ElapsedMilliseconds + " ms");

                    // An empty DownloadPath is how the download reports failure; in that case
                    // nothing is unzipped or started, but the cleanup below still runs.
                    bool success = downloadResults.DownloadPath != string.Empty;
                    if (success)
                    {
                        success = await UnzipApp(downloadResults, fullInstallPath, appConfig, zipFileName, cbp);
                    }
                    if (success)
                    {
                        // Assumes the button content is a DockPanel whose child 0 is the app image
                        // and child 2 the maintenance icon; any other layout throws into the catch
                        // block.
                        DockPanel buttonPanel = (DockPanel)cmdButton.Content;
                        Image img = (Image)buttonPanel.Children[0];
                        Image maintenanceIcon = (Image)buttonPanel.Children[2];
                        string iconPath = Global.GetIconPath(appConfig);
                        img.Source = ImageHelper.GetLocalBitmapImage(new Uri(iconPath));
                        maintenanceIcon.Visibility = Visibility.Hidden;
                        Global.SetStatus("Launching " + appConfig.DisplayName);
                        // The flag after the machine name is true when the launch came from
                        // Global.appToLaunch; the machine name is sent only when the org asks for
                        // it.
                        await SQL.LogLaunch(User.session, cbp.OrgId, User.hash, appConfig.AppKey, Global.deviceId, cbp.LogMachineName ? Global.machineName : string.Empty,!string.IsNullOrEmpty(Global.appToLaunch),cbp.PrivateLabel);
                        // The folder passed here is the same folder UnzipApp extracted into.
                        RunApp(Path.Combine(fullInstallPath, appConfig.DeployPath), appConfig);
                    }

                    System.Windows.Forms.Cursor.Current = Cursors.Default;
                    System.Windows.Forms.Application.UseWaitCursor = false;
                    cmdButton.IsEnabled = true;
                    Global.SetStatus("Ready");

                    if (Global.lastAppLoad <= DateTime.UtcNow.AddMinutes(Global.appRefreshInterval))
                    {
                        Global.LogEvent("Refreshing Apps");
                        await mainWindow.GetOrgs(false);
                    }
                }
            }
            catch (Exception e)
            {
                // A failed launch gives the button back and clears the wait cursor, as a finished
                // one does.
                if (cmdButton != null) cmdButton.IsEnabled = true;
                System.Windows.Forms.Application.UseWaitCursor = false;

                // An exception with this HResult is reported as Access being missing or corrupt,
                // not through the general error dialog.
                if (e.HResult == -2147467259)
                {
                    Global.ShowInfoMsg("It appears Microsoft Access has been removed or is corrupt.  Please upload a new copy."
                        + Environment.NewLine + Environment.NewLine +
                        "Please install Access or the Access Runtime and restart the " + Global.AppName + ".", "Microsoft Access Missing", TaskDialogIcon.Warning, false, false);
                    return;
                }

                Global.ShowErrorMsg(e);
            }
        }

        /// <summary>
        /// Returns true when the start file is ready to run and false when the user has already
        /// been told why not; other errors are rethrown to AppStart.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> UnzipApp(DownloadResults downloadResults, string extractPath, AppConfig appConfig, string zipFileName, OrgComboBoxPairs org)
        {
            string fullExtractPath = Path.Combine(extractPath, appConfig.DeployPath);

            // Extraction is skipped only when the config does not force it, the zip was not
            // freshly downloaded and the start file already exists on disk.
            if (!appConfig.AlwaysUnzip && !downloadResults.NewDownload)
            {
                string appPath = Global.is64Bit && !string.IsNullOrEmpty(appConfig.StartCommand64) ? appConfig.StartCommand64 : appConfig.StartCommand86;

                if (File.Exists(Path.Combine(fullExtractPath, appPath)))
                {
                    return true;
                }

            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            Global.SetStatus("Unzipping application...");

            bool retryDownload = false;
            bool extracting = true;
            while (extracting)
            {
                try
                {
                    // Overwrites existing files, so an update replaces the previous copy in place.
                    ZipFile.ExtractToDirectory(downloadResults.DownloadPath, fullExtractPath, true);
                    extracting = false;
                }
                catch (Exception ex)
                {
                    switch (ex.HResult)
                    {
                        // Files held open by a running copy stop the update, and the caller then
                        // starts nothing.
                        case -2147024864:
                            MessageBox.Show("Files are in use and cannot be updated.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        // The first failure of this kind downloads the zip again with force and
                        // loops to extract the new copy; a second failure downloads once more,
                        // shows the message and returns false.
                        case -2146233087:
                            Global.LogEvent("Downloaded file appears to be corrupt, redownloading file.");
                            Global.LogEvent(ex.Message);
                            downloadResults = await BlobHelper.Download(org.OrgId, extractPath, zipFileName, true);
                            if (retryDownload)
                            {
                                Global.LogEvent("File appears to be corrupt in Azure Storage.");
                                MessageBox.Show("File appears to be corrupt in Azure Storage.  Please upload a new copy.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                                return false;
                            }

                            retryDownload = true;
                            break;
                        default:
                            // Any other failure goes to AppStart, which shows it and starts
                            // nothing.
                            throw;
                    }
                }
            }
            // The timing covers every extraction attempt, including any download done for a retry.
            watch.Stop();
            await SQL.LogTelemetry(User.session, 40, Global.useSQLServer, User.hash, org.OrgId, appConfig.AppKey, (int)watch.ElapsedMilliseconds);
            Global.LogEvent("Unzip: " + watch.ElapsedMilliseconds + " ms");
            return true;
        }

        /// <summary>
        /// Any exception from starting the app is shown here, so it never reaches AppStart and the
        /// normal cleanup there still runs.
        /// </summary>
        static void RunApp(string extractPath, AppConfig appConfig)
        {
            try
            {
                string appPath = Global.is64Bit && !string.IsNullOrEmpty(appConfig.StartCommand64) ? appConfig.StartCommand64 : appConfig.StartCommand86;
                // Looks for the first space after the first dot so that arguments after the file
                // name are cut off before the extension is read. For "Tool.exe -q" the space is at
                // 8 and ".exe" is read from "Tool.exe"; for "My App.exe" no space follows the dot,
                // so the whole string gives ".exe".
                var end = appPath.IndexOf(".", 0);
                var next = appPath.IndexOf(" ", end + 1);
                string fileExtension;
                if (next != -1)
                {
                    fileExtension = Path.GetExtension(appPath.Substring(0, next));
                }
                else
                {
                    fileExtension = Path.GetExtension(appPath);
                }

                // The match is exact, so any extension not in this list, including these in other
                // letter cases, is handed to Access.
                switch (fileExtension)
                {
                    case ".exe":
                    case ".ps1":
                    case ".cmd":
                    case ".bat":
                    case ".vbs":
                    case ".vbe":
                    case ".xlsx":
                    case ".xls":
                    case ".doc":
                    case ".docx":
                        RunOtherApp(extractPath, appConfig, fileExtension);
                        break;

                    default:
                        RunAccessApp(extractPath, appConfig);
                        break;
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }
        /// <summary>
        /// Starts a non-Access file from the install folder and minimizes the main window;
        /// arguments in the start command are not passed on.
        /// </summary>
        private static void RunOtherApp(string extractPath, AppConfig appConfig, string ext)
        {
            string appPath = Global.is64Bit && !string.IsNullOrEmpty(appConfig.StartCommand64) ? appConfig.StartCommand64 : appConfig.StartCommand86;
            // Quotes the full path so a path with spaces stays one file name.
            string exePath = '\"' + Path.Combine(extractPath, appPath) + '\"';

            var beginFileName = exePath.IndexOf(ext, 0);
            // Cuts everything after the first occurrence of the extension and puts back the
            // closing quote, e.g. "C:\apps\run.cmd /q" in quotes becomes "C:\apps\run.cmd" in
            // quotes.
            exePath = exePath.Substring(0, beginFileName + ext.Length) + exePath.Substring(exePath.Length - 1);

            // The quotes are stripped again for the existence check.
            if ((!File.Exists(exePath.Substring(1, exePath.Length - 2))))
            {
                MessageBox.Show("Can not find the file " + exePath, Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                string appName = string.Empty;
                string arguments = string.Empty;
                using Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();

                switch (ext)
                {
                    case ".exe":
                    case ".bat":
                    case ".cmd":
                        startInfo.CreateNoWindow = true;
                        startInfo.UseShellExecute = false;
                        appName = exePath;
                        break;
                    // Office documents go through the shell, which opens them with whatever
                    // program is registered for the type.
                    case ".xlsx":
                    case ".xls":
                    case ".docx":
                    case ".doc":
                        startInfo.CreateNoWindow = false;
                        startInfo.UseShellExecute = true;
                        appName = exePath;
                        break;
                    // PowerShell gets the script through -file and keeps its session open with
                    // -noexit.
                    case ".ps1":
                        appName = "powershell.exe";
                        arguments = @" ""-noexit"" ""-file"" " + exePath;
                        startInfo.CreateNoWindow = true;
                        startInfo.UseShellExecute = false;
                        break;
                    case ".vbs":
                    case ".vbe":
                        appName = exePath;
                        startInfo.CreateNoWindow = true;
                        startInfo.UseShellExecute = true;
                        break;
                    default:
                        break;
                }

                startInfo.FileName = appName;
                startInfo.Arguments = arguments;
                Global.LogEvent(startInfo.FileName);
                process.StartInfo = startInfo;
                process.Start();
                mainWindow.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }

        }
        /// <summary>
        /// Starts the Access database with an installed Access chosen to suit the config's target
        /// or minimum version, and records the process so AppStart can refocus it later.
        /// </summary>
        private static void RunAccessApp(string extractPath, AppConfig appConfig)
        {
            try
            {
                string msgText = string.Empty;
                bool goodToRun = true;
                var appPath = Global.is64Bit && !string.IsNullOrEmpty(appConfig.StartCommand64) ? appConfig.StartCommand64 : appConfig.StartCommand86;
                using Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();


                //Verify the correct version of Access is available
                KeyValuePair<int, string> accessVersionKVP;
                KeyValuePair<int, (string, string)> msaccessPath;

                // A target version of 255 is treated like no target; an exact target takes
                // priority over a minimum version.
                if (appConfig.AccessTargetVersion != null && appConfig.AccessTargetVersion != 255)
                {
                    // When the target version is not installed, FirstOrDefault returns a default
                    // pair whose path is null, which is how the missing version is detected.
                    msaccessPath = Global.dictInstalledAccessVersions.FirstOrDefault(x => x.Key == appConfig.AccessTargetVersion);
                    if (string.IsNullOrEmpty(msaccessPath.Value.Item1))
                    {
                        accessVersionKVP = Global.dictAccessVersions.FirstOrDefault(x => x.Key == appConfig.AccessTargetVersion);
                        msgText = "This application only works with " + accessVersionKVP.Value + ".";
                        goodToRun = false;
                    }
                }
                else if (appConfig.AccessMinimumVersion != null && appConfig.AccessMinimumVersion != 255)
                {
                    // The minimum is checked against the first installed version the dictionary
                    // enumerates, not against every installed version.
                    msaccessPath = Global.dictInstalledAccessVersions.First();

                    if (msaccessPath.Key < appConfig.AccessMinimumVersion)
                    {
                        accessVersionKVP = Global.dictAccessVersions.FirstOrDefault(x => x.Key == appConfig.AccessMinimumVersion);
                        msgText = "This requires " + accessVersionKVP.Value + " or later.";
                        goodToRun = false;
                    }
                }
                else
                {
                    msaccessPath = Global.dictInstalledAccessVersions.First();
                }

                //Launch Access
                if (goodToRun)
                {
                    // Runs with the key of the chosen Access version, for the whole install
                    // folder.
                    Global.CheckTrustedLocation(Global.installPath, msaccessPath.Key.ToString());

                    // Item2 of the installed-version value is the folder that holds MSACCESS.EXE.
                    startInfo.FileName = Path.Combine(msaccessPath.Value.Item2, "MSACCESS.EXE");
                    string arguments = '\"' + Path.Combine(extractPath, appPath) + '\"';

                    if (appConfig.Runtime)
                    {
                        arguments += " /runtime";
                    }
                    if (!string.IsNullOrEmpty(appConfig.StartMacro))
                    {
                        arguments += " /x " + appConfig.StartMacro;
                    }
                    // Builds the /cmd value from the config's own command, then the user's email
                    // (or its part up to and including the "@" when emails are not stored), then
                    // the groups, joined by "|"; with no StartCmd it begins directly with the
                    // email part.
                    string startCmd = appConfig.StartCmd + (!String.IsNullOrEmpty(appConfig.StartCmd) ? "|" : "");
                    startCmd += Global.storeUserEmail ? User.email : User.email.Substring(0, User.email.IndexOf("@") + 1);
                    startCmd += "|" + User.groups;
                    arguments += " /cmd " + startCmd;
                    startInfo.Arguments = arguments;
                    Global.LogEvent(startInfo.FileName);
                    // The arguments carry user data, which is why they are logged with the extra
                    // flag.
                    Global.LogEvent(startInfo.Arguments,true);
                    process.StartInfo = startInfo;

                    process.Start();
                    // Replaces any older entry for this app, since Add throws on a duplicate key.
                    if (Global.runningApps.ContainsKey(appConfig.AppKey))
                    {
                        Global.runningApps.Remove(appConfig.AppKey);
                    }
                    Global.runningApps.Add(appConfig.AppKey, process.Id.ToString());
                    mainWindow.WindowState = WindowState.Minimized;
                }
                else
                {
                    Global.LogEvent(msgText, true);
                    MessageBox.Show(msgText, Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }
        /// <summary>
        /// The shortcut points at a small JSON file inside the app's install folder, not at the
        /// database itself.
        /// </summary>
        public static void CreateDesktopShortcut(AppConfig appConfig, ComboBox orgList)
        {
            try
            {
                string appName = appConfig.DisplayName?? appConfig.AppName;
                // The file name is the display name (or the app name when none is set) plus
                // Global.appExtention, in the selected org's deploy folder.
                string targetApp = Path.Combine(Global.installPath, Global.selectedOrg, appConfig.DeployPath, appName + Global.appExtention);

                if (!Directory.Exists(Path.GetDirectoryName(targetApp)))//This will be necessary if the app has never been run before
                {
                    Global.ShowInfoMsg("It appears this application has not been launched on this machine.  Please launch the application, then create the shortcut."
                        , "Can't Create Shortcut", TaskDialogIcon.Information, false, false);
                    return;
                }

                // Written before the shortcut so the target file exists when the shortcut is
                // saved.
                DblaunchFileCreate(appConfig, targetApp);

                var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                WshShell shell = new WshShell();
                // Uses the same name as the target file, so a second shortcut for the same app
                // replaces the first.
                string shortcutAddress = Path.Combine(desktop, appName + ".lnk");
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutAddress);
                shortcut.TargetPath = targetApp;
                // Only a .ico file already on disk is used as the icon; otherwise the shortcut
                // keeps its default icon.
                if(appConfig.Icon.EndsWith(".ico") && File.Exists(Global.GetIconPath(appConfig)))
                {
                    shortcut.IconLocation = Global.GetIconPath(appConfig);
                }
                shortcut.WindowStyle = 7;
                shortcut.Description = appConfig.DisplayName;
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Records which app and which currently selected org the shortcut is for, as JSON with
        /// default Newtonsoft settings.
        /// </summary>
        private static void DblaunchFileCreate(AppConfig appConfig, string dblaunchFile)
        {
            var shortcutFile = new ShortcutFile
            {
                AppID = appConfig.AppKey,
                OrgID = Global.selectedOrgID,
            };

            // File.CreateText replaces any existing file, so each call rewrites the launch file.
            using (StreamWriter file = File.CreateText(dblaunchFile))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(file, shortcutFile);
            }
        }
    }
}
