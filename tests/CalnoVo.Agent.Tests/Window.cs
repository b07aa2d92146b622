using System.Reflection;
using System.Windows.Forms;
using CalnoVo.Agent.School;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalnoVo.Agent.Tests;

/// <summary>يفتح نافذة المدرسة كما يبنيها البرنامج، في مجلد إعدادات مؤقت.</summary>
internal static class Window
{
    static Window() => AgentLang.Load();

    public static string SettingsFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Edition.AppName);

    public static SchoolForm Open()
    {
        var form = new SchoolForm(false);
        form.Show();
        return form;
    }

    public static void Click(LinkLabel link) =>
        typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
}
