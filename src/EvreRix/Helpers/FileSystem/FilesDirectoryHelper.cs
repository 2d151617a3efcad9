/*
 * Static helpers with no shared state, each used on its own: they turn byte counts into text, read
 * the free space of the drive holding a path, copy directory trees, upper-case a first letter and
 * write a flag file to the temp folder. Failures in the flag writer are logged rather than thrown.
 */
using System;
using System.IO;
using SharedSources;

namespace EvreRix.Helpers.FileSystem {
    public class FilesDirectoryHelper {
        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the last unit is reached, then prints
        /// up to two decimals. For example, 1536 gives "1.5" with the kilobyte label and 1024 gives
        /// "1". Terabytes are the cap, so 2048 TB stays "2048". Negative values stay in bytes.
        /// </summary>
        public static string GetSizeString(long value)
        {
            string[] sizes = { Localizer.Properties.Strings.LabelByte, Localizer.Properties.Strings.LabelKbyte, Localizer.Properties.Strings.LabelMbyte, Localizer.Properties.Strings.LabelGbyte, Localizer.Properties.Strings.LabelTbyte };
            double len = value;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            string result = string.Format("{0:0.##} {1}", Math.Round(len, 2), sizes[order]);

            return result;
        }


        /// <summary>
        /// Returns the free space, not the capacity, of the ready drive whose root matches the
        /// path's root, or -1 when no ready drive matches.
        /// </summary>
        public static long GetSelectedDiskSizeByPath(string path)
        {
            var fileInfo = new FileInfo(path);
            var root = Path.GetPathRoot(fileInfo.FullName);
            return GetSelectedDiskSize(root);
        }

        private static long GetSelectedDiskSize(string driveName)
        {
            long result = -1;

            var drives = DriveInfo.GetDrives();

            foreach (var drive in drives)
            {
                // Drive names are compared case-insensitively, so "c:\" matches "C:\"; drives that
                // are not ready are skipped even if their name matches.
                if (drive.IsReady && drive.Name.ToLower().Equals(driveName.ToLower()))
                {
                    result = drive.TotalFreeSpace;
                    break;
                }
            }

            return result;
        }

        public static void CopyFilesRecursively(string source, string target)
        {
            var sourceDir = new DirectoryInfo(source);
            var targetDir = new DirectoryInfo(target);
            if (!targetDir.Exists)
            {
                targetDir.Create();
                // DirectoryInfo caches its Exists state, so a fresh instance is needed to see the
                // folder just created.
                targetDir = new DirectoryInfo(target);
            }
            // A missing source copies nothing but leaves the newly created target folder in place.
            if (sourceDir.Exists && targetDir.Exists)
                CopyFilesRecursively(sourceDir, targetDir);
        }

        /// <summary>
        /// Copies subfolders depth-first before the files of the current folder, and existing
        /// target files are overwritten.
        /// </summary>
        private static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
        }

        /// <summary>
        /// Null or empty input returns an empty string; only the first character changes,
        /// upper-cased with the current culture.
        /// </summary>
        public static string FirstLetterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        /// <summary>
        /// Overwrites the flag file in the temp path with message encoded as UTF-8; any failure is
        /// logged and swallowed.
        /// </summary>
        public static void SaveUsageStatsFlag(string message)
        {
            try
            {
                System.IO.File.WriteAllText(
                    Path.GetTempPath() + "\\" + PublicConstants.INSTALLATOR_USAGE_STATS_FLAG_TEMP_FILE,
                    message,System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
