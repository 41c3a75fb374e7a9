/*
 * Checks ManifestSignature key pairs, signing and verification. Verify returns false with a reason
 * rather than throwing, and an unreadable trusted key is skipped.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MHAutoPatch.Shared;

namespace MHAutoPatch.Shared.Tests;

public class ManifestSignatureTests
{
    private static readonly byte[] Manifest = Encoding.UTF8.GetBytes("{\"Version\":\"1.2.3\"}");

    [Fact]
    public void ASignedManifestVerifiesAgainstItsKey()
    {
        var (privateKey, publicKey) = ManifestSignature.CreateKeyPair();
        var signature = ManifestSignature.Sign(Manifest, privateKey);

        // The public key can be derived again from the private key.
        Assert.Equal(publicKey, ManifestSignature.PublicKeyOf(privateKey));
        // No assertion is needed here: the test passes as long as this call doesn't throw.
        ManifestSignature.ValidatePublicKey(publicKey);
        // A trusted key that can't be read is skipped, not fatal.
        Assert.True(ManifestSignature.Verify(Manifest, signature, ["junk", publicKey], out var reason), reason);
    }

    [Fact]
    public void AnotherManifestOrKeyIsRejected()
    {
        var (privateKey, publicKey) = ManifestSignature.CreateKeyPair();
        var (_, otherKey) = ManifestSignature.CreateKeyPair();
        var signature = ManifestSignature.Sign(Manifest, privateKey);

        Assert.False(ManifestSignature.Verify(Encoding.UTF8.GetBytes("{}"), signature, [publicKey], out var reason));
        // Each kind of failure has its own reason: a changed manifest, and a key that doesn't
        // match the signature.
        Assert.Contains("different manifest", reason);
        Assert.False(ManifestSignature.Verify(Manifest, signature, [otherKey], out reason));
        Assert.Contains("does not match", reason);
        // A signature text that parses to JSON null is rejected without throwing.
        Assert.False(ManifestSignature.Verify(Manifest, "null", [publicKey], out _));
    }

    [Fact]
    public void WithoutItsSha256TheSignatureStillHasToVerify()
    {
        var (privateKey, publicKey) = ManifestSignature.CreateKeyPair();
        // The signature is a JSON object of string fields, among them "sha256" and "sig".
        var signature = JsonSerializer.Deserialize<Dictionary<string, string>>(ManifestSignature.Sign(Manifest, privateKey))!;
        signature.Remove("sha256");
        // This copy is taken before "sig" is overwritten, so it keeps the real signature and only
        // lacks "sha256".
        var unbound = JsonSerializer.Serialize(signature);
        signature["sig"] = Convert.ToBase64String(new byte[64]);

        Assert.True(ManifestSignature.Verify(Manifest, unbound, [publicKey], out _));
        // With "sha256" gone, Verify must still check the signature itself, so a replaced "sig"
        // fails.
        Assert.False(ManifestSignature.Verify(Manifest, JsonSerializer.Serialize(signature), [publicKey], out _));
    }

    [Fact]
    public void ValidatePublicKeyRejectsJunk()
    {
        Assert.ThrowsAny<FormatException>(() => ManifestSignature.ValidatePublicKey("not a key"));
        // Base64 that isn't a key gets past format checks and fails as a cryptographic error.
        Assert.ThrowsAny<CryptographicException>(() => ManifestSignature.ValidatePublicKey(Convert.ToBase64String(new byte[40])));
    }
}
