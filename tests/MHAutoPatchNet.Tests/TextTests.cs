/*
 * Checks LanguageManager's text lookup: a built-in table holds a TH, EN and CN text for each key,
 * picked by a language code in any case, and an unknown key is returned as is. A language file
 * overrides keys one by one and leaves the rest to the table, and a missing file is ignored.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet.Tests;

public class TextTests
{
    [Fact]
    public void EachKeysThreeTextsUseTheSamePlaceholders()
    {
        // Texts is non-public and static, so reflection reads it with a null instance.
        var texts = (System.Collections.IDictionary)typeof(LanguageManager).Assembly
            .GetType("MHAutoPatchNet.Services.BuiltInText")!
            .GetField("Texts", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        foreach (string key in texts.Keys)
        {
            // Each language yields its sorted distinct {n} tokens as one string, such as
            // "{0},{1}". If one language had only "{0}", Distinct would leave two strings and the
            // assert would fail.
            var placeholders = new[] { "TH", "EN", "CN" }
                .Select(code => string.Join(",", Regex.Matches(new LanguageManager(code).L(key), @"\{\d+\}")
                    .Cast<Match>().Select(m => m.Value).Distinct().OrderBy(p => p)))
                .Distinct();
            Assert.True(placeholders.Count() == 1, key);
        }
    }

    [Fact]
    public void EachLanguagePicksItsOwnColumn()
    {
        Assert.Equal("Clone Game", new LanguageManager("EN").L("CloneTitle"));
        Assert.Equal("สร้างชุดเกมเพิ่ม", new LanguageManager("th").L("CloneTitle"));
        Assert.Equal("复制游戏", new LanguageManager("CN").L("CloneTitle"));
        Assert.Equal("NoSuchKey", new LanguageManager("EN").L("NoSuchKey"));
    }

    [Fact]
    public void ALanguageFileWinsKeyByKey()
    {
        using var box = new Sandbox();
        var file = Path.Combine(box.Root, "en.json");
        File.WriteAllText(file, "{ \"CloneTitle\": \"Copy it\", \"CloneDone\": \"All {0} done\" }");
        var lang = new LanguageManager("EN", file);

        Assert.Equal("Copy it", lang.L("CloneTitle"));
        // Lf fills the file's "{0}" with the argument, so the override keeps its placeholder.
        Assert.Equal("All #2 done", lang.Lf("CloneDone", "#2"));
        Assert.Equal("Copies", lang.L("CloneCount"));
        Assert.Equal("Clone Game", new LanguageManager("EN", Path.Combine(box.Root, "missing.json")).L("CloneTitle"));
    }
}
