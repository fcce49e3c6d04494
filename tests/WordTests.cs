/*
 * Exercises the Word add-in through the shared WordWorld: documents opened from temp files, ribbon
 * buttons and the sidebar checkbox, and page requests sent through a PageSideBar. WordTests runs
 * in the test domain with the full feature mask. WordDocumentHandlerTests builds a second
 * application domain while a user FeatureMask is written and creates that domain's own world
 * there. It runs each test body in that domain through DoCallBack and carries failures back as
 * strings in domain data. Tests that switch the web context or change preferences restore them in
 * finally blocks, since all classes share one fixture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Core;
using Microsoft.Win32;
using WelsaTec;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace NorlaniaAddIns.Tests
{
    /// <summary>The Word add-in with all features: the document-variable handlers run.</summary>
    [Collection("Office")]
    public class WordTests
    {
        private readonly WordWorld world;

        public WordTests(OfficeFixture office) { world = office.Word; }

        /// <summary>
        /// Writes text to a uniquely named temp file and, when properties are given, their
        /// name=value lines to the same name plus .properties; the GUID prefix keeps runs from
        /// reusing a file.
        /// </summary>
        private static string TempFile(string name, string text, params string[] properties)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-" + name);
            File.WriteAllText(file, text);
            if (properties.Length > 0) File.WriteAllLines(file + ".properties", properties);
            return file;
        }

        /// <summary>The sidebar pane of the active window.</summary>
        private Microsoft.Office.Tools.CustomTaskPane ActivePane { get { return world.AddIn.CustomTaskPanes.GetTaskPaneWithSideBar(world.Window); } }

        [Fact]
        public void StartupHooksTheObserverAndShutdownStoresPreferencesAndDeletesTempFiles()
        {
            // A document with a base URL and token is expected to open a sidebar pane, so shutdown
            // has a pane to remove.
            world.Word.Documents.Open(TempFile("observed.txt", "x", IAddIn.CUSTOMDOCPROPERTY_BASE_URL + "=" + OfficeFixture.PortalUrl, IAddIn.CUSTOMDOCPROPERTY_TOKEN + "=t"));
            Assert.NotNull(ActivePane);

            int width = Preferences.Instance.WordTaskPaneWidth;
            string temp = FileUtil.NewTempFile("shutdown.txt", new byte[] { 1 });
            try
            {
                // OnShutdown is an explicit IEntryPoint member, hence the cast on the next line;
                // it is expected to store this width and delete the FileUtil temp file.
                Preferences.Instance.WordTaskPaneWidth = 612;
                ((Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint)world.AddIn).OnShutdown();
                Assert.Equal(612, RegistryUtil.ReadPreference("WordTaskPaneWidth", 0));
                Assert.False(File.Exists(temp));
                // Shutdown is expected to remove every task pane.
                Assert.Equal(0, world.AddIn.CustomTaskPanes.Count);
            }
            finally
            {
                // Shutdown already stored 612, so the width is restored and stored again for later
                // tests.
                Preferences.Instance.WordTaskPaneWidth = width;
                Preferences.Store();
            }
        }

        [Fact]
        public void RibbonButtonsOpenTheSidebarAndItsCheckboxShowsOrHidesIt()
        {
            world.Word.Documents.Add();
            // The sidebar group stays hidden until a sidebar exists for the window.
            Assert.False(world.Visible("groupSidebar"));
            Assert.Equal("Person document", world.Adapter.GetLabel(new RibbonControl("button2", world.Window)));
            Assert.True(world.Visible("button3"));
            int documents = world.Word.Documents.Count;
            // button2 creates a new document, so the count grows by one, and opens its sidebar on
            // the action shown in the URL.
            world.Click("button2");
            Assert.Equal(documents + 1, world.Word.Documents.Count);
            Assert.Contains("addin_action=" + GlobalVars.ActionId_EditAnalysisWS, ((ISideBar)ActivePane.Control).TargetUri.ToString());
            Assert.True(world.Visible("groupSidebar"));
            Assert.True(world.Adapter.GetPressed(new RibbonControl("checkboxSidebar", world.Window)));
            // Unchecking hides the pane rather than removing it, so ActivePane still answers
            // below.
            world.Check("checkboxSidebar", false);
            Assert.False(ActivePane.Visible);
            Assert.False(world.Adapter.GetPressed(new RibbonControl("checkboxSidebar", world.Window)));
            world.Check("checkboxSidebar", true);
            Assert.True(ActivePane.Visible);

            // The machine's own button has no new-document flag: it opens on the active document.
            // Another context brings its own buttons and colour.
            WebContext portal = WebContext.Find(OfficeFixture.PortalUrl);
            try
            {
                // Switching the default provider's context changes the buttons: button3 disappears
                // and button1 becomes the machine's Test button that the other context lists.
                WebContextProvider.DEFAULT.WebContext = WebContext.Find(OfficeFixture.OtherUrl);
                Assert.False(world.Visible("button3"));
                world.Word.Documents.Add();
                Word.Document active = world.Word.ActiveDocument;
                Assert.Equal("Test button", world.Adapter.GetLabel(new RibbonControl("button1", world.Window)));
                world.Click("button1");
                Assert.Same(active, world.Word.ActiveDocument);
                Assert.StartsWith(OfficeFixture.OtherUrl, ((ISideBar)ActivePane.Control).TargetUri.ToString());
                var image = (ImagePictureDisp)world.Adapter.GetImage(new RibbonControl("button1", world.Window));
                // The button image takes the context's colour; its pixel at (0,0) is compared as
                // ARGB with Teal from the registry.
                Assert.Equal(System.Drawing.Color.Teal.ToArgb(), ((System.Drawing.Bitmap)image.Image).GetPixel(0, 0).ToArgb());
            }
            finally { WebContextProvider.DEFAULT.WebContext = portal; }
        }

        [Fact]
        public void TriggerDocumentOpensTheSidebarForItsContext()
        {
            Word.Document opened = world.Word.Documents.Open(TempFile("trigger.txt", "Contract",
                IAddIn.CUSTOMDOCPROPERTY_BASE_URL + "=" + OfficeFixture.OtherUrl, IAddIn.CUSTOMDOCPROPERTY_TOKEN + "=abc"));
            Assert.Same(opened, world.Word.ActiveDocument);
            // A trigger document gets the document add-in type in the URL, with the token from its
            // properties.
            Assert.Equal("http://localhost:8080/test-other/cecc/catalogapiredirection.ashx?addin_type=frontend/pgrBindJS.ashx&addin_token=abc&forceNewClientSession=1",
                ((ISideBar)ActivePane.Control).TargetUri.ToString());
            // The trigger properties are expected to be gone from the document once it is handled.
            Assert.Equal(0, ((DocumentProperties)opened.CustomDocumentProperties).Count);

            // With the empty flag set, the opened document is closed and replaced by an empty one,
            // whose sidebar carries the second token.
            Word.Document empty = world.Word.Documents.Open(TempFile("empty.txt", "Old text",
                IAddIn.CUSTOMDOCPROPERTY_BASE_URL + "=" + OfficeFixture.PortalUrl, IAddIn.CUSTOMDOCPROPERTY_TOKEN + "=t2", IAddIn.CUSTOMDOCPROPERTY_EMPTY + "=" + WordUtil.PROPVALUE_TRUE));
            Assert.True(empty.Closed);
            Assert.Equal("", world.Word.ActiveDocument.Text);
            Assert.Contains("addin_token=t2", ((ISideBar)ActivePane.Control).TargetUri.ToString());

            // A base URL without a token is not treated as a trigger, so no pane opens.
            Word.Document plain = world.Word.Documents.Open(TempFile("plain.txt", "x", IAddIn.CUSTOMDOCPROPERTY_BASE_URL + "=" + OfficeFixture.PortalUrl));
            Assert.Null(ActivePane);
            Assert.Equal(0, ((DocumentProperties)plain.CustomDocumentProperties).Count);
        }

        [Fact]
        public void PageRequestsOnADocument()
        {
            PageSideBar page = world.NewDocumentWithPage();
            Word.Document document = world.Word.ActiveDocument;
            // A new document needs no save until something is inserted.
            Assert.Equal(false, page.Call(IAddIn.IN_IS_SAVE_NEEDED).Arg());
            // Style flags combine by bitwise OR, here bold and underline, with right alignment.
            page.Call(IAddIn.IN_INSERT_TEXT, new TextDTO(TextDTO.ALIGN_RIGHT, TextDTO.STYLE_BOLD | TextDTO.STYLE_UNDERLINE, "Title"));
            page.Call(IAddIn.IN_INSERT_NEW_LINE, true);
            page.Call(IAddIn.IN_INSERT_TEXT0, "Body");
            Assert.Equal("Title\nBody", document.Text);
            Word.FormatRun title = document.Formats.First();
            Assert.Equal("Title", title.Text);
            Assert.Equal(1, title.Bold);
            Assert.Equal(Word.WdUnderline.wdUnderlineSingle, title.Underline);
            Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphRight, title.Alignment);
            // The formatting applies to the inserted run only; the selection's font is back to not
            // bold afterwards.
            Assert.Equal(0, world.Window.Selection.Font.Bold);
            Assert.Equal(true, page.Call(IAddIn.IN_IS_SAVE_NEEDED).Arg());

            page.Call(IAddIn.IN_INSERT_NEW_LINE, false);
            page.Call(IAddIn.IN_INSERT_LIST, new object[] { new[] { new TextDTO { text = "one" }, new TextDTO { text = "two" } } });
            // The data rows have one and two cells under a two-cell header; the short row is
            // expected to be padded with an empty cell, giving "A | ".
            page.Call(IAddIn.IN_INSERT_TABLE, new object[] { new[] { new TextDTO { text = "Name" }, new TextDTO(TextDTO.ALIGN_RIGHT, TextDTO.STYLE_NONE, "Price") }, new[] { new[] { new TextDTO { text = "A" } }, new[] { new TextDTO { text = "B" }, new TextDTO { text = "2" } } } });
            page.Call(IAddIn.IN_INSERT_DOCVARIABLE_FIELD, "Total");
            Assert.Equal("Title\nBody\n\u2022 one\n\u2022 two\nTotal", document.Text);
            Assert.Equal("Name | Price\nA | \nB | 2", document.Tables[1].ToString());
            // The header's alignment goes to its whole column, data rows too.
            Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphRight, document.Formats.Single(f => f.Text == "2").Alignment);
            // No format run exists for A, since its column's header carried no alignment.
            Assert.Null(document.Formats.SingleOrDefault(f => f.Text == "A"));
            Assert.Equal(1, page.Call(IAddIn.IN_GET_NUMBER_OF_TABLES).Arg());
            // The field's name is stored as the value of a document variable.
            Assert.Equal("Total", document.Variables[1].Value);

            page.Call(IAddIn.IN_SELECT_ALL);
            Assert.Equal(document.Content.End, world.Window.Selection.End);
            // Going to the end passes the last line's text.
            ((DocumentAddIn)page.Controller).GotoEnd();
            // GotoEnd leaves the selection just before the final paragraph mark.
            Assert.Equal(document.Content.End - 1, world.Window.Selection.Start);
            page.Call(IAddIn.IN_SET_SIDEBAR_VISIBLE, false);
            Assert.False(ActivePane.Visible);

            // A new-document request replaces the current document: the old one closes, the new
            // one is active, and the same page stays attached to the window.
            page.Call(IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "letter.txt", contentAsByteArray = Encoding.UTF8.GetBytes("Dear Sir") });
            Assert.True(document.Closed);
            Assert.Equal("Dear Sir", world.Word.ActiveDocument.Text);
            Assert.Same(page, world.AddIn.CustomTaskPanes.GetSideBar(world.Window));

            int open = world.Word.Documents.Count;
            // Closing through the page removes exactly one document.
            page.Call(IAddIn.IN_CLOSE_DOCUMENT);
            Assert.Equal(open - 1, world.Word.Documents.Count);
        }

        [Fact]
        public void SaveAsAnswersTheDocumentInTheAskedFormat()
        {
            PageSideBar page = world.NewDocumentWithPage();
            Word.Document document = world.Word.ActiveDocument;
            // The angle brackets show whether the HTML save escapes the text.
            world.Window.Selection.TypeText("Saved <text>");
            // Each extension picks a Word save format, and the answer echoes the file name.
            foreach (var (name, format) in new[] { ("a.docx", Word.WdSaveFormat.wdFormatXMLDocument), ("a.doc", Word.WdSaveFormat.wdFormatDocument), ("a.pdf", Word.WdSaveFormat.wdFormatPDF), ("a.odt", Word.WdSaveFormat.wdFormatOpenDocumentText) })
            {
                Assert.Equal(name, ((Dictionary<string, object>)page.Call(IAddIn.IN_SAVE_AS, name).Arg())["filename"]);
                Assert.Equal(format, document.SavedFormat);
            }
            // Text and HTML saves return their content as Base64; the HTML one holds the escaped
            // text.
            var text = (Dictionary<string, object>)page.Call(IAddIn.IN_SAVE_AS, "a.txt").Arg();
            Assert.Equal("Saved <text>", Encoding.UTF8.GetString(Convert.FromBase64String((string)text["content"])));
            var html = (Dictionary<string, object>)page.Call(IAddIn.IN_SAVE_AS, "a.html").Arg();
            Assert.Contains("Saved &lt;text&gt;", Encoding.UTF8.GetString(Convert.FromBase64String((string)html["content"])));
            // After these saves the document is expected to need no saving.
            Assert.Equal(false, page.Call(IAddIn.IN_IS_SAVE_NEEDED).Arg());
        }

        [Fact]
        public void RibbonActionEventCarriesTheSavedDocumentWhenItsFlagAsks()
        {
            world.Word.Documents.Open(TempFile("offer.txt", "Offer"));
            var page = new PageSideBar(OfficeFixture.PortalUrl);
            // Built by hand on a PageSideBar and hosted in a pane, so the messages it pushes land
            // in page.Sent and its ribbon items reach this window.
            world.AddIn.CreateInitializedCustomTaskPane(new DocumentAddIn(WebContext.Find(OfficeFixture.PortalUrl), world.AddIn.Ribbon, page, world.Window));
            // One button defined by the page, so it appears as Item1.
            page.Call(IAddIn.IN_SETUP_RIBBONS, new object[] { new[] { new RibbonDTO { key = "k", actionId = "store", text = "Store", flags = RibbonDTO.FLAG_INCLUDE_DOCUMENT, icon = "Save" } } });
            Assert.Equal("Store", world.Adapter.GetLabel(new RibbonControl("Item1", world.Window)));
            world.Click("Item1");
            var action = (Dictionary<string, object>)page.Sent.Single(e => (int)e[Protocol.Op] == IAddIn.OUT_RIBBON_ACTION).Arg();
            Assert.Equal("store", action["actionId"]);
            var blob = (Dictionary<string, object>)action["blob"];
            // The flagged button's blob is the document saved as .docx under its own name, hence
            // the ending offer.txt.docx; its content decodes back to the document's text.
            Assert.EndsWith("offer.txt.docx", (string)blob["filename"]);
            Assert.Equal("Offer", Encoding.UTF8.GetString(Convert.FromBase64String((string)blob["content"])));
        }

        [Fact]
        public void SelectionChangedEventTellsTheLinkTableAndFieldUnderTheSelection()
        {
            PageSideBar page = world.NewDocumentWithPage();
            Word.Document document = world.Word.ActiveDocument;
            Word.Selection selection = world.Window.Selection;
            selection.TypeText("Customer ");
            document.Hyperlinks.Add(document.Range(0, 8), SubAddress: "cust-1".ToBase64(), TextToDisplay: "Customer");
            document.Range(9, 9).Select();
            // The field goes in at position 9, just after the typed text, where the selection was
            // collapsed.
            page.Call(IAddIn.IN_INSERT_DOCVARIABLE_FIELD, "Total sum");
            var table = document.Tables.Add(document.Range(document.Content.End - 1, document.Content.End - 1), 1, 1);
            table.Cell(1, 1).Range.Text = "Row more";
            Word.Range row = table.Cell(1, 1).Range, more = table.Cell(1, 1).Range;
            row.End = 3;
            more.Start = 4;
            document.Hyperlinks.Add(row, SubAddress: "row-1".ToBase64());
            // This sub-address is not Base64, so it is expected to be left out of the table's link
            // list, which holds only row-1.
            document.Hyperlinks.Add(more, SubAddress: "not base64!");
            // Clears the events from building the document so only the selections below are
            // counted.
            page.Sent.Clear();

            // Three selections, one event each: inside the first link, on the field, then on the
            // table cell.
            document.Range(2, 3).Select();
            document.Range(9, 10).Select();
            table.Cell(1, 1).Select();
            var events = page.Sent.Select(e => (Dictionary<string, object>)e.Arg()).ToList();
            Assert.Equal("cust-1", ((Dictionary<string, object>)events[0]["hyperlink"])["anchor"]);
            Assert.Equal("Total sum", events[1]["docVariableFieldName"]);
            // With one table in the document its index is 0.
            Assert.Equal(0, events[2]["tableIndex"]);
            Assert.Equal(new[] { "row-1" }, ((ArrayList)events[2]["hyperlinksInTable"]).Cast<Dictionary<string, object>>().Select(h => h["anchor"]));

            document.Range(2, 3).Select();
            document.Range(2, 3).Select();
            // Selecting 2 to 3 after the table reports a change, but selecting it again does not,
            // giving four events in all.
            Assert.Equal(4, page.Sent.Count);
        }

        [Fact]
        public void DocVariableNamesAreEncodedAndFoundUnderTheSelection()
        {
            // Names without spaces pass unchanged, as do names already in quotes; a name with a
            // space is wrapped in double quotes; null stays null, and decoding reverses encoding
            // even with an apostrophe and inner quotes.
            Assert.Equal("Total", WordUtil.EncodeDocVariableName("Total"));
            Assert.Equal("\"Total\"", WordUtil.EncodeDocVariableName("\"Total\""));
            Assert.Equal("\"a b\"", WordUtil.EncodeDocVariableName("a b"));
            Assert.Null(WordUtil.EncodeDocVariableName(null));
            Assert.Equal("it's \"a b\"", WordUtil.DecodeDocVariableName(WordUtil.EncodeDocVariableName("it's \"a b\"")));
            Assert.Equal("plain", WordUtil.DecodeDocVariableName("plain"));

            world.Word.Documents.Add();
            Word.Document document = world.Word.ActiveDocument;
            var com = new ComRegistry();
            var header = document.Sections[1].Headers[1];
            // One field in the first header and one at the start of the body, so the lookups below
            // are checked in both places.
            WordUtil.InsertDocVariableField(com, document, header.Range, "InHeader");
            WordUtil.InsertDocVariableField(com, document, document.Range(0, 0), "In body");
            // The field shows its name as the body text.
            Assert.Equal("In body", document.Text);
            Assert.Equal("In body", WordUtil.GetDocVariable(com, document, "In body", false).Value);
            Assert.Null(WordUtil.GetDocVariable(com, document, "Missing", false));
            document.Range(0, 0).Select();
            Assert.Equal("In body", WordUtil.GetSelectedDocVariableFieldName(com, document, world.Window.Selection));
            header.Range.Select();
            // The selected field is found in a header as well as in the body.
            Assert.Equal("InHeader", WordUtil.GetSelectedDocVariableFieldName(com, document, world.Window.Selection));
        }

        /// <summary>
        /// A collapsed range at an absolute document position, taken from the cell's range so a
        /// table added there goes inside that cell.
        /// </summary>
        private static Word.Range CellRange(Word.Table table, int position)
        {
            Word.Range range = table.Cell(1, 1).Range;
            range.Start = position;
            range.End = position;
            return range;
        }

        [Fact]
        public void TablesAreVisitedHeadersFirstAndNestedTablesAfterTheirParent()
        {
            world.Word.Documents.Add();
            Word.Document document = world.Word.ActiveDocument;
            var com = new ComRegistry();
            document.Content.Text = "abc";
            Word.Table body = document.Tables.Add(document.Range(0, 0), 1, 2);
            body.Cell(1, 1).Range.Text = "x y";
            Word.Table nested = document.Tables.Add(CellRange(body, 2), 1, 1);
            Word.Table second = document.Tables.Add(document.Range(3, 3), 1, 1);
            Word.Table inFooter = document.Tables.Add(document.Sections[1].Footers[1].Range, 1, 1);
            // Header and footer tables are counted first, then body tables in order with a nested
            // table right after its parent: footer 0, body 1, nested 2, second 3.
            Assert.Equal(0, WordUtil.GetTableIndex(com, document, inFooter));
            Assert.Equal(1, WordUtil.GetTableIndex(com, document, body));
            Assert.Equal(2, WordUtil.GetTableIndex(com, document, nested));
            Assert.Equal(3, WordUtil.GetTableIndex(com, document, second));
            body.Cell(1, 2).Range.Text = "p";
            body.Cell(1, 2).Select();
            // A selection inside a cell finds that cell's table; an empty selection at position 0
            // finds none.
            Assert.Same(body, WordUtil.FirstTableInSelection(com, world.Window.Selection));
            document.Range(0, 0).Select();
            Assert.Null(WordUtil.FirstTableInSelection(com, world.Window.Selection));
        }
    }

    /// <summary>
    /// The Word add-in without bit 2 of the feature mask: the open, hyperlink, replace and object
    /// handlers run. The mask is read once per application domain, so these run in a domain of
    /// their own that starts while the user's FeatureMask says so.
    /// </summary>
    [Collection("Office")]
    public class WordDocumentHandlerTests
    {
        /// <summary>
        /// Static, so one domain and one world are built by the first test and reused by the rest
        /// of the class.
        /// </summary>
        private static AppDomain domain;
        /// <summary>
        /// Static fields are per application domain: Start sets this copy inside the second domain,
        /// where the test bodies also read it; in the test domain it stays null.
        /// </summary>
        private static WordWorld world;

        /// <summary>
        /// Takes the fixture only so the collection's registry state exists before Run creates the
        /// domain.
        /// </summary>
        public WordDocumentHandlerTests(OfficeFixture office) { }

        private static void Run(CrossAppDomainDelegate test)
        {
            if (domain == null)
            {
                // The mask goes in the user key just long enough for the new domain's world to
                // read it; the finally deletes it whether or not creation worked.
                using (var key = Registry.CurrentUser.CreateSubKey(OfficeFixture.Key))
                    key.SetValue("FeatureMask", 0xFFFD, RegistryValueKind.DWord);
                try
                {
                    // Reuses the test domain's setup information, so the new domain loads
                    // assemblies from the same base.
                    domain = AppDomain.CreateDomain("FeatureMask 0xFFFD", null, AppDomain.CurrentDomain.SetupInformation);
                    domain.DoCallBack(Start);
                }
                finally
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(OfficeFixture.Key, true)) key.DeleteValue("FeatureMask");
                }
            }
            // The test body runs inside the domain; any failure text it left is read, cleared for
            // the next test, and thrown here as an xUnit failure.
            domain.DoCallBack(test);
            var failure = (string)domain.GetData("failure");
            domain.SetData("failure", null);
            if (failure != null) throw new Xunit.Sdk.XunitException(failure);
        }

        /// <summary>
        /// Turns any exception inside the domain, assertion failures included, into a string stored
        /// under failure, which Run reads from the calling domain.
        /// </summary>
        private static void Guard(Action test)
        {
            try { test(); }
            catch (Exception e) { AppDomain.CurrentDomain.SetData("failure", e.ToString()); }
        }

        /// <summary>
        /// Builds the domain's own WordWorld while the reduced mask is in the registry.
        /// </summary>
        private static void Start()
        {
            Guard(() =>
            {
                world = new WordWorld();
            });
        }

        [Fact]
        public void OpenDocumentFromABlobWithItsSidebar() { Run(OpenDocument); }

        private static void OpenDocument()
        {
            Guard(() =>
            {
                PageSideBar page = world.NewDocumentWithPage();
                // Opening a blob with a base URL and token gives the document the blob's text and
                // a sidebar on the second context carrying the token.
                page.Call(IAddIn.IN_OPEN_DOCUMENT, new BlobDTO { filename = "offer.txt", contentAsByteArray = Encoding.UTF8.GetBytes("Offer") }, OfficeFixture.OtherUrl, "tok");
                Assert.Equal("Offer", world.Word.ActiveDocument.Text);
                Assert.Equal("http://localhost:8080/test-other/cecc/catalogapiredirection.ashx?addin_type=sidebarNorlania&addin_token=tok&forceNewClientSession=1",
                    world.AddIn.CustomTaskPanes.GetSideBar(world.Window).TargetUri.ToString());
                // All-null arguments are expected to leave the window without a sidebar.
                page.Call(IAddIn.IN_OPEN_DOCUMENT, null, null, null);
                Assert.Null(world.AddIn.CustomTaskPanes.GetSideBar(world.Window));
                // The other set's handlers do nothing here.
                page.Call(IAddIn.IN_INSERT_LIST, new object[] { new[] { new TextDTO { text = "no list" } } });
                // The text stays empty: the list request changes nothing under this mask.
                Assert.Equal("", world.Word.ActiveDocument.Text);
            });
        }

        [Fact]
        public void HyperlinksAreInsertedModifiedAndRemovedByAnchor() { Run(Hyperlinks); }

        private static void Hyperlinks()
        {
            Guard(() =>
            {
                PageSideBar page = world.NewDocumentWithPage();
                Word.Document document = world.Word.ActiveDocument;
                world.Window.Selection.TypeText("See");
                // The link goes after the typed text with a space between; its anchor is stored
                // Base64-encoded in SubAddress.
                page.Call(IAddIn.IN_INSERT_HYPERLINK, new HyperlinkDTO("cust-7", new TextDTO(TextDTO.ALIGN_NONE, TextDTO.STYLE_ITALIC, "ACME")) { screenTip = "Customer" });
                Word.Hyperlink link = document.Hyperlinks[1];
                Assert.Equal("See ACME", document.Text);
                Assert.Equal("cust-7", link.SubAddress.FromBase64());
                Assert.Equal("Customer", link.ScreenTip);
                // Modifies by anchor; the null screen tip argument leaves the text change as the
                // only checked effect.
                page.Call(IAddIn.IN_MODIFY_HYPERLINK, "cust-7", "ACME Ltd", null);
                Assert.Equal("See ACME Ltd", document.Text);
                // Removing the link also removes its text, leaving the typed text and the space.
                page.Call(IAddIn.IN_REMOVE_HYPERLINK, "cust-7");
                Assert.Equal("See ", document.Text);
                Assert.Equal(0, document.Hyperlinks.Count);
            });
        }

        [Fact]
        public void ReplaceTextAndInsertObjectsByTheirKind() { Run(ReplaceAndObjects); }

        private static void ReplaceAndObjects()
        {
            Guard(() =>
            {
                PageSideBar page = world.NewDocumentWithPage();
                Word.Document document = world.Word.ActiveDocument;
                world.Window.Selection.TypeText("one two one");
                // Every occurrence is replaced, and the \n in the replacement becomes a paragraph
                // mark, hence the \r to \n mapping in the check.
                page.Call(IAddIn.IN_REPLACE_TEXT, "one", "1\n");
                Assert.Equal("1\n two 1\n", document.Text.Replace("\r", "\n"));
                // The search text may span a break inserted by the previous replacement.
                page.Call(IAddIn.IN_REPLACE_TEXT, "1\n two", "2\n three");
                Assert.Equal("2\n three 1\n", document.Text.Replace("\r", "\n"));
                // A text file's content goes into the document text; the other files become
                // shapes: a picture for the PNG, an embedded object for the PDF, and an icon
                // labelled with the file name for the spreadsheet because asIcon is set.
                page.Call(IAddIn.IN_INSERT_OBJECT, new BlobDTO { filename = "note.txt", contentAsByteArray = Encoding.UTF8.GetBytes("[note]") });
                page.Call(IAddIn.IN_INSERT_OBJECT, new BlobDTO { filename = "logo.png", contentAsByteArray = new byte[] { 1 } });
                page.Call(IAddIn.IN_INSERT_OBJECT, new BlobDTO { filename = "scan.pdf", contentAsByteArray = new byte[] { 2 } });
                page.Call(IAddIn.IN_INSERT_OBJECT, new BlobDTO { filename = "sheet.xlsx", contentAsByteArray = new byte[] { 3 }, asIcon = true });
                Assert.Contains("[note]", document.Text);
                Assert.Equal(new[] { "picture", "AcroExch.Document.11", "Excel.Sheet.12 icon sheet.xlsx" },
                    document.Shapes.Select(s => s.IsPicture ? "picture" : s.ClassType + (s.DisplayAsIcon ? " icon " + s.IconLabel : "")));
            });
        }
    }
}
