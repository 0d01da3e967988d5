/*
 * Abstract result type of RequestReceiptValidation, adding nothing to BaseResponse.
 */
namespace LansaVan.Core.Internal.Backends.Responses.ReceiptValidation
{
    internal abstract class BaseReceiptValidationResponse : BaseResponse
    {
    }
}
