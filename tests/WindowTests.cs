using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using NUnit.Framework;

/// <summary>
/// The program's forms and controls, under Xvfb.
/// </summary>
[TestFixture]
public class WindowTests : TempFolderFixture
{
    /// <summary>
    /// Closes the modal boxes a call opens (the absent local database reports itself in message
    /// boxes), with their Cancel button where they have one, and remembers their types. A job's
    /// progress dialog (BackgroundTaskForm) closes itself when its job ends, and is left open. A
    /// form that the given answer handles (as a user fills it in) is left to it.
    /// </summary>
    internal sealed class ModalCloser : IDisposable
    {
        internal readonly List<string> Closed = new List<string>();
        private readonly System.Threading.Timer timer;

        internal ModalCloser(Func<Form, bool> answer = null)
        {
            timer = new System.Threading.Timer(delegate
            {
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                foreach (Form form in forms)
                {
                    if (form.Modal && form.IsHandleCreated && !(form is BackgroundTaskForm))
                    {
                        form.BeginInvoke((MethodInvoker)delegate
                        {
                            lock (Closed)
                                Closed.Add(form.GetType().Name);
                            if (answer != null && answer(form))
                                return;
                            if (form.CancelButton is Button && ((Button)form.CancelButton).DialogResult == DialogResult.Cancel)
                                form.CancelButton.PerformClick();
                            else
                                form.Close();
                        });
                    }
                }
            }, null, 200, 200);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    [Test]
    public void TheStartShowsTheMainWindowWhichStaysOpenAndEnabledWithItsNineTabs()
    {
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "avtMaker", "launches.dat"));
        string failure = "the main window closed before it was seen";
        DateTime deadline = DateTime.Now.AddSeconds(20);
        bool done = false;
        // Once the start-up boxes are closed, the window is checked in its message loop and closed.
        MethodInvoker check = delegate
        {
            MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            bool ready = main != null && main.Visible && main.Enabled && !Application.OpenForms.Cast<Form>().Any(f => f.Modal);
            if (done || !ready && DateTime.Now < deadline)
                return;
            done = true;
            if (!ready)
            {
                failure = main == null ? failure : "the main window stayed disabled or behind a box";
                Application.ExitThread();
                return;
            }
            failure = null;
            if (failure == null && !Directory.Exists(AppState.settings.storageFolder))
                failure = "no storage folder " + AppState.settings.storageFolder;
            TabControl tabs = Field<TabControl>(main, "tabControl");
            if (failure == null && tabs.TabCount != 9)
                failure = tabs.TabCount + " tabs";
            string[][] expected =
            {
                new[] { "pageVersionHistory", "tabPageSearch" }, new[] { "pageRandomStories", "tabPageFileList" },
                new[] { "Document", "tabPagePlayer" }, new[] { "Preview", "tabPagePlayer" }, new[] { "Editor", "tabPageEditor" },
                new[] { "pageSearchStories", "tabPageCompare" }, new[] { "Log", "tabPageDownloads" }, new[] { "Download", "tabPageDownloads" },
                new[] { "Training", "tabPagePosts" }
            };
            foreach (string[] pair in expected)
            {
                main.SelectTab((ViewState)Enum.Parse(typeof(ViewState), pair[0]));
                if (failure == null && Field<TabPage>(main, pair[1]) != tabs.SelectedTab)
                    failure = pair[0] + " opens " + tabs.SelectedTab.Name;
            }
            main.Close();
        };
        using (Control pump = new Control())
        {
            Assert.AreNotEqual(IntPtr.Zero, pump.Handle);
            using (new ModalCloser())
            using (new System.Threading.Timer(delegate
            {
                try
                {
                    pump.BeginInvoke(check);
                }
                catch (InvalidOperationException)
                {
                    // The test has ended.
                }
            }, null, 1000, 500))
            {
                AppStartup.Main(new string[0]);
            }
        }
        Assert.IsNull(failure);
    }

    [Test]
    public void TheLaunchCountGrowsAndTheFourthLaunchIsRefused()
    {
        int count = UsageCounter.GetCount();
        Assert.AreEqual(count + 1, UsageCounter.GetCount());
        while (count < 3)
            count = UsageCounter.GetCount();
        using (ModalCloser closer = new ModalCloser())
        {
            AppStartup.Main(new string[0]);
            CollectionAssert.Contains(closer.Closed, "ExitSurvey");
        }
    }

    /// <summary>
    /// Signs bob in and posts "a thread" on a new file, which becomes the selected one, with the
    /// given replies under it; gives the thread's id.
    /// </summary>
    private static int PostThread(params string[] replies)
    {
        AppState.cookieJar = ServiceTests.LogIn("bob");
        AppState.isLoggedIn = true;
        AudioText.PostService.PostService posts = new AudioText.PostService.PostService();
        posts.CookieContainer = AppState.cookieJar;
        AppState.selectedIndex = new Random().Next(100000, 900000);
        int thread = posts.InsertPost(AppState.selectedIndex, "body", "a thread");
        foreach (string reply in replies)
            posts.InsertPost(thread, "body", reply);
        return thread;
    }

