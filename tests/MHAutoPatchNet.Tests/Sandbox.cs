using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MHAutoPatchNet.Tests;

/// <summary>
/// A temporary folder for one test: stand-in game folders, the stand-ins' state (the stand-ins
/// from stubs/ are first on PATH) and the stand-in games it started, all gone when disposed.
/// </summary>
internal sealed class Sandbox : IDisposable
{
    public static readonly string Stubs = FindStubs(AppDomain.CurrentDomain.BaseDirectory);
    private static string? _gameExe;

    public string Root { get; } = Path.Combine(Path.GetTempPath(), "mhautopatch-test-" + Guid.NewGuid().ToString("N"));
    public string State => Path.Combine(Root, "state");

    public Sandbox()
    {
        Directory.CreateDirectory(State);
        Environment.SetEnvironmentVariable("MHAUTOPATCH_STUB_STATE", State);
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        if (!path.StartsWith(Stubs)) Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + path);
    }

    private static string FindStubs(string dir) =>
        Directory.Exists(Path.Combine(dir, "stubs")) ? Path.Combine(dir, "stubs") : FindStubs(Path.GetDirectoryName(dir.TrimEnd('/'))!);

    /// <summary>A stand-in game folder: EAC's setup, Settings.json and log, a Log folder and data.</summary>
    public string Game(string name = "Game")
    {
        var game = Path.Combine(Root, name);
        Directory.CreateDirectory(Path.Combine(game, "EasyAntiCheat", "Logs"));
        Directory.CreateDirectory(Path.Combine(game, "Log"));
        Directory.CreateDirectory(Path.Combine(game, "data"));
        File.Copy(Path.Combine(Stubs, "EasyAntiCheat_Setup.exe"), Path.Combine(game, "EasyAntiCheat", "EasyAntiCheat_Setup.exe"));
        File.WriteAllText(Path.Combine(game, "EasyAntiCheat", "Settings.json"), "{ \"productid\": \"test-product\" }");
        File.WriteAllText(Path.Combine(game, "EasyAntiCheat", "Logs", "loader.log"), "EAC loader log");
        File.WriteAllText(Path.Combine(game, "Log", "game.log"), "game log");
        File.WriteAllBytes(Path.Combine(game, "data", "data.pak"), Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray());
        return game;
    }

    /// <summary>Puts the stand-in game (stubs/game.c) in the folder as Game.exe.</summary>
    public static void InstallGame(string folder)
    {
        if (_gameExe == null)
        {
            _gameExe = Path.Combine(Path.GetTempPath(), "mhautopatch-test-game-" + Guid.NewGuid().ToString("N"));
            Run("gcc", $"-o \"{_gameExe}\" \"{Path.Combine(Stubs, "game.c")}\"");
        }
        File.Copy(_gameExe, Path.Combine(folder, "Game.exe"), true);
    }

    /// <summary>Starts the stand-in game from the folder.</summary>
    public Process StartGame(string folder)
    {
        InstallGame(folder);
        return Process.Start(new ProcessStartInfo(Path.Combine(folder, "Game.exe")) { UseShellExecute = false })!;
    }

    public static void Run(string file, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false })!;
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }

    public string Log(string name) => File.ReadAllText(Path.Combine(State, name));

    public void Dispose()
    {
        foreach (var game in Process.GetProcessesByName("Game"))
        {
            game.Kill();
            game.WaitForExit();
        }
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

/// <summary>Drives a window from a test as a person would, on the test's own thread.</summary>
internal static class Ui
{
    /// <summary>
    /// Every window lives on this one thread, as in the program: Mono's WinForms synchronization
    /// context posts to the thread that first used it.
    /// </summary>
    private static readonly BlockingCollection<Action> Work = StartUiThread();

    private static BlockingCollection<Action> StartUiThread()
    {
        var work = new BlockingCollection<Action>();
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (var action in work.GetConsumingEnumerable()) action();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }

    /// <summary>Runs the test on the UI thread.</summary>
    public static void Run(Action test)
    {
        Exception? failure = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            try { test(); }
            catch (Exception e) { failure = e; }
            finally { done.Set(); }
        });
        done.Wait();
        if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>Pumps the message loop until the condition holds.</summary>
    public static void WaitFor(Func<bool> condition, int seconds = 30)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException("The window did not get there in time.");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Opens a modal window and drives it a step each tick of the message loop (the test's asserts
    /// included) until a step returns true, then closes it.
    /// </summary>
    public static void Modal(Func<Form, bool> which, Action open, Func<Form, bool> step)
    {
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        Exception? failure = null;
        timer.Tick += (_, _) =>
        {
            if (Application.OpenForms.Cast<Form>().FirstOrDefault(which) is not { } form) return;
            try
            {
                if (!step(form)) return;
            }
            catch (Exception e) { failure = e; }
            timer.Stop();
            form.Close();
        };
        timer.Start();
        open();
        if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
    }

    public static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    public static T Find<T>(Control parent, string text) where T : Control =>
        All(parent).OfType<T>().Single(c => c.Text == text);

    public static string Texts(Control parent) => string.Join("\n", All(parent).Select(c => c.Text));
}
