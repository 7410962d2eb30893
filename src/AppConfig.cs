using System;
using System.Collections.Generic;

namespace lorvaNia
{
    /// <summary>
    /// One application's configuration, as the stored procedures and the GetApps endpoint return
    /// it. A version of 255 means none.
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// AppKey identifies the app; OrgAppList and MaintenanceApps carry the same key under the
        /// same name.
        /// </summary>
        public string AppKey { get; set; }
        public string AppName { get; set; }
        public string DisplayName { get; set; }
        public string ToolTip { get; set; }
        public string DeployPath { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Each 86/64 pair holds the same setting twice, once per suffix; the two are never read as
        /// one.
        /// </summary>
        public string ZipLocation86 { get; set; }
        public string ZipLocation64 { get; set; }
        public string StartCommand86 { get; set; }
        public string StartCommand64 { get; set; }
        public DateTime? ZipUploadDate86 { get; set; }
        public DateTime? ZipUploadDate64 { get; set; }
        public bool AlwaysUnzip { get; set; }
        public byte? AccessMinimumVersion { get; set; }
        public byte? AccessTargetVersion { get; set; }
        public bool Runtime { get; set; }
        public string StartMacro { get; set; }
        public string StartCmd { get; set; }
        public bool Archived { get; set; }
        public string MaintenanceMessage { get; set; }
    }

    /// <summary>
    /// Orgname is spelled as here, not OrgName; code that binds it by name needs this exact casing.
    /// </summary>
    public class AppRoot
    {
        public string Orgname { get; set; }
        public List<AppConfig> Applications { get; set; }
    }

    public class OrgAppList
    {
        public string AppKey { get; set; }
        public string AppName { get; set; }
        public bool Archived { get; set; }
    }

    public class MaintenanceCheck
    {
        public List<MaintenanceApps> Applications { get; set; }
    }

    /// <summary>
    /// A narrower view of one app: the upload dates and maintenance message, under AppConfig's
    /// names.
    /// </summary>
    public class MaintenanceApps
    {
        public string AppKey { get; set; }
        public DateTime? ZipUploadDate86 { get; set; }
        public DateTime? ZipUploadDate64 { get; set; }
        public string MaintenanceMessage { get; set; }
    }
}
