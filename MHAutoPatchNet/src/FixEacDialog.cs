using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MHAutoPatchNet.Services;
using static MHAutoPatchNet.LauncherDialog;
using Timer = System.Windows.Forms.Timer;

namespace MHAutoPatchNet;

/// <summary>
/// The "Fix EasyAntiCheat connection" window. It walks the player through the repair, shows the
/// progress of each step and then offers the one action that fits the outcome.
/// </summary>
public class FixEacForm : LauncherDialog
{
    /// <summary>
    /// The four visible steps in order. Keys are <c>FixEacStep1</c>…<c>FixEacStep4</c>; the second
    /// one's text depends on <see cref="FixEacService.SendsReports"/>, so its key is picked when
    /// the form is built.
    /// </summary>
    private const int Steps = 4;

    /// <summary>
    /// The step marked as running while the report is being sent.
    /// </summary>
    private const int ReportStep = 2;

    private readonly FixEacService _fix;
    private readonly StepMarker[] _markers = new StepMarker[Steps];
    private readonly Label _status;
    private readonly Label _detail;
    private readonly Button _start;
    private readonly Button _showReport;
    private readonly Button _close;
    /// <summary>
    /// At 80 ms per tick the running arc turns 24° each time, so one full turn takes 15 ticks, or
    /// 1.2 s. The elapsed line still changes only once a second.
    /// </summary>
    private readonly Timer _clock = new() { Interval = 80 };
    private DateTime _startedAt;
    /// <summary>
    /// Starts at -1 so the first Tick always writes the elapsed line, since 0 seconds never equals
    /// -1.
    /// </summary>
    private int _shownSeconds = -1;
    private bool _running;

    /// <summary>
    /// The step currently running, 0 when none. If a stage throws, this is the step marked as
    /// failed.
    /// </summary>
    private int _current;
    private FixEacResult? _result;

    /// <summary>
    /// The localized outcome of the last run; null until the steps have finished.
    /// </summary>
    public string? ResultText { get; private set; }

    /// <param name="fix">The service the steps are driven from.</param>
    /// <param name="lang">Supplies the visible text for the requested language.</param>
    public FixEacForm(FixEacService fix, LanguageManager lang) : base(lang)
    {
        _fix = fix;
        Text = L("FixEacTitle");

        var root = NewRoot();
        Add(root, Wrap(L("FixEacIntro"), TextColor), 0);
        Add(root, Header(L("FixEacWhat")), 14);

        // Four steps each with its own marker, so progress reads as a column rather than a line of
        // text the player has to parse. Widths are set explicitly so the text wraps beside its marker.
        var marker = LogicalToDeviceUnits(16);
        var textWidth = ContentWidth - marker - LogicalToDeviceUnits(8);
        for (var i = 0; i < Steps; i++)
        {
            _markers[i] = new StepMarker { Size = new Size(marker, marker) };
            // Step numbers are 1-based, so index i shows step i + 1.
            var text = i + 1 == ReportStep && FixEacService.SendsReports ? "FixEacStep2Send" : $"FixEacStep{i + 1}";
            var label = new Label
            {
                Text = L(text),
                AutoSize = true,
                MaximumSize = new Size(textWidth, 0),
                ForeColor = TextColor,
            };
            // Row puts the same 8-unit gap between marker and text that textWidth subtracts, so
            // the text wraps inside the content width.
            Add(root, Row(LogicalToDeviceUnits(8), _markers[i], label), i == 0 ? 6 : 4);
        }

        Add(root, Wrap(L("FixEacNote"), MutedColor), 12);

        Add(root, new Panel { Size = new Size(ContentWidth, 1), BackColor = LineColor }, 14);

        _status = Wrap(L("FixEacReadyToStart"), TextColor);
        _status.Font = UiFont(9.0f, FontStyle.Bold);
        Add(root, _status, 12);
        _detail = Wrap("", MutedColor);
        Add(root, _detail, 4);

        _start = MakeButton(L("FixEacStart"), true);
        _showReport = MakeButton(L("FixEacShowReport"), false);
        _showReport.Visible = false;
        _close = MakeButton(L("FixEacClose"), false);
        // ButtonBar lays buttons out right to left: _close sits rightmost, _start next to it, and
        // _showReport leftmost.
        root.Controls.Add(ButtonBar(_close, _start, _showReport));

        Controls.Add(root);
        // Enter presses Start and Escape presses Close until ShowResult reassigns AcceptButton.
        AcceptButton = _start;
        CancelButton = _close;

        _start.Click += OnStartClicked;
        // _result is null until a run finishes, so the button does nothing before then.
        _showReport.Click += (_, _) => { if (_result != null) OpenInExplorer(_result.ReportPath); };
        _close.Click += (_, _) => Close();
        _clock.Tick += (_, _) => Tick();
    }

