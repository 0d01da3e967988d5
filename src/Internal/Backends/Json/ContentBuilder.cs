/*
 * Builds request bodies for the backend as JSON strings and pairs each with identification headers
 * and the injected compressor in a RequestContent. Each public method builds its own JSON shape
 * and then calls PutHeaders, or PutHeadersForDeviceId for receipt validation. Either way, every
 * request carries a DeviceId header and ends with an X-Id-Encoding header set to base64. The
 * builder keeps no state beyond the compressor, which it only hands to RequestContent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Backends.RequestContents;
using LansaVan.Core.Internal.Networks;
using LansaVan.Core.External.Tools.Compression;

namespace LansaVan.Core.Internal.Backends.Json
{
   internal sealed class ContentBuilder : IContentBuilder
    {
        /// <summary>
        /// Shared by every RequestContent this builder creates; the builder itself never calls it.
        /// </summary>
        private readonly ICompressor compressor;

        public ContentBuilder(ICompressor compressor)
        {
            Ensure.ArgumentNotNull(compressor, "compressor");
            this.compressor = compressor;
        }

        /// <summary>
        /// Wraps the single package as {"reports":[{"packages":[package.Json]}]}, one report
        /// holding one package; a package whose Json is {"e":1} gives that nesting around {"e":1}.
        /// </summary>
        public BaseRequestContent GetContent(Identifiers identifiers, Package package)
        {
            Ensure.ArgumentNotNull(identifiers, "identifiers");
            Ensure.ArgumentNotNull(package, "package");

            var packagesArray = new JArray();
            packagesArray.Add(package.Json);

            var packageJson = new JObject();
            packageJson.Add("packages", packagesArray);

            var reportsArray = new JArray();
            reportsArray.Add(packageJson);

            var reportJson = new JObject();
            reportJson.Add("reports", reportsArray);
            var contentString = reportJson.ToString();


            List<RequestHeader> headers = PutHeaders(identifiers);

            return new RequestContent(contentString, headers, this.compressor);
        }

        public BaseRequestContent GetContent(int attempt, Identifiers identifiers)
        {
            // The body carries only the attempt number, so attempt 3 gives {"attempt": 3}; all
            // identity goes in the headers.
            var attemptJson = new JObject { { "attempt", attempt } };
            
            var contentString = attemptJson.ToString();
            List<RequestHeader> headers = PutHeaders(identifiers);

            return new RequestContent(contentString, headers, this.compressor);
        }

        public BaseRequestContent GetContent(Identifiers identifiers, Versions versions)
        {
            var requestJson = new JObject
                                  {
                                      { "sdkVersion", versions.SdkVersion },
                                      { "sdkCodeVersion", versions.SdkCodeVersion }
                                  };

            // appVersion and excludeVersion go through conditional helpers, so either can be
            // absent from the body, while sdkVersion and sdkCodeVersion are always written.
            requestJson.AddIfValueNotNullOrEmpty("appVersion", versions.ApplicationVersion);
            requestJson.AddIfValueNotDefault("excludeVersion", versions.ExcludeVersion);
            var contentString = requestJson.ToString();

            List<RequestHeader> headers = PutHeaders(identifiers);

            return new RequestContent(contentString, headers, this.compressor);
        }

        /// <summary>
        /// Unlike the other builders, this one takes no identifier set: only the given device id
        /// goes in the headers, the platform is fixed to Windows, and the certificate travels under
        /// the key field.
        /// </summary>
        public BaseRequestContent CreateReceiptValidationRequestContent(string receipt, string certificate, string deviceId)
        {
            var requestJson = new JObject
            {
                { "platform", "Windows" },
                { "receipt", receipt },
                { "key", certificate }
            };

            var contentString = requestJson.ToString();
            var headers = PutHeadersForDeviceId(deviceId);
            return new RequestContent(contentString, headers, this.compressor);
        }

        private List<RequestHeader> PutHeadersForDeviceId(string deviceId)
        {
            Ensure.ArgumentNotNullOrEmpty(deviceId, "deviceId");

            return new List<RequestHeader>
            {
                new RequestHeader("DeviceId", deviceId, true),
                new RequestHeader("X-Id-Encoding", "base64", false)
            };
        }

        /// <summary>
        /// Header order is fixed: DeviceId first, then the optional ids, then X-Id-Encoding last.
        /// String ids are skipped when null or empty, and numeric ids when zero; the third
        /// constructor argument is true only for the string ids. Example: DeviceId "d",
        /// CrossPlatformId "u", BackendDeviceId 42 and everything else empty or zero yields
        /// DeviceId, UserId, LansavanId "42", X-Id-Encoding.
        /// </summary>
        private List<RequestHeader> PutHeaders(Identifiers identifiers)
        {
            var headers = new List<RequestHeader>();
            // Added with no emptiness check, unlike the string ids that follow.
            headers.Add(new RequestHeader("DeviceId", identifiers.DeviceId, true));

            if (!String.IsNullOrEmpty(identifiers.PreviousDeviceId))
            {
                headers.Add(new RequestHeader("PreviousDeviceId", identifiers.PreviousDeviceId, true));
            }

            if (!String.IsNullOrEmpty(identifiers.CrossPlatformId))
            {
                headers.Add(new RequestHeader("UserId", identifiers.CrossPlatformId, true));
            }

            if (!String.IsNullOrEmpty(identifiers.PreviousCrossPlatformId))
            {
                headers.Add(new RequestHeader("PreviousUserId", identifiers.PreviousCrossPlatformId, true));
            }

            if (identifiers.BackendDeviceId != 0)
            {
                headers.Add(new RequestHeader("LansavanId", identifiers.BackendDeviceId.ToString(), false));
            }

            if (identifiers.BackendCrossPlatformId != 0)
            {
                headers.Add(new RequestHeader("CrossPlatformLansavanId", identifiers.BackendCrossPlatformId.ToString(), false));
            }

            if (identifiers.LansavanIdTimestamp != 0)
            {
                headers.Add(new RequestHeader("LansavanIdTimestamp", identifiers.LansavanIdTimestamp.ToString(), false));
            }

            headers.Add(new RequestHeader("X-Id-Encoding", "base64", false));

            return headers;
        }

        public BaseRequestContent CreateABTestsConfigRequestContent(Identifiers identifiers, Versions versions)
        {
            Ensure.ArgumentNotNull(identifiers, "identifiers");
            Ensure.ArgumentNotNull(versions, "versions");

            var requestJson = new JObject
                                  {
                                      { "sdkVersion", versions.SdkVersion },
                                      { "sdkCodeVersion", versions.SdkCodeVersion }
                                  };

            requestJson.AddIfValueNotNullOrEmpty("appVersion", versions.ApplicationVersion);
            // configVersion goes through a different helper than appVersion, so the two optional
            // fields are left out under different conditions.
            requestJson.AddIfValueNotNull("configVersion", versions.ABTestsConfigVersion);
            var contentString = requestJson.ToString();

            List<RequestHeader> headers = PutHeaders(identifiers);

            return new RequestContent(contentString, headers, this.compressor);
        }

        public BaseRequestContent CreateABTestsInvolvedExperimentsRequestContent(Identifiers identifiers, ABTestsSuitableExperiment[] suitableExperiments)
        {
            Ensure.ArgumentNotNull(identifiers, "identifiers");
            Ensure.ArgumentNotNullOrEmpty(suitableExperiments, "suitableExperiments");

            var requestJson = new JObject();
            var jsonArray = new JArray();

            // Only each experiment's Id is sent, in array order with duplicates kept; Ids 5 and 9
            // give {"suitableExperiments":[5,9]}.
            foreach (var ex in suitableExperiments)
            {
                jsonArray.Add(ex.Id);
            }

            requestJson.Add("suitableExperiments", jsonArray);

            var contentString = requestJson.ToString();

            List<RequestHeader> headers = PutHeaders(identifiers);

            return new RequestContent(contentString, headers, this.compressor);
        }
    }
}
