/*
 * Moves loosely typed values into and out of a Json.NET array. Objects and nested arrays go in and
 * come out as tokens, while any other value is added as a scalar and read back as its unwrapped
 * CLR value.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal static class JArrayExtension
    {
        public static void AddAnyBoxedType(this JArray jsonArray, object value)
        {
            Ensure.ArgumentNotNull(value, "value");

            // Objects and arrays are matched first and added as the tokens themselves; everything
            // else goes through the general object overload of Add.
            var jsonValue = value as JObject;
            if (jsonValue != null)
            {
                jsonArray.Add(jsonValue);
                return;
            }

            var jsonArrayValue = value as JArray;
            if (jsonArrayValue != null)
            {
                jsonArray.Add(jsonArrayValue);
                return;
            }

            jsonArray.Add(value);
        }

        public static IEnumerable<object> GetAnyBoxedTypeOfValues(this JArray jsonArray)
        {
            var returnList = new List<object>();

            foreach (var token in jsonArray)
            {
                if (token.Type == JTokenType.Object)
                {
                    returnList.Add((JObject)token);
                    continue;
                }

                if (token.Type == JTokenType.Array)
                {
                    returnList.Add((JArray)token);
                    continue;
                }

                // Any remaining token is cast to JValue and unwrapped, so a JSON null element
                // appears in the list as a null entry.
                returnList.Add(((JValue)token).Value);
            }

            return returnList;
        }
    }
}
