using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CalnoVo.Shared;

namespace CalnoVo.Agent;

/// <summary>ينفّذ على هذا الجهاز الفأرة ولوحة المفاتيح القادمة من المساعد.</summary>
internal static class RemoteInput
{
    private const uint WheelFlag = 0x0800;
    private const uint KeyUpFlag = 0x0002;

    [DllImport("user32.dll")]
    private static extern void mouse_event(uint flags, int dx, int dy, int data, UIntPtr extraInfo);

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte key, byte scan, uint flags, UIntPtr extraInfo);

    public static void Apply(InputPacket input)
    {
        if (input.Kind is InputKind.KeyDown or InputKind.KeyUp)
        {
            keybd_event((byte)input.KeyCode, 0, input.Kind == InputKind.KeyUp ? KeyUpFlag : 0, UIntPtr.Zero);
            return;
        }
        // X و Y نسبة من الشاشة (0..1)
        var screen = Screen.PrimaryScreen.Bounds;
        Cursor.Position = new Point(screen.X + (int)(input.X * (screen.Width - 1)), screen.Y + (int)(input.Y * (screen.Height - 1)));
        // الضغط: يسار 0x02، يمين 0x08، وسط 0x20؛ والرفع ضعف الضغط
        uint down = input.Button switch { MouseBtn.Right => 0x08u, MouseBtn.Middle => 0x20u, _ => 0x02u };
        if (input.Kind == InputKind.MouseDown) mouse_event(down, 0, 0, 0, UIntPtr.Zero);
        else if (input.Kind == InputKind.MouseUp) mouse_event(down << 1, 0, 0, 0, UIntPtr.Zero);
        else if (input.Kind == InputKind.MouseWheel) mouse_event(WheelFlag, 0, 0, input.Delta, UIntPtr.Zero);
    }
}
