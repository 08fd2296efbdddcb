/*
 * Creates and checks salted SHA-256 password hashes. The first constructor hashes a raw password
 * with a new 32-byte random salt, and the second restores a saved hash and salt. Both keep hex
 * strings of the hash and salt alongside the bytes. computeSHA256Hash runs up to two passes of
 * four SHA-256 rounds each: one salted with staticSalt and one with staticSalt plus the random
 * salt. CheckPasswordValid compares its result against the stored hash.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

[Serializable]
public class HashedPassword
{
    //// Private Variables

    private const int HASH_ITERATION_COUNT = 4;

    private byte[] hashedPassword;
    private string hashedPasswordString;

    private byte[] randomSalt;
    private string randomSaltString;

    //// Static Variables
    private static readonly byte[] staticSalt = Encoding.UTF8.GetBytes("YOUR_STATIC_SALT_HERE");

    //// Constructors and Destructor

    public HashedPassword(string rawPassword, HashedPasswordType type)
    {
        bool computeSHA = true;

        // Only the LocalDynamicallySalted type turns on the dynamic pass; the raw password always
        // goes through the static pass.
        bool isLocalUser = type == HashedPasswordType.LocalDynamicallySalted;

        var rawPasswordBytes = Encoding.UTF8.GetBytes(rawPassword);
    
        this.randomSalt = CryptoHelper.GetRandomBytesLength32Crypto();
        this.randomSaltString = ByteHelper.HexStringFromByteArray(randomSalt);
        this.hashedPassword = computeSHA256Hash(rawPasswordBytes, computeSHA, isLocalUser, randomSalt);
        this.hashedPasswordString = ByteHelper.HexStringFromByteArray(hashedPassword);
    }

    public HashedPassword(byte[] lastHash, byte[] lastSalt)
    {
        // Both arrays are copied, so later changes to the caller's arrays do not reach this
        // object.
        this.hashedPassword = lastHash.ToArray();
        this.randomSalt = lastSalt.ToArray();
        this.randomSaltString = ByteHelper.HexStringFromByteArray(randomSalt);
        this.hashedPasswordString = ByteHelper.HexStringFromByteArray(hashedPassword);
    }

    //// Public Methods

    public bool CheckPasswordValid(byte[] passwordToCheck, bool isLocalUser)
    {
        if (!ByteHelper.IsValid32ByteArray(passwordToCheck) || !ByteHelper.IsValid32ByteArray(hashedPassword))
        {
            return false;
        }

        var passwordToCheckCopy = passwordToCheck.ToArray();

        // The dynamic pass runs here when isLocalUser is false, and the static pass never runs, so
        // passwordToCheck gets at most the four dynamic rounds.
        var doDynamicSalting = !isLocalUser;

        var checkPasswordByte = computeSHA256Hash(passwordToCheckCopy, false, doDynamicSalting, randomSalt);

        if (ByteHelper.IsValid32ByteArray(checkPasswordByte) && checkPasswordByte.SequenceEqual(hashedPassword))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public byte[] GetHashedPassword()
    {
        // Returns the stored array itself, not a copy.
        return hashedPassword;
    }

    public Tuple<string, string> GetHashSaltCombinationStrings()
    {
        return new Tuple<string, string>(hashedPasswordString, randomSaltString);
    }

    //// Private Methods

    private static byte[] computeSHA256Hash(byte[] textBytes, bool doStaticSalting, bool doDynamicSalting, byte[] randomSalt = null)
    {
        using (var sha256Hash = new SHA256Managed())
        {
            // Before hashing the clean bytes, let's make a copy of the array so that it doesn't get modified
            var textBytesCopy = textBytes.ToArray();

            // Do static hashing
            if (doStaticSalting)
            {
                for (int i = 0; i < HASH_ITERATION_COUNT; i++)
                {
                    // Each round hashes the salt joined with the previous digest, so after the
                    // first round the value is always 32 bytes.
                    textBytesCopy = sha256Hash.ComputeHash(staticSalt.ConcatByteArray(textBytesCopy));
                }
            }

            // Do dynamic salting
            if (doDynamicSalting)
            {
                var dynSalt = staticSalt.ConcatByteArray(randomSalt);
                for (int i = 0; i < HASH_ITERATION_COUNT; i++)
                {
                    textBytesCopy = sha256Hash.ComputeHash(dynSalt.ConcatByteArray(textBytesCopy));
                }
            }

            return textBytesCopy;
        }
    }
}
