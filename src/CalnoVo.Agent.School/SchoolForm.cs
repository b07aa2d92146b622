using System.Drawing;
using System.Windows.Forms;

namespace CalnoVo.Agent.School;

/// <summary>
/// تصميم المدارس:
/// هوية بصرية مستقلة (أزرق)، واجهة عربية RTL كاملة.
/// نفس السلوك والخادم — تصميم مختلف فقط.
/// </summary>
internal sealed class SchoolForm : MainForm
{
    // لون هوية المدرسة
    private static readonly Color Blue = Color.FromArgb(30, 64, 175);

    public SchoolForm(bool startMinimized) : base(startMinimized) { }

    protected override void BuildUi()
    {
        Text = "المساعدة عن بعد";
        if (AppIcon.Value != null) Icon = AppIcon.Value;
        RightToLeft = RightToLeft.Yes;
        RightToLeftLayout = true;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(430, 470);
        Font = new Font("Segoe UI", 10.5f);
        BackColor = Color.White;

        // شريط عنوان أزرق (في المنتصف)
        _lblHeader.Dock = DockStyle.Top;
        _lblHeader.Height = 60;
        _lblHeader.TextAlign = ContentAlignment.MiddleCenter;
        _lblHeader.Font = new Font("Segoe UI", 15f, FontStyle.Bold);
        _lblHeader.BackColor = Blue;
        _lblHeader.ForeColor = Color.White;

        // ----- المحتوى -----
        var panel = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            Padding = new Padding(20, 12, 20, 12),
            RightToLeft = RightToLeft.Yes,
        };

        _lblId.Font = new Font("Consolas", 24f, FontStyle.Bold);
        _lblId.ForeColor = Blue;
        _lblId.AutoSize = true;
        _lblId.RightToLeft = RightToLeft.No;

        var labelRow = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
        _txtLabel.Width = 270;
        _btnSave.Text = "حفظ"; _btnSave.AutoSize = true;
        labelRow.Controls.Add(_txtLabel);
        labelRow.Controls.Add(_btnSave);

        _chkStartup.Text = "تشغيل البرنامج مع بدء ويندوز"; _chkStartup.AutoSize = true;

        _lblStatus.AutoSize = true;
        _lblStatus.MaximumSize = new Size(380, 0);
        _lblStatus.Margin = new Padding(3, 14, 3, 6);

        // زرّا الإجراءات — زر الإنهاء بتصميم مسطّح
        _btnEnd.Text = "إنهاء الجلسة"; _btnEnd.Size = new Size(160, 38);
        _btnEnd.FlatStyle = FlatStyle.Flat;
        _btnEnd.Margin = new Padding(0, 0, 0, 0);
        _btnSendFile.Text = "إرسال ملفات"; _btnSendFile.Size = new Size(190, 38);
        _btnSendFile.Margin = new Padding(10, 0, 0, 0);

        var actions = new FlowLayoutPanel
        {
            AutoSize = true,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            Margin = new Padding(0, 6, 0, 0)
        };
        actions.Controls.Add(_btnEnd);
        actions.Controls.Add(_btnSendFile);

        _lblTransfer.AutoSize = true;
        _lblTransfer.MaximumSize = new Size(380, 0);
        _lblTransfer.Margin = new Padding(3, 8, 3, 3);

        panel.Controls.Add(Caption("الرقم المعرف"));
        panel.Controls.Add(_lblId);
        panel.Controls.Add(Caption("اسم المدرسة / الجهة (إجباري)"));
        panel.Controls.Add(labelRow);
        panel.Controls.Add(_chkStartup);
        panel.Controls.Add(_lblStatus);
        panel.Controls.Add(actions);
        panel.Controls.Add(_lblTransfer);

        Controls.Add(panel);
        Controls.Add(BuildFooter());
        Controls.Add(_lblHeader);
    }

    protected override void UpdateSessionLook(bool sessionActive)
    {
        _btnEnd.BackColor = sessionActive ? Blue : Color.Gainsboro;
        _btnEnd.ForeColor = sessionActive ? Color.White : Color.DimGray;
    }

    /// <summary>شريط رفيع أسفل النافذة: معلومات النسخة + إعادة الضبط + اللغة.</summary>
    private Control BuildFooter()
    {
        var footer = new Panel { Dock = DockStyle.Bottom, Height = 34, BackColor = Color.FromArgb(243, 244, 246) };

        _lblVersion.AutoSize = true;
        _lblVersion.ForeColor = Color.Gray;
        _lblVersion.Location = new Point(12, 9);

        _lnkReset.Text = "إعادة ضبط البرنامج"; _lnkReset.AutoSize = true;
        _lnkReset.LinkColor = Color.DimGray;
        _lnkReset.Location = new Point(250, 8);

        _lnkLang.AutoSize = true;
        _lnkLang.LinkColor = Blue;
        _lnkLang.Location = new Point(165, 8);

        footer.Controls.Add(_lblVersion);
        footer.Controls.Add(_lnkReset);
        footer.Controls.Add(_lnkLang);
        return footer;
    }

    private static Label Caption(string text) => new Label
    {
        Text = text,
        AutoSize = true,
        ForeColor = Color.DimGray,
        Margin = new Padding(3, 10, 3, 0)
    };
}
