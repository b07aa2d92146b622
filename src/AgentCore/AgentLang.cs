/*
 * Stores the user's UI language choice in a per-user file. When English is on, it rewrites Arabic
 * control text into English and mirrors right-to-left layout on registered screens. Apply
 * registers a root screen, Hook walks its control tree once to record original direction settings
 * and subscribe to text changes and added children, and Render pushes the current language down
 * the tree. Translate tries an exact lookup of the whitespace-normalized text first, then the
 * patterns built from EnTemplates. The Arabic text is remembered per control when translated, so
 * switching back can restore it.
 */
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CalnoVo.Agent;

internal static class AgentLang
{
    /// <summary>
    /// Built lazily on first access through Templates and then reused, so the regexes are compiled
    /// once per process.
    /// </summary>
    private static List<(Regex Re, string En)>? _templates;
    private static List<(Regex Re, string En)> Templates => _templates ??= BuildTemplates();

    /// <summary>
    /// Stays false until Load finds the file containing "en"; afterwards only Switch changes it.
    /// </summary>
    public static bool IsEn { get; private set; }

    /// <summary>
    /// The language file sits under the roaming application data folder, in a subfolder named by
    /// Edition.AppName.
    /// </summary>
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Edition.AppName, "lang.txt");

    public static void Load()
    {
        // A missing file, a read error or any content other than "en" after trimming all leave the
        // language as Arabic.
        try { IsEn = File.Exists(FilePath) && File.ReadAllText(FilePath).Trim() == "en"; }
        catch { IsEn = false; }
    }

    public static void Save(bool english)
    {
        // Write failures are swallowed, so the choice then only lasts for the current run.
        try { Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!); File.WriteAllText(FilePath, english ? "en" : "ar"); }
        catch { }
    }

    /// <summary>اتجاه صناديق الرسائل حسب اللغة المختارة.</summary>
    public static MessageBoxOptions BoxOptions => IsEn ? 0 : MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;

    /// <summary>ترجمة نص لو اللغة إنجليزية.</summary>
    public static string T(string text) => IsEn ? (Translate(text) ?? text) : text;

    // ---------- أدوات الترجمة ----------
    private static readonly Regex Arabic = new(@"[\u0600-\u06FF]", RegexOptions.Compiled);
    private static readonly Regex Spaces = new(@"\s+", RegexOptions.Compiled);

    /// <summary>
    /// Collapses every whitespace run, newlines included, into one space. This lets multi-line text
    /// such as "a\n\nb" match a single-spaced key "a b".
    /// </summary>
    static string Norm(string s) => Spaces.Replace(s, " ").Trim();

    static string? Translate(string text)
    {
        // Null means "keep as is", and T falls back to the original text in that case; text with
        // no Arabic letter is never touched.
        if (string.IsNullOrEmpty(text) || !Arabic.IsMatch(text)) return null;
        var key = Norm(text);
        if (En.TryGetValue(key, out var hit)) return hit;
        // Templates are tried longest pattern first, and the first full match wins.
        foreach (var (re, tpl) in Templates)
        {
            var m = re.Match(key);
            if (!m.Success) continue;
            var outText = tpl;
            for (int i = 1; i < m.Groups.Count; i++)
            {
                var part = m.Groups[i].Value;
                // Group i fills placeholder {i-1}, and each captured piece is itself looked up in
                // En. Example: "اكتب اسم المدرسة (3 أحرف على الأقل)" captures "اسم المدرسة", which
                // maps to "the school name", giving "Enter the school name (at least 3
                // characters)".
                outText = outText.Replace("{" + (i - 1) + "}", En.TryGetValue(Norm(part), out var p) ? p : part);
            }
            return outText;
        }
        return null;
    }

    /// <summary>حوّل نمط النص العربي لـ regex: {0} / {#0} تصير مجموعات.</summary>
    static List<(Regex Re, string En)> BuildTemplates()
    {
        var list = new List<(Regex, string)>();
        foreach (var (arPat, enPat) in EnTemplates)
        {
            // Regex.Escape turns "{0}" into "\{0}" and "{#0}" into "\{\#0}" while leaving "}" as
            // is, which is the escaped form the replacements below search for. Only placeholders 0
            // to 9 are converted.
            var pat = Regex.Escape(Norm(arPat));
            for (int i = 0; i < 10; i++)
            {
                pat = pat.Replace("\\{\\#" + i + "}", @"(\d[\d,.]*)")
                         .Replace("\\{" + i + "}", @"(.*?)");
            }
            // Anchoring to the whole normalized string lets the lazy (.*?) groups still expand as
            // far as needed.
            list.Add((new Regex("^" + pat + "$", RegexOptions.Compiled | RegexOptions.Singleline), enPat));
        }
        // Sorting by pattern length decides which template wins when more than one could match the
        // same text.
        list.Sort((a, b) => b.Item1.ToString().Length.CompareTo(a.Item1.ToString().Length));
        return list;
    }

    // ---------- تغيير اللغة ----------
    private sealed class State
    {
        /// <summary>
        /// Holds Inherit when the control matched its parent, so restoring Arabic re-inherits
        /// instead of fixing a value.
        /// </summary>
        public RightToLeft Rtl;
        public bool? Layout;
        public FlowDirection? Flow;
        public string? Ar;       // النص الأصلي العربي (عندنا فقط)
        /// <summary>
        /// Compared with the control's current text to tell whether something else has changed it
        /// since the last translation.
        /// </summary>
        public string? En;       // آخر ترجمة وضعناها (لمعرفة إن النص تغيّر برا)
    }

    /// <summary>
    /// Entries are removed when their control is disposed.
    /// </summary>
    private static readonly Dictionary<Control, State> Known = new();
    /// <summary>
    /// Records each item's text when its strip is first hooked; that text is the source for both
    /// languages in Render.
    /// </summary>
    private static readonly Dictionary<ToolStripItem, string> ItemAr = new();
    /// <summary>
    /// Weak references let closed screens be collected; dead or disposed entries are pruned during
    /// Switch.
    /// </summary>
    private static readonly List<WeakReference<Control>> Roots = new();

    /// <summary>طبّق اللغة الحالية على شاشة وافتح الاشتراك على عناصرها.</summary>
    public static void Apply(Control root)
    {
        Roots.Add(new WeakReference<Control>(root));
        Hook(root);
        // In Arabic there is nothing to render, because the controls already carry their Arabic
        // text and direction.
        if (IsEn) Render(root);
    }

    /// <summary>بدّل لغة الشاشات المفتوحة الآن.</summary>
    public static void Switch(bool english)
    {
        // Choosing the current language does nothing and does not rewrite the file.
        if (english == IsEn) return;
        IsEn = english;
        Save(english);
        // Iterates over a copy because dead references are removed from Roots inside the loop.
        foreach (var wr in Roots.ToList())
        {
            if (wr.TryGetTarget(out var c) && !c.IsDisposed) Render(c);
            else Roots.Remove(wr);
        }
    }

    /// <summary>راقب إضافة عناصر جديدة في الشاشة (مثلاً بعد استلام ردود).</summary>
    private static void Hook(Control c)
    {
        // The guard captures each control's original settings only once, before any Render alters
        // them, and keeps event handlers from being attached twice.
        if (Known.ContainsKey(c)) return;
        Known[c] = new State
        {
            Rtl = c is Form || c.Parent == null || c.RightToLeft != c.Parent.RightToLeft ? c.RightToLeft : RightToLeft.Inherit,
            Layout = (c as Form)?.RightToLeftLayout,
            Flow = (c as FlowLayoutPanel)?.FlowDirection
        };
        // Removes the control's entry when it is disposed.
        c.Disposed += (_, _) => Known.Remove(c);
        // Text boxes are skipped so text the user types is never translated.
        if (c is not TextBoxBase)
            c.TextChanged += (_, _) => { if (IsEn) Fix(c); };
        // Children added later are hooked, and translated at once if English is active.
        c.ControlAdded += (_, e) => { if (e.Control is { } child) { Hook(child); if (IsEn) Render(child); } };
        if (c is ToolStrip ts)
            foreach (ToolStripItem it in ts.Items) ItemAr[it] = it.Text ?? "";
        foreach (Control child in c.Controls) Hook(child);
    }

    private static void Render(Control c)
    {
        // Hooking first guarantees a Known entry even for controls reached only through Render.
        Hook(c);
        var st = Known[c];
        if (IsEn)
        {
            if (c is Form f) f.RightToLeftLayout = false;
            c.RightToLeft = RightToLeft.No;
            // Only a recorded FlowLayoutPanel direction is mirrored, always from the original
            // value, so repeated renders do not flip it back and forth.
            if (c is FlowLayoutPanel flp && st.Flow is { } d) flp.FlowDirection = Mirror(d);
            if (c is not TextBoxBase) Fix(c);
        }
        else
        {
            c.RightToLeft = st.Rtl;
            if (c is Form f2 && st.Layout is { } l) f2.RightToLeftLayout = l;
            if (c is FlowLayoutPanel flp && st.Flow is { } d2) flp.FlowDirection = d2;
            // Restores Arabic only while the text is still the last translation, so text set by
            // other code in the meantime is kept.
            if (st.Ar != null && c.Text == st.En) SetText(c, st.Ar);
        }
        if (c is ToolStrip ts)
            foreach (ToolStripItem it in ts.Items)
                if (ItemAr.TryGetValue(it, out var ar)) it.Text = IsEn ? (Translate(ar) ?? ar) : ar;
        foreach (Control child in c.Controls) Render(child);
    }

    /// <summary>
    /// TopDown and BottomUp are returned unchanged.
    /// </summary>
    private static FlowDirection Mirror(FlowDirection d) => d switch
    {
        FlowDirection.RightToLeft => FlowDirection.LeftToRight,
        FlowDirection.LeftToRight => FlowDirection.RightToLeft,
        _ => d
    };

    /// <summary>وقت الإنجليزي: ترجم النص واحفظ العربي حتى نرجع له بسرعة.</summary>
    private static void Fix(Control c)
    {
        // Set while SetText assigns text, so the TextChanged it raises does not re-enter Fix.
        if (_busy) return;
        var en = Translate(c.Text);
        if (en == null || en == c.Text) return;
        // Controls without a Known entry are still translated, but their Arabic is not recorded
        // for restoring.
        if (Known.TryGetValue(c, out var st)) { st.Ar = c.Text; st.En = en; }
        SetText(c, en);
    }

    private static bool _busy;

    private static void SetText(Control c, string text)
    {
        _busy = true;
        try { c.Text = text; } finally { _busy = false; }
    }

    /// <summary>أنماط عربي ← إنجليزي. {0}..{9} جزء كلام كما هو، {#0} رقم.</summary>
    private static readonly (string Ar, string En)[] EnTemplates = new[]
    {
        ("الإصدار {0}", "Version {0}"),

        ("اكتب {0} ثم اضغط «حفظ» للاتصال", "Enter {0}, then press “Save” to connect"),

        ("اكتب {0} (3 أحرف على الأقل)", "Enter {0} (at least 3 characters)"),

        ("تم حفظ {0} ✓", "Saved {0} ✓"),

        ("● جلسة تحكم نشطة بواسطة: {0}", "● Remote session active by: {0}"),

        ("برنامج {0} يعمل بالفعل.", "{0} is already running."),

        ("سيتم حذف إعدادات البرنامج (رقم الجهاز و{0}) وإعادة تشغيله. هل تريد المتابعة؟", "The program settings (device ID and {0}) will be deleted and the program will restart.\nDo you want to continue?"),

        ("يطلب «{0}» الدخول إلى جهازك والتحكم به. هل تسمح بذلك؟", "\u200E“{0}” is requesting access to control your computer.\n\nDo you allow it?"),

        ("يطلب «{0}» الدخول إلى جهازك والتحكم به. هل تسمح بذلك؟ (بعد السماح لن يُطلب منك مرة ثانية)", "\u200E“{0}” is requesting access to control your computer.\n\nDo you allow it?\n(After you allow, you won't be asked again)"),

        ("رفض ({#0})", "Deny ({0})"),

        ("جاري تحميل التحديث {0}...", "Downloading update {0}..."),

        ("جاري تحميل التحديث {0}... {#1}%", "Downloading update {0}... {1}%"),

        ("تعذر التحديث: {0}", "Update failed: {0}"),

        ("جاري استلام: {0}", "Receiving: {0}"),

        ("تم استلام: {0} (سطح المكتب ← CalnoVo)", "Received: {0} (Desktop → CalnoVo)"),

        ("تعذر استلام الملف: {0}", "Could not receive the file: {0}"),

        ("تم إرسال {#0} من {#1} ملفات", "Sent {0} of {1} files"),

        ("تعذر إرسال الملفات: {0}", "Could not send the files: {0}"),

        ("{0}«{1}» أكبر من الحد المسموح (95 ميجا)", "{0}“{1}” is larger than the allowed size (95 MB)"),

        ("{0}تعذر بدء إرسال «{1}»", "{0}Could not start sending “{1}”"),

        ("{0}جاري إرسال: {1}", "{0}Sending: {1}"),

        ("{0}تم إرسال: {1}", "{0}Sent: {1}"),

        ("{0}تعذر إرسال «{1}»: {2}", "{0}Could not send “{1}”: {2}"),

        ("جاري ضغط المجلد: {0}", "Compressing the folder: {0}"),

        ("تعذر إرسال المجلد: {0}", "Could not send the folder: {0}"),

        ("يطلب «{0}» تشغيل الكاميرا عشان يشوف اللي قدامها. هل تسمح بذلك؟", "\u200E“{0}” is asking to turn on your camera to see what's in front of it.\n\nDo you allow it?"),

        ("يطلب «{0}» مكالمة صوتية (المايكروفون والسماعة). هل تسمح بذلك؟", "\u200E“{0}” is asking for a voice call (microphone and speaker).\n\nDo you allow it?"),

        ("«{0}» متصل بجهازك الآن.", "\u200E“{0}” is connected to your computer now.")
    };

    /// <summary>
    /// Ordinal keys must equal the normalized text exactly; some entries are fragments used to fill
    /// template placeholders.
    /// </summary>
    private static readonly Dictionary<string, string> En = new(StringComparer.Ordinal)
    {
        // ===== الشاشة الرئيسية =====
        ["المساعدة عن بعد"] = "Remote Help",
        ["الرقم المعرف"] = "Your ID",
        ["اسم المدرسة / الجهة (إجباري)"] = "School / organization name (required)",
        ["الاسم (إجباري)"] = "Name (required)",
        ["حفظ"] = "Save",
        ["تشغيل البرنامج مع بدء ويندوز"] = "Start with Windows",
        ["إنهاء الجلسة"] = "End session",
        ["إرسال ملفات"] = "Send files",
        ["إعادة ضبط البرنامج"] = "Reset program",
        ["اسم المدرسة"] = "the school name",
        ["اسم الولد"] = "the child's name",
        ["جاري الاتصال بالسيرفر..."] = "Connecting to the server...",
        ["غير متصل بالسيرفر - إعادة المحاولة بعد قليل..."] = "Not connected to the server - retrying shortly...",
        ["متصل ✓"] = "Connected ✓",
        ["انقطع الاتصال... جاري إعادة الاتصال"] = "Disconnected... reconnecting",
        ["تعذر تسجيل الجهاز في السيرفر"] = "Could not register the device on the server",
        ["طلب دخول - المساعدة عن بعد"] = "Access request - Remote Help",
        ["سماح"] = "Allow",
        ["جاري تثبيت التحديث وإعادة التشغيل..."] = "Installing the update and restarting...",
        ["تعذّر إكمال تحميل التحديث بعد عدة محاولات."] = "Could not finish downloading the update after several attempts.",
        ["الملف المحمّل ليس برنامجاً صالحاً"] = "The downloaded file is not a valid program",
        ["اختر الملفات لإرسالها للدعم الفني"] = "Choose the files to send to support",
        ["اختر المجلد لإرساله للدعم الفني"] = "Choose the folder to send to support",
        ["يوجد جلسة دعم فني نشطة. هل تريد إغلاق البرنامج وإنهاؤها؟"] = "A support session is active. Close the program and end it?",
        ["📨 رسالة جديدة"] = "📨 New message",
        ["اكتب ردّك ثم اضغط «إرسال»"] = "Type your reply, then press “Send”",
        ["إرسال"] = "Send",
        ["محادثة مع والدي"] = "Chat with Dad",
        ["📨 محادثة مع والدي"] = "📨 Chat with Dad",
        ["محادثة"] = "Chat",
        ["تعذّر إرسال الرسالة. تأكد من الاتصال بالإنترنت."] = "Could not send the message. Check your internet connection.",
        ["📨 راسل والدي"] = "📨 Message Dad",
        ["فتح"] = "Open",
        ["رسالة من والدي"] = "Message from Dad",
        ["جلسة تحكم نشطة"] = "Remote session active",
        ["طلب تشغيل الكاميرا"] = "Camera request",
        ["طلب مكالمة صوتية"] = "Voice call request",
        ["🔴 الكاميرا شغالة"] = "🔴 Camera is on",
        ["📷 كاميرا المساعد"] = "📷 Helper's camera",
        ["🎙 المكالمة الصوتية شغالة"] = "🎙 Voice call is on",
        ["إيقاف"] = "Stop"
    };
}
