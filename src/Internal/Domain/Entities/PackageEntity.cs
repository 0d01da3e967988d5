/*
 * Wraps one outgoing batch of event JSON objects together with language, application and SDK
 * version fields, and turns it into JSON or into a Package. The constructor runs Ensure checks on
 * language, sdkVersion and the event array before storing anything. ToPackage builds its JSON
 * through ToJson and pairs it with a Uuid fixed once per instance, so repeated calls on the same
 * instance carry the same Uuid.
 */
using System;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Domain;
using LansaVan.Core.Internal.Domain.Entries;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities
{
    internal sealed class PackageEntity
    {
        /// <summary>
        /// A new random GUID string is generated for every instance, so two entities built from
        /// identical events still get different ids.
        /// </summary>
        public readonly string Uuid = Guid.NewGuid().ToString();
        public string Language { get; }
        public string ApplicationVersion { get; }
        public string ApplicationBuildVersion { get; }
        public string SdkVersion { get; }
        public long SdkCodeVersion { get; }
        public string Bundle { get; }
        public string Engine { get; }

        public JObject[] EventJsons { get; }

        public PackageEntity(string language, string applicationVersion, string applicationBuildVersion,
            string sdkVersion, long sdkCodeVersion, string bundle, string engine,
            JObject[] eventJsons)
        {
            Ensure.ArgumentNotNullOrEmpty(language, "language");
            Ensure.ArgumentNotNullOrEmpty(sdkVersion, "sdkVersion");
            Ensure.ArgumentNotNullOrEmpty(eventJsons, "eventJsons");
            
            
            Language = language;
            ApplicationVersion = applicationVersion;
            ApplicationBuildVersion = applicationBuildVersion;
            SdkVersion = sdkVersion;
            SdkCodeVersion = sdkCodeVersion;
            Bundle = bundle;
            Engine = engine;
            EventJsons = eventJsons;
        }

        public Package ToPackage()
        {
            return new Package
            {
                Json = ToJson(),
                Uuid = Uuid
            };
        }

        public JObject ToJson()
        {
            var json = new JObject();
            json.Add("language", Language);
            // Language, sdkVersion and sdkCodeVersion go in through plain Add. The four optional
            // strings go through AddIfValueNotNullOrEmpty instead.
            json.AddIfValueNotNullOrEmpty("appVersion", ApplicationVersion);
            json.AddIfValueNotNullOrEmpty("appBuildVersion", ApplicationBuildVersion);
            json.Add("sdkVersion", SdkVersion);
            json.Add("sdkCodeVersion", SdkCodeVersion);
            json.AddIfValueNotNullOrEmpty("bundle", Bundle);
            json.AddIfValueNotNullOrEmpty("engine", Engine);

            var eventsJson = new JArray();

            // Events are added to a fresh JArray in array order, so the "events" list keeps the
            // order of EventJsons.
            foreach (var eventJson in EventJsons)
            {
                eventsJson.Add(eventJson);
            }

            json.Add("events", eventsJson);
            return json;
        }
    }
}
