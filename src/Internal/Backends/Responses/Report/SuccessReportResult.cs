/*
 * Immutable successful report outcome whose status code and description are fixed at construction,
 * matching FailureReportResult field for field.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Report
{
    internal class SuccessReportResult : BaseReportResult
    {
        public int StatusCode { get; }
        public string StatusCodeDescription { get; }

        public SuccessReportResult(int statusCode, string statusCodeDescription)
        {
            StatusCode = statusCode;
            StatusCodeDescription = statusCodeDescription;
        }
    }
}
