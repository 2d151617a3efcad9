/*
 * Counts the rendered lines of a TextBlock by walking line-start positions with TextPointer and
 * splitting the Text string at each one.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EvreRix.Helpers.View
{
    public class TextUtilsHelper
    {
        private static IEnumerable<string> GetLines(TextBlock source)
        {
            string text = source.Text;
            int index = 0;
            TextPointer navigator = source.ContentStart.GetPositionAtOffset(1, LogicalDirection.Forward);
            TextPointer position;
            do
            {
                position = navigator?.GetLineStartPosition(1);
                // Each line's length is the pointer distance to the next line start. The last
                // line, or a null start pointer, takes the rest of Text, so at least one line is
                // always yielded.
                var length = position != null ? navigator.GetOffsetToPosition(position) : text.Length - index;
                yield return text.Substring(index, length);
                index += length;
                navigator = position;
            }
            while (navigator != null);
        }

        public static int GetLinesCount(TextBlock source)
        {
            int linesCount = 0;
            foreach (string line in GetLines(source))
            {
                linesCount++;
            }

            return linesCount;
        }
    }
}
