/*
 * Wraps a request body and its Content-Type. The type starts as JSON and switches to zstd once
 * GetCompressedContent succeeds. Compression replaces the bytes and returns the same instance so
 * calls can chain. A failure keeps the original bytes and the JSON type and stores the message for
 * GetExceptionMessage; once a message is stored, later compression calls return at once without
 * trying again.
 */
using System;
using LansaVan.Core.External.Tools.Compression;
using LansaVan.Core.External.Tools.Encryption;

namespace LansaVan.Core.Internal.Backends.Content
{
	internal class ContentData : IContentData
	{
		/// <summary>
		/// Level passed to the compressor on each compression attempt.
		/// </summary>
		private const int COMPRESSION_LEVEL = 4;
        private const string CONTENT_ZSTD_TYPE_HEADER = "application/zstd";
        private const string CONTENT_JSON_TYPE_HEADER = "application/json";
		private const string CONTENT_ENCRYPTED_TYPE_HEADER = "application/json";

		private ICompressor compressor;
		private Encrypter encryptor;

		private string contentType;
		private byte[] data;
		private string exceptionMessage;

		public ContentData(ICompressor compressor, byte[] data)
		{
			this.compressor = compressor;
			this.data = data;

			contentType = CONTENT_JSON_TYPE_HEADER;
		}

		public string ContentType {
			get {
				return contentType;
			}
		}

		public byte[] Data {
			get {
				return data;
			}
		}

		public IContentData GetCompressedContent()
		{
			if (!string.IsNullOrEmpty(exceptionMessage))
			{
				return this;
			}

			try
			{
                // The bytes are replaced before the type changes, and if Compress throws, neither
                // of them is touched.
                data = compressor.Compress(data, COMPRESSION_LEVEL);
                contentType = CONTENT_ZSTD_TYPE_HEADER;
            }
			catch (Exception ex)
			{
				exceptionMessage = ex.Message;
			}

			return this;
		}

		public IContentData GetEncryptedContent()
		{
			return this;
		}

		public string GetExceptionMessage()
		{
			return exceptionMessage;
		}
	}
}
