/*
 * Checks how skin settings are read. ParseSkin takes lenient JSON or a locked file, maps every
 * image and language path under the image/Autopatch folder, and resolves link names to URLs.
 * LoadSkin prefers a skin file under the given root and otherwise falls back to the embedded
 * default. SkinFiles lists the distinct files a skin needs, and ParseColor and ToAlign map text to
 * colours and alignments with fixed fallbacks.
 */
using System.IO;
using MHAutoPatchNet.Config;

namespace MHAutoPatchNet.Tests;

public class SkinTests
{
    [Fact]
    public void ParseSkinPutsFilesUnderTheSkinFolderAndFillsLinks()
    {
        var skin = ConfigLoader.ParseSkin("""
            { // comments and trailing commas are allowed
              "languageFilePaths": { "EN": "lang\\en.json", "TH": "" },
              "BackgroundImagePath": "\\bg.png",
              "StartButton": { "Images": { "Normal": "btn\\start.png" }, "MtnImages": { "Hover": "mtn.png" } },
              "CloneButton": { "MtnImages": { "Hover": "mtn.png" } },
              "LinkButtons": [ { "Link": "Website" }, { "Link": "Nowhere" }, { "Link": null } ],
            }
            """);

        // Property names match in any case. Backslashes become slashes and a leading one is
        // dropped, so "\bg.png" lands at "image/Autopatch/bg.png", while an empty path stays empty
        // and gets no prefix.
        Assert.Equal("image/Autopatch/lang/en.json", skin.LanguageFilePaths["EN"]);
        Assert.Equal("", skin.LanguageFilePaths["TH"]);
        Assert.Equal("image/Autopatch/bg.png", skin.BackgroundImagePath);
        Assert.Equal("image/Autopatch/btn/start.png", skin.StartButton.Images.Normal);
        Assert.Equal("", skin.StartButton.Images.Hover);
        Assert.Equal("image/Autopatch/mtn.png", skin.StartButton.MtnImages!.Hover);
        // Only the start button's MtnImages gain the folder prefix in this parse; the clone
        // button's keep the raw name.
        Assert.Equal("mtn.png", skin.CloneButton.MtnImages!.Hover);
        // A known link name resolves through BuiltInSettings.Links, while an unknown or null name
        // yields an empty URL.
        Assert.Equal([BuiltInSettings.Links["Website"], "", ""], skin.LinkButtons.Select(b => b.Url));
    }

    [Fact]
    public void ParseSkinUnlocksALockedSkinAndToleratesNulls()
    {
        // Sealed by the net10.0 build, so the net48 AES-GCM stand-in reads the same format.
        var skin = ConfigLoader.ParseSkin(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "skin.locked")));
        Assert.Equal("image/Autopatch/locked/bg.png", skin.BackgroundImagePath);
        Assert.Equal(BuiltInSettings.Links["Website"], skin.LinkButtons.Single().Url);

        // Null collections come back empty, but a document that is null as a whole is rejected.
        var empty = ConfigLoader.ParseSkin("{ \"LanguageFilePaths\": null, \"LinkButtons\": null }");
        Assert.Empty(empty.LanguageFilePaths);
        Assert.Empty(empty.LinkButtons);
        Assert.Throws<InvalidDataException>(() => ConfigLoader.ParseSkin("null"));
    }

    [Fact]
    public void LoadSkinPrefersTheFileOnDiskElseTheEmbeddedDefault()
    {
        using var box = new Sandbox();
        var embedded = ConfigLoader.LoadSkin(box.Root);
        // With no skin file under the sandbox root, the embedded default loads, with its languages
        // in this order and every file it names present beside the tests.
        Assert.Equal(["TH", "EN", "CN"], embedded.LanguageFilePaths.Keys);
        Assert.NotEqual(0, embedded.StartButton.Width);
        Assert.NotEqual(0, embedded.StatusLabel.Width);
        Assert.Contains(embedded.LinkButtons, b => b.Url.Length > 0);
        Assert.All(ConfigLoader.SkinFiles(embedded), f => Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)), f));

        Directory.CreateDirectory(Path.GetDirectoryName(ConfigLoader.SkinPath(box.Root))!);
        File.WriteAllText(ConfigLoader.SkinPath(box.Root), "{ \"BackgroundImagePath\": \"disk.png\" }");
        Assert.Equal("image/Autopatch/disk.png", ConfigLoader.LoadSkin(box.Root).BackgroundImagePath);
    }

    [Fact]
    public void SkinFilesDropsBlanksAndListsEachNameOnce()
    {
        var skin = ConfigLoader.ParseSkin("""
            { "BackgroundImagePath": "A.png",
              "CloseButton": { "Images": { "Normal": "a.png", "Hover": " " } },
              "SkipCheckCheckBox": { "ImageChecked": "b.png" } }
            """);

        // "a.png" is dropped as a repeat of "A.png", so names compare without case and the first
        // spelling wins; the blank hover is left out.
        Assert.Equal(["image/Autopatch/A.png", "image/Autopatch/b.png"], ConfigLoader.SkinFiles(skin));
    }

    [Fact]
    public void ColoursAndAlignmentFallBackAsTheirCommentsSay()
    {
        Assert.Equal(Color.FromArgb(26, 43, 60), ConfigLoader.ParseColor("#1A2B3C"));
        Assert.Equal(Color.FromArgb(26, 43, 60), ConfigLoader.ParseColor("1a2b3c"));
        // Only six hex digits give a colour, with or without '#' and in either case; anything else
        // falls back to white.
        foreach (var bad in new[] { "", " ", "#FFF", "#1234567", "#GGHHII" })
            Assert.Equal(Color.White, ConfigLoader.ParseColor(bad));

        Assert.Equal(ContentAlignment.MiddleCenter, ConfigLoader.ToAlign("CENTER"));
        Assert.Equal(ContentAlignment.MiddleRight, ConfigLoader.ToAlign("right"));
        Assert.Equal(ContentAlignment.MiddleLeft, ConfigLoader.ToAlign(null!));
        Assert.Equal(ContentAlignment.MiddleLeft, ConfigLoader.ToAlign("justify"));
    }
}
