/*
 * Collects print jobs under a shared collection name and lets the user order, check and merge them
 * into one file that an external converter processes. The constructor parses key-value arguments
 * and checks them. It then either hands the rest of the command line to the converter and waits,
 * or copies the job and a metadata file into a collection folder. On load, RefreshFiles turns each
 * matching metadata file in that folder into a list row, and a file watcher plus a polling timer
 * run it again once the folder has been quiet for a while. Merging concatenates the checked rows'
 * data files in display order and starts the converter without waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using bioPDF.Configuration;

public sealed partial class MergeForm : Form
{
    /// <summary>
    /// Arguments exactly as passed to the constructor, before key-value parsing.
    /// </summary>
    private string[] args;
    /// <summary>
    /// Folder holding each collected job copy and its metadata file. It sits under the parent of
    /// the job file's folder, and RefreshFiles, the watcher and ConvertToPdf all read from it.
    /// </summary>
    private DirectoryInfo collectDirectory;
    /// <summary>
    /// Watches the collection folder but only raises a flag; the refresh itself happens on the UI
    /// thread in TimerTick.
    /// </summary>
    private FileSystemWatcher watcher;
    /// <summary>
    /// Language file named in the arguments, or null when none was given; SetLanguage then leaves
    /// the designer texts in place.
    /// </summary>
    private FileInfo languageFile;
    /// <summary>
    /// Str looks a token up here first, then in defaultLanguage; both stay null until SetLanguage
    /// loads a file.
    /// </summary>
    private ConfigurationFile language;
    private ConfigurationFile defaultLanguage;
    /// <summary>
    /// Set from the watcher's thread and cleared by TimerTick; together with lastChange it delays
    /// refreshes until the folder is quiet.
    /// </summary>
    private bool changed;
    /// <summary>
    /// When set, a missing job file is tolerated and the constructor never starts the converter
    /// itself.
    /// </summary>
    private bool headless;
    /// <summary>
    /// Named mutex created by AcquireInstanceMutex and closed in Dispose.
    /// </summary>
    private Mutex instanceMutex;
    /// <summary>
    /// Groups jobs: it names the mutex and appears in the window title and the converter arguments.
    /// </summary>
    private string collectionName;
    private IContainer components;
    private ListView listView;
    private Label titleLabel;
    private Button mergeButton;
    private Button upButton;
    private Button downButton;
    private Button removeButton;
    private Button cancelButton;
    private StatusStrip statusStrip;
    private ToolStripStatusLabel statusLabel;
    /// <summary>
    /// Polls the changed flag; it is enabled in InitializeComponent with the default interval.
    /// </summary>
    private System.Windows.Forms.Timer refreshTimer;
    private ToolTip toolTip;
    /// <summary>
    /// UTC time of the latest watcher event; TimerTick refreshes only once 500 ms have passed since
    /// it.
    /// </summary>
    private DateTime lastChange = DateTime.UtcNow;

    /// <summary>
    /// Reads the job path, name, session id, document name and email, throwing ArgumentException
    /// with the missing key as the parameter name. Remark and language path are optional, and
    /// remark becomes empty when absent.
    /// </summary>
    public MergeForm(string[] args)
    {
        InitializeComponent();
        this.args = args;
        if (args.Length == 0)
        {
            // With no arguments a message box is shown and construction stops here, before any
            // folder or option is set.
            MessageBox.Show(
                string.Format(StringTable.el(-1100835470),
                    Application.ProductName), Application.ProductName);
            return;
        }
        KeyValueDictionary options = KeyValueParser.ParseKeyValues(args, false);
        // Headless mode depends only on whether its key is present, not on its value.
        IsHeadless(options.ContainsKey(StringTable.el(-1100835101)));
        string remark;
        string jobPath = null;
        options.TryGetValue(StringTable.el(-1100835074), out jobPath);
        if (string.IsNullOrEmpty(jobPath))
        {
            throw new ArgumentException(
                StringTable.el(-1100835081),
                StringTable.el(-1100835074));
        }
        // A value that ends with the string-table suffix has all trailing commas removed; the same
        // rule is applied to each option below.
        if (jobPath.EndsWith(StringTable.el(-1100835137)))
        {
            jobPath = jobPath.TrimEnd(',');
        }
        string name,
            sessionId,
            documentName,
            email,
            languagePath,
            commandLine;
        FileInfo fileInfo = new FileInfo(jobPath);
        // In headless mode a missing job file is not reported at this point.
        if (!fileInfo.Exists && !IsHeadless())
        {
            throw new FileNotFoundException(
                string.Format(StringTable.el(-1100835145),
                    fileInfo.FullName));
        }
        name = null;
        options.TryGetValue(StringTable.el(-1100835231), out name);
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException(StringTable.el(-1100835213),
                StringTable.el(-1100835231));
        }
        if (name.EndsWith(StringTable.el(-1100835137)))
        {
            name = name.TrimEnd(',');
        }
        this.collectionName = name;
        sessionId = null;
        options.TryGetValue(StringTable.el(-1100835277), out sessionId);
        if (string.IsNullOrEmpty(sessionId))
        {
            throw new ArgumentException(StringTable.el(-1100834877),
                StringTable.el(-1100835277));
        }
        if (sessionId.EndsWith(StringTable.el(-1100835137)))
        {
            sessionId = sessionId.TrimEnd(',');
        }
        documentName = null;
        options.TryGetValue(StringTable.el(-1100834823), out documentName);
        if (string.IsNullOrEmpty(documentName))
        {
            throw new ArgumentException(StringTable.el(-1100834825),
                StringTable.el(-1100834823));
        }
        if (documentName.EndsWith(StringTable.el(-1100835137)))
        {
            documentName = documentName.TrimEnd(',');
        }
        email = null;
        options.TryGetValue(StringTable.el(-1100834901), out email);
        if (string.IsNullOrEmpty(email))
        {
            throw new ArgumentException(StringTable.el(-1100834906),
                StringTable.el(-1100834901));
        }
        if (email.EndsWith(StringTable.el(-1100835137)))
        {
            email = email.TrimEnd(',');
        }
        remark = null;
        options.TryGetValue(StringTable.el(-1100834981), out remark);
        if (string.IsNullOrEmpty(remark))
        {
            remark = string.Empty;
        }
        if (remark.EndsWith(StringTable.el(-1100835137)))
        {
            remark = remark.TrimEnd(',');
        }
        languagePath = null;
        options.TryGetValue(StringTable.el(-1100834987), out languagePath);
        if (!string.IsNullOrEmpty(languagePath))
        {
            if (languagePath.EndsWith(StringTable.el(-1100835137)))
            {
                languagePath = languagePath.TrimEnd(',');
            }
            this.languageFile = new FileInfo(languagePath);
        }
        // When not headless and no instance holds this collection's mutex, this process does not
        // collect. It looks for a marker in the lowercased command line, falling back to a second
        // marker, skips five characters from the match and leading spaces, then runs the converter
        // on the remainder and blocks until it exits.
        if (!IsHeadless() && !IsAlreadyRunning())
        {
            commandLine = Environment.CommandLine;
            int index;
            index = commandLine.ToLower().IndexOf(
                StringTable.el(-1100834972));
            if (index < 0)
            {
                index = commandLine.ToLower().IndexOf(
                    StringTable.el(-1100834960));
            }
            commandLine = commandLine.Substring(index + 5)
                .TrimStart(' ');
            RunConverter(commandLine, true);
            return;
        }
        // Jobs whose files share a parent folder end up in the same collection folder, which is
        // created on first use.
        string dir = Path.Combine(
            fileInfo.Directory.Parent.FullName,
            StringTable.el(-1100835060));
        collectDirectory = new DirectoryInfo(dir);
        if (!collectDirectory.Exists)
        {
            collectDirectory.Create();
        }
        CollectJob(fileInfo, sessionId, documentName, email, remark);
    }

    public bool IsHeadless()
    {
        return headless;
    }

    public void IsHeadless(bool value)
    {
        headless = value;
    }

    /// <summary>
    /// Loads the language file and the default language file (the latter from a subfolder beside
    /// the entry assembly), both as Unicode, then relabels buttons, columns, title and tooltips
    /// through Str. A null or missing file returns before anything loads. The columns are looked up
    /// by the names MergeForm_Load gives them, so this must run after they are added.
    /// </summary>
    private void SetLanguage(FileInfo languageFile)
    {
        if (null == languageFile)
        {
            return;
        }
        if (!languageFile.Exists)
        {
            return;
        }
        ConfigurationFile configuration = new
            ConfigurationFile();
        configuration.FileName = languageFile.FullName;
        configuration.Encoding = Encoding.Unicode;
        configuration.Load();
        language = configuration;
        string defaultConfigFile =
            Path.Combine(
                Path.Combine(
                    Path.GetDirectoryName(
                        Assembly.GetEntryAssembly().
                            Location),
                    StringTable.el(-1100834987)),
                StringTable.el(-1100835048));
        ConfigurationFile defaults = new
            ConfigurationFile();
        defaults.FileName = defaultConfigFile;
        defaults.Encoding =
            Encoding.Unicode;
        defaults.Load();
        defaultLanguage = defaults;
        cancelButton.Text = Str(StringTable.el(-1100835030));
        mergeButton.Text = Str(StringTable.el(-1100835039));
        this.listView.Columns[StringTable.el(-1100835009)].Text =
            Str(StringTable.el(-1100836670));
        this.listView.Columns[StringTable.el(-1100836647)].Text =
            Str(StringTable.el(-1100836651));
        this.listView.Columns[StringTable.el(-1100836640)].Text =
            Str(StringTable.el(-1100836624));
        titleLabel.Text = Str(StringTable.el(-1100836721));
        toolTip.SetToolTip(
            upButton,
            Str(StringTable.el(-1100836710)));
        toolTip.SetToolTip(
            downButton,
            Str(StringTable.el(-1100836719)));
        toolTip.SetToolTip(
            removeButton,
            Str(StringTable.el(-1100836692)));
    }

    /// <summary>
    /// Resolves the display text for a token. Without a loaded language, the token comes back
    /// wrapped in the string-table prefix and suffix. Otherwise the language file wins, then the
    /// default file, then the wrapped token. The fallback argument is evaluated before the outer
    /// lookup, so both files are queried on every call.
    /// </summary>
    private string Str(string token)
    {
        if (language == null)
        {
            return StringTable.el(-1100836677) +
                token +
                StringTable.el(-1100836685);
        }
        else
        {
            return language.ReadSetting(
                null,
                token,
                defaultLanguage.ReadSetting(
                    null,
                    token,
                    StringTable.el(-1100836677) +
                    token +
                    StringTable.el(-1100836685)));
        }
    }

    /// <summary>
    /// Restores a minimized window, then sets TopMost and puts back its old value. This lifts the
    /// form to the front without leaving it pinned, before it is activated.
    /// </summary>
    private void ActivateWindow()
    {
        if (WindowState == FormWindowState.Minimized)
        {
            WindowState = FormWindowState.Normal;
        }
        bool topmost = TopMost;
        TopMost = true;
        TopMost = topmost;
        Activate();
    }

    /// <summary>
    /// Runs on a watcher thread, so it touches no controls; it only records the time and raises the
    /// flag that TimerTick reads.
    /// </summary>
    private void WatcherChanged(object sender, FileSystemEventArgs e)
    {
        lastChange = DateTime.UtcNow;
        this.changed = true;
    }

    /// <summary>
    /// Copies the job into the collection folder as the session id plus the data extension. Next to
    /// it, it writes a metadata file with the same base name, holding document name, session id,
    /// email and remark through a string-table template. RefreshFiles later turns each such
    /// metadata file back into a list row.
    /// </summary>
    private void CollectJob(
        FileInfo jobFile,
        string sessionId,
        string documentName,
        string email,
        string remark)
    {
        string copyPath =
            Path.Combine(this.collectDirectory.FullName,
                sessionId +
                StringTable.el(-1100836789));
        // An existing copy is kept, so a second job with the same session id does not overwrite
        // the first. Its metadata file is still rewritten below, so the last writer's details win.
        if (!File.Exists(copyPath))
        {
            jobFile.CopyTo(copyPath, true);
        }
        // Sharing the base name with the copy is what lets RefreshFiles find the data file from a
        // metadata file.
        string metadataFile =
            Path.Combine(Path.GetDirectoryName(copyPath),
                Path.GetFileNameWithoutExtension(copyPath) +
                StringTable.el(-1100835481));
        string metadata = string.Format(
            StringTable.el(-1100836799),
            documentName,
            sessionId,
            email,
            remark);
        // WriteAllText replaces any existing metadata file in full.
        File.WriteAllText(metadataFile, metadata);
    }

    /// <summary>
    /// Configures the list view and enables drag-and-drop only when visual themes are present,
    /// since insertion marks need them. It then rebuilds the three named columns, applies the
    /// language, fills the list and only then starts the watcher, so files present at load are read
    /// once by RefreshFiles.
    /// </summary>
    private void MergeForm_Load(object sender, EventArgs e)
    {
        this.listView.View = View.Details;
        this.listView.CheckBoxes = true;
        this.listView.MultiSelect = false;
        // Sorting by current index keeps any manual order, so setting a sorter never reshuffles
        // rows the user has moved.
        this.listView.ListViewItemSorter =
            new IndexComparer();
        this.listView.FullRowSelect = true;
        this.Text = collectionName + StringTable.el(-1100836863) +
            Application.ProductName;
        this.listView.InsertionMark.Color = Color.Green;
        if (OSFeature.Feature.IsPresent(OSFeature.Themes))
        {
            this.listView.AllowDrop = true;
            this.listView.ItemDrag += new ItemDragEventHandler(
                ListViewItemDrag);
            this.listView.DragEnter += new DragEventHandler(
                ListViewDragEnter);
            this.listView.DragOver += new DragEventHandler(
                ListViewDragOver);
            this.listView.DragLeave += new EventHandler(
                ListViewDragLeave);
            this.listView.DragDrop += new DragEventHandler(
                ListViewDragDrop);
        }
        this.listView.Columns.Clear();
        this.listView.Columns.Add(
                StringTable.el(-1100836833))
            .Name =
            StringTable.el(-1100835009);
        this.listView.Columns.Add(
                StringTable.el(-1100836647))
            .Name =
            StringTable.el(-1100836647);
        this.listView.Columns.Add(
                StringTable.el(-1100836640))
            .Name =
            StringTable.el(-1100836640);
        SetLanguage(this.languageFile);
        RefreshFiles();
        this.listView.Items[0].Selected = true;
        foreach (ColumnHeader column in this.listView.Columns)
        {
            column.AutoResize(
                ColumnHeaderAutoResizeStyle.HeaderSize);
        }
        this.watcher = new FileSystemWatcher();
        this.watcher.Path = this.collectDirectory.FullName;
        this.watcher.NotifyFilter = (
                NotifyFilters.FileName
                |
                NotifyFilters.Size
                |
                NotifyFilters.LastWrite
                |
                NotifyFilters.CreationTime);
        this.watcher.Filter =
            StringTable.el(-1100836829);
        this.watcher.Changed += new FileSystemEventHandler(
            WatcherChanged);
        this.watcher.Created += new FileSystemEventHandler(
            WatcherChanged);
        this.watcher.Deleted += new FileSystemEventHandler(
            WatcherChanged);
        this.watcher.EnableRaisingEvents = true;
    }

    /// <summary>
    /// Brings the list view in line with the metadata files in the collection folder. Rows for keys
    /// already shown are left alone, so manual order and check marks survive a refresh. Rows whose
    /// key has no file any more are removed, scanning backwards so a removal does not shift rows
    /// still to be checked. The status bar then shows the count, and the window is activated when
    /// something was added.
    /// </summary>
    private void RefreshFiles()
    {
        MergeItem item;
        ConfigurationFile settings;
        int index;
        bool added = false;
        List<string> list = new List<string>();
        foreach (FileInfo fileInfo in this.collectDirectory.GetFiles(
            StringTable.el(-1100836802)))
        {
            settings =
                new ConfigurationFile();
            settings.FileName = fileInfo.
                FullName;
            settings.Load();
            item = new MergeItem();
            item.Key(
                settings.ReadSetting(
                    StringTable.el(-1100836406),
                    StringTable.el(-1100836416),
                    string.Empty));
            // Every key read is recorded, including an empty key when the setting is missing.
            list.Add(item.Key());
            if (!this.listView.Items.ContainsKey(
                item.Key()))
            {
                // The data file is the metadata file's base name plus the data extension,
                // reversing the pairing made in CollectJob.
                item.DataFile(
                    new FileInfo(
                        Path.Combine(
                            fileInfo.Directory.
                                FullName,
                            Path.
                                GetFileNameWithoutExtension(
                                    fileInfo.Name)
                            +
                            StringTable.el(-1100836789))));
                item.DocumentName(
                    settings.ReadSetting(
                        StringTable.el(-1100836406),
                        StringTable.el(-1100835009),
                        string.Empty));
                item.Email(
                    settings.ReadSetting(
                        StringTable.el(-1100836406),
                        StringTable.el(-1100836400),
                        string.Empty));
                item.Remark(
                    settings.ReadSetting(
                        StringTable.el(-1100836406),
                        StringTable.el(-1100836369),
                        string.Empty));
                // The row shows the metadata file's local creation time rather than the job's.
                item.Created(
                    fileInfo.CreationTime);
                item.PageCount(
                    CountPages(
                        item.DataFile()));
                AddItem(item);
                added = true;
            }
        }
        for (index = this.listView.Items.Count - 1; 0 <= index; index--)
        {
            if (!list.Contains(this.listView.Items[index].Name))
            {
                this.listView.Items.RemoveAt(index);
            }
        }
        // String-table text plus a suffix forms the format string, and the row count is its only
        // argument.
        this.statusLabel.Text = string.Format(Str(StringTable.el(-1100836359)) +
            StringTable.el(-1100836364), this.listView.Items.Count);
        if (added)
        {
            Activate();
        }
    }

    /// <summary>
    /// Counts the lines in the data file that begin with a fixed string-table prefix, reading one
    /// line at a time so the file is never held whole. For example, three such lines give 3, and an
    /// empty file gives 0.
    /// </summary>
    private int CountPages(FileInfo file)
    {
        int result = 0;
        StreamReader streamReader = new
            StreamReader(file.FullName);
        try
        {
            string line;
            while ((line = streamReader.ReadLine()) !=
                null)
            {
                if (line.StartsWith(StringTable.el(-1100836480)))
                {
                    result++;
                }
            }
        }
        finally
        {
            streamReader.Dispose();
        }
        return result;
    }

    /// <summary>
    /// The row's key (its Name) is the item key, which RefreshFiles checks with ContainsKey and in
    /// its removal pass. Page count and creation time are stored as text. The row starts checked,
    /// so new jobs are merged by default, and the MergeItem is kept in Tag.
    /// </summary>
    private void AddItem(MergeItem metaData)
    {
        ListViewItem listViewItem = this.listView.Items.Add(
            metaData.Key(),
            metaData.DocumentName(), string.Empty);
        listViewItem.SubItems.Add(metaData.PageCount().ToString());
        listViewItem.SubItems.Add(metaData.Created().ToString());
        listViewItem.Checked = true;
        listViewItem.Tag = metaData;
    }

    private void ListViewItemDrag(object sender, ItemDragEventArgs e)
    {
        // Starts a move drag carrying the dragged row itself, which ListViewDragDrop reads back.
        this.listView.DoDragDrop(e.Item, DragDropEffects.Move);
    }

    private void ListViewDragEnter(object sender, DragEventArgs e)
    {
        e.Effect = e.AllowedEffect;
    }

    /// <summary>
    /// Places the insertion mark at the item nearest the pointer, after it when the pointer is
    /// below the item's midpoint. For example, an item with top 40 and height 17 has its midpoint
    /// at 48 (integer halving), so Y 49 marks after it and Y 48 before it. When no item is near,
    /// the index is -1 and the mark is hidden.
    /// </summary>
    private void ListViewDragOver(object sender, DragEventArgs e)
    {
        Point point = this.listView.PointToClient(new Point(e.X,
            e.Y));
        int index = this.listView.InsertionMark.NearestIndex(
            point);
        if (-1 < index)
        {
            Rectangle itemRect = this.listView.GetItemRect(index);
            if (point.Y > itemRect.Top + itemRect.Height /
                2)
            {
                this.listView.InsertionMark.AppearsAfterItem =
                    true;
            }
            else
            {
                this.listView.InsertionMark.AppearsAfterItem =
                    false;
            }
        }
        this.listView.InsertionMark.Index = index;
    }

    private void ListViewDragLeave(object sender, EventArgs e)
    {
        this.listView.InsertionMark.Index = -1;
    }

    /// <summary>
    /// Inserts a clone at the marked position and only then removes the original, so the mark
    /// index, worked out with the original still in place, stays correct. For example, with rows A,
    /// B, C and A dropped after B, index 1 becomes 2, giving B, A', C.
    /// </summary>
    private void ListViewDragDrop(object sender, DragEventArgs e)
    {
        int index = this.listView.InsertionMark.Index;
        if (-1 == index)
        {
            return;
        }
        if (this.listView.InsertionMark.AppearsAfterItem)
        {
            index++;
        }
        ListViewItem listViewItem =
            (ListViewItem)e.Data
                .GetData(
                    typeof(ListViewItem));
        this.listView.Items.Insert(
            index,
            (ListViewItem)listViewItem.Clone());
        // Clone leaves out the name, the key that RefreshFiles looks the entry up by.
        this.listView.Items[index].Name = listViewItem.Name;
        this.listView.Items.Remove(listViewItem);
    }

    /// <summary>
    /// Creates the named mutex with initial ownership, so IsAlreadyRunning in another process sees
    /// this collection as taken.
    /// </summary>
    public void AcquireInstanceMutex()
    {
        this.instanceMutex = new Mutex(true, GetMutexName());
    }

    private void CloseMutex()
    {
        if (null != this.instanceMutex)
        {
            this.instanceMutex.Close();
        }
    }

    /// <summary>
    /// Tries to open the collection's mutex with Synchronize rights only and closes any handle at
    /// once. Not finding it means no instance is running; any other exception is passed on.
    /// </summary>
    public bool IsAlreadyRunning()
    {
        Mutex mutex = null;
        try
        {
            mutex = Mutex.OpenExisting(
                GetMutexName(),
                MutexRights.Synchronize);
        }
        catch (WaitHandleCannotBeOpenedException)
        {
        }
        catch
        {
            throw;
        }
        finally
        {
            if (null != mutex)
            {
                mutex.Close();
            }
        }
        return null != mutex;
    }

    private string GetMutexName()
    {
        // A fixed prefix plus the collection name, so each collection name gets its own mutex.
        return StringTable.el(-1100836462) + collectionName;
    }

    /// <summary>
    /// Copies in 4096-byte chunks until Read returns 0, writing only the count actually read, so a
    /// short last chunk is not padded.
    /// </summary>
    private void CopyStream(Stream destination,
        Stream source)
    {
        int count;
        byte[] buffer = new byte[4096];
        while (0 < (count = source.Read(buffer, 0,
            buffer.Length)))
        {
            destination.Write(buffer, 0, count);
        }
    }

    /// <summary>
    /// The converter executable is expected next to the entry assembly.
    /// </summary>
    private FileInfo GetConvertExe()
    {
        return new FileInfo(
            Path.Combine(
                Path.GetDirectoryName(
                    Assembly.GetEntryAssembly().
                        Location),
                StringTable.el(-1100836421)));
    }

    /// <summary>
    /// Writes the given items' data files byte for byte, in list order, into one file inside a new
    /// folder under the collection folder's parent. The folder name is a prefix plus an uppercased
    /// fresh GUID, so merges never share a folder. The converter is then started on that file
    /// without waiting.
    /// </summary>
    private void ConvertToPdf(List<MergeItem>
        collectedFiles)
    {
        string documentName, email, remark;
        DirectoryInfo directoryInfo;
        Stream outputStream, inputStream;
        string currentGuid =
            Guid.NewGuid().ToString(StringTable.el(-1100836427));
        directoryInfo = new DirectoryInfo(Path.Combine(
            this.collectDirectory.Parent.FullName,
            StringTable.el(-1100836531)
            + currentGuid.ToUpper()));
        if (!directoryInfo.Exists)
        {
            directoryInfo.Create();
        }
        FileInfo fileInfo = new FileInfo(Path.Combine(
            directoryInfo.FullName,
            StringTable.el(-1100836519)));
        outputStream = File.OpenWrite(fileInfo.FullName);
        try
        {
            foreach (MergeItem metaData in collectedFiles)
            {
                inputStream = File.OpenRead(
                    metaData.DataFile().FullName);
                try
                {
                    CopyStream(outputStream,
                        inputStream);
                }
                finally
                {
                    if (null != inputStream)
                    {
                        inputStream.Dispose();
                    }
                }
            }
        }
        finally
        {
            if (null != outputStream)
            {
                outputStream.Dispose();
            }
        }
        documentName = null;
        email = null;
        remark = null;
        // For each field, the first item with a non-empty value supplies it, taken in list order.
        // If no item has a value, the fields fall back to a fixed document name and empty strings.
        foreach (MergeItem metaData in collectedFiles)
        {
            if (string.IsNullOrEmpty(documentName))
            {
                documentName = metaData.DocumentName();
            }
            if (string.IsNullOrEmpty(email))
            {
                email = metaData.Email();
            }
            if (string.IsNullOrEmpty(remark))
            {
                remark = metaData.Remark();
            }
        }
        if (string.IsNullOrEmpty(documentName))
        {
            documentName = StringTable.el(-1100836498);
        }
        if (string.IsNullOrEmpty(email))
        {
            email = string.Empty;
        }
        if (string.IsNullOrEmpty(remark))
        {
            remark = string.Empty;
        }
        // The template receives the merged file path, the GUID, document name, collection name,
        // email and remark, in that order.
        string cmdLineArgs = string.Format(
            StringTable.el(-1100836481),
            fileInfo.FullName,
            currentGuid, documentName, collectionName, email, remark);
        RunConverter(cmdLineArgs, false);
    }

    /// <summary>
    /// Throws FileNotFoundException when the converter is missing. When waitForExit is false, the
    /// Process object is disposed right after Start, which frees the handle but does not end the
    /// child process.
    /// </summary>
    private void RunConverter(string args,
        bool waitForExit)
    {
        FileInfo convertExe = GetConvertExe();
        if (!convertExe.Exists)
        {
            throw new FileNotFoundException(
                StringTable.el(-1100836160) + convertExe.FullName
                + StringTable.el(-1100836124),
                convertExe.FullName);
        }
        ProcessStartInfo processStartInfo = new
            ProcessStartInfo();
        processStartInfo.Arguments = args;
        processStartInfo.FileName = convertExe.FullName;
        using (Process process = new Process())
        {
            process.StartInfo = processStartInfo;
            process.Start();
            if (waitForExit)
            {
                process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Merges the checked rows, not the highlighted ones; with none checked, it only shows an
    /// information message.
    /// </summary>
    private void MergeSelected()
    {
        List<MergeItem> list = SelectedInFileList();
        if (0 == list.Count)
        {
            MessageBox.Show(this,
                Str(StringTable.el(-1100836099)),
                Application.ProductName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
            return;
        }
        ConvertToPdf(list);
    }

    private void ConvertButtonClick(object sender, EventArgs e)
    {
        MergeSelected();
    }

    private void CloseButtonClick(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Moves the first selected row down one place by removing it and inserting it at index + 1.
    /// Returns false with no selection or on the last row. For example, with three rows and row 0
    /// selected, the list shrinks to two and the insert at 1 puts it after the old second row.
    /// </summary>
    private bool MoveDown()
    {
        if (0 == this.listView.SelectedItems.Count)
        {
            return false;
        }
        int index = this.listView.SelectedItems[0].Index;
        ListViewItem listViewItem = this.listView.SelectedItems[0];
        if (index < this.listView.Items.Count - 1)
        {
            this.listView.Items.RemoveAt(index);
            this.listView.Items.Insert(index + 1, listViewItem);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirror of MoveDown: the row goes to index - 1, and false is returned with no selection or on
    /// the first row.
    /// </summary>
    private bool MoveUp()
    {
        if (0 == this.listView.SelectedItems.Count)
        {
            return false;
        }
        int index = this.listView.SelectedItems[0].Index;
        ListViewItem listViewItem = this.listView.SelectedItems[0];
        if (0 < index)
        {
            this.listView.Items.Remove(listViewItem);
            this.listView.Items.Insert(index - 1, listViewItem);
            return true;
        }
        return false;
    }

    private void DownButtonClick(object sender, EventArgs e)
    {
        MoveDown();
    }

    private void UpButtonClick(object sender, EventArgs e)
    {
        MoveUp();
    }

    /// <summary>
    /// Walks backwards so that removing a row does not shift the rows still to be visited. For each
    /// selected row, the MergeItem's Delete runs before the row is removed.
    /// </summary>
    private void DeleteFile()
    {
        for (int index = this.listView.Items.Count - 1; 0 <= index;
            index--)
        {
            ListViewItem listViewItem = this.listView.Items[index];
            if (listViewItem.Selected)
            {
                (listViewItem.Tag as MergeItem)
                    .Delete();
                this.listView.Items.Remove(listViewItem);
            }
        }
    }

    private void ListViewKeyDown(object sender, KeyEventArgs e)
    {
        if (Keys.Delete == e.KeyCode)
        {
            DeleteFile();
        }
    }

    private void ListViewPreviewKeyDown(object sender,
        PreviewKeyDownEventArgs e)
    {
    }

    /// <summary>
    /// KeyPreview lets Ctrl+Down and Ctrl+Up reach this handler even while the list has focus.
    /// </summary>
    private void MergeForm_KeyDown(object sender,
        KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Down && e.Control)
        {
            MoveDown();
        }
        if (e.KeyCode == Keys.Up && e.Control)
        {
            MoveUp();
        }
    }

    private void MergeForm_KeyUp(object sender,
        KeyEventArgs e)
    {
    }

    /// <summary>
    /// Collects the MergeItems of the checked rows in current display order, which becomes the
    /// merge order.
    /// </summary>
    private List<MergeItem> SelectedInFileList()
    {
        List<MergeItem> list = new List<MergeItem>();
        foreach (ListViewItem
            listViewItem in this.listView.Items)
        {
            if (listViewItem.Checked)
            {
                list.Add(
                    (listViewItem.Tag as
                        MergeItem));
            }
        }
        return list;
    }

    private void RemoveButtonClick(object sender, EventArgs e)
    {
        DeleteFile();
    }

    /// <summary>
    /// The question is asked only when rows exist; with an empty list the answer is None and the
    /// form closes without asking.
    /// </summary>
    private void MergeForm_FormClosing(object sender,
        FormClosingEventArgs e)
    {
        // The entries' files are removed only when the user answers No. Yes closes the form and
        // leaves the files in place. Cancel stops the close.
        DialogResult answer = 0 < this.listView.Items.Count ?
            MessageBox.Show(this,
                string.Format(
                    Str(StringTable.el(-1100836216))),
                Application.ProductName,
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question) : DialogResult.None;
        e.Cancel = DialogResult.Cancel == answer;
        if (DialogResult.No == answer)
        {
            foreach (ListViewItem listViewItem in this.listView.Items)
            {
                (listViewItem.Tag as
                    MergeItem)
                    .Delete();
            }
        }
    }

    /// <summary>
    /// Turns the timer off while working so a slow refresh does not overlap the next tick. It
    /// refreshes only when a change is pending and 500 ms have passed since the last one.
    /// </summary>
    private void TimerTick(object sender, EventArgs e)
    {
        this.refreshTimer.Enabled = false;
        if (this.changed && DateTime.UtcNow - this.lastChange > new
            TimeSpan(0, 0, 0, 0, 500))
        {
            this.changed = false;
            RefreshFiles();
        }
        this.refreshTimer.Enabled = true;
    }

    /// <summary>
    /// Closes the instance mutex before disposing the designer components.
    /// </summary>
    protected override void Dispose(bool isDisposing)
    {
        if (null != this.instanceMutex)
        {
            this.instanceMutex.Close();
        }
        if (isDisposing && null != this.components)
        {
            this.components.Dispose();
        }
        base.Dispose(isDisposing);
    }

    /// <summary>
    /// Builds and wires the controls. Enter triggers merge (AcceptButton) and Escape goes through
    /// cancel to CloseButtonClick (CancelButton). Texts set here stay only until SetLanguage loads
    /// a language file.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        ComponentResourceManager resources =
            new ComponentResourceManager(typeof(MergeForm));
        this.listView = new ListView();
        this.titleLabel = new Label();
        this.mergeButton = new Button();
        this.upButton = new Button();
        this.downButton = new Button();
        this.removeButton = new Button();
        this.cancelButton = new Button();
        this.statusStrip = new StatusStrip();
        this.statusLabel = new ToolStripStatusLabel();
        this.refreshTimer = new System.Windows.Forms.Timer(this.components);
        this.toolTip = new ToolTip(this.components);
        this.statusStrip.SuspendLayout();
        this.SuspendLayout();
        this.listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
            | AnchorStyles.Left | AnchorStyles.Right;
        this.listView.GridLines = true;
        this.listView.HideSelection = false;
        this.listView.Location = new Point(15, 25);
        this.listView.Name = StringTable.el(-1100836217);
        this.listView.Size = new Size(558, 173);
        this.listView.TabIndex = 1;
        this.listView.UseCompatibleStateImageBehavior = false;
        this.listView.KeyDown += new KeyEventHandler(
            ListViewKeyDown);
        this.listView.PreviewKeyDown += new PreviewKeyDownEventHandler(
            ListViewPreviewKeyDown);
        this.titleLabel.AutoSize = true;
        this.titleLabel.Location = new Point(12, 9);
        this.titleLabel.Name = StringTable.el(-1100836203);
        this.titleLabel.Size = new Size(108, 13);
        this.titleLabel.TabIndex = 0;
        this.titleLabel.Text = StringTable.el(-1100836166);
        this.mergeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.mergeButton.Location = new Point(327, 204);
        this.mergeButton.Name = StringTable.el(-1100836288);
        this.mergeButton.Size = new Size(120, 23);
        this.mergeButton.TabIndex = 5;
        this.mergeButton.Text = StringTable.el(-1100836265);
        this.mergeButton.UseVisualStyleBackColor = true;
        this.mergeButton.Click += new EventHandler(
            ConvertButtonClick);
        this.upButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.upButton.Location = new Point(579, 25);
        this.upButton.Name = StringTable.el(-1100836253);
        this.upButton.Size = new Size(23, 23);
        this.upButton.TabIndex = 2;
        this.upButton.Text = StringTable.el(-1100836225);
        this.toolTip.SetToolTip(this.upButton,
            StringTable.el(-1100836236));
        this.upButton.UseVisualStyleBackColor = true;
        this.upButton.Click += new EventHandler(
            UpButtonClick);
        this.downButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.downButton.Location = new Point(579, 54);
        this.downButton.Name = StringTable.el(-1100836346);
        this.downButton.Size = new Size(23, 23);
        this.downButton.TabIndex = 3;
        this.downButton.Text = StringTable.el(-1100836336);
        this.toolTip.SetToolTip(this.downButton,
            StringTable.el(-1100836311));
        this.downButton.UseVisualStyleBackColor = true;
        this.downButton.Click += new EventHandler(
            DownButtonClick);
        this.removeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.removeButton.Location = new Point(579, 83);
        this.removeButton.Name = StringTable.el(-1100836295);
        this.removeButton.Size = new Size(23, 23);
        this.removeButton.TabIndex = 4;
        this.removeButton.Text = StringTable.el(-1100835895);
        this.toolTip.SetToolTip(this.removeButton,
            StringTable.el(-1100835898));
        this.removeButton.UseVisualStyleBackColor = true;
        this.removeButton.Click += new EventHandler(
            RemoveButtonClick);
        this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Location = new Point(453, 204);
        this.cancelButton.Name = StringTable.el(-1100835885);
        this.cancelButton.Size = new Size(120, 23);
        this.cancelButton.TabIndex = 6;
        this.cancelButton.Text = StringTable.el(-1100835870);
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new EventHandler(
            CloseButtonClick);
        this.statusStrip.Items.AddRange(new ToolStripItem[] {
            this.statusLabel});
        this.statusStrip.Location = new Point(0, 239);
        this.statusStrip.Name = StringTable.el(-1100835842);
        this.statusStrip.Size = new Size(610, 22);
        this.statusStrip.TabIndex = 7;
        this.statusStrip.Text = StringTable.el(-1100835842);
        this.statusLabel.Name = StringTable.el(-1100835955);
        this.statusLabel.Size = new Size(0, 17);
        this.refreshTimer.Enabled = true;
        this.refreshTimer.Tick += new EventHandler(
            TimerTick);
        this.AcceptButton = this.mergeButton;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new Size(610, 261);
        this.Controls.Add(this.statusStrip);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.removeButton);
        this.Controls.Add(this.downButton);
        this.Controls.Add(this.upButton);
        this.Controls.Add(this.mergeButton);
        this.Controls.Add(this.titleLabel);
        this.Controls.Add(this.listView);
        this.Icon = (Icon)resources.GetObject(
            StringTable.el(-1100835940));
        this.KeyPreview = true;
        this.Name = StringTable.el(-1100835923);
        this.Text = StringTable.el(-1100835905);
        this.FormClosing += new FormClosingEventHandler(
            MergeForm_FormClosing);
        this.Load += new EventHandler(
            MergeForm_Load);
        this.KeyDown += new KeyEventHandler(
            MergeForm_KeyDown);
        this.KeyUp += new KeyEventHandler(
            MergeForm_KeyUp);
        this.statusStrip.ResumeLayout(false);
        this.statusStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Orders rows by their current Index, so sorting never changes the order; the subtraction
    /// cannot overflow because indices are non-negative and bounded by the row count.
    /// </summary>
    private sealed class IndexComparer : IComparer
    {
        public IndexComparer()
        {
        }

        public int Compare(object x, object y)
        {
            return ((ListViewItem)x).Index - ((ListViewItem)y).Index;
        }
    }

    public sealed partial class MergeItem
    {
        /// <summary>
        /// Identity read from the metadata file; it becomes the row's Name.
        /// </summary>
        private string key;
        private string documentName;
        private string email;
        private string remark;
        /// <summary>
        /// Lines counted by CountPages, shown as text in the list.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// Job copy that ConvertToPdf reads when merging.
        /// </summary>
        private FileInfo dataFile;
        /// <summary>
        /// Local time at construction until RefreshFiles sets the metadata file's creation time.
        /// </summary>
        private DateTime created = DateTime.Now;

        /// <summary>
        /// Apart from created, every field starts null or zero until RefreshFiles fills it through
        /// the setters.
        /// </summary>
        public MergeItem()
        {
        }
    }
}
