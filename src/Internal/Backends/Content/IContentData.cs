/*
 * A request payload with a content type and raw bytes. Its compressed and encrypted forms are
 * returned as further content objects.
 */
namespace LansaVan.Core.Internal.Backends.Content
{
    internal interface IContentData
    {
        string ContentType { get; }

        byte[] Data { get; }

        string GetExceptionMessage();

        IContentData GetCompressedContent();

        IContentData GetEncryptedContent();
    }
}
