/*
 * Holds one named folder path; GetPath returns the stored path, except that the name INSTALLDIR,
 * matched case-sensitively, always yields the current installation folder.
 */
using System;

namespace SharedSources
{
    public class Alias
    {
        public string name = "";
        private string path = "";

        public Alias(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        public string GetPath()
        {
            if (name.Equals("INSTALLDIR"))
            {
                return PublicConstants.InstallationFolder;
            }
            return path;
        }
    }
}
