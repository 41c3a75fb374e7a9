using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MHAutoPatch.Shared;

/// <summary>manifest.sig.json: an ES256 signature over manifest.json (plus a SHA-256 of its
/// exact bytes, so a signature made for one manifest can't vouch for another). The admin
/// signs with a private key; clients verify against trusted public keys. Unlike the AES key in
/// <see cref="ConfigCrypto"/>, which anyone may extract from the program, the signature
/// is what rejects a tampered manifest.</summary>
public static class ManifestSignature
{
	public const string FileName = "manifest.sig.json";
	private const string Algorithm = "ES256";
	private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

	/// <summary>Generates a fresh P-256 key pair: (PEM private key for the admin to keep,
	/// base64 SPKI public key for clients to trust).</summary>
	public static (string privateKeyPem, string publicKey) CreateKeyPair()
	{
		using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
		return (ecdsa.ExportPkcs8PrivateKeyPem(), Convert.ToBase64String(ecdsa.ExportSubjectPublicKeyInfo()));
	}

	/// <summary>The base64 SPKI public key that pairs with a PEM private key.</summary>
	public static string PublicKeyOf(string privateKeyPem)
	{
		using var ecdsa = ImportPrivateKey(privateKeyPem);
		return Convert.ToBase64String(ecdsa.ExportSubjectPublicKeyInfo());
	}

	/// <summary>Throws when the string isn't a P-256 SPKI public key, so a typo is
	/// caught before it silently rejects every signature.</summary>
	public static void ValidatePublicKey(string publicKey)
	{
		using var ecdsa = ImportPublicKey(publicKey);
	}

	/// <summary>Signs the manifest's exact bytes and returns the signature file's JSON.</summary>
	public static string Sign(byte[] manifest, string privateKeyPem)
	{
		using var ecdsa = ImportPrivateKey(privateKeyPem);
		var file = new SignatureFile
		{
			Alg = Algorithm,
			Sha256 = Convert.ToHexString(SHA256.HashData(manifest)),
			Sig = Convert.ToBase64String(ecdsa.SignData(manifest, HashAlgorithmName.SHA256))
		};
		return JsonSerializer.Serialize(file, WriteOptions);
	}

	/// <summary>Verifies manifest.sig.json against a set of trusted public keys:
	/// any of them may sign a given manifest. When the sha256 field is missing the binding
	/// check is skipped, but the signature must still verify.</summary>
	public static bool Verify(byte[] manifest, string signatureFile, IEnumerable<string> publicKeys, out string reason)
	{
		SignatureFile? file;
		// JSON "null" also yields null and is rejected with malformed input.
		try { file = JsonSerializer.Deserialize<SignatureFile>(signatureFile); }
		catch (JsonException) { file = null; }
		if (file == null || file.Alg != Algorithm || string.IsNullOrEmpty(file.Sig))
		{ reason = "manifest.sig.json is not an ES256 signature file"; return false; }
		// Hex case is ignored because ToHexString writes upper case. A lower-case hash of the same
		// bytes still matches.
		if (!string.IsNullOrEmpty(file.Sha256)
			&& !string.Equals(file.Sha256, Convert.ToHexString(SHA256.HashData(manifest)), StringComparison.OrdinalIgnoreCase))
		{ reason = "manifest.sig.json was made for a different manifest.json (sign it again, or finish the upload)"; return false; }

		byte[] sig;
		try { sig = Convert.FromBase64String(file.Sig); }
		catch (FormatException) { reason = "manifest.sig.json has a malformed signature"; return false; }

		foreach (var key in publicKeys)
		{
			ECDsa ecdsa;
			try { ecdsa = ImportPublicKey(key); }
			catch (Exception ex) when (ex is CryptographicException or FormatException) { continue; }
			using (ecdsa)
			{
				// SignData and VerifyData both default to the fixed 64-byte r||s format, so the
				// two calls agree. A DER-encoded signature would not verify here.
				if (ecdsa.VerifyData(manifest, sig, HashAlgorithmName.SHA256)) { reason = ""; return true; }
			}
		}
		reason = "signature does not match any trusted key";
		return false;
	}

	private static ECDsa ImportPublicKey(string publicKey)
	{
		var ecdsa = ECDsa.Create();
		try
		{
			ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey.Trim()), out _);
			// Only key size is checked. Without this, a larger curve would import and be used
			// outside the ES256 rule.
			if (ecdsa.KeySize != 256) throw new CryptographicException($"expected a P-256 key, got {ecdsa.KeySize} bits");
			return ecdsa;
		}
		catch { ecdsa.Dispose(); throw; }
	}

	private static ECDsa ImportPrivateKey(string privateKeyPem)
	{
		var ecdsa = ECDsa.Create();
		try
		{
			ecdsa.ImportFromPem(privateKeyPem);
			if (ecdsa.KeySize != 256) throw new CryptographicException($"expected a P-256 key, got {ecdsa.KeySize} bits");
			return ecdsa;
		}
		catch { ecdsa.Dispose(); throw; }
	}

	private sealed class SignatureFile
	{
		/// <summary>
		/// Missing fields stay empty. Verify reads an empty sha256 as "skip binding" and an empty
		/// sig as invalid.
		/// </summary>
		[JsonPropertyName("alg")] public string Alg { get; set; } = "";
		[JsonPropertyName("sha256")] public string Sha256 { get; set; } = "";
		[JsonPropertyName("sig")] public string Sig { get; set; } = "";
	}
}
