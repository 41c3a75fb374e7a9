using System.Security.Cryptography;
using System.Text;
using MHAutoPatch.Shared;

// The shared library in one run: signs and verifies the manifest file it is given, seals and
// unseals a value, and prints an object path.
// Usage: dotnet run --project MHAutoPatch.Shared/example -- manifest.json
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: MHAutoPatch.Shared.Example <manifest.json>");
    return 2;
}
var manifest = File.ReadAllBytes(args[0]);

var (privateKey, publicKey) = ManifestSignature.CreateKeyPair();
Console.WriteLine($"public key: {publicKey}");
var signature = ManifestSignature.Sign(manifest, privateKey);
Console.WriteLine($"{ManifestSignature.FileName}:\n{signature}");
Console.WriteLine($"verify {args[0]}: {ManifestSignature.Verify(manifest, signature, [publicKey], out var reason)}");
var altered = manifest.Concat(Encoding.UTF8.GetBytes(" ")).ToArray();
Console.WriteLine($"verify an altered copy: {ManifestSignature.Verify(altered, signature, [publicKey], out reason)} ({reason})");

var sealedValue = ConfigCrypto.Lock("https://example.com/patch/");
Console.WriteLine($"sealed: {sealedValue}");
Console.WriteLine($"unsealed: {ConfigCrypto.Unlock(sealedValue)}");

var hash = Convert.ToHexString(SHA256.HashData(manifest)).ToLowerInvariant();
Console.WriteLine($"object path of {args[0]}: {ClientFileList.ObjectPath(hash)}");
return 0;
