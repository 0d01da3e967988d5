/*
 * Receipt validation outcome carrying only the inherited status fields.
 */
namespace LansaVan.Core.Internal.Backends.Responses.ReceiptValidation
{
    internal class FailureReceiptValidationResponse : BaseReceiptValidationResponse
    {
    }
}
