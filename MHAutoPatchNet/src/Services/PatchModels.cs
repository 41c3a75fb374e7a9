/*
 * Plain data holders for patch progress, the patch manifest with its patch and DLL entries, and
 * repair results. Fraction is their only computed value.
 */
using System.Text.Json.Serialization;

namespace MHAutoPatchNet.Services;

public class PatchProgress
{
    public string Phase { get; set; } = "";
    public string CurrentFile { get; set; } = "";
    public long Current { get; set; }
    public long Total { get; set; }
    /// <summary>
    /// A Total of zero gives 0 instead of dividing. For example, Current 50 of Total 200 gives
    /// 0.25.
    /// </summary>
    public float Fraction => Total > 0 ? (float)Current / Total : 0;
}
public class PatchEntry { public string Name { get; set; } = ""; public string Url { get; set; } = ""; public string Hash { get; set; } = ""; public long Size { get; set; } }
public class GameExeInfo { public string Url { get; set; } = ""; public string Hash { get; set; } = ""; public bool Mandatory { get; set; } }

public class PatchManifest
{
    public string Version { get; set; } = "";
    public GameExeInfo? GameExe { get; set; }
    public GameExeInfo? LauncherExe { get; set; }
    public FileRef? Files { get; set; }
    public List<PatchEntry> Patches { get; set; } = new();
    public List<PatchEntry> Dlls { get; set; } = new();
}
public class FileRef { public string Url { get; set; } = ""; public string Hash { get; set; } = ""; public long Size { get; set; } }
public class RepairResult
{
    public string Version { get; init; } = "";
    public int Checked { get; set; }
    /// <summary>
    /// Repaired and Failed have no setter, so callers fill the lists created here.
    /// </summary>
    public List<string> Repaired { get; } = new();
    public List<string> Failed { get; } = new();
}
