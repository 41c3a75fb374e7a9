using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using MHAutoPatchNet.Config;

namespace MHAutoPatchNet.Services;

/// <summary>
/// "Fix EAC" — the four steps FixEacForm shows: close the game started from this folder and Easy
/// Anti-Cheat, save EAC_Report.zip, reinstall EAC from the game's own setup, and ask Windows
/// whether it still holds the old one.
///
/// <para>Windows tools are called by their <c>.exe</c> names (sc.exe, shutdown.exe).</para>
/// </summary>
public class FixEacService(string gameDir, LanguageManager lang)
{
    public const string ReportFileName = "EAC_Report.zip";
    private const string EacFolder = "EasyAntiCheat";
    private const string EacName = "EasyAntiCheat";

    /// <summary>True when a report address is set; otherwise the report is only saved.</summary>
    public static bool SendsReports => BuiltInSettings.ReportUrl.Length > 0;

    /// <summary>
    /// Runs the steps, reporting each step's number as it begins. With <paramref name="sendReport"/>
    /// the report is sent in step 2 as well; the form passes false and sends it itself.
    /// </summary>
    public Task<FixEacResult> RunAsync(bool sendReport, IProgress<int> progress) => Task.Run(async () =>
    {
        var result = new FixEacResult();
        var log = new StringBuilder();

        progress.Report(1);
        result.OtherWindows = CloseGame(log);

        progress.Report(2);
        SaveReport(result, log.ToString());
        if (sendReport && SendsReports) await SendReportAsync(result);
        // Reinstalling EAC would close the other folders' games too, so it is left alone.
        if (result.OtherWindows != 0)
        {
            result.Outcome = FixEacOutcome.OthersOpen;
            return result;
        }

        progress.Report(3);
        var setup = Path.Combine(gameDir, EacFolder, "EasyAntiCheat_Setup.exe");
        if (!File.Exists(setup)) throw new FileNotFoundException(lang.Lf("FixEacNoSetup", setup), setup);
        var product = ProductId();
        try
        {
            RunTool(setup, "uninstall " + product);
            result.VerifyExit = RunTool(setup, "install " + product).Exit;
        }
        catch (Win32Exception ex)
        {
            // The setup cannot start on this PC, so nothing was changed.
            result.SetupError = ex.NativeErrorCode.ToString();
            result.Outcome = FixEacOutcome.ReportSaved;
            result.Restart = true;
            return result;
        }

        progress.Report(4);
        var (_, output) = RunTool("sc.exe", "query " + EacName);
        var state = Regex.Match(output, @"STATE\s*:\s*\d+\s+(\w+)");
        result.Kind = state.Success
            ? state.Groups[1].Value
            : output.Split('\n').Select(line => line.Trim()).FirstOrDefault(line => line.Length > 0) ?? "";
        // A service still stopping, or marked for deletion (1072), is held until a restart.
        var held = result.Kind.EndsWith("_PENDING", StringComparison.Ordinal) || output.Contains("1072");
        result.Outcome = result.VerifyExit != 0 || held ? FixEacOutcome.NeedsRestart
            : result.Kind is "RUNNING" or "STOPPED" ? FixEacOutcome.Fixed
            : FixEacOutcome.Other;
        result.Restart = result.Outcome == FixEacOutcome.NeedsRestart;
        return result;
    });

    /// <summary>
    /// Sends the report file to the report address: null when it was taken, otherwise why not.
    /// </summary>
    public async Task<string?> SendReportAsync(FixEacResult result)
    {
        try
        {
            using var http = new HttpClient();
            using var content = new ByteArrayContent(File.ReadAllBytes(result.ReportPath));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = result.ReportName };
            using var response = await http.PostAsync(BuiltInSettings.ReportUrl, content);
            return response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}";
        }
        catch (Exception ex)
        {
            return ex.GetBaseException().Message;
        }
    }

    /// <summary>
    /// Asks Windows to restart in 5 seconds with the message shown: 0 when accepted, otherwise an
    /// error code.
    /// </summary>
    public static int RestartPc(string message)
    {
        try { return RunTool("shutdown.exe", $"/r /t 5 /c \"{message}\"").Exit; }
        catch (Win32Exception ex) { return ex.NativeErrorCode; }
    }

    /// <summary>
    /// Closes the game started from this folder, then Easy Anti-Cheat. Returns the count of game
    /// processes from other folders, which stay open, as does EAC then; -1 when a game process's
    /// folder can't be read, and then nothing is closed.
    /// </summary>
    private int CloseGame(StringBuilder log)
    {
        var wanted = Path.GetFullPath(Path.Combine(gameDir, BuiltInSettings.GameExe));
        var ours = new List<Process>();
        var others = 0;
        foreach (var game in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(BuiltInSettings.GameExe)))
        {
            var path = CloneService.ImagePath(game.Id);
            log.AppendLine($"{BuiltInSettings.GameExe} {game.Id}: {path ?? "folder unknown"}");
            if (path == null) return -1;
            if (string.Equals(path, wanted, StringComparison.OrdinalIgnoreCase)) ours.Add(game);
            else others++;
        }
        foreach (var game in ours) Close(game, log);
        if (others == 0)
            foreach (var eac in Process.GetProcessesByName(EacName)) Close(eac, log);
        log.AppendLine($"Game windows from other folders: {others}");
        return others;
    }

    private static void Close(Process process, StringBuilder log)
    {
        using (process)
        {
            try
            {
                log.AppendLine($"Closing {process.ProcessName} {process.Id}");
                process.Kill();
                process.WaitForExit(10000);
            }
            catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
            {
                // It exited on its own in the meantime.
            }
        }
    }

    /// <summary>
    /// EAC_Report.zip in the game folder: the EAC logs the game folder holds and what the steps
    /// found.
    /// </summary>
    private void SaveReport(FixEacResult result, string log)
    {
        result.ReportName = ReportFileName;
        result.ReportPath = Path.Combine(gameDir, ReportFileName);
        var eacDir = Path.Combine(gameDir, EacFolder);
        using var zip = new ZipArchive(File.Create(result.ReportPath), ZipArchiveMode.Create);
        if (Directory.Exists(eacDir))
        {
            foreach (var file in Directory.EnumerateFiles(eacDir, "*.log", SearchOption.AllDirectories))
            {
                var name = Path.GetRelativePath(gameDir, file).Replace('\\', '/');
                // EAC may still hold its log open for writing.
                using var input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var entry = zip.CreateEntry(name).Open();
                input.CopyTo(entry);
            }
        }
        using var writer = new StreamWriter(zip.CreateEntry("report.txt").Open());
        writer.Write(log);
    }

    /// <summary>The product id in EasyAntiCheat\Settings.json, which the setup is run for.</summary>
    private string ProductId()
    {
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(gameDir, EacFolder, "Settings.json")));
        foreach (var property in settings.RootElement.EnumerateObject())
            if (string.Equals(property.Name, "productid", StringComparison.OrdinalIgnoreCase))
                return property.Value.GetString() ?? "";
        return "";
    }

    private static (int Exit, string Output) RunTool(string file, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
        })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }
}
