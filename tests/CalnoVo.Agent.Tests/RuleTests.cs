using CalnoVo.Shared;
using Xunit;

namespace CalnoVo.Agent.Tests;

public class RuleTests
{
    [Fact]
    public void AgentLang_fills_templates_in_english_only()
    {
        AgentLang.Switch(true);
        try
        {
            Assert.Equal("(1/2) Sending: a.txt", AgentLang.T("(1/2) جاري إرسال: a.txt"));
            Assert.Equal("Sent 3 of 4 files", AgentLang.T("تم إرسال 3 من 4 ملفات"));
            Assert.Equal("“big.iso” is larger than the allowed size (95 MB)", AgentLang.T("«big.iso» أكبر من الحد المسموح (95 ميجا)"));
            Assert.Equal("● Remote session active by: Ali", AgentLang.T("● جلسة تحكم نشطة بواسطة: Ali"));
            Assert.Equal("كلام غير معروف", AgentLang.T("كلام غير معروف"));
        }
        finally { AgentLang.Switch(false); }
        Assert.Equal("تم إرسال 3 من 4 ملفات", AgentLang.T("تم إرسال 3 من 4 ملفات"));
    }

    [Fact]
    public void Protocol_accepts_only_known_editions_and_media()
    {
        Assert.True(AgentEditions.IsValid(AgentEditions.School));
        Assert.True(AgentEditions.IsValid("web"));
        Assert.False(AgentEditions.IsValid("School"));
        Assert.False(AgentEditions.IsValid(""));
        Assert.True(MediaKinds.IsValid(MediaKinds.Audio));
        Assert.False(MediaKinds.IsValid(MediaKinds.ViewerCamera));
    }
}
