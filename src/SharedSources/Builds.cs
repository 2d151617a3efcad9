/*
 * Maps build types to and from lowercase strings; four spellings of release candidate all parse to
 * Release_Cadidat, and unknown input falls back to Release.
 */
namespace SharedSources
{
    public class Builds
    {
        public enum Types { Old, Night, Release, Release_Cadidat };
        public static Types GetBuildByString(string value)
        {
            // Matching is case-sensitive, so "Night" or "RELEASE_CANDIDATE" falls to the default
            // Release.
            switch (value)
            {
                case "old": return Types.Old;
                case "night": return Types.Night;
                case "release": return Types.Release;
                case "release_cadidat": return Types.Release_Cadidat;
                case "release_cadidate": return Types.Release_Cadidat;
                case "release_candidat": return Types.Release_Cadidat;
                case "release_candidate": return Types.Release_Cadidat;
                default:
                    return Types.Release;
            }
        }

        public static string[] GetRCStringNames()
        {
            return new string[] { "release_cadidat", "release_cadidate", "release_candidat", "release_candidate" };
        }

        public static string GetStringValueByBuild(Types value)
        {
            switch (value)
            {
                case Types.Old: return "old";
                case Types.Night: return "night";
                case Types.Release: return "release";
                // Writes only the first spelling, which GetBuildByString maps back to the same
                // member, so a round trip is stable.
                case Types.Release_Cadidat: return "release_cadidat";
                default: return "release";
            }
        }
    }
}
