/*
 * Builds each backend call on INetwork, fills its body from IContentBuilder, awaits the send and
 * hands the raw response to the matching IJsonParser method, whose typed result it returns. Each
 * POST starts from PreparePostRequestBuilder; the caller then appends API_VERSION and its own
 * endpoint segments, sets the app id query parameter and sets the body. RequestCertificate is the
 * one GET and builds its own base URL. No state is kept between calls apart from the three
 * injected collaborators.
 */
using System.Threading.Tasks;
using LansaVan.Core.Internal.Networks;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Backends.Json;
using LansaVan.Core.Internal.Backends.Responses.Config;
using Base = LansaVan.Core.Internal.Backends.Responses;
using Report = LansaVan.Core.Internal.Backends.Responses.Report;
using ReceiptValidation = LansaVan.Core.Internal.Backends.Responses.ReceiptValidation;
using Certificate = LansaVan.Core.Internal.Backends.Responses.Certificate;

namespace LansaVan.Core.Internal.Backends
{
    /// <summary>
    /// BackendsInjectModule binds this class as a singleton, so every caller shares these three
    /// collaborators.
    /// </summary>
    internal sealed class Backend : IBackend
    {
        private readonly INetwork network;
        private readonly IJsonParser jsonParser;
        private readonly IContentBuilder contentBuilder;

        /// <summary>
        /// All three collaborators are required, and the Ensure checks run before any field is
        /// assigned.
        /// </summary>
        public Backend(INetwork network, IJsonParser jsonParser, IContentBuilder contentBuilder)
        {
            Ensure.ArgumentNotNull(network, nameof(network));
            Ensure.ArgumentNotNull(jsonParser, nameof(jsonParser));
            Ensure.ArgumentNotNull(contentBuilder, nameof(contentBuilder));

            this.network = network;
            this.jsonParser = jsonParser;
            this.contentBuilder = contentBuilder;
        }

        /// <summary>
        /// Posts to root/version/analytics/report with the app key as a query parameter and a body
        /// built from the identifiers and the package, then parses the reply into a
        /// BaseReportResult.
        /// </summary>
        public async Task<Report.BaseReportResult> SendReport(string appKey, Identifiers identifiers, Package package)
        {
            Ensure.ArgumentNotNullOrEmpty(appKey, nameof(appKey));
            Ensure.ArgumentNotNull(package, nameof(package));
            Ensure.ArgumentNotNull(identifiers, nameof(identifiers));

            // Segments append after the base root and any debug segment, so the order of these
            // calls fixes the path: root, debug segment, version, analytics, report.
            var requestBuilder = PreparePostRequestBuilder();
            requestBuilder.AppendPathSegment(Api.API_VERSION);
            requestBuilder.AppendPathSegment(Api.ANALYTICS_PATH_SEGMENT);
            requestBuilder.AppendPathSegment(Api.REPORT_PATH_SEGMENT);
            requestBuilder.SetQueryParameter(Api.APP_ID_QUERY_PARAMETER, appKey);

            var content = contentBuilder.GetContent(identifiers, package);
            requestBuilder.SetContent(content);

            // ConfigureAwait(false) lets parsing continue on whatever thread finishes the send
            // rather than on the caller's synchronization context.
            var response = await requestBuilder.Build().Send().ConfigureAwait(false);
            return jsonParser.ParseReportResponse(response);
        }

        /// <summary>
        /// Same request shape as SendReport, but it uses the config segment and a body built from
        /// identifiers and versions. ResultConfig and ErrorConfig are the shown subclasses of the
        /// BaseConfig it returns.
        /// </summary>
        public async Task<BaseConfig> RequestConfig(string appKey, Identifiers identifiers, Versions versions)
        {
            var requestBuilder = PreparePostRequestBuilder();
            requestBuilder.AppendPathSegment(Api.API_VERSION);
            requestBuilder.AppendPathSegment(Api.ANALYTICS_PATH_SEGMENT);
            requestBuilder.AppendPathSegment(Api.CONFIG_PATH_SEGMENT);
            requestBuilder.SetQueryParameter(Api.APP_ID_QUERY_PARAMETER, appKey);

            var content = contentBuilder.GetContent(identifiers, versions);
            requestBuilder.SetContent(content);

            var response = await requestBuilder.Build().Send().ConfigureAwait(false);
            return jsonParser.ParseConfigResponse(response);
        }

        /// <summary>
        /// The attempt number goes into the body together with the identifiers, not into the URL.
        /// </summary>
        public async Task<Base.BaseResponse> RequestIdentification(string appKey, int attempt, Identifiers identifiers)
        {
            var requestBuilder = PreparePostRequestBuilder();
            requestBuilder.AppendPathSegment(Api.API_VERSION);
            requestBuilder.AppendPathSegment(Api.ANALYTICS_PATH_SEGMENT);
            requestBuilder.AppendPathSegment(Api.IDENTIFICATION_PATH_SEGMENT);
            requestBuilder.SetQueryParameter(Api.APP_ID_QUERY_PARAMETER, appKey);

            var content = contentBuilder.GetContent(attempt, identifiers);
            requestBuilder.SetContent(content);

            var response = await requestBuilder.Build().Send().ConfigureAwait(false);
            return jsonParser.ParseIdentificationResponse(response);
        }

