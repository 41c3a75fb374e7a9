/*
 * A dialog that copies the game folder into numbered sibling copies. On Load the file list is
 * planned once on a worker thread and kept in _files. Every change to the inputs calls UpdatePlan,
 * which picks the clone numbers, checks the destination and the free space, and enables Start.
 * OnStartClicked copies a snapshot of those numbers one after another through the service and
 * drives a 0–1000 progress bar. While a run is going, a non-null _cancel freezes the plan, turns
 * Start into a cancel button and blocks the user from closing the window.
 */
using System.IO;
using MHAutoPatchNet.Config;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet;

/// <summary>
/// The "Clone Game" window: where the copies go and how many, what that makes and needs, and then
/// the copying itself, one numbered copy after another through <see cref="CloneService"/>.
/// </summary>
public class CloneForm : LauncherDialog
{
    private readonly CloneService _clone;
    private readonly RadioButton _samePlace;
    private readonly RadioButton _otherPlace;
    private readonly TextBox _otherFolder;
    private readonly NumericUpDown _count;
    private readonly CheckBox _shortcut;
    private readonly Label _plan;
    private readonly Label _status;
    private readonly Label _detail;
    private readonly ProgressBar _bar;
    private readonly Button _start;
    private readonly Button _openFolder;
    private readonly Button _close;
    /// <summary>What one copy holds, planned once when the window opens; null until then.</summary>
    private List<(string Rel, long Size)>? _files;
    /// <summary>
    /// The clone numbers chosen by the last UpdatePlan, which a run copies. The list is empty until
    /// a destination is given and the file list is ready.
    /// </summary>
    private List<int> _numbers = new();
    /// <summary>Set while copying; Start then reads Cancel.</summary>
    private CancellationTokenSource? _cancel;

    public CloneForm(CloneService clone, LanguageManager lang) : base(lang)
    {
        _clone = clone;
        Text = L("CloneTitle");

        var root = NewRoot();
        Add(root, Wrap(L("CloneIntro"), TextColor), 0);
        Add(root, Header(L("CloneWhere")), 14);
        _samePlace = new RadioButton { Text = L("CloneSamePlace") + ": " + clone.DefaultDestination, AutoSize = true, Checked = true };
        Add(root, _samePlace, 6);
        _otherPlace = new RadioButton { Text = L("CloneOtherPlace"), AutoSize = true };
        var browse = MakeButton(L("CloneBrowse"), false);
        Add(root, Row(LogicalToDeviceUnits(8), _otherPlace, browse), 4);
        _otherFolder = new TextBox { Width = ContentWidth, BackColor = FieldColor, ForeColor = TextColor };
        Add(root, _otherFolder, 4);

        // The upper bound comes from the service, so the window never asks for more copies per run
        // than CloneService allows.
        _count = new NumericUpDown { Minimum = 1, Maximum = CloneService.MaxPerRun, Value = 1, Width = LogicalToDeviceUnits(50) };
        Add(root, Row(LogicalToDeviceUnits(8), Plain(L("CloneCount"), TextColor), _count,
            Plain(Lf("CloneCountMax", CloneService.MaxPerRun), MutedColor)), 12);
        _shortcut = new CheckBox { Text = L("CloneShortcut"), AutoSize = true, Checked = true };
        Add(root, _shortcut, 6);
        _plan = Wrap("", MutedColor);
        Add(root, _plan, 12);

        Add(root, new Panel { Size = new Size(ContentWidth, 1), BackColor = LineColor }, 14);
        _status = Wrap(L("CloneScanning"), TextColor);
        _status.Font = UiFont(9.0f, FontStyle.Bold);
        Add(root, _status, 12);
        // A maximum of 1000 gives the bar steps of a tenth of a percent. OnStartClicked scales the
        // bytes done into that range.
        _bar = new ProgressBar { Width = ContentWidth, Maximum = 1000 };
        Add(root, _bar, 6);
        _detail = Wrap("", MutedColor);
        Add(root, _detail, 4);

        _start = MakeButton(L("CloneStart"), true);
        // Start stays off until the Load handler has planned the files and UpdatePlan finds
        // nothing wrong.
        _start.Enabled = false;
        _openFolder = MakeButton(L("CloneOpenFolder"), false);
        _close = MakeButton(L("CloneClose"), false);
        root.Controls.Add(ButtonBar(_close, _start, _openFolder));
        Controls.Add(root);
        // Enter presses Start and Esc presses Close. Close is disabled during a run, so Esc does
        // nothing then.
        AcceptButton = _start;
        CancelButton = _close;

        // The two radio buttons sit in different rows, so each unchecks the other itself.
        _samePlace.CheckedChanged += (_, _) =>
        {
            if (_samePlace.Checked) _otherPlace.Checked = false;
            UpdatePlan();
        };
        _otherPlace.CheckedChanged += (_, _) =>
        {
            if (_otherPlace.Checked) _samePlace.Checked = false;
            UpdatePlan();
        };
        _otherFolder.TextChanged += (_, _) =>
        {
            // Typing a folder, or Browse filling one in, selects the other-folder option. Its own
            // handler then unchecks the same-place option.
            _otherPlace.Checked = true;
            UpdatePlan();
        };
        browse.Click += (_, _) => Browse();
        _count.ValueChanged += (_, _) => UpdatePlan();
        _start.Click += OnStartClicked;
        _openFolder.Click += (_, _) =>
        {
            if (Destination is { } folder) OpenWithExplorer(folder);
        };
        _close.Click += (_, _) => Close();
        // PlanFiles runs on the thread pool so the window paints and shows CloneScanning
        // meanwhile. The await resumes on the UI thread before UpdatePlan runs.
        Load += async (_, _) =>
        {
            _files = await Task.Run(_clone.PlanFiles);
            UpdatePlan();
        };
    }

