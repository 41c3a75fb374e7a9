using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace MHAutoPatchNet.Services;

/// <summary>
/// "Clone Game" — copies the game folder and its whole tree into a new numbered folder so a
/// second copy can run alongside the first.
///
/// <para>What gets copied: every file except the subtrees in <see cref="SkipDirs"/>, the
/// top-level files in <see cref="SkipFiles"/> and every <c>.old</c>/<c>.new</c>/<c>.partial</c>
/// file. The folders in <see cref="EmptyDirs"/> are created but left empty.</para>
///
/// <para>Atomic: everything lands in <c>&lt;name&gt; #N.partial</c>, then one
/// <see cref="Directory.Move(string, string)"/> renames it — the worst case is a stray
/// <c>.partial</c> folder, cleaned up on the next run.</para>
/// </summary>
public class CloneService
{
    public const int MaxPerRun = 5;
    private const string PartialSuffix = ".partial";

    /// <summary>Top-level folders created empty: the game writes into them at runtime, so
    /// their contents are never copied.</summary>
    private static readonly HashSet<string> EmptyDirs = new(StringComparer.OrdinalIgnoreCase)
    { "Log", "ScreenShot", "crash_dumps" };

    /// <summary>Top-level subtrees we never copy.</summary>
    private static readonly HashSet<string> SkipDirs = new(StringComparer.OrdinalIgnoreCase)
    { "support", "patches" };

    /// <summary>Top-level files we never copy.</summary>
    private static readonly HashSet<string> SkipFiles = new(StringComparer.OrdinalIgnoreCase)
    { "Clone Game.bat" };

    private static readonly string[] SkipExtensions = { ".old", ".new", ".partial" };

    public string GameDir { get; }
    public string DefaultDestination { get; }
    /// <summary>The folder name without a trailing " #N" — "MHW-modded #2" clones "MHW-modded".</summary>
    public string BaseName { get; }

    public CloneService(string gameDir)
    {
        // Trailing separators are trimmed so GetDirectoryName yields the parent and the prefix
        // test in IsInsideGameFolder lines up: "C:\Games\MHW\" becomes "C:\Games\MHW", whose
        // parent is "C:\Games".
        GameDir = Path.GetFullPath(gameDir).TrimEnd('\\', '/');
        DefaultDestination = Path.GetDirectoryName(GameDir) ?? GameDir;
        // Cloning a clone numbers from the original: "MHW-modded #2" gives "MHW-modded", so its
        // copies become "MHW-modded #3" and so on.
        BaseName = Regex.Replace(Path.GetFileName(GameDir), @" #\d+$", "");
    }

    public string CloneName(int n) => $"{BaseName} #{n}";
    public string CloneDir(string destination, int n) => Path.Combine(destination, CloneName(n));

