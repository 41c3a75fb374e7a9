/*
 * Keeps one shared on-disk copy of each PAT file, named by its 64-hex hash, so several game
 * installs can point at it through hard links, with copies as the fallback. Add registers a
 * downloaded file, TryPlace puts a cached file into an install, Remove drops a bad one, and Trim
 * evicts entries by age and total size. Each entry's last-write time serves as its last-used time:
 * Add and TryPlace refresh it, and Trim sorts by it. These four methods decline to work when the
 * cache directory is a reparse point, and they catch their own exceptions.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MHAutoPatchNet.Services;

// 複数のインスコで重複する PAT を共有キャッシュへ集め、
// ハードリンクで置き換えてディスク上の実体を 1 本にする。
// ハードリンクできないときはコピーで代用する。
// キャッシュは容量と最終使用日を基準に Trim で掃除する。
public sealed class PatchCache
{
    /// <summary>
    /// Trim deletes the oldest entries while the summed size of the .pat entries exceeds this.
    /// </summary>
    public const long MaxBytes = 20L * 1024 * 1024 * 1024;     // 20 GB
    /// <summary>
    /// Trim evicts an entry older than this even when the cache is under MaxBytes.
    /// </summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromDays(14);  // 最終使用から 14 日

    public string Dir { get; }
    public PatchCache(string dir) => Dir = dir;

    public static PatchCache Default => new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MHAutoPatch", "PatchCache"));

    // キャッシュを有効にする(キャッシュのディレクトリを作る)。
    public void Enable() { try { Directory.CreateDirectory(Dir); } catch { } }

    // キャッシュを使うべきかの判定。キャッシュのディレクトリが既にあるか、
    // インスコがクローン(ベース名と別名)であるか、既存のクローンが 1 件以上あれば
    // 使用中とみなしてキャッシュを有効にする。
    public bool InUseFor(string gameDir)
    {
        // An existing directory means the cache was enabled earlier, so the clone check is
        // skipped. Any exception from that check yields false.
        if (Directory.Exists(Dir)) return true;
        try
        {
            var clone = new CloneService(gameDir);
            var inUse = !string.Equals(clone.BaseName,
                                       Path.GetFileName(clone.GameDir),
                                       StringComparison.OrdinalIgnoreCase)
                        || clone.ExistingClones(clone.DefaultDestination).Count > 0;
            if (inUse) Enable();
            return inUse;
        }
        catch { return false; }
    }

    private static readonly Regex EntryName =
        new(@"^[0-9A-F]{64}\.pat$", RegexOptions.IgnoreCase);
    private static readonly Regex TempName =
        new(@"^[0-9A-F]{64}\.pat\.[0-9a-f]{32}\.tmp$", RegexOptions.IgnoreCase);
    private static bool IsHash(string? hash) =>
        hash is { Length: 64 } && hash.All(Uri.IsHexDigit);
    /// <summary>
    /// Upper-casing makes hashes that differ only in letter case share one entry.
    /// </summary>
    private string EntryPath(string hash) => Path.Combine(Dir, hash.ToUpperInvariant() + ".pat");

    // キャッシュにある PAT を指定パスへ置く。ハードリンクを張り、
    // 張れなければコピーする。
    public bool TryPlace(string hash, string patPath)
    {
        if (!IsHash(hash)) return false;
        var entry = EntryPath(hash);
        try
        {
            // The old target is removed first because CreateHardLink fails, and File.Copy without
            // overwrite throws, when the destination exists.
            if (!File.Exists(entry) || IsLink(Dir) || IsLink(entry)) return false;
            if (File.Exists(patPath)) File.Delete(patPath);
            Directory.CreateDirectory(Path.GetDirectoryName(patPath)!);
            if (!CreateHardLink(patPath, entry, IntPtr.Zero))
                File.Copy(entry, patPath);
            File.SetLastWriteTimeUtc(entry, DateTime.UtcNow);  // 使用日として記録(Trim の基準)
            return true;
        }
        catch
        {
            // Any failure tries to remove whatever now sits at patPath before reporting false.
            try { File.Delete(patPath); } catch { }
            return false;
        }
    }

    // 受け取った PAT を共有キャッシュへ登録する。
    // 既にあれば使用日だけ更新し、ハードリンクが張れなければ一時ファイル経由でコピーする。
    public void Add(string hash, string patPath)
    {
        if (!IsHash(hash)) return;
        try
        {
            // Nothing is added until Enable or InUseFor has created the directory.
            if (!Directory.Exists(Dir) || IsLink(Dir)) return;
            var entry = EntryPath(hash);
            if (File.Exists(entry))
            {
                File.SetLastWriteTimeUtc(entry, DateTime.UtcNow);
                return;
            }
            // The link makes the entry a second name for the downloaded file's data, so it uses no
            // extra space.
            if (CreateHardLink(entry, patPath, IntPtr.Zero)) return;
            // The copy goes to a uniquely named temp file that matches TempName, so the entry name
            // appears only after the copy has finished. Trim removes leftover temp files after a
            // day.
            var tmp = $"{entry}.{Guid.NewGuid():N}.tmp";
            File.Copy(patPath, tmp);
            try { File.Move(tmp, entry); }
            catch { File.Delete(tmp); }
        }
        catch { }
    }

    // 壊れていると分かった PAT をキャッシュから落とす(次回以降の再配布を防ぐ)
    public void Remove(string hash)
    {
        if (!IsHash(hash)) return;
        try
        {
            var entry = EntryPath(hash);
            if (!IsLink(Dir) && !IsLink(entry)) File.Delete(entry);
        }
        catch { }
    }

    // 容量・寿命でキャッシュを掃除する。古い一時ファイルも消す。
    // 使用中で消せないものは残す。
    public void Trim()
    {
        try
        {
            if (!Directory.Exists(Dir) || IsLink(Dir)) return;
            var now = DateTime.UtcNow;
            var files = new DirectoryInfo(Dir).EnumerateFiles()
                .Where(f => !f.Attributes.HasFlag(FileAttributes.ReparsePoint)).ToList();
            foreach (var f in files.Where(f =>
                TempName.IsMatch(f.Name) && now - f.LastWriteTimeUtc > TimeSpan.FromDays(1)))
                TryDelete(f);
            var entries = files.Where(f => EntryName.IsMatch(f.Name)).OrderBy(f => f.LastWriteTimeUtc).ToList();
            var total = entries.Sum(f => f.Length);
            foreach (var f in entries)
            {
                // Entries run oldest first, and the loop stops at the first entry within MaxAge
                // once the total is within MaxBytes. Example: entries of 12 GB (20 days old), 6 GB
                // and 5 GB (both 2 days old) total 23 GB. The first is deleted for age, leaving 11
                // GB, and the loop stops at the second.
                if (now - f.LastWriteTimeUtc <= MaxAge && total <= MaxBytes) break;
                // A file that cannot be deleted, such as an open one, still counts toward the
                // total.
                if (TryDelete(f)) total -= f.Length;
            }
        }
        catch { }
    }

    private static bool TryDelete(FileInfo f)
    {
        try { f.Delete(); return true; }
        catch { return false; }  // 使用中など
    }

    /// <summary>
    /// Reports false when the attributes cannot be read, for example for a missing path.
    /// </summary>
    private static bool IsLink(string path)
    {
        try { return File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint); }
        catch { return false; }
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CreateHardLink(string newFileName, string existingFileName, nint securityAttributes);
}
