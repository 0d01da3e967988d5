/*
 * Abstract result of SendReport; unlike BaseResponse it declares no status fields.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Report
{
    internal abstract class BaseReportResult
    {
    }
}
