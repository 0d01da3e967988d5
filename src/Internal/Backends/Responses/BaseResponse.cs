/*
 * Common base for backend responses: a settable status code and its text description.
 */
namespace LansaVan.Core.Internal.Backends.Responses
{
    internal abstract class BaseResponse
    {
        public int StatusCode { get; set; }
        public string StatusCodeDescription { get; set; }
    }
}
