using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DocumentCollector;

/// <summary>
/// Runs FrmMain as Program.Main does, on jobs in a spool folder of its own.
/// </summary>
internal sealed class Collector : IDisposable
{
    /// <summary>The test build's folder, where DocumentCollector.exe, gui.exe and language/ lie.</summary>
    public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string GuiLog = Path.Combine(BinDir, "gui.log");

    static Collector()
    {
        // FrmMain looks for gui.exe and language/ beside the entry assembly, which the test host
        // leaves unset. Running the program once in this domain makes it the entry assembly. Its
        // job is only queued, because this process holds the window's mutex for the printer.
        using (var boot = new Collector())
        using (new Mutex(true, "DocumentCollector." + boot.Printer))
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(BinDir, "DocumentCollector.exe"), boot.Args(boot.Job("Boot", 1), "boot", "Boot"));
    }

    public static string[] GuiLogLines()
    {
        return File.Exists(GuiLog) ? File.ReadAllLines(GuiLog) : new string[0];
    }

    private readonly string _Root = Path.Combine(Path.GetTempPath(), "dc-" + Guid.NewGuid().ToString("N"));
    private readonly List<Form> _Forms = new List<Form>();
    public readonly string Printer = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public string Queue { get { return Path.Combine(_Root, "Spool", "Queue"); } }

    /// <summary>Writes Spool/&lt;name&gt;/job.ps with the given number of %%Page: lines.</summary>
    public string Job(string name, int pages)
    {
        var dir = Directory.CreateDirectory(Path.Combine(_Root, "Spool", name));
        var text = new StringBuilder("%!PS-Adobe-3.0 " + name + "\n");
        for (int i = 1; i <= pages; i++)
            text.Append("%%Page: " + i + " " + i + "\nshowpage\n");
        var file = Path.Combine(dir.FullName, "job.ps");
        File.WriteAllText(file, text.ToString());
        return file;
    }

    public string[] Args(string ps, string sessionId, string doc, params string[] extra)
    {
        return new[] { "ps=" + ps, "printer=" + Printer, "sessionid=" + sessionId, "doc=" + doc, "user=tester" }.Concat(extra).ToArray();
    }

    public FrmMain New(string[] args)
    {
        var form = new FrmMain(args);
        _Forms.Add(form);
        return form;
    }

    /// <summary>Queues the job and opens the window, as Program.Main does for "show".</summary>
    public FrmMain Open(string[] args)
    {
        var form = New(args);
        if (!form.IsRunning && form.ShowForm)
        {
            form.CreateMutex();
            form.Show();
        }
        Pump(() => form.Visible);
        return form;
    }

    public static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    public static ListView List(Form form)
    {
        return Find<ListView>(form, "lvDocuments");
    }

    public static string[] Names(Form form)
    {
        return List(form).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    public static void KeyDown(Control control, Keys keys)
    {
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(keys) });
    }

    /// <summary>Handles window messages until the condition holds or the time runs out.</summary>
    public static bool Pump(Func<bool> until, int milliseconds = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!until() && DateTime.UtcNow < end)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return until();
    }

    /// <summary>
    /// Runs action, which shows a message box, answers the box and returns its text.
    /// </summary>
    public static string AnswerMessageBox(DialogResult answer, Action action)
    {
        string text = null;
        using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.DialogResult = answer;
            };
            timer.Start();
            action();
        }
        return text;
    }

    public void Dispose()
    {
        foreach (var form in _Forms.Where(f => !f.IsDisposed))
        {
            List(form).Items.Clear();
            form.Dispose();
        }
        Directory.Delete(_Root, true);
    }
}
