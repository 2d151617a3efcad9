/*
 * Resolves paths written as "$(NAME)\rest" into absolute folder paths. A single shared instance
 * builds a fixed list of Alias entries once, mapping names such as SETUPEXEDIR, INSTALLDIR and
 * several per-user and common application data or document folders to locations built from
 * PublicConstants. MakeFullPath pulls the alias name out of the path, looks it up with
 * GetPathByAliasName, strips the "$(NAME)" prefix and combines the rest with the alias folder.
 * Each method logs its errors and returns an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SharedSources
{
    public class AliasesHelper
    {
        /// <summary>
        /// Created during type initialization, so PublicConstants values must be set before any
        /// code touches AliasesHelper; the stored strings never change afterwards, except that
        /// INSTALLDIR is read live by Alias.GetPath.
        /// </summary>
        public static AliasesHelper INSTANCE = new AliasesHelper();

        private List<Alias> Aliases = new List<Alias>();

        private AliasesHelper()
        {
            // One try covers all additions, so if building any path throws, that alias and every
            // alias after it are missing from the list.
            try
            {
                Aliases.Add(new Alias("SETUPEXEDIR", PublicConstants.ExeDir));
                Aliases.Add(new Alias("INSTALLDIR", PublicConstants.InstallationFolder));
                Aliases.Add(new Alias("PROGRAM_APPDATA", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + PublicConstants.CompanyName + "\\" + PublicConstants.ShortName + "\\Version " + PublicConstants.CamVersion));
                Aliases.Add(new Alias("COMMON_APPDATA", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)));
                Aliases.Add(new Alias("PROGRAM_COMMON_DOCUMENTS", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + "\\" + PublicConstants.ShortName + "\\Version " + PublicConstants.CamVersion));
                Aliases.Add(new Alias("PROGRAM_PERSONAL", System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\" + PublicConstants.ShortName + "\\Version " + PublicConstants.CamVersion));
                Aliases.Add(new Alias("PROGRAM_COMMON_APPDATA", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + PublicConstants.CompanyName + "\\" + PublicConstants.ShortName + "\\Version " + PublicConstants.CamVersion));
                string licenceStr = "Licence";
                string comLicenceStr = "Common Licenses";
                // A short name containing "Practik" or equal to "Robot" gets its own licence
                // folders; for "Robot" the names become "Licence Robot" and "Common Licenses
                // Robot".
                if (PublicConstants.ShortName.Contains("Practik") || PublicConstants.ShortName.Equals("Robot"))
                {
                    licenceStr += " " + PublicConstants.ShortName;
                    comLicenceStr += " " + PublicConstants.ShortName;
                }
                Aliases.Add(new Alias("LICENCE_COMMON_APPDATA", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + PublicConstants.CompanyName + "\\" + licenceStr));
                Aliases.Add(new Alias("CONTAINERS_LIC_FOLDER", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + PublicConstants.CompanyName + "\\" + comLicenceStr));
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Expands "$(ALIAS)\rest" against the alias folder. With withMask the last segment is kept
        /// and re-appended. Otherwise a last segment with a wildcard is removed, so
        /// "$(INSTALLDIR)\Fonts\*.*" or "$(INSTALLDIR)\Fonts\*.ttf" becomes the install folder plus
        /// "Fonts". Returns "" on error.
        /// </summary>
        public string MakeFullPath(string path, bool withMask = false)
        {
            string fullPath = "";
            try
            {
                string aliasName = GetAliasNameFromPath(path);
                // The last segment after a backslash; with no backslash, LastIndexOf gives -1 and
                // the mask is the whole path.
                string mask = path.Substring(path.LastIndexOf("\\") + 1);
                if (withMask)
                {
                    fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(GetPathByAliasName(aliasName), path.Replace(mask, "").Replace("$(" + aliasName + ")\\", "").Replace("$(" + aliasName + ")", "")));
                    fullPath += "\\" + mask;
                }
                else
                {
                    // Only a mask holding "*" is cut off; "$(INSTALLDIR)\Fonts\a.ttf" keeps
                    // "a.ttf" and becomes the install folder plus "Fonts\a.ttf".
                    fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(GetPathByAliasName(aliasName), (mask.Contains("*") ? path.Remove(path.Length - mask.Length) : path).Replace("$(" + aliasName + ")\\", "").Replace("$(" + aliasName + ")", "")));
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return fullPath;
        }

        private string GetAliasNameFromPath(string pathWithAlias)
        {
            string aliasName = "";
            try
            {
                // (\w*) also matches empty text, so for a path starting "$(" the first two matches
                // are the empty ones at "$" and "(", and the third is the name:
                // "$(INSTALLDIR)\Fonts" gives "INSTALLDIR". Too few matches throws and yields "".
                aliasName = new Regex(@"(\w*)").Matches(pathWithAlias)[2].Value;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return aliasName;
        }

        public string GetPathByAliasName(string name)
        {
            string path = "";
            try
            {
                foreach (var al in Aliases)
                {
                    // Names compare case-insensitively and the first entry wins; an unknown name
                    // returns "".
                    if (al.name.ToLower().Equals(name.ToLower()))
                    {
                        return al.GetPath();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return path;
        }
    }
}
