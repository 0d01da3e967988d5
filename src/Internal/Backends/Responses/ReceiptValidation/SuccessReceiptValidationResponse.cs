/*
 * Receipt validation outcome with a numeric Status and the verification result text, besides the
 * base status fields.
 */
namespace LansaVan.Core.Internal.Backends.Responses.ReceiptValidation
{
    internal class SuccessReceiptValidationResponse : BaseReceiptValidationResponse
    {
        public int Status { get; set; }
        public string VerificationResult { get; set; }
    }
}
