namespace MHAutoPatchNet.Services;

/// <summary>
/// What a Fix EAC run found and did, as FixEacForm shows it.
/// </summary>
public sealed class FixEacResult
{
    public FixEacOutcome Outcome { get; set; }
    /// <summary>
    /// True when the outcome asks for a restart; the form's "Restart now" does nothing otherwise.
    /// </summary>
    public bool Restart { get; set; }
    /// <summary>
    /// Game windows from other folders left open; -1 when a game window's folder can't be read.
    /// </summary>
    public int OtherWindows { get; set; }
    /// <summary>What Windows reported for the Easy Anti-Cheat service in step 4.</summary>
    public string Kind { get; set; } = "";
    /// <summary>Why the setup could not start; null when it ran.</summary>
    public string? SetupError { get; set; }
    /// <summary>The install's exit code, 0 when it succeeded.</summary>
    public int VerifyExit { get; set; }
    public string ReportPath { get; set; } = "";
    public string ReportName { get; set; } = "";
}
