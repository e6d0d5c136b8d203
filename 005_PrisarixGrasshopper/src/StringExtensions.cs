/*
 * Splits text on underscores and capitalizes each part's first letter, so "block_area" becomes
 * "Block Area".
 */
using System.Linq;

namespace Prisarix.Grasshopper
{
    public static class StringExtensions
    {
        public static string CamelCaseToWordCase(this string str)
        {
            var words = str.Split('_');
            return string.Join(" ", words.Select(s => s.Substring(0, 1).ToUpper() + s.Substring(1, s.Length - 1)).ToArray());
        }
    }
}
