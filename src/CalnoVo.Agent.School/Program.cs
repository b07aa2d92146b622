using System;
using CalnoVo.Agent;

namespace CalnoVo.Agent.School;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        // تصميم المدرسة: هوية بصرية مستقلة، نفس النواة والخادم.
        AgentApp.Run(EditionKind.School, args,
            startMinimized => new SchoolForm(startMinimized));
    }
}
