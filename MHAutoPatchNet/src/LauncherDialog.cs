using System.Runtime.InteropServices;
using System.Windows.Forms;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet;

/// <summary>
/// Shared styling and layout for the launcher's dialog windows, so they match the main window
/// instead of falling back to the WinForms default.
/// </summary>
public abstract class LauncherDialog : Form
{
    /// <summary>
    /// The shared palette. StepMarker draws with these too.
    /// </summary>
    internal static readonly Color BodyColor = Color.FromArgb(28, 18, 18);
    internal static readonly Color FieldColor = Color.FromArgb(46, 31, 31);
    internal static readonly Color TextColor = Color.FromArgb(255, 248, 220);
    internal static readonly Color MutedColor = Color.FromArgb(186, 166, 146);
    internal static readonly Color GoldColor = Color.FromArgb(196, 160, 80);
    internal static readonly Color ErrorColor = Color.FromArgb(255, 120, 110);
    internal static readonly Color LineColor = Color.FromArgb(78, 56, 44);

    private readonly LanguageManager _lang;

    protected LauncherDialog(LanguageManager lang)
    {
        _lang = lang;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        // GrowAndShrink sizes the window to its content, so no dialog sets a size by hand.
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BackColor = BodyColor;
        ForeColor = TextColor;
        Font = UiFont(9.0f);
        // 460 logical units, which is 690 px at 144 DPI. Wrap, NewRoot and the step rows all lay
        // out to this width.
        ContentWidth = LogicalToDeviceUnits(460);
    }

    /// <summary>The inner width every dialog lays its text out in.</summary>
    protected int ContentWidth { get; }

    /// <summary>
    /// Scales logical units by the screen's DPI over 96, as the framework's own does (which Mono
    /// lacks).
    /// </summary>
    protected new int LogicalToDeviceUnits(int value) => (int)Math.Round(value * ScreenDpi / 96.0);

    private static readonly float ScreenDpi = ReadScreenDpi();

    private static float ReadScreenDpi()
    {
        using var screen = Graphics.FromHwnd(IntPtr.Zero);
        return screen.DpiX;
    }

    protected string L(string key) => _lang.L(key);
    protected string Lf(string key, params object?[] args) => _lang.Lf(key, args);
    protected Font UiFont(float size, FontStyle style = FontStyle.Regular) => _lang.UiFont(size, style);

