/*
 * Maps installer technologies to and from their lowercase string names, and falls back to NSIS
 * whenever a value is not recognised.
 */
namespace SharedSources
{
    public class InstallerTechnologies
    {
        public enum InstallerTechnology
        {
            NSIS = 0,
            MSI = 1
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so "MSI", null or any other text yields NSIS.
        /// </summary>
        public static InstallerTechnology FromString(string value)
        {
            switch (value)
            {
                case "nsis":
                    return InstallerTechnology.NSIS;
                case "msi":
                    return InstallerTechnology.MSI;
                default:
                    return InstallerTechnology.NSIS;
            }
        }
        /// <summary>
        /// Enum values outside the defined members also map to "nsis".
        /// </summary>
        public static string ToString(InstallerTechnology value)
        {
            switch (value)
            {
                case InstallerTechnology.NSIS:
                    return "nsis";
                case InstallerTechnology.MSI:
                    return "msi";
                default:
                    return "nsis";
            }
        }
    }
}
