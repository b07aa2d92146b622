using System.Windows.Forms;

namespace CalnoVo.Agent;

/// <summary>بداية كل الإصدارات: نفس النواة، وكل إصدار يعطي نافذته.</summary>
internal static class AgentApp
{
    public static void Run(EditionKind kind, string[] args, Func<bool, MainForm> createForm)
    {
        Edition.Kind = kind;
        AgentLang.Load();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(createForm(args.Contains("--minimized")));
    }
}
