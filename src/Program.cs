/*
 * Runs the app as a single instance. It looks for another process with the same name, treating a
 * ".vshost" debug host as the same app. If none is found, it creates App and MainWindow, passes
 * the arguments to MainWindow.HandleParameter and runs. If one is running without arguments, its
 * window is restored and brought forward; with arguments, they are joined and sent to that window
 * via UnsafeNative.SendMessage, and this process then exits.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace lorvaNia
{
    public static class Program
    {
        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// ShowWindow command that restores a minimized window.
        /// </summary>
        private const int SW_RESTORE = 9;

        [STAThread]
        public static void Main(string[] args)
        {
            // sometimes during debugging we're running lorvaNia.vshost
            var proc = System.Diagnostics.Process.GetCurrentProcess();
            // Strips ".vshost" so the debug host and the plain executable match each other.
            string processName = proc.ProcessName.Replace(".vshost", "");

            //If the process is already running
            var runningInstance = System.Diagnostics.Process.GetProcesses().FirstOrDefault(x =>
                      (x.ProcessName == processName
                      || x.ProcessName == proc.ProcessName
                      || x.ProcessName == proc.ProcessName + ".vshost")
                      && x.Id != proc.Id);

            //If another instance of the app is not running
            if (runningInstance == null)
            {
                var application = new App();
                var mainWindow = new MainWindow();
                // Arguments are handed over before Run starts the message loop.
                MainWindow.HandleParameter(args);
                application.Run(mainWindow);
            }
            else if (runningInstance != null && args.Length == 0)
            {
                var hWnd = runningInstance.MainWindowHandle;

                // Iconic means that the window is minimized
                // A minimized window will not make a sound when SetForegroundWindow is called.
                if (IsIconic(hWnd))
                {
                    ShowWindow(hWnd, SW_RESTORE);
                }
                SetForegroundWindow(hWnd);
            }
            else
            {
                // Arguments are joined with single spaces into one message string.
                var msg = string.Join(" ", args);
                UnsafeNative.SendMessage(runningInstance.MainWindowHandle, msg);
            }
        }

        public static void Shutdown()
        {
            // Ends the WPF application through the current Application instance.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
