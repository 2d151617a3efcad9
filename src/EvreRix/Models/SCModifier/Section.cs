/*
 * Pairs a SectionType, set once in the constructor, with a public secCount field that starts at
 * zero.
 */
namespace EvreRix.Models.SCModifier
{
    internal class Section
    {
        public int secCount;
        public SectionType type;

        public Section(SectionType type)
        {
            this.type = type;
        }
    }
}
