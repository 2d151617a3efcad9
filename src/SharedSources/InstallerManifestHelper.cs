/*
 * Keeps one parsed INI manifest in static state and answers lookups against it. SetManifestContent
 * must run first; until it succeeds, ManifestInitialized is false and LoadParamFromManifest
 * returns defaults. The public constants name the sections and keys that callers look up.
 */
using System;
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace SharedSources
{
    public class InstallerManifestHelper
    {
        public static readonly string HeaderSection = "Header";
        public static readonly string VisualizationSection = "Visualization";
        public static readonly string InstallerImagesSection = "InstallerImages";

        public static readonly string SlideSection = "Slide";
        public static readonly string SlideImageKey = "Image";
        public static readonly string SlideHeaderKey = "Header";
        public static readonly string SlideDescriptionKey = "Description";
        public static readonly string SlideLinkKey = "Link";
        public static readonly string LogoImageKey = "LogoImage";

        public static readonly string SlidesCountKey = "Slides_count";
        public static readonly string ChangeIntervalKey = "Change_Interval";

        /// <summary>
        /// Shared by all callers; a failed parse leaves the previous content in place.
        /// </summary>
        private static IniData INIdata { get; set; } = null;

        public static void SetManifestContent(string content)
        {
            try
            {
                var parser = new FileIniDataParser();
                // The text is encoded to UTF-8 and wrapped in a memory stream so the file parser
                // can read it through a StreamReader without touching disk.
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                Stream stream = new MemoryStream(bytes);
                INIdata = parser.ReadData(new StreamReader(stream));
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public static bool ManifestInitialized()
        {
            // Content that parsed to no sections counts as not initialized.
            return INIdata != null && INIdata.Sections.Count > 0;
        }

        public static bool SectionExists(string section)
        {
            bool res;
            try
            {
                var sectData = INIdata.Sections.GetSectionData(section);
                // A section with no keys counts as missing; with no manifest loaded the lookup
                // throws and the result is false.
                res = sectData != null && sectData.Keys.Count > 0;
            }
            catch (Exception e)
            {
                res = false;
                Logger.Error(e);
            }
            return res;
        }

        /// <summary>
        /// A missing or empty value yields defaultValue. Every lookup and its result are logged.
        /// </summary>
        public static string LoadParamFromManifest(string section, string param, string defaultValue)
        {
            string res = "";
            try
            {
                // With no manifest, res stays empty and the default below applies.
                if (INIdata != null)
                {
                    res = INIdata[section].GetKeyData(param).Value;
                }
                if (res == null || res.Length == 0)
                {
                    res = defaultValue;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                res = defaultValue;
            }
            Logger.Log(param + "=" + res, Logger.LogMessageLevel.Info);
            return res;
        }
    }
}
