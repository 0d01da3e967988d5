/*
 * Failure response holding the parsed error JSON, the raw body text and any exception raised while
 * parsing it.
 */
using System;
using Json = LansaVan.Core.Internal.Backends.Json;

namespace LansaVan.Core.Internal.Backends.Responses
{
    internal class ErrorResponse : BaseResponse
    {
        public Json::ErrorJson Data { get; set; }
        public string StringContent { get; set; }
        public Exception ParsingException { get; set; }
    }
}
