/*
 * Wraps a string-keyed dictionary of RemoteConfigValue for lookup and enumeration. The constructor
 * stores the caller's dictionary reference instead of the initial empty one, so Reset clears the
 * caller's dictionary as well. Missing keys never throw: the indexer returns a fresh value with an
 * empty string and ERemoteConfigSource.Empty.
 */
using System.Collections;
using System.Collections.Generic;

namespace LansaVan.Core.External.Modules.ABTests
{
    internal class RemoteConfigCollection : IEnumerable
    {
        private Dictionary<string, RemoteConfigValue> configData = new Dictionary<string, RemoteConfigValue>();

        public RemoteConfigCollection(Dictionary<string, RemoteConfigValue> data)
        {
            configData = data;
        }

        public void Reset()
        {
            configData.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            // Only the non-generic IEnumerable is implemented, so items come out as boxed
            // KeyValuePair<string, RemoteConfigValue>.
            return configData.GetEnumerator();
        }

        public RemoteConfigValue this[string key]
        {
            get
            {
                // A null key makes ContainsKey throw ArgumentNullException before the fallback is
                // reached.
                if (!configData.ContainsKey(key))
                {
                    return new RemoteConfigValue
                    {
                        Value = string.Empty,
                        Source = ERemoteConfigSource.Empty
                    };
                }

                return configData[key];
            }
        }
    }
}
