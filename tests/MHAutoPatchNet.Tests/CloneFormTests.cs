/*
 * Drives CloneForm on the UI thread. The first test goes from the main window's clone button to
 * finished copies. The second checks refused destinations and a cancel during a blocked copy.
 */
using System.IO;
using MHAutoPatchNet.Config;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet.Tests;

public class CloneFormTests
{
    [Fact]
    public void CloneFromTheMainWindowMakesTheNextNumberedCopies()
    {
        using var box = new Sandbox();
        var game = CloneServiceTests.Layout(box);
        // An existing "Game #1" next to the game folder means the next free numbers are 2 and 3.
        // The default destination is box.Root.
        Directory.CreateDirectory(Path.Combine(box.Root, "Game #1"));
        var skin = ConfigLoader.LoadSkin(game);
        var thai = new LanguageManager("TH");

        Ui.Run(() =>
        {
            using var main = new MainForm(game, skin);
            main.Show();
            var started = false;
            // The callback returns false until the form shows Ready. It then sets two copies,
            // checks the plan text and presses Start, and returns false again. It returns true
            // only once the done text naming both copies appears.
            Ui.Modal(f => f is CloneForm, MainFormTests.Button(main, skin.CloneButton).PerformClick, form =>
            {
                if (started) return Ui.Texts(form).Contains(thai.Lf("CloneDone", "Game #2, Game #3"));
                if (!Ui.Texts(form).Contains(thai.L("CloneReady"))) return false;
                Ui.All(form).OfType<NumericUpDown>().Single().Value = 2;
                Assert.Contains(thai.Lf("CloneWillCreate", "Game #2, Game #3"), Ui.Texts(form));
                Assert.Contains(thai.Lf("CloneExisting", "Game #1"), Ui.Texts(form));
                Ui.Find<Button>(form, thai.L("CloneStart")).PerformClick();
                return !(started = true);
            });
        });

        foreach (var copy in new[] { "Game #2", "Game #3" })
        {
            var dir = Path.Combine(box.Root, copy);
            Assert.Equal(File.ReadAllBytes(Path.Combine(game, "data", "data.pak")), File.ReadAllBytes(Path.Combine(dir, "data", "data.pak")));
            Assert.True(File.Exists(Path.Combine(dir, "data", "Log", "kept.txt")));
            // Log and ScreenShot come back as empty folders, while data/Log keeps its file.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dir, "Log")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dir, "ScreenShot")));
            Assert.True(Directory.Exists(Path.Combine(dir, "empty")));
            // Support files, patches, the batch file and leftover .old, .new and .partial files
            // must not be copied.
            foreach (var left in new[] { "support", "patches", "Clone Game.bat", "data/x.old", "data/y.new", "data/z.partial" })
                Assert.False(File.Exists(Path.Combine(dir, left)) || Directory.Exists(Path.Combine(dir, left)), left);
        }
    }

    [Fact]
    public void TheGameFolderIsRefusedAndACancelledCopyLeavesNoPartial()
    {
        using var box = new Sandbox();
        var game = box.Game();
        // A pipe nobody writes to holds the copy until the test lets it go.
        var pipe = Path.Combine(game, "data", "pipe");
        // Reading this named pipe blocks until a writer opens and closes it. This keeps the copy
        // going long enough to cancel it.
        Sandbox.Run("mkfifo", $"\"{pipe}\"");
        var english = new LanguageManager("EN");
        var copies = Path.Combine(box.Root, "copies");

        Ui.Run(() =>
        {
            using var form = new CloneForm(new CloneService(game), english);
            form.Show();
            Ui.WaitFor(() => Ui.Texts(form).Contains(english.L("CloneReady")));
            // The NumericUpDown has a TextBox of its own inside it, so only the destination box is
            // picked.
            var folder = Ui.All(form).OfType<TextBox>().Single(t => t.Parent is not UpDownBase);
            var start = Ui.Find<Button>(form, english.L("CloneStart"));

            // A folder inside the game folder is refused even though it doesn't exist yet.
            folder.Text = Path.Combine(game, "copies");
            Assert.Contains(english.L("CloneBadDest"), Ui.Texts(form));
            Assert.False(start.Enabled);
            folder.Text = " ";
            Assert.Contains(english.L("CloneNoDest"), Ui.Texts(form));
            folder.Text = copies;
            Assert.True(start.Enabled);

            start.PerformClick();
            // Copying into "Game #1.partial" shows the run has started and is stuck on the pipe.
            Ui.WaitFor(() => Directory.Exists(Path.Combine(copies, "Game #1.partial")));
            // The second press opens the confirm box, which is answered Yes.
            Ui.Modal(f => f.GetType().Name == "MessageBoxForm", start.PerformClick, box =>
            {
                box.DialogResult = DialogResult.Yes;
                return true;
            });
            Assert.Contains(english.L("CloneCancelling"), Ui.Texts(form));
            // Opening and closing the pipe for writing gives the reader end-of-file. The copy can
            // then move on and notice the cancel.
            using (new FileStream(pipe, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) { }
            Ui.WaitFor(() => Ui.Texts(form).Contains(english.L("CloneCancelled")));
        });

        // The cancelled copy leaves nothing behind, not even its partial folder.
        Assert.Empty(Directory.GetFileSystemEntries(copies));
    }
}
