/*
 * Kinds of sections, numbered consecutively from zero.
 */
namespace EvreRix.Models.SCModifier
{
    /// <summary>
    /// Типы секций
    /// </summary>
    public enum SectionType {
        ExtractFileSections = 0,
        MoveSections,
        DeleteSections,
        OpenAccessSections,
        RegisterSections, 
        SetLanguageSection,  
        /// <summary>
        /// The explicit 6 equals the implicit next value, so the numbering stays unbroken.
        /// </summary>
        MakeLicenceSection = 6 
    };
}
