/*
 * Extracts the running executable's associated icon once at type initialization; it is null if
 * extraction throws, so callers check before using it.
 */
namespace CalnoVo.Agent;

internal static class AppIcon
{
    private static System.Drawing.Icon? Load()
    {
        try { return System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath); }
        catch { return null; }
    }

    public static readonly System.Drawing.Icon? Value = Load();
}
