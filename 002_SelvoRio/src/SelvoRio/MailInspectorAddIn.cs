/*
 * Drives the Word editor of an open Outlook mail inspector to type styled text, replace text,
 * build bullet lists and tables, insert files or pictures, add attachments and send the mail. Each
 * public operation creates a ComRegistry, reaches the Word document or selection through the mail
 * item, its inspector and the inspector's WordEditor, registers every COM object it touches and
 * calls ReleaseAll in a finally block. InsertText is the shared building block: InsertText0,
 * InsertNewLine, InsertList and InsertTable all type through it, so alignment and font styling are
 * set only in ApplyAlignment, ApplyStyle and ResetStyle. Content that can't be placed inline goes
 * through AttachAsFile, which writes a temporary file and adds it to the mail.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using AbstractNorlaniaAddIn;
using OfficeGlobals;

namespace SelvoRio
{
    public class MailInspectorAddIn : AbstractInspectorAddIn
    {
        public MailInspectorAddIn(WebContext webContext, AbstractNorlaniaAddIn.Ribbon ribbon, ISideBar sideBar, Inspector inspector) : base(webContext, ribbon, sideBar, inspector) { }

////   MailItem + Selection   ////////////////////////////////////////////////

        public MailItem ThisMailItem(ComRegistry com) {
            // The as-cast gives null when the inspector's item is not a MailItem. ThisDocument,
            // AttachAsFile and SendMail use the result directly, so they expect a mail item.
            return ThisContextItem(com) as MailItem;
        }

        public Microsoft.Office.Interop.Word.Document ThisDocument(ComRegistry com) {
            // Outlook exposes the mail body editor as Inspector.WordEditor, typed as object, so it
            // is cast to a Word Document. Both the inspector and the editor are registered so that
            // ReleaseAll frees them.
            return (Microsoft.Office.Interop.Word.Document)com.Register(com.Register<Inspector>(ThisMailItem(com).GetInspector).WordEditor);
        }

        public Microsoft.Office.Interop.Word.Selection ThisSelection(ComRegistry com) {
            // The selection comes from the Word application behind the mail editor and marks where
            // later typing and inserts land.
            return com.Register<Microsoft.Office.Interop.Word.Selection>(com.Register<Microsoft.Office.Interop.Word.Application>(ThisDocument(com).Application).Selection);
        }


        public override int GetItemType() { return ItemHeaderDTO.ITEM_TYPE_MAIL; }

        public override void CreateNewDocument(BlobDTO blob) {
            Log.Debug("CreateNewDocument: " + blob.filename);
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.InsertMailContent(com, ThisMailItem(com), blob);
            } finally { com.ReleaseAll(); }

            // The main explorer is activated only after the COM references have been released.
            Globals.ThisAddIn.MainExplorer.Activate();
        }


////   Coverage   ////////////////////////////////////////////////////////////
    
        public override void SelectAll() {
            Log.Debug("SelectAll");
            ComRegistry com = new ComRegistry();
            try {
                // Selecting the document's Content range selects the whole mail body.
                com.Register<Microsoft.Office.Interop.Word.Range>(ThisDocument(com).Content).Select();
            } finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Null text or a null DTO is ignored. Empty text still sets alignment and style without
        /// typing anything, and InsertNewLine uses that to reset formatting at the cursor.
        /// </summary>
        public override void InsertText(TextDTO styledText) {
            if (styledText == null)
                return;
            if (styledText.text == null)
                return;
            string insertText = styledText.text.ConvertCRLFToNewLines();
            Log.Debug("InsertText: " + insertText);
            ComRegistry com = new ComRegistry();
            try {
                Microsoft.Office.Interop.Word.Selection selection = ThisSelection(com);
                if (selection == null)
                    return;
                // Alignment and style go on the selection before typing so the new text picks them
                // up. ResetStyle then clears them so later typing at the cursor comes out plain.
                ApplyAlignment(selection, styledText);
                ApplyStyle(selection, styledText);
                if (!string.IsNullOrEmpty(styledText.text))
                    selection.TypeText(insertText);
                ResetStyle(selection, styledText);
            } finally { com.ReleaseAll(); }
        }

        public override void InsertText0(string text) {
            InsertText(new TextDTO(TextDTO.ALIGN_NONE, TextDTO.STYLE_NONE, text));
        }

        /// <summary>
        /// With clearFormatting, the second call passes empty text with ALIGN_LEFT and STYLE_PLAIN.
        /// Nothing is typed, but the new paragraph is left-aligned and has bold, italic and
        /// underline switched off.
        /// </summary>
        public override void InsertNewLine(bool clearFormatting) {
            InsertText(new TextDTO(TextDTO.ALIGN_NONE, TextDTO.STYLE_NONE, Environment.NewLine));
            if (clearFormatting)
                InsertText(new TextDTO(TextDTO.ALIGN_LEFT, TextDTO.STYLE_PLAIN, ""));
        }

        /// <summary>
        /// Only left, center and right are handled. Any other value, ALIGN_NONE included, leaves
        /// the paragraph alignment as it is.
        /// </summary>
        private void ApplyAlignment(Microsoft.Office.Interop.Word.Selection selection, TextDTO styledText) {
            switch (styledText.align) {
                case TextDTO.ALIGN_LEFT:
                    selection.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphLeft;
                    break;
                case TextDTO.ALIGN_CENTER:
                    selection.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter;
                    break;
                case TextDTO.ALIGN_RIGHT:
                    selection.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphRight;
                    break;
            }
        }

        /// <summary>
        /// The flags are tested as bits. All three attributes are cleared first, then set by bit,
        /// so flags with the bold and underline bits set give bold 1, italic 0 and single
        /// underline. STYLE_NONE leaves the font untouched.
        /// </summary>
        private void ApplyStyle(Microsoft.Office.Interop.Word.Selection selection, TextDTO styledText) {
            if (styledText.styleFlags == TextDTO.STYLE_NONE)
                return;
            selection.Font.Bold = 0;
            selection.Font.Italic = 0;
            selection.Font.Underline = Microsoft.Office.Interop.Word.WdUnderline.wdUnderlineNone;
            if ((styledText.styleFlags & TextDTO.STYLE_BOLD) != 0)
                selection.Font.Bold = 1;
            if ((styledText.styleFlags & TextDTO.STYLE_ITALIC) != 0)
                selection.Font.Italic = 1;
            if ((styledText.styleFlags & TextDTO.STYLE_UNDERLINE) != 0)
                selection.Font.Underline = Microsoft.Office.Interop.Word.WdUnderline.wdUnderlineSingle;
        }

        /// <summary>
        /// STYLE_NONE skips the reset as well, so unstyled text keeps whatever formatting the
        /// cursor already had.
        /// </summary>
        private void ResetStyle(Microsoft.Office.Interop.Word.Selection selection, TextDTO styledText) {
            if (styledText.styleFlags == TextDTO.STYLE_NONE)
                return;
            selection.Font.Bold = 0;
            selection.Font.Italic = 0;
            selection.Font.Underline = Microsoft.Office.Interop.Word.WdUnderline.wdUnderlineNone;
        }

        /// <summary>
        /// An empty search string is rejected. Empty newText is allowed and removes every match.
        /// Newlines are normalised first so the "\r" rewrite below sees Environment.NewLine.
        /// </summary>
        public override void ReplaceText(string oldText, string newText) {
            if (string.IsNullOrEmpty(oldText))
                return; 
            if (newText == null)
                return;
            oldText = oldText.ConvertCRLFToNewLines();
            newText = newText.ConvertCRLFToNewLines();
            Log.Debug("ReplaceText: " + oldText + " -> " + newText);
            ComRegistry com = new ComRegistry();
            try {
                Microsoft.Office.Interop.Word._Document doc = ThisDocument(com);
                Microsoft.Office.Interop.Word.Find find = com.Register<Microsoft.Office.Interop.Word.Find>(com.Register<Microsoft.Office.Interop.Word.Range>(doc.Content).Find);
                // Word's Find object keeps formatting criteria between searches, so they are
                // cleared to stop earlier settings from restricting matches.
                find.ClearFormatting();
                // Word marks a paragraph break with "\r", in the search text as in the replacement
                // text, so each newline is rewritten to "\r".
                find.Text = oldText.Replace(Environment.NewLine, "\r");
                com.Register<Microsoft.Office.Interop.Word.Replacement>(find.Replacement).ClearFormatting();
                com.Register<Microsoft.Office.Interop.Word.Replacement>(find.Replacement).Text = newText.Replace(Environment.NewLine, "\r");
                // wdReplaceAll replaces every match in the document content, and wdFindContinue
                // lets the search wrap past the end.
                find.Execute(Replace: WdReplace.wdReplaceAll, Wrap: WdFindWrap.wdFindContinue);
            } finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Null or empty lists do nothing. Each item is typed through InsertText and followed by a
        /// paragraph mark, so three items give three bulleted paragraphs and leave the cursor in a
        /// fourth, empty paragraph.
        /// </summary>
        public override void InsertList(TextDTO[] list) {
            if (list == null || list.Length == 0)
                return;
            ComRegistry com = new ComRegistry();
            try {
                Microsoft.Office.Interop.Word.Selection selection = ThisSelection(com);
                if (selection == null)
                    return;
                Log.Debug("InsertList: " + list.Length);
                Microsoft.Office.Interop.Word.ListFormat listFormat = com.Register<Microsoft.Office.Interop.Word.ListFormat>(com.Register<Microsoft.Office.Interop.Word.Range>(selection.Range).ListFormat);
                listFormat.ApplyBulletDefault();
                for (int i = 0; i < list.Length; i++) {
                    InsertText(list[i]);
                    selection.TypeParagraph();
                }
                // The selection has moved by now, so the ListFormat is fetched again from the
                // current range. Its bullet is removed so the paragraph after the list is not
                // bulleted.
                listFormat = com.Register<Microsoft.Office.Interop.Word.ListFormat>(com.Register<Microsoft.Office.Interop.Word.Range>(selection.Range).ListFormat);
                listFormat.RemoveNumbers(WdNumberType.wdNumberParagraph);
            } finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Column count is headers.Length, so headers must be present. The table starts with one
        /// header row, and each data row is appended under it. The same Selection object is reused
        /// throughout, because every Select call moves it.
        /// </summary>
        public override void InsertTable(TextDTO[] headers, TextDTO[][] data) {
            ComRegistry com = new ComRegistry();
            try {
                Microsoft.Office.Interop.Word.Selection selection = ThisSelection(com);
                if (selection == null)
                    return;
                Log.Debug("InsertTable: " + (data == null ? 0 : data.Length));
                // Any selected content is deleted first, so the table takes its place.
                com.Register<Microsoft.Office.Interop.Word.Range>(selection.Range).Delete();
                Microsoft.Office.Interop.Word.Tables docTables = com.Register<Microsoft.Office.Interop.Word.Tables>(com.Register<Microsoft.Office.Interop.Word.Document>(com.Register<Microsoft.Office.Interop.Word.Range>(selection.Range).Document).Tables);
                Microsoft.Office.Interop.Word.Range selRange = com.Register<Microsoft.Office.Interop.Word.Range>(selection.Range);
                Microsoft.Office.Interop.Word.Table table = com.Register<Microsoft.Office.Interop.Word.Table>(docTables.Add(selRange, 1, headers.Length, WdDefaultTableBehavior.wdWord9TableBehavior, WdAutoFitBehavior.wdAutoFitWindow));
                // Gridlines are turned on in the active window's view so the table's cell borders
                // are visible while editing.
                com.Register<Microsoft.Office.Interop.Word.View>(com.Register<Microsoft.Office.Interop.Word.Window>(com.Register<Microsoft.Office.Interop.Word.Application>(table.Application).ActiveWindow).View).TableGridlines = true;
                table.ApplyStyleHeadingRows = true;
                table.ApplyStyleLastRow = false;
                table.ApplyStyleFirstColumn = true;
                table.ApplyStyleLastColumn = false;
                table.ApplyStyleRowBands = true;
                table.ApplyStyleColumnBands = false;
                for (int i = 0; i < headers.Length; i++) {
                    com.Register<Microsoft.Office.Interop.Word.Range>(com.Register<Microsoft.Office.Interop.Word.Cell>(com.Register<Microsoft.Office.Interop.Word.Cells>(com.Register<Microsoft.Office.Interop.Word.Row>(com.Register<Microsoft.Office.Interop.Word.Rows>(table.Rows)[1]).Cells)[i + 1]).Range).Select();
                    InsertText(headers[i]);
                }
                Microsoft.Office.Interop.Word.Row headerRow = com.Register<Microsoft.Office.Interop.Word.Row>(com.Register<Microsoft.Office.Interop.Word.Rows>(table.Rows)[1]);
                // Bold is set on the whole header row after its text is typed. InsertText's
                // ResetStyle would otherwise have cleared bold for styled headers.
                com.Register<Microsoft.Office.Interop.Word.Font>(com.Register<Microsoft.Office.Interop.Word.Range>(headerRow.Range).Font).Bold = 1;
                for (int i = 0; i < headers.Length; i++) {
                    Microsoft.Office.Interop.Word.Column column = com.Register<Microsoft.Office.Interop.Word.Column>(com.Register<Microsoft.Office.Interop.Word.Columns>(table.Columns)[i + 1]);
                    column.Select();
                    // After column.Select() the shared selection spans the whole column, so each
                    // header's alignment is applied to every cell below it.
                    ApplyAlignment(selection, headers[i]);
                }
                for (int i = 0; data != null && i < data.Length; i++) {
                    Microsoft.Office.Interop.Word.Row row = com.Register<Microsoft.Office.Interop.Word.Row>(com.Register<Microsoft.Office.Interop.Word.Rows>(table.Rows).Add(Type.Missing));
                    // Cells beyond the header count are dropped, and short rows leave trailing
                    // cells empty. With three headers, a five-cell row fills three cells and a
                    // two-cell row leaves the third cell blank.
                    for (int j = 0; j < Math.Min(data[i].Length, headers.Length); j++) {
                        Microsoft.Office.Interop.Word.Cell cell = com.Register<Microsoft.Office.Interop.Word.Cell>(com.Register<Microsoft.Office.Interop.Word.Cells>(row.Cells)[j + 1]);
                        com.Register<Microsoft.Office.Interop.Word.Range>(cell.Range).Select();
                        // The caller's DTO is changed to ALIGN_NONE so the column alignment set
                        // above is not overridden per cell.
                        data[i][j].align = TextDTO.ALIGN_NONE;
                        InsertText(data[i][j]);
                    }
                }
                // After the loop the table has 1 + data.Length rows, with the header in row 1. For
                // example, three data rows give a last row of 4, and the first cell of that row is
                // selected. Without data only the header row is there.
                com.Register<Microsoft.Office.Interop.Word.Cell>(table.Cell(1 + (data == null ? 0 : data.Length), 1)).Select();
                // From the first cell of the last row, moving down one line takes the cursor out
                // of the table so later inserts follow it.
                selection.MoveDown(Unit: WdUnits.wdLine, Count: 1, Extend: Type.Missing);
            } finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Content without bytes is ignored. The branches are checked in order, so asIcon wins over
        /// any file type. Text and Word files are inserted inline from a temporary file, images
        /// become inline pictures, and everything else becomes an attachment.
        /// </summary>
        public override void InsertObject(BlobDTO blob) {
            if (blob.contentAsByteArray == null)
                return;
            Log.Debug("InsertObject: " + blob.filename + ", size: " + blob.contentAsByteArray.Length + " bytes, asIcon: " + blob.asIcon);
            ComRegistry com = new ComRegistry();
            try {
                Microsoft.Office.Interop.Word.Selection selection = ThisSelection(com);
                if (selection == null || com.Register<Microsoft.Office.Interop.Word.Range>(selection.Range) == null)
                    return;
                if (blob.asIcon) {
                    AttachAsFile(blob);
                } else if (blob.filename.IsTextFile()) {
                    selection.InsertFile(FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray, true), Type.Missing, Type.Missing, Type.Missing, false);
                } else if (blob.filename.IsWordFile()) {
                    selection.InsertFile(FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray, true), Type.Missing, Type.Missing, Type.Missing, false);
                } else if (blob.filename.IsImageFile()) {
                    com.Register<InlineShape>(com.Register<InlineShapes>(selection.InlineShapes).AddPicture(FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray, true)));
                } else {
                    AttachAsFile(blob);
                }
            } finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// The bytes go to a temporary file. It is added by value at position 1, with the blob's
        /// own filename as the display name, and deleted once the COM references are released.
        /// </summary>
        private void AttachAsFile(BlobDTO blobDTO) {
            if (blobDTO.contentAsByteArray == null)
                return;
            Log.Debug("AttachAsFile: " + blobDTO.filename + ", size: " + blobDTO.contentAsByteArray.Length + " bytes");
            string filename = FileUtil.NewTempFile(blobDTO.filename, blobDTO.contentAsByteArray, false);
            Log.Trace("    => " + filename);
            ComRegistry com = new ComRegistry();
            try {
                com.Register<Attachment>(com.Register<Attachments>(ThisMailItem(com).Attachments).Add(
                    filename,
                    Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                    1,
                    blobDTO.filename
                ));
            } finally {
                com.ReleaseAll();
            }
            // An olByValue attachment stores its own copy of the file content, so the temporary
            // file can be deleted afterwards.
            FileUtil.DeleteTempFile(filename, true);
        }


////   Command   //////////////////////////////////////////////////////////////

        public override void SendMail() {
            ComRegistry com = new ComRegistry();
            try {
                // A mail already sent is left alone. An unsaved one is saved before Send is
                // called.
                _MailItem mail = ThisMailItem(com);
                if (mail.Sent)
                    return;
                if (!mail.Saved)
                    mail.Save();
                mail.Send();
            } finally { com.ReleaseAll(); }
        }
    }
}
