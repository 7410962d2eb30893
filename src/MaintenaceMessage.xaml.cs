/*
 * Shows a maintenance-mode warning and counts down a fixed number of seconds before shutting down
 * another running process. The caller must set appProcess, appConfig and shutdownMessage before
 * the window loads, because the load handler and every timer tick read them. A one-second
 * DispatcherTimer counts a circular progress bar down. At zero, KillProcess asks the process to
 * close its main window; if it survives, the countdown restarts in forced mode and the next expiry
 * kills it. The window closes itself once the process has exited, or when an admin cancels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Syncfusion.UI.Xaml.ProgressBar;

namespace lorvaNia
{
    public partial class MaintenaceMessage : Window
    {
        #region Constructor
        /// <summary>
        /// GetWindowLong and SetWindowLong are used as a pair: read the current style bits, then
        /// write them back with one bit cleared.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        //get window style
        private const int GWL_STYLE = -16;

        //Style constant to remove system menu
        private const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Dereferenced on every tick and in KillProcess, so it must be assigned before the window
        /// is shown.
        /// </summary>
        public Process appProcess;
        public AppConfig appConfig;
        public string shutdownMessage;

        public DispatcherTimer timer;
        /// <summary>
        /// Stays false during the first countdown, when KillProcess only asks the process to close.
        /// It is set true after that fails, so the next expiry calls Kill instead.
        /// </summary>
        private bool forceShutdown;

        public MaintenaceMessage()
        {
            InitializeComponent();

            //to remove app icon from Title bar
            this.Loaded += new RoutedEventHandler(ToolWindow_Loaded);
        }

        private void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //to remove app icon from Title bar
            var hwnd = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU removes the title-bar icon and system menu, including the close
            // button. This runs on Loaded because the native handle only exists once the window
            // has been created.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
        #endregion Constructor

        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = Global.AppTitle + " Maintenace Mode";

            //build the app name message
            TextBlock appNameMsg = new TextBlock { TextWrapping = TextWrapping.WrapWithOverflow };
            appNameMsg.Inlines.Add(new Run(appConfig.DisplayName) { FontWeight = FontWeights.Bold });
            appNameMsg.Inlines.Add(" has been placed in Maintenance Mode and all users are required to exit the application immediately.");
            appNameMsg.Inlines.Add(new LineBreak());
            // Global.shutdownTimer is a count of seconds, because the timer removes one unit of
            // progress per one-second tick.
            appNameMsg.Inlines.Add("This application will automatically close in " + Global.shutdownTimer.ToString() + " seconds.");
            appNameMsg.Inlines.Add(new LineBreak());
            appNameMsg.Inlines.Add(new LineBreak());
            appNameMsg.Inlines.Add("More information:");
            appNameMsg.Inlines.Add(new LineBreak());
            appNameMsg.Inlines.Add(new Run(shutdownMessage) { Foreground = Brushes.MediumBlue, FontStyle = FontStyles.Oblique, FontWeight = FontWeights.DemiBold });

            LblAppName.Content = appNameMsg;

            // Only admins get the cancel button, which closes this window without touching the
            // process. Hidden keeps the button's layout space.
            if (User.isAdmin)
            {
                BtnAdminCancel.Visibility = Visibility.Visible;
            }
            else
            {
                BtnAdminCancel.Visibility = Visibility.Hidden;
            }

            //initialize the progress bar. 
            MaintenaceProgress.Maximum = Global.shutdownTimer;
            // The bar starts full and drains toward zero.
            MaintenaceProgress.Progress = Global.shutdownTimer;
            MaintenaceProgress.ShowProgressValue = true;
            MaintenaceProgress.TrackInnerRadius = 0;
            MaintenaceProgress.TrackOuterRadius = .7;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (s, o) =>
            {
                MaintenaceProgress.Progress--;

                //If the application being closed is no longer running. Close the window. 
                if (appProcess.HasExited)
                {
                    CommonClose();
                }

                //editing the color of the progress bar, based on remaining time
                if (MaintenaceProgress.Progress == (Global.shutdownTimer / 4))
                {
                    MaintenaceProgress.ProgressColor = Brushes.Firebrick;
                }

                if (MaintenaceProgress.Progress <= 0)
                {
                    //Timer has completed. Now forcing the application shutdown
                    MaintenaceProgress.Progress = 0;
                    MaintenaceProgress.ProgressColor = Brushes.Firebrick;
                    MaintenaceProgress.TrackColor = Brushes.LightCoral;
                    // Stopping here keeps further ticks from firing while KillProcess waits.
                    timer.Stop();
                    KillProcess();
                }
            };
            timer.Start();
        }

        private void BtnAdminCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonClose();
        }

        private void KillProcess()
        {
            // Stops the countdown even when reached from the Exit Now button mid-countdown.
            timer.Stop();

            if (appProcess.HasExited == false)
            {
                if (!forceShutdown)
                {
                    //Force messages to window
                    Global.SetAppFocus(appProcess.Id);
                    appProcess.CloseMainWindow();
                    // This sleep runs on the UI thread, so this window does not respond for those
                    // two seconds.
                    Thread.Sleep(2000); //wait for two seconds for the close to occur
                }
                else
                {
                    appProcess.Kill();
                    CommonClose();
                    return;
                }
            }

            //if its still not closed after the last close command, we need to do something more drastic.
            if (appProcess.HasExited == false)
            {
                // Gives the process a second full countdown. When it expires, forceShutdown sends
                // KillProcess down the Kill branch.
                forceShutdown = true;
                MaintenaceProgress.Maximum = Global.shutdownTimer;
                MaintenaceProgress.Progress = Global.shutdownTimer;
                timer.Start();
            }
            else
            {
                CommonClose();
            }
        }

        /// <summary>
        /// Skips the remaining countdown. In forced mode this kills the process at once.
        /// </summary>
        private void BtnExitNow_Click(object sender, RoutedEventArgs e)
        {
            KillProcess();
        }

        private void CommonClose()
        {
            // Stopping first ensures no tick runs against a window that has already closed.
            timer.Stop();
            this.Close();
        }


        #endregion Events
    }
}
