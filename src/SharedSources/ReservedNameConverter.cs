/*
 * Substitutes a value for a placeholder such as %s or %n in text. The value is padded so that at
 * least one space separates it from the text next to it.
 */
using System;

namespace SharedSources
{
    public class ReservedNameConverter
    {
        /// <summary>
        /// Each set covers lower and upper case, an optional space after the percent sign, and the
        /// fullwidth percent sign.
        /// </summary>
        public static readonly string[] DistNamePatterns = { "%s", "% s", "%S", "% S", "％s", "％ s", "％S", "％ S" };
        public static readonly string[] NumPatterns = { "%n", "% n", "%N", "% N", "％n", "％ n", "％N", "％ N" };

        public static string ConvertReservedName(string s, string value, string[] reservedNamePatterns)
        {
            if (s == null || s.Length == 0)
                return "";

            // Patterns are tried in array order and the first one present is used. Every
            // occurrence of it is replaced, but padding is decided from its first occurrence only.
            foreach (var pattern in reservedNamePatterns)
                try
                {
                    int index = s.IndexOf(pattern);
                    if (index < 0) continue;    // Паттерн не найден

                    // For example, "%sSetup" with value "App" becomes "App Setup", while "Install
                    // %s" gives "Install App" because a space already precedes the pattern.
                    if (s.StartsWith(pattern))   // Если паттерн в начале строки
                    {
                        if (!s.Replace(pattern, "").StartsWith(" "))
                            value += " ";                       // Добавляем пробел после текста для замены

                        return s.Replace(pattern, value);
                    }
                    if (s.EndsWith(pattern))                     // Если паттерн в конце строки
                    {
                        if (s[index - 1] != ' ')
                            value = " " + value;

                        return s.Replace(pattern, value);
                    }
                    if (s.Contains(pattern))                     // Если паттерн в середине строки
                    {
                        if (s[index + pattern.Length] != ' ')
                            value += " ";

                        if (s[index - 1] != ' ')
                            value = " " + value;

                        return s.Replace(pattern, value);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

            // When no pattern is present, s is returned unchanged.
            return s;
        }
    }
}
