/*
 * Tests FixEacService and its window against the sandbox's fake setup, service, shutdown and
 * report server. The cases are: a fix, a held service that needs a restart, other game folders
 * left alone, setup failures, and the report upload.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using MHAutoPatchNet.Config;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet.Tests;

public class FixEacTests
{
    private static readonly LanguageManager English = new("EN");

    /// <summary>
    /// Records each step number reported. A lock is used because reports may come from other
    /// threads.
    /// </summary>
    private sealed class Steps : IProgress<int>
    {
        public readonly List<int> Seen = new();
        public void Report(int step) { lock (Seen) Seen.Add(step); }
    }

    [Fact]
    public void FixEacFromTheMainWindowRestartsWhenWindowsStillHoldsEac()
    {
        using var box = new Sandbox();
        var game = box.Game();
        var running = box.StartGame(game);
        // The sandbox's service state file says RUNNING, so the fix must report the service as
        // still held.
        File.WriteAllText(Path.Combine(box.State, "EasyAntiCheat.service"), "RUNNING");
        var skin = ConfigLoader.LoadSkin(game);
        var thai = new LanguageManager("TH");

        Ui.Run(() =>
        {
            using var main = new MainForm(game, skin);
            main.Show();
            string? resultText = null;
            var started = false;
            // The callback presses Start once and returns false until the form has a ResultText,
            // then checks the outcome and asks for a restart.
            Ui.Modal(f => f is FixEacForm, MainFormTests.Button(main, skin.FixEacButton).PerformClick, dialog =>
            {
                var form = (FixEacForm)dialog;
                if (!started)
                {
                    started = true;
                    Ui.Find<Button>(form, thai.L("FixEacStart")).PerformClick();
                }
                if ((resultText = form.ResultText) == null) return false;

                // The game running from this folder was closed before the setup ran.
                Assert.True(running.HasExited);
                Assert.Contains(thai.L("FixEacStillHeld"), Ui.Texts(form));
                // The setup was run twice, first to uninstall and then to install the product.
                Assert.Equal("uninstall test-product\ninstall test-product\n", box.Log("setup.log"));
                Ui.Find<Button>(form, thai.L("FixEacRestartNow")).PerformClick();
                Assert.Contains(thai.L("FixEacRestarting"), Ui.Texts(form));
                // The restart runs shutdown with "/r /t 5" at the start of its arguments.
                Assert.StartsWith("/r /t 5", box.Log("shutdown.log"));
                return true;
            });

            // The result text is carried back to a label on the main window.
            Assert.Equal(thai.L("FixEacStatusRestart"), resultText);
            Assert.Contains(main.Controls.OfType<Label>(), l => l.Text == resultText);
        });
    }

    [Fact]
    public async Task AReinstalledEacIsFixedAndTheReportHoldsItsLogs()
    {
        using var box = new Sandbox();
        var game = box.Game();

        var result = await new FixEacService(game, English).RunAsync(false, new Steps());

        // The default sandbox fixes cleanly with no restart. The report zip is written into the
        // game folder and holds the loader log and report.txt.
        Assert.Equal(FixEacOutcome.Fixed, result.Outcome);
        Assert.Equal("STOPPED", result.Kind);
        Assert.False(result.Restart);
        Assert.Equal(Path.Combine(game, "EAC_Report.zip"), result.ReportPath);
        using var zip = ZipFile.OpenRead(result.ReportPath);
        Assert.Equal("EAC loader log", new StreamReader(zip.GetEntry("EasyAntiCheat/Logs/loader.log")!.Open()).ReadToEnd());
        Assert.NotNull(zip.GetEntry("report.txt"));
    }

    [Fact]
    public async Task AGameFromAnotherFolderLeavesEacAlone()
    {
        using var box = new Sandbox();
        var game = box.Game();
        var ours = box.StartGame(game);
        var other = box.StartGame(box.Game("Game #2"));
        var steps = new Steps();

        var result = await new FixEacService(game, English).RunAsync(false, steps);

        // A game running from another folder stops the run after steps 1 and 2. Only this folder's
        // game is closed, and the setup never runs.
        Assert.Equal(FixEacOutcome.OthersOpen, result.Outcome);
        Assert.Equal(1, result.OtherWindows);
        Assert.Equal([1, 2], steps.Seen);
        Assert.True(ours.HasExited);
        Assert.False(other.HasExited);
        Assert.False(File.Exists(Path.Combine(box.State, "setup.log")));
        // The report is still written when the run stops early.
        Assert.True(File.Exists(result.ReportPath));
    }

    [Fact]
    public async Task SetupProblemsEndInTheirOwnOutcomes()
    {
        using var box = new Sandbox();
        var game = box.Game();
        var setup = Path.Combine(game, "EasyAntiCheat", "EasyAntiCheat_Setup.exe");
        var fix = new FixEacService(game, English);

        // Install fails: its exit code, and a restart.
        File.WriteAllText(Path.Combine(game, "EasyAntiCheat", "Settings.json"), "{ \"ProductId\": \"another-product\" }");
        var failed = await fix.RunAsync(false, new Steps());
        Assert.Equal(FixEacOutcome.NeedsRestart, failed.Outcome);
        Assert.Equal(2, failed.VerifyExit);
        Assert.True(failed.Restart);

        // The setup cannot start: nothing changes.
        Sandbox.Run("chmod", $"-x \"{setup}\"");
        var cannotStart = await fix.RunAsync(false, new Steps());
        Assert.NotNull(cannotStart.SetupError);
        Assert.True(cannotStart.Restart);
        Assert.NotEqual(FixEacOutcome.Other, cannotStart.Outcome);

        // No setup at all: the run stops with FixEacNoSetup.
        File.Delete(setup);
        // With no setup file at all, RunAsync throws with the FixEacNoSetup message naming its
        // path.
        var missing = await Assert.ThrowsAsync<FileNotFoundException>(() => fix.RunAsync(false, new Steps()));
        Assert.Equal(English.Lf("FixEacNoSetup", setup), missing.Message);
    }

    [Fact]
    public async Task TheReportIsSentToTheReportAddress()
    {
        using var box = new Sandbox();
        var result = await new FixEacService(box.Game(), English).RunAsync(false, new Steps());
        var port = FreePort();
        var previous = BuiltInSettings.ReportUrl;
        // ReportUrl is static, so it is pointed at a local listener and restored in the finally
        // block for the other tests.
        BuiltInSettings.ReportUrl = $"http://127.0.0.1:{port}/reports/";
        try
        {
            Assert.True(FixEacService.SendsReports);
            using (var listener = new HttpListener { Prefixes = { BuiltInSettings.ReportUrl } })
            {
                listener.Start();
                var received = new MemoryStream();
                var receiving = listener.GetContextAsync().ContinueWith(t =>
                {
                    t.Result.Request.InputStream.CopyTo(received);
                    t.Result.Response.Close();
                });
                // A null result means the upload worked. The listener must have received the zip's
                // exact bytes.
                Assert.Null(await new FixEacService(box.Root, English).SendReportAsync(result));
                await receiving;
                Assert.Equal(File.ReadAllBytes(result.ReportPath), received.ToArray());
            }
            // Nothing listens there any more.
            Assert.NotNull(await new FixEacService(box.Root, English).SendReportAsync(result));
        }
        finally { BuiltInSettings.ReportUrl = previous; }
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port, which is read and released for the
    /// HttpListener to use.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
