/*
 * Reads skin.json into a LauncherConfig and converts its raw strings into WinForms drawing values.
 * LoadSkin takes the text from disk or from an embedded resource and passes it to ParseSkin.
 * ParseSkin unlocks the text when needed, deserializes it, moves every image and language file
 * name under SkinFolder and fills in link URLs. SkinFiles walks the same fields of a parsed config
 * to list the files it needs. ParseColor, ToFont and ToAlign fall back to defaults when their
 * input is bad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MHAutoPatch.Shared;

namespace MHAutoPatchNet.Config;

public static class ConfigLoader
{
    public const string SkinFolder = "image/Autopatch";
    public const string SkinFileName = "skin.json";
    const string DefaultSkinResource = "MHAutoPatch.skin.json";

    public static string SkinPath(string baseDir) =>
        Path.Combine(baseDir, SkinFolder, SkinFileName);

    public static LauncherConfig LoadSkin(string baseDir)
    {
        var path = SkinPath(baseDir);
        // A skin.json on disk takes priority, and the copy embedded in the assembly is used only
        // when that file is absent.
        var json = File.Exists(path) ? File.ReadAllText(path) : ReadDefaultSkin();
        return ParseSkin(json);
    }

    /// <summary>
    /// skin.json의 파일 이름을 image/Autopatch 기준 경로로 바꾸고
    /// 링크 버튼(형태)에는 BuiltInSettings.Links의 URL을 채운다.
    /// 반환된 LauncherConfig는 장치가 그릴 모습이다.
    /// </summary>
    public static LauncherConfig ParseSkin(string json)
    {
        // Text that ConfigCrypto reports as locked is unlocked before parsing, so both locked and
        // plain JSON are accepted.
        if (ConfigCrypto.IsLocked(json)) json = ConfigCrypto.Unlock(json);
        var opts = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };
        // Deserialize returns null only for a JSON null literal, which is turned into
        // InvalidDataException here; malformed JSON throws JsonException from the serializer
        // instead.
        var cfg = JsonSerializer.Deserialize<LauncherConfig>(json, opts)
                  ?? throw new InvalidDataException("skin.json is empty");

        // An explicit JSON null overrides the property initializers, so these two collections are
        // restored before they are iterated.
        cfg.LanguageFilePaths ??= new();
        cfg.LinkButtons ??= new();
        // The keys are copied to a list so the dictionary is not being enumerated while its values
        // are replaced.
        foreach (var key in cfg.LanguageFilePaths.Keys.ToList())
            cfg.LanguageFilePaths[key] = InSkin(cfg.LanguageFilePaths[key]);
        cfg.BackgroundImagePath = InSkin(cfg.BackgroundImagePath);

        // The six fixed buttons and every link button share one rewrite, and the same list is
        // walked again in SkinFiles, so the two must stay in step.
        foreach (var button in new[]
                 {
                     cfg.StartButton, cfg.CloseButton, cfg.MinimizeButton,
                     cfg.ReloadButton, cfg.CloneButton, cfg.FixEacButton,
                 }.Concat(cfg.LinkButtons))
        {
            // InSkin maps "btn\start.png" to "image/Autopatch/btn/start.png", strips leading
            // slashes and turns a blank name into "".
            button.Images.Normal = InSkin(button.Images.Normal);
            button.Images.Hover = InSkin(button.Images.Hover);
            button.Images.Down = InSkin(button.Images.Down);
            button.Images.Disabled = InSkin(button.Images.Disabled);
        }
        // MtnImages is optional and is rewritten only for the start button; when it is null, this
        // step is skipped.
        var mtn = cfg.StartButton.MtnImages;
        if (mtn is not null)
        {
            mtn.Normal = InSkin(mtn.Normal);
            mtn.Hover = InSkin(mtn.Hover);
            mtn.Down = InSkin(mtn.Down);
            mtn.Disabled = InSkin(mtn.Disabled);
        }

        // A null link name is looked up as an empty string, and a name not found in
        // BuiltInSettings.Links leaves Url empty.
        foreach (var link in cfg.LinkButtons)
            link.Url = BuiltInSettings.Links.TryGetValue(link.Link ?? "", out var url) ? url : "";

        cfg.SkipCheckCheckBox.ImageChecked = InSkin(cfg.SkipCheckCheckBox.ImageChecked);
        cfg.SkipCheckCheckBox.ImageUnchecked = InSkin(cfg.SkipCheckCheckBox.ImageUnchecked);
        cfg.ProgressBarImages.Empty = InSkin(cfg.ProgressBarImages.Empty);
        cfg.ProgressBarImages.Download = InSkin(cfg.ProgressBarImages.Download);
        cfg.ProgressBarImages.Extract = InSkin(cfg.ProgressBarImages.Extract);
        cfg.ProgressBarImages.Complete = InSkin(cfg.ProgressBarImages.Complete);

        return cfg;
    }

    /// <summary>skin.json이 가리키는 모든 파일 이름. 빈 문자열은 빼고 중복은 대소문자 구분 없이 뺀다.</summary>
    public static IEnumerable<string> SkinFiles(LauncherConfig cfg)
    {
        // SkinFiles expects a config returned by ParseSkin, so the names it collects are already
        // SkinFolder-prefixed paths.
        var names = new List<string>(cfg.LanguageFilePaths.Values) { cfg.BackgroundImagePath };
        foreach (var button in new[]
                 {
                     cfg.StartButton, cfg.CloseButton, cfg.MinimizeButton,
                     cfg.ReloadButton, cfg.CloneButton, cfg.FixEacButton,
                 }.Concat(cfg.LinkButtons))
        {
            names.AddRange([button.Images.Normal, button.Images.Hover, button.Images.Down, button.Images.Disabled]);
        }
        var mtn = cfg.StartButton.MtnImages;
        if (mtn is not null) names.AddRange([mtn.Normal, mtn.Hover, mtn.Down, mtn.Disabled]);
        names.AddRange([cfg.SkipCheckCheckBox.ImageChecked, cfg.SkipCheckCheckBox.ImageUnchecked,
                        cfg.ProgressBarImages.Empty, cfg.ProgressBarImages.Download,
                        cfg.ProgressBarImages.Extract, cfg.ProgressBarImages.Complete]);
        // Blank entries from unset images are dropped, and names differing only in case, such as
        // "A.png" and "a.png", are kept once.
        return names.Where(f => !string.IsNullOrWhiteSpace(f)).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>image/Autopatch 기준 경로. 빈 문자열 → 빈 문자열.</summary>
    static string InSkin(string path) =>
        string.IsNullOrWhiteSpace(path) ? "" : SkinFolder + "/" + path.Replace('\\', '/').TrimStart('/');

    static string ReadDefaultSkin()
    {
        // A resource missing from the assembly raises InvalidDataException, and the message names
        // that resource.
        using var stream = typeof(ConfigLoader).Assembly.GetManifestResourceStream(DefaultSkinResource)
                           ?? throw new InvalidDataException($"Embedded skin is missing: {DefaultSkinResource}");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    public static System.Drawing.Color ParseColor(string hex)
    {
        // Blank input, any length other than six after the leading '#' characters are trimmed, or
        // a non-hex digit (FormatException, caught below) all give White.
        if (string.IsNullOrWhiteSpace(hex)) return System.Drawing.Color.White;
        try
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 6)
            {
                // For example, "#1A2B3C" gives r=26, g=43 and b=60.
                int r = Convert.ToInt32(hex.Substring(0, 2), 16);
                int g = Convert.ToInt32(hex.Substring(2, 2), 16);
                int b = Convert.ToInt32(hex.Substring(4, 2), 16);
                return System.Drawing.Color.FromArgb(r, g, b);
            }
        }
        catch { }
        return System.Drawing.Color.White;
    }

    public static System.Drawing.Font ToFont(FontCfg f)
    {
        var style = System.Drawing.FontStyle.Regular;
        if (f.Bold) style |= System.Drawing.FontStyle.Bold;
        if (f.Underline) style |= System.Drawing.FontStyle.Underline;
        // If the named font cannot be created, Tahoma is tried with the same size and style.
        try { return new System.Drawing.Font(f.Name, f.Size, style); }
        catch { return new System.Drawing.Font("Tahoma", f.Size, style); }
    }

    /// <summary>
    /// Null counts as Left, and matching ignores case. Anything other than center or right aligns
    /// left, and vertical alignment is always middle.
    /// </summary>
    public static System.Drawing.ContentAlignment ToAlign(string align) => (align ?? "Left").ToLowerInvariant() switch
    {
        "center" => System.Drawing.ContentAlignment.MiddleCenter,
        "right" => System.Drawing.ContentAlignment.MiddleRight,
        _ => System.Drawing.ContentAlignment.MiddleLeft,
    };
}
