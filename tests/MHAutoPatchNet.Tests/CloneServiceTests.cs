/*
 * Tests CloneService against a sandbox game folder: what the plan copies and recreates, how the
 * next numbers and the base name are found, exact copying, and cleanup on cancel. Also tests which
 * paths count as the game folder and telling this folder's game from another's.
 */
using System.IO;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet.Tests;

public class CloneServiceTests
{
    /// <summary>A game folder holding everything the plan leaves out as well as what it keeps.</summary>
    internal static string Layout(Sandbox box)
    {
        // Each added file holds its own relative path as its text. The rest of the layout comes
        // from box.Game().
        var game = box.Game();
        foreach (var file in new[] { "support/s.txt", "patches/p.pat", "Clone Game.bat", "data/x.old", "data/y.new",
                     "data/z.partial", "data/Log/kept.txt", "ScreenShot/shot/1.png" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(game, file))!);
            File.WriteAllText(Path.Combine(game, file), file);
        }
        Directory.CreateDirectory(Path.Combine(game, "empty"));
        return game;
    }

    private static IEnumerable<string> Slashed(IEnumerable<string> paths) => paths.Select(p => p.Replace('\\', '/'));

    [Fact]
    public void ThePlanLeavesOutWhatIsNeverCopied()
    {
        using var box = new Sandbox();
        var clone = new CloneService(Layout(box));

        var files = Slashed(clone.PlanFiles().Select(f => f.Rel)).OrderBy(f => f, StringComparer.Ordinal);
        // The files named here come from box.Game(). Everything Layout adds is left out except
        // data/Log/kept.txt.
        Assert.Equal(["EasyAntiCheat/EasyAntiCheat_Setup.exe", "EasyAntiCheat/Logs/loader.log", "EasyAntiCheat/Settings.json",
            "data/Log/kept.txt", "data/data.pak"], files);
        var folders = Slashed(clone.PlanFolders()).ToList();
        // Log and ScreenShot are recreated as folders, but the subfolders under ScreenShot are
        // not.
        Assert.Superset(new HashSet<string> { "Log", "ScreenShot", "empty", "data/Log", "EasyAntiCheat/Logs" }, folders.ToHashSet());
        Assert.DoesNotContain(folders, f => f.StartsWith("support") || f.StartsWith("patches") || f.StartsWith("ScreenShot/"));
    }

    [Fact]
    public void NextFreeNumbersSkipsFoldersAndPartials()
    {
        using var box = new Sandbox();
        // The trailing slash must not change the base name "MH (test)".
        var clone = new CloneService(box.Game("MH (test)") + "/");
        var other = Path.Combine(box.Root, "other");
        // This "#1" sits beside the game folder, not in "other", so it doesn't count there.
        Directory.CreateDirectory(Path.Combine(box.Root, "MH (test) #1"));
        Directory.CreateDirectory(Path.Combine(other, "MH (test) #2"));
        Directory.CreateDirectory(Path.Combine(other, "MH (test) #3.partial"));

        // #2 is taken and the #3.partial folder also takes 3, so the next two are 4 and 5.
        Assert.Equal([4, 5], clone.NextFreeNumbers(other, 2));
        Assert.Equal([2], clone.ExistingClones(other));
        // A clone's own folder gives back the base name without its " #1".
        Assert.Equal("MH (test)", new CloneService(Path.Combine(box.Root, "MH (test) #1")).BaseName);
    }

    [Fact]
    public async Task CopyAsyncMakesAnExactCopyOrLeavesNothing()
    {
        using var box = new Sandbox();
        var game = box.Game();
        var clone = new CloneService(game);
        var files = clone.PlanFiles();

        // The copy goes to box.Root as "Game #2". Contents and write times must match the source,
        // within 1 ms.
        await clone.CopyAsync(box.Root, 2, files, new Progress<(long, string)>(), CancellationToken.None);
        foreach (var (rel, _) in files)
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(game, rel)), File.ReadAllBytes(Path.Combine(box.Root, "Game #2", rel)));
            Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(game, rel)), File.GetLastWriteTimeUtc(Path.Combine(box.Root, "Game #2", rel)), TimeSpan.FromMilliseconds(1));
        }
        Assert.True(Directory.Exists(Path.Combine(box.Root, "Game #2", "Log")));

        // The target exists: refused, and the existing copy stays.
        await Assert.ThrowsAsync<IOException>(() => clone.CopyAsync(box.Root, 2, files, new Progress<(long, string)>(), CancellationToken.None));
        Assert.True(File.Exists(Path.Combine(box.Root, "Game #2", "data", "data.pak")));

        // Cancelled after the first file: the partial goes.
        using var cancel = new CancellationTokenSource();
        // The first progress report cancels, so the copy stops after one file.
        var progress = new CancelOnReport(cancel);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => clone.CopyAsync(box.Root, 3, files, progress, cancel.Token));
        // Only the game, the earlier copy and the sandbox's state folder remain; "Game #3" and its
        // partial are gone.
        Assert.Equal(["Game", "Game #2", "state"], Directory.GetDirectories(box.Root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
    }

    /// <summary>
    /// Cancels its source on every progress report.
    /// </summary>
    private sealed class CancelOnReport(CancellationTokenSource cancel) : IProgress<(long, string)>
    {
        public void Report((long, string) value) => cancel.Cancel();
    }

    [Fact]
    public void IsInsideGameFolderCatchesTheFolderAndItsSubfolders()
    {
        using var box = new Sandbox();
        var clone = new CloneService(Path.Combine(box.Root, "Game"));

        Assert.True(clone.IsInsideGameFolder(Path.Combine(box.Root, "Game")));
        // Matching ignores case and a trailing slash, and takes in subfolders.
        Assert.True(clone.IsInsideGameFolder(Path.Combine(box.Root, "game", "copies") + "/"));
        Assert.False(clone.IsInsideGameFolder(Path.Combine(box.Root, "Game #2")));
        // A shared name prefix such as "Game #2" or "Games" is not inside the folder, and neither
        // is the parent.
        Assert.False(clone.IsInsideGameFolder(Path.Combine(box.Root, "Games")));
        Assert.False(clone.IsInsideGameFolder(box.Root));
    }

    [Fact]
    public void IsGameRunningHereTellsThisFolderFromAnother()
    {
        using var box = new Sandbox();
        // A non-ASCII folder name checks that path matching handles it.
        var game = box.Game("เกม");
        var clone = new CloneService(game);
        box.StartGame(box.Game("Other"));
        // The pause gives the started process time to appear before the check.
        Thread.Sleep(200);
        Assert.False(clone.IsGameRunningHere("Game.exe"));

        box.StartGame(game);
        Thread.Sleep(200);
        Assert.True(clone.IsGameRunningHere("Game.exe"));
    }
}
