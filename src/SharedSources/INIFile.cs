/*
 * Reads an INI file once, through IniParser, into nested case-insensitive dictionaries and answers
 * lookups from memory. The profile methods go to the file through kernel32 on every call instead.
 * The constructor catches and logs every error, so a bad or missing file just leaves no sections.
 * IniWriteValue does not update any INIFile already loaded; create a new INIFile to see a written
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IniParser;

namespace SharedSources
{
    /// <summary>
    /// An INI file read into memory. Section and key names ignore case, as the Windows profile API
    /// does; a missing file gives no sections.
    /// </summary>
    public class INIFile
    {
        /// <summary>
        /// Maps section name to key name to value, with OrdinalIgnoreCase at both levels.
        /// "Modules_Release" and "modules_release" therefore share one entry.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public INIFile(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }
                var parser = new FileIniDataParser();
                parser.Parser.Configuration.AllowDuplicateKeys = true;
                parser.Parser.Configuration.AllowDuplicateSections = true;
                // Duplicates are allowed and unreadable lines skipped, so such files still load
                // instead of failing whole.
                parser.Parser.Configuration.SkipInvalidLines = true;
                foreach (var section in parser.ReadFile(fileName, Encoding.UTF8).Sections)
                {
                    Dictionary<string, string> keys;
                    // Duplicate sections, including names that differ only in case, merge into one
                    // key dictionary.
                    if (!_sections.TryGetValue(section.SectionName, out keys))
                    {
                        keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        _sections.Add(section.SectionName, keys);
                    }
                    foreach (var key in section.Keys)
                    {
                        // The first value of a key wins and later duplicates are dropped. For
                        // example, "[A] k=1" followed by "[a] K=2" gives this["A","k"] == "1".
                        if (!keys.ContainsKey(key.KeyName))
                        {
                            keys.Add(key.KeyName, key.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public string this[string section, string key]
        {
            get
            {
                Dictionary<string, string> keys;
                string value;
                if (_sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
                {
                    return value;
                }
                // A missing section and a missing key both return null. DoesParameterExist relies
                // on this.
                return null;
            }
        }

        public bool DoesParameterExist(string section, string key)
        {
            return this[section, key] != null;
        }

        /// <summary>
        /// Asks the Windows profile API. With key null the result lists the section's key names;
        /// with a key, it holds the value alone.
        /// </summary>
        public string[] GetPrivateProfileString(string section, string key, string defaultValue, string fileName)
        {
            // The 65536-character buffer limits the result; the API truncates longer output to
            // fit.
            char[] buffer = new char[65536];
            int length = Kernel32.GetPrivateProfileString(section, key, defaultValue, buffer, buffer.Length, fileName);
            // Key names come back separated by NULs, so "Kernel\0help\0\0" splits into
            // ["Kernel","help"]. A section with no keys gives an empty array.
            return new string(buffer, 0, length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void IniWriteValue(string section, string key, string value, string fileName)
        {
            Kernel32.WritePrivateProfileString(section, key, value, fileName);
        }
    }
}
