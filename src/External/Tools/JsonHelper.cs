/*
 * Parses text as a JSON object without throwing. Any failure, such as malformed text, null input
 * or a top-level array, gives false and a null result.
 */
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.External.Tools
{
    static class JsonHelper
    {
        public static bool TryParse(string content, out JObject result)
        {
            try
            {
                result = JObject.Parse(content);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }
    }
}
