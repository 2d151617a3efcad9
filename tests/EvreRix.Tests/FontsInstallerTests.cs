using System;
using System.IO;
using SharedSources;
using Xunit;

namespace EvreRix.Tests
{
    /// <summary>
    /// A font handed to FontsInstaller.InstallFont. GDI does not run here, so the install stops
    /// after unpacking and the temp copy stays behind to be checked.
    /// </summary>
    public class FontsInstallerTests
    {
        [Fact]
        public void FontBytesReplaceATempCopyLeftByAnEarlierRun()
        {
            string name = "EvreRixFont" + Guid.NewGuid().ToString("N") + ".ttf";
            string tempCopy = Path.GetTempPath() + name;
            string installed = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), name);
            File.WriteAllText(tempCopy, "stale");
            try
            {
                FontsInstaller.InstallFont(name, new byte[] { 1, 2, 3 });

                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(tempCopy));
            }
            finally
            {
                File.Delete(tempCopy);
                if (File.Exists(installed))
                {
                    File.Delete(installed);
                }
            }
        }
    }
}