    /// <summary>
    /// One method, two meanings: the first press runs the steps, and when the outcome calls for
    /// one the same button restarts. Having it change identity is what keeps the next step where
    /// the player's hand already is, instead of moving it between buttons.
    /// </summary>
    private async void OnStartClicked(object? sender, EventArgs e)
    {
        // The await hands control back to the message loop, so this guard stops a second run from
        // starting while one is in flight.
        if (_running)
        {
            return;
        }
        // A run that threw leaves _result null, so the next press runs the steps again. When an
        // outcome needs no restart, a press does nothing.
        if (_result == null)
        {
            await RunAsync();
        }
        else if (_result.Restart)
        {
            Restart();
        }
    }

    /// <summary>
    /// Runs the repair, marking each step as the service reports it, then sends the report when
    /// reports are sent.
    /// </summary>
    private async Task RunAsync()
    {
        _running = true;
        _start.Visible = false;
        _close.Enabled = false;
        foreach (var marker in _markers)
        {
            marker.State = StepState.Pending;
        }
        ShowStatus(L("FixEacWorking"), GoldColor);
        _detail.ForeColor = MutedColor;
        // Resetting _shownSeconds and calling Tick straight away shows 0:00 at once instead of
        // after the first 80 ms tick.
        _startedAt = DateTime.UtcNow;
        _shownSeconds = -1;
        Tick();
        _clock.Start();
        try
        {
            // Progress<int> is built here on the UI thread, so it posts StepStarted back to that
            // thread and the markers can be touched directly.
            var result = await _fix.RunAsync(false,
                new Progress<int>(StepStarted));
            string? sendError = null;
            if (FixEacService.SendsReports)
            {
                // The reporting step was left pending while the service ran. Marking it running
                // now also closes off any later step that is still running.
                StepStarted(ReportStep);
                ShowStatus(L("FixEacSending"), GoldColor);
                sendError = await _fix.SendReportAsync(result);
            }
            // The clock stops before ShowResult, because a later Tick would overwrite _detail with
            // the elapsed time.
            _clock.Stop();
            ShowResult(result, sendError);
        }
        catch (Exception exception)
        {
            _clock.Stop();
            // _current is 0 when the failure came before any step began, so no marker is marked
            // failed.
            if (_current > 0)
            {
                _markers[_current - 1].State = StepState.Failed;
            }
            ShowStatus(Lf("FixEacFailed", exception.Message), ErrorColor);
            _start.Visible = true;
        }
        finally
        {
            // Clearing _current stops a stale step from being marked failed in the next run.
            _current = 0;
            _running = false;
            _close.Enabled = true;
        }
    }

    /// <summary>
    /// Called through the progress callback as each step begins. Steps still running before it
    /// are marked finished; the step's own marker animates on its own.
    /// </summary>
    private void StepStarted(int step)
    {
        for (var i = 0; i < Steps; i++)
        {
            // When reports are sent, the reporting step stays pending until the send itself runs.
            if (_markers[i].State == StepState.Running)
            {
                // A step that is still running is finished by the start of the next one.
                _markers[i].State = i + 1 == ReportStep && FixEacService.SendsReports
                    ? StepState.Pending
                    : StepState.Done;
            }
        }
        // step must be 1..Steps, or the array index throws.
        _markers[step - 1].State = StepState.Running;
        _current = step;
    }

