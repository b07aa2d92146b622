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
        using (var form = Open())
        {
            form._txtLabel.Text = "مدرسة الأمل";
            form._btnSave.PerformClick();
            WaitFor(() => form._lblStatus.Text == "متصل ✓");
            id = form._lblId.Text;
        }
        Assert.Matches("^[0-9]+$", id);
        var agent = _server.Agent(id);
        Assert.Equal("مدرسة الأمل", agent.GetProperty("label").GetString());
        Assert.Equal("school", agent.GetProperty("edition").GetString());

        using var restarted = Open();
        Assert.Equal("جاري الاتصال بالسيرفر...", restarted._lblStatus.Text);
        WaitFor(() => restarted._lblStatus.Text == "متصل ✓");
        Assert.Equal(id, restarted._lblId.Text);
    }
}
