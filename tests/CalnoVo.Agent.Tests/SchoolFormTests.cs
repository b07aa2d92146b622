using System.Windows.Forms;
using CalnoVo.Agent.School;
using Microsoft.Win32;
using Xunit;
using static CalnoVo.Agent.Tests.Window;

namespace CalnoVo.Agent.Tests;

public class SchoolFormTests
{
    public SchoolFormTests() => ClearSettings();

    [Fact]
    public void Start_shows_title_version_language_link_and_no_id()
    {
        using var form = Open();
        Assert.Equal("المساعدة عن بعد", form.Text);
        Assert.Equal("المساعدة عن بعد", form._lblHeader.Text);
        Assert.Equal("الإصدار 1.40.0", form._lblVersion.Text);
        Assert.Equal("English", form._lnkLang.Text);
        Assert.Equal("---", form._lblId.Text);
        Assert.Equal("اكتب اسم المدرسة ثم اضغط «حفظ» للاتصال", form._lblStatus.Text);
        Assert.False(form._btnEnd.Enabled);
        using var minimized = new SchoolForm(startMinimized: true);   // Xvfb has no window manager to minimize a shown window
        Assert.Equal(FormWindowState.Minimized, minimized.WindowState);
    }

    [Fact]
    public void School_name_needs_three_letters_and_is_kept()
    {
        using (var form = Open())
        {
            form._txtLabel.Text = "ab";
            form._btnSave.PerformClick();
            Assert.Equal("اكتب اسم المدرسة (3 أحرف على الأقل)", form._lblStatus.Text);
            Assert.False(File.Exists(Path.Combine(SettingsFolder, "label.txt")));

            var texts = new List<string>();   // with no server the connect that follows may fail at once
            form._lblStatus.TextChanged += (_, _) => texts.Add(form._lblStatus.Text);
            form._txtLabel.Text = "  مدرسة النور ";
            form._btnSave.PerformClick();
            Assert.Equal("تم حفظ اسم المدرسة ✓", texts[0]);
        }
        using var again = Open();
        Assert.Equal("مدرسة النور", again._txtLabel.Text);
    }

    [Fact]
    public void Unreachable_server_is_shown_and_tried_again_by_itself()
    {
        using var form = Open();
        form._txtLabel.Text = "مدرسة النور";
        form._btnSave.PerformClick();
        WaitFor(() => form._lblStatus.Text == "غير متصل بالسيرفر - إعادة المحاولة بعد قليل...");
        Assert.Equal("---", form._lblId.Text);

        using var server = new StandIn();
        WaitFor(() => form._lblStatus.Text == "متصل ✓");
    }

    [Fact]
    public void Start_with_windows_writes_and_removes_the_run_value()
    {
        const string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        using var form = Open();
        form._chkStartup.Checked = true;
        using (var run = Registry.CurrentUser.OpenSubKey(runKey))
            Assert.EndsWith(".exe\" --minimized", (string)run!.GetValue("CalnoVoSchool"));
        using (var again = Open()) Assert.True(again._chkStartup.Checked);

        form._chkStartup.Checked = false;
        using (var run = Registry.CurrentUser.OpenSubKey(runKey))
            Assert.Null(run!.GetValue("CalnoVoSchool"));
    }

    [Fact]
    public void Language_link_turns_the_window_english_and_back()
    {
        using var form = Open();
        form._txtLabel.Text = "ab";
        form._btnSave.PerformClick();

        Click(form._lnkLang);
        Assert.Equal("Remote Help", form._lblHeader.Text);
        Assert.Equal("Version 1.40.0", form._lblVersion.Text);
        Assert.Equal("Enter the school name (at least 3 characters)", form._lblStatus.Text);
        Assert.Equal("عربي", form._lnkLang.Text);
        Assert.Equal(RightToLeft.No, form.RightToLeft);
        Assert.Equal("en", File.ReadAllText(Path.Combine(SettingsFolder, "lang.txt")));

        Click(form._lnkLang);
        Assert.Equal("المساعدة عن بعد", form._lblHeader.Text);
        Assert.Equal("اكتب اسم المدرسة (3 أحرف على الأقل)", form._lblStatus.Text);
        Assert.Equal("English", form._lnkLang.Text);
        Assert.Equal(RightToLeft.Yes, form.RightToLeft);
        Assert.Equal("ar", File.ReadAllText(Path.Combine(SettingsFolder, "lang.txt")));
    }
}
