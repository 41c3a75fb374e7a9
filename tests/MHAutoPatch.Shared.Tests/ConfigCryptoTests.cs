/*
 * Checks that ConfigCrypto round-trips text through a marker-prefixed blob and tells apart
 * tampered input and malformed input.
 */
using System.Security.Cryptography;
using MHAutoPatch.Shared;

namespace MHAutoPatch.Shared.Tests;

public class ConfigCryptoTests
{
    [Fact]
    public void LockedTextUnlocksToTheSameText()
    {
        var locked = ConfigCrypto.Lock("{\"Name\": \"ค่า 值\"}");

        // Whitespace around a locked text is ignored both by IsLocked and by Unlock.
        Assert.True(ConfigCrypto.IsLocked("  \n" + locked));
        Assert.Equal("{\"Name\": \"ค่า 值\"}", ConfigCrypto.Unlock(" " + locked + "\n"));
        Assert.Equal("", ConfigCrypto.Unlock(ConfigCrypto.Lock("")));
    }

    [Fact]
    public void AnAlteredBlobIsRefused()
    {
        var blob = Convert.FromBase64String(ConfigCrypto.Lock("some value")[ConfigCrypto.Marker.Length..]);
        // Flipping one bit of the decoded blob must make Unlock throw a cryptographic error rather
        // than return altered text.
        blob[^1] ^= 1;

        Assert.ThrowsAny<CryptographicException>(() => ConfigCrypto.Unlock(ConfigCrypto.Marker + Convert.ToBase64String(blob)));
    }

    [Fact]
    public void MalformedOrShortPayloadsAreFormatErrors()
    {
        Assert.False(ConfigCrypto.IsLocked("{\"plain\": true}"));
        // Text without the marker, bad Base64, and a payload that is too short are all format
        // errors, not cryptographic ones.
        Assert.Throws<FormatException>(() => ConfigCrypto.Unlock("plain text"));
        Assert.Throws<FormatException>(() => ConfigCrypto.Unlock(ConfigCrypto.Marker + "not base64!"));
        Assert.Throws<FormatException>(() => ConfigCrypto.Unlock(ConfigCrypto.Marker + Convert.ToBase64String(new byte[27])));
    }
}