    /// <summary>The folder the copies go to; null when another folder is wanted but none given.</summary>
    private string? Destination => _samePlace.Checked ? _clone.DefaultDestination
        : _otherFolder.Text.Trim() is { Length: > 0 } folder ? folder : null;

    private void Browse()
    {
        using var dialog = new FolderBrowserDialog { Description = L("CloneBrowseTitle") };
        // Cancelling the folder picker leaves the typed folder as it was.
        if (dialog.ShowDialog(this) == DialogResult.OK) _otherFolder.Text = dialog.SelectedPath;
    }

    /// <summary>
    /// Shows what the chosen folder and count would make, what is there already and the space it
    /// takes, and lets Start go only when all of that is fine.
    /// </summary>
    private void UpdatePlan()
    {
        // During a run the plan is left alone. Otherwise it would overwrite the copying status and
        // could disable Start, which is the cancel button at that point.
        if (_cancel != null) return;
        var destination = Destination;
        _numbers = new List<int>();
        _plan.Text = "";
        // The first problem found wins: no folder, then a folder inside the game folder, then a
        // file list that isn't planned yet.
        var problem = destination == null ? "CloneNoDest"
            : _clone.IsInsideGameFolder(destination) ? "CloneBadDest"
            : _files == null ? "CloneScanning"
            : null;
        if (problem == null)
        {
            _numbers = _clone.NextFreeNumbers(destination!, (int)_count.Value);
            var existing = _clone.ExistingClones(destination!);
            // Space needed is the bytes of one copy times the number of copies. For example, 2 GB
            // of files and 3 numbers need 6 GB.
            var need = _files!.Sum(f => f.Size) * _numbers.Count;
            // A negative free value means unknown. It shows as "?" and never blocks Start.
            var free = CloneService.FreeSpace(destination!);
            _plan.Text = Lf("CloneWillCreate", Names(_numbers))
                + (existing.Count > 0 ? "\n" + Lf("CloneExisting", Names(existing)) : "")
                + "\n" + Lf("CloneSpace", FormatSize(need), free < 0 ? "?" : FormatSize(free));
            if (free >= 0 && need > free) problem = "CloneNoSpace";
        }
        // CloneScanning is a wait, not an error, so it keeps the normal text color.
        ShowStatus(L(problem ?? "CloneReady"), problem is null or "CloneScanning" ? TextColor : ErrorColor);
        _start.Enabled = problem == null && _numbers.Count > 0;
    }

