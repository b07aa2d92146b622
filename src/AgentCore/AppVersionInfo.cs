/*
 * Keeps the version as text and as a Version parsed once at type initialization.
 */
namespace CalnoVo.Agent;

internal static class AppVersionInfo
{
    public const string Current = "1.40.0";

    public static readonly Version Value = Version.Parse(Current);
}
