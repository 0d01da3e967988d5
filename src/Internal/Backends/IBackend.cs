/*
 * Lists the server calls the SDK makes, all asynchronous: report sending, config, identification,
 * receipt validation, certificate retrieval and two A/B test requests. Each result comes back as a
 * base response type from the Responses namespaces, and the generic BaseResponse covers
 * identification and both A/B test calls.
 */
using System.Threading.Tasks;
using LansaVan.Core.Internal.Backends.Responses;
using LansaVan.Core.Internal.Backends.Responses.Report;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Backends.Responses.Certificate;
using LansaVan.Core.Internal.Backends.Responses.ReceiptValidation;

namespace LansaVan.Core.Internal.Backends
{
    internal interface IBackend
    {
        Task<BaseReportResult> SendReport(string appKey, Identifiers identifiers, Package package);

        Task<BaseConfig> RequestConfig(string appKey, Identifiers identifiers, Versions versions);

        /// <summary>
        /// attempt is an int that is passed through, matching IContentBuilder's GetContent(int
        /// attempt, Identifiers) overload.
        /// </summary>
        Task<BaseResponse> RequestIdentification(string appKey, int attempt, Identifiers identifiers);

        /// <summary>
        /// Unlike the other calls, this one takes no app key; the application and device ids come
        /// as separate strings.
        /// </summary>
        Task<BaseReceiptValidationResponse> RequestReceiptValidation(string receipt, string certificate, string applicationId, string deviceId);

        Task<BaseCertificateResponse> RequestCertificate(string certificateId);

        Task<BaseResponse> RequestABTestsRemoteConfig(string appKey, Identifiers identifiers, Versions versions);

        Task<BaseResponse> RequestABTestsInvolvedExperiments(string appKey, Identifiers identifiers, ABTestsSuitableExperiment[] suitableExperiments);
    }
}
