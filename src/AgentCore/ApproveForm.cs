/*
 * Shows a modal prompt asking whether a named viewer may take control. Allow returns Yes, while
 * Deny, Escape or a 30-second countdown reaching zero return No. The timer starts once the window
 * is shown and is disposed on close. The window is laid out in Arabic, right to left, and
 * AgentLang.Apply then translates and mirrors it when English is on.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CalnoVo.Agent;

/// <summary>نافذة سماح الدخول - عربية من اليمين لليسار، مع مؤقت وزر رفض.</summary>
internal sealed class ApproveForm : Form
{
    private readonly Button _btnAllow;
    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 1000 };
    /// <summary>
    /// Remaining seconds, decreased once per tick and shown on the deny button.
    /// </summary>
    private int _seconds = 30;

    public ApproveForm(string viewerName, bool rememberNote = false)
    {
        Text = "طلب دخول - المساعدة عن بعد";
        if (AppIcon.Value != null) Icon = AppIcon.Value;
        RightToLeft = RightToLeft.Yes;
        RightToLeftLayout = true;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
        ShowInTaskbar = true;
        // The optional note adds 22 pixels, which grow the client area and the label and move both
        // buttons down.
        int extra = rememberNote ? 22 : 0;
        ClientSize = new Size(440, 190 + extra);
        Font = new Font("Segoe UI", 11);

        // A blank viewer name falls back to a generic title. In English, the newlines collapse
        // under Norm, so the text matches the matching approve template.
        var lbl = new Label
        {
            Text = $"يطلب «{(string.IsNullOrWhiteSpace(viewerName) ? "المساعدة عن بعد" : viewerName)}» الدخول إلى جهازك والتحكم به.\n\nهل تسمح بذلك؟" + (rememberNote ? "\n(بعد السماح لن يُطلب منك مرة ثانية)" : ""),
            Dock = DockStyle.Top,
            Height = 105 + extra,
            Padding = new Padding(14, 14, 14, 0)
        };
        _btnAllow = new Button { Text = "سماح", DialogResult = DialogResult.Yes, Size = new Size(130, 40), Location = new Point(135, 125 + extra), BackColor = Color.FromArgb(0x16, 0xA3, 0x4A), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
        var btnDeny = new Button { Text = $"رفض ({_seconds})", DialogResult = DialogResult.No, Size = new Size(130, 40), Location = new Point(280, 125 + extra) };

        Controls.Add(lbl); Controls.Add(_btnAllow); Controls.Add(btnDeny);
        // Escape presses Deny and closes with No.
        CancelButton = btnDeny;

        _timer.Tick += (_, _) =>
        {
            _seconds--;
            btnDeny.Text = $"رفض ({_seconds})";
            // Reaching zero ends the same way as Deny.
            if (_seconds <= 0) { _timer.Stop(); DialogResult = DialogResult.No; Close(); }
        };
        // The countdown starts only once the window is visible, after the alert sound and
        // activation.
        Shown += (_, _) => { System.Media.SystemSounds.Exclamation.Play(); Activate(); _timer.Start(); };
        FormClosed += (_, _) => _timer.Dispose();
        // Called last so every child already exists when the tree is hooked.
        AgentLang.Apply(this);
    }
}
