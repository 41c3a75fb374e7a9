/*
 * Five named results of the FixEac action, including NeedsRestart and OthersOpen.
 */
namespace MHAutoPatchNet.Services;

public enum FixEacOutcome { ReportSaved, Fixed, NeedsRestart, OthersOpen, Other }
