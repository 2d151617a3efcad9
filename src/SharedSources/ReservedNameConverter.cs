using System;

namespace SharedSources
{
    public class ReservedNameConverter
    {
        public static readonly string[] DistNamePatters = { "%s", "% s", "%S", "% S", "％s", "％ s", "％S", "％ S" };
    public static readonly string[] NumPatters = { "%n", "% n", "%N", "% N", "％n", "％ n", "％N", "％ N" };

        public static string ConvertReservedName(string s, string value, string[] reservedNamePatterns)
        {
            if (s == null || s.Length == 0)
                return "";

            foreach (var patten in reservedNamePatterns)
                try
                {
                    int index = s.IndexOf(patten);
                    if (index < 0) continue;    // Паттерн не найден

                    if (s.StartsWith(patten))   // Если паттерн в начале строки
                    {
                        if (!s.Replace(patten, "").StartsWith(" "))
                            value += " ";                       // Добавляем пробел после текста для замены

                        return s.Replace(patten, value);
                    }
                    if (s.EndsWith(patten))                     // Если паттерн в конце строки
                    {
                        if (s[index - 1] != ' ')
                            value = " " + value;

                        return s.Replace(patten, value);
                    }
                    if (s.Contains(patten))                     // Если паттерн в середине строки
                    {
                        if (s[index + patten.Length] != ' ')
                            value += " ";

                        if (s[index - 1] != ' ')
                            value = " " + value;

                        return s.Replace(patten, value);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

            return s;
        }
    }
}
