using System;
using System.Collections.Generic;
using System.IO;

namespace SharedSources
{
    /// <summary>
    /// An INI file read into memory. Section and key names ignore case, as the Windows profile API
    /// does; a missing file gives no sections.
    /// </summary>
    public class INIFile
    {
        public Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public INIFile(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }
                Dictionary<string, string> section = null;
                foreach (var rawLine in File.ReadAllLines(fileName))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string sectionName = line.Substring(1, line.Length - 2).Trim();
                        if (!_sections.TryGetValue(sectionName, out section))
                        {
                            section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            _sections.Add(sectionName, section);
                        }
                        continue;
                    }
                    int index = line.IndexOf('=');
                    if (section == null || index <= 0 || line.StartsWith(";"))
                    {
                        continue;
                    }
                    string key = line.Substring(0, index).Trim();
                    if (!section.ContainsKey(key))
                    {
                        section.Add(key, line.Substring(index + 1).Trim());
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
            char[] buffer = new char[65536];
            int length = Kernel32.GetPrivateProfileString(section, key, defaultValue, buffer, buffer.Length, fileName);
            return new string(buffer, 0, length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void IniWriteValue(string section, string key, string value, string fileName)
        {
            Kernel32.WritePrivateProfileString(section, key, value, fileName);
        }
    }
}
