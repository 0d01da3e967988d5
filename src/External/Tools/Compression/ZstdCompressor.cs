/*
 * Implements ICompressor with ZstdNet. Each call creates its own Compressor or Decompressor in a
 * using block, so calls share no state. The object is disposed even when Wrap or Unwrap throws.
 */
using ZstdNet;

namespace LansaVan.Core.External.Tools.Compression
{
    internal sealed class ZstdCompressor : ICompressor
    {
        public byte[] Compress(byte[] byteArray, int compressionLevel)
        {
            var compressionOptions = new CompressionOptions(compressionLevel);

            using (var compressor = new Compressor(compressionOptions))
            {
                return compressor.Wrap(byteArray);
            }
        }

        public byte[] Decompress(byte[] byteArray)
        {
            using (var decompressor = new Decompressor())
            {
                return decompressor.Unwrap(byteArray);
            }
        }
    }
}
