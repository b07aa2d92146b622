using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CalnoVo.Shared;

namespace CalnoVo.Agent;

/// <summary>الشاشة الرئيسية مقسّمة لقطع ثابتة؛ يتذكر آخر صورة ليرسل القطع التي تغيّرت فقط.</summary>
internal sealed class ScreenTiles
{
    public const int TileSize = 128;

    private int[]? _last;

    public FramePacket Capture(bool keyFrame)
    {
        var bounds = Screen.PrimaryScreen.Bounds;
        using var shot = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(shot)) g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        return Next(shot, keyFrame);
    }

    /// <summary>إطار مفتاحي: كل القطع؛ غير ذلك: القطع التي تغيّرت بكسلاتها منذ آخر صورة.</summary>
    public FramePacket Next(Bitmap shot, bool keyFrame)
    {
        var data = shot.LockBits(new Rectangle(Point.Empty, shot.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        var pixels = new int[shot.Width * shot.Height];
        Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
        shot.UnlockBits(data);

        var frame = new FramePacket
        {
            ScreenWidth = shot.Width,
            ScreenHeight = shot.Height,
            KeyFrame = keyFrame || _last?.Length != pixels.Length
        };
        for (int y = 0; y < shot.Height; y += TileSize)
            for (int x = 0; x < shot.Width; x += TileSize)
            {
                var tile = new Rectangle(x, y, Math.Min(TileSize, shot.Width - x), Math.Min(TileSize, shot.Height - y));
                if (frame.KeyFrame || Changed(pixels, shot.Width, tile))
                    frame.Tiles.Add(new FrameTile { X = x, Y = y, Width = tile.Width, Height = tile.Height, Data = Jpeg(shot, tile) });
            }
        _last = pixels;
        return frame;
    }

    private bool Changed(int[] pixels, int width, Rectangle tile)
    {
        for (int y = tile.Top; y < tile.Bottom; y++)
            for (int i = y * width + tile.Left; i < y * width + tile.Right; i++)
                if (pixels[i] != _last![i]) return true;
        return false;
    }

    private static byte[] Jpeg(Bitmap shot, Rectangle tile)
    {
        using var part = shot.Clone(tile, shot.PixelFormat);
        using var stream = new MemoryStream();
        part.Save(stream, ImageFormat.Jpeg);
        return stream.ToArray();
    }
}
