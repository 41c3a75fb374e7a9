/*
 * Builds MainForm from the sandbox game's skin and finds its buttons by the bounds the skin gives
 * them. Checks links, a single game start, and that a language switch re-texts the status and
 * tooltips.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using MHAutoPatchNet.Config;
using MHAutoPatchNet.Controls;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet.Tests;

/// <summary>The main window as Program builds it: from the game folder's skin, here the embedded default.</summary>
public class MainFormTests
{
    internal static Rectangle Rect(RectCfg r) => new(r.X, r.Y, r.Width, r.Height);

    /// <summary>
    /// Single throws unless exactly one ImageButton has these bounds, so calling it also asserts
    /// the button exists.
    /// </summary>
    internal static ImageButton Button(Form form, ImageButtonCfg cfg) =>
        form.Controls.OfType<ImageButton>().Single(b => b.Bounds == Rect(cfg));

    [Fact]
    public void TheMainWindowHoldsTheSkinsButtonsAndFollowsALink()
    {
        using var box = new Sandbox();
        var game = box.Game();
        var skin = ConfigLoader.LoadSkin(game);
        Ui.Run(() =>
        {
            using var form = new MainForm(game, skin);
            form.Show();

            Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
            foreach (var cfg in new[] { skin.StartButton, skin.CloseButton, skin.MinimizeButton, skin.CloneButton, skin.FixEacButton }
                         .Concat(skin.LinkButtons))
                Button(form, cfg);
            var link = skin.LinkButtons[0];
            Button(form, link).PerformClick();
            var log = Path.Combine(box.State, "explorer.log");
            Ui.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Length > 0);
            Assert.Equal(link.Url + "\n", File.ReadAllText(log));
        });
    }

    [Fact]
    public void StartRunsTheGameOnceAndALanguageSwitchRetextsTheWindow()
    {
        using var box = new Sandbox();
        var game = box.Game();
        Sandbox.InstallGame(game);
        var skin = ConfigLoader.LoadSkin(game);
        var chinese = new LanguageManager("CN");
        Ui.Run(() =>
        {
            using var form = new MainForm(game, skin);
            form.Show();
            var status = form.Controls.OfType<Label>().Single(l => l.Bounds == Rect(skin.StatusLabel));

            Button(form, skin.StartButton).PerformClick();
            Ui.WaitFor(() => new CloneService(game).IsGameRunningHere("Game.exe"));
            // A second press while the game runs must not start another process, and it shows
            // GameRunningWait in the default Thai.
            Button(form, skin.StartButton).PerformClick();
            Thread.Sleep(300);
            Assert.Single(Process.GetProcessesByName("Game"));
            Assert.Equal(new LanguageManager("TH").L("GameRunningWait"), status.Text);

            // Choosing CN re-texts the status label and the tooltips.
            form.Controls.OfType<ComboBox>().Single().SelectedItem = "CN";
            Assert.Equal(chinese.L("GameRunningWait"), status.Text);
            // The tooltips are private, so they are read from the _tips field through reflection.
            var tips = (ToolTip)typeof(MainForm).GetField("_tips", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;
            Assert.Equal(chinese.L("TipClone"), tips.GetToolTip(Button(form, skin.CloneButton)));
            Assert.Equal(chinese.L("TipFixEac"), tips.GetToolTip(Button(form, skin.FixEacButton)));
        });
    }
}
