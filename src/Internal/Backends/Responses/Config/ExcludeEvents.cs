/*
 * Reads and writes the exclude-events part of a config: an optional version, an all flag, and a
 * map from key to a list of values. The json constructor returns at once on null or empty text,
 * logs text that cannot be parsed, and sets only the keys that are present. Missing keys leave All
 * false, Version null and Events empty. GetJson writes the same three keys back out.
 */
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.External.Resources;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Backends.Responses.Config
{
    internal sealed class ExcludeEvents
    {
        public bool All { get; private set; }
        public long? Version { get; private set; }
        /// <summary>
        /// Starts as an empty map and is replaced, not filled, when the json has an excludeEvents
        /// object.
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyList<object>> Events { get; } = new Dictionary<string, IReadOnlyList<object>>();

        public ExcludeEvents()
        {
        }

        public ExcludeEvents(string json)
        {
            if (string.IsNullOrEmpty(json))
                return;

            // For example, {"version":3,"all":false,"excludeEvents":{"a":[1,2]}} yields Version 3,
            // All false and Events["a"] holding two boxed values.
            if (JsonHelper.TryParse(json, out var jObject))
            {

                if (jObject.TryGetValue("version", out long version))
                {
                    Version = version;
                }
                if (jObject.TryGetValue("all", out bool all))
                {
                    All = all;
                }
                if (jObject.TryGetValue("excludeEvents", out JObject jsonObject))
                {

                    var events = new Dictionary<string, IReadOnlyList<object>>();
                    foreach (var property in jsonObject.Properties())
                    {
                        // Each property enters the map only through SafeValueGetter's callback,
                        // with its array values boxed into a list.
                        jsonObject.SafeValueGetter<JArray>(json, property.Name, jsonArray =>
                        {
                            events[property.Name] = jsonArray.GetAnyBoxedTypeOfValues().ToList();
                        });
                    }
                    Events = events;
                }
            }
            else
            {
                Log.Error(this, ErrorLogs.JsonCannotBeParsed(nameof(ExcludeEvents) + ".ctor", json));
            }
        }

        public JObject GetJson()
        {
            var eventsJson = new JObject();
            eventsJson.Add("all", All);
            // "all" is written in every case, and a null Version is written as a JSON null value.
            eventsJson.Add("version", Version);

            if (Events != null)
            {
                var excludeEventsJson = new JObject();
                foreach (var entry in Events)
                {
                    // Entries whose list is null are skipped, so only keys that have a list appear
                    // under excludeEvents.
                    if (entry.Value != null)
                    {
                        var jarray = new JArray();
                        foreach (var x in entry.Value)
                        {
                            jarray.Add(x);
                        }
                        excludeEventsJson.Add(entry.Key, jarray);
                    }
                }
                eventsJson.Add("excludeEvents", excludeEventsJson);
            }

            return eventsJson;
        }
    }
}