    /// <summary>
    /// Maps the outcome to the words and the single button the player should use next. The
    /// buttons always agree with the text, so someone skim-reading still cannot do the wrong
    /// thing.
    /// </summary>
    private void ShowResult(FixEacResult result, string? sendError)
    {
        _result = result;
        foreach (var marker in _markers)
        {
            if (marker.State == StepState.Running)
            {
                marker.State = StepState.Done;
            }
        }
        if (sendError != null)
        {
            _markers[ReportStep - 1].State = StepState.Failed;
        }

        var report = result.ReportName;
        // The reveal button is offered only when reports are not sent, or when sending failed, so
        // the player can still get at the file. Null hides it.
        var showReport = FixEacService.SendsReports && sendError == null ? null : L("FixEacShowReport");
        switch (result.Outcome)
        {
            case FixEacOutcome.Fixed:
                ShowStatus(L("FixEacFixed"), TextColor);
                _detail.Text = ReportLine(report, sendError);
                ShowButtons(null, showReport, L("FixEacClose"));
                SetPrimary(_close, true);
                AcceptButton = _close;
                ResultText = L("FixEacStatusFixed");
                break;

            // Other windows are still open, so the result is not known for certain and is not
            // worded as fixed.
            case FixEacOutcome.OthersOpen:
                // A negative count selects the "unknown" wording and also skips step 1.
                if (result.OtherWindows < 0)
                {
                    _markers[0].State = StepState.Skipped;
                }
                _markers[2].State = _markers[3].State = StepState.Skipped;
                ShowStatus(result.OtherWindows < 0
                    ? L("FixEacOthersUnknown")
                    : Lf("FixEacOthersOpen", result.OtherWindows), TextColor);
                _detail.Text = ReportLine(report, sendError);
                ShowButtons(null, showReport, L("FixEacClose"));
                SetPrimary(_close, true);
                AcceptButton = _close;
                ResultText = L("FixEacStatusOthers");
                break;

            // Other with Restart set falls through to default.
            case FixEacOutcome.Other when !result.Restart:
                // No restart needed: the player can start the game right away.
                ShowStatus(Lf("FixEacOtherFinished", result.Kind) + "\n" + L("FixEacStartGame"), TextColor);
                _detail.Text = ReportLine(report, sendError);
                ShowButtons(null, showReport, L("FixEacClose"));
                SetPrimary(_close, true);
                AcceptButton = _close;
                ResultText = L("FixEacStatusDone");
                break;

            default:
                // Everything else needs a restart to finish; the message says why.
                string text;
                // SetupError is checked before VerifyExit, so a setup error wins even when the
                // exit code is nonzero.
                if (result.Outcome == FixEacOutcome.Other)
                {
                    text = Lf("FixEacOtherFinished", result.Kind);
                }
                else if (result.SetupError != null)
                {
                    _markers[2].State = _markers[3].State = StepState.Skipped;
                    text = Lf("FixEacSetupCannotStart", result.SetupError);
                }
                else if (result.VerifyExit != 0)
                {
                    _markers[2].State = StepState.Failed;
                    text = Lf("FixEacInstallFailed", ErrorCode(result.VerifyExit));
                }
                else
                {
                    text = L("FixEacStillHeld");
                }
                ShowStatus(text + "\n" + L("FixEacMustRestart"),
                    result.SetupError != null || result.VerifyExit != 0 ? ErrorColor : TextColor);
                _detail.Text = ReportLine(report, sendError);
                // The restart outcome keeps _start as the primary and accept button, so Enter goes
                // to "Restart now" and Close reads "Later".
                ShowButtons(L("FixEacRestartNow"), showReport, L("FixEacLater"));
                ResultText = L("FixEacStatusRestart");
                break;
        }
        // Runs after every branch, so a send failure always shows in the error colour.
        _detail.ForeColor = sendError == null ? MutedColor : ErrorColor;
    }

    private string ReportLine(string report, string? sendError) => FixEacService.SendsReports
        ? sendError == null
            ? L("FixEacSent")
            : Lf("FixEacSendFailed", sendError, report)
        : Lf("FixEacSendReport", report);

    private void ShowButtons(string? start, string? side, string close)
    {
        // A null label hides the button instead of showing it empty.
        _start.Text = start ?? "";
        _start.Visible = start != null;
        _showReport.Text = side ?? "";
        _showReport.Visible = side != null;
        _close.Text = close;
    }

    /// <summary>
    /// Asks Windows to restart the PC. If that fails, the error code is shown instead.
    /// </summary>
    private void Restart()
    {
        var restart = FixEacService.RestartPc(L("FixEacRestartMessage"));
        if (restart != 0)
        {
            ShowStatus(Lf("FixEacRestartFailed", ErrorCode(restart)), ErrorColor);
            return;
        }
        ShowStatus(L("FixEacRestarting"), GoldColor);
        // Start is disabled only once the restart was accepted. On failure it stays usable for
        // another try.
        _start.Enabled = false;
    }

    private static string ErrorCode(int code)
        => code < -2 ? $"0x{code:X8}" : code.ToString();

