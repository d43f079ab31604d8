/*
 * Collects print jobs for one printer into a queue folder and shows them in a window where the
 * user orders, checks, deletes and merges them. A launch with the show key, or one made while a
 * window for the printer already holds its named mutex, copies the PostScript job into a Queue
 * folder and writes a .ini beside it holding the document name, session id and user. A launch with
 * neither relaunches gui.exe with the same arguments instead. The window lists one row per .ini,
 * keyed by session id, and a file watcher and a timer rescan the queue once changes settle.
 * Merging concatenates the checked jobs' files in list order into a new temporary folder and
 * starts gui.exe on that file with freshly built arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using BioConfigurationFile = bioPDF.Configuration.ConfigurationFile;

namespace DocumentCollector
{
    public partial class FrmMain : Form
    {
        private readonly string[] Args;
        /// <summary>
        /// True when the arguments hold a show key. Main opens the window only when it is set, and
        /// with it the constructor does not require the ps file to exist.
        /// </summary>
        public bool ShowForm { get; set; }
        /// <summary>
        /// The Queue folder beside the job file's folder. MoveJob writes into it, ScanJobs and the
        /// watcher read it, and merged output goes under its parent.
        /// </summary>
        private DirectoryInfo _WorkDir;
        private FileSystemWatcher _Watcher;
        private FileInfo _LanguageFile;
        /// <summary>
        /// Both stay null when no usable language file was given, which makes GetTranslation return
        /// bracketed labels.
        /// </summary>
        private BioConfigurationFile _LocalLanguage;
        private BioConfigurationFile _DefaultLanguage;

        /// <summary>
        /// Shared between OnWatcher, which runs on a watcher thread, and timer1_Tick on the UI
        /// thread: a pending-rescan flag and the time of the latest file event.
        /// </summary>
        private bool _Rescan;
        private DateTime _LastScanRequest = DateTime.UtcNow;
        /// <summary>
        /// An owned named mutex held while this window lives, so other launches for the same
        /// printer see IsRunning as true.
        /// </summary>
        private Mutex _Mutex;
        private string _PrinterName;
        /// <summary>
        /// One mutex name per printer, so each printer can have its own window; for printer P the
        /// name is DocumentCollector.P.
        /// </summary>
        private string MutexName
        {
            get {
                return "DocumentCollector." + _PrinterName;
            }
        }



        /// <summary>
        /// Validates the arguments and then takes one of three paths. With no arguments it only
        /// shows a notice. With no show key and no window for this printer, it relaunches gui.exe
        /// and waits. Otherwise it queues the job. A missing ps, printer, sessionid, doc or user
        /// value throws, and Main turns that into a message box.
        /// </summary>
        public FrmMain(string[] args)
        {
            InitializeComponent();

            Args = args;

            if (args.Length == 0)
            {
                MessageBox.Show(string.Format("The {0} is not meant to be run as a stand alone program. It is used by the merge feature in a PDF printer.", Application.ProductName), Application.ProductName);
                return;
            }

            var argsDictionary = KeyValueParser.ParseKeyValues(args, false);

            ShowForm = argsDictionary.ContainsKey("show");


            // ps
            string psInput = null;
            argsDictionary.TryGetValue("ps", out psInput);
            
            if (string.IsNullOrEmpty(psInput))
                throw new ArgumentException("The ps argument was not set to a valid file name.", "ps");

            // TrimEnd removes every trailing comma, so ps=a.ps,, yields a.ps. Values can arrive
            // with a comma after them in the comma-separated form that CreatePdf builds.
            if (psInput.EndsWith(","))
                psInput = psInput.TrimEnd(',');

            FileInfo job = new FileInfo(psInput);
            // Without the show key a missing job file is fatal; with the show key the check is
            // skipped.
            if (!job.Exists && !ShowForm)
                throw new FileNotFoundException(string.Format("The print job file '{0}' was not found.", job.FullName));

            // printer
            string printer = null;
            argsDictionary.TryGetValue("printer", out printer);

            if (string.IsNullOrEmpty(printer))
                throw new ArgumentException("The printer argument was not set to a valid printer name.", "printer");

            if (printer.EndsWith(","))
                printer = printer.TrimEnd(',');

            // Kept for MutexName and the window title.
            _PrinterName = printer;

            // sessionid
            string sessionId = null;
            argsDictionary.TryGetValue("sessionid", out sessionId);
            if (string.IsNullOrEmpty(sessionId))
                throw new ArgumentException("The sessionid argument was not set.", "sessionid");

            if (sessionId.EndsWith(","))
                sessionId = sessionId.TrimEnd(',');

            // doc
            string document = null;
            argsDictionary.TryGetValue("doc", out document);
            if (string.IsNullOrEmpty(document))
                throw new ArgumentException("The doc argument was not set.", "doc");

            if (document.EndsWith(","))
                document = document.TrimEnd(',');

            // user
            string user = null;
            argsDictionary.TryGetValue("user", out user);
            if (string.IsNullOrEmpty(user))
                throw new ArgumentException("The user argument was not set.", "user");

            if (user.EndsWith(","))
                user = user.TrimEnd(',');

            // language
            string language = null;
            argsDictionary.TryGetValue("language", out language);
            if (!string.IsNullOrEmpty(language))
            {
                if (language.EndsWith(","))
                    language = language.TrimEnd(',');

                // Only stored here. SetLanguage reads it once the form loads, after the columns it
                // renames exist.
                _LanguageFile = new FileInfo(language);
            }

            // if gui isn't running start it and quit
            if (!ShowForm && !IsRunning)
            {
                var args2 = Environment.CommandLine;
                // Find where the executable path ends in the raw command line, whether it is
                // quoted (".exe\"") or not (".exe "). The path comes first, so the earlier marker
                // found is taken; a value such as doc=a.exe can hold the other. Both markers are 5
                // characters long, so idx + 5 lands just past the marker. For example,
                // "\"C:\\x\\dc.exe\" ps=..." becomes "ps=...".
                var quoted = args2.ToLower().IndexOf(".exe\"");
                var plain = args2.ToLower().IndexOf(".exe ");
                var idx = quoted >= 0 && (plain < 0 || quoted < plain) ? quoted : plain;
                args2 = args2.Substring(idx + 5).TrimStart(' ');
                // Waits for gui.exe to exit and then returns without queuing the job; Main then
                // sees ShowForm false and the process ends.
                RunGui(args2, true);
                return;
            }

            // The queue sits beside the job's folder: for a job at C:\a\b\job.ps the queue is
            // C:\a\Queue.
            string workDir = Path.Combine(job.Directory.Parent.FullName, "Queue");
            _WorkDir = new DirectoryInfo(workDir);
            if (!_WorkDir.Exists)
                _WorkDir.Create();

            // Runs in every launch that gets this far, including the one that opens the window, so
            // that launch's own job is queued before the first scan.
            MoveJob(job, sessionId, document, user);
        }

        /// <summary>
        /// Must run after FrmMain_Load has named the columns, since they are looked up by name. A
        /// null or missing file leaves both language fields null and every label as set by the
        /// designer or Load.
        /// </summary>
        private void SetLanguage(FileInfo languageFile)
        {
            // make sure the language file exists
            if (languageFile == null)
                return;

            if (!languageFile.Exists)
                return;

            // read the local language
            BioConfigurationFile localLanguage = new BioConfigurationFile();
            localLanguage.FileName = languageFile.FullName;
            localLanguage.Encoding = Encoding.Unicode;
            localLanguage.Load();
            _LocalLanguage = localLanguage;


            // read the default language
            string defaultLanguageFile = Path.Combine(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "language"), "enu.txt");
            BioConfigurationFile defaultLanguage = new BioConfigurationFile();
            defaultLanguage.FileName =defaultLanguageFile ;
            defaultLanguage.Encoding = Encoding.Unicode;
            defaultLanguage.Load();
            _DefaultLanguage = defaultLanguage;


            btnClose.Text = GetTranslation("L324");  //"Close";
            btnCreatePdf.Text = GetTranslation("L84");// "Create PDF";
            lvDocuments.Columns["DocumentName"].Text = GetTranslation("L341");// "Document name";
            lvDocuments.Columns["Pages"].Text = GetTranslation("L342");//  "Pages";
            lvDocuments.Columns["Submitted"].Text = GetTranslation("L343");// "Submitted";
            lblHeading.Text = GetTranslation("L344");//  "Collected Documents";
            toolTip1.SetToolTip(btnUp, GetTranslation("L345"));//  "Move up");
            toolTip1.SetToolTip(btnDown, GetTranslation("L346"));//  "Move down");
            toolTip1.SetToolTip(btnDelete, GetTranslation("L347"));//  "Delete");
        }

        /// <summary>
        /// Looks the label up in the local file, then in enu.txt, and finally falls back to the
        /// label in brackets; for L348 with neither file holding it, the result is [L348]. Without
        /// a local file the default file is not consulted at all.
        /// </summary>
        private string GetTranslation(string label)
        {
            if (_LocalLanguage == null)
                return "[" + label + "]";

            return _LocalLanguage.ReadSetting(null, label, _DefaultLanguage.ReadSetting(null, label, "[" + label + "]"));
        }


        /// <summary>
        /// Restores the form if it is minimized. Switching TopMost on and back to its old value
        /// raises it above other windows before Activate gives it focus.
        /// </summary>
        private void ActivateWindow()
        {
            if (this.WindowState == FormWindowState.Minimized)
                this.WindowState = FormWindowState.Normal;

            var topMost = this.TopMost;
            this.TopMost = true;
            this.TopMost = topMost;

            this.Activate();
        }


        /// <summary>
        /// Runs on a watcher thread, so it touches no controls. It only records the request for
        /// timer1_Tick, and each new event pushes the 500 ms wait back.
        /// </summary>
        private void OnWatcher(object source, FileSystemEventArgs e)
        {
            _LastScanRequest = DateTime.UtcNow;
            _Rescan = true;
        }

        /// <summary>
        /// Copies the job to Queue\&lt;sessionId&gt;.ps unless a file by that name is already
        /// there, so a repeated session id keeps the first data. It always rewrites the matching
        /// .ini, whose section and keys are the ones ScanJobs reads back.
        /// </summary>
        private void MoveJob(FileInfo job, string sessionId, string documentName, string user)
        {
            var destJob = Path.Combine(_WorkDir.FullName, sessionId + ".ps");
            if (!File.Exists(destJob))
                job.CopyTo(destJob, true);

            var iniFile = Path.Combine(Path.GetDirectoryName(destJob), Path.GetFileNameWithoutExtension(destJob) + ".ini");

            // For session s1, document Report and user bob, this gives the lines [Job],
            // DocumentName=Report, SessionId=s1 and User=bob.
            string properties = string.Format("[Job]\nDocumentName={0}\nSessionId={1}\nUser={2}", documentName, sessionId, user);

            File.WriteAllText(iniFile, properties);
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            lvDocuments.View = View.Details;
            lvDocuments.CheckBoxes = true;
            lvDocuments.MultiSelect = false;
            lvDocuments.FullRowSelect = true;
            Text = _PrinterName + " - " + Application.ProductName;
            lvDocuments.InsertionMark.Color = Color.Green;

            // Drag reordering relies on the list view insertion mark, which is drawn only with
            // visual styles. Without themes the rows are reordered only with the buttons and keys.
            if (OSFeature.Feature.IsPresent(OSFeature.Themes))
            {
                lvDocuments.AllowDrop = true;
                lvDocuments.ItemDrag += lvDocuments_ItemDrag;
                lvDocuments.DragEnter += lvDocuments_DragEnter;
                lvDocuments.DragOver += lvDocuments_DragOver;
                lvDocuments.DragLeave += lvDocuments_DragLeave;
                lvDocuments.DragDrop += lvDocuments_DragDrop;
            }

            // The columns are given names because SetLanguage finds them by Name.
            lvDocuments.Columns.Clear();
            var colDocument = lvDocuments.Columns.Add("Document Name");
            colDocument.Name = "DocumentName";

            var colPages = lvDocuments.Columns.Add("Pages");
            colPages.Name = "Pages";

            var colSubmitted = lvDocuments.Columns.Add("Submitted");
            colSubmitted.Name = "Submitted";

            SetLanguage(_LanguageFile);

            ScanJobs();

            // Requires at least one queued job, since Items[0] is read.
            lvDocuments.Items[0].Selected = true;

            // Sized after SetLanguage so the widths fit the translated headers.
            foreach (ColumnHeader col in lvDocuments.Columns)
                col.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

            
            // Watches only *.ps files in the queue. Writing a .ini raises no event, so a rescan
            // follows the .ps copy that MoveJob makes first.
            _Watcher = new FileSystemWatcher();
            _Watcher.Path = _WorkDir.FullName;
            _Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            _Watcher.Filter = "*.ps";
            _Watcher.Changed += OnWatcher;
            _Watcher.Created += OnWatcher;
            _Watcher.Deleted += OnWatcher;

            _Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Brings the list in line with the queue. Each .ini adds a row keyed by its SessionId
        /// value unless a row with that key exists, and rows whose key has no .ini any more are
        /// removed. Existing rows keep their place, so the user's ordering survives a rescan, and
        /// new rows go at the end.
        /// </summary>
        private void ScanJobs()
        {
            bool needsActivation = false;

            List<string> jobs = new List<string>();
            foreach (var iniFile in _WorkDir.GetFiles("*.ini"))
            {
                BioConfigurationFile bio = new BioConfigurationFile();
                bio.FileName = iniFile.FullName;
                bio.Load();

                var job = new PrintJob();
                job.SessionId = bio.ReadSetting("Job", "SessionId", "");

                // Every id seen, new or not, is recorded so the removal pass below keeps its row.
                jobs.Add(job.SessionId);
                if (!lvDocuments.Items.ContainsKey(job.SessionId))
                {
                    // The data file is found by the .ini's base name, not by the SessionId inside
                    // it; MoveJob gives both the same name.
                    job.DataFile = new FileInfo(Path.Combine(iniFile.Directory.FullName, Path.GetFileNameWithoutExtension(iniFile.Name) + ".ps"));
                    job.DocumentName = bio.ReadSetting("Job", "DocumentName", "");
                    job.User = bio.ReadSetting("Job", "User", "");
                    job.Submitted = iniFile.CreationTime;
                    job.Pages = GetPageCount(job.DataFile);
                    AddJob(job);
                    needsActivation = true;
                }
            }

            // Runs backwards so removing an item does not shift the indexes still to be visited.
            for (int i = lvDocuments.Items.Count - 1; i >= 0; i--)
            {
                if (!jobs.Contains(lvDocuments.Items[i].Name))
                    lvDocuments.Items.RemoveAt(i);
            }

            slStatus.Text = string.Format(GetTranslation("L348") + ": {0}", lvDocuments.Items.Count);

            // Only newly added jobs bring the window forward.
            if (needsActivation)
                Activate();
        }

        /// <summary>
        /// Counts lines beginning with %%Page:, the PostScript DSC page comment. A job with three
        /// such lines shows 3, and one without them shows 0.
        /// </summary>
        private int GetPageCount(FileInfo file)
        {
            int count = 0;
            string line;

            using (var stream = new StreamReader(file.FullName))
            {
                while ((line = stream.ReadLine()) != null)
                {
                    if (line.StartsWith("%%Page:"))
                        count++;
                }
            }

            return count;
        }

        /// <summary>
        /// One queued job: a .ps data file and the .ini with the same base name. ScanJobs replaces
        /// Submitted with the .ini creation time.
        /// </summary>
        public class PrintJob
        {
            public string SessionId { get; set; }
            public string DocumentName { get; set; }
            public string User { get; set; }
            public int Pages { get; set; }
            public FileInfo DataFile { get; set; }
            public DateTime Submitted { get; set; } = DateTime.Now;

            /// <summary>
            /// Removes the data file and then the .ini beside it. The .ps deletion raises a watcher
            /// event, so the next rescan drops any row that still shows the job.
            /// </summary>
            public void Delete()
            {
                DataFile.Delete();

                File.Delete(Path.Combine(Path.GetDirectoryName(DataFile.FullName), Path.GetFileNameWithoutExtension(DataFile.FullName) + ".ini"));
            }
        }

        /// <summary>
        /// The item key (Name) is the session id that ScanJobs looks up. Items start checked, so
        /// each job is merged unless unchecked, and Tag holds the PrintJob that merging and
        /// deleting read back.
        /// </summary>
        private void AddJob(PrintJob printJob)
        {
            var item = lvDocuments.Items.Add(printJob.SessionId, printJob.DocumentName, "");
            item.SubItems.Add(printJob.Pages.ToString());
            item.SubItems.Add(printJob.Submitted.ToString());
            item.Checked = true;
            item.Tag = printJob;
        }

        /// <summary>
        /// Starts a move drag carrying the ListViewItem itself, which DragDrop reads back by type.
        /// </summary>
        private void lvDocuments_ItemDrag(object sender, ItemDragEventArgs e)
        {
            lvDocuments.DoDragDrop(e.Item, DragDropEffects.Move);
        }

        private void lvDocuments_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
        }

        /// <summary>
        /// Places the insertion mark at the item nearest the pointer, after that item when the
        /// pointer is below its middle. For an item with Top 40 and Height 17 the middle is 48, so
        /// Y 50 puts the mark after it.
        /// </summary>
        private void lvDocuments_DragOver(object sender, DragEventArgs e)
        {
            var point = lvDocuments.PointToClient(new Point(e.X, e.Y));
            int index = lvDocuments.InsertionMark.NearestIndex(point);

            if (index > -1)
            {
                Rectangle itemBounds = lvDocuments.GetItemRect(index);
                if (point.Y > itemBounds.Top + (itemBounds.Height / 2))
                    lvDocuments.InsertionMark.AppearsAfterItem = true;
                else
                    lvDocuments.InsertionMark.AppearsAfterItem = false;
            }

            // An index of -1 hides the mark when no item is near.
            lvDocuments.InsertionMark.Index = index;
        }

        private void lvDocuments_DragLeave(object sender, EventArgs e)
        {
            lvDocuments.InsertionMark.Index = -1;
        }

        /// <summary>
        /// Uses the last mark position. With rows A, B, C, dragging A with the mark after B gives
        /// index 2; the clone goes in as A, B, A', C, and removing A leaves B, A', C. The copy is
        /// inserted before the original is removed, so the index still counts the original.
        /// </summary>
        private void lvDocuments_DragDrop(object sender, DragEventArgs e)
        {
            int index = lvDocuments.InsertionMark.Index;

            if (index == -1)
                return;

            if (lvDocuments.InsertionMark.AppearsAfterItem)
                index++;

            ListViewItem draggedItem = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
            
            lvDocuments.Items.Insert(index, (ListViewItem)draggedItem.Clone());
            // Clone leaves out the item's name, the session id that ScanJobs looks it up by.
            lvDocuments.Items[index].Name = draggedItem.Name;
            lvDocuments.Items.Remove(draggedItem);
        }

        /// <summary>
        /// The mutex is created already owned. Main calls this only after IsRunning has returned
        /// false.
        /// </summary>
        public void CreateMutex()
        {
            _Mutex = new Mutex(true, MutexName);
        }

        /// <summary>
        /// Closes the handle if one was made.
        /// </summary>
        private void DestroyMutex()
        {
            if (_Mutex != null)
                _Mutex.Close();
        }

        /// <summary>
        /// True when some process holds this printer's mutex. Only the exception for a missing
        /// mutex counts as not running; any other failure is rethrown. The opened handle is closed
        /// at once, so the check leaves nothing open.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                Mutex mutex = null;
                try
                {
                    mutex = Mutex.OpenExisting(MutexName, MutexRights.Synchronize);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    // mutex doesn't exists
                }
                catch
                {
                    throw;
                }
                finally {
                    if (mutex != null)
                        mutex.Close();
                }

                return (mutex != null);
            }
        }

        /// <summary>
        /// Copies in 4096-byte blocks until Read returns 0, writing only the bytes read, so the
        /// last partial block is not padded.
        /// </summary>
        private void CopyStream(Stream destination, Stream source)
        {
            byte[] buffer = new byte[4096];

            var bytesRead = 0;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                destination.Write(buffer, 0, bytesRead);
        }

        private FileInfo GuiExecutable
        {
            get
            {
                // gui.exe is looked for next to the entry assembly.
                return new FileInfo(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "gui.exe"));
            }
        }

        /// <summary>
        /// Makes a value fit inside double quotes. Quotes become apostrophes, and trailing
        /// backslashes are dropped because under Windows command-line rules a backslash before the
        /// closing quote escapes it; C:\dir\ becomes C:\dir. Null is returned as is.
        /// </summary>
        private static string QuoteSafe(string value)
        {
            if (value == null)
                return value;

            return value.Replace("\"", "'").TrimEnd('\\');
        }

        /// <summary>
        /// Writes one PostScript file holding the jobs' data files back to back in list order, then
        /// starts gui.exe on it without waiting. The jobs stay in the queue.
        /// </summary>
        private void CreatePdf(List<PrintJob> jobs)
        {
            var id = Guid.NewGuid();
            var sessionId = id.ToString("D");
            // Each merge gets its own folder beside the queue, named from a new GUID, so no
            // earlier merge output is reused. The same GUID serves as the new session id.
            var tempDir = new DirectoryInfo(Path.Combine(_WorkDir.Parent.FullName, "TEMP_" + sessionId.ToUpper()));
            if (!tempDir.Exists)
                tempDir.Create();
            
            FileInfo mergedFile = new FileInfo(Path.Combine(tempDir.FullName, "printer.ps"));

            using (var destination = File.OpenWrite(mergedFile.FullName))
            {
                foreach(var job in jobs)
                {
                    using (Stream src = File.OpenRead(job.DataFile.FullName))
                    {
                        CopyStream(destination, src);
                    }
                }
            }

            string document = null;
            string user = null;

            // Document and user each come from the first job with a non-empty value, checked
            // separately. With no document name at all, the name becomes Merged job.
            foreach (var job in jobs) {
                if (string.IsNullOrEmpty(document))
                    document = job.DocumentName;
                if (string.IsNullOrEmpty(user))
                    user = job.User;
            }

            if (string.IsNullOrEmpty(document))
                document = "Merged job";
            if (string.IsNullOrEmpty(user))
                user = "";

            // Builds the key="value" form the constructor parses, with printer.ps as the job, for
            // example ps="...\printer.ps", sessionid="<guid>", doc="Report", printer="P",
            // user="bob".
            string arguments = string.Format(@"ps=""{0}"", sessionid=""{1}"", doc=""{2}"", printer=""{3}"", user=""{4}""", mergedFile.FullName, sessionId, QuoteSafe(document), QuoteSafe(_PrinterName), QuoteSafe(user));

            RunGui(arguments, false);
        }

        /// <summary>
        /// Starts gui.exe with the given argument string, and with wait it blocks until that
        /// process exits. Disposing the Process object only releases its handle.
        /// </summary>
        private void RunGui(string arguments, bool wait)
        {
            FileInfo exe = GuiExecutable;
            if (!exe.Exists)
                throw new FileNotFoundException("Unable to locate gui.exe", exe.FullName);

            var startInfo = new System.Diagnostics.ProcessStartInfo();

            startInfo.Arguments = arguments;
            startInfo.FileName = exe.FullName;
            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.StartInfo = startInfo;
                p.Start();

                if (wait)
                    p.WaitForExit();
            }
        }

        /// <summary>
        /// Merges the checked rows, not the selected one. With none checked it shows message L349
        /// and does nothing.
        /// </summary>
        private void CreatePdf()
        {
            // build list of selected documents
            var jobs = this.SelectedPrintJobs;
            if (jobs.Count == 0) {

                MessageBox.Show(this, GetTranslation("L349")/* Select at least one document from the list.*/, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            CreatePdf(jobs);
        }

        private void btnCreatePdf_Click(object sender, EventArgs e)
        {
            CreatePdf();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Moves the selected row one place down by removing it and inserting it after its old
        /// position; a row at index 1 of 3 ends at 2. Returns false when nothing is selected or the
        /// row is already last.
        /// </summary>
        private bool MoveDown()
        {
            if (lvDocuments.SelectedItems.Count == 0)
                return false;

            var idx = lvDocuments.SelectedItems[0].Index;
            var item = lvDocuments.SelectedItems[0];

            if (idx < lvDocuments.Items.Count - 1)
            {
                lvDocuments.Items.RemoveAt(idx);
                lvDocuments.Items.Insert(idx + 1, item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors MoveDown: a row at index 0 stays where it is and false is returned.
        /// </summary>
        private bool MoveUp()
        {
            if (lvDocuments.SelectedItems.Count == 0)
                return false;

            var idx = lvDocuments.SelectedItems[0].Index;
            var item = lvDocuments.SelectedItems[0];

            if (idx > 0)
            {
                lvDocuments.Items.Remove(item);
                lvDocuments.Items.Insert(idx - 1, item);
                return true;
            }

            return false;
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            MoveDown();
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            MoveUp();
        }

        /// <summary>
        /// Deletes the files of each selected row, not the checked ones, and removes the row; with
        /// MultiSelect off that is at most one row. The loop runs backwards so removals don't shift
        /// indexes not yet visited.
        /// </summary>
        private void DeleteSelected()
        {
            for (int i = lvDocuments.Items.Count - 1; i >= 0; i--)
            {
                var item = lvDocuments.Items[i];

                if (item.Selected)
                {
                    (item.Tag as PrintJob).Delete();
                    lvDocuments.Items.Remove(item);
                }
            }
        }
        private void lvDocuments_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                DeleteSelected();
        }

        /// <summary>
        /// Treats Ctrl+Up and Ctrl+Down as input keys for the list so they are raised as KeyDown
        /// events. The form sees them first because KeyPreview is on.
        /// </summary>
        private void lvDocuments_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.Control && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
                e.IsInputKey = true;
        }
        /// <summary>
        /// Ctrl+Down and Ctrl+Up reorder the selected row; the keys and the arrow buttons share
        /// MoveDown and MoveUp.
        /// </summary>
        private void FrmMain_KeyDown(object sender, KeyEventArgs e)
        {
            // move down Ctrl+Down
            if (e.KeyCode == Keys.Down && e.Control)
                MoveDown();

            if (e.KeyCode == Keys.Up && e.Control)
                MoveUp();
        }

        private void FrmMain_KeyUp(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Jobs of the checked rows in their current display order, which is the order CreatePdf
        /// merges them in.
        /// </summary>
        private List<PrintJob> SelectedPrintJobs
        {
            get
            {
                List<PrintJob> items = new List<PrintJob>();
                foreach(ListViewItem item in lvDocuments.Items)
                {
                    if (item.Checked)
                        items.Add(item.Tag as PrintJob);
                }
                return items;
            }
        }
        private void btnDelete_Click(object sender, EventArgs e)
        {
            DeleteSelected();
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the answer No deletes the queued files. Yes keeps them in the queue, and Cancel
            // keeps the window open.
            if (lvDocuments.Items.Count > 0)
            {
                DialogResult answer = MessageBox.Show(this, string.Format(GetTranslation("L350")), Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                e.Cancel = answer == DialogResult.Cancel;
                if (answer == DialogResult.No)
                {
                    foreach (ListViewItem item in lvDocuments.Items)
                        (item.Tag as PrintJob).Delete();
                }
            }
        }

        /// <summary>
        /// The timer is turned off for the tick so no second tick runs while ScanJobs works. A
        /// rescan happens only after 500 ms without a file event; with the default 100 ms interval,
        /// events at 0 and 300 ms lead to a scan at the first tick after 800 ms.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            if (_Rescan && (DateTime.UtcNow - _LastScanRequest) > new TimeSpan(0, 0, 0, 0, 500))
            {
                _Rescan = false;
                ScanJobs();
            }

            timer1.Enabled = true;
        }

        /// <summary>
        /// Also closes the owned mutex, so once this window is gone a later launch's IsRunning
        /// finds no window for this printer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_Mutex != null)
                _Mutex.Close();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The constructor queues or hands off the job, and only a launch with the show key and no
    /// window for its printer stays running with the form.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms, drag and drop and the clipboard need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                FrmMain main = new FrmMain(args);
                // IsRunning is checked before CreateMutex so this process does not find its own
                // mutex.
                if (!main.IsRunning && main.ShowForm)
                {
                    main.CreateMutex();
                    Application.Run(main);
                }
            }
            catch(Exception ex)
            {
                // Exceptions from the constructor, such as a missing argument or a failed copy,
                // end here as a message box with the exception message.
                MessageBox.Show(string.Format("Error running Document Collector.\n\n{0}", ex.Message));
            }

        }
    }
}
