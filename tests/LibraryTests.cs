/*
 * These xUnit tests drive the add-in library through a shared Office fixture and the Windows
 * registry. They cover the page-to-add-in message protocol, how JSON arguments are typed from
 * handler parameters, web contexts and ribbons read from registry keys, preferences and logging,
 * the settings dialog, temp files, ribbon images and the browser form. Log.Level,
 * Preferences.Instance and WebContextProvider.DEFAULT are static state shared by all tests. So
 * each test that changes them restores them in a finally block, because other tests read the log
 * file expecting the WARNING level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AbstractNorlaniaAddIn;
using Microsoft.Win32;
using Xunit;

namespace NorlaniaAddIns.Tests
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, which keeps their changes to
    /// static log, preference and context state from overlapping.
    /// </summary>
    [Collection("Office")]
    public class LibraryTests
    {
        /// <summary>
        /// The fixture is injected by xUnit and gives access to the Word instance, its ribbon
        /// adapter and the fixture's registry key and URLs.
        /// </summary>
        private readonly OfficeFixture office;

        public LibraryTests(OfficeFixture office) { this.office = office; }

        [Fact]
        public void PageRequestReachesItsHandlerWithTypedArgumentsAndIsAnswered()
        {
            PageSideBar page = office.Word.NewDocumentWithPage();
            // Call sends a request by op code and returns the answer as a dictionary keyed by
            // Protocol names; the reference number comes back as "ref-" followed by the op code.
            var answer = page.Call(IAddIn.IN_INSERT_TEXT, new TextDTO(TextDTO.ALIGN_NONE, TextDTO.STYLE_NONE, "typed by the page"));
            Assert.Equal("R", answer[Protocol.Status]);
            Assert.Equal("ref-" + IAddIn.IN_INSERT_TEXT, answer[Protocol.RefNo]);
            // Checking the document text proves the handler ran against Word, not just that an
            // answer was produced.
            Assert.Equal("typed by the page", office.Word.Word.ActiveDocument.Text);
        }

        [Fact]
        public void FailingOrUnsupportedRequestIsAnsweredWithAnError()
        {
            PageSideBar page = office.Word.NewDocumentWithPage();
            // An unknown extension makes the save handler fail; the answer carries status "F" and
            // a non-empty message rather than an exception.
            var failed = page.Call(IAddIn.IN_SAVE_AS, "report.unknown");
            Assert.Equal("F", failed[Protocol.Status]);
            Assert.False(string.IsNullOrEmpty((string)failed[Protocol.Message]));
            // Word has no subject: the library's default answers the page with an error.
            Assert.Equal("F", page.Call(IAddIn.IN_GET_SUBJECT)[Protocol.Status]);
            // An empty message string yields no answer at all.
            Assert.Null(page.js2mscom(""));
        }

        [Fact]
        public void FileUrlOfAProgramIsNotStarted()
        {
            PageSideBar page = office.Word.NewDocumentWithPage();
            // DEBUG is needed for the "ignored" line to reach the log; WARNING is restored because
            // other tests assume it.
            Log.Level = LogLevel.DEBUG;
            try
            {
                // The request is still answered with "R" even though the file URL is not opened.
                Assert.Equal("R", page.Call(IAddIn.IN_OPEN_URL_IN_BROWSER, "file:///tmp/setup.exe")[Protocol.Status]);
                Assert.Contains("OpenUrlInBrowser ignored 'file:///tmp/setup.exe'", File.ReadAllText(Log.ActiveLogFile));
            }
            finally { Log.Level = LogLevel.WARNING; }
        }

        [Fact]
        public void EventsGoOutThroughMscom2js()
        {
            PageSideBar page = office.Word.NewDocumentWithPage();
            ((IAddIn)page.Controller).SendPingEvent();
            // Sent records what the add-in pushed to the page through mscom2js; events are marked
            // "E" rather than "R".
            var ping = page.Sent.Last();
            Assert.Equal(IAddIn.OUT_PING, ping[Protocol.Op]);
            Assert.Equal("E", ping[Protocol.Status]);
        }

        /// <summary>
        /// Only the signature is used: its string, DateTime and int parameters decide how decoded
        /// arguments are typed.
        /// </summary>
        internal void ThreeParameters(string a, DateTime b, int c) { }

        [Fact]
        public void ArgumentsAreTypedByTheHandlersParameters()
        {
            var handlers = new Dictionary<int, MethodInfo> { { 7, GetType().GetMethod(nameof(ThreeParameters), BindingFlags.NonPublic | BindingFlags.Instance) } };
            // Two values for three parameters: args is padded to three, a null for the DateTime
            // becomes an empty DateTime, and the missing int stays null.
            AddInSpiMessage twoValues = JsonUtil.Decode(handlers, Protocol.Request(7, "x", null));
            Assert.Equal(3, twoValues.args.Length);
            Assert.Equal("x", twoValues.args[0]);
            Assert.True(((DateTime)twoValues.args[1]).IsEmpty());
            Assert.Null(twoValues.args[2]);
            // Five values for three parameters: the fourth and fifth are dropped, "" becomes new
            // DateTime() and 5 stays an int.
            AddInSpiMessage extra = JsonUtil.Decode(handlers, Protocol.Request(7, "x", "", 5, "dropped"));
            Assert.Equal(new object[] { "x", new DateTime(), 5 }, extra.args);
            // Op 8 has no handler in the map, so decoding throws instead of guessing types.
            Assert.Throws<ArgumentException>(() => JsonUtil.Decode(handlers, Protocol.Request(8, "no handler")));

            // The empty COM date is written as JSON null, the reverse of the decoding above.
            string written = JsonUtil.Encode(handlers, new AddInSpiMessage { op = 7, status = "R", args = new object[] { JsonDateTimeExtensions.EMPTY_COM_DATE } });
            Assert.Equal(new object[] { null }, ((System.Collections.ArrayList)Protocol.Parse(written)[Protocol.Args]).ToArray());
            // A message with no args still encodes an empty array.
            Assert.Empty((System.Collections.ArrayList)Protocol.Parse(JsonUtil.Encode(handlers, new AddInSpiMessage { op = 7 }))[Protocol.Args]);
        }

        [Fact]
        public void WebContextsComeFromTheMachineAndFromCheckedUserLinks()
        {
            // test-portal comes from the machine keys the fixture writes; the mask drops the alpha
            // byte so only RGB is compared.
            WebContext portal = RegistryUtil.GetAllWebContexts().Single(c => c.Key == "test-portal");
            Assert.Equal(OfficeFixture.PortalUrl, portal.Url);
            Assert.Equal(0x1E90FF, portal.BackColor.ToArgb() & 0xFFFFFF);
            Assert.Equal("Test portal", portal.Description);

            var link = new Uri("http://localhost:8080/user-link/start.html");
            // Before creation, no context covers the link.
            Assert.False(RegistryUtil.ExistsWebContextFor(link));
            RegistryUtil.CreateUserWebContextFor(link);
            // Find is called with the link's folder, without start.html, and finds the new user
            // context.
            WebContext user = WebContext.Find("http://localhost:8080/user-link/");
            Assert.NotNull(user.Key);
            Assert.True(RegistryUtil.ExistsWebContextFor(link));

            // A user link whose hash does not match its address is not offered.
            using (var key = Registry.CurrentUser.OpenSubKey(OfficeFixture.Key + @"\Contexts\" + user.Key, true))
                key.SetValue("UrlHash", "edited");
            // Editing UrlHash in the user's key makes the context no longer count as existing.
            Assert.False(RegistryUtil.ExistsWebContextFor(link));
            RegistryUtil.RemoveWebContextForCurrentUser(user.Key);
            // Find returns an object even when nothing matches; its Key is then null.
            Assert.Null(WebContext.Find("http://localhost:8080/user-link/").Key);
        }

        [Fact]
        public void RibbonsComeFromTheContextTheMachineOrTheDefaults()
        {
            // Without keys of its own, a context gets the machine's buttons and the defaults, in order.
            List<RibbonDTO> machine = RegistryUtil.GetRibbons(WebContext.Find(OfficeFixture.PortalUrl), RibbonConstants.RIBBON_ID_WORD_DOCUMENT);
            // A context without its own ribbon keys gets the machine button first, then the two
            // defaults in this order.
            Assert.Equal(new[] { "test-action", GlobalVars.ActionId_EditAnalysisWS, GlobalVars.ActionId_EditAbstractProcess }, machine.Select(r => r.actionId));
            Assert.All(machine.Skip(1), r => Assert.Equal(RibbonDTO.FLAG_NEW_DOCUMENT, r.flags));
            // With a null context the Outlook explorer ribbon holds only defaults, each flagged to
            // compose new mail.
            Assert.All(RegistryUtil.GetRibbons(null, RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER), r => Assert.Equal(RibbonDTO.FLAG_COMPOSE_NEW_MAIL, r.flags));

            WebContext other = WebContext.Find(OfficeFixture.OtherUrl);
            // A context with its own keys gets only its own buttons and no defaults, so its
            // Outlook ribbon is empty.
            List<RibbonDTO> own = RegistryUtil.GetRibbons(other, RibbonConstants.RIBBON_ID_WORD_DOCUMENT);
            Assert.Equal(new[] { "test-action", GlobalVars.ActionId_EditAnalysisWS }, own.Select(r => r.actionId));
            Assert.Empty(RegistryUtil.GetRibbons(other, RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER));
        }

        [Fact]
        public void PreferencesAreStoredAndTheStartupModeSetsTheLogLevel()
        {
            // The current width is kept so the finally block can put it back.
            int width = Preferences.Instance.WordTaskPaneWidth;
            try
            {
                // 500 is the OneNote width before the test; the finally block writes it back.
                Assert.Equal(500, Preferences.Instance.OneNoteTaskPaneWidth);
                Preferences.Instance.WordTaskPaneWidth = 640;
                Preferences.Instance.OneNoteTaskPaneWidth = 620;
                Preferences.Store();
                // Store writes to the registry; reading it back with default 0 proves the value
                // landed there.
                Assert.Equal(640, RegistryUtil.ReadPreference("WordTaskPaneWidth", 0));
                Preferences.Instance.SetStartup(StartupMode.Info);
                // Load applies the stored startup mode, so Info turns into LogLevel.INFO, and the
                // widths survive the reload.
                Preferences.Load();
                Assert.Equal(LogLevel.INFO, Log.Level);
                Assert.Equal(640, Preferences.Instance.WordTaskPaneWidth);
                Assert.Equal(620, Preferences.Instance.OneNoteTaskPaneWidth);
            }
            finally
            {
                // Resetting to Default and reloading brings the log level back to WARNING, checked
                // after the block.
                Preferences.Instance.SetStartup(StartupMode.Default);
                Preferences.Instance.WordTaskPaneWidth = width;
                Preferences.Instance.OneNoteTaskPaneWidth = 500;
                Preferences.Store();
                Preferences.Load();
            }
            Assert.Equal(LogLevel.WARNING, Log.Level);
        }

        [Fact]
        public void LogIsWrittenToTheAddInFolderAtTheChosenLevel()
        {
            // Guid suffixes make the lines unique, so earlier runs cannot satisfy the checks.
            string debug = "debug-" + Guid.NewGuid(), warning = "warning-" + Guid.NewGuid();
            Log.Debug(debug);
            Log.Warn(warning);
            string text = File.ReadAllText(Log.ActiveLogFile);
            Assert.StartsWith(Log.Folder, Log.ActiveLogFile);
            Assert.Contains("#WARNING#" + warning, text);
            // At WARNING the debug line is not written, while the warning line appears tagged
            // "#WARNING#".
            Assert.DoesNotContain(debug, text);
            Log.Level = LogLevel.ERROR;
            try
            {
                // At ERROR, IsError is true and IsWarning false.
                Assert.True(Log.IsError);
                Assert.False(Log.IsWarning);
            }
            finally { Log.Level = LogLevel.WARNING; }
        }

        [Fact]
        public void SettingsDialogShowsAndStoresTheContextAndTheLogLevel()
        {
            WebContext portal = WebContext.Find(OfficeFixture.PortalUrl);
            // LoadData returns the form itself, so it can be created, filled and disposed in one
            // using.
            using (InfoForm form = new InfoForm().LoadData(portal))
            {
                // Searches nested controls by name; Single throws if the name is missing or
                // repeated.
                T Find<T>(string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }
                Assert.Equal(AddInUtil.Version, Find<TextBox>("versionField").Text);
                Assert.Equal(portal.ToString(), Find<TextBox>("urlField").Text);
                var contexts = Find<ComboBox>("webContextOptions");
                Assert.Equal(portal, contexts.SelectedItem);
                Assert.True(Find<RadioButton>("warningLevelButton").Checked);
                try
                {
                    contexts.SelectedItem = contexts.Items.Cast<WebContext>().Single(c => c.Url == OfficeFixture.OtherUrl);
                    // Checking the radio button changes Log.Level and the stored "Startup"
                    // preference at once, before StoreData.
                    Find<RadioButton>("debugLevelButton").Checked = true;
                    Assert.Equal(LogLevel.DEBUG, Log.Level);
                    Assert.Equal("Debug", RegistryUtil.ReadPreference<string>("Startup", null));
                    // StoreData returns true and makes the chosen context the default, both in
                    // memory and as its key in the registry.
                    Assert.True(form.StoreData());
                    Assert.Equal(OfficeFixture.OtherUrl, WebContextProvider.DEFAULT.WebContext.Url);
                    Assert.Equal("test-other", RegistryUtil.ReadPreference<string>("DefaultWebContext", null));
                }
                finally
                {
                    // Restores the portal as default; checking the warning button puts the level
                    // back to WARNING.
                    WebContextProvider.DEFAULT.WebContext = portal;
                    Find<RadioButton>("warningLevelButton").Checked = true;
                }
            }
            Assert.Equal(LogLevel.WARNING, Log.Level);
        }

        [Fact]
        public void TempFilesAreMadeAndDeletedAndFileNamesCleaned()
        {
            // The " (2)" copy suffix is removed from the name.
            string file = FileUtil.NewTempFile("report (2).txt", new byte[] { 65 });
            Assert.Equal("report.txt", Path.GetFileName(file));
            Assert.True(File.Exists(file));
            // Passing false keeps this file out of DeleteTempFiles, which removes only the first
            // file.
            string kept = FileUtil.NewTempFile("kept.txt", new byte[] { 66 }, false);
            FileUtil.DeleteTempFiles();
            Assert.False(File.Exists(file));
            Assert.True(File.Exists(kept));
            File.Delete(kept);

            // A cached file moves to the same subfolder under the temp folder.
            string sub = "cache-" + Guid.NewGuid().ToString("N");
            // A unique subfolder under the Internet cache keeps runs apart.
            string cached = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), sub, "page.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "cached");
            string moved = null;
            try
            {
                moved = FileUtil.MoveInternetCacheToTemp(cached, true);
                Assert.Equal("cached", File.ReadAllText(moved));
                // The moved file keeps its subfolder name, now under the temp path.
                Assert.Equal(Path.GetFullPath(Path.Combine(Path.GetTempPath(), sub)), Path.GetDirectoryName(Path.GetFullPath(moved)));
                Assert.False(File.Exists(cached));
            }
            finally
            {
                // Both folders are removed even when an assertion fails.
                Directory.Delete(Path.GetDirectoryName(cached), true);
                if (moved != null) Directory.Delete(Path.GetDirectoryName(moved), true);
            }

            Assert.Equal("aUNNAMED_FILEb", FileUtil.ValidateFileName("a/b_12", 255));
            Assert.Equal("UNNAMED_FILE", FileUtil.ValidateFileName("...", 255));
            Assert.Equal("UNNAMED_FILE", FileUtil.ValidateFileName(null, 255));
            // With limit 10 the base name is cut and the extension kept: "abcdef" (6) plus ".txt"
            // (4) is 10.
            Assert.Equal("abcdef.txt", FileUtil.ValidateFileName("abcdefghijkl.txt", 10));
        }

        [Fact]
        public void UnknownRibbonControlsAreHiddenAndImagesAreFramedOnce()
        {
            var adapter = office.Word.Adapter;
            // An id the adapter does not know: it is hidden, has no label or image, and its action
            // does nothing without throwing.
            var unknown = new Microsoft.Office.Core.RibbonControl("no_such_control", office.Word.Window);
            Assert.False(adapter.GetVisible(unknown));
            Assert.Null(adapter.GetLabel(unknown));
            Assert.Null(adapter.GetImage(unknown));
            adapter.OnButtonAction(unknown);

            var image = new System.Drawing.Bitmap(32, 32);
            WebContext portal = WebContext.Find(OfficeFixture.PortalUrl);
            var framed = (ImagePictureDisp)RibbonImageProvider.GetPictureDisp(image, portal);
            // The framed picture is cached per image and context, so the second call returns the
            // same object.
            Assert.Same(framed, RibbonImageProvider.GetPictureDisp(image, portal));
            // Pixel (0,0) takes the context's back color and (7,7) is white, so the frame lies
            // around a white area.
            Assert.Equal(portal.BackColor.ToArgb(), ((System.Drawing.Bitmap)framed.Image).GetPixel(0, 0).ToArgb());
            Assert.Equal(System.Drawing.Color.White.ToArgb(), ((System.Drawing.Bitmap)framed.Image).GetPixel(7, 7).ToArgb());
            // Without a context the image is handed out unframed.
            Assert.Same(image, ((ImagePictureDisp)RibbonImageProvider.GetPictureDisp(image, null)).Image);

            // The picture stream reads from its first byte, each time it is handed out, and seeks
            // to its end.
            for (int i = 0; i < 2; i++)
            {
                // Eight bytes hold the PNG signature.
                byte[] png = new byte[8];
                var stream = RibbonImageProvider.GetPictureStream(image, portal);
                // IStream.Read with IntPtr.Zero skips reporting the byte count.
                stream.Read(png, png.Length, IntPtr.Zero);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, png);
                // Flag 1 is STATFLAG_NONAME; only cbSize is needed.
                stream.Stat(out var stat, 1);
                // Seek writes the new 64-bit position to this unmanaged buffer.
                IntPtr position = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                try
                {
                    stream.Seek(0, (int)SeekOrigin.End, position);
                    // Seeking to the end lands at the reported stream size.
                    Assert.Equal(stat.cbSize, System.Runtime.InteropServices.Marshal.ReadInt64(position));
                }
                finally { System.Runtime.InteropServices.Marshal.FreeHGlobal(position); }
            }
        }

        [Fact]
        public void BrowserFormBuildsOneBrowserHoweverOftenItIsPainted()
        {
            using (var form = new WorkaroundForm(new SideBarControl(new Uri(OfficeFixture.PortalUrl)), new Uri(OfficeFixture.PortalUrl), System.Drawing.Color.Teal))
            {
                form.Show();
                // Refresh paints the form, which creates the browser; the second Refresh checks
                // painting again adds none.
                form.Refresh();
                WebBrowser browser = form.IE11Control;
                form.Refresh();
                Assert.NotNull(browser);
                Assert.Same(browser, form.IE11Control);
                // The form holds exactly one control, so the browser was not added twice.
                Assert.Single(form.Controls);
            }
        }
    }
}
