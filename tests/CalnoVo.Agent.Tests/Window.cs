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

    public static void ClearSettings()
    {
        if (Directory.Exists(SettingsFolder)) Directory.Delete(SettingsFolder, true);
    }

    /// <summary>Pumps the window's messages until done() or 20 s.</summary>
    public static void WaitFor(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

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
