// Stand-in for System.Security.Cryptography.AesGcm, which net48 lacks: only the members
// ConfigCrypto calls, handing the work on to BouncyCastle's AES-GCM. The wire format stays
// that of .NET's AesGcm (cipher and tag apart), so a value sealed on one unseals on the other.
// Compiled into the net48 builds only.
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace System.Security.Cryptography;

internal sealed class AesGcm(byte[] key, int tagSizeInBytes) : IDisposable
{
    public void Encrypt(byte[] nonce, byte[] plaintext, byte[] ciphertext, byte[] tag)
    {
        // BouncyCastle writes the tag after the cipher text in one buffer.
        var output = Run(true, nonce, plaintext);
        Buffer.BlockCopy(output, 0, ciphertext, 0, ciphertext.Length);
        Buffer.BlockCopy(output, ciphertext.Length, tag, 0, tag.Length);
    }

    public void Decrypt(byte[] nonce, byte[] ciphertext, byte[] tag, byte[] plaintext)
    {
        var input = new byte[ciphertext.Length + tag.Length];
        Buffer.BlockCopy(ciphertext, 0, input, 0, ciphertext.Length);
        Buffer.BlockCopy(tag, 0, input, ciphertext.Length, tag.Length);
        byte[] output;
        // A tag that fails to verify throws CryptographicException, as .NET's AesGcm does.
        try { output = Run(false, nonce, input); }
        catch (InvalidCipherTextException ex) { throw new CryptographicException(ex.Message, ex); }
        Buffer.BlockCopy(output, 0, plaintext, 0, plaintext.Length);
    }

    private byte[] Run(bool encrypt, byte[] nonce, byte[] input)
    {
        var gcm = new GcmBlockCipher(new AesEngine());
        gcm.Init(encrypt, new AeadParameters(new KeyParameter(key), tagSizeInBytes * 8, nonce));
        var output = new byte[gcm.GetOutputSize(input.Length)];
        var length = gcm.ProcessBytes(input, 0, input.Length, output, 0);
        gcm.DoFinal(output, length);
        return output;
    }

    public void Dispose() { }
}
