using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static Collector;

public class CollectorTests
{
    [Fact]
    public void ShowQueuesTheJobAndListsEveryQueuedJob()
    {
        using (var c = new Collector())
        {
            var first = c.Job("Job1", 2);
            // Queued without a window; the window opened next must list it too.
            c.New(c.Args(first, "s1", "First", "show"));
            var form = c.Open(c.Args(c.Job("Job2", 3), "s2", "Second", "show"));

            // The queue holds a byte copy of the job named by session id, and an .ini with \n line
            // ends and no trailing newline.
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(c.Queue, "s1.ps")));
            Assert.Equal("[Job]\nDocumentName=First\nSessionId=s1\nUser=tester", File.ReadAllText(Path.Combine(c.Queue, "s1.ini")));

            Assert.Equal(c.Printer + " - Document Collector", form.Text);
            // Sorted by name, since this test does not fix the list order.
            var items = List(form).Items.Cast<ListViewItem>().OrderBy(i => i.Text).ToArray();
            Assert.Equal(new[] { "First", "Second" }, items.Select(i => i.Text));
            Assert.Equal(new[] { "2", "3" }, items.Select(i => i.SubItems[1].Text));
            // The Created column is the .ini's creation time in the current culture's default
            // format.
            Assert.Equal(File.GetCreationTime(Path.Combine(c.Queue, "s2.ini")).ToString(), items[1].SubItems[2].Text);
            Assert.True(List(form).Items[0].Selected);

