using DeviceId;
using Microsoft.Win32;
using Notification.Wpf;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace lorvaNia
{
    /// <summary>
    /// The launcher's settings and shared state, and the helpers that every window uses. Its
    /// static fields create no window, so the non-UI members run without WPF.
    /// </summary>
    public static class Global
    {
        public enum LogEventsTypes
        {
            GetConnStr,
            GetStoreKey,
        }

        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_RESTORE = 9;

        /// <summary>
        /// AppTitle below copies AppName when the class initialises, so AppName must stay declared
        /// first; a later change to AppName moves neither AppTitle nor installPath.
        /// </summary>
        public static string AppName = "lorvaNia";
        public static string AppTitle = AppName;
        public static string PrivateLabelName;
        public static string PrivateLabelUrl;

        public static string Version;
        public static string ClientExeName = "lorvaNia.exe";
        public static string UpdateAppCast = "https://updates.vendor.example/lorvaNia/AppCast.xml";

        public static int updateTimerInitalSec = 30;
        public static int updateTimerMin = 60;
        public static int maintenanceModeInital = 1;
        public static int maintenanceMode = 5;

        // Negative: how many minutes ago the last toast or the last app load must be.
        public static int lastToastNotificationInterval = -60;
        public static int appRefreshInterval = -60;
        public static DateTime? lastToastNotification = null;
        public static DateTime lastAppLoad;

        public static int shutdownTimer = 60;

        public static int maxContainerGB = 5;
        public static int maxFileMB = 20;

        /// <summary>
        /// For example, %LOCALAPPDATA%\lorvaNia.
        /// </summary>
        public static string installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName);
        public static string appExtention = ".dblaunch";

        /// <summary>
        /// Reports the OS, not the process: a 32-bit process on 64-bit Windows still gets true.
        /// </summary>
        public static bool is64Bit = Environment.Is64BitOperatingSystem;
        public static string machineName = Environment.MachineName;
        public static string deviceId;

        public static bool useSQLServer = true;

        public static bool inDemoMode;
        public static bool clientLoaded;
        public static bool orgChanging;
        public static string selectedOrg;
        public static string selectedOrgID;
        public static string primaryStorageName;
        public static string primaryStorageKey;
        public static string secondaryStorageName;
        public static string secondaryStorageKey;
        public static bool storeUserEmail;
        public static string appToLaunch;
        public static string orgToLaunch;

        public static Dictionary<string, string> runningApps = new Dictionary<string, string>();

        /// <summary>
        /// Keys are Office major versions, formatted into the "{0}.0" registry paths, so 16 looks
        /// under 16.0. A version gets detected only once it has a key here.
        /// </summary>
        public static Dictionary<int, string> dictAccessVersions = new Dictionary<int, string>
        {
            { 12, "Access 2007" },
            { 14, "Access 2010" },
            { 15, "Access 2013" },
            { 16, "Access 2016" },
        };

        public static Dictionary<int, (string, string)> dictInstalledAccessVersions = new Dictionary<int, (string, string)>();

        /// <summary>
        /// Shared by all requests and never disposed. The Bearer token goes on each
        /// HttpRequestMessage, not on DefaultRequestHeaders, so calls running at once never see
        /// each other's token.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        public static void GetDeviceID()
        {
            // Built from machine name, user name and OS version, so it changes when any of them
            // does, and two users on one machine get different IDs.
            deviceId = new DeviceIdBuilder().AddMachineName().AddUserName().AddOsVersion().ToString();
        }

        /// <summary>
        /// Fills dictInstalledAccessVersions, newest first, from Access's InstallRoot of an MSI or
        /// a Click-to-Run install.
        /// </summary>
        public static void LoadAccessVersions()
        {
            // Without this, a second call would throw on Add for a key that is already there.
            dictInstalledAccessVersions.Clear();
            // Tried in order: MSI 64-bit, MSI WOW6432Node, then the same two under Click-to-Run's
            // virtual registry. The first that qualifies wins.
            string[] roots =
            {
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\{0}.0\Access\InstallRoot",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Office\{0}.0\Access\InstallRoot",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Microsoft\Office\{0}.0\Access\InstallRoot",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\WOW6432Node\Microsoft\Office\{0}.0\Access\InstallRoot",
            };
            foreach (var version in dictAccessVersions.OrderByDescending(x => x.Key))
            {
                // A missing key gives null. A Path whose folder has no MSACCESS.EXE, such as one
                // left behind after an uninstall, is skipped.
                string path = roots.Select(x => Registry.GetValue(string.Format(x, version.Key), "Path", null) as string)
                    .FirstOrDefault(x => !string.IsNullOrEmpty(x) && File.Exists(Path.Combine(x, "MSACCESS.EXE")));
                if (path != null)
                {
                    dictInstalledAccessVersions.Add(version.Key, (version.Value, path));
                }
            }
        }

        /// <summary>
        /// Makes path, with its subfolders, an Access trusted location of that version ("16" for
        /// 16.0) for the current user, if it is not one yet.
        /// </summary>
        public static void CheckTrustedLocation(string path, string version)
        {
            string locationsKey = $@"Software\Microsoft\Office\{version}.0\Access\Security\Trusted Locations";
            // CreateSubKey opens the key, or creates it when Access has never written it.
            using (RegistryKey locations = Registry.CurrentUser.CreateSubKey(locationsKey))
            {
                foreach (string name in locations.GetSubKeyNames())
                {
                    using (RegistryKey location = locations.OpenSubKey(name))
                    {
                        // Matching ignores case and a trailing backslash, so "C:\Apps\" equals
                        // "c:\apps". If location is null, the first test fails, so the second
                        // never touches it. A matching path without AllowSubfolders = 1 does not
                        // count.
                        if (string.Equals((location?.GetValue("Path") as string)?.TrimEnd('\\'), path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)
                            && Equals(location.GetValue("AllowSubfolders"), 1))
                        {
                            return;
                        }
                    }
                }

                // The subkey name is fixed, so a call with another path overwrites this program's
                // earlier location instead of adding a second one.
                using (RegistryKey location = locations.CreateSubKey(AppName))
                {
                    // Always stored with exactly one trailing backslash.
                    location.SetValue("Path", path.TrimEnd('\\') + "\\");
                    location.SetValue("AllowSubfolders", 1, RegistryValueKind.DWord);
                    location.SetValue("Description", AppName + " applications");
                }
            }
        }

        /// <summary>
        /// Makes files ending in appExtention open with this program, the file path as its
        /// argument, and returns true when that is so.
        /// </summary>
        public static bool CheckFileAssoc()
        {
            try
            {
                string progId = AppName + appExtention;
                // For example "C:\...\lorvaNia.exe" "%1". The quotes keep a path with spaces as
                // one argument.
                string command = "\"" + Process.GetCurrentProcess().MainModule.FileName + "\" \"%1\"";
                // HKCU\Software\Classes is per user and needs no administrator rights.
                using (RegistryKey extension = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + appExtention))
                using (RegistryKey open = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progId + @"\shell\open\command"))
                {
                    if (extension.GetValue(null) as string != progId)
                    {
                        extension.SetValue(null, progId);
                    }
                    if (open.GetValue(null) as string != command)
                    {
                        open.SetValue(null, command);
                    }
                    // Read back, so a write that did not take effect gives false.
                    return extension.GetValue(null) as string == progId && open.GetValue(null) as string == command;
                }
            }
            catch (Exception ex)
            {
                ShowErrorMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// Brings the process's main window to the front, restoring it when minimised; false when
        /// the process is gone.
        /// </summary>
        public static bool SetAppFocus(int processId)
        {
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    if (process.HasExited)
                    {
                        return false;
                    }
                    IntPtr hWnd = process.MainWindowHandle;
                    if (IsIconic(hWnd))
                    {
                        ShowWindow(hWnd, SW_RESTORE);
                    }
                    UnsafeNative.SetForegroundWindow(hWnd);
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// The app's icon file when it is in its deploy folder, else the default icon among the
        /// program's resources; an absolute path or URI either way.
        /// </summary>
        public static string GetIconPath(AppConfig appConfig)
        {
            if (!string.IsNullOrEmpty(appConfig.Icon) && !string.IsNullOrEmpty(appConfig.DeployPath))
            {
                // Path.Combine skips an empty segment, so a null selectedOrg gives
                // installPath\DeployPath\Icon. A rooted DeployPath or Icon drops everything before
                // it.
                string iconPath = Path.Combine(installPath, selectedOrg ?? string.Empty, appConfig.DeployPath, appConfig.Icon);
                if (File.Exists(iconPath))
                {
                    return iconPath;
                }
            }
            return ImageHelper.AssetUri + "appIcon-40.png";
        }

        /// <summary>
        /// True when the machine has a working network connection. With logOffline, a missing one
        /// is written to the log.
        /// </summary>
        public static async Task<bool> IsConnectedToInternetAsync(bool logOffline = false)
        {
            // Only reports that some interface is up; no server is contacted.
            bool connected = await Task.Run(NetworkInterface.GetIsNetworkAvailable);
            if (!connected && logOffline)
            {
                LogEvent("No network connection found");
            }
            return connected;
        }

        /// <summary>
        /// The body of a GET of url, with the token as a Bearer authorization when given. On failure
        /// the error is logged and the result is empty.
        /// </summary>
        public static async Task<string> GetHttpContentWithToken(string url, string token = null)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    if (token != null)
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    using (HttpResponseMessage response = await httpClient.SendAsync(request))
                    {
                        // A non-success status throws and ends in the catch. Callers therefore
                        // cannot tell a failure from an empty body.
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // The URL is logged, but the token never is.
                LogEvent("Error getting " + url + ": " + ex.Message);
                return string.Empty;
            }
        }

        public static bool IsValidEmail(string email)
        {
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static void SetStatus(string status)
        {
            // Callable from any thread; it blocks until the UI thread has run it. Without a WPF
            // application it does nothing, and before MainWindow exists the status is dropped.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is MainWindow mainWindow)
                {
                    mainWindow.lblStatus.Text = status;
                }
            });
        }

        /// <summary>
        /// Appends a time-stamped line to the Logs tab; with writeDebug, to the debugger's output
        /// too.
        /// </summary>
        public static void LogEvent(string text, bool writeDebug = false)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + text + Environment.NewLine;
            if (writeDebug)
            {
                Debug.Write(line);
            }
            // As in SetStatus, a line logged before MainWindow exists is lost, except the Debug
            // copy.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is MainWindow mainWindow)
                {
                    mainWindow.txtLogs.AppendText(line);
                }
            });
        }

        public static void ShowErrorMsg(Exception ex, bool showMsg = true)
        {
            // The log gets the full stack; the user sees only Message.
            LogEvent(ex.ToString());
            if (showMsg)
            {
                MessageBox.Show(ex.Message, AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the message with Yes and No, or with OK, and returns the button pressed. With
        /// logMessage, the message is written to the log too.
        /// </summary>
        public static MessageBoxResult ShowInfoMsg(string message, string caption, TaskDialogIcon icon, bool yesNo, bool logMessage)
        {
            if (logMessage)
            {
                LogEvent(caption + ": " + message);
            }
            using (TaskDialog dialog = new TaskDialog())
            {
                dialog.WindowTitle = AppTitle;
                dialog.MainIcon = icon;
                dialog.MainInstruction = caption;
                dialog.Content = message;
                if (yesNo)
                {
                    dialog.Buttons.Add(new TaskDialogButton(ButtonType.Yes));
                    dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));
                }
                else
                {
                    dialog.Buttons.Add(new TaskDialogButton(ButtonType.Ok));
                }

                // Any other result, including null, maps to None.
                switch (dialog.ShowDialog()?.ButtonType)
                {
                    case ButtonType.Yes:
                        return MessageBoxResult.Yes;
                    case ButtonType.No:
                        return MessageBoxResult.No;
                    case ButtonType.Ok:
                        return MessageBoxResult.OK;
                    default:
                        return MessageBoxResult.None;
                }
            }
        }

        public static void ToastNotification(string title, string message, NotificationType type)
        {
            // The toast goes to an area named "WindowArea", so a window's NotificationArea needs
            // that Name to show it in place.
            new NotificationManager().Show(title, message, type, "WindowArea");
        }
    }
}
