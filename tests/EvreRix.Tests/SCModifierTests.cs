/*
 * Runs the SCModifier post-install step against a temporary installation folder. The test prepares
 * a file and a folder tree to delete and a zip to extract, passes an INI script to
 * SCModifierHelper.InitSCModifier, then calls StartModify. It also checks that the $(INSTALLDIR)
 * alias follows PublicConstants.InstallationFolder even when the aliases were first built from
 * another value. One zip entry climbs out with ../, and the test expects it to be written nowhere.
 */
using System;
using System.IO;
using System.IO.Compression;
using SharedSources;
using EvreRix.Helpers;
using Xunit;

namespace EvreRix.Tests
{
    /// <summary>
    /// The post-install step: an SCModifier INI run against the installation folder.
    /// </summary>
    public class SCModifierTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EvreRixModify" + Guid.NewGuid().ToString("N"));

        public SCModifierTests()
        {
            PublicConstants.Is64BitOperatingSystem = true;
            PublicConstants.Force32Enabled = false;
            // out is the extraction target and exists before the modifier runs.
            Directory.CreateDirectory(Path.Combine(folder, "out"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ModifierDeletesRawPathsAndExtractsArchivesFoundThroughTheInstallDirAlias()
        {
            // The aliases are built once; INSTALLDIR must still follow the folder set later.
            PublicConstants.InstallationFolder = Path.Combine(folder, "earlier");
            // This first call builds the aliases while InstallationFolder still points somewhere
            // else.
            AliasesHelper.INSTANCE.MakeFullPath("$(INSTALLDIR)\\x");
            PublicConstants.InstallationFolder = folder;
            // A wildcard file pattern names its folder, whatever the extension.
            Assert.Equal(AliasesHelper.INSTANCE.MakeFullPath("$(INSTALLDIR)\\out\\*.*"), AliasesHelper.INSTANCE.MakeFullPath("$(INSTALLDIR)\\out\\*.zip"));

            string oldFile = Path.Combine(folder, "old.txt");
            string oldFolder = Path.Combine(folder, "old");
            File.WriteAllText(oldFile, "old");
            Directory.CreateDirectory(Path.Combine(oldFolder, "sub"));
            File.WriteAllText(Path.Combine(oldFolder, "sub", "old.txt"), "old");
            using (var zip = ZipFile.Open(Path.Combine(folder, "extra.zip"), ZipArchiveMode.Create))
            {
                foreach (var name in new[] { "data/readme.txt", "../outside.txt" })
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write(name);
                    }
                }
            }
            // The header counts select one extract section and one delete section and set every
            // other section kind to zero. DELETESECTION1 lists raw absolute paths, while
            // EXTRACTFILESECTION1 finds the zip through the alias and a *.zip pattern.
            SCModifierHelper.InitSCModifier(
                "[HEADER]\nCompany=Dornezo\nProduct=EvreRix\nVersion=16\nLicence=none\n" +
                "ExtractFileSections=1\nMoveSections=0\nDeleteSections=1\nOpenAccessSections=0\nRegisterSections=0\nSetLanguageSection=0\nMakeLicenceSection=0\n" +
                "[DELETESECTION1]\nFilesCount=1\nFile1=" + oldFile + "\nFoldersCount=1\nFolder1=" + oldFolder + "\n" +
                "[EXTRACTFILESECTION1]\nSourceFile=$(INSTALLDIR)\\*.zip\nDestinationFolder=$(INSTALLDIR)\\out\n");

            Assert.True(SCModifierHelper.StartModify());

            Assert.False(File.Exists(oldFile));
            Assert.False(Directory.Exists(oldFolder));
            string extracted = Path.Combine(folder, "out", "data", "readme.txt");
            // Exactly one file is expected under out, including every subfolder.
            Assert.Equal(new[] { extracted }, Directory.GetFiles(Path.Combine(folder, "out"), "*", SearchOption.AllDirectories));
            Assert.Equal("data/readme.txt", File.ReadAllText(extracted));
            // Seen from out, ../outside.txt would resolve to this path in the installation folder.
            Assert.False(File.Exists(Path.Combine(folder, "outside.txt")));
        }
    }
}
