/*
 * Holds a request's JSON text and headers and produces the body bytes on demand. Each read of
 * Content encodes the JSON as UTF-8 and runs it through a new ContentData's compression step, so
 * the bytes are rebuilt and compressed again on every access. PrettyJson returns the uncompressed
 * text.
 */
using System.Collections.Generic;
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Compression;
using LansaVan.Core.Internal.Backends.Content;
using LansaVan.Core.Internal.Networks;

namespace LansaVan.Core.Internal.Backends.RequestContents
{
    internal sealed class RequestContent : BaseRequestContent
    {
        private readonly string jsonContent;
        private readonly List<RequestHeader> headers;
        private readonly ICompressor compressor;

        /// <summary>
        /// This form starts with an empty header list of its own.
        /// </summary>
        public RequestContent(string jsonContent, ICompressor compressor)
        {
            Ensure.ArgumentNotNull(jsonContent, nameof(jsonContent));

            this.jsonContent = jsonContent;
            headers = new List<RequestHeader>();
            this.compressor = compressor;
        }

        /// <summary>
        /// The caller's list is stored by reference, so later changes to it show up in GetHeaders.
        /// </summary>
        public RequestContent(string jsonContent, List<RequestHeader> headers, ICompressor compressor)
        {
            Ensure.ArgumentNotNull(jsonContent, nameof(jsonContent));
            Ensure.ArgumentNotNull(headers, nameof(headers));

            this.jsonContent = jsonContent;
            this.headers = headers;
            this.compressor = compressor;
        }

        public override IContentData Content => new ContentData(compressor, Encoding.UTF8.GetBytes(jsonContent)).GetCompressedContent().GetEncryptedContent();
        public override string PrettyJson => jsonContent;

        public override List<RequestHeader> GetHeaders()
        {
            return headers;
        }
    }
}
