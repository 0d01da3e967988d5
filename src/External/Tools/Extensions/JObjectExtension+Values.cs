namespace LansaVan.Core.External.Tools.Extensions
{
    using Newtonsoft.Json.Linq;

    internal static partial class JObjectExtension
    {
        /// <summary>
        /// Returns default(T) when the key is absent or null, so a nullable T tells a missing key
        /// apart; a value that can't be read as T throws.
        /// </summary>
        public static T GetValue<T>(this JObject json, string key)
        {
            Ensure.ArgumentNotNull(json, "json");

            var token = json[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return default(T);
            }

            return token.ToObject<T>();
        }

        /// <summary>
        /// False when the key is absent or null, or when its value can't be read as T.
        /// </summary>
        public static bool TryGetValue<T>(this JObject json, string key, out T value)
        {
            value = default(T);

            JToken token;
            if (!json.TryGetValue(key, out token) || token == null || token.Type == JTokenType.Null)
            {
                return false;
            }

            if (token is T typedToken)
            {
                value = typedToken;
                return true;
            }

            try
            {
                value = token.ToObject<T>();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
