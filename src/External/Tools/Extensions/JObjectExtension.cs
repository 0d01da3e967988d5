/*
 * Helpers for reading and writing Json.NET objects that skip absent or default values instead of
 * writing them. The Add helpers pass the object and key to Ensure, then add the property only when
 * the value is meaningful; like JObject.Add, they fail if the key already exists. The reading
 * helpers return a fallback or false instead of throwing, and TryGetBoxedPrimitiveValue turns JSON
 * scalars into long, double, string or bool so callers can handle them as plain objects.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Internal.Logs;
    using External.Resources;
    using Newtonsoft.Json.Linq;

    internal static partial class JObjectExtension
    {
        public static List<string> GetKeys(this JObject json)
        {
            return json.Properties().Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Whenever the out-parameter lookup for key reports failure, defaultValue is returned in
        /// place of the default of T.
        /// </summary>
        public static T TryGetValue<T>(this JObject json, string key, T defaultValue)
        {
            T value;
            if (!json.TryGetValue(key, out value))
            {
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        /// The json string is used only in the failure message. A value that is found goes to
        /// onResult, and an exception thrown by the callback is passed to Log.Error and not
        /// rethrown. A failed lookup is reported with the text, key and requested type, and
        /// onResult is not called.
        /// </summary>
        public static void SafeValueGetter<T>(this JObject jsonObject, string json, string key, Action<T> onResult)
        {
            T value;
            if (jsonObject.TryGetValue(key, out value))
            {
                try
                {
                    onResult(value);
                }
                catch (Exception exception)
                {
                    Log.Error(jsonObject, exception);
                }

                return;
            }

            Log.Error(jsonObject, ErrorLogs.JsonPropertyCannotBeReceived(json, key, typeof(T)));
        }

        public static void AddIfValueNotDefault(this JObject json, string key, long value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            // Zero is treated as "not set", so a value of 0 never produces a property.
            if (value == default(long))
            {
                return;
            }

            json.Add(key, value);
        }

        /// <summary>
        /// Unlike the long overload, this one skips only null, so a present zero is still written.
        /// </summary>
        public static void AddIfValueNotDefault(this JObject json, string key, long? value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            if (!value.HasValue)
            {
                return;
            }

            json.Add(key, value);
        }

        public static void AddIfValueNotDefault(this JObject json, string key, double value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            // The equality test also skips -0.0, because it equals 0.0, but NaN is not equal to
            // zero and is written.
            if (value == default(double))
            {
                return;
            }

            json.Add(key, value);
        }

        public static void AddIfValueNotNullOrEmpty(this JObject json, string key, string value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            json.Add(key, value);
        }

        public static void AddIfValueNotNull(this JObject json, string key, double? value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            if (!value.HasValue)
            {
                return;
            }

            json.Add(key, value.Value);
        }

        public static void AddIfValueNotNull(this JObject json, string key, long? value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            if (!value.HasValue)
            {
                return;
            }

            json.Add(key, value.Value);
        }

        public static void AddIfValueNotNull(this JObject json, string key, bool? value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            if (!value.HasValue)
            {
                return;
            }

            json.Add(key, value.Value);
        }

        public static void AddIfValueNotNull(this JObject json, string key, JObject value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            if (value == null)
            {
                return;
            }

            json.Add(key, value);
        }

        public static void AddBoxedPrimitive(this JObject json, string key, object value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            // Null is written as an explicit JSON null property rather than being skipped.
            if (value == null)
            {
                json.Add(key, null);
                return;
            }

            // The switch matches the runtime type of the boxed value. Anything not listed, such as
            // decimal or DateTime, throws ArgumentOutOfRangeException.
            switch (value)
            {
                case bool b:
                    json.Add(key, b);
                    break;
                case byte b:
                    json.Add(key, b);
                    break;
                case sbyte b:
                    json.Add(key, b);
                    break;
                case short b:
                    json.Add(key, b);
                    break;
                case ushort b:
                    json.Add(key, b);
                    break;
                case int b:
                    json.Add(key, b);
                    break;
                case uint b:
                    json.Add(key, b);
                    break;
                case long b:
                    json.Add(key, b);
                    break;
                case ulong b:
                    json.Add(key, b);
                    break;
                case char b:
                    // A char is stored as its numeric UTF-16 code, so 'A' is written as 65, not as
                    // a string.
                    json.Add(key, (ushort)b);
                    break;
                case float b:
                    json.Add(key, b);
                    break;
                case double b:
                    json.Add(key, b);
                    break;
                case string b:
                    json.Add(key, b);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("value", "Unexpected type found!");
            }
        }

        /// <summary>
        /// A non-empty string is wrapped in a one-element array, so "a" is written as ["a"]; null
        /// or empty adds nothing.
        /// </summary>
        public static void AddAsElementOfArrayIfNotNullOrEmpty(this JObject json, string key, string value)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            var jsonArray = new JArray();
            jsonArray.Add(value);
            json.Add(key, jsonArray);
        }

        public static bool TryGetBoxedPrimitiveValue(this JObject json, string key, out object result)
        {
            Ensure.ArgumentNotNull(json, "json");
            Ensure.ArgumentNotNullOrEmpty(key, "key");

            // A missing key and a present but non-scalar value both return false with a null
            // result.
            if (!json.ContainsKey(key))
            {
                result = null;
                return false;
            }

            if (json[key].TryGetBoxedPrimitiveValue(out var value))
            {
                result = value;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Maps token types to CLR values. Every JSON integer is widened to long and every float to
        /// double, so an int that was added comes back as a long. Any other type, including Null
        /// and Date tokens, yields false and a null result.
        /// </summary>
        public static bool TryGetBoxedPrimitiveValue(this JToken token, out object result)
        {
            Ensure.ArgumentNotNull(token, "token");

            switch (token.Type)
            {
                case JTokenType.Integer:
                    result = token.Value<long>();
                    return true;
                case JTokenType.Float:
                    result = token.Value<double>();
                    return true;
                case JTokenType.String:
                    result = token.Value<string>();
                    return true;
                case JTokenType.Boolean:
                    result = token.Value<bool>();
                    return true;
                default:
                    result = null;
                    return false;
            }
        }
    }
}
