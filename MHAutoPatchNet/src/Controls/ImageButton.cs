/*
 * A WinForms button that paints one of four skin pictures, chosen by whether it is enabled,
 * pressed or under the mouse. The constructor loads the pictures once and places the button from
 * the config. Mouse and enable events update two flags and call Invalidate, so OnPaint redraws
 * with the matching picture. Dispose releases the pictures.
 */
using System.IO;
using System.Windows.Forms;
using MHAutoPatchNet.Config;

namespace MHAutoPatchNet.Controls;

/// <summary>
/// A button drawn from the skin's pictures: Normal, Hover, Down and Disabled, files relative to
/// the game folder. A missing file draws nothing, so the background shows through.
/// </summary>
public class ImageButton : Button
{
    private readonly Image? _normal, _hover, _down, _disabled;
    private bool _over, _pressed;

    public ImageButton(ImageButtonCfg cfg, string gameDir)
    {
        _normal = Load(gameDir, cfg.Images.Normal);
        _hover = Load(gameDir, cfg.Images.Hover);
        _down = Load(gameDir, cfg.Images.Down);
        _disabled = Load(gameDir, cfg.Images.Disabled);
        Bounds = new Rectangle(cfg.X, cfg.Y, cfg.Width, cfg.Height);
        // UserPaint hands all drawing to OnPaint. SupportsTransparentBackColor must be set before
        // BackColor is made Transparent, which WinForms otherwise rejects.
        SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint
               | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        BackColor = Color.Transparent;
        Cursor = Cursors.Hand;
        TabStop = false;
    }

    private static Image? Load(string gameDir, string file)
    {
        var path = Path.Combine(gameDir, file);
        // An empty name or absent file gives null. Image.FromFile keeps the file locked until the
        // image is disposed.
        return file.Length > 0 && File.Exists(path) ? Image.FromFile(path) : null;
    }

    protected override void OnMouseEnter(EventArgs e) { _over = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _over = false; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // Only the left button shows the Down picture; a right press clears the flag.
        _pressed = e.Button == MouseButtons.Left;
        Invalidate();
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        _pressed = false;
        Invalidate();
        base.OnMouseUp(e);
    }

    protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Only the picture is drawn: no border, face or focus rectangle.
        var image = !Enabled ? _disabled : _pressed ? _down : _over ? _hover : _normal;
        // Disabled wins over pressed, which wins over hover; a pressed button under the mouse
        // shows Down.
        if (image != null) e.Graphics.DrawImage(image, ClientRectangle);
    }

    protected override void Dispose(bool disposing)
    {
        // Images are released only on an explicit Dispose, not from the finalizer.
        if (disposing)
        {
            _normal?.Dispose();
            _hover?.Dispose();
            _down?.Dispose();
            _disabled?.Dispose();
        }
        base.Dispose(disposing);
    }
}