    /// <summary>
    /// Start copies each planned number in turn; pressed again while copying, it cancels.
    /// </summary>
    private async void OnStartClicked(object? sender, EventArgs e)
    {
        // A second press during a run cancels, after the user confirms.
        if (_cancel != null)
        {
            ConfirmCancel();
            return;
        }
        if (_clone.IsGameRunningHere(BuiltInSettings.GameExe))
        {
            ShowStatus(L("CloneGameRunning"), ErrorColor);
            return;
        }
        // Start is only enabled when Destination and _files are set. The values are copied here so
        // that later input changes can't alter the run.
        var destination = Destination!;
        var files = _files!;
        var numbers = _numbers;
        var perCopy = files.Sum(f => f.Size);
        var total = perCopy * numbers.Count;
        var made = new List<int>();
        var shortcuts = false;
        string status;
        var color = TextColor;
        // From here until the reset below, a non-null _cancel means a run is going. UpdatePlan,
        // ConfirmCancel and OnFormClosing all test it.
        _cancel = new CancellationTokenSource();
        _start.Text = L("CloneCancel");
        _close.Enabled = false;
        try
        {
            _clone.CleanupPartials(destination);
            for (var i = 0; i < numbers.Count; i++)
            {
                var copy = i + 1;
                // Bytes from the copies already finished. With 500 MB per copy and 2 copies, a
                // report of 250 MB during the second copy gives 500 + 250 = 750 of 1000 MB, so the
                // bar shows 750.
                var before = perCopy * i;
                var progress = new Progress<(long Done, string Current)>(p =>
                {
                    // Progress posts to the UI thread later, so a report can arrive after
                    // cancelling or after the run has ended. Such late reports are dropped.
                    if (_cancel == null || _cancel.IsCancellationRequested) return;
                    var done = Math.Min(total, before + p.Done);
                    // The check against zero avoids a division by zero when there is nothing to
                    // copy.
                    _bar.Value = total > 0 ? (int)(done * 1000 / total) : 0;
                    if (p.Current.Length > 0) ShowStatus(Lf("CloneCopying", p.Current, copy, numbers.Count), TextColor);
                    _detail.Text = Lf("CloneRemaining", FormatSize(total - done));
                });
                await _clone.CopyAsync(destination, numbers[i], files, progress, _cancel.Token);
                made.Add(numbers[i]);
                if (_shortcut.Checked)
                {
                    // The running assembly's file name is passed as both shortcut arguments. The
                    // flag becomes true if any copy got a shortcut.
                    var launcher = Path.GetFileName(typeof(CloneForm).Assembly.Location);
                    shortcuts |= CloneService.CreateDesktopShortcut(_clone.CloneDir(destination, numbers[i]), launcher, launcher);
                }
            }
            status = Lf("CloneDone", Names(made)) + (shortcuts ? "\n" + L("CloneDoneShortcuts") : "");
            _bar.Value = _bar.Maximum;
        }
        catch (OperationCanceledException)
        {
            // Cancelling is not an error, so the status keeps the normal text color.
            status = L("CloneCancelled");
        }
        catch (CloneFileLockedException ex)
        {
            status = Lf("CloneFileLocked", ex.File);
            color = ErrorColor;
        }
        catch (Exception ex)
        {
            status = Lf("CloneFailed", ex.Message);
            color = ErrorColor;
        }
        // Every outcome ends here, because all exceptions are caught above.
        _cancel.Dispose();
        _cancel = null;
        _start.Text = L("CloneStart");
        _close.Enabled = true;
        // The plan is brought up to date for another run, then the outcome replaces its status.
        UpdatePlan();
        ShowStatus(status, color);
        // Copies made before a cancel or a failure are listed.
        _detail.Text = made.Count > 0 && made.Count < numbers.Count ? Lf("CloneFinished", Names(made)) : "";
    }

    private void ConfirmCancel()
    {
        // _cancel is checked again after the modal box, because the run may have ended while it
        // was open.
        if (MessageBox.Show(this, L("CloneConfirmCancel"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes
            || _cancel == null)
            return;
        ShowStatus(L("CloneCancelling"), GoldColor);
        _cancel.Cancel();
    }

    /// <summary>Refuses a title-bar close while copying.</summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Only user closes are refused. Other close reasons still go through.
        if (_cancel != null && e.CloseReason == CloseReason.UserClosing) e.Cancel = true;
        base.OnFormClosing(e);
    }

    /// <summary>
    /// Each number becomes its clone name, joined with commas. For example, 2 and 3 give "Game #2,
    /// Game #3" in the tests.
    /// </summary>
    private string Names(IEnumerable<int> numbers) => string.Join(", ", numbers.Select(_clone.CloneName));

    /// <summary>
    /// Sizes from 1 GiB up are shown in GB, and smaller ones in MB, with one decimal. For example,
    /// 1.5 × 2^30 bytes gives "1.5 GB".
    /// </summary>
    private static string FormatSize(long bytes) => bytes >= 1L << 30
        ? $"{bytes / (double)(1L << 30):0.0} GB"
        : $"{bytes / (double)(1 << 20):0.0} MB";

    private void ShowStatus(string text, Color color)
    {
        _status.Text = text;
        _status.ForeColor = color;
    }
}
