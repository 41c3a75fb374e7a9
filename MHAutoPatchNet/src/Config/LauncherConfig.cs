/*
 * Plain classes that System.Text.Json fills from skin.json, describing where each launcher control
 * sits, which images it uses and how its text is drawn. Properties left out of the JSON keep their
 * initializers, so nested objects start non-null and strings start empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MHAutoPatchNet.Config;

public class RectCfg
{
    /// <summary>
    /// This is the base for every placed control, and all four values are 0 when skin.json omits
    /// them.
    /// </summary>
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}

public class FontCfg
{
    /// <summary>
    /// These defaults apply when skin.json omits a field, and ConfigLoader.ToFont reads Name, Size,
    /// Bold and Underline.
    /// </summary>
    public string Name { get; set; } = "Tahoma";
    public float Size { get; set; } = 9f;
    public bool Bold { get; set; }
    public bool Underline { get; set; }
    public string Color { get; set; } = "#FFFFFF"; // #RRGGBB
    public string Align { get; set; } = "Left";    // Left/Center/Right
}

public class LabelCfg : RectCfg
{
    public FontCfg Font { get; set; } = new();
}

public class ComboBoxCfg : RectCfg
{
    /// <summary>해상도가 적힌 목록</summary>
    public List<string>? Resolutions { get; set; }
    public FontCfg Font { get; set; } = new();
}

public class ImageSet
{
    /// <summary>
    /// ParseSkin prefixes each non-blank state image with SkinFolder and leaves blank ones as "".
    /// </summary>
    public string Normal { get; set; } = "";
    public string Hover { get; set; } = "";
    public string Down { get; set; } = "";
    public string Disabled { get; set; } = "";
}

public class ImageButtonCfg : RectCfg
{
    /// <summary>
    /// This optional second image set is rewritten by ParseSkin and listed by SkinFiles only for
    /// StartButton.
    /// </summary>
    public ImageSet? MtnImages { get; set; }
    public ImageSet Images { get; set; } = new();

    /// <summary>스킨에는 링크 이름만 넣는다. 주소는 BuiltInSettings.Links에서 나온다.</summary>
    public string Link { get; set; } = "";

    /// <summary>Link 이름에 해당하는 실제 주소 — BuiltInSettings.Links에서 채워진다.</summary>
    [JsonIgnore]
    public string Url { get; set; } = "";
}

public class CheckBoxCfg : RectCfg
{
    /// <summary>
    /// ParseSkin rewrites both names under SkinFolder.
    /// </summary>
    public string ImageChecked { get; set; } = "";
    public string ImageUnchecked { get; set; } = "";
}

public class ProgressImagesCfg
{
    /// <summary>
    /// The four image names match the four ProgressStage members.
    /// </summary>
    public string Empty { get; set; } = "";
    public string Download { get; set; } = "";
    public string Extract { get; set; } = "";
    public string Complete { get; set; } = "";
}

/// <summary>
/// 장치의 모습(skin.json) — 그림에 무엇이 어디에 놓이고 어떤 글꼴·색으로 그려지는지.
/// ConfigLoader.ParseSkin이 파일 이름을 image/Autopatch 기준 경로로 바꾸고
/// 링크 버튼에 BuiltInSettings.Links의 URL을 채운다.
/// </summary>
public class LauncherConfig
{
    public Dictionary<string, string> LanguageFilePaths { get; set; } = new();  // 언어 이름 → 언어 파일 경로
    public string BackgroundImagePath { get; set; } = "";
    /// <summary>
    /// ParseSkin leaves this value exactly as written in the JSON.
    /// </summary>
    public string BackgroundTransparencyKey { get; set; } = "";  // #RRGGBB

    /// <summary>
    /// Combo boxes, rectangles and labels hold no file names, so ParseSkin leaves them as
    /// deserialized.
    /// </summary>
    public ComboBoxCfg LanguageComboBox { get; set; } = new();
    public ComboBoxCfg ResolutionComboBox { get; set; } = new();

    public ImageButtonCfg StartButton { get; set; } = new();
    public ImageButtonCfg CloseButton { get; set; } = new();
    public ImageButtonCfg MinimizeButton { get; set; } = new();
    /// <summary>
    /// Each entry gets its Url from its Link name during ParseSkin.
    /// </summary>
    public List<ImageButtonCfg> LinkButtons { get; set; } = new();
    public ImageButtonCfg ReloadButton { get; set; } = new();
    public ImageButtonCfg CloneButton { get; set; } = new();
    public ImageButtonCfg FixEacButton { get; set; } = new();

    public RectCfg ProgressBarBox { get; set; } = new();        // x, y, width, height
    public ProgressImagesCfg ProgressBarImages { get; set; } = new(); // empty, download, extract, complete

    public LabelCfg StatusLabel { get; set; } = new();
    public LabelCfg VersionLabel { get; set; } = new();
    public LabelCfg PatchStatusLabel { get; set; } = new();
    public LabelCfg PatcherVersionLabel { get; set; } = new();

    public CheckBoxCfg SkipCheckCheckBox { get; set; } = new();
}
