// Stand-in for Windows Script Host's WshShell COM class, part of the Windows shell: the members
// Install.CreateShortcut reaches. The desktop folder comes from Environment.SpecialFolder, and a
// saved shortcut is a text file at its path that holds its target, working folder and description.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public WshSpecialFolders SpecialFolders { get; } = new WshSpecialFolders();

        public WshShortcut CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    public class WshSpecialFolders
    {
        public object Item(ref object index)
        {
            Environment.SpecialFolder folder;
            return Enum.TryParse(Convert.ToString(index), true, out folder) ? Environment.GetFolderPath(folder) : "";
        }
    }

    public class WshShortcut
    {
        private readonly string fullName;
        public string Description { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public string TargetPath { get; set; } = "";

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public void Save()
        {
            File.WriteAllLines(fullName, new[] { "TargetPath=" + TargetPath, "WorkingDirectory=" + WorkingDirectory, "Description=" + Description });
        }
    }
}
