/*
 * Declares async encrypt and decrypt over a VNetAssetFile; both methods return a Task with no
 * value.
 */
using System.Threading.Tasks;

public interface VNetEncryptor
{
    Task EncryptAsync(VNetAssetFile dataToEncrypt);
    Task DecryptAsync(VNetAssetFile dataToDecrypt);
}
