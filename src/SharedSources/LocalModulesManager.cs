/*
 * Builds the list of installed components from the "Components" subkey of a given registry key,
 * one LocalModule per subkey, after normalizing the shared dealer id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SharedSources
{
    public class LocalModulesManager
    {
        public static List<LocalModule> GetLocalModules(RegistryKey regKey)
        {
            List<LocalModule> localModules = new List<LocalModule>();
            // A null key yields an empty list rather than an error.
            if (regKey == null)
            {
                return localModules;
            }
            try
            {
                // This rewrites the shared dealer id for all later code: "ru_dornezo" becomes
                // "Ru" and "en_dornezo" becomes "En", ignoring case.
                if (PublicConstants.Duid.ToLower().Equals("ru_dornezo"))
                {
                    PublicConstants.Duid = "Ru";
                }
                if (PublicConstants.Duid.ToLower().Equals("en_dornezo"))
                {
                    PublicConstants.Duid = "En";
                }
                Logger.Log("Dealer id is " + PublicConstants.Duid, Logger.LogMessageLevel.Info);
                Logger.Log("build is " + PublicConstants.Build.ToString(), Logger.LogMessageLevel.Info);
                // A missing Components subkey leaves the list empty.
                RegistryKey componentsKey = regKey.OpenSubKey("Components");
                if (componentsKey != null)
                {
                    Logger.Log("Found components key " + PublicConstants.Build.ToString(), Logger.LogMessageLevel.Info);
                    var keysList = componentsKey.GetSubKeyNames();
                    foreach (var k in keysList)
                    {
                        Logger.Log("Scan " + k, Logger.LogMessageLevel.Info);
                        RegistryKey key = componentsKey.OpenSubKey(k);
                        Logger.Log("Scan " + k, Logger.LogMessageLevel.Info);
                        LocalModule module = new LocalModule(key);
                        // Name comes from the subkey name, since the LocalModule constructor does
                        // not read it; "main" in any case is shown as "Kernel".
                        module.Name = k;
                        if (module != null)
                        {
                            if (module.Name.ToLower().Equals("main"))
                            {
                                module.Name = "Kernel";
                            }
                            localModules.Add(module);
                        }
                        // Each subkey is closed after its values are read, and the parent after
                        // the loop.
                        key.Close();
                    }
                    componentsKey.Close();
                }
            }
            catch (Exception e)
            {
                // Errors go to the console rather than the Logger, and the modules collected
                // before the failure are still returned.
                Console.WriteLine(e.Message);
            }
            return localModules;
        }
    }
}
