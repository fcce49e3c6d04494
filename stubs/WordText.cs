// Stand-in for Word's text model behind Microsoft.Office.Interop.Word (Word belongs to Office and
// is not served). A story is a run of text (the body, a table cell, a header or footer); the
// things anchored in it (hyperlinks, fields, bookmarks, tables, formatting) move as it is edited.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public class Anchor
    {
        internal Story Story;
        internal int Start;
        internal int End;
        /// <summary>A zero-width anchor that text typed at its place goes after (a table).</summary>
        internal bool StaysOnInsert;
    }

    /// <summary>Bold, italic, underline and alignment given to a span of text.</summary>
    public class FormatRun : Anchor
    {
        public string Text { get { return Story.Substring(Start, End); } }
        public int Bold;
        public int Italic;
        public WdUnderline Underline;
        public WdParagraphAlignment? Alignment;
    }

    public class Story
    {
        internal readonly StringBuilder Text = new StringBuilder();
        internal readonly List<Anchor> Anchors = new List<Anchor>();
        internal readonly Document Document;
        internal readonly HeaderFooter HeaderFooter;
        internal readonly Cell Cell;

        internal Story(Document document, HeaderFooter headerFooter, Cell cell, string text)
        {
            Document = document;
            HeaderFooter = headerFooter;
            Cell = cell;
            Text.Append(text);
        }

        internal int Length { get { return Text.Length; } }

        internal IEnumerable<T> Anchored<T>() where T : Anchor { return Anchors.OfType<T>(); }

        internal IEnumerable<Table> Tables { get { return Anchored<Table>().OrderBy(t => t.Start); } }

        /// <summary>This story and the stories of the tables in it, depth first.</summary>
        internal IEnumerable<Story> WithCells()
        {
            yield return this;
            foreach (var table in Tables)
                foreach (var cell in table.AllCells)
                    foreach (var story in cell.Story.WithCells())
                        yield return story;
        }

        internal T Add<T>(T anchor, int start, int end) where T : Anchor
        {
            anchor.Story = this;
            anchor.Start = start;
            anchor.End = end;
            Anchors.Add(anchor);
            return anchor;
        }

        internal string Substring(int start, int end)
        {
            start = Math.Max(0, Math.Min(start, Length));
            end = Math.Max(start, Math.Min(end, Length));
            return Text.ToString(start, end - start);
        }

        private static int Move(int position, int start, int end, int length)
        {
            return position >= end ? position + length - (end - start) : position > start ? start + length : position;
        }

        internal void Replace(int start, int end, string text)
        {
            start = Math.Max(0, Math.Min(start, Length));
            end = Math.Max(start, Math.Min(end, Length));
            text = text ?? "";
            Text.Remove(start, end - start).Insert(start, text);
            int delta = text.Length - (end - start);
            foreach (var anchor in Anchors.ToArray())
            {
                bool wasEmpty = anchor.Start == anchor.End;
                bool insertAtStart = start == end && anchor.Start == start;
                if (anchor.Start > end || (anchor.Start == end && !(insertAtStart && anchor.StaysOnInsert)))
                    anchor.Start += delta;
                else if (anchor.Start > start)
                    anchor.Start = start + text.Length;
                if (anchor.End > end || (anchor.End == end && (start < end || (wasEmpty && !anchor.StaysOnInsert))))
                    anchor.End += delta;
                else if (anchor.End > start)
                    anchor.End = start + text.Length;
                anchor.End = Math.Max(anchor.Start, anchor.End);
                // A link or bookmark whose whole text was deleted goes with it.
                if (!wasEmpty && anchor.Start == anchor.End && !(anchor is Table) && text.Length == 0)
                    Anchors.Remove(anchor);
            }
            // The window's selection moves with the text, as anchors do.
            Selection selection = Document.ActiveWindow?.Selection;
            if (selection != null && selection.Story == this)
            {
                selection.start = Move(selection.start, start, end, text.Length);
                selection.end = Math.Max(selection.start, Move(selection.end, start, end, text.Length));
            }
            Document.Saved = false;
        }
    }

    public class Font
    {
        private readonly Range range;
        private int bold;
        private int italic;
        private WdUnderline underline;

        internal Font(Range range) { this.range = range; }

        /// <summary>
        /// A Font only remembers what was set on it, from zero, so reading Bold on a new Range.Font
        /// does not reflect the text's formatting as Word does.
        /// </summary>
        public int Bold { get { return bold; } set { bold = value; Apply(); } }
        public int Italic { get { return italic; } set { italic = value; Apply(); } }
        public WdUnderline Underline { get { return underline; } set { underline = value; Apply(); } }

        internal bool Styled { get { return bold != 0 || italic != 0 || underline != WdUnderline.wdUnderlineNone; } }

        internal void ApplyTo(Story story, int start, int end, WdParagraphAlignment? alignment)
        {
            if (start < end && (Styled || alignment != null))
                story.Add(new FormatRun { Bold = bold, Italic = italic, Underline = underline, Alignment = alignment }, start, end);
        }

        /// <summary>A font set on a range formats its text; a selection's font waits for typing.</summary>
        private void Apply()
        {
            // Word formats a non-empty selection at once when a font property is set; this stub
            // only applies it to text typed afterwards.
            if (range == null || range is Selection) return;
            foreach (var part in range.Parts()) ApplyTo(part.Story, part.Start, part.End, null);
        }
    }

    public class ParagraphFormat
    {
        private readonly Selection selection;
        private WdParagraphAlignment alignment;

        internal ParagraphFormat(Selection selection) { this.selection = selection; }

        /// <summary>An alignment set since the last typing, which the next typed text takes.</summary>
        internal bool Pending;

        /// <summary>On a selected column it aligns the column's cells; else the next typed text takes it.</summary>
        public WdParagraphAlignment Alignment
        {
            get { return alignment; }
            // In Word, setting Alignment aligns the selected paragraphs at once; here, outside a
            // selected column, it only waits for typed text.
            set { alignment = value; if (selection.Column != null) selection.Column.Align(value); else Pending = true; }
        }
    }

    public class Range
    {
        internal Story Story;
        internal int start;
        internal int end;
        internal Table OwnerTable;
        internal Row OwnerRow;
        internal string CodeText;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            this.start = start;
            this.end = end;
        }

        public virtual int Start { get { return start; } set { start = value; } }
        public virtual int End { get { return end; } set { end = value; } }

        public Document Document { get { return Story.Document; } }
        public Application Application { get { return Document.Application; } }
        public Range FormattedText { get { return this; } }
        public Font Font { get { return new Font(this); } }
        public Find Find { get { return new Find(this); } }
        public ListFormat ListFormat { get { return new ListFormat(Story.Document.Application.SelectionOf(Story.Document)); } }
        public RangeInformation Information { get { return new RangeInformation(this); } }

        /// <summary>The cell stories a table or row range spans, or the range itself.</summary>
        internal IEnumerable<Range> Parts()
        {
            if (OwnerRow != null) return OwnerRow.CellList.Select(c => c.Range);
            if (OwnerTable != null) return OwnerTable.AllCells.Select(c => c.Range);
            return new[] { this };
        }

        private IEnumerable<T> AnchoredIn<T>() where T : Anchor
        {
            return Parts().SelectMany(p => p.Story.WithCells().SelectMany(s => s.Anchored<T>()
                .Where(a => s != p.Story || (a.Start < p.End && a.End > p.Start) || (a.Start == a.End && a.Start >= p.Start && a.Start <= p.End))))
                .OrderBy(a => a.Start).ToList();
        }

        public string Text
        {
            get { return CodeText ?? string.Concat(Parts().Select(p => p.Story.Substring(p.Start, p.End))); }
            set
            {
                Story.Replace(Start, End, value);
                End = Start + (value ?? "").Length;
            }
        }

        public Hyperlinks Hyperlinks { get { return new Hyperlinks(Document, () => AnchoredIn<Hyperlink>().ToList()); } }
        public Fields Fields { get { return new Fields(Document, () => AnchoredIn<Field>().ToList()); } }
        public Tables Tables
        {
            get
            {
                if (OwnerTable != null) return new Tables(Story, () => new List<Table> { OwnerTable });
                int s = Start, e = End;
                return new Tables(Story, () => Story.Tables.Where(t => t.Start >= s && t.Start <= e).ToList());
            }
        }
        public Cells Cells { get { return new Cells(Parts().SelectMany(p => p.Story.Cell != null && OwnerTable == null && OwnerRow == null ? new[] { p.Story.Cell } : new Cell[0]).Concat(OwnerTable != null ? OwnerTable.AllCells : OwnerRow != null ? OwnerRow.CellList : new List<Cell>()).ToList()); } }

        public void Select()
        {
            Document.Application.SelectionOf(Document).SetRange(Story, Start, End);
        }

        public void Delete()
        {
            if (OwnerTable != null)
            {
                OwnerTable.Story.Anchors.Remove(OwnerTable);
                return;
            }
            Story.Replace(Start, End, "");
            End = Start;
        }

        public void InsertAfter(string text)
        {
            Story.Replace(End, End, text);
            End += text.Length;
        }

        /// <summary>Inserts the text of the file before this range.</summary>
        public void ImportFragment(string FileName, bool MatchDestination = false)
        {
            // The file is inserted as UTF-8 plain text, whereas Word imports a document with its
            // formatting; ExportFragment likewise ignores its Format and writes plain text.
            Story.Replace(Start, Start, System.IO.File.ReadAllText(FileName, Encoding.UTF8));
        }

        /// <summary>Writes this range's text to the file.</summary>
        public void ExportFragment(string FileName, WdSaveFormat Format)
        {
            System.IO.File.WriteAllText(FileName, Text, new UTF8Encoding(false));
        }
    }

    public class RangeInformation
    {
        private readonly Range range;

        internal RangeInformation(Range range) { this.range = range; }

        public dynamic this[WdInformation type]
        {
            get
            {
                // Only wdHeaderFooterType is answered and any other item throws, while Word
                // answers many kinds.
                if (type != WdInformation.wdHeaderFooterType) throw new NotSupportedException(type.ToString());
                HeaderFooter headerFooter = range.Story.HeaderFooter;
                for (Story s = range.Story; headerFooter == null && s.Cell != null; s = s.Cell.Table.Story) headerFooter = s.HeaderFooter;
                return headerFooter == null ? -1 : headerFooter.Index;
            }
        }
    }

    public class Selection : Range
    {
        private readonly Font font;
        private readonly ParagraphFormat paragraphFormat;
        /// <summary>The column that Column.Select chose, until the selection moves.</summary>
        internal Column Column;

        internal Selection(Story story) : base(story, 0, 0)
        {
            font = new Font(this);
            paragraphFormat = new ParagraphFormat(this);
        }

        public new Font Font { get { return font; } }
        public ParagraphFormat ParagraphFormat { get { return paragraphFormat; } }
        public Range Range { get { return new Range(Story, Start, End); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(this); } }
        public new Hyperlinks Hyperlinks { get { return base.Hyperlinks; } }
        public HeaderFooter HeaderFooter { get { return Story.HeaderFooter; } }

        public new Tables Tables
        {
            get
            {
                if (Story.Cell != null) return new Tables(Story, () => new List<Table> { Story.Cell.Table });
                return base.Tables;
            }
        }

        internal void SetRange(Story story, int start, int end)
        {
            Story = story;
            Column = null;
            this.start = Math.Max(0, Math.Min(start, story.Length));
            this.end = Math.Max(this.start, Math.Min(end, story.Length));
            Document.Application.OnSelectionChange(this);
        }

        internal void Collapse(int position) { SetRange(Story, position, position); }

        /// <summary>Shrinks the selection to its start, or to its end with wdCollapseEnd.</summary>
        public void Collapse(object Direction = null) { Collapse(Equals(Direction, WdCollapseDirection.wdCollapseEnd) ? End : Start); }

        /// <summary>Replaces the selection with the text; a line break becomes a paragraph mark.</summary>
        public void TypeText(string Text)
        {
            string text = (Text ?? "").Replace("\r\n", "\r").Replace('\n', '\r');
            if (Document.Application.BulletDefault && (Start == 0 || Story.Text[Start - 1] == '\r') && text.Length > 0 && text[0] != '\r')
                text = "\u2022 " + text;
            int at = Start;
            Story.Replace(Start, End, text);
            font.ApplyTo(Story, at, at + text.Length, paragraphFormat.Pending ? paragraphFormat.Alignment : Story.Cell?.Alignment);
            paragraphFormat.Pending = false;
            Collapse(at + text.Length);
        }

        public void TypeParagraph() { TypeText("\r"); }

        public new void InsertAfter(string Text)
        {
            int start = Start, end = End;
            Story.Replace(end, end, Text);
            SetRange(Story, start, end + Text.Length);
        }

        public void Delete(ref object Unit, ref object Count)
        {
            // Unit and Count are ignored, so only the selection or one character goes; Word
            // deletes Count units.
            if (Start == End) Story.Replace(Start, Start + 1, "");
            else Story.Replace(Start, End, "");
            Collapse(Start);
        }

        /// <summary>Going to the last line puts the cursor at its start; a paragraph is a line.</summary>
        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name)
        {
            // What, Count and Name are ignored: it goes to the start of the body's first or last
            // paragraph, where Word's GoTo honours many targets.
            Story body = Document.Body;
            int last = body.Length < 2 ? 0 : body.Text.ToString().LastIndexOf('\r', body.Length - 2) + 1;
            if (Equals(Which, WdGoToDirection.wdGoToFirst)) last = 0;
            SetRange(body, last, last);
            return Range;
        }

        /// <summary>To the end of the line, before its paragraph mark.</summary>
        public int EndKey(ref object Unit, ref object Extend)
        {
            // Unit and Extend are ignored and it returns 1, whereas Word returns the number of
            // characters moved.
            int mark = Story.Text.ToString().IndexOf('\r', End);
            Collapse(mark < 0 ? Story.Length : mark);
            return 1;
        }

        /// <summary>One line down: out of a table below it, or to the start of the next paragraph.</summary>
        public int MoveDown(object Unit = null, object Count = null, object Extend = null)
        {
            // Unit, Count and Extend are ignored and the result is always 1, while Word's MoveDown
            // returns how many units it moved.
            if (Story.Cell != null)
            {
                Table table = Story.Cell.Table;
                SetRange(table.Story, table.Start, table.Start);
                return 1;
            }
            int next = Story.Text.ToString().IndexOf('\r', End);
            Collapse(next < 0 ? Story.Length : Math.Min(next + 1, Math.Max(0, Story.Length - 1)));
            return 1;
        }

        public void InsertFile(string FileName, object Range = null, object ConfirmConversions = null, object Link = null, object Attachment = null)
        {
            // The file is typed in as UTF-8 text, not converted from its format as in Word; the
            // other arguments are ignored.
            TypeText(System.IO.File.ReadAllText(FileName, Encoding.UTF8));
        }

        /// <summary>
        /// Pastes the stub's ClipboardText, not the system clipboard as Word does; PasteAndFormat
        /// ignores its Type.
        /// </summary>
        public void Paste() { TypeText(Document.Application.ClipboardText ?? ""); }

        public void PasteAndFormat(WdRecoveryType Type) { Paste(); }
    }

    public class Find
    {
        private readonly Range range;

        internal Find(Range range) { this.range = range; }

        public string Text { get; set; }
        public Replacement Replacement { get; } = new Replacement();

        public void ClearFormatting() { }

        /// <summary>"^p" stands for the paragraph mark "\r"; a line feed is not one.</summary>
        private static string Special(string text)
        {
            // Other special codes such as "^t" stay literal here, while Word translates them.
            return (text ?? "").Replace("^p", "\r");
        }

        /// <summary>Finds the text in the range; with wdReplaceAll every match is replaced.</summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null, object MatchAlefHamza = null,
            object MatchControl = null)
        {
            // Matching is ordinal and case-sensitive, MatchCase, MatchWholeWord, MatchWildcards,
            // Forward, Wrap and Format are ignored, and a match leaves the range unmoved, whereas
            // Word makes the range or selection the found text.
            string what = Special(FindText as string ?? Text);
            string with = Special(ReplaceWith as string ?? Replacement.Text);
            if (what.Length == 0) return false;
            bool all = Equals(Replace, WdReplace.wdReplaceAll);
            bool found = false;
            foreach (var part in range.Parts())
            {
                int end = part.Story == range.Story && range.OwnerTable == null ? range.End : part.Story.Length;
                int at = part.Story.Text.ToString().IndexOf(what, part.Start, Math.Max(0, end - part.Start), StringComparison.Ordinal);
                while (at >= 0)
                {
                    found = true;
                    if (Replace == null || Equals(Replace, WdReplace.wdReplaceNone)) return true;
                    part.Story.Replace(at, at + what.Length, with);
                    end += with.Length - what.Length;
                    if (!all) return true;
                    int from = at + with.Length;
                    at = from > end ? -1 : part.Story.Text.ToString().IndexOf(what, from, end - from, StringComparison.Ordinal);
                }
            }
            return found;
        }
    }

    public class Replacement
    {
        public string Text { get; set; }
        public void ClearFormatting() { }
    }

    /// <summary>Bullets: while they are on, each paragraph typed starts with a bullet.</summary>
    public class ListFormat
    {
        private readonly Selection selection;

        internal ListFormat(Selection selection) { this.selection = selection; }

        /// <summary>
        /// Sets an application-wide flag that puts a bullet and a space before paragraphs typed
        /// later, instead of bulleting the range's paragraphs as Word does.
        /// </summary>
        public void ApplyBulletDefault(object DefaultListBehavior = null) { selection.Document.Application.BulletDefault = true; }

        public void RemoveNumbers(object NumberType = null) { selection.Document.Application.BulletDefault = false; }
    }
}
