// Stand-in for Microsoft.Office.Interop.Word, the parts that the add-ins call (Word belongs to
// Office and is not served). Documents keep what the add-ins write so it can be read back;
// collections are 1-based.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Office.Core;
using OfficeStubs;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }
    public enum WdSaveFormat { wdFormatDocument = 0, wdFormatText = 2, wdFormatRTF = 6, wdFormatHTML = 8, wdFormatWebArchive = 9, wdFormatXMLDocument = 12, wdFormatDocumentDefault = 16, wdFormatPDF = 17, wdFormatXPS = 18, wdFormatOpenDocumentText = 23 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
    public enum WdNumberType { wdNumberParagraph = 1, wdNumberListNum = 2, wdNumberAllNumbers = 3 }
    public enum WdDefaultTableBehavior { wdWord8TableBehavior = 0, wdWord9TableBehavior = 1 }
    public enum WdAutoFitBehavior { wdAutoFitFixed = 0, wdAutoFitContent = 1, wdAutoFitWindow = 2 }
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdLine = 5 }
    public enum WdGoToItem { wdGoToLine = 3 }
    public enum WdGoToDirection { wdGoToFirst = 1, wdGoToLast = -1 }
    public enum WdFieldType { wdFieldDocVariable = 64 }
    public enum WdInformation { wdHeaderFooterType = 33 }
    public enum WdRecoveryType { wdFormatOriginalFormatting = 16 }
    public enum WdCollapseDirection { wdCollapseStart = 1, wdCollapseEnd = 0 }

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);

    public interface _Application
    {
        Documents Documents { get; }
        void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null);
    }

    public class Application : _Application
    {
        private readonly List<Document> documents = new List<Document>();
        private Window activeWindow;

        /// <summary>
        /// Version starts at a fixed "16.0" and can be set here, whereas Word's Version is
        /// read-only and reports the installed release.
        /// </summary>
        public string Version { get; set; } = "16.0";
        public string ClipboardText { get; set; }
        internal bool BulletDefault;

        public Documents Documents { get { return new Documents(this, documents); } }
        public Window ActiveWindow { get { return activeWindow; } }
        public Document ActiveDocument { get { return activeWindow?.Document; } }
        public Selection Selection { get { return activeWindow?.Selection; } }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;

        /// <summary>
        /// Does nothing in this stub, while Word's Activate activates the application window.
        /// </summary>
        public void Activate() { }

        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            foreach (var document in documents.ToArray()) document.Close(SaveChanges);
        }

        internal Selection SelectionOf(Document document) { return document.ActiveWindow.Selection; }

        /// <summary>
        /// Opens a new document, with the file's text when one is given. A file's custom
        /// properties stand beside it in FILE.properties, a "name=value" line each.
        /// </summary>
        internal Document Open(string file, bool fireOpen)
        {
            // The file is read as UTF-8 plain text whatever its format, while Word parses document
            // formats such as .docx and keeps custom properties inside the document file.
            var document = new Document(this, file == null ? null : System.IO.File.ReadAllText(file, Encoding.UTF8), file == null ? "Document" + (documents.Count + 1) : System.IO.Path.GetFileName(file));
            if (file != null && System.IO.File.Exists(file + ".properties"))
                foreach (string line in System.IO.File.ReadAllLines(file + ".properties").Where(l => l.Contains("=")))
                    ((DocumentProperties)document.CustomDocumentProperties).Add(line.Substring(0, line.IndexOf('=')), false, null, line.Substring(line.IndexOf('=') + 1));
            documents.Add(document);
            document.Activate();
            if (fireOpen) DocumentOpen?.Invoke(document);
            return document;
        }

        internal void Closed(Document document)
        {
            documents.Remove(document);
            if (activeWindow == document.ActiveWindow) activeWindow = null;
            documents.LastOrDefault()?.Activate();
            DocumentChange?.Invoke();
        }

        internal void Activated(Window window)
        {
            if (activeWindow == window) return;
            activeWindow = window;
            DocumentChange?.Invoke();
            WindowActivate?.Invoke(window.Document, window);
        }

        internal void OnSelectionChange(Selection selection)
        {
            if (selection.Document.ActiveWindow == activeWindow) WindowSelectionChange?.Invoke(selection);
        }
    }

    public class Documents : ComCollection<Document>
    {
        private readonly Application application;

        internal Documents(Application application, List<Document> list) : base(list) { this.application = application; }

        /// <summary>A new document; with a file, the document opens the file's text.</summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            // A template path's text becomes the document and its file name becomes Name, while
            // Word makes a new unsaved document from the template with a default name; Visible and
            // the other arguments are ignored.
            return application.Open(Template as string, false);
        }

        /// <summary>Opens a file as Word does on File Open, which raises DocumentOpen.</summary>
        public Document Open(object FileName)
        {
            return application.Open((string)FileName, true);
        }
    }

    public interface _Document
    {
        Application Application { get; }
        string Name { get; }
        bool Saved { get; set; }
        Window ActiveWindow { get; }
        Range Content { get; }
        Tables Tables { get; }
        Hyperlinks Hyperlinks { get; }
        Fields Fields { get; }
        Variables Variables { get; }
        Sections Sections { get; }
        object BuiltInDocumentProperties { get; }
        object CustomDocumentProperties { get; }
        Range Range(object Start = null, object End = null);
        void SaveAs2(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null, object AddToRecentFiles = null);
        void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null);
        void Activate();
    }

    public class Document : _Document
    {
        internal readonly Story Body;
        private readonly Window window;
        private readonly Section section;

        internal Document(Application application, string text, string name)
        {
            Application = application;
            Name = name;
            Body = new Story(this, null, null, (text ?? "").Replace("\r\n", "\r").Replace('\n', '\r').TrimEnd('\r') + "\r");
            window = new Window(this);
            section = new Section(this);
            Saved = true;
        }

        public Application Application { get; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public bool Saved { get; set; }
        public bool Closed { get; private set; }
        public WdSaveFormat? SavedFormat { get; private set; }
        public Window ActiveWindow { get { return window; } }
        public Range Content { get { return new Range(Body, 0, Body.Length); } }
        public Tables Tables { get { return new Tables(Body, () => Body.Tables.ToList()); } }
        public Hyperlinks Hyperlinks { get { return new Hyperlinks(this, () => Body.WithCells().SelectMany(s => s.Anchored<Hyperlink>()).ToList()); } }
        public Fields Fields { get { return new Fields(this, () => Body.WithCells().SelectMany(s => s.Anchored<Field>()).ToList()); } }
        public Variables Variables { get; } = new Variables();
        /// <summary>
        /// Always a single section here, while a Word document can hold several.
        /// </summary>
        public Sections Sections { get { return new Sections(new List<Section> { section }); } }
        public Bookmarks Bookmarks { get { return new Bookmarks(Body); } }
        public Characters Characters { get { return new Characters(Body); } }
        /// <summary>
        /// This stays empty, so asking for any built-in property throws here, whereas Word supplies
        /// entries such as Title and Author.
        /// </summary>
        public object BuiltInDocumentProperties { get; } = new DocumentProperties();
        public object CustomDocumentProperties { get; } = new DocumentProperties();
        /// <summary>
        /// Pictures and objects added through Selection.InlineShapes go into this list; in Word
        /// they are in Document.InlineShapes, and Document.Shapes holds floating shapes.
        /// </summary>
        public List<InlineShape> Shapes { get; } = new List<InlineShape>();
        /// <summary>The formatting given to spans of the body and its tables, for the host to show.</summary>
        public IEnumerable<FormatRun> Formats { get { return Body.WithCells().SelectMany(s => s.Anchored<FormatRun>()).ToList(); } }

        public Range Range(object Start = null, object End = null)
        {
            int start = Start is int s ? s : 0;
            int end = End is int e ? e : Body.Length;
            return new Range(Body, start, end);
        }

        /// <summary>Writes the text to the file: plain text, or in a web page for the HTML formats.</summary>
        public void SaveAs2(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null, object AddToRecentFiles = null)
        {
            // Every format is written as plain text, or as escaped text in a pre block for the
            // HTML formats, unlike Word, which writes the real format such as DOCX, PDF or RTF;
            // Password and LockComments are ignored.
            string text = Text.Replace("\n", Environment.NewLine);
            var format = FileFormat is WdSaveFormat f ? f : WdSaveFormat.wdFormatDocumentDefault;
            if (format == WdSaveFormat.wdFormatHTML || format == WdSaveFormat.wdFormatWebArchive)
                text = "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(text) + "</pre></body></html>";
            System.IO.File.WriteAllText((string)FileName, text, new UTF8Encoding(false));
            var properties = (DocumentProperties)CustomDocumentProperties;
            if (properties.Count > 0)
                System.IO.File.WriteAllLines((string)FileName + ".properties", properties.Select(p => p.Name + "=" + p.Value));
            FullName = (string)FileName;
            Name = System.IO.Path.GetFileName(FullName);
            SavedFormat = format;
            Saved = true;
        }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            if (Closed) return;
            if (Equals(SaveChanges, WdSaveOptions.wdSaveChanges) && FullName != null) SaveAs2(FullName, SavedFormat);
            Closed = true;
            Application.Closed(this);
        }

        public void Activate() { window.Activate(); }

        /// <summary>The body's text without the final paragraph mark, lines split by newlines.</summary>
        public string Text { get { return Body.Text.ToString(0, Body.Length - 1).Replace("\r", "\n"); } }
    }

    public class Window
    {
        private readonly Document document;

        internal Window(Document document)
        {
            this.document = document;
            Selection = new Selection(document.Body);
        }

        /// <summary>The window of a closed document is gone: reading it throws, as in Word.</summary>
        public Document Document
        {
            get
            {
                if (document.Closed) throw new System.Runtime.InteropServices.COMException("The object has been deleted.");
                return document;
            }
        }

        public Selection Selection { get; }
        public Application Application { get { return document.Application; } }
        public View View { get; } = new View();
        public string Caption { get { return Document.Name; } }

        public void Activate() { document.Application.Activated(this); }
    }

    public class View
    {
        public bool TableGridlines { get; set; }
    }

    public class Tables : ComCollection<Table>
    {
        private readonly Story story;

        internal Tables(Story story, Func<List<Table>> tables) : base(tables) { this.story = story; }

        /// <summary>A table of empty cells at the start of the range, which must lie in one story.</summary>
        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            // The table is anchored at the range's start, takes up no characters and leaves the
            // range's text in place, whereas Word's Tables.Add replaces a non-collapsed range;
            // both behaviour arguments are ignored.
            var table = Range.Story.Add(new Table(), Range.Start, Range.Start);
            table.StaysOnInsert = true;
            for (int r = 0; r < NumRows; r++) table.AddRow(NumColumns);
            Range.Document.Saved = false;
            return table;
        }
    }

    public class Table : Anchor
    {
        internal readonly List<Row> RowList = new List<Row>();

        internal IEnumerable<Cell> AllCells { get { return RowList.SelectMany(r => r.CellList); } }
        internal int ColumnCount { get { return RowList.Count == 0 ? 0 : RowList[0].CellList.Count; } }

        internal Row AddRow(int columns)
        {
            var row = new Row(this);
            for (int c = 0; c < columns; c++) row.CellList.Add(new Cell(this, row) { Alignment = RowList.LastOrDefault()?.CellList[c].Alignment });
            RowList.Add(row);
            return row;
        }

        public Application Application { get { return Story.Document.Application; } }
        public Range Range { get { return new Range(Story, Start, End) { OwnerTable = this }; } }
        public Rows Rows { get { return new Rows(this); } }
        public Columns Columns { get { return new Columns(this); } }
        public bool ApplyStyleHeadingRows { get; set; }
        public bool ApplyStyleLastRow { get; set; }
        public bool ApplyStyleFirstColumn { get; set; }
        public bool ApplyStyleLastColumn { get; set; }
        public bool ApplyStyleRowBands { get; set; }
        public bool ApplyStyleColumnBands { get; set; }

        public Cell Cell(int Row, int Column) { return RowList[Row - 1].CellList[Column - 1]; }

        /// <summary>The cells' texts, a row a line, cells split by " | ".</summary>
        public override string ToString()
        {
            return string.Join("\n", RowList.Select(r => string.Join(" | ", r.CellList.Select(c => c.Story.Text.ToString()))));
        }
    }

    public class Rows : ComCollection<Row>
    {
        private readonly Table table;

        internal Rows(Table table) : base(table.RowList) { this.table = table; }

        /// <summary>
        /// BeforeRow is ignored and the row goes at the bottom, while Word inserts it before the
        /// given row.
        /// </summary>
        public Row Add(object BeforeRow = null) { return table.AddRow(table.ColumnCount); }
    }

    public class Row
    {
        internal readonly List<Cell> CellList = new List<Cell>();
        private readonly Table table;

        internal Row(Table table) { this.table = table; }

        public Cells Cells { get { return new Cells(CellList); } }
        public Range Range { get { return new Range(table.Story, table.Start, table.End) { OwnerRow = this }; } }
    }

    public class Cells : ComCollection<Cell>
    {
        internal Cells(List<Cell> cells) : base(cells) { }
    }

    public class Cell
    {
        internal readonly Story Story;
        internal readonly Table Table;
        /// <summary>The alignment that text typed in the cell takes; a new row copies the row above.</summary>
        internal WdParagraphAlignment? Alignment;

        internal Cell(Table table, Row row)
        {
            Table = table;
            Story = new Story(table.Story.Document, null, this, "");
        }

        public Range Range { get { return new Range(Story, 0, Story.Length); } }
        public Tables Tables { get { return new Tables(Story, () => Story.Tables.ToList()); } }

        public void Select() { Range.Select(); }
    }

    public class Columns : ComCollection<Column>
    {
        internal Columns(Table table) : base(() => Enumerable.Range(0, table.ColumnCount).Select(c => new Column(table, c)).ToList()) { }
    }

    public class Column
    {
        private readonly Table table;
        private readonly int index;

        internal Column(Table table, int index)
        {
            this.table = table;
            this.index = index;
        }

        /// <summary>Selects the column: an alignment set on the selection then goes to each of its cells.</summary>
        public void Select()
        {
            table.RowList[0].CellList[index].Select();
            table.Story.Document.Application.SelectionOf(table.Story.Document).Column = this;
        }

        internal void Align(WdParagraphAlignment alignment)
        {
            foreach (Cell cell in table.RowList.Select(r => r.CellList[index]))
            {
                cell.Alignment = alignment;
                if (cell.Story.Length > 0) cell.Story.Add(new FormatRun { Alignment = alignment }, 0, cell.Story.Length);
            }
        }
    }

    /// <summary>A picture or an embedded object, kept with what it was made from.</summary>
    public class InlineShape
    {
        public string FileName { get; internal set; }
        public string ClassType { get; internal set; }
        public bool DisplayAsIcon { get; internal set; }
        public string IconLabel { get; internal set; }
        public bool IsPicture { get; internal set; }
    }

    public class InlineShapes
    {
        private readonly Selection selection;

        internal InlineShapes(Selection selection) { this.selection = selection; }

        /// <summary>
        /// The shape is only recorded in the document's list and takes no place in the story's
        /// text, unlike Word, which inserts it at the range or selection; the Range and link
        /// arguments are ignored.
        /// </summary>
        private InlineShape Add(InlineShape shape)
        {
            if (!System.IO.File.Exists(shape.FileName)) throw new System.IO.FileNotFoundException(shape.FileName);
            selection.Document.Shapes.Add(shape);
            selection.Document.Saved = false;
            return shape;
        }

        public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
        {
            return Add(new InlineShape { FileName = FileName, IsPicture = true });
        }

        public InlineShape AddOLEObject(object ClassType = null, object FileName = null, object LinkToFile = null, object DisplayAsIcon = null,
            object IconFileName = null, object IconIndex = null, object IconLabel = null, object Range = null)
        {
            return Add(new InlineShape { ClassType = ClassType as string, FileName = (string)FileName, DisplayAsIcon = Equals(DisplayAsIcon, true), IconLabel = IconLabel as string });
        }
    }

    public class Hyperlinks : ComCollection<Hyperlink>
    {
        internal Hyperlinks(Document document, Func<List<Hyperlink>> list) : base(list) { }

        /// <summary>Links the anchor's range, whose text becomes TextToDisplay when one is given.</summary>
        public Hyperlink Add(object Anchor, object Address = null, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null, object Target = null)
        {
            var range = (Range)Anchor;
            if (TextToDisplay is string text) range.Text = text;
            var link = range.Story.Add(new Hyperlink(), range.Start, range.End);
            link.Address = Address as string;
            link.SubAddress = SubAddress as string;
            link.ScreenTip = ScreenTip as string;
            range.Document.ActiveWindow.Selection.Collapse(range.Story == range.Document.ActiveWindow.Selection.Story ? link.End : range.Document.ActiveWindow.Selection.Start);
            return link;
        }
    }

    public class Hyperlink : Anchor
    {
        public string Address { get; set; }
        public string SubAddress { get; set; }
        public string ScreenTip { get; set; }
        public string Name { get { return SubAddress ?? Address; } }
        public Range Range { get { return new Range(Story, Start, End); } }

        public string TextToDisplay
        {
            get { return Story.Substring(Start, End); }
            set { Story.Replace(Start, End, value); End = Start + value.Length; }
        }
    }

    public class Fields : ComCollection<Field>
    {
        private readonly Document document;

        internal Fields(Document document, Func<List<Field>> list) : base(list) { this.document = document; }

        /// <summary>A field at the range; a DOCVARIABLE field shows the value of its variable, whose
        /// name is quoted or ends at the first space.</summary>
        public Field Add(Range Range, object Type = null, object Text = null, object PreserveFormatting = null)
        {
            // Whatever Type is passed, the code is built as a DOCVARIABLE field, where Word builds
            // the code for that type; PreserveFormatting is ignored.
            var type = (WdFieldType)Type;
            string code = "DOCVARIABLE " + Text;
            string name = ((string)Text ?? "").Trim();
            if (name.Length > 1 && name.StartsWith("\"") && name.EndsWith("\"")) name = name.Substring(1, name.Length - 2);
            else name = name.Split(' ')[0];
            // A variable that does not exist gives an empty result here, while Word shows an error
            // text as the field's result.
            string result = document.Variables.Value(name) ?? "";
            Range.Text = result;
            var field = Range.Story.Add(new Field { Type = type, CodeText = code }, Range.Start, Range.Start + result.Length);
            return field;
        }
    }

    public class Field : Anchor
    {
        internal string CodeText;

        public WdFieldType Type { get; internal set; }
        public Range Code { get { return new Range(Story, Start, Start) { CodeText = CodeText }; } }
        public Range Result { get { return new Range(Story, Start, End); } }
    }

    public class Variables : ComCollection<Variable>
    {
        internal Variables() : base(new List<Variable>()) { }

        internal string Value(string name) { return Items.FirstOrDefault(v => v.Name == name)?.Value; }

        public Variable Add(string Name, object Value = null)
        {
            var variable = new Variable { Name = Name, Value = Value as string };
            Items.Add(variable);
            return variable;
        }
    }

    public class Variable
    {
        public string Name { get; internal set; }
        public string Value { get; set; }
    }

    public class Sections : ComCollection<Section>
    {
        internal Sections(List<Section> sections) : base(sections) { }
    }

    public class Section
    {
        private readonly List<HeaderFooter> headers;
        private readonly List<HeaderFooter> footers;

        internal Section(Document document)
        {
            // Each section has a single primary header and footer here; Word's Headers and Footers
            // also hold first-page and even-page entries.
            headers = new List<HeaderFooter> { new HeaderFooter(document, 1) };
            footers = new List<HeaderFooter> { new HeaderFooter(document, 4) };
        }

        public HeadersFooters Headers { get { return new HeadersFooters(headers); } }
        public HeadersFooters Footers { get { return new HeadersFooters(footers); } }
    }

    public class HeadersFooters : ComCollection<HeaderFooter>
    {
        internal HeadersFooters(List<HeaderFooter> list) : base(list) { }
    }

    public class HeaderFooter
    {
        internal readonly Story Story;
        internal readonly int Index;

        internal HeaderFooter(Document document, int index)
        {
            Index = index;
            Story = new Story(document, this, null, "");
        }

        public Range Range { get { return new Range(Story, 0, Story.Length); } }
    }

    public class Bookmarks
    {
        private readonly Story story;

        internal Bookmarks(Story story) { this.story = story; }

        /// <summary>Adding a bookmark under a name that exists moves it.</summary>
        public Bookmark Add(string Name, object Range = null)
        {
            var range = (Range)Range;
            foreach (var old in story.Anchored<Bookmark>().Where(b => b.Name == Name).ToList()) old.Story.Anchors.Remove(old);
            return range.Story.Add(new Bookmark { Name = Name }, range.Start, range.End);
        }

        public bool Exists(string Name) { return story.Anchored<Bookmark>().Any(b => b.Name == Name); }

        public Bookmark this[object Index] { get { return story.Anchored<Bookmark>().First(b => b.Name == (string)Index); } }
    }

    public class Bookmark : Anchor
    {
        public string Name { get; internal set; }
        public Range Range { get { return new Range(Story, Start, End); } }
    }

    public class Characters
    {
        private readonly Story story;

        internal Characters(Story story) { this.story = story; }

        public Range Last { get { return new Range(story, Math.Max(0, story.Length - 1), story.Length); } }
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>A document's properties by name; asking for one that is missing throws, as Office does.</summary>
    public class DocumentProperties : IEnumerable<DocumentProperty>
    {
        private readonly List<DocumentProperty> properties = new List<DocumentProperty>();

        public int Count { get { return properties.Count; } }

        public DocumentProperty this[object Index]
        {
            get
            {
                var property = properties.FirstOrDefault(p => p.Name == (string)Index);
                if (property == null) throw new ArgumentException("Value does not fall within the expected range.");
                return property;
            }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null)
        {
            var property = new DocumentProperty(this) { Name = Name, Value = Value };
            properties.Add(property);
            return property;
        }

        internal void Remove(DocumentProperty property) { properties.Remove(property); }

        public IEnumerator<DocumentProperty> GetEnumerator() { return properties.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DocumentProperty
    {
        private readonly DocumentProperties owner;

        internal DocumentProperty(DocumentProperties owner) { this.owner = owner; }

        public string Name { get; internal set; }
        public object Value { get; set; }

        public void Delete() { owner.Remove(this); }
    }
}
