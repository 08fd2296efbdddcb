/*
 * Wraps an asset's compressed bytes in two AES layers: an inner one keyed from the collaboration
 * session ID and password hash, and an outer one with a fresh random 32-byte key. The outer key
 * and both IVs are stored on the asset. Decryption removes the outer layer first with those stored
 * values and then the inner layer with a session key recomputed locally, so both sides must share
 * the same session ID and password hash.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using UnityEngine;

public class VNetEncryptor_AES : VNetEncryptor {

	/// <summary>
	/// Fetched lazily on the first key derivation and then shared by all instances.
	/// </summary>
	private static CollabState collabState;

	public async Task EncryptAsync(VNetAssetFile dataToEncrypt) {
		await encrypt(dataToEncrypt);
	}

	public async Task DecryptAsync(VNetAssetFile dataToDecrypt) {
		await decrypt(dataToDecrypt);
	}

	private async Task encrypt(VNetAssetFile dataToEncrypt) {
		if (VNet.DETAILED_LOG) {
			Debug.Log(string.Format("{0} Encrypting file \"{1}\" (AES). Async={2}", "[VNet]", dataToEncrypt.RelativeFilePath, true));
		}

		// Encrypt the file with the session string
		byte[] fileKey = getSessionFileEncryptionKey();
		AESHelper.AESEncryptedBytes fileEncryptedWithSessionKey = await AESHelper.EncryptBytes(dataToEncrypt.FileContentCompressed, fileKey, true);

		// Encrypt the already encrypted file again with a random 32-byte key
		byte[] key = CryptoHelper.GetRandomBytesLength32Crypto();
		AESHelper.AESEncryptedBytes fileEncryptedWithKvEncryptedKey = await AESHelper.EncryptBytes(fileEncryptedWithSessionKey.EncryptedBytes, key, true);

		dataToEncrypt.FileContentEncrypted = fileEncryptedWithKvEncryptedKey.EncryptedBytes;

		// PUBLICLY storing stuff on the server (not in this file, obviously—but in the generated metadata objects).
		dataToEncrypt.AESEncryptionKey = fileEncryptedWithKvEncryptedKey.Key;
		dataToEncrypt.AESEncryptionIV = fileEncryptedWithKvEncryptedKey.InitializationVector;
		dataToEncrypt.AESEncryptionSessionIV = fileEncryptedWithSessionKey.InitializationVector;
	}

	private async Task decrypt(VNetAssetFile dataToDecrypt) {
		if (VNet.DETAILED_LOG) {
			Debug.Log(string.Format("{0} Decrypting file \"{1}\" (AES). Async={2}", "[VNet]", dataToDecrypt.RelativeFilePath, true));
		}

		// Remove the outer layer using the stored key
		byte[] key = dataToDecrypt.AESEncryptionKey;
		// fileKey holds the data still encrypted under the session key, not a key; the layers must
		// be removed in the reverse order of encryption.
		byte[] fileKey = await AESHelper.DecryptBytes(dataToDecrypt.FileContentEncrypted, key, dataToDecrypt.AESEncryptionIV, true);

		// Decrypt the file with the session key
		byte[] fileKeySession = getSessionFileEncryptionKey();
		byte[] fileDecryptedWithSessionKey = await AESHelper.DecryptBytes(fileKey, fileKeySession, dataToDecrypt.AESEncryptionSessionIV, true);

		dataToDecrypt.FileContentCompressed = fileDecryptedWithSessionKey;
	}

	private static byte[] getSessionFileEncryptionKey() {
		// File encryption key:
		if (collabState == null) {
			collabState = CollabState.Instance();
		}

		byte[] sessionID = collabState.GetSessionID();
		// A missing or wrongly sized session ID, or a missing password hash, is replaced by random
		// bytes, so the key from that call cannot be derived again by a later call.
		if (sessionID == null || sessionID.Length != 32) {
			sessionID = CryptoHelper.GetRandomBytesLength32Crypto();
		}

		HashedPassword localPassword = collabState.GetPasswordForFileEncryption();
		byte[] passwordHash = localPassword == null || localPassword.GetHashedPassword() == null ? CryptoHelper.GetRandomBytesLength32Crypto() : localPassword.GetHashedPassword();

		byte[] combinedData = (sessionID.Concat(passwordHash)).ToArray();

		// The session ID followed by the password hash is hashed with SHA-256, that hex digest is
		// prefixed with a fixed hex string and hashed again, and the final hex digest is converted
		// into the key bytes.
		return ByteHelper.ByteArrayFromHexString(HashHelper.ComputeSha256Hash("767475626573747564696f" + HashHelper.ComputeSha256Hash(combinedData)));
	}
}
