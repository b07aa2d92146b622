using CalnoVo.Shared;

namespace CalnoVo.Agent;

internal enum EditionKind { School }

/// <summary>الإصدار الذي يعمل الآن: اسم البرنامج ورمزه عند السيرفر وعنوان حقل الاسم.</summary>
internal static class Edition
{
    public static EditionKind Kind { get; set; }

    /// <summary>اسم مجلد الإعدادات وقيمة التشغيل مع ويندوز.</summary>
    public static string AppName => "CalnoVo" + Kind;

    public static string Code => AgentEditions.School;

    public static string NameCaption => "اسم المدرسة";
}
