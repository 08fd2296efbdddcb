/*
 * Compresses or decompresses an asset's bytes with GZip: compression reads FileContentRaw and
 * writes FileContentCompressed, and decompression does the reverse. If the input is missing or the
 * stream work throws, the result is null and the target field is set to null.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using UnityEngine;

public class VNetCompressor_GZip : VNetCompressor {
	CompressionLevel compressionLevel;

	/// <summary>
	/// The level applies only to compression; decompression always uses CompressionMode.Decompress.
	/// </summary>
	public VNetCompressor_GZip(CompressionLevel compressionLevel) {
		this.compressionLevel = compressionLevel;
	}

	public async Task CompressAsync(VNetAssetFile dataToDecompress) {
		await compressDecompressGzipAsync(true, dataToDecompress);
	}

	public async Task DecompressAsync(VNetAssetFile dataToDecompress) {
		await compressDecompressGzipAsync(false, dataToDecompress);
	}

	private async Task compressDecompressGzipAsync(bool compress, VNetAssetFile data) {
		if (VNet.DETAILED_LOG) {
			Debug.Log(string.Format("{0} Running compression for \"{1}\": VNetCompressor_GZip. Direction: compress={2}", "[VNet]", data.RelativeFilePath, compress));
		}

		byte[] compressedDecompressedData = null;

		if (data != null && ((compress && data.FileContentRaw != null) || (!compress && data.FileContentCompressed != null))) {
			try {
				if (compress) {
					using (MemoryStream outputStream = new MemoryStream()) {
						// ToArray runs only after the GZipStream is disposed, because disposing
						// writes the final compressed block and reading the buffer earlier would
						// give incomplete data; MemoryStream.ToArray still works after the stream
						// is closed.
						using (GZipStream gzipStream = new GZipStream(outputStream, compressionLevel)) {
							await gzipStream.WriteAsync(data.FileContentRaw, 0, data.FileContentRaw.Length);
						}
						compressedDecompressedData = outputStream.ToArray();
					}
				} else {
					using (MemoryStream inputStream = new MemoryStream(data.FileContentCompressed)) {
						using (MemoryStream outputStream = new MemoryStream()) {
							using (GZipStream gzipStream = new GZipStream(inputStream, CompressionMode.Decompress)) {
								await gzipStream.CopyToAsync(outputStream);
							}
							compressedDecompressedData = outputStream.ToArray();
						}
					}
				}
			} catch {
				// Every exception, including corrupt or non-GZip input during decompression, is
				// swallowed and reported only as a null result.
				compressedDecompressedData = null;
			}
		}

		bool succeeded = compressedDecompressedData != null;
		if (compress) {
			// On failure the output field is cleared and the input field is kept, so callers can
			// detect failure by checking the output for null.
			data.FileContentCompressed = succeeded ? compressedDecompressedData : null;
			if (VNet.DETAILED_LOG && data.FileContentCompressed != null && data.FileContentRaw != null) {
				Debug.Log(string.Format("{0} Byte size change: {1} => {2}", "[VNet]", data.FileContentRaw.Length, data.FileContentCompressed.Length));
			} else if (VNet.DETAILED_LOG) {
				Debug.LogError("[VNet] Null input/output value during compression.");
			}
		} else {
			data.FileContentRaw = succeeded ? compressedDecompressedData : null;
			if (VNet.DETAILED_LOG && data.FileContentCompressed != null && data.FileContentRaw != null) {
				Debug.Log(string.Format("{0} Byte size change: {1} => {2}", "[VNet]", data.FileContentCompressed.Length, data.FileContentRaw.Length));
			} else if (VNet.DETAILED_LOG) {
				Debug.LogError("[VNet] Null input/output value during decompression.");
			}
		}
	}
}
