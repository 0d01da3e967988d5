/*
 * Identification outcome with no fields beyond status, so its type is what marks it.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Identification
{
    internal sealed class IdentificationDoNotRetryResponse : BaseResponse
    {
    }
}