            // Without a language file the designer's texts stay and GetTranslation brackets its labels.
            Assert.Equal("Merge", Find<Button>(form, "btnCreatePdf").Text);
            Assert.Equal("[L348]: 2", ((StatusStrip)Find<Control>(form, "statusStrip1")).Items[0].Text);
        }
    }

    [Theory]
    [InlineData("ps", false)]
    [InlineData("printer", true)]
    [InlineData("sessionid", false)]
    [InlineData("doc", true)]
    [InlineData("user", false)]
    public void MissingOrEmptyRequiredArgumentIsRefused(string name, bool empty)
    {
        using (var c = new Collector())
        {
            // The named argument is either left empty or replaced by an unrelated one, so it is
            // missing.
            var args = c.Args(c.Job("Job1", 1), "s1", "Doc", "show")
                .Select(a => a.StartsWith(name + "=") ? (empty ? name + "=" : "other=x") : a).ToArray();

            var error = Assert.Throws<ArgumentException>(() => c.New(args));
            Assert.Equal(name, error.ParamName);
            // No queue folder means the arguments are checked before anything is queued.
            Assert.False(Directory.Exists(c.Queue));
        }
    }

    [Fact]
    public void JobWithoutShowIsQueuedWhileTheWindowRuns()
    {
        using (var c = new Collector())
        {
            var form = c.Open(c.Args(c.Job("Job1", 1), "s1", "First", "show"));
            var logBefore = GuiLogLines();

            // Values as CreatePdf writes them, each with its separating comma.
            var args = c.Args(c.Job("Job2", 1), "s2", "Second").Select(a => a + ",").ToArray();
            var queued = c.New(args);

            Assert.False(queued.ShowForm);
            Assert.True(File.Exists(Path.Combine(c.Queue, "s2.ps")));
            Assert.Contains("DocumentName=Second\n", File.ReadAllText(Path.Combine(c.Queue, "s2.ini")));
            // With a window running, gui.exe is not called for the new job.
            Assert.Equal(logBefore, GuiLogLines());
        }
    }

    [Fact]
    public void ButtonsAndKeysMoveTheSelectedJob()
    {
        using (var c = new Collector())
        {
            c.New(c.Args(c.Job("Job1", 1), "s1", "A", "show"));
            c.New(c.Args(c.Job("Job2", 1), "s2", "B", "show"));
            var form = c.Open(c.Args(c.Job("Job3", 1), "s3", "C", "show"));
            var list = List(form);
            // The initial order isn't fixed, so each move is compared with it.
            var order = Names(form);

            Find<Button>(form, "btnDown").PerformClick();
            Assert.Equal(new[] { order[1], order[0], order[2] }, Names(form));

            KeyDown(form, Keys.Control | Keys.Down);
            Assert.Equal(new[] { order[1], order[2], order[0] }, Names(form));

            // The last job cannot move further down.
            Find<Button>(form, "btnDown").PerformClick();
            Assert.Equal(new[] { order[1], order[2], order[0] }, Names(form));

            KeyDown(form, Keys.Control | Keys.Up);
            // Ctrl+Up and the Up button take the job at the bottom back to the top, still
            // selected.
            Find<Button>(form, "btnUp").PerformClick();
            Assert.Equal(new[] { order[0], order[1], order[2] }, Names(form));
            Assert.True(list.Items[0].Selected);

            // A plain Up is left to the list.
            KeyDown(form, Keys.Up);
            Assert.Equal(order, Names(form));

            // The list hands Ctrl+Up and Ctrl+Down on as input keys, so the form's KeyDown sees them.
            var onPreviewKeyDown = typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var keys in new[] { Keys.Control | Keys.Up, Keys.Control | Keys.Down })
            {
                var e = new PreviewKeyDownEventArgs(keys);
                onPreviewKeyDown.Invoke(list, new object[] { e });
                Assert.True(e.IsInputKey);
            }
        }
    }

    [Fact]
    public void DeleteButtonAndKeyRemoveTheSelectedJobWithItsFiles()
    {
        using (var c = new Collector())
        {
            c.New(c.Args(c.Job("Job1", 1), "s1", "A", "show"));
            var form = c.Open(c.Args(c.Job("Job2", 1), "s2", "B", "show"));
            var list = List(form);
            // Item names are session ids, and the first item is selected on opening.
            var first = list.Items[0].Name;

            Find<Button>(form, "btnDelete").PerformClick();
            Assert.Single(list.Items);
            Assert.False(File.Exists(Path.Combine(c.Queue, first + ".ps")));
            Assert.False(File.Exists(Path.Combine(c.Queue, first + ".ini")));

            // Nothing is selected after the delete, so the key needs a selection first.
            list.Items[0].Selected = true;
            KeyDown(list, Keys.Delete);
            Assert.Empty(list.Items);
            Assert.Empty(Directory.GetFiles(c.Queue));
        }
    }

    [Fact]
    public void JobDroppedIntoTheQueueShowsUpAfterTheQuietWait()
    {
        using (var c = new Collector())
        {
            var form = c.Open(c.Args(c.Job("Job1", 1), "s1", "First", "show"));

            // The .ini is written before the .ps.
            File.WriteAllText(Path.Combine(c.Queue, "s9.ini"), "[Job]\nDocumentName=Dropped\nSessionId=s9\nUser=other");
            File.Copy(c.Job("Job9", 4), Path.Combine(c.Queue, "s9.ps"));

            // 200 ms on, the dropped job is not yet listed. It must appear within Pump's default 5
            // s.
            Pump(() => false, 200);
            Assert.Equal(new[] { "First" }, Names(form));
            Assert.True(Pump(() => List(form).Items.Count == 2));
            Assert.Equal("4", List(form).Items["s9"].SubItems[1].Text);
        }
    }

    [Fact]
    public void JobWithoutShowIsHandedToGuiWhenNoWindowRuns()
    {
        using (var c = new Collector())
        {
            // A unique session id marks this run's line in the shared gui.log. The separate
            // process holds no mutex for the printer, so no window runs.
            var args = c.Args(c.Job("Job1", 1), "h" + Guid.NewGuid().ToString("N"), "Handed");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, "DocumentCollector.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
            }

            Assert.Contains(string.Join(" ", args), GuiLogLines());
            // The job goes to gui.exe without passing through the queue.
            Assert.False(Directory.Exists(c.Queue));
        }
    }

    [Fact]
    public void MergeConcatenatesTheTickedJobsInListOrderAndHandsThemToGui()
    {
        using (var c = new Collector())
        {
            var earlier = c.Job("Job1", 1);
            var later = c.Job("Job2", 2);
            c.New(c.Args(earlier, "s1", "Earlier", "show"));
            c.New(c.Args(later, "s2", "Later", "show"));
            var form = c.Open(c.Args(c.Job("Job3", 3), "s3", "Unticked", "show"));
            var list = List(form);
            Assert.Equal(new[] { "Earlier", "Later", "Unticked" }, Names(form).OrderBy(n => n));

            // The earlier job goes to the top, then the later one is moved above it.
            foreach (var key in new[] { "s1", "s2" })
            {
                list.Items[key].Selected = true;
                // At most two clicks reach the top of three items. s1 goes first, then s2 above
                // it, leaving s2, s1, s3.
                for (int i = 0; i < 2 && list.Items[key].Index > 0; i++)
                    Find<Button>(form, "btnUp").PerformClick();
            }
            list.Items["s3"].Checked = false;

            Find<Button>(form, "btnCreatePdf").PerformClick();

            var temp = Directory.GetDirectories(Path.GetDirectoryName(c.Queue), "TEMP_*").Single();
            var merged = Path.Combine(temp, "printer.ps");
            // Bytes follow list order, not the order the jobs were queued.
            Assert.Equal(File.ReadAllBytes(later).Concat(File.ReadAllBytes(earlier)), File.ReadAllBytes(merged));

            // gui.exe gets the TEMP_ folder's GUID in lower case as session id and the first
            // ticked job's name as doc. The arguments are joined with ", ".
            var guid = Path.GetFileName(temp).Substring("TEMP_".Length).ToLower();
            var expected = string.Format("ps={0}, sessionid={1}, doc=Later, printer={2}, user=tester", merged, guid, c.Printer);
            // gui.exe runs on its own, so its line may take a while to appear.
            Assert.True(Pump(() => GuiLogLines().Contains(expected), 30000));
        }
    }

    [Fact]
    public void MergeWithNothingTickedAsksForASelection()
    {
        using (var c = new Collector())
        {
            var form = c.Open(c.Args(c.Job("Job1", 1), "s1", "First", "show"));
            List(form).Items[0].Checked = false;

            var text = AnswerMessageBox(DialogResult.OK, () => Find<Button>(form, "btnCreatePdf").PerformClick());

            Assert.Equal("[L349]", text);
            // Nothing ticked creates no TEMP_ folder.
            Assert.Empty(Directory.GetDirectories(Path.GetDirectoryName(c.Queue), "TEMP_*"));
        }
    }

    [Fact]
    public void ClosingDeletesTheQueuedJobsOnlyOnNoAndCancelKeepsTheWindowOpen()
    {
        foreach (var answer in new[] { DialogResult.Yes, DialogResult.Cancel, DialogResult.No })
        {
            using (var c = new Collector())
            {
                var form = c.Open(c.Args(c.Job("Job1", 1), "s1", "First", "show"));
                Assert.Equal("[L350]", AnswerMessageBox(answer, form.Close));
                // The two files are the job's .ps and .ini. Only No deletes them; only Cancel
                // leaves the window shown.
                Assert.Equal(answer == DialogResult.No ? 0 : 2, Directory.GetFiles(c.Queue).Length);
                Assert.Equal(answer == DialogResult.Cancel, form.Visible);
            }
        }
    }

    [Fact]
    public void LanguageFileTextsShowWithDefaultsForTheRest()
    {
        using (var c = new Collector())
        {
            var job = c.Job("Job1", 1);
            var language = Path.Combine(Path.GetDirectoryName(job), "deu.txt");
            // UTF-16 with CRLF line ends. Ids missing from the file keep the default English
            // texts.
            File.WriteAllText(language, "L324=Schließen\r\nL344=Gesammelte Dokumente\r\n", Encoding.Unicode);

            var form = c.Open(c.Args(job, "s1", "First", "show", "language=" + language));

            Assert.Equal("Schließen", Find<Button>(form, "btnClose").Text);
            Assert.Equal("Gesammelte Dokumente", Find<Label>(form, "lblHeading").Text);
            Assert.Equal("Create PDF", Find<Button>(form, "btnCreatePdf").Text);
            Assert.Equal("Document name", List(form).Columns["DocumentName"].Text);
            // With a language file the defaults replace the designer texts and the bracketed
            // labels seen without one.
            Assert.Equal("Documents: 1", ((StatusStrip)Find<Control>(form, "statusStrip1")).Items[0].Text);
        }
    }
}
