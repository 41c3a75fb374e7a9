/*
 * Builds the launcher window from the skin and game folder, with one button, label or combo box
 * for each skin entry. Button clicks start the game, open the clone or Fix EAC dialog, open links,
 * or close and minimize the window. When the combo box selection changes, the current
 * LanguageManager is replaced and Retext reapplies the tooltips and status from it. ShowStatus
 * sets status text by key, so it follows later language switches. Raw text is set with _statusKey
 * cleared, so a switch leaves it alone.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using MHAutoPatchNet.Config;
using MHAutoPatchNet.Controls;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet;

/// <summary>
/// The launcher's main window: borderless, drawn by the skin's background, with the skin's buttons,
/// labels and language list at their rectangles. Pressing anywhere on the background drags it.
/// </summary>
public class MainForm : Form
{
    /// <summary>
    /// A left press on the caption, which is how Windows moves a window without a title bar.
    /// </summary>
    private const int WmNcLButtonDown = 0xA1;
    /// <summary>
    /// The hit-test value sent as wParam with WmNcLButtonDown, so the press is handled as if it
    /// landed on the caption.
    /// </summary>
    private const int HtCaption = 2;

    private readonly string _gameDir;
    private readonly LauncherConfig _skin;
    private readonly CloneService _clone;
    private readonly ImageButton _cloneButton;
    private readonly ImageButton _fixEacButton;
    private readonly Label _status;
    private readonly ToolTip _tips = new();
    /// <summary>
    /// Replaced rather than changed on each language switch; every text lookup goes through
    /// whichever instance is current.
    /// </summary>
    private LanguageManager _lang;
    /// <summary>
    /// The key of the text the status label shows, so a language switch re-texts it; null when the
    /// text has no key.
    /// </summary>
    private string? _statusKey;

    public MainForm(string gameDir, LauncherConfig skin)
    {
        _gameDir = gameDir;
        _skin = skin;
        _clone = new CloneService(gameDir);
        // The first language the skin lists is the one the launcher starts in.
        _lang = Language(skin.LanguageFilePaths.Keys.FirstOrDefault() ?? "EN");

        Text = "MHAutoPatch";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        var background = Path.Combine(gameDir, skin.BackgroundImagePath);
        // Without an existing background image the window keeps its default size and no
        // background.
        if (skin.BackgroundImagePath.Length > 0 && File.Exists(background))
        {
            BackgroundImage = Image.FromFile(background);
            ClientSize = BackgroundImage.Size;
        }
        if (!string.IsNullOrWhiteSpace(skin.BackgroundTransparencyKey))
            TransparencyKey = ConfigLoader.ParseColor(skin.BackgroundTransparencyKey);
        MouseDown += (_, e) =>
        {
            if (e.Button != MouseButtons.Left) return;
            // Ends the mouse capture that the press gave this form, so the faked caption press can
            // start Windows' own window move.
            NativeMethods.ReleaseCapture();
            NativeMethods.SendMessage(Handle, WmNcLButtonDown, HtCaption, 0);
        };

        AddButton(skin.StartButton, StartGame);
        AddButton(skin.CloseButton, Close);
        AddButton(skin.MinimizeButton, () => WindowState = FormWindowState.Minimized);
        // The clone and Fix EAC buttons are kept in fields because Retext sets their tooltips.
        _cloneButton = AddButton(skin.CloneButton, OpenClone);
        _fixEacButton = AddButton(skin.FixEacButton, OpenFixEac);
        foreach (var link in skin.LinkButtons)
            AddButton(link, () => LauncherDialog.OpenWithExplorer(link.Url));

        // Starts empty with no key, so Retext leaves it blank until ShowStatus sets one.
        _status = AddLabel(skin.StatusLabel, "");
        AddLabel(skin.PatcherVersionLabel, "v" + typeof(MainForm).Assembly.GetName().Version!.ToString(3));

        var languages = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Bounds = Rect(skin.LanguageComboBox),
            Font = ConfigLoader.ToFont(skin.LanguageComboBox.Font),
        };
        languages.Items.AddRange(skin.LanguageFilePaths.Keys.ToArray<object>());
        // Set before the handler is attached, so this first selection does not reload the language
        // the constructor already loaded from the same first key.
        if (languages.Items.Count > 0) languages.SelectedIndex = 0;
        languages.SelectedIndexChanged += (_, _) =>
        {
            // Each switch reads the language file from disk again.
            _lang = Language((string)languages.SelectedItem!);
            Retext();
        };
        Controls.Add(languages);
        Retext();
    }

    /// <summary>
    /// A code missing from the skin's map, or mapped to an empty path, gets an empty file path and
    /// so uses only the built-in texts.
    /// </summary>
    private LanguageManager Language(string code) =>
        new(code, _skin.LanguageFilePaths.TryGetValue(code, out var file) && file.Length > 0
            ? Path.Combine(_gameDir, file)
            : "");

    private static Rectangle Rect(RectCfg r) => new(r.X, r.Y, r.Width, r.Height);

    private ImageButton AddButton(ImageButtonCfg cfg, Action click)
    {
        var button = new ImageButton(cfg, _gameDir);
        button.Click += (_, _) => click();
        Controls.Add(button);
        return button;
    }

    private Label AddLabel(LabelCfg cfg, string text)
    {
        var label = new Label
        {
            Text = text,
            Bounds = Rect(cfg),
            Font = ConfigLoader.ToFont(cfg.Font),
            ForeColor = ConfigLoader.ParseColor(cfg.Font.Color),
            TextAlign = ConfigLoader.ToAlign(cfg.Font.Align),
            BackColor = Color.Transparent,
        };
        Controls.Add(label);
        return label;
    }

    /// <summary>Puts every text shown in the current language.</summary>
    private void Retext()
    {
        _tips.SetToolTip(_cloneButton, _lang.L("TipClone"));
        _tips.SetToolTip(_fixEacButton, _lang.L("TipFixEac"));
        // Only key-based status text is translated again; raw messages such as errors stay as they
        // were.
        if (_statusKey != null) _status.Text = _lang.L(_statusKey);
    }

    private void ShowStatus(string key)
    {
        _statusKey = key;
        _status.Text = _lang.L(key);
    }

    /// <summary>Starts the game from the game folder, unless it already runs from there.</summary>
    private void StartGame()
    {
        // When the clone service reports the game already running here, only a wait message is
        // shown.
        if (_clone.IsGameRunningHere(BuiltInSettings.GameExe))
        {
            ShowStatus("GameRunningWait");
            return;
        }
        try
        {
            // Runs the exe directly with the game folder as working directory; the Process handle
            // is disposed at once because the launcher does not follow the game.
            Process.Start(new ProcessStartInfo(Path.Combine(_gameDir, BuiltInSettings.GameExe))
            {
                WorkingDirectory = _gameDir,
                UseShellExecute = false,
            })?.Dispose();
        }
        catch (Win32Exception ex)
        {
            // Clears the key so a later language switch does not overwrite the error message.
            _statusKey = null;
            _status.Text = ex.Message;
        }
    }

    private void OpenClone()
    {
        using var form = new CloneForm(_clone, _lang);
        form.ShowDialog(this);
    }

    private void OpenFixEac()
    {
        using var form = new FixEacForm(new FixEacService(_gameDir, _lang), _lang);
        form.ShowDialog(this);
        // A null result leaves the status as it was.
        if (form.ResultText == null) return;
        _statusKey = null;
        _status.Text = form.ResultText;
    }
}
