using System;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;

// This is most likely going to be simpler and faster than anything we'd write
// we basically just want to hide an API key from someone who might decompile our TLS but _honestly_ even in 2020 that's very hard to do
// reverse engineering without source access is just about always possible and this is for a passion project so fuck it
public class StringScrambler : MonoBehaviour {
	private const int K_MOD = 183;
	private const string ARROW  = "  ====>  ";
	private const string SPACE  = "     ";
	private const string NOISE_TEXT =  
		"just a little fun string obfuscation so i don't have to store credentials in plaintext, even though it doesn't really matter. " +
		"oh and remember to stay hydrated!!";

	// gives back the original input scrambled with ScrambleRandom or makes no change (depending on second param passed)
	
	public static string Unscramble (string input, bool doUnscramble) {
		if (doUnscramble) {
			if (input != null && input.Length >= 4)
				return UnscrambleComposed(input);
			return string.Empty;
		}
		return input;
	}

	// we add a length of 5 to the length of the string we want to randomize because the methods
	// to compute hashes may produce a string smaller than the input, and we can't pass zero
	// as the length
	public static string ScrambleRandom (string input) {
		if (input == null)
			return string.Empty;
		// The key is always at least 5 characters long, so key.Length is never zero in
		// ApplyScramble's modulo.
		return ComposeScrambled(input, StringHelper.GetRandomString(input.Length + 5), RandomInclusive(12,98), RandomInclusive(1,9));
	}

	
	
	/// <summary>
	/// Output format is "scrambledHex_keyHex_seed_offset". UnscrambleComposed relies on the offset
	/// being a single digit and '_' being the character just before it.
	/// </summary>
	private static string ComposeScrambled(string input, string key, int seed, int offset) {
		return $"{BytesToHex(Utf8ToBytes(ApplyScramble(input, key, seed, offset)))}_{BytesToHex(Utf8ToBytes(key))}_{seed}_{offset}";
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static string UnscrambleComposed (string scrambled) {
		if (scrambled == null)
			return string.Empty;
		int suffixLength = 2;
		// The last character is the one-digit offset, and the character before it is taken as the
		// separator. Offsets of 10 or more would fail to parse here.
		int offset = ParseInt(scrambled[scrambled.Length - 1].ToString());
		string[] parts = scrambled.Substring(0, scrambled.Length - suffixLength).Split(scrambled[scrambled.Length - suffixLength]);
		if (parts != null && parts.Length == 3)
			return ApplyScramble(BytesToUtf8(HexToBytes(parts[0])), BytesToUtf8(HexToBytes(parts[1])), ParseInt(parts[2]), offset);
		return string.Empty;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static string ApplyScramble(string input, string key, int seed, int offset) {
		StringBuilder builder = new StringBuilder();
		for (int k = 0; k < input.Length; k++) {
			// seed starts at 12–98 and is incremented after each use. The modulo keeps it in
			// 0–182, so after 182 the next value used is 0.
			builder.Append((char) (input[k] ^ (key[k % key.Length]) ^ seed++ ^ NOISE_TEXT[(k + offset) % (NOISE_TEXT.Length - 1)]));
			seed %= K_MOD;
		}
		return builder.ToString();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static byte[] HexToBytes(string v) {
		return ByteHelper.ByteArrayFromHexString(v);
	} 
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static int ParseInt(string v) {
		return int.Parse(v);
	} 
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static string BytesToUtf8(byte[] v) {
		return Encoding.UTF8.GetString(v);
	} 
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static byte[] Utf8ToBytes(string v) {
		return Encoding.UTF8.GetBytes(v);
	} 
	

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static string BytesToHex(byte[] v) {
		return ByteHelper.HexStringFromByteArray(v);
	} 
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static int RandomInclusive(int min, int max) {
		return RandomHelper.RandomIntInclusive(min, max);
	}

	public static string GetValidIAPPass(string key, string pass) {
		string hash;
		// Short or missing inputs hash a random string instead, so the result cannot be
		// reproduced.
		if (key == null || key.Length < 8 || pass == null || pass.Length < key.Length)
			hash = HashHelper.ComputeMD5Hash(StringHelper.GetRandomString(16));
		else {
			string sc = ComposeScrambled(HashHelper.ComputeMD5Hash(key.ToUpperInvariant()), HashHelper.ComputeMD5Hash(pass.ToUpperInvariant()), 12, 3);
			hash      = HashHelper.ComputeMD5Hash($"VTS-{sc.ToUpperInvariant()}");
		}
		// This keeps 8 characters starting at index 2. For example, a hash beginning
		// "ab12c0d9e8..." gives "12C0D9E8", which becomes "12CAD9E8".
		return new string(hash.Skip(2).Take(8).ToArray()).ToUpperInvariant().Replace("0","A").Replace("O","8");
	}
}
