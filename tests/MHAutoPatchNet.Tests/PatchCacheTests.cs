/*
 * Checks the patch cache, which stores .pat files under 64-character keys and hands them back as
 * hard links. Add does nothing until Enable creates the cache folder. TryPlace links an entry to a
 * target path and returns false when it cannot, and Remove drops only the entry. Trim deletes old
 * temps and stale entries, then the oldest entries past the size cap. InUseFor switches the cache
 * on once the game folder has a numbered sibling.
 */
using System.IO;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet.Tests;

public class PatchCacheTests
{
    /// <summary>
    /// Builds a 64-character key from one repeated character, which is the key length the cache
    /// takes here.
    /// </summary>
    private static string Hash(char c) => new(c, 64);

    [Fact]
    public void ACachedPatIsPlacedAsAHardLinkOfTheEntry()
    {
        using var box = new Sandbox();
        var cache = new PatchCache(Path.Combine(box.Root, "cache"));
        var pat = Path.Combine(box.Root, "Game", "a.pat");
        Directory.CreateDirectory(Path.GetDirectoryName(pat)!);
        File.WriteAllText(pat, "patch");

        // Before Enable, Add leaves no trace, and the cache folder is not even created.
        cache.Add(Hash('a'), pat);
        Assert.False(Directory.Exists(cache.Dir));
        cache.Enable();
        cache.Add(Hash('a'), pat);
        var placed = Path.Combine(box.Root, "Game #2", "sub", "a.pat");
        // The upper-case key finds the entry that was added in lower case, and the missing "Game
        // #2/sub" folders are created for the link.
        Assert.True(cache.TryPlace(Hash('A'), placed));
        // One file behind all three names: a write through one shows through the others.
        File.AppendAllText(placed, "!");
        Assert.Equal("patch!", File.ReadAllText(pat));
        Assert.Equal("patch!", File.ReadAllText(Path.Combine(cache.Dir, Hash('A') + ".pat")));

        // The key is still 64 characters long, so it is refused for its "../" and not for its
        // length.
        Assert.False(cache.TryPlace("../" + Hash('a').Substring(3), placed));
        Assert.False(cache.TryPlace(Hash('b'), placed));
        cache.Remove(Hash('a'));
        Assert.False(cache.TryPlace(Hash('a'), Path.Combine(box.Root, "c.pat")));
        Assert.True(File.Exists(pat));
    }

    [Fact]
    public void TrimRemovesOldTempsStaleEntriesAndTheOldestPastTheSizeLimit()
    {
        using var box = new Sandbox();
        var cache = new PatchCache(Path.Combine(box.Root, "cache"));
        cache.Enable();
        var now = DateTime.UtcNow;
        string Entry(string name, TimeSpan age, long size = 1)
        {
            var path = Path.Combine(cache.Dir, name);
            // Sparse: the size counts without the gigabytes being written.
            using (var file = File.Create(path)) file.SetLength(size);
            File.SetLastWriteTimeUtc(path, now - age);
            return path;
        }
        // Temp names follow hash.pat.guid.tmp; the one that is two days old goes and the one that
        // is an hour old stays.
        var oldTemp = Entry($"{Hash('1')}.pat.{Guid.NewGuid():N}.tmp", TimeSpan.FromDays(2));
        var newTemp = Entry($"{Hash('2')}.pat.{Guid.NewGuid():N}.tmp", TimeSpan.FromHours(1));
        var stale = Entry($"{Hash('3')}.pat", PatchCache.MaxAge + TimeSpan.FromHours(1));
        // Each big entry is just over half of MaxBytes, so the two together pass the cap. Dropping
        // the older one leaves MaxBytes/2 + 2 bytes with the fresh entry.
        var bigOld = Entry($"{Hash('4')}.pat", TimeSpan.FromHours(2), PatchCache.MaxBytes / 2 + 1);
        var bigNew = Entry($"{Hash('5')}.pat", TimeSpan.FromHours(1), PatchCache.MaxBytes / 2 + 1);
        var fresh = Entry($"{Hash('6')}.pat", TimeSpan.Zero);

        cache.Trim();

        Assert.False(File.Exists(oldTemp));
        Assert.False(File.Exists(stale));
        Assert.False(File.Exists(bigOld));
        Assert.All(new[] { newTemp, bigNew, fresh }, f => Assert.True(File.Exists(f), f));
    }

    [Fact]
    public void InUseForTurnsTheCacheOnOnceTheGameHasAClone()
    {
        using var box = new Sandbox();
        var cache = new PatchCache(Path.Combine(box.Root, "cache"));
        var game = Directory.CreateDirectory(Path.Combine(box.Root, "Game")).FullName;

        Assert.False(cache.InUseFor(game));
        Assert.False(Directory.Exists(cache.Dir));
        Directory.CreateDirectory(Path.Combine(box.Root, "Game #2"));
        // A "Game #2" folder beside the game turns the cache on and creates its folder, and asking
        // from the clone's side works too.
        Assert.True(cache.InUseFor(game));
        Assert.True(Directory.Exists(cache.Dir));
        Assert.True(new PatchCache(Path.Combine(box.Root, "other")).InUseFor(Path.Combine(box.Root, "Game #2")));
    }
}
