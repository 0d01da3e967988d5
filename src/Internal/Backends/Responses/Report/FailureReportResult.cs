/*
 * Immutable failed report outcome whose status code and description are set once in the
 * constructor. It has the same shape as SuccessReportResult, so only the type tells them apart.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Report
{
    internal class FailureReportResult : BaseReportResult
    {
        public int StatusCode { get; }
        public string StatusCodeDescription { get; }

        public FailureReportResult(int statusCode, string statusCodeDescription)
        {
            StatusCode = statusCode;
            StatusCodeDescription = statusCodeDescription;
        }
    }
}