        /// <summary>
        /// Receipt validation puts its own endpoint right after the version, with no analytics
        /// segment, and uses its own app id parameter name. The device id travels in the body with
        /// the receipt and the certificate.
        /// </summary>
        public async Task<ReceiptValidation.BaseReceiptValidationResponse> RequestReceiptValidation(string receipt, string certificate, string applicationId, string deviceId)
        {
            Ensure.ArgumentNotNullOrEmpty(receipt, nameof(receipt));
            Ensure.ArgumentNotNullOrEmpty(certificate, nameof(certificate));
            Ensure.ArgumentNotNullOrEmpty(applicationId, nameof(applicationId));
            Ensure.ArgumentNotNullOrEmpty(deviceId, nameof(deviceId));

            var requestBuilder = PreparePostRequestBuilder();
            requestBuilder.AppendPathSegment(Api.API_VERSION);
            requestBuilder.AppendPathSegment(Api.ReceiptValidation.ENDPOINT);
            requestBuilder.SetQueryParameter(Api.ReceiptValidation.PARAMETER_APP_ID, applicationId);

            var content = contentBuilder.CreateReceiptValidationRequestContent(receipt, certificate, deviceId);
            requestBuilder.SetContent(content);

            var response = await requestBuilder.Build().Send().ConfigureAwait(false);

            return jsonParser.ParseReceiptValidationResponse(response);
        }

        /// <summary>
        /// This is a GET to a fixed external host, or to the debug root when one is set; the debug
        /// segment never applies here.
        /// </summary>
        public async Task<Certificate.BaseCertificateResponse> RequestCertificate(string certificateId)
        {
            Ensure.ArgumentNotNullOrEmpty(certificateId, nameof(certificateId));

            var requestBuilder = network.Get(string.IsNullOrEmpty(Api.DebugUrlRoot) ? Api.Certificate.DOMAIN : Api.DebugUrlRoot);
            requestBuilder.AppendPathSegment(Api.Certificate.FWLINK_PATH_SEGMENT);
            // The link id is a fixed key and value pair, so the certificate id is the only part of
            // this URL that the caller supplies.
            requestBuilder.SetQueryParameter(Api.Certificate.LINK_ID_QUERY_PARAMETER_KEY, Api.Certificate.LINK_ID_QUERY_PARAMETER_VALUE);
            requestBuilder.SetQueryParameter(Api.Certificate.CERTIFICATE_ID_QUERY_PARAMETER_KEY, certificateId);

            var response = await requestBuilder.Build().Send().ConfigureAwait(false);

            return jsonParser.ParseCertificateResponse(response);
        }

        /// <summary>
        /// The reply is parsed through the generic parser as ABTestsRemoteConfigJson, but its
        /// static type is only BaseResponse, so callers see StatusCode and its description unless
        /// they downcast.
        /// </summary>
        public async Task<Base.BaseResponse> RequestABTestsRemoteConfig(string appKey, Identifiers identifiers, Versions versions)
        {
            Ensure.ArgumentNotNullOrEmpty(appKey, nameof(appKey));
            Ensure.ArgumentNotNull(identifiers, nameof(identifiers));
            Ensure.ArgumentNotNull(versions, nameof(versions));

            var requestBuilder = PreparePostRequestBuilder();
            requestBuilder.AppendPathSegment(Api.API_VERSION);
            requestBuilder.AppendPathSegment(Api.ABTests.CONFIG_ENDPOINT);
            requestBuilder.SetQueryParameter(Api.APP_ID_QUERY_PARAMETER, appKey);

            var content = contentBuilder.CreateABTestsConfigRequestContent(identifiers, versions);
            requestBuilder.SetContent(content);

            var response = await requestBuilder.Build().Send().ConfigureAwait(false);
            return jsonParser.ParseGenericResponse<Json.ABTests.ABTestsRemoteConfigJson>(response);
        }

        /// <summary>
        /// The experiments array is checked with ArgumentNotNullOrEmpty like the app key, then sent
        /// to the offer endpoint inside the body together with the identifiers.
        /// </summary>
        public async Task<Base.BaseResponse> RequestABTestsInvolvedExperiments(string appKey, Identifiers identifiers, ABTestsSuitableExperiment[] suitableExperiments)
        {
            Ensure.ArgumentNotNullOrEmpty(appKey, nameof(appKey));
            Ensure.ArgumentNotNull(identifiers, nameof(identifiers));
            Ensure.ArgumentNotNullOrEmpty(suitableExperiments, nameof(suitableExperiments));

            var requestBuilder = PreparePostRequestBuilder();
            requestBuilder.AppendPathSegment(Api.API_VERSION);
            requestBuilder.AppendPathSegment(Api.ABTests.OFFER_ENDPOINT);
            requestBuilder.SetQueryParameter(Api.APP_ID_QUERY_PARAMETER, appKey);

            var content = contentBuilder.CreateABTestsInvolvedExperimentsRequestContent(identifiers, suitableExperiments);
            requestBuilder.SetContent(content);

            var response = await requestBuilder.Build().Send().ConfigureAwait(false);
            return jsonParser.ParseGenericResponse<Json.ABTestsInvolvedExperimentsJson>(response);
        }

        /// <summary>
        /// Picks the debug root when Api.DebugUrlRoot is set and the fixed host otherwise, then
        /// appends Api.DebugUrlSegment if set. For example, root R with segment S gives R/S, and
        /// the caller then appends the version and its endpoint after that.
        /// </summary>
        private IRequestBuilder PreparePostRequestBuilder()
        {
            var url = string.IsNullOrEmpty(Api.DebugUrlRoot) ? "https://statgw.example" : Api.DebugUrlRoot;
            var builder = network.Post(url);
            if (!string.IsNullOrEmpty(Api.DebugUrlSegment))
            {
                builder.AppendPathSegment(Api.DebugUrlSegment);
            }

            return builder;
        }
    }
}
