using System;

namespace lorvaNia
{
    public class OrgUsers
    {
        public string User { get; set; }
        public bool Admin { get; set; }
        public string UserKey { get; set; }
    }

    public class DownloadResults
    {
        public bool NewDownload { get; set; }
        public string DownloadPath { get; set; }
    }

    public class UploadResults
    {
        public string FileName { get; set; }
        public DateTime? UploadDate { get; set; }
    }

    /// <summary>
    /// The signed-in user's profile from Microsoft Graph's /me.
    /// </summary>
    public class OAuth2
    {
        public string UserPrincipalName { get; set; }
    }
}

namespace appLauncherClient
{
    /// <summary>
    /// The content of a desktop shortcut's launch file.
    /// </summary>
    public class ShortcutFile
    {
        public string AppID { get; set; }
        public string OrgID { get; set; }
    }
}
