using System.Drawing;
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

    [Fact]
    public void Tiles_key_frame_has_every_tile_later_frames_only_the_changed_ones()
    {
        var tiles = new ScreenTiles();
        using var shot = new Bitmap(300, 200);

        var first = tiles.Next(shot, keyFrame: false);
        Assert.True(first.KeyFrame);
        Assert.Equal(6, first.Tiles.Count);
        Assert.Equal((256, 128, 44, 72), (first.Tiles[5].X, first.Tiles[5].Y, first.Tiles[5].Width, first.Tiles[5].Height));
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, first.Tiles[5].Data.Take(2));

        Assert.Empty(tiles.Next(shot, keyFrame: false).Tiles);
        shot.SetPixel(200, 150, Color.Red);
        var changed = Assert.Single(tiles.Next(shot, keyFrame: false).Tiles);
        Assert.Equal((128, 128), (changed.X, changed.Y));
        Assert.Equal(6, tiles.Next(shot, keyFrame: true).Tiles.Count);
    }
}
