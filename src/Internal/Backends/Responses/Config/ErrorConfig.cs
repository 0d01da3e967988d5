/*
 * Failed config outcome. Unlike the BaseResponse subclasses it is immutable, and it keeps the raw
 * JSON and an error text besides the status code and description.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Config
{
    internal sealed class ErrorConfig : BaseConfig
    {
        public string Json { get; }
        public string Error { get; }
        public int StatusCode { get; }
        public string StatusCodeDescription { get; }

        public ErrorConfig(string json, string error, int statusCode, string statusCodeDescription)
        {
            Json = json;
            Error = error;
            StatusCode = statusCode;
            StatusCodeDescription = statusCodeDescription;
        }
    }
}
