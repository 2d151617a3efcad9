/*
 * Applies a script of file-system changes written as INI text. InitSCModifier parses the text once
 * into the shared static SCModifierIni. StartModify then reads the HEADER section and runs
 * numbered sections by type. For each type in AllSections, HEADER holds a count N under the type's
 * name, and the matching worker walks sections named with a prefix plus 1..N (MOVESECTION1,
 * MOVESECTION2, ...), extracting archives or running installers, copying files with their ACLs,
 * deleting files and folders, granting the Everyone group full control, or writing language
 * settings into .dsk INI files. InitSCModifier must succeed first, and errors are logged and
 * swallowed per section or per item so one bad entry does not stop the others.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using SharedSources;
using EvreRix.Models.SCModifier;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EvreRix.Helpers
{
    /// <summary>
    /// Static helper; every member shares SCModifierIni and the header fields, so two scripts
    /// cannot be processed at the same time.
    /// </summary>
    class SCModifierHelper
    {
        #region SectionBlock
        /// <summary>
        /// Section that holds Company, Product, Version and Licence, plus one count per section
        /// type keyed by the SectionType name.
        /// </summary>
        static readonly string headerSectionName = "HEADER";
        /// <summary>
        /// Header values are assigned by StartModify on every run and stay empty until it reaches
        /// them.
        /// </summary>
        static string company = "";
        static string product = "";
        static string version = "";
        static string license = "";
        /// <summary>
        /// List order is execution order: extraction runs before moves, moves before deletes, and
        /// so on. Counts for RegisterSections and MakeLicenceSection are parsed into secCount, but
        /// StartModify has no branch that acts on those two types. secCount is stored on these
        /// shared Section objects, so each run overwrites the previous counts.
        /// </summary>
        private static readonly List<Section> AllSections = new List<Section>
            {
                new Section(SectionType.ExtractFileSections),
                new Section(SectionType.MoveSections),
                new Section(SectionType.DeleteSections),
                new Section(SectionType.OpenAccessSections),
                new Section(SectionType.RegisterSections),
                new Section(SectionType.SetLanguageSection),
                new Section(SectionType.MakeLicenceSection)
            };
        /// <summary>
        /// Parsed script read by every worker; null until InitSCModifier succeeds, and StartModify
        /// refuses to run while it is null.
        /// </summary>
        static INIFile SCModifierIni;
        /// <summary>
        /// INIFile is built from a path, so the text is written to a temp file, parsed, and the
        /// temp file deleted. On an exception the error is logged and SCModifierIni keeps whatever
        /// value it had before, possibly null.
        /// </summary>
        public static void InitSCModifier(string iniContent)
        {
            try
            {
                var tmpFile = Path.GetTempFileName();
                File.WriteAllText(tmpFile, iniContent);
                if (File.Exists(tmpFile))
                {
                    SCModifierIni = new INIFile(tmpFile);
                    File.Delete(tmpFile);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
        /// <summary>
        /// Returns false if no script was loaded or if any HEADER section count cannot be parsed by
        /// int.Parse. Exceptions inside the workers are caught there, so they do not affect the
        /// result.
        /// </summary>
        public static bool StartModify()
        {
            var res = false;
            try
            {
                if (SCModifierIni == null)
                {
                    Logger.Log("SCModifierIni not created", Logger.LogMessageLevel.Info);
                    return res;
                }
                Logger.Log("[SCModifier] Start read Header", Logger.LogMessageLevel.Info);
                // A missing header parameter is only logged; the indexer is still read, and
                // parsing continues either way.
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Company"))
                {
                    Logger.Log("Parameter Company not found", Logger.LogMessageLevel.Info);
                }
                company = SCModifierIni[headerSectionName, "Company"];
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Product"))
                {
                    Logger.Log("Parameter Product not found", Logger.LogMessageLevel.Info);
                }
                product = SCModifierIni[headerSectionName, "Product"];
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Version"))
                {
                    Logger.Log("Parameter Version not found", Logger.LogMessageLevel.Info);
                }
                version = SCModifierIni[headerSectionName, "Version"];
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Licence"))
                {
                    Logger.Log("Parameter Licence not found", Logger.LogMessageLevel.Info);
                }
                license = SCModifierIni[headerSectionName, "Licence"];
                // Set to true before the sections run, so any section whose count fails to parse
                // flips it back to false, while later sections still run.
                res = true;
                foreach (var s in AllSections)
                {
                    try
                    {
                        // For example, HEADER MoveSections=2 makes MoveSection process
                        // MOVESECTION1 and MOVESECTION2. A count of zero or less skips that type
                        // entirely.
                        s.secCount = int.Parse(SCModifierIni[headerSectionName, s.type.ToString()]);
                        if (s.secCount > 0)
                        {
                            if (s.type == SectionType.ExtractFileSections)
                            {
                                ExtractFilesSection(s.secCount);
                            }
                            else if (s.type == SectionType.MoveSections)
                            {
                                MoveSection(s.secCount);
                            }
                            else if (s.type == SectionType.DeleteSections)
                            {
                                DeleteSection(s.secCount);
                            }
                            else if (s.type == SectionType.OpenAccessSections)
                            {
                                OpenAccessSection(s.secCount);
                            }
                            else if (s.type == SectionType.SetLanguageSection)
                            {
                                // The count only enables this step; SetLanguageSection always
                                // handles the single unnumbered SETLANGUAGESECTION.
                                SetLanguageSection();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        res = false;
                        Logger.Error(e);
                    }
                }
            }
            catch (Exception e)
            {
                res = false;
                Logger.Error(e);
            }
            return res;
        }

        /// <summary>
        /// For each DELETESECTIONi, deletes File1..FileN whose values exist as files, then removes
        /// Folder1..FolderM recursively. Values are used exactly as written, without alias
        /// expansion. Gaps in the numbering are skipped. An exception ends the current section, but
        /// the next section still runs.
        /// </summary>
        static void DeleteSection(int sectionsCount)
        {
            for (int i = 1; i <= sectionsCount; ++i)
            {
                try
                {
                    string section = "DELETESECTION" + i.ToString();
                    int filesCount = 0;
                    int foldersCount = 0;

                    if (SCModifierIni.DoesParameterExist(section, "WithSubFolders"))
                    {
                        int withSubFolders = int.Parse(SCModifierIni[section, "WithSubFolders"]);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "WithNonemptyFolders"))
                    {
                        int withNonemptyFolders = int.Parse(SCModifierIni[section, "WithNonemptyFolders"]);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "FilesCount"))
                    {
                        filesCount = int.Parse(SCModifierIni[section, "FilesCount"]);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "FoldersCount"))
                    {
                        foldersCount = int.Parse(SCModifierIni[section, "FoldersCount"]);
                    }
                    // Missing files are skipped silently, so rerunning a delete section is
                    // harmless.
                    for (int j = 1; j <= filesCount; ++j)
                    {
                        if (SCModifierIni.DoesParameterExist(section, "File" + j.ToString()))
                        {
                            var sourceFile = SCModifierIni[section, "File" + j.ToString()];
                            if (File.Exists(sourceFile))
                            {
                                File.Delete(sourceFile);
                            }
                        }
                    }

                    for (int j = 1; j <= foldersCount; ++j)
                    {
                        if (SCModifierIni.DoesParameterExist(section, "Folder" + j.ToString()))
                        {
                            var sourceFolder = SCModifierIni[section, "Folder" + j.ToString()];
                            if (Directory.Exists(sourceFolder))
                            {
                                // The recursive flag removes the folder together with everything
                                // inside it.
                                Directory.Delete(sourceFolder, true);

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

            }
        }

        /// <summary>
        /// For each MOVESECTIONi, copies files that match the File1..FileN patterns from
        /// SourceFolder to DestinationFolder, gives each copy the source file's ACL, and deletes
        /// the originals when DeleteSource is set. If either path is empty or the source folder
        /// does not exist, the section is skipped without logging.
        /// </summary>
        static void MoveSection(int sectionsCount)
        {
            for (int i = 1; i <= sectionsCount; ++i)
            {
                try
                {
                    string section = "MOVESECTION" + i.ToString();
                    string sourceFolder = "";
                    string destFolder = "";
                    bool deleteSource = false;
                    int filesCount = 0;
                    if (SCModifierIni.DoesParameterExist(section, "SourceFolder"))
                    {
                        sourceFolder = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "SourceFolder"], false);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "DeleteSource"))
                    {
                        // Any positive number enables deletion: "1" gives true, while "0" or a
                        // negative value gives false. Non-numeric text throws and abandons the
                        // section.
                        deleteSource = int.Parse(SCModifierIni[section, "DeleteSource"]) > 0;
                    }
                    if (SCModifierIni.DoesParameterExist(section, "DestinationFolder"))
                    {
                        destFolder = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "DestinationFolder"], false);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "FilesCount"))
                    {
                        filesCount = int.Parse(SCModifierIni[section, "FilesCount"]);
                    }

                    if (sourceFolder.Length > 0 && destFolder.Length > 0 && Directory.Exists(sourceFolder))
                    {
                        var di = new DirectoryInfo(sourceFolder);
                        var destDirectoryInfo = new DirectoryInfo(destFolder);
                        // The destination folder ends up with the source folder's ACL either way:
                        // an existing folder has its ACL overwritten, and a missing one is created
                        // with it.
                        if (destDirectoryInfo.Exists)
                        {
                            destDirectoryInfo.SetAccessControl(di.GetAccessControl());
                        }
                        if (!destDirectoryInfo.Exists)
                        {
                            destDirectoryInfo.Create(di.GetAccessControl());
                        }
                        if (filesCount > 0)
                        {
                            for (int j = 1; j <= filesCount; ++j)
                            {
                                if (SCModifierIni.DoesParameterExist(section, "File" + j.ToString()))
                                {
                                    // Each FileN value is a search pattern such as *.ini. It is
                                    // matched only in the top level of the source folder, since
                                    // GetFiles is called without a SearchOption.
                                    var files = Directory.GetFiles(sourceFolder, SCModifierIni[section, "File" + j.ToString()]);
                                    foreach (var filePath in files)
                                    {
                                        // Copies overwrite existing files of the same name in the
                                        // destination.
                                        var destPath = destFolder + "\\" + Path.GetFileName(filePath);
                                        var fi = new FileInfo(filePath);
                                        fi.CopyTo(destPath, true);
                                        var fp = new FileInfo(destPath);
                                        // The ACL is applied after the copy, so the new file takes
                                        // the source's permissions instead of the ones it
                                        // inherited from the destination folder.
                                        fp.SetAccessControl(fi.GetAccessControl());
                                        if (deleteSource)
                                        {
                                            // The source is deleted only after the copy and ACL
                                            // steps succeed; an exception before this point leaves
                                            // the original in place.
                                            fi.Delete();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }
        /// <summary>
        /// Reads the language file named by SourceLanguageFile and takes its [Language] lng value.
        /// If that value is not empty, it writes language and default settings into
        /// &lt;TelbeRadskFileFolder&gt;\&lt;ShortName&gt;.dsk and the Inplng value into INPdskFile.
        /// If the source file is missing or lng is empty, nothing is written.
        /// </summary>
        static void SetLanguageSection()
        {
            try
            {
                Logger.Log("SetLanguageSection", Logger.LogMessageLevel.Info);
                string section = "SETLANGUAGESECTION";
                string sourceLanguageFile = "";
                string destSCdskFile = "";
                string destINPdskFile = "";
                Logger.Log("Check for existing SourceLanguageFile parameter", Logger.LogMessageLevel.Info);
                if (SCModifierIni.DoesParameterExist(section, "SourceLanguageFile"))
                {

                    Logger.Log("SourceLanguageFile parameter exists", Logger.LogMessageLevel.Info);
                    sourceLanguageFile = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "SourceLanguageFile"], false);
                    Logger.Log("SourceLanguageFile full path: " + sourceLanguageFile, Logger.LogMessageLevel.Info);
                    if (sourceLanguageFile.Length > 0 && File.Exists(sourceLanguageFile))
                    {
                        Logger.Log("Finded source language file : " + sourceLanguageFile, Logger.LogMessageLevel.Info);
                        INIFile SCsourceINI = new INIFile(sourceLanguageFile);
                        var lng = "";
                        // A failed lookup only leaves lng empty, which skips all writes instead of
                        // aborting the section.
                        try
                        {
                            if (SCsourceINI.DoesParameterExist("Language", "lng"))
                            {
                                lng = SCsourceINI["Language", "lng"];
                                Logger.Log("Language: " + lng, Logger.LogMessageLevel.Info);
                            }
                        }
                        catch (Exception e)
                        {
                            lng = "";
                            Logger.Error(e);
                        }
                        if (lng.Length > 0)
                        {
                            var value = "";
                            if (SCModifierIni.DoesParameterExist(section, "TelbeRadskFileFolder"))
                            {
                                destSCdskFile = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "TelbeRadskFileFolder"], false);
                                if (destSCdskFile.Length > 0)
                                {
                                    // For example, a folder resolving to D:\Cfg gives
                                    // D:\Cfg\<ShortName>.dsk. Unlike the INP target, the folder
                                    // itself is not created here.
                                    var destSCdskFilePath = destSCdskFile + "\\" + PublicConstants.ShortName + ".dsk";
                                    // A missing target is first created empty and opened to
                                    // Everyone, so the later INI writes have a file to update.
                                    if (!File.Exists(destSCdskFilePath))
                                    {
                                        File.WriteAllText(destSCdskFilePath, "", System.Text.Encoding.Unicode);
                                        SetFullControlPermissionsToEveryone(destSCdskFilePath);
                                    }
                                    Logger.Log("Update TelbeRadskFile: " + destSCdskFilePath, Logger.LogMessageLevel.Info);
                                    INIFile.IniWriteValue("Files", "Language", lng, destSCdskFilePath);
                                    if (SCsourceINI.DoesParameterExist("Defaults", "MUnits"))
                                    {
                                        value = SCsourceINI["Defaults", "MUnits"];
                                    }
                                    else
                                    {
                                        // MUnits and Background always get a value and default to
                                        // "0" when the source lacks them.
                                        value = "0";
                                    }
                                    INIFile.IniWriteValue("Defaults", "MUnits", value, destSCdskFilePath);
                                    // ToolLibrary is written only when the source has it, so any
                                    // value already in the target is otherwise kept.
                                    if (SCsourceINI.DoesParameterExist("Defaults", "ToolLibrary"))
                                    {
                                        value = SCsourceINI["Defaults", "ToolLibrary"];
                                        INIFile.IniWriteValue("Defaults", "ToolLibrary", value, destSCdskFilePath);
                                    }
                                    if (SCsourceINI.DoesParameterExist("Defaults", "Background"))
                                    {
                                        value = SCsourceINI["Defaults", "Background"];
                                    }
                                    else
                                    {
                                        value = "0";
                                    }
                                    INIFile.IniWriteValue("Defaults", "Background", value, destSCdskFilePath);

                                }
                            }
                            if (SCModifierIni.DoesParameterExist(section, "INPdskFile"))
                            {
                                destINPdskFile = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "INPdskFile"], false);
                                if (destINPdskFile.Length > 0)
                                {

                                    // Creates the parent folder first, so a fresh install path can
                                    // receive the file.
                                    if (!Directory.Exists(Path.GetDirectoryName(destINPdskFile)))
                                    {
                                        Directory.CreateDirectory(Path.GetDirectoryName(destINPdskFile));
                                    }
                                    if (!File.Exists(destINPdskFile))
                                    {
                                        File.WriteAllText(destINPdskFile, "", System.Text.Encoding.Unicode);
                                        SetFullControlPermissionsToEveryone(destINPdskFile);
                                    }

                                    Logger.Log("Update INPdskFile: " + destINPdskFile, Logger.LogMessageLevel.Info);
                                    if (SCsourceINI.DoesParameterExist("Language", "Inplng"))
                                    {
                                        value = SCsourceINI["Language", "Inplng"];
                                    }
                                    else
                                    {
                                        // A missing Inplng writes an empty value, replacing any
                                        // language file path already stored there.
                                        value = "";
                                    }
                                    INIFile.IniWriteValue("Paths", "Language file", value, destINPdskFile);

                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

        }

        /// <summary>
        /// Merges every key of sourceFile into destFile, section by section, through the static
        /// IniWriteValue. Keys in both files take the source value, and keys only in the
        /// destination are kept. A missing destination is created empty and opened to Everyone
        /// first. Errors are logged, and the merge stops at the first failing write.
        /// </summary>
        public static void CopyAllParamsFrom(string sourceFile, string destFile)
        {
            try
            {
                if (!File.Exists(destFile))
                {
                    File.Create(destFile).Dispose();
                    SetFullControlPermissionsToEveryone(destFile);
                }
                INIFile source = new INIFile(sourceFile);
                INIFile dest = new INIFile(destFile);
                foreach (var section in source._sections)
                {
                    foreach (var record in section.Value)
                    {
                        INIFile.IniWriteValue(section.Key, record.Key, record.Value, destFile);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
        /// <summary>
        /// For each EXTRACTFILESECTIONi, SourceFile may end in a wildcard. Each matching .exe is
        /// run hidden with /auto and the destination folder, and waited for. Any other match is
        /// opened as a zip and extracted into the destination, skipping entries that would land
        /// outside it. The destination folder must already exist, or the section only logs its
        /// parameters.
        /// </summary>
        static void ExtractFilesSection(int sectionsCount)
        {
            for (int i = 1; i <= sectionsCount; ++i)
            {
                try
                {
                    string section = "EXTRACTFILESECTION" + i.ToString();
                    string sourceFile = "";
                    string destFolder = "";
                    if (SCModifierIni.DoesParameterExist(section, "SourceFile"))
                    {
                        sourceFile = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "SourceFile"], true);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "DestinationFolder"))
                    {
                        destFolder = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "DestinationFolder"], false);
                    }

                    if (sourceFile.Length > 0 && destFolder.Length > 0 && Directory.Exists(destFolder))
                    {
                        // Splits at the last backslash. For example, C:\Pkg\*.zip gives the
                        // pattern *.zip and the folder C:\Pkg\. With no backslash, the folder part
                        // is empty, GetFiles throws, and the outer catch logs the error.
                        var filePath = sourceFile.Substring(sourceFile.LastIndexOf("\\") + 1);
                        var files = Directory.GetFiles(sourceFile.Substring(0, sourceFile.Length - filePath.Length), filePath);
                        foreach (var file in files)
                        {
                            try
                            {
                                Logger.Log("Extract Additional File: " + sourceFile, Logger.LogMessageLevel.Info);
                                // The comparison is done in lower case, so .EXE and .Exe files are
                                // run too.
                                if (Path.GetExtension(file).ToLower().Equals(".exe"))
                                {
                                    try
                                    {
                                        using (Process proc = new Process())
                                        {
                                            proc.StartInfo.FileName = file;
                                            // The destination is quoted so that a path containing
                                            // spaces reaches the program as a single argument.
                                            proc.StartInfo.Arguments = " /auto \"" + destFolder + "\"";
                                            proc.StartInfo.RedirectStandardOutput = true;
                                            proc.StartInfo.UseShellExecute = false;
                                            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                            proc.Start();
                                            // Blocks until the program exits, so each matched file
                                            // is handled only after the previous one finishes.
                                            proc.WaitForExit();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error(e);
                                    }
                                }
                                else
                                {
                                    if (Directory.Exists(destFolder))
                                    {
                                        Directory.CreateDirectory(destFolder);
                                    }
                                    using (ZipFile zip = ZipFile.Read(file))
                                    {
                                        // Normalises the root to exactly one trailing separator.
                                        // Without it, C:\Out would also be a prefix of
                                        // C:\Out2\file and the check below would let it through.
                                        var destRoot = Path.GetFullPath(destFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                        foreach (ZipEntry entry in zip)
                                        {
                                            // GetFullPath resolves .. segments, so an entry named
                                            // ..\x.dll under C:\Out\ becomes C:\x.dll, fails the
                                            // prefix test and is skipped.
                                            var entryPath = Path.GetFullPath(Path.Combine(destRoot, entry.FileName));
                                            if (!entryPath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
                                            {
                                                Logger.Log("Skip archive entry outside destination: " + entry.FileName, Logger.LogMessageLevel.Info);
                                                continue;
                                            }
                                            // Existing files in the destination are replaced
                                            // without prompting.
                                            entry.Extract(destFolder, ExtractExistingFileAction.OverwriteSilently);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e);
                            }
                        }
                    }
                    else
                    {
                        // Logs both the raw SourceFile value and its expanded form, so it is clear
                        // whether alias expansion or the destination check failed.
                        Logger.Log("Extract files. Incorrect params. Source file: " + SCModifierIni[section, "SourceFile"] + " Decoded Alias: " + sourceFile + ". Destination: " + destFolder, Logger.LogMessageLevel.Info);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }
        /// <summary>
        /// For each OPENACCESSSECTIONi, grants Everyone full control on Folder1..FolderN and
        /// File1..FileM after alias expansion. Folders must exist, or they are only logged; files
        /// are passed on without an existence check. Each item has its own try, so one failure does
        /// not skip the rest of the section.
        /// </summary>
        static void OpenAccessSection(int sectionsCount)
        {
            for (int i = 1; i <= sectionsCount; ++i)
            {
                try
                {
                    string section = "OPENACCESSSECTION" + i.ToString();
                    int withSubFolders = 0;
                    int foldersCount = 0;
                    int filesCount = 0;

                    if (SCModifierIni.DoesParameterExist(section, "WithSubFolders"))
                    {
                        withSubFolders = int.Parse(SCModifierIni[section, "WithSubFolders"]);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "FoldersCount"))
                    {
                        foldersCount = int.Parse(SCModifierIni[section, "FoldersCount"]);
                    }
                    if (SCModifierIni.DoesParameterExist(section, "FilesCount"))
                    {
                        filesCount = int.Parse(SCModifierIni[section, "FilesCount"]);
                    }
                    for (int j = 1; j <= foldersCount; ++j)
                    {
                        try
                        {
                            var folderPath = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "Folder" + j.ToString()], false);
                            // An empty result means MakeFullPath could not expand the value; the
                            // raw value is logged so it can be traced.
                            if (folderPath.Length == 0)
                            {
                                Logger.Log("Make full path from alias error. " + SCModifierIni[section, "Folder" + j.ToString()] + ". Path:" + folderPath, Logger.LogMessageLevel.Info);
                            }
                            else if (!Directory.Exists(folderPath))
                            {
                                Logger.Log("Folder is not exists.  " + SCModifierIni[section, "Folder" + j.ToString()] + ". Path:" + folderPath, Logger.LogMessageLevel.Info);
                            }
                            else
                            {

                                Logger.Log("Open access to " + folderPath, Logger.LogMessageLevel.Info);
                                SetFullControlPermissionsToEveryone(folderPath);
                            }

                        }
                        catch (Exception e)
                        {
                            Logger.Error(e);
                        }
                    }
                    for (int j = 1; j <= filesCount; ++j)
                    {
                        try
                        {
                            var filePath = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[section, "File" + j.ToString()], false);
                            if (filePath.Length == 0)
                            {
                                Logger.Log("Make full path from alias error. " + SCModifierIni[section, "File" + j.ToString()] + ". Path:" + filePath, Logger.LogMessageLevel.Info);
                            }
                            else
                            {

                                Logger.Log("Open access to " + filePath, Logger.LogMessageLevel.Info);
                                SetFullControlPermissionsToEveryone(filePath);
                            }

                        }
                        catch (Exception e)
                        {
                            Logger.Error(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Grants the Everyone group (WorldSid) full control on path in two steps. The first
        /// replaces any Allow rules for Everyone on the object itself with a non-inherited
        /// FullControl rule. The second adds an inherit-only rule that passes FullControl down to
        /// child folders and files without applying to the object itself. Failure flags are only
        /// logged, and exceptions are caught.
        /// </summary>
        public static void SetFullControlPermissionsToEveryone(string path)
        {
            try
            {
                var dSec = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                var everyoneFileAccessRule = new System.Security.AccessControl.FileSystemAccessRule(dSec,
                                                           FileSystemRights.FullControl,
                                                           System.Security.AccessControl.InheritanceFlags.None,
                                                           System.Security.AccessControl.PropagationFlags.NoPropagateInherit,
                                                           System.Security.AccessControl.AccessControlType.Allow
                                                         );


                DirectoryInfo baseDir = new DirectoryInfo(path);
                // Only the Access section is fetched, so the SetAccessControl call below writes
                // the DACL and leaves the owner and audit settings alone.
                DirectorySecurity sec = baseDir.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);
                bool res = true;
                // The Set modification removes the existing Allow rules for this SID before adding
                // this one, so an older partial grant does not remain beside it.
                sec.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Set, everyoneFileAccessRule, out res);
                if (!res)
                {
                    Logger.Log("Failed to give full-control permission to all users for path " + path, Logger.LogMessageLevel.Info);
                }


                var everyoneFolderAccessRule = new System.Security.AccessControl.FileSystemAccessRule(dSec,
                                                           FileSystemRights.FullControl,
                                                           System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                                                           System.Security.AccessControl.PropagationFlags.InheritOnly,
                                                           System.Security.AccessControl.AccessControlType.Allow
                                                         );
                bool rs = true;
                // Add merges this inheritable rule with the one set above instead of replacing it,
                // so both end up in the DACL.
                sec.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, everyoneFolderAccessRule, out rs);
                if (!rs)
                {
                    Logger.Log("Failed to give full-control permission inheritance to all users for " + path, Logger.LogMessageLevel.Info);
                }

                // Both changes only exist in memory until this call applies them together.
                baseDir.SetAccessControl(sec);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
        #endregion
    }
}