    protected TableLayoutPanel NewRoot()
    {
        var root = new TableLayoutPanel
        {
            ColumnCount = 1,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(LogicalToDeviceUnits(18), LogicalToDeviceUnits(14),
                LogicalToDeviceUnits(18), LogicalToDeviceUnits(14)),
        };
        // An absolute column at ContentWidth matches Wrap's MaximumSize, so wrapped labels and the
        // column agree.
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ContentWidth));
        return root;
    }

    protected void Add(TableLayoutPanel root, Control c, int top, int left = 0)
    {
        // Only top is scaled; left is used as given in device units.
        c.Margin = new Padding(left, LogicalToDeviceUnits(top), 0, 0);
        root.Controls.Add(c);
    }

    /// <summary>A label that wraps inside the content width instead of running off the edge.</summary>
    protected Label Wrap(string text, Color color) => new()
    {
        Text = text,
        AutoSize = true,
        MaximumSize = new Size(ContentWidth, 0),
        ForeColor = color,
    };

    /// <summary>A label that never wraps, regardless of how wide its row is.</summary>
    protected static Label Plain(string text, Color color) => new()
    {
        Text = text,
        AutoSize = true,
        ForeColor = color,
    };

    /// <summary>
    /// No MaximumSize, so a header never wraps.
    /// </summary>
    protected Label Header(string text) => new()
    {
        Text = text,
        AutoSize = true,
        ForeColor = GoldColor,
        Font = UiFont(9.0f, FontStyle.Bold),
    };

    /// <summary>
    /// Lays controls out side by side as a row, each in its own auto-sized column.
    /// </summary>
    protected static TableLayoutPanel Row(int gap, params Control[] controls)
    {
        var row = new TableLayoutPanel
        {
            ColumnCount = controls.Length,
            RowCount = 1,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
        };
        for (var i = 0; i < controls.Length; i++)
        {
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // Anchoring only Left centres each control vertically in its row cell, which lines a
            // small marker up with taller text.
            controls[i].Anchor = AnchorStyles.Left;
            // The gap goes only between controls, never after the last.
            controls[i].Margin = new Padding(0, 0, i < controls.Length - 1 ? gap : 0, 0);
            row.Controls.Add(controls[i], i, 0);
        }
        return row;
    }

    /// <summary>
    /// The first button passed ends up rightmost.
    /// </summary>
    protected FlowLayoutPanel ButtonBar(params Button[] rightToLeft)
    {
        var bar = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Anchor = AnchorStyles.Right,
            Margin = new Padding(0, LogicalToDeviceUnits(16), 0, 0),
        };
        bar.Controls.AddRange(rightToLeft);
        return bar;
    }

    /// <summary>
    /// Styled to match the main window. Padded so the label cannot reach the edge.
    /// </summary>
    protected Button MakeButton(string text, bool primary)
    {
        var button = new Button
        {
            Text = text,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            MinimumSize = new Size(LogicalToDeviceUnits(96), LogicalToDeviceUnits(30)),
            Padding = new Padding(LogicalToDeviceUnits(10), 0, LogicalToDeviceUnits(10), 0),
        };
        // UseVisualStyleBackColor must be false, or BackColor and the FlatAppearance colours do
        // not show.
        button.FlatStyle = FlatStyle.Flat;
        button.UseVisualStyleBackColor = false;
        button.ForeColor = TextColor;
        button.Cursor = Cursors.Hand;
        SetPrimary(button, primary);
        return button;
    }

    /// <summary>The gold-edged primary button takes the accent treatment, anything else the
    /// neutral one.</summary>
    protected static void SetPrimary(Button b, bool primary)
    {
        b.BackColor = primary ? Color.FromArgb(122, 20, 20) : Color.FromArgb(58, 38, 38);
        b.FlatAppearance.BorderColor = primary ? GoldColor : LineColor;
        b.FlatAppearance.MouseOverBackColor = primary ? Color.FromArgb(150, 28, 28) : Color.FromArgb(76, 50, 50);
        b.FlatAppearance.MouseDownBackColor = primary ? Color.FromArgb(96, 16, 16) : Color.FromArgb(46, 30, 30);
    }

    /// <summary>
    /// Reveals a file in Explorer with nothing else selected. A failure is ignored so it cannot
    /// take a dialog down with it.
    /// </summary>
    protected static void OpenInExplorer(string path)
    {
        try
        {
            // /select opens the folder with the file highlighted. The quotes keep paths with
            // spaces intact.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"/select,\"{path}\"")
            {
                UseShellExecute = true,
            });
        }
        catch
        {
            // A failed reveal loses nothing.
        }
    }

    /// <summary>
    /// Opens a folder, or an address in the default browser, through Explorer. An empty target, or
    /// one that fails to open, loses nothing.
    /// </summary>
    internal static void OpenWithExplorer(string target)
    {
        if (target.Length == 0) return;
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"\"{target}\"")
            {
                UseShellExecute = true,
            })?.Dispose();
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        // DWM attributes need a live handle. Setting them here also reapplies them if the handle
        // is recreated.
        base.OnHandleCreated(e);
        SetDwm(DwmUseImmersiveDarkMode, 1);
        // ToWin32 produces the COLORREF layout that DWM expects.
        SetDwm(DwmWindowBorderColor, ColorTranslator.ToWin32(LineColor));
        SetDwm(DwmWindowCaptionColor, ColorTranslator.ToWin32(BodyColor));
        SetDwm(DwmWindowTextColor, ColorTranslator.ToWin32(TextColor));
    }

    private void SetDwm(int attribute, int value)
        => DwmSetWindowAttribute(Handle, attribute, ref value, 4);

    private const int DwmUseImmersiveDarkMode = 20;
    private const int DwmWindowBorderColor = 34;
    private const int DwmWindowCaptionColor = 35;
    private const int DwmWindowTextColor = 36;

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);
}
