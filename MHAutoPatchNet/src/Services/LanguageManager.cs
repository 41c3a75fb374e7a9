using System.IO;
using System.Text.Json;
using MHAutoPatchNet.Config;

namespace MHAutoPatchNet.Services;

/// <summary>
/// The launcher's texts in one of BuiltInText's languages (TH, EN, CN). A language file, a JSON
/// object of key → text, overrides the built-in texts key by key; a blank path or a missing file
/// leaves the built-in texts alone.
/// </summary>
public sealed class LanguageManager
{
    private readonly string _language;
    private readonly Dictionary<string, string> _texts = new();

    public LanguageManager(string language, string filePath = "")
    {
        _language = language;
        if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            _texts = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? _texts;
    }

    public string L(string key) => _texts.TryGetValue(key, out var text) ? text : BuiltInText.Get(key, _language);

    public string Lf(string key, params object?[] args) => string.Format(L(key), args);

    /// <summary>The dialogs' font, in the skin's default face.</summary>
    public Font UiFont(float size, FontStyle style = FontStyle.Regular) => new(new FontCfg().Name, size, style);
}
