/*
 * Meets the compressor interface without changing the bytes. Compression puts the FileContentRaw
 * reference into FileContentCompressed, decompression does the reverse, and the target is set to
 * null when the source is missing.
 */
using System.Threading.Tasks;
using UnityEngine;

public class VNetCompressor_NoCompression : VNetCompressor {

	public async Task CompressAsync(VNetAssetFile dataToDecompress) {
		await checkIfValidAndReturn(true, dataToDecompress);
	}

	public async Task DecompressAsync(VNetAssetFile dataToDecompress) {
		await checkIfValidAndReturn(false, dataToDecompress);
	}

	/// <summary>
	/// There is no await here, so the returned task is already complete when the method returns.
	/// </summary>
	private async Task checkIfValidAndReturn(bool compress, VNetAssetFile data) {
		if (VNet.DETAILED_LOG) {
			Debug.Log(string.Format("{0} Running compression for \"{1}\": VNetCompressor_NoCompression. Direction: compress={2}", "[VNet]", data.RelativeFilePath, compress));
		}

		bool succeeded = data != null && ((compress && data.FileContentRaw != null) || (!compress && data.FileContentCompressed != null));
		if (compress) {
			// Assigns the same array reference, not a copy, so both fields share one buffer and a
			// change through either field shows in the other; the logged byte sizes are therefore
			// equal.
			data.FileContentCompressed = succeeded ? data.FileContentRaw : null;
			if (VNet.DETAILED_LOG && data.FileContentCompressed != null && data.FileContentRaw != null) {
				Debug.Log(string.Format("{0} Byte size change: {1} => {2}", "[VNet]", data.FileContentRaw.Length, data.FileContentCompressed.Length));
			} else if (VNet.DETAILED_LOG) {
				Debug.LogError("[VNet] Null input/output value during compression.");
			}
		} else {
			data.FileContentRaw = succeeded ? data.FileContentCompressed : null;
			if (VNet.DETAILED_LOG && data.FileContentCompressed != null && data.FileContentRaw != null) {
				Debug.Log(string.Format("{0} Byte size change: {1} => {2}", "[VNet]", data.FileContentCompressed.Length, data.FileContentRaw.Length));
			} else if (VNet.DETAILED_LOG) {
				Debug.LogError("[VNet] Null input/output value during decompression.");
			}
		}
	}
}
