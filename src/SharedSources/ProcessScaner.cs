/*
 * Inspects running processes: it builds a sorted JSON list of them, checks whether a process id is
 * alive, and checks whether a given executable is running from its own folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace SharedSources
{
    public class ProcessScaner
    {
        /// <summary>
        /// Processes named svchost are left out, as are any whose main module cannot be read, since
        /// SimpleProcess's constructor then throws. The list is sorted by name and serialized as a
        /// JSON array of Name, Description and Location; a failure anywhere else returns "".
        /// </summary>
        public static string GetProcessListJson()
        {
            string res = "";
            try
            {
                List<SimpleProcess> osProcesses = new List<SimpleProcess>();
                Process[] list = Process.GetProcesses();
                foreach (var p in list)
                {
                    try
                    {
                        if (p.ProcessName.Equals("svchost"))
                        {
                            continue;
                        }
                        osProcesses.Add(new SimpleProcess(p));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                osProcesses.Sort();
                res = JsonConvert.SerializeObject(osProcesses);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return res;
        }

        public static bool IsProcessWorking(int wantedID)
        {
            Process[] allProcesses = Process.GetProcesses();
            foreach (var p in allProcesses)
            {
                if (p.Id == wantedID)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool CamIsLaunched(string camExeFn)
        {
            if (camExeFn == null || camExeFn.Length == 0)
            {
                return false;
            }
            // A process counts only if its name matches the file name without extension and its
            // main module lies under the exe's directory; for "C:\Cam\Bin64\cam.exe" that is a
            // process "cam" whose path starts with "C:\Cam\Bin64", ignoring case.
            string camDir = Path.GetDirectoryName(camExeFn);
            string camExeWoExt = Path.GetFileNameWithoutExtension(camExeFn).ToLower();
            bool running = false;
            foreach (var p in Process.GetProcessesByName(camExeWoExt))
            {
                if (p.MainModule.FileName.StartsWith(camDir,StringComparison.InvariantCultureIgnoreCase))
                {
                    running = true;
                    break;
                }
            }
            return running;
        }
    }

    public class SimpleProcess : IComparable
    {

        public string Name { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }

        public int CompareTo(object o)
        {
            // Objects of other types compare as equal.
            if (o is SimpleProcess)
            {
                return this.Name.CompareTo(((SimpleProcess)o).Name);
            }
            return 0;
        }

        public SimpleProcess(Process process)
        {
            Name = process.ProcessName;
            // MainModule can throw, for example for processes of another user or of a different
            // bitness; GetProcessListJson skips those.
            Location = process.MainModule.FileName;
            Description = process.MainModule.FileVersionInfo.FileDescription;
        }
    }
}