    [Test]
    public void ThePostTreeLoadsThreadsAndExpandsReplies()
    {
        PostThread("a reply");

        PostTreeView view = new PostTreeView();
        view.LoadPosts(AppState.selectedIndex, "file");
        TreeNode root = Field<TreeView>(view, "tree").Nodes[0];
        Assert.AreEqual(1, root.Nodes.Count);
        PostNode threadNode = (PostNode)root.Nodes[0];
        Assert.AreEqual("a thread", threadNode._p.Subject);
        threadNode.LoadSubPosts(false);
        Assert.AreEqual("a reply", ((PostNode)threadNode.Nodes[0])._p.Subject);
    }

    [Test]
    public void ThePostsTabListsTheRepliesOfAThread()
    {
        int thread = PostThread("first reply", "second reply");

        using (new ModalCloser())
        using (MainForm main = new MainForm())
        {
            ThreadPostsControl panel = main.GetTrainingPanel();
            panel.LoadPosts(thread);
            Assert.IsTrue(panel.Enabled);
            List<string> subjects = new List<string>();
            foreach (NodeLabel node in Field<Panel>(panel, "postsPanel").Controls)
                subjects.Add(node.GetItem().Subject);
            CollectionAssert.AreEquivalent(new[] { "first reply", "second reply" }, subjects);
        }
    }

    /// <summary>
    /// Exports a two-line transcript of the given audio as version 1, as the Editor does.
    /// </summary>
    private ExportTask ExportFirstVersion(byte[] audio)
    {
        AppState.cookieJar = ServiceTests.LogIn("alice");
        AppState.appDataDirectory = folder;
        AppState.settings.storageFolder = folder;
        AppState.sourceOrigin = Path.Combine(folder, "talk.wav");
        File.WriteAllBytes(AppState.sourceOrigin, audio);
        AppState.userAgent = "alice";
        AppState.sourceUrl = "talk.wav";
        LyricsDocument lyrics = new LyricsDocument(new[] { new SubtitleLine(0, 1, 0.5, null), new SubtitleLine(1.5, 2, 0, null) });

        ExportTask export = new ExportTask(lyrics, 1, 0, "first", true, true);
        export.Run();
        Assert.AreEqual(TaskState.Completed, export.GetState());
        return export;
    }

    [Test]
    public void AnExportWritesTheVersionFileThatPatchXmlCodecReadsBackAndAudioOfAnotherHashIsRefused()
    {
        ExportTask export = ExportFirstVersion(new byte[] { 1, 2, 3, 4 });
        byte[] written = FileCodec.ReadDecodedFile(export.GetOutputPath());
        XmlDocument document = PatchXmlCodec.ReadDocument(new XmlTextReader(new MemoryStream(written)));
        string[] lines = null;
        List<XmlElement> patches = null;
        XmlElement version = (XmlElement)PatchXmlCodec.FindPatchNode(document, ref lines, ref patches);
        Assert.AreEqual(0, patches.Count);
        Assert.AreEqual(2, version.ChildNodes[1].ChildNodes.Count);
        Assert.Greater(AppState.selectedIndex, 0);

        // The transcript names its audio by a path under the storage folder, which LoadFile finds
        // through the hidden separator; audio of another hash there is refused.
        string audio = folder + StringResources.LookupString(1782700581) + "/talk.wav";
        Directory.CreateDirectory(Path.GetDirectoryName(audio));
        File.WriteAllBytes(audio, new byte[] { 9, 9 });
        using (ModalCloser closer = new ModalCloser())
        using (MainForm main = new MainForm())
        {
            closer.Closed.Clear();
            Assert.IsFalse(main.LoadFile(export.GetOutputPath(), false));
            Assert.AreEqual(1, closer.Closed.Count);
        }
    }

