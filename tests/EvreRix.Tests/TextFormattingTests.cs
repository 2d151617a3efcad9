/*
 * Checks two helpers that build text for the user. ReservedNameConverter.ConvertReservedName puts
 * a value where a placeholder pattern appears in a text. FilesDirectoryHelper.GetSizeString
 * formats a byte count with a localized unit label.
 */
using System.Globalization;
using System.Threading;
using SharedSources;
using EvreRix.Helpers.FileSystem;
using Xunit;

namespace EvreRix.Tests
{
    /// <summary>
    /// Texts shown to the user: product names put into labels and download sizes.
    /// </summary>
    public class TextFormattingTests
    {
        [Fact]
        public void ReservedNameIsSpacedFromTheTextAroundIt()
        {
            string[] names = ReservedNameConverter.DistNamePatterns;

            // Whatever the spacing around the placeholder, the value is expected to get exactly
            // one space wherever it meets text, and none at either end.
            Assert.Equal("Cam Setup", ReservedNameConverter.ConvertReservedName("%sSetup", "Cam", names));
            Assert.Equal("Cam Setup", ReservedNameConverter.ConvertReservedName("%s Setup", "Cam", names));
            Assert.Equal("Run Cam now", ReservedNameConverter.ConvertReservedName("Run%snow", "Cam", names));
            // Spaces inside the pattern, an upper-case S and the full-width percent sign below are
            // all accepted as the same placeholder.
            Assert.Equal("Run Cam now", ReservedNameConverter.ConvertReservedName("Run % S now", "Cam", names));
            Assert.Equal("Run Cam", ReservedNameConverter.ConvertReservedName("Run%s", "Cam", names));
            Assert.Equal("Run Cam", ReservedNameConverter.ConvertReservedName("Run ％s", "Cam", names));
            Assert.Equal("Version 16", ReservedNameConverter.ConvertReservedName("Version%N", "16", ReservedNameConverter.NumPatterns));
            Assert.Equal("No name", ReservedNameConverter.ConvertReservedName("No name", "Cam", names));
            // Null text is expected to give an empty string.
            Assert.Equal("", ReservedNameConverter.ConvertReservedName(null, "Cam", names));
        }

        [Fact]
        public void SizesUseBinaryStepsAndTheLocalizedLabels()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the decimal separator as a point, so that the expected
            // strings hold on any machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("512 " + Localizer.Properties.Strings.LabelByte, FilesDirectoryHelper.GetSizeString(512));
                // 1536 / 1024 = 1.5, which shows the steps are 1024 and not 1000; 1073741824 is
                // 1024³ and prints as a whole 1.
                Assert.Equal("1.5 " + Localizer.Properties.Strings.LabelKbyte, FilesDirectoryHelper.GetSizeString(1536));
                Assert.Equal("1 " + Localizer.Properties.Strings.LabelGbyte, FilesDirectoryHelper.GetSizeString(1073741824));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
