using System.Collections.Generic;
using System.Configuration;

namespace MHAutoPatchNet.Config;

/// <summary>
/// Values built into the launcher rather than read from skin.json.
/// </summary>
public static class BuiltInSettings
{
    /// <summary>
    /// Link name (ImageButtonCfg.Link) → address; ParseSkin fills each link button's Url from it.
    /// </summary>
    public static readonly Dictionary<string, string> Links = new()
    {
        ["Website"] = "https://example.com/",
        ["Discord"] = "https://example.com/discord",
    };

    /// <summary>The game's program in the game folder.</summary>
    public const string GameExe = "Game.exe";

    /// <summary>
    /// Where Fix EAC sends EAC_Report.zip, from the program's config (appSettings ReportUrl). Empty
    /// means the report is only saved in the game folder.
    /// </summary>
    public static string ReportUrl { get; set; } = ConfigurationManager.AppSettings["ReportUrl"] ?? "";
}