    /// <summary>
    /// Refuses a title-bar close while the steps are running.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Only UserClosing is refused, which covers the title-bar X and Alt+F4. Closes from
        // Windows shutdown and the like still go through.
        if (_running && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            MessageBox.Show(this, L("FixEacBusyClose"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        base.OnFormClosing(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The timer is in neither Controls nor a components container, so the form's own disposal
        // does not reach it.
        _clock.Dispose();
        base.OnFormClosed(e);
    }

    /// <summary>
    /// Drives the marker animations and the elapsed-time line, so a long run does not read like
    /// a frozen window.
    /// </summary>
    private void Tick()
    {
        foreach (var marker in _markers)
        {
            marker.Spin();
        }
        // Truncated to whole seconds: 125 s shows as "2:05".
        var seconds = (int)(DateTime.UtcNow - _startedAt).TotalSeconds;
        // Ticks come every 80 ms, but the label is rewritten only when the second changes.
        if (seconds == _shownSeconds)
        {
            return;
        }
        _shownSeconds = seconds;
        _detail.Text = Lf("FixEacElapsed", $"{seconds / 60}:{seconds % 60:00}");
    }

    private void ShowStatus(string text, Color color)
    {
        _status.Text = text;
        _status.ForeColor = color;
    }
}

/// <summary>
/// A hand-drawn circle that visibly distinguishes waiting, working, skipped, done and failed at a
/// glance.
/// </summary>
/// <remarks>
/// Defaults to <see cref="StepState.Pending"/>. The animation timer is owned by
/// <see cref="FixEacForm"/>, so this control keeps no timer of its own.
/// </remarks>
internal sealed class StepMarker : Control
{
    private StepState _state;
    private int _angle;
    public StepMarker()
    {
        // The control is double-buffered and owner-painted because a running marker repaints about
        // 12 times a second.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
               | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        // The background matches the dialog body so the anti-aliased edges blend in.
        BackColor = BodyColor;
    }

    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public StepState State
    {
        get => _state;
        set
        {
            // Setting the same state skips the repaint.
            if (value == _state)
            {
                return;
            }
            _state = value;
            Invalidate();
        }
    }

    /// <summary>Advances the running step's arc. Does nothing in any other state.</summary>
    public void Spin()
    {
        if (_state != StepState.Running)
        {
            return;
        }
        _angle = (_angle + 24) % 360;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The pen is a ninth of the control width, with a 1.5 px minimum; a 16 px marker gets
        // about 1.78 px.
        var width = Math.Max(1.5f, Width / 9f);
        // The ring is inset by half the pen width so the stroke stays inside the bounds. At 16 px
        // that gives x ≈ 1.39 and a width of about 12.72.
        var rect = new RectangleF(width / 2 + 0.5f, width / 2 + 0.5f, Width - width - 1.5f, Height - width - 1.5f);
        var disc = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
        switch (_state)
        {
            case StepState.Pending:
                using (var pen = new Pen(MutedColor, width)) g.DrawEllipse(pen, rect);
                break;
            case StepState.Running:
                using (var pen = new Pen(LineColor, width)) g.DrawEllipse(pen, rect);
                using (var pen = new Pen(GoldColor, width) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    // A 110° gold arc drawn from _angle. Spin moves its start to animate it.
                    g.DrawArc(pen, rect, _angle, 110);
                }
                break;
            case StepState.Done:
                using (var fill = new SolidBrush(GoldColor)) g.FillEllipse(fill, disc);
                using (var pen = MarkPen(width))
                {
                    g.DrawLines(pen, [P(.28f, .52f), P(.44f, .68f), P(.73f, .35f)]);
                }
                break;
            case StepState.Skipped:
                using (var pen = new Pen(LineColor, width)) g.DrawEllipse(pen, rect);
                using (var pen = new Pen(MutedColor, width)) g.DrawLine(pen, P(.32f, .5f), P(.68f, .5f));
                break;
            case StepState.Failed:
                using (var fill = new SolidBrush(ErrorColor)) g.FillEllipse(fill, disc);
                using (var pen = MarkPen(width))
                {
                    g.DrawLine(pen, P(.34f, .34f), P(.66f, .66f));
                    g.DrawLine(pen, P(.66f, .34f), P(.34f, .66f));
                }
                break;
        }
    }

    /// <summary>
    /// The mark is drawn in the body colour, so the tick or cross reads as cut out of the filled
    /// disc.
    /// </summary>
    private static Pen MarkPen(float width)
        => new(BodyColor, width * 1.1f) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };

    /// <summary>
    /// Points are fractions of the control size, so the marks scale with DPI.
    /// </summary>
    private PointF P(float x, float y) => new(Width * x, Height * y);
}
