using System.Drawing;
using System.Windows.Forms;
using CalnoVo.Agent.School;
using CalnoVo.Shared;
using Xunit;
using static CalnoVo.Agent.Tests.Window;

namespace CalnoVo.Agent.Tests;

[Collection("stand-in")]
public class ServerTests
{
    private readonly StandIn _server;

    public ServerTests(StandIn server)
    {
        _server = server;
        ClearSettings();
    }

    [Fact]
    public void Saved_name_registers_shows_the_id_and_keeps_it()
    {
        string id;
        using (var form = Connected()) id = form._lblId.Text;
        Assert.Matches("^[0-9]+$", id);
        var agent = _server.Agent(id);
        Assert.Equal("مدرسة الأمل", agent.GetProperty("label").GetString());
        Assert.Equal("school", agent.GetProperty("edition").GetString());

        using var restarted = Open();
        Assert.Equal("جاري الاتصال بالسيرفر...", restarted._lblStatus.Text);
        WaitFor(() => restarted._lblStatus.Text == "متصل ✓");
        Assert.Equal(id, restarted._lblId.Text);
    }

    [Fact]
    public void Allowed_session_streams_the_screen_takes_input_and_the_helper_ends_it()
    {
        using var form = Connected();
        var id = form._lblId.Text;
        var screen = Screen.PrimaryScreen.Bounds;
        const int size = ScreenTiles.TileSize;
        var allTiles = (screen.Width + size - 1) / size * ((screen.Height + size - 1) / size);

        Assert.Contains("«Ahmed»", RequestSession(form, "Ahmed", allow: true));
        Assert.Equal("● جلسة تحكم نشطة بواسطة: Ahmed", form._lblStatus.Text);
        Assert.True(form._btnEnd.Enabled && form._btnSendFile.Enabled);
        Assert.Equal(Color.White, form._btnEnd.ForeColor);
        WaitFor(() => LastFrame(id) is { } frame && !frame.GetProperty("keyFrame").GetBoolean());
        Assert.Equal(allTiles, Directory.GetFiles(Path.Combine(_server.DataDir, id, "tiles")).Length);
        Assert.True(LastFrame(id)!.Value.GetProperty("tiles").GetInt32() < allTiles);

        _server.Post($"/agents/{id}/keyframe");
        WaitFor(() => LastFrame(id)!.Value.GetProperty("keyFrame").GetBoolean());
        Assert.Equal(allTiles, LastFrame(id)!.Value.GetProperty("tiles").GetInt32());

        _server.Post($"/agents/{id}/input", "{\"kind\":0,\"x\":0.5,\"y\":0.25}");
        WaitFor(() => Cursor.Position == new Point((screen.Width - 1) / 2, (screen.Height - 1) / 4));

        _server.Post($"/agents/{id}/end");
        WaitFor(() => form._lblStatus.Text == "متصل ✓");
        Assert.False(form._btnEnd.Enabled);
        Assert.Equal(Color.DimGray, form._btnEnd.ForeColor);
    }

    [Fact]
    public void Denied_request_starts_nothing_and_the_end_button_ends_an_allowed_one()
    {
        using var form = Connected();
        var id = form._lblId.Text;
        Cursor.Position = Point.Empty;
        _server.Post($"/agents/{id}/input", "{\"kind\":0,\"x\":0.5,\"y\":0.5}");

        RequestSession(form, "Ahmed", allow: false);   // reaches the agent after the input
        Assert.Equal(Point.Empty, Cursor.Position);
        WaitFor(() => _server.Agent(id).GetProperty("session").GetString() == "denied");
        Assert.Equal("متصل ✓", form._lblStatus.Text);
        Assert.False(form._btnEnd.Enabled);
        Assert.Null(LastFrame(id));

        RequestSession(form, "Sara", allow: true);
        form._btnEnd.PerformClick();
        Assert.Equal("متصل ✓", form._lblStatus.Text);
        Assert.False(form._btnSendFile.Enabled);
        WaitFor(() => _server.Agent(id).GetProperty("session").GetString() == "ended");
    }

    [Fact]
    public void Files_are_uploaded_byte_for_byte_and_one_over_the_limit_is_refused()
    {
        using var form = Connected();
        var id = form._lblId.Text;
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var small = Path.Combine(folder, "تقرير 1.bin");
        File.WriteAllBytes(small, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
        var big = Path.Combine(folder, "big.iso");
        using (var sparse = File.Create(big)) sparse.SetLength(TransferLimits.MaxFileSize + 1);
        var texts = new List<string>();
        form._lblTransfer.TextChanged += (_, _) => texts.Add(form._lblTransfer.Text);

        var sending = form.SendFilesAsync(new[] { big, small });
        WaitFor(() => sending.IsCompleted);
        Assert.Contains("(1/2) «big.iso» أكبر من الحد المسموح (95 ميجا)", texts);
        Assert.Contains("(2/2) تم إرسال: تقرير 1.bin", texts);
        Assert.Equal("تم إرسال 1 من 2 ملفات", form._lblTransfer.Text);
        Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(Path.Combine(_server.DataDir, id, "files", "تقرير 1.bin")));
        Assert.Equal(new[] { "تقرير 1.bin" }, _server.Agent(id).GetProperty("files").EnumerateArray().Select(f => f.GetString()));
    }

    private SchoolForm Connected()
    {
        var form = Open();
        form._txtLabel.Text = "مدرسة الأمل";
        form._btnSave.PerformClick();
        WaitFor(() => form._lblStatus.Text == "متصل ✓");
        return form;
    }

    /// <summary>The helper asks; the real ApproveForm is answered by its own button. Returns its question.</summary>
    private string RequestSession(SchoolForm form, string viewer, bool allow)
    {
        var question = "";
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            if (Application.OpenForms.OfType<ApproveForm>().FirstOrDefault() is not { } approve) return;
            timer.Dispose();
            question = approve.Controls.OfType<Label>().Single().Text;
            approve.Controls.OfType<Button>().Single(b => b.DialogResult == (allow ? DialogResult.Yes : DialogResult.No)).PerformClick();
        };
        timer.Start();
        _server.Post($"/agents/{form._lblId.Text}/session?viewer={viewer}");
        WaitFor(() => question != "" && (!allow || form._btnEnd.Enabled));
        return question;
    }

    private System.Text.Json.JsonElement? LastFrame(string id) =>
        _server.Agent(id).GetProperty("lastFrame") is { ValueKind: System.Text.Json.JsonValueKind.Object } frame ? frame : null;
}
