/*
 * Declares an async compression interface that works on a VNetAssetFile, plus a nested
 * CompressorTypes enum naming no compression and Gzip.
 */
using System.Threading.Tasks;

public interface VNetCompressor
{
    Task CompressAsync(VNetAssetFile dataToCompress);
    Task DecompressAsync(VNetAssetFile dataToDecompress);

    public enum CompressorTypes
    {
        NoCompression,
        Gzip
    }
}
