// Stand-in for the IWshRuntimeLibrary COM interop, written for lorvaNia: the interop assembly is
// not served here. Save hands the shortcut's values on to Windows Script Host (WScript.Shell),
// late-bound, which writes the .lnk file.
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string TargetPath { get; set; }
        public string IconLocation { get; set; }
        public int WindowStyle { get; set; } = 1;
        public string Description { get; set; }

        public void Save()
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
            dynamic shortcut = shell.CreateShortcut(fullName);
            shortcut.TargetPath = TargetPath;
            if (!string.IsNullOrEmpty(IconLocation))
            {
                shortcut.IconLocation = IconLocation;
            }
            shortcut.WindowStyle = WindowStyle;
            shortcut.Description = Description ?? string.Empty;
            shortcut.Save();
        }
    }
}
