/*
 * Key-value metadata kept as a single JSON object in the row's metadata column. Each method reads
 * the whole object, treats a missing one as an empty object, and the two mutators write the whole
 * object back after changing one key.
 */
using LansaVan.Core.Internal.Storages;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entries.Analytics
{
    internal class SdkToolsEntry : DbModel
    {
        public string GetMetadataByKey(string key)
        {
            var metadata = this.GetJson("metadata") ?? new JObject();
            var value = string.Empty;
            // A missing key yields an empty string rather than null, so callers cannot tell an
            // absent key from one whose stored value prints as empty.
            if (metadata.TryGetValue(key, out var val))
            {
                value = val.ToString();
            }

            return value;
        }

        public void SetMetadataByKey(string key, object value)
        {
            var metadata = GetJson("metadata") ?? new JObject();
            metadata[key] = JToken.FromObject(value);
            SetJson("metadata", metadata);
        }

        public void RemoveMetadataByKey(string key)
        {
            var metadata = GetJson("metadata") ?? new JObject();
            metadata.Remove(key);
            SetJson("metadata", metadata);
        }
    }
}
