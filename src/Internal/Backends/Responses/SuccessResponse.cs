/*
 * Generic success outcome that wraps the parsed body of type TJson in Json.
 */
namespace LansaVan.Core.Internal.Backends.Responses
{
    internal class SuccessResponse<TJson> : BaseResponse
    {
        public TJson Json { get; set; }
    }
}
