using System.Security.Cryptography;
using System.Text;

namespace MHAutoPatch.Shared;

/// <summary>Sealing + unsealing the small text values put in the public manifest, so a
/// hand edit of a sealed value fails to decrypt. AES-256-GCM with a key compiled into the
/// program: this hinders casual file edits and is not a security boundary. The
/// <see cref="ManifestSignature"/> is the integrity check.</summary>
public static class ConfigCrypto
{
	/// <summary>Prefix that marks a config value as an encrypted blob (rather than plain
	/// text); everything after it is the base64 AES-GCM payload.</summary>
	public const string Marker = "MHENC1:";

	/// <summary>256-bit AES key (hex) compiled into the program.</summary>
	private static readonly byte[] Key = Convert.FromHexString(
		"0000000000000000000000000000000000000000000000000000000000000000");

	/// <summary>True when the value is an encrypted blob rather than plain text.</summary>
	public static bool IsLocked(string text) =>
		!string.IsNullOrEmpty(text) && text.TrimStart().StartsWith(Marker, StringComparison.Ordinal);

	/// <summary>Seals plain text: nonce + tag + cipher, base64-encoded and
	/// prefixed with <see cref="Marker"/>.</summary>
	public static string Lock(string plaintext)
	{
		ArgumentNullException.ThrowIfNull(plaintext);
		byte[] data = Encoding.UTF8.GetBytes(plaintext);
		// Each call draws a fresh random 12-byte nonce, so sealing the same text twice gives
		// different blobs. GCM must not reuse a nonce under one key.
		byte[] nonce = RandomNumberGenerator.GetBytes(12);
		byte[] tag = new byte[16];
		byte[] cipher = new byte[data.Length];
		using (var gcm = new AesGcm(Key, 16)) gcm.Encrypt(nonce, data, cipher, tag);

		// Wire layout: nonce ++ tag ++ ciphertext in one buffer, base64'd once.
		var blob = new byte[nonce.Length + tag.Length + cipher.Length];
		Buffer.BlockCopy(nonce, 0, blob, 0, nonce.Length);
		Buffer.BlockCopy(tag, 0, blob, nonce.Length, tag.Length);
		Buffer.BlockCopy(cipher, 0, blob, nonce.Length + tag.Length, cipher.Length);
		return Marker + Convert.ToBase64String(blob);
	}

	/// <summary>Reverses <see cref="Lock"/>. Throws (<see cref="FormatException"/> for a malformed
	/// blob, <see cref="CryptographicException"/> when the tag doesn't verify -- i.e. hand-edited).</summary>
	public static string Unlock(string locked)
	{
		ArgumentNullException.ThrowIfNull(locked);
		// Trim matches IsLocked's leading-whitespace tolerance and also drops trailing whitespace
		// around the blob.
		string t = locked.Trim();
		if (!t.StartsWith(Marker, StringComparison.Ordinal))
			throw new FormatException("Encrypted text must start with " + Marker);
		byte[] blob = Convert.FromBase64String(t[Marker.Length..]);
		// The 12-byte nonce plus the 16-byte tag make 28 bytes minimum. A blob of exactly 28 bytes
		// unseals to the empty string.
		if (blob.Length < 12 + 16)
			throw new FormatException("Encrypted payload is shorter than the nonce and authentication tag.");
		byte[] nonce = blob[..12];
		byte[] tag = blob[12..28];
		byte[] cipher = blob[28..];
		byte[] data = new byte[cipher.Length];
		// A tag that fails to verify throws CryptographicException, so altered text is never
		// returned.
		using (var gcm = new AesGcm(Key, 16)) gcm.Decrypt(nonce, cipher, tag, data);
		return Encoding.UTF8.GetString(data);
	}
}
