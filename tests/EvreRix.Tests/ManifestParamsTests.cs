/*
 * Sets known PublicConstants values before each test, so an assertion can tell a value the
 * manifest set from one it left alone. The tests pass manifest text to LoadManifestParams and
 * InstallerManifestHelper.SetManifestContent, then check the static values and section checks that
 * result.
 */
using SharedSources;
using Xunit;

namespace EvreRix.Tests
{
    /// <summary>
    /// The installer's embedded manifest, loaded into PublicConstants at start-up.
    /// </summary>
    public class ManifestParamsTests
    {
        public ManifestParamsTests()
        {
            PublicConstants.ShortName = "EvreRix";
            PublicConstants.ExeName = "EvreRixCAM";
            PublicConstants.Duid = "Kept";
            PublicConstants.CamVersion = "16";
            PublicConstants.Build = Builds.Types.Release;
        }

        [Fact]
        public void ReleaseManifestSetsItsValuesAndKeepsThoseItLacksOrLeavesEmpty()
        {
            // Duid is present but empty, so "Kept" stays. ExeName is absent, so "EvreRixCAM"
            // stays. "release" maps to Builds.Types.Release, and Visualization/Edition fills
            // Vis_Edition.
            PublicConstants.LoadManifestParams("[Header]\nShortName=Robot\nCamVersion=17\nBuild=release\nDuid=\n[Visualization]\nEdition=pro\n");

            Assert.Equal("Robot", PublicConstants.ShortName);
            Assert.Equal("17", PublicConstants.CamVersion);
            Assert.Equal(Builds.Types.Release, PublicConstants.Build);
            Assert.Equal("pro", PublicConstants.Vis_Edition);
            Assert.Equal("Kept", PublicConstants.Duid);
            Assert.Equal("EvreRixCAM", PublicConstants.ExeName);
        }

        [Fact]
        public void NightBuildMarksTheShortName()
        {
            PublicConstants.LoadManifestParams("[Header]\nShortName=Robot\nBuild=night\n");

            Assert.Equal(Builds.Types.Night, PublicConstants.Build);
            // A night build appends " NB" to the ShortName read from the manifest: "Robot" becomes
            // "Robot NB".
            Assert.Equal("Robot NB", PublicConstants.ShortName);
        }

        [Fact]
        public void SectionCountsOnlyWhenItHasKeys()
        {
            // [Visualization] has no keys, so it counts as missing, just like the absent
            // [InstallerImages].
            InstallerManifestHelper.SetManifestContent("[Slide]\nImage=slide1.png\n[Visualization]\n");

            Assert.True(InstallerManifestHelper.SectionExists("Slide"));
            Assert.False(InstallerManifestHelper.SectionExists("Visualization"));
            Assert.False(InstallerManifestHelper.SectionExists("InstallerImages"));
        }
    }
}
