using System.Configuration;
using System.Net.Http;
using System.Windows.Forms;
using CalnoVo.Shared;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Win32;

namespace CalnoVo.Agent;

/// <summary>
/// النافذة الرئيسية المشتركة: كل السلوك هنا،
/// وكل إصدار يرتّب العناصر ويعطيها شكله في BuildUi.
/// </summary>
internal abstract class MainForm : Form
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string NoId = "---";
    private static readonly string ServerUrl = ConfigurationManager.AppSettings["ServerUrl"];
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan AckTimeout = TimeSpan.FromSeconds(2);
    private static readonly HttpClient Http = new();

    protected internal readonly Label _lblHeader = new();
    protected internal readonly Label _lblId = new() { Text = NoId };
    protected internal readonly TextBox _txtLabel = new();
    protected internal readonly Button _btnSave = new();
    protected internal readonly CheckBox _chkStartup = new();
    protected internal readonly Label _lblStatus = new();
    protected internal readonly Button _btnEnd = new() { Enabled = false };
    protected internal readonly Button _btnSendFile = new() { Enabled = false };
    protected internal readonly Label _lblTransfer = new();
    protected internal readonly Label _lblVersion = new();
    protected internal readonly LinkLabel _lnkReset = new();
    protected internal readonly LinkLabel _lnkLang = new();

    private readonly HubConnection _hub = new HubConnectionBuilder().WithUrl(ServerUrl + "/hub").Build();
    private Task? _connecting;
    private readonly ScreenTiles _tiles = new();
    private CancellationTokenSource? _session;
    private TaskCompletionSource<bool>? _frameAck;
    private volatile bool _keyFrame;
    private string? _agentId = ReadSetting("id.txt");
    private string _label = ReadSetting("label.txt") ?? "";

    protected MainForm(bool startMinimized)
    {
        BuildUi();
        _lblHeader.Text = Text;
        _lblVersion.Text = "الإصدار " + AppVersionInfo.Current;
        _lnkLang.Text = AgentLang.IsEn ? "عربي" : "English";
        _txtLabel.Text = _label;
        if (_label.Length == 0) _lblStatus.Text = $"اكتب {Edition.NameCaption} ثم اضغط «حفظ» للاتصال";
        using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
            _chkStartup.Checked = run?.GetValue(Edition.AppName) != null;
        UpdateSessionLook(false);
        if (startMinimized) WindowState = FormWindowState.Minimized;

        _btnSave.Click += (_, _) => SaveLabel();
        _chkStartup.CheckedChanged += (_, _) => SetStartup(_chkStartup.Checked);
        _lnkReset.LinkClicked += (_, _) => ResetProgram();
        _lnkLang.LinkClicked += (_, _) =>
        {
            AgentLang.Switch(!AgentLang.IsEn);
            _lnkLang.Text = AgentLang.IsEn ? "عربي" : "English";
        };
        _btnEnd.Click += (_, _) =>
        {
            SetSession(null);
            _ = _hub.InvokeAsync("EndSession");
        };
        _btnSendFile.Click += (_, _) =>
        {
            using var pick = new OpenFileDialog { Multiselect = true, Title = AgentLang.T("اختر الملفات لإرسالها للدعم الفني") };
            if (pick.ShowDialog(this) == DialogResult.OK) _ = SendFilesAsync(pick.FileNames);
        };
        _hub.On<string>(ClientEvents.SessionRequested, viewer => Ui(() => _ = AskSessionAsync(viewer)));
        _hub.On(ClientEvents.FrameAck, () => _frameAck?.TrySetResult(true));
        _hub.On(ClientEvents.RequestKeyFrame, () => _keyFrame = true);
        // الإدخال يُنفَّذ فقط أثناء جلسة وافق عليها المستخدم
        _hub.On<InputPacket>(ClientEvents.Input, input => Ui(() => { if (_session != null) RemoteInput.Apply(input); }));
        _hub.On(ClientEvents.SessionEnded, () => Ui(() => SetSession(null)));
        _hub.Closed += _ =>
        {
            Ui(() => { SetSession(null); Connect(lost: true); });
            return Task.CompletedTask;
        };
        Load += (_, _) =>
        {
            if (_label.Length == 0) return;
            _lblStatus.Text = "جاري الاتصال بالسيرفر...";
            Connect(lost: false);
        };
        Disposed += (_, _) => _ = _hub.DisposeAsync();
        AgentLang.Apply(this);
    }

    /// <summary>يرتّب الإصدار العناصر ويعطيها شكله.</summary>
    protected abstract void BuildUi();

    /// <summary>شكل النافذة أثناء جلسة التحكم وبعدها.</summary>
    protected abstract void UpdateSessionLook(bool sessionActive);

    // ---------- اسم المدرسة ----------
    private void SaveLabel()
    {
        var name = _txtLabel.Text.Trim();
        if (name.Length < 3)
        {
            _lblStatus.Text = $"اكتب {Edition.NameCaption} (3 أحرف على الأقل)";
            return;
        }
        _label = name;
        WriteSetting("label.txt", name);
        _lblStatus.Text = $"تم حفظ {Edition.NameCaption} ✓";
        if (_hub.State == HubConnectionState.Connected) _ = RegisterAsync();
        else Connect(lost: false);
    }

    // ---------- السيرفر ----------
    /// <summary>يتصل ويعيد المحاولة حتى ينجح؛ محاولة واحدة في كل وقت.</summary>
    private void Connect(bool lost)
    {
        if (_connecting?.IsCompleted != false) _connecting = ConnectAsync(lost);
    }

    private async Task ConnectAsync(bool lost)
    {
        var waiting = lost ? "انقطع الاتصال... جاري إعادة الاتصال" : "غير متصل بالسيرفر - إعادة المحاولة بعد قليل...";
        if (lost) _lblStatus.Text = waiting;
        while (!IsDisposed)
        {
            try
            {
                await _hub.StartAsync();
                await RegisterAsync();
                return;
            }
            catch when (!IsDisposed) { _lblStatus.Text = waiting; }
            await Task.Delay(RetryDelay);
        }
    }

    private async Task RegisterAsync()
    {
        var id = await _hub.InvokeAsync<string?>("RegisterAgent", _agentId, Edition.Code, _label, AppVersionInfo.Current);
        if (id == null)
        {
            _lblStatus.Text = "تعذر تسجيل الجهاز في السيرفر";
            return;
        }
        _agentId = id;
        WriteSetting("id.txt", id);
        _lblId.Text = id;
        _lblStatus.Text = "متصل ✓";
    }

    // ---------- جلسة التحكم ----------
    private async Task AskSessionAsync(string viewer)
    {
        bool allowed;
        using (var approve = new ApproveForm(viewer)) allowed = approve.ShowDialog(this) == DialogResult.Yes;
        await _hub.InvokeAsync("AnswerSession", allowed);
        if (allowed) SetSession(viewer);
    }

    /// <summary>يبدأ الجلسة باسم المساعد، أو ينهيها (null) ويرجع الشكل العادي.</summary>
    private void SetSession(string? viewer)
    {
        _session?.Cancel();
        _session = viewer == null ? null : new CancellationTokenSource();
        _btnEnd.Enabled = _btnSendFile.Enabled = viewer != null;
        UpdateSessionLook(viewer != null);
        _lblStatus.Text = viewer == null ? "متصل ✓" : $"● جلسة تحكم نشطة بواسطة: {viewer}";
        if (_session != null) _ = StreamAsync(_session.Token);
    }

    /// <summary>يرسل الشاشة إطاراً بعد إطار: الإطار التالي بعد FrameAck أو بعد مهلة قصيرة.</summary>
    private async Task StreamAsync(CancellationToken stop)
    {
        _keyFrame = true;
        while (!stop.IsCancellationRequested)
        {
            var keyFrame = _keyFrame;
            _keyFrame = false;
            FramePacket? frame = null;
            try { frame = await Task.Run(() => _tiles.Capture(keyFrame)); }
            catch { _keyFrame |= keyFrame; }   // شاشة القفل مثلاً: أعد المحاولة بعد المهلة
            _frameAck = new TaskCompletionSource<bool>();
            if (frame != null)
                try { await _hub.InvokeAsync("SendFrame", frame, stop); }
                catch { return; }   // انتهت الجلسة أو انقطع الاتصال
            await Task.WhenAny(_frameAck.Task, Task.Delay(AckTimeout, stop));
        }
    }

    // ---------- إرسال الملفات للمساعد ----------
    internal async Task SendFilesAsync(string[] files)
    {
        int sent = 0;
        for (int i = 0; i < files.Length; i++)
        {
            var name = Path.GetFileName(files[i]);
            var prefix = files.Length > 1 ? $"({i + 1}/{files.Length}) " : "";
            if (new FileInfo(files[i]).Length > TransferLimits.MaxFileSize)
            {
                _lblTransfer.Text = $"{prefix}«{name}» أكبر من الحد المسموح (95 ميجا)";
                continue;
            }
            _lblTransfer.Text = $"{prefix}جاري إرسال: {name}";
            try
            {
                using var body = new StreamContent(File.OpenRead(files[i]));
                var url = $"{ServerUrl}/files/{_agentId}?name={Uri.EscapeDataString(name)}";
                using var response = await Http.PostAsync(url, body);
                response.EnsureSuccessStatusCode();
                _lblTransfer.Text = $"{prefix}تم إرسال: {name}";
                sent++;
            }
            catch (Exception ex) { _lblTransfer.Text = $"{prefix}تعذر إرسال «{name}»: {ex.Message}"; }
        }
        if (files.Length > 1) _lblTransfer.Text = $"تم إرسال {sent} من {files.Length} ملفات";
    }

    /// <summary>أحداث السيرفر تصل على خيط آخر: نفّذها على خيط الواجهة.</summary>
    private void Ui(Action action)
    {
        if (IsHandleCreated && !IsDisposed) BeginInvoke(action);
    }

    // ---------- التشغيل مع ويندوز وإعادة الضبط ----------
    private static void SetStartup(bool on)
    {
        using var run = Registry.CurrentUser.CreateSubKey(RunKey);
        if (on) run.SetValue(Edition.AppName, $"\"{Application.ExecutablePath}\" --minimized");
        else run.DeleteValue(Edition.AppName, false);
    }

    private void ResetProgram()
    {
        var question = $"سيتم حذف إعدادات البرنامج (رقم الجهاز و{Edition.NameCaption}) وإعادة تشغيله. هل تريد المتابعة؟";
        if (MessageBox.Show(this, AgentLang.T(question), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2, AgentLang.BoxOptions) != DialogResult.Yes) return;
        WriteSetting("id.txt", null);
        WriteSetting("label.txt", null);
        Application.Restart();
    }

    // ---------- الإعدادات: ملف لكل قيمة بجانب lang.txt ----------
    private static string SettingPath(string name) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Edition.AppName, name);

    private static string? ReadSetting(string name)
    {
        try { return File.ReadAllText(SettingPath(name)).Trim(); }
        catch { return null; }
    }

    private static void WriteSetting(string name, string? value)
    {
        var path = SettingPath(name);
        if (value == null) { File.Delete(path); return; }
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, value);
    }
}
