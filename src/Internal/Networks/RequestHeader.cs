/*
 * Immutable header entry; IsNeedBase64Encode tells PlatformHttpRequest.Send to send Value as the
 * Base64 of its UTF-8 bytes instead of as-is.
 */
namespace LansaVan.Core.Internal.Networks
{
    internal sealed class RequestHeader
    {
        public string Key { get; }

        public string Value { get; }

        public bool IsNeedBase64Encode { get; }

        public RequestHeader(string key, string value, bool isNeedBase64Encode)
        {
            Key = key;
            Value = value;
            IsNeedBase64Encode = isNeedBase64Encode;
        }
    }
}
