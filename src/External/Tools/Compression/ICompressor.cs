/*
 * Compresses and decompresses byte arrays; only compression takes a level.
 */
namespace LansaVan.Core.External.Tools.Compression
{
    internal interface ICompressor
    {
        byte[] Compress(byte[] byteArray, int compressionLevel);

        byte[] Decompress(byte[] byteArray);
    }
}
