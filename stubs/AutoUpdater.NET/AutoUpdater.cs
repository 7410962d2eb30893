// Stand-in for AutoUpdater.NET, written for lorvaNia: the package is not served here. It reads the
// update feed (an XML file whose item holds version, url and mandatory), compares the feed's
// version with the running program's and downloads the update file.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public delegate void ApplicationExitEventHandler();

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class Mandatory
    {
        public bool Value { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public Mandatory Mandatory { get; set; } = new Mandatory();
        /// <summary>The feed's version.</summary>
        public string CurrentVersion { get; set; }
        /// <summary>The running program's version.</summary>
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>The folder that DownloadUpdate writes the update file to.</summary>
        public static string DownloadPath { get; set; }

        /// <summary>
        /// Kept for the caller: this stand-in starts nothing itself, the program moves the
        /// downloaded file into place.
        /// </summary>
        public static bool RunUpdateAsAdmin { get; set; }

        public static event ApplicationExitEventHandler ApplicationExitEvent;

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Reads the feed and raises CheckForUpdateEvent. A failure for want of a network comes in
        /// Error as a WebException.
        /// </summary>
        public static async void Start(string appCastUrl)
        {
            var args = new UpdateInfoEventArgs { InstalledVersion = Assembly.GetEntryAssembly()?.GetName().Version };
            try
            {
                XElement item = XDocument.Parse(await httpClient.GetStringAsync(appCastUrl)).Root?.DescendantsAndSelf("item").First();
                args.CurrentVersion = (string)item.Element("version");
                args.DownloadURL = (string)item.Element("url");
                args.Mandatory.Value = (bool?)item.Element("mandatory") ?? false;
                args.IsUpdateAvailable = Version.Parse(args.CurrentVersion) > args.InstalledVersion;
            }
            catch (HttpRequestException ex) when (ex.StatusCode == null)
            {
                args.Error = new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>
        /// Downloads the update into DownloadPath under its own file name and returns true when the
        /// file is there; the program is then expected to exit, which ApplicationExitEvent tells.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            Directory.CreateDirectory(DownloadPath);
            string filePath = Path.Combine(DownloadPath, Path.GetFileName(new Uri(args.DownloadURL).LocalPath));
            using (HttpResponseMessage response = httpClient.Send(new HttpRequestMessage(HttpMethod.Get, args.DownloadURL)))
            {
                response.EnsureSuccessStatusCode();
                using (FileStream file = File.Create(filePath))
                {
                    response.Content.ReadAsStream().CopyTo(file);
                }
            }

            if (!File.Exists(filePath))
            {
                return false;
            }
            ApplicationExitEvent?.Invoke();
            return true;
        }
    }
}
