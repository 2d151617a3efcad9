using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    [ExcludeFromCodeCoverage]
    internal static class AssemblyLoader
    {
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (String.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase) && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = currentAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    memStream.Position = 0;

                    return memStream;
                }
            }

            return currentAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var cultureName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                cultureName = requestedAssemblyName.CultureInfo.Name + "." + cultureName;
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, cultureName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            using (var stream = LoadStream(symbolNames, cultureName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);

        }

        private static readonly object nullCacheLock = new object();
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);

            var existing = ReadExistingAssembly(requestedAssemblyName);
            if (existing != null)
            {
                return existing;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    // See http://blogs.msdn.com/b/suzcook/archive/2003/05/29/57143.aspx
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        static AssemblyLoader()
        {
            assemblyNames.Add("ca.localizer.resources", "costura.ca.localizer.resources.dll.compressed");
            assemblyNames.Add("controlzex", "costura.controlzex.dll.compressed");
            symbolNames.Add("controlzex", "costura.controlzex.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("cs.localizer.resources", "costura.cs.localizer.resources.dll.compressed");
            assemblyNames.Add("de-CH.localizer.resources", "costura.de-CH.localizer.resources.dll.compressed");
            assemblyNames.Add("de-DE.localizer.resources", "costura.de-DE.localizer.resources.dll.compressed");
            assemblyNames.Add("dotnetzip", "costura.dotnetzip.dll.compressed");
            symbolNames.Add("dotnetzip", "costura.dotnetzip.pdb.compressed");
            assemblyNames.Add("es.localizer.resources", "costura.es.localizer.resources.dll.compressed");
            assemblyNames.Add("fr.localizer.resources", "costura.fr.localizer.resources.dll.compressed");
            assemblyNames.Add("fr-CH.localizer.resources", "costura.fr-CH.localizer.resources.dll.compressed");
            assemblyNames.Add("hu.localizer.resources", "costura.hu.localizer.resources.dll.compressed");
            assemblyNames.Add("inifileparser", "costura.inifileparser.dll.compressed");
            assemblyNames.Add("it.localizer.resources", "costura.it.localizer.resources.dll.compressed");
            assemblyNames.Add("it-CH.localizer.resources", "costura.it-CH.localizer.resources.dll.compressed");
            assemblyNames.Add("ja.localizer.resources", "costura.ja.localizer.resources.dll.compressed");
            assemblyNames.Add("localizer", "costura.localizer.dll.compressed");
            symbolNames.Add("localizer", "costura.localizer.pdb.compressed");
            assemblyNames.Add("mahapps.metro", "costura.mahapps.metro.dll.compressed");
            symbolNames.Add("mahapps.metro", "costura.mahapps.metro.pdb.compressed");
            assemblyNames.Add("microsoft.threading.tasks", "costura.microsoft.threading.tasks.dll.compressed");
            assemblyNames.Add("microsoft.threading.tasks.extensions.desktop", "costura.microsoft.threading.tasks.extensions.desktop.dll.compressed");
            assemblyNames.Add("microsoft.threading.tasks.extensions", "costura.microsoft.threading.tasks.extensions.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("pl.localizer.resources", "costura.pl.localizer.resources.dll.compressed");
            assemblyNames.Add("pt-BR.localizer.resources", "costura.pt-BR.localizer.resources.dll.compressed");
            assemblyNames.Add("pt-PT.localizer.resources", "costura.pt-PT.localizer.resources.dll.compressed");
            assemblyNames.Add("ru.localizer.resources", "costura.ru.localizer.resources.dll.compressed");
            assemblyNames.Add("sharpvectors.converters.wpf", "costura.sharpvectors.converters.wpf.dll.compressed");
            assemblyNames.Add("sharpvectors.core", "costura.sharpvectors.core.dll.compressed");
            assemblyNames.Add("sharpvectors.css", "costura.sharpvectors.css.dll.compressed");
            assemblyNames.Add("sharpvectors.dom", "costura.sharpvectors.dom.dll.compressed");
            assemblyNames.Add("sharpvectors.model", "costura.sharpvectors.model.dll.compressed");
            assemblyNames.Add("sharpvectors.rendering.gdi", "costura.sharpvectors.rendering.gdi.dll.compressed");
            assemblyNames.Add("sharpvectors.rendering.wpf", "costura.sharpvectors.rendering.wpf.dll.compressed");
            assemblyNames.Add("sharpvectors.runtime.wpf", "costura.sharpvectors.runtime.wpf.dll.compressed");
            assemblyNames.Add("sk.localizer.resources", "costura.sk.localizer.resources.dll.compressed");
            assemblyNames.Add("system.io", "costura.system.io.dll.compressed");
            assemblyNames.Add("system.runtime", "costura.system.runtime.dll.compressed");
            assemblyNames.Add("system.threading.tasks", "costura.system.threading.tasks.dll.compressed");
            assemblyNames.Add("system.windows.interactivity", "costura.system.windows.interactivity.dll.compressed");
            assemblyNames.Add("tr.localizer.resources", "costura.tr.localizer.resources.dll.compressed");
            assemblyNames.Add("zh-Hans.localizer.resources", "costura.zh-Hans.localizer.resources.dll.compressed");
            assemblyNames.Add("zh-Hant.localizer.resources", "costura.zh-Hant.localizer.resources.dll.compressed");
        }

        [ExcludeFromCodeCoverage]
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        private static int isAttached;
    }
}