    [Test]
    public void ATranscriptWithVersionsOpensAtItsLastAndOffersEachWithItsParent()
    {
        WriteWav(Path.Combine(folder, "talk.wav"), 1, new short[16000]);
        ExportTask export = ExportFirstVersion(File.ReadAllBytes(Path.Combine(folder, "talk.wav")));
        string audio = folder + StringResources.LookupString(1782700581) + "/talk.wav";
        Directory.CreateDirectory(Path.GetDirectoryName(audio));
        File.Copy(AppState.sourceOrigin, audio);

        // Versions 2 and 3 are added as the Editor's export writes them: 2 drops the last line of
        // version 1, and 3, made from 2, has only the last line.
        XmlDocument document = PatchXmlCodec.ReadDocument(new XmlTextReader(new MemoryStream(FileCodec.ReadDecodedFile(export.GetOutputPath()))));
        string[] lines = null;
        List<XmlElement> patches = null;
        XmlElement first = (XmlElement)PatchXmlCodec.FindPatchNode(document, ref lines, ref patches);
        // The export writes timings in a hidden number format that does not parse back (README).
        int start = 0;
        foreach (XmlElement line in first.ChildNodes[1].ChildNodes)
        {
            line.SetAttribute(StringResources.LookupString(1782689877), (start++).ToString());
            line.SetAttribute(StringResources.LookupString(1782689861), "1");
            line.SetAttribute(StringResources.LookupString(1782700138), "0");
        }
        XmlElement second = (XmlElement)first.Clone();
        second.ChildNodes[1].RemoveChild(second.ChildNodes[1].LastChild);
        second.SetAttribute(StringResources.LookupString(1782687552), "2");
        XmlElement third = (XmlElement)first.Clone();
        third.ChildNodes[1].RemoveChild(third.ChildNodes[1].FirstChild);
        third.SetAttribute(StringResources.LookupString(1782687552), "3");
        foreach (XmlElement[] pair in new[] { new[] { first, second }, new[] { second, third } })
        {
            XmlElement patch = PatchXmlCodec.DiffElements(pair[0], pair[1], document);
            int parent = pair[0] == first ? 1 : 2;
            patch.SetAttribute(StringResources.LookupString(1782687552), (parent + 1).ToString());
            patch.SetAttribute(StringResources.LookupString(1782663675), parent.ToString());
            patch.SetAttribute(StringResources.LookupString(1782667739), "version " + (parent + 1));
            patch.SetAttribute(StringResources.LookupString(1782685885), "alice");
            document.DocumentElement.AppendChild(patch);
        }
        FileCodec.WriteDecodedFile(System.Text.Encoding.UTF8.GetBytes(document.OuterXml), export.GetOutputPath());

        using (new ModalCloser())
        using (MainForm main = new MainForm())
        {
            Application.DoEvents();
            main.Show();
            Assert.IsTrue(main.LoadFile(export.GetOutputPath(), false));
            AudioTextPlayer player = Field<AudioTextPlayer>(main, "player");
            Assert.AreEqual("3", Field<Label>(player, "positionLabel").Text);
            Assert.AreEqual("2", Field<Label>(player, "timeLabel2").Text);

            // The version list offers 3 and 2 with their parents, then the fixed entry for 1.
            VersionSelector selector = Field<VersionSelector>(player, "versionSelector");
            ComboBox versions = Field<ComboBox>(selector, "versionComboBox");
            List<string> offered = new List<string>();
            for (int index = 0; index < versions.Items.Count; index++)
            {
                versions.SelectedIndex = index;
                offered.Add(selector.GetSelectedVersion() + "<" + selector.GetSelectedParentVersion());
            }
            CollectionAssert.AreEqual(new[] { "3<2", "2<1", "1<1" }, offered);
            versions.SelectedIndex = 1;
            Field<ToolStripMenuItem>(player, "mnuLoadSelected").PerformClick();
            Assert.AreEqual("2", Field<Label>(player, "positionLabel").Text);
            Assert.AreEqual(1, player.GetTranscript().GetLines().Length);

            // The Compare tab lists the three versions with their parents.
            VersionCompareControl compare = Field<VersionCompareControl>(main, "versionCompare");
            CollectionAssert.AreEqual(new Dictionary<int, int> { { 2, 1 }, { 3, 2 } }, Field<SortedList<int, int>>(compare, "revisions"));
            try
            {
                Field<ToolStripMenuItem>(compare, "showVersionsToolStripMenuItem").PerformClick();
            }
            catch (NullReferenceException)
            {
                // The version tree, drawn after the list, has its root named by a hidden string
                // (README).
            }
            DataGridView grid = Field<DataGridView>(compare, "voteInfoDataGrid");
            CollectionAssert.AreEqual(new[] { "1<0", "2<1", "3<2" }, grid.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow).Select(row => row.Cells[0].Value + "<" + row.Cells[5].Value));
        }
    }

    [Test]
    public void SettingsOkAppliesAndSavesTheChangedFolder()
    {
        string changed = Path.Combine(folder, "elsewhere");
        AppState.settings.isEnabled = true;
        int answered = 0;
        string chosen = Path.Combine(folder, "chosen");
        Directory.CreateDirectory(chosen);
        using (new ModalCloser(form =>
        {
            // The second time, Browse moves the folder into a chosen one: its question is answered
            // Yes and its folder dialog OK.
            if (form.GetType().Name == "MessageBoxForm" || form.GetType().Name == "DialogForm")
            {
                form.DialogResult = form.GetType().Name == "DialogForm" ? DialogResult.OK : DialogResult.Yes;
                return true;
            }
            if (!(form is SettingsForm) || answered++ > 1)
                return false;
            if (answered == 1)
                Field<TextBox>(form, "pathTextBox").Text = changed;
            else
            {
                Directory.CreateDirectory(changed);
                File.WriteAllText(Path.Combine(changed, "kept.txt"), "kept");
                Field<FolderBrowserDialog>(form, "pathCloneDialog").SelectedPath = chosen;
                Field<Button>(form, "playbackDir").PerformClick();
            }
            Field<Button>(form, "saveButton").PerformClick();
            return true;
        }))
        using (MainForm main = new MainForm())
        {
            Application.DoEvents();
            Field<MenuItem>(main, "menuItemSettings").PerformClick();
            Assert.AreEqual(changed, AppState.settings.storageFolder);
            StringAssert.Contains(changed, File.ReadAllText(AppSettings.settingsFilePath));
            Field<MenuItem>(main, "menuItemSettings").PerformClick();
        }
        Assert.AreEqual(Path.Combine(chosen, "elsewhere"), AppState.settings.storageFolder);
        Assert.AreEqual("kept", File.ReadAllText(Path.Combine(chosen, "elsewhere", "kept.txt")));
        Assert.IsTrue(AppState.settings.isEnabled);
    }

    [Test]
    public void AVersionUploadIsRefusedUntilTheUserLocksTheFile()
    {
        AudioText.FileService.FileService files = new AudioText.FileService.FileService();
        files.CookieContainer = ServiceTests.LogIn("alice");
        int id = files.GetNewFileID();
        files.InsertFile(new byte[] { 1 }, "talk.zip", id, 0, 100, "hash", "about it", 0, 0, 0, "talk");

        AppState.cookieJar = ServiceTests.LogIn("bob");
        AppState.appDataDirectory = folder;
        string version = Path.Combine(folder, "talk.jst");
        File.WriteAllText(version, "<version/>");
        using (ModalCloser closer = new ModalCloser())
        {
            Assert.IsFalse(ServiceHelper.UploadFileToService(version, 0, id, 0, 2, 1, "text", false, 0, 0, 0, 0, true));
            files.CookieContainer = AppState.cookieJar;
            files.LockFile(id);
            Assert.IsTrue(ServiceHelper.UploadFileToService(version, 0, id, 0, 2, 1, "text", false, 0, 0, 0, 0, true));
        }
    }

    [Test]
    public void AVersionDownloadIsCheckedUnpackedAndFoundWhereTheFileListReadsItAndAWrongHashIsRefused()
    {
        AppState.cookieJar = ServiceTests.LogIn("alice");
        AppState.appDataDirectory = folder;
        AppState.settings.storageFolder = Path.Combine(folder, "store");
        AppState.settings.EnsureFolder();
        AudioText.FileService.FileService files = new AudioText.FileService.FileService();
        files.CookieContainer = AppState.cookieJar;
        int id = files.GetNewFileID();
        files.InsertFile(new byte[] { 1 }, "talk.zip", id, 0, 100, "hash", "about it", 0, 0, 0, "talk");
        files.LockFile(id);
        string transcript = Path.Combine(folder, "talk.ar");
        File.WriteAllText(transcript, "<lyrics/>");
        DownloadPanel panel = new DownloadPanel();
        using (new ModalCloser())
        {
            Assert.IsTrue(ServiceHelper.UploadFileToService(transcript, 0, id, 0, 2, 1, "text", false, 0, 0, 0, 0, true));
            File.Delete(transcript);
            panel.DownloadVersion(id, 2, "talk");
            // Where the File list opens a stored transcript from (FileListControl).
            string unpacked = AppState.settings.storageFolder + "\\" + "talk.ar";
            Assert.IsTrue(Field<System.Threading.Thread>(Field<List<DownloadItem>>(panel, "hostDownloadItemList")[0], "controllerThread").Join(30000));
            Assert.AreEqual("<lyrics/>", File.ReadAllText(unpacked));
            Assert.IsEmpty(Directory.GetFiles(folder, "*.frm"));

            // The same package under another hash is fetched, refused and deleted.
            File.Delete(unpacked);
            AudioText.FileVersionService.FileVersionService versions = new AudioText.FileVersionService.FileVersionService();
            string url = "http://files.example:88" + versions.GetSomeVersionFileLocation(id, 2).ZipRelativePath;
            panel.AddDownload(url, "0123456789ABCDEF0123456789ABCDEF01234567", "talk", 0);
            Assert.IsTrue(Field<System.Threading.Thread>(Field<List<DownloadItem>>(panel, "hostDownloadItemList")[1], "controllerThread").Join(30000));
            Assert.IsFalse(File.Exists(unpacked));
            Assert.IsEmpty(Directory.GetFiles(folder, "*.frm"));
        }
    }

    [Test]
    public void RegisteringSignsTheAccountInAndTheChangedPasswordIsTheNextLogins()
    {
        using (new ModalCloser())
        using (RegisterForm form = new RegisterForm())
        {
            form.Show();
            Field<TextBox>(form, "userName").Text = "carol";
            Field<TextBox>(form, "password").Text = "wrong";
            ((Button)form.AcceptButton).PerformClick();
            Assert.IsFalse(form.IsRegistered());
            Field<TextBox>(form, "password").Text = "carol-pass";
            AppState.cookieJar = null;
            ((Button)form.AcceptButton).PerformClick();
            Assert.IsTrue(form.IsRegistered());
            AudioText.FileService.FileService files = new AudioText.FileService.FileService();
            files.CookieContainer = AppState.cookieJar;
            Assert.Greater(files.GetNewFileID(), 0);
        }

        // The login dialog's change-password link, in the session just made; a mismatch stays
        // refused, and the password goes back at the end.
        Func<string, string, DialogResult> change = (password, repeat) =>
        {
            using (ModalCloser closer = new ModalCloser())
            using (ChangePasswordForm form = new ChangePasswordForm())
            {
                form.Show();
                Field<TextBox>(form, "password").Text = password;
                Field<TextBox>(form, "repeat").Text = repeat;
                ((Button)form.AcceptButton).PerformClick();
                return form.DialogResult;
            }
        };
        Assert.AreNotEqual(DialogResult.OK, change("carol-new", "carol-other"));
        Assert.AreEqual(DialogResult.OK, change("carol-new", "carol-new"));
        AudioText.OtherService.OtherWS account = new AudioText.OtherService.OtherWS();
        account.CookieContainer = new System.Net.CookieContainer();
        Assert.IsFalse(account.AuthenticateUser("carol", "carol-pass"));
        Assert.IsTrue(account.AuthenticateUser("carol", "carol-new"));
        Assert.AreEqual(DialogResult.OK, change("carol-pass", "carol-pass"));

        // A wrong password leaves the login dialog open for another try.
        AppState.isLoggedIn = false;
        using (new ModalCloser())
        using (LoginDialog login = new LoginDialog(null))
        {
            login.Show();
            Func<string, bool> logIn = password =>
            {
                Field<TextBox>(login, "txtAccount").Text = "carol";
                Field<TextBox>(login, "txtPassword").Text = password;
                Field<Button>(login, "okButton").PerformClick();
                // Read once: a login that succeeds closes the dialog, whose Dispose clears the field.
                System.Threading.Thread worker = Field<System.Threading.Thread>(login, "loginThread");
                for (int wait = 0; wait < 300 && worker.IsAlive; wait++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                Application.DoEvents();
                return login.IsAuthenticated();
            };
            Assert.IsFalse(logIn("wrong"));
            Assert.AreNotEqual(DialogResult.OK, login.DialogResult);
            Assert.IsTrue(logIn("carol-pass"));
            Assert.AreEqual(DialogResult.OK, login.DialogResult);
        }
    }

    [Test]
    public void TheImportWizardStepsThroughItsPagesAndAPlainTextGivesALineForEachStretchOfSpeech()
    {
        // 4 s at 16 kHz, with speech from 0.5 to 1.5 s and from 2.5 to 3.5 s. The wizard takes a
        // file by a hidden extension, so the file carries its placeholder.
        string wav = Path.Combine(folder, "talk" + StringResources.LookupString(1782700346));
        short[] samples = new short[64000];
        for (int i = 0; i < samples.Length; i++)
            if (i >= 8000 && i < 24000 || i >= 40000 && i < 56000)
                samples[i] = (short)(i % 2 == 0 ? 12000 : -12000);
        WriteWav(wav, 1, samples, 16000);
        AppState.settings.tempDir = folder;
        string text;
        using (new ModalCloser())
        using (ImportWizard wizard = new ImportWizard())
        {
            wizard.Show();
            Control[] pages = { Field<FilePickerControl>(wizard, "filePicker"), Field<ChoiceSelectorControl>(wizard, "choiceSelector"), Field<SourceChoiceControl>(wizard, "sourceChoice"), Field<SearchResultViewer>(wizard, "resultViewer") };
            Func<string> shown = () => string.Join(",", pages.Where(p => p.Visible).Select(p => p.GetType().Name));
            Assert.AreEqual("FilePickerControl", shown());
            Field<FilePickerControl>(wizard, "filePicker").SetPathText(wav);
            Button next = Field<Button>(wizard, "nextButton");
            next.PerformClick();
            Assert.AreEqual("ChoiceSelectorControl", shown());
            Field<ChoiceSelectorControl>(wizard, "choiceSelector").SetSelectedChoice(1);
            next.PerformClick();
            Assert.AreEqual("SourceChoiceControl", shown());
            Field<Button>(wizard, "backButton").PerformClick();
            Assert.AreEqual("ChoiceSelectorControl", shown());
            next.PerformClick();
            Assert.AreEqual("SourceChoiceControl", shown());
            next.PerformClick();
            Assert.AreEqual("SourceChoiceControl", shown(), "an empty text is refused");
            SourceChoiceControl source = Field<SourceChoiceControl>(wizard, "sourceChoice");
            Field<RadioButton>(source, "textRadioButton").Checked = true;
            Field<RichTextBox>(source, "sourceTextBox").Text = "first line\nsecond line";
            next.PerformClick();
            Assert.AreEqual(DialogResult.OK, wizard.DialogResult);
            text = wizard.GetContentText();
        }
        // The result page of a text with tags lists a bracketed tag once.
        Assert.AreEqual(new[] { "[ab]" }, MarkerSpan.ParseBracketTags("Q: [ab] x", false).Select(span => span.Text));
        Assert.AreEqual(new[] { "[ab]" }, MarkerSpan.ParseBracketTags("[00:12] words [ab]", false).Select(span => span.Text));

        // The editor aligns the text it loaded from the wizard, as after the conversion (whose
        // encoder program is hidden) left the 16 kHz audio.
        using (new ModalCloser())
        using (MainForm main = new MainForm())
        {
            main.Show();
            AudioTextEditor editor = main.GetEditorPanel();
            AppState.sourceOrigin = wav;
            AppState.cachedValue = new AudioConverter(wav);
            typeof(AudioTextEditor).GetMethod("LoadFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, new object[] { text, 1 });
            editor.SetEditingEnabled(false);
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Field<Button>(editor, "Speech_Input_OK_Button"), new object[] { EventArgs.Empty });
            RecordListView list = Field<RecordListView>(editor, "inputListView");
            for (int wait = 0; wait < 100 && list.GetLayout() == null; wait++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            // The speech lines keep their stretches' times, between the silent ones that the
            // alignment inserts; which line gets which words rests on hidden strings, so the
            // words are only checked to be there.
            SubtitleLine[] lines = list.GetLayout().GetLines();
            SubtitleLine[] spoken = lines.Where(l => l.Duration() > 0).ToArray();
            Assert.AreEqual(2, spoken.Length);
            Assert.AreEqual(0.5, spoken[0].StartTime(), 0.05);
            Assert.AreEqual(1.0, spoken[0].Duration(), 0.05);
            Assert.AreEqual(2.5, spoken[1].StartTime(), 0.05);
            Assert.AreEqual(1.0, spoken[1].Duration(), 0.05);
            string words = string.Join(" ", lines.Select(l => l.Annotation()));
            StringAssert.Contains("first line", words);
            StringAssert.Contains("second line", words);

            // The rows are writable while editable, and a line's text spread over the blank lines
            // after it keeps all of its words.
            SequenceEditor first = list.FindCell(Array.IndexOf(lines, spoken[0]));
            list.SetEditable(false);
            Assert.IsTrue(Field<EntryTextBox>(first, "textBox").ReadOnly);
            list.SetEditable(true);
            Assert.IsFalse(Field<EntryTextBox>(first, "textBox").ReadOnly);
            for (int line = 0; line < lines.Length; line++)
                list.FindCell(line).ClearText();
            first.SetTextIfAny("first line");
            Field<MenuItem>(Field<WaveformControl>(first, "waveform"), "distributeTextMenuItem").PerformClick();
            Assert.AreEqual("first line", string.Join("", lines.Select(l => l.Annotation())));
        }
    }

    [Test]
    public void ACommentWithoutASubjectIsRefused()
    {
        using (ModalCloser closer = new ModalCloser())
        using (CommentDialog dialog = new CommentDialog())
        {
            dialog.Show();
            Field<Button>(dialog, "replyBtn").PerformClick();
            Application.DoEvents();
            Assert.AreNotEqual(DialogResult.OK, dialog.DialogResult);
            dialog.SetSubject("a subject");
            Field<Button>(dialog, "replyBtn").PerformClick();
            Assert.AreEqual(DialogResult.OK, dialog.DialogResult);
        }
    }

    /// <summary>
    /// A table source that counts the pages asked for.
    /// </summary>
    private sealed class CountingSource : ITableSource
    {
        internal readonly List<int> Asked = new List<int>();

        public DataTable LoadTable(int start, int count)
        {
            Asked.Add(start);
            DataTable table = new DataTable("rows");
            table.Columns.Add("row", typeof(int));
            for (int row = start; row < Math.Min(start + count, 45); row++)
                table.Rows.Add(row);
            return table;
        }
    }

    [Test]
    public void PagedTableCacheAsksOnlyForThePagesItLacks()
    {
        CountingSource source = new CountingSource();
        PagedTableCache cache = new PagedTableCache(source, 10);
        CollectionAssert.AreEqual(new[] { 0, 10 }, source.Asked);
        Assert.AreEqual("15", cache.GetValue(15, 0));
        Assert.AreEqual("42", cache.GetValue(42, 0));
        Assert.AreEqual("41", cache.GetValue(41, 0));
        Assert.IsNull(cache.GetValue(47, 0));
        CollectionAssert.AreEqual(new[] { 0, 10, 40 }, source.Asked);
    }

    [Test]
    public void ASearchListsTheUploadedFilesAPageAtATimeAndADoubleClickQueuesTheInstall()
    {
        AppState.cookieJar = ServiceTests.LogIn("alice");
        AudioText.FileService.FileService files = new AudioText.FileService.FileService();
        files.CookieContainer = AppState.cookieJar;
        string name = "sermon-" + Guid.NewGuid().ToString("N");
        List<string> ids = new List<string>();
        for (int i = 0; i < 12; i++)
        {
            int id = files.GetNewFileID();
            files.InsertFile(new byte[] { 1 }, name + i + ".wav", id, 0, 100, "hash", "about it", 0, 0, 0, name + i);
            ids.Insert(0, id.ToString());
        }
        using (new ModalCloser())
        using (MainForm main = new MainForm())
        {
            RecordSearchView search = Field<RecordSearchView>(main, "recordSearch");
            Field<TextBox>(search, "keywordTextBox").Text = name;
            typeof(RecordSearchView).GetMethod("OnKeywordSearchClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(search, new object[] { null, null });
            DataGridView grid = Field<DataGridView>(search, "resultGrid");
            Func<string[]> shownIds = () => grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[12].Value).ToArray();
            CollectionAssert.AreEqual(ids.Take(10), shownIds());
            typeof(RecordSearchView).GetMethod("OnNextPageClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(search, new object[] { null, null });
            CollectionAssert.AreEqual(ids.Skip(10), shownIds());

            grid.CurrentCell = grid.Rows[0].Cells[0];
            typeof(RecordSearchView).GetMethod("OnGridDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(search, new object[] { null, null });
            DownloadPanel downloads = Field<DownloadPanel>(main, "downloadPanel");
            Assert.AreEqual(1, Field<DataGridView>(downloads, "NeedFileComplete").Rows.Count);
            // The queued download fails at its hidden address and reports it in a box on its own
            // thread, which the test waits for, so that the box does not outlive the test.
            Field<System.Threading.Thread>(Field<List<DownloadItem>>(downloads, "hostDownloadItemList")[0], "controllerThread").Join(30000);
        }
    }

    [Test]
    public void AReplyCountsOnItsPostWhichThenOpensIt()
    {
        PostThread();
        // The comment dialog is filled in and sent as a user does.
        using (new ModalCloser(form =>
        {
            CommentDialog comment = form as CommentDialog;
            if (comment == null)
                return false;
            comment.SetBody("a reply body");
            Field<Button>(comment, "replyBtn").PerformClick();
            return true;
        }))
        using (MainForm main = new MainForm())
        {
            // The start handles the messages that the window's construction left (AppStartup).
            Application.DoEvents();
            ThreadPostsControl panel = main.GetTrainingPanel();
            panel.LoadPosts(AppState.selectedIndex);
            Panel postsPanel = Field<Panel>(panel, "postsPanel");
            NodeLabel thread = postsPanel.Controls.OfType<NodeLabel>().Single();
            panel.SavePost(thread);
            Assert.AreEqual(1, thread.GetItem().ReplyCount);
            typeof(NodeLabel).GetMethod("OnExpandClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(thread, new object[] { null, null });
            CollectionAssert.AreEqual(new[] { "a thread", "Reply to : a thread" }, postsPanel.Controls.OfType<NodeLabel>().OrderBy(n => n.GetPosition()).Select(n => n.GetItem().Subject));
        }
    }

    [Test]
    public void FindAndFindNextVisitThePostsInListOrderAfterAReplyIsAdded()
    {
        PostThread("reply A", "reply B");
        List<string> found = new List<string>();
        using (new ModalCloser(form =>
        {
            if (form is TextInputDialog)
                Field<RichTextBox>(form, "textBox").Text = "reply";
            if (form is CommentDialog || form is TextInputDialog)
                Field<Button>(form, form is CommentDialog ? "replyBtn" : "buttonOK").PerformClick();
            return form is CommentDialog || form is TextInputDialog;
        }))
        using (MainForm main = new MainForm())
        {
            Application.DoEvents();
            ThreadPostsControl panel = main.GetTrainingPanel();
            panel.LoadPosts(AppState.selectedIndex);
            Panel postsPanel = Field<Panel>(panel, "postsPanel");
            typeof(NodeLabel).GetMethod("OnExpandClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(postsPanel.Controls[0], new object[] { null, null });
            panel.SavePost(postsPanel.Controls.OfType<NodeLabel>().Single(n => n.GetItem().Subject == "reply A"));

            main.SelectTab(ViewState.Training);
            Field<MenuItem>(main, "menuItemFindNext").PerformClick();
            Assert.IsNull(Field<NodeLabel>(panel, "foundNode"));
            Field<MenuItem>(main, "menuItemFind").PerformClick();
            for (int step = 0; step < 4; step++)
            {
                NodeLabel node = Field<NodeLabel>(panel, "foundNode");
                found.Add(node == null ? "not found" : node.GetItem().Subject);
                Field<MenuItem>(main, "menuItemFindNext").PerformClick();
            }
        }
        CollectionAssert.AreEqual(new[] { "reply A", "Reply to : reply A", "reply B", "not found" }, found);
    }

    [Test]
    public void ListDialogBuildsAQuestionFromAPasteRefusingAGapAndEmbeddedControlsFollowTheirRows()
    {
        OptionsQuestion question = new OptionsQuestion(new System.Collections.ArrayList());
        question.Prompt = "Which?";
        using (ModalCloser closer = new ModalCloser())
        using (ListDialog dialog = new ListDialog(question))
        {
            dialog.Show();
            Field<RichTextBox>(dialog, "rtbPaste").Text = "X\\first B\\second C\\third";
            Field<ComboBox>(dialog, "cbPaste").SelectedIndex = 0;
            Field<Button>(dialog, "btnPasteInstruction").PerformClick();
            Assert.AreEqual("second", dialog.Controls["tbAB"].Text);
            Assert.AreEqual("third", dialog.Controls["tbAC"].Text);
            ((CheckBox)dialog.Controls["cbIsActionAB"]).Checked = true;
            Field<TextBox>(dialog, "tbMinPauseTime").Text = "1";
            Field<TextBox>(dialog, "tbPauseTime").Text = "2";
            Field<TextBox>(dialog, "tbRepeat").Text = "3";

            dialog.Controls["tbAB"].Text = string.Empty;
            Field<Button>(dialog, "btnOkCommandEditor").PerformClick();
            Assert.AreNotEqual(DialogResult.OK, dialog.DialogResult);
            dialog.Controls["tbAB"].Text = "second";
            Field<Button>(dialog, "btnOkCommandEditor").PerformClick();
            Assert.AreEqual(DialogResult.OK, dialog.DialogResult);
            Assert.AreSame(question, dialog.GetCurrentItem());
            CollectionAssert.AreEqual(new[] { "first", "second", "third" }, question.Options);
            CollectionAssert.AreEqual(new[] { 1 }, question.SelectedAnswers);
            Assert.AreEqual(1.0, question.Score);
            Assert.AreEqual(3, question.MaxSelections);
        }

        ListBaseControl list = new ListBaseControl();
        list.Size = new System.Drawing.Size(300, 200);
        list.Columns.Add("a", 60);
        list.Columns.Add("b", 80);
        TextBox[] boxes = new TextBox[3];
        for (int row = 0; row < 3; row++)
        {
            list.Items.Add(new ListViewItem(new[] { "x", "y" }));
            list.SetItem(boxes[row] = new TextBox(), 1, row);
        }
        Assert.AreSame(boxes[2], list.GetItem(1, 2));
        Assert.AreEqual(60, boxes[2].Left);
        Assert.AreEqual(80, boxes[2].Width);
        list.RemoveEmbeddedControl(boxes[1]);
        Assert.IsNull(list.GetItem(1, 1));
        Assert.AreEqual(2, list.GetRow(boxes[2]));
    }

    [Test]
    public void TheReviewListsEachAnswerAndTheVersionListItsVersions()
    {
        OptionsQuestion question = new OptionsQuestion(new System.Collections.ArrayList());
        question.Prompt = "Which?";
        question.SelectedAnswers = new List<int> { 0, 2 };
        question.CorrectAnswers = new List<int> { 0, 2 };
        question.Multiplier = 3;
        using (ReviewForm review = new ReviewForm(new List<RangeEntry> { new RangeEntry(question, 0, 1) }))
        {
            DataGridView grid = Field<DataGridView>(review, "dgvUser");
            Assert.AreEqual("Which?", grid.Rows[0].Cells[0].Value);
            StringAssert.StartsWith("A" + StringResources.LookupString(1782702016) + "C", (string)grid.Rows[0].Cells[3].Value);
            Assert.AreEqual("3", Field<Label>(review, "label5").Text);
        }

        XmlDocument doc = new XmlDocument();
        List<XmlElement> versions = new List<XmlElement>();
        foreach (int version in new[] { 2, 3 })
        {
            XmlElement element = doc.CreateElement("version");
            element.SetAttribute(StringResources.LookupString(1782687552), version.ToString());
            element.SetAttribute(StringResources.LookupString(1782663675), (version - 1).ToString());
            element.SetAttribute(StringResources.LookupString(1782685885), "reader " + version);
            versions.Add(element);
        }
        using (Form host = new Form())
        {
            VersionSelector selector = new VersionSelector();
            host.Controls.Add(selector);
            host.Show();
            selector.LoadVersions(versions, false);
            Assert.AreEqual(3, selector.GetSelectedVersion());
            Assert.AreEqual(2, selector.GetSelectedParentVersion());
        }
    }
}