    /// <summary>A destination inside the source folder would copy its own output (or loop forever).</summary>
    public bool IsInsideGameFolder(string destination) =>
        (Path.GetFullPath(destination).TrimEnd('\\', '/') + Path.DirectorySeparatorChar)
            .StartsWith(GameDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

    /// <summary>Every "BaseName #N" folder already in destination, ascending.</summary>
    public List<int> ExistingClones(string destination)
    {
        // BaseName is escaped because folder names may contain regex characters such as "(" or
        // "+".
        var pattern = new Regex("^" + Regex.Escape(BaseName) + @" #(\d+)$", RegexOptions.IgnoreCase);
        var found = new List<int>();
        // A missing or unreadable destination yields an empty list rather than an error.
        try
        {
            foreach (var dir in Directory.EnumerateDirectories(destination))
            {
                var m = pattern.Match(Path.GetFileName(dir));
                // TryParse drops digit runs too long for an int instead of throwing.
                if (m.Success && int.TryParse(m.Groups[1].Value, out var n)) found.Add(n);
            }
        }
        catch { }
        found.Sort();
        return found;
    }

    /// <summary>The first n unused numbers — folder, partial and desktop shortcut all count
    /// as taken.</summary>
    public List<int> NextFreeNumbers(string destination, int count)
    {
        var desktop = DesktopDir();
        var free = new List<int>();
        // Numbers stop at 999, so fewer than count may come back.
        for (var n = 1; free.Count < count && n < 1000; n++)
        {
            if (Directory.Exists(CloneDir(destination, n))) continue;
            if (Directory.Exists(CloneDir(destination, n) + PartialSuffix)) continue;
            // Numbers already used beside the game stay taken even when cloning elsewhere, since
            // the desktop shortcut name is the same.
            if (Directory.Exists(CloneDir(DefaultDestination, n))) continue;
            // There is one desktop for every destination, so an existing shortcut blocks its
            // number.
            if (desktop != null && File.Exists(Path.Combine(desktop, CloneName(n) + ".lnk"))) continue;
            free.Add(n);
        }
        return free;
    }

    /// <summary>Everything we copy, by path relative to the source folder, with sizes —
    /// computed once so the plan and the copy always agree.</summary>
    public List<(string Rel, long Size)> PlanFiles()
    {
        var list = new List<(string, long)>();
        foreach (var file in Directory.EnumerateFiles(GameDir, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(GameDir, file);
            var slash = rel.IndexOfAny(new[] { '\\', '/' });
            // Only the first path segment is checked, so "Log\a.txt" is skipped but
            // "data\Log\a.txt" is copied.
            if (slash > 0 && (SkipDirs.Contains(rel[..slash]) || EmptyDirs.Contains(rel[..slash]))) continue;
            if (slash < 0 && SkipFiles.Contains(rel)) continue;
            // Suffixes are matched at every depth, not just the top level.
            if (SkipExtensions.Any(e => rel.EndsWith(e, StringComparison.OrdinalIgnoreCase))) continue;
            // A file that vanishes or can't be read between listing and sizing is left out of the
            // plan.
            try { list.Add((rel, new FileInfo(file).Length)); } catch { }
        }
        return list;
    }

    /// <summary>Every folder we create, by path relative to the source folder — including
    /// empty ones.</summary>
    public List<string> PlanFolders()
    {
        var list = new List<string>();
        foreach (var dir in Directory.EnumerateDirectories(GameDir, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(GameDir, dir);
            var slash = rel.IndexOfAny(new[] { '\\', '/' });
            var top = slash < 0 ? rel : rel[..slash];
            // An EmptyDirs folder itself is kept when slash < 0, but anything beneath it is
            // dropped, so it is created empty.
            if (SkipDirs.Contains(top) || (EmptyDirs.Contains(top) && slash >= 0)) continue;
            list.Add(rel);
        }
        return list;
    }

    public static long FreeSpace(string destination)
    {
        // Returns -1 when the root can't be queried as a drive.
        try { return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(destination))!).AvailableFreeSpace; }
        catch { return -1; }
    }

    /// <summary>Removes clone partials left by an interrupted session.</summary>
    public void CleanupPartials(string destination)
    {
        try
        {
            foreach (var dir in Directory.EnumerateDirectories(destination, BaseName + " #*" + PartialSuffix))
                DeleteQuietly(dir);
        }
        catch { }
    }

    /// <summary>True when a game process from this folder is already running, or one whose
    /// path can't be read.</summary>
    public bool IsGameRunningHere(string exeFileName)
    {
        var wanted = Path.Combine(GameDir, exeFileName);
        foreach (var proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeFileName)))
        {
            using (proc)
            {
                var path = ImagePath(proc.Id);
                if (path == null || string.Equals(path, wanted, StringComparison.OrdinalIgnoreCase))
                    return true; // unknown counts as ours — better safe than cloning a live exe
            }
        }
        return false;
    }

    public Task CopyAsync(string destination, int n,
        IReadOnlyList<(string Rel, long Size)> files,
        IProgress<(long Done, string Current)> progress, CancellationToken ct) =>
        Task.Run(async () =>
        {
            var final = CloneDir(destination, n);
            var partial = final + PartialSuffix;
            // This check sits outside the try, so an existing clone refuses the copy without
            // deleting anything.
            if (Directory.Exists(final))
                throw new IOException($"{Path.GetFileName(final)} already exists");
            try
            {
                // A leftover partial for this number is removed first, because the CreateNew below
                // fails on any existing file.
                if (Directory.Exists(partial)) Directory.Delete(partial, true);
                // Folders are scanned again here, so empty ones exist even though the file list
                // was planned earlier.
                foreach (var rel in PlanFolders())
                    Directory.CreateDirectory(Path.Combine(partial, rel));

                long done = 0;
                var lastReport = DateTime.MinValue;
                // One 1 MiB buffer is reused for every file.
                var buf = new byte[1 << 20];
                foreach (var (rel, _) in files)
                {
                    ct.ThrowIfCancellationRequested();
                    var src = Path.Combine(GameDir, rel);
                    var dst = Path.Combine(partial, rel);
                    Directory.CreateDirectory(Path.GetDirectoryName(dst)!);

                    using var input = await OpenSharedAsync(src, rel, ct);
                    // The partial starts empty, so CreateNew only fails if the list names a file
                    // twice.
                    using var output = new FileStream(dst, FileMode.CreateNew,
                        FileAccess.Write, FileShare.None, 65536, FileOptions.SequentialScan);
                    int read;
                    while ((read = await input.ReadAsync(buf, ct)) > 0)
                    {
                        await output.WriteAsync(buf.AsMemory(0, read), ct);
                        // done counts the bytes actually read, which can differ from the planned
                        // sizes if a file changed since planning.
                        done += read;
                        // Reports are throttled to one every 50 ms; MinValue makes the first chunk
                        // report at once.
                        if ((DateTime.UtcNow - lastReport).TotalMilliseconds >= 50)
                        { lastReport = DateTime.UtcNow; progress.Report((done, rel)); }
                    }
                    // Closed first, so a last buffered write can't stamp the copy afterwards.
                    output.Dispose();
                    // Same timestamp as the original.
                    try { File.SetLastWriteTimeUtc(dst, File.GetLastWriteTimeUtc(src)); } catch { }
                }
                // An empty Current marks the copy finished before the rename.
                progress.Report((done, ""));

                await MoveDirectoryAsync(partial, final); // the whole point of doing it in steps
            }
            catch
            {
                // Failure and cancellation both remove the partial; throw keeps the original
                // exception.
                DeleteQuietly(partial);
                throw;
            }
        }, ct);

    /// <summary>Opens a source file for reading while allowing other readers, writers and
    /// deletes; a sharing or lock violation is retried up to ten times, 300 ms apart.</summary>
    private static async Task<FileStream> OpenSharedAsync(string path, string rel, CancellationToken ct)
    {
        for (var attempt = 1;; attempt++)
            try
            {
                // Sharing ReadWrite and Delete lets the copy read files another process still
                // holds open.
                return new FileStream(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete,
                    bufferSize: 65536, FileOptions.SequentialScan);
            }
            catch (IOException ex) when (IsSharingViolation(ex))
            {
                if (attempt >= 10) throw new CloneFileLockedException(rel, ex);
                // Cancelling during the wait throws OperationCanceledException, which the caller's
                // catch cleans up after.
                await Task.Delay(300, ct);
            }
    }

    /// <summary>"Sharing violation" (0x80070020) or "lock violation" (0x80070021).</summary>
    private static bool IsSharingViolation(IOException ex)
    {
        // The low 16 bits of the HResult are the Win32 code: 0x80070020 & 0xFFFF = 0x20 = 32.
        var win = ex.HResult & 0xFFFF;
        return win is 32 or 33;
    }

    private static async Task MoveDirectoryAsync(string from, string to)
    {
        for (var attempt = 1;; attempt++)
        {
            // Up to 20 attempts 250 ms apart, about 4.75 s; the 20th failure propagates.
            try { Directory.Move(from, to); return; }
            // A handle briefly held on the fresh files is transient, so rather than lose the
            // clone we wait it out.
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException && attempt < 20)
            { await Task.Delay(250); }
        }
    }

    /// <summary>
    /// Never throws; a folder that outlives five attempts is left for CleanupPartials.
    /// </summary>
    private static void DeleteQuietly(string dir)
    {
        // Several attempts: handles held on the files usually clear within a second.
        for (var i = 0; i < 5; i++)
        {
            try { if (Directory.Exists(dir)) Directory.Delete(dir, true); return; }
            catch { Thread.Sleep(300); }
        }
    }

    // ---- Desktop shortcut ----------------------------

    private static string? DesktopDir()
    {
        try { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        catch { return null; }
    }

    /// <summary>Creates a desktop shortcut named after the clone folder that targets the
    /// clone's own launcher, starts in the clone folder and uses the clone's icon when present.
    /// </summary>
    public static bool CreateDesktopShortcut(string cloneDir, string launcherFileName, string iconFileName)
    {
        try
        {
            var desktop = DesktopDir();
            if (string.IsNullOrEmpty(desktop)) return false;
            // A missing WScript.Shell ProgID means no shortcut, not an error.
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType is null) return false;
            dynamic shell = Activator.CreateInstance(shellType)!;
            // This name matches the ".lnk" that NextFreeNumbers treats as taken.
            dynamic link = shell.CreateShortcut(Path.Combine(desktop, Path.GetFileName(cloneDir) + ".lnk"));
            link.TargetPath = Path.Combine(cloneDir, launcherFileName);
            link.WorkingDirectory = cloneDir;
            var iconPath = Path.Combine(cloneDir, iconFileName);
            if (File.Exists(iconPath)) link.IconLocation = iconPath;
            link.Save();
            return true;
        }
        catch { return false; }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern nint OpenProcess(int access, bool inheritHandle, int pid);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool QueryFullProcessImageName(nint process, int flags,
        StringBuilder name, ref int size);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(nint handle);

    /// <summary>
    /// The limited right is enough for QueryFullProcessImageName and is granted for more processes
    /// than full query access.
    /// </summary>
    private const int ProcessQueryLimitedInformation = 0x1000;

    internal static string? ImagePath(int pid)
    {
        var handle = OpenProcess(ProcessQueryLimitedInformation, false, pid);
        if (handle == IntPtr.Zero) return null;
        try
        {
            var sb = new StringBuilder(1024);
            // size goes in as the buffer capacity and comes back as the characters written.
            var size = sb.Capacity;
            // A path longer than the buffer makes the call fail, so null is returned and
            // IsGameRunningHere counts the process as running.
            return QueryFullProcessImageName(handle, 0, sb, ref size) ? sb.ToString(0, size) : null;
        }
        finally { CloseHandle(handle); }
    }
}
