using System.Text.Json;
using System.Text.Json.Serialization;

namespace MHAutoPatch.Shared;

public sealed class ClientFileList
{
	public const string FileName = "files.json";

	/// <summary>Object key for content with this SHA-256 hash (objects/AB/AB12....bin).</summary>
	public static string ObjectPath(string hash)
	{
		// Upper-casing first makes upper- and lower-case hex of one hash map to the same object
		// key. A hash shorter than two characters throws on the slice.
		string h = hash.ToUpperInvariant();
		return $"objects/{h[..2]}/{h}.bin";
	}

	public string Version { get; set; } = "";
	public List<ClientFile> Files { get; set; } = new();

	public static readonly JsonSerializerOptions JsonOptions = new()
	{
		PropertyNameCaseInsensitive = true,
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
	};
}

public sealed class ClientFile
{
	public string Path { get; set; } = "";
	public long Size { get; set; }
	public string Hash { get; set; } = ""; // SHA256 hex
	/// <summary>Client-owned content that is kept rather than overwritten.</summary>
	public bool Keep { get; set; }
}
