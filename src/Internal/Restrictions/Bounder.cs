using System.Globalization;
using System.Text.RegularExpressions;
using LansaVan.Core.External.Resources;
using LansaVan.Core.Internal.Logs;

namespace LansaVan.Core.Internal.Restrictions
{
    internal class Bounder : IBounder
    {
        public string MaxStringLength(string method, string argument, string value, int max)
        {
            if (value == null)
            {
                return null;
            }

            if (value.Length > max)
            {
                Log.Warning(this, ValidationLogs.StringWasTruncatedTo(method, argument, value, max));
                var stringInfo = new StringInfo(value);
                // Cuts by text elements so surrogate pairs and combining sequences are not split.
                // Max counts text elements, while the check above counts UTF-16 units, so a value
                // of max text elements or fewer comes back whole.
                return stringInfo.SubstringByTextElements(0, System.Math.Min(max, stringInfo.LengthInTextElements));
            }

            return value;
        }

        public string DeleteNonPrintCharacters(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Removes every Unicode control character, including tabs and newlines.
            return Regex.Replace(value, @"\p{Cc}+", string.Empty);
        }
    }
}
