/*
 * Connects one Word window to the AbstractAddIn contract by overriding its operations. These cover
 * saving to a byte blob, opening or resetting the document, clearing and navigating, inserting
 * styled text, lists, tables, hyperlinks, fields and files, and reporting selection changes. Every
 * operation builds its own ComRegistry, passes the COM objects it reads through Register, and
 * calls ReleaseAll in a finally block, so COM references never outlive one call. Inserted
 * hyperlinks carry the Base64 form of an anchor as their sub-address. ModifyHyperlink and
 * RemoveHyperlink encode the anchor the same way to find them, and OnSelectionChange decodes
 * hyperlink names back into anchors. The DEBUG_DOCVAR flag decides which group of handlers does
 * any work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using word = Microsoft.Office.Interop.Word;
using core = Microsoft.Office.Core;
using tools = Microsoft.Office.Tools;
using office = Microsoft.Office.Core;

using Microsoft.Office.Interop.Word;
using AbstractNorlaniaAddIn;
using System.Windows.Forms;
using WelsaTec.Properties;

namespace WelsaTec
{
    /// <summary>
    /// Word implementation of AbstractAddIn; all state it uses (window, side bar, web context,
    /// ribbon) is handed to the base constructor.
    /// </summary>
    public class DocumentAddIn : AbstractAddIn
    {
        public DocumentAddIn(
            WebContext webContext,
            Ribbon ribbon,
            ISideBar sideBar,
            Window window)
            : base(
            webContext, 
              ribbon,
              sideBar,
            window) 
        {
            // The side bar name is the registry application title followed directly by the
            // resource title, with no separator between them.
            this.SideBar.Name = RegistryUtil.AppTitle + Resources.title;
        }

        /// <summary>
        /// Bit 2 of the feature mask: with it the list, table, close and selection handlers run,
        /// without it the open, hyperlink, replace and object handlers.
        /// </summary>
        private static bool DEBUG_DOCVAR
        {
            get { return AddInUtil.FeatureDebugDocVar; }
        }

        /// <summary>
        /// Casts the base window to a Word Window and registers its Application, so each call adds
        /// one more reference for the caller's registry to release.
        /// </summary>
        public word._Application ThisApplication(ComRegistry com)
        {
            return com.Register(((Window)base.Window).Application); 
        }
        /// <summary>
        /// The Selection object follows whatever is currently selected in the window, so later
        /// Select calls change what an earlier returned object refers to.
        /// </summary>
        public word.Selection ThisSelection(ComRegistry com)
        {
            return com.Register(((Window)base.Window).Selection);
        }
        /// <summary>
        /// Returns null instead of throwing when reading the window's Document fails; CloseDocument
        /// relies on that null to stop early.
        /// </summary>
        public word._Document ThisDocument(ComRegistry com)
        {
            try
            {
                return com.Register(((Window)base.Window).Document);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs only when DEBUG_DOCVAR is set. It gathers the selection's anchor, any
        /// document-variable field name, the anchors in the first selected table and that table's
        /// index, then hands all four to SendSelectionChangedEvent; null means "none found" for
        /// each.
        /// </summary>
        public void OnSelectionChange(word.Selection selection)
        {
            if(DEBUG_DOCVAR) {
                ComRegistry com = new ComRegistry();
                try
                {
                    string anchor = null;
                    // Takes the first hyperlink in the selection whose Name decodes to a non-null
                    // value; later hyperlinks are ignored, and anchor stays null if none decodes.
                    foreach(var hl in com.list<word.Hyperlink>(com.Register(selection.Hyperlinks)))
                    {
                        string subAddr = hl.Name.FromBase64();
                        if(subAddr != null)
                        {
                            anchor = subAddr;
                            break;
                        }
                    }

                    // Is there a docVar field somewhere in the selection ?
                    string docVariableFieldName = WordUtil.GetSelectedDocVariableFieldName(com, ThisDocument(com), selection);

                    // Compute the list of hyperlinks in the first table within the selection
                    List<string> anchorsInTable = null;
                    // Only the first table touched by the selection is examined, even when several
                    // are selected.
                    Table tbl = WordUtil.FirstTableInSelection(com, selection);
                    if(tbl != null)
                    {
                        // The list is created only when a table exists, so the event gets null for
                        // "no table" and an empty array for "a table without anchors".
                        anchorsInTable = new List<string>();
                        foreach(var hl in com.list<word.Hyperlink>(com.Register(com.Register(tbl.Range).Hyperlinks)))
                        {
                            string subAddr = hl.Name.FromBase64();
                            if(subAddr != null)
                            {
                                anchorsInTable.Add(subAddr);
                            }
                        }
                    }

                    // Compute the table index
                    int? tableIndex = null;
                    if(tbl != null)
                    {
                        // Index of the table within the document as computed by WordUtil; null
                        // means it could not be located.
                        tableIndex = WordUtil.GetTableIndex(com, ThisDocument(com), tbl);
                        if(tableIndex == null)
                        {
                            // -1 still tells the receiver a table is selected while marking its
                            // position unknown.
                            tableIndex = -1;
                            Log.Error($"Unable to compute table index", null);
                        }
                    }

                    // anchorsInTable?.ToArray() keeps the null-versus-empty distinction set up
                    // above.
                    base.SendSelectionChangedEvent(anchor, tableIndex, anchorsInTable?.ToArray(), docVariableFieldName);
                }
                finally { com.ReleaseAll(); }
            }
        }

        /// <summary>
        /// Looks up the task pane attached to this window's side bar and shows or hides only that
        /// pane.
        /// </summary>
        public override void SetSideBarVisible(bool visible) {
            tools.CustomTaskPane customTaskPane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(
                Window
            );
            customTaskPane.Visible = visible;
        }

        public override void ClearContent() {
            // Selecting the whole content first makes the argument-less Delete below remove the
            // entire document body.
            ComRegistry com = new ComRegistry();
            try
            {
                // select all in the document
                // and Typecharacter the first char to remove the selection
                com.Register(ThisDocument(com).Content).Select();
                word.Selection sel = ThisSelection(com);
                object unit = System.Reflection.Missing.Value;
                object count = System.Reflection.Missing.Value;
                // With unit and count both Missing, Selection.Delete deletes the selected range
                // rather than a number of characters.
                sel.Delete(ref unit, ref count);
            }
            finally { com.ReleaseAll(); }
        }

        public override void GotoEnd() {
            ComRegistry com = new ComRegistry();
            try
            {
                word.Selection sel = ThisSelection(com);
                // Jumping to the last line puts the cursor at its start; going to the end of that
                // line puts it at the end of the document, without changing its content.
                object what = word.WdGoToItem.wdGoToLine;
                object which = word.WdGoToDirection.wdGoToLast;
                object count = System.Reflection.Missing.Value;
                object missing = System.Reflection.Missing.Value;
                // Count is Missing, so with wdGoToLast Word jumps straight to the document's last
                // line.
                sel.GoTo(ref what, ref which, ref count, ref missing);
                object unit = word.WdUnits.wdLine;
                // EndKey with Extend left Missing moves the insertion point instead of extending
                // the selection.
                sel.EndKey(ref unit, ref missing);
            }
            finally { com.ReleaseAll(); }
        }

        public override bool IsSaveNeeded() {
            ComRegistry com = new ComRegistry();
            try
            {
                word._Document document = ThisDocument(com);
                // Saved is false once the document has unsaved changes. If ThisDocument returned
                // null, this line throws.
                return !document.Saved;
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Builds a target name from the document's current Name and saves through SaveAs. A
        /// ".docx" is appended unless the name already ends in ".xmo" or ".docx", so the result is
        /// always the XML document format. For example, "Document1" becomes "Document1.docx" and
        /// "report.doc" becomes "report.doc.docx".
        /// </summary>
        public override BlobDTO SaveForRibbonAction() {
            ComRegistry com = new ComRegistry();
            try
            {
                // user clicked in a ribbon button 
                // => automatic saveAs
                string currentDocFile = ThisDocument(com).Name;
                if(!currentDocFile.EndsWith(".xmo") && !currentDocFile.EndsWith(".docx"))
                {
                    currentDocFile = currentDocFile + ".docx";
                }
                return SaveAs(currentDocFile);
            }
            finally { com.ReleaseAll(); }
        }
    
        /// <summary>
        /// Picks the Word format from the text after the last dot and saves the document to a temp
        /// file with that extension. It reads the file back into memory and deletes it, returning
        /// the bytes under the caller's name. For example, "a.b.pdf" gives "pdf" and wdFormatPDF. A
        /// name with no dot uses the whole name as the extension.
        /// </summary>
        public override BlobDTO SaveAs(string filename) {
            Log.Debug($"DocumentAddIn.SaveAs( {filename}");

            // detect format from extension
            string[] tokens = filename.Split('.');
            string ext = tokens[tokens.Length-1];
            word.WdSaveFormat saveFormat;
            // Matching is exact and case-sensitive: "Report.DOCX" gives "DOCX" and falls to the
            // exception.
            switch(ext) {
                case "docx":
                case "xmo":  saveFormat = word.WdSaveFormat.wdFormatXMLDocument;  break;
                case "doc":  saveFormat = word.WdSaveFormat.wdFormatDocument;  break;
                case "pdf":  saveFormat = word.WdSaveFormat.wdFormatPDF;  break;
                case "odt":  saveFormat = word.WdSaveFormat.wdFormatOpenDocumentText;  break;
                case "html":  saveFormat = word.WdSaveFormat.wdFormatHTML;  break;
                case "mhtml":  saveFormat = word.WdSaveFormat.wdFormatWebArchive;  break;
                case "txt":  saveFormat = word.WdSaveFormat.wdFormatText;  break;
                case "xps":  saveFormat = word.WdSaveFormat.wdFormatXPS;  break;
                default:
                    // Thrown before the registry is created, so there is nothing to release.
                    throw new Exception("Unsupported format "+ext);
            }

            ComRegistry com = new ComRegistry();
            try
            {
                word._Document document = ThisDocument(com);

                // we save it on a temporary file with the right extension
                string tempFile = FileUtil.NewTempFile("document." + ext, null, true);
                if(Log.IsDebug) {
                    Log.Debug("document.SaveAs2( "+tempFile+", "+saveFormat);
                }
                // Like any Word SaveAs2, this rebinds the open document to the temp file;
                // AddToRecentFiles false keeps it out of Word's recent list.
                document.SaveAs2(tempFile, saveFormat, AddToRecentFiles: false);

                BlobDTO blob = new BlobDTO();
                blob.filename = filename;  // not tempFile
                // FileShare.ReadWrite lets the file be read while Word may still hold it open
                // after SaveAs2.
                using (FileStream fs = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    MemoryStream ms = new System.IO.MemoryStream();
                    // Copies the whole file into memory before the temp file is deleted, so the
                    // blob does not depend on it.
                    fs.CopyTo(ms);
                    blob.contentAsByteArray = ms.ToArray(); ;
                }
                FileUtil.DeleteTempFile(tempFile, true);
                
                return blob;
            }
            finally { com.ReleaseAll(); }
        }

        public override void CreateNewDocument(BlobDTO blob) {
            Log.Debug("CreateNewDocument()");
            ComRegistry com = new ComRegistry();
            try
            {
                // Writes the blob bytes to a temp file named after blob.filename and passes it to
                // WordUtil.ResetDocument with wdDoNotSaveChanges, so current edits are discarded
                // rather than saved.
                WordUtil.ResetDocument(com, Window, WdSaveOptions.wdDoNotSaveChanges, FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray));
            }
            finally { com.ReleaseAll(); }

            // focus on the sidebar
            SideBar.UserControl.Focus();
        }

        /// <summary>
        /// Does nothing when DEBUG_DOCVAR is set.
        /// </summary>
        public override void OpenDocument(BlobDTO blob, string baseUrl, string rawToken) {
            if(DEBUG_DOCVAR) {
                return;
            }

            Log.Info($@"OpenDocument {blob?.filename} {baseUrl}");
            ComRegistry com = new ComRegistry();
            try
            {
                // A null blob yields a null local file; WordUtil.OpenDocument then gets only the
                // base URL and token.
                string localFile = blob != null ? FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray) : null;
                WordUtil.OpenDocument(com, localFile, baseUrl, rawToken);
            }
            finally { com.ReleaseAll(); }
        }

        // ========================================================================================
        // TextCommands 
        // ========================================================================================

        public override void SelectAll() {
            Log.Debug($"ExcelAddIn.SelectAll(): "); 

            ComRegistry com = new ComRegistry();
            try
            {
                // Selecting doc.Content selects the whole main text of the document.
                word._Document doc = ThisDocument(com);
                com.Register(doc.Content).Select();
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Null DTOs or null text are ignored. Alignment and styles are applied to the selection
        /// before typing, so the typed text picks them up. Bold, italic and underline are then
        /// reset so that later typing is plain.
        /// </summary>
        public override void InsertText(TextDTO styledText)    {
            if(styledText == null || styledText.text == null) {
                return;
            }
            string text = styledText.text.ConvertCRLFToNewLines();
            Log.Debug($"ExcelAddIn.InsertStyledText(): {text}");

            ComRegistry com = new ComRegistry();
            try
            {
                word.Selection selection = ThisSelection(com);
                // ThisSelection registers the result, but a null check still guards a window
                // without a selection.
                if(selection == null) {
                    return;
                }

                // https://en.wikipedia.org/wiki/Alignment_in_word_processing
                InlineText_Set_Alignment(selection, styledText);
                
                // https://en.wikipedia.org/wiki/Inline_text_semantics
                InlineText_Set_Styles(selection, styledText);
                
                // https://en.wikipedia.org/wiki/List_of_Unicode_characters#Control_codes
                if(!String.IsNullOrEmpty(styledText.text)) {
                    // Empty text types nothing, yet alignment and style changes above still take
                    // effect; InsertNewLine relies on this.
                    selection.TypeText(text);
                }
                
                // https://en.wikipedia.org/wiki/Inline_text_semantics
                InlineText_Reset_Styles(selection, styledText);
            }
            finally { com.ReleaseAll(); }
        }
        public override void InsertText0(string text) {
            // STYLE_NONE and ALIGN_NONE make InsertText leave the current formatting untouched.
            InsertText( new TextDTO(TextDTO.ALIGN_NONE, TextDTO.STYLE_NONE, text) );
        }
        public override void InsertNewLine(bool clearFormatting) {
            // The newline goes through InsertText and its CRLF conversion, so it is typed like any
            // other text.
            InsertText(new TextDTO(TextDTO.ALIGN_NONE, TextDTO.STYLE_NONE, "\n"));
            if(clearFormatting) {
                // An empty plain text entry types nothing but sets left alignment and applies
                // STYLE_PLAIN to the new paragraph.
                InsertText(new TextDTO(TextDTO.ALIGN_LEFT, TextDTO.STYLE_PLAIN, ""));
            }
        }

        // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/worksheet-range-selection-word
        // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/paragraphformat-alignment-property-word
        private void InlineText_Set_Alignment(Microsoft.Office.Interop.Word.Selection selection, TextDTO styledText) {
            // ALIGN_NONE and any unknown value leave the paragraph alignment unchanged. The other
            // cases set the alignment of every paragraph the selection touches.
            switch(styledText.align) {
                case TextDTO.ALIGN_NONE:
                default:
                    break;
                case TextDTO.ALIGN_LEFT:
                    selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                    break;
                case TextDTO.ALIGN_CENTER:
                    selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    break;
                case TextDTO.ALIGN_RIGHT:
                    selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                    break;
            }
        }
        /// <summary>
        /// Any value other than STYLE_NONE first clears all three attributes and then sets one per
        /// flag bit, so the flags fully define the result. For example, STYLE_BOLD|STYLE_UNDERLINE
        /// gives Bold=1, Italic=0 and a single underline.
        /// </summary>
        private void InlineText_Set_Styles(Microsoft.Office.Interop.Word.Selection selection, TextDTO styledText) {
            if(styledText.styleFlags == TextDTO.STYLE_NONE) {
                return;
            }
            selection.Font.Bold = 0;
            selection.Font.Italic = 0;
            selection.Font.Underline = WdUnderline.wdUnderlineNone;
            if((styledText.styleFlags&TextDTO.STYLE_BOLD) != 0) {
                selection.Font.Bold = 1;
            }
            if((styledText.styleFlags&TextDTO.STYLE_ITALIC) != 0) {
                selection.Font.Italic = 1;
            }
            if((styledText.styleFlags&TextDTO.STYLE_UNDERLINE) != 0) {
                selection.Font.Underline = WdUnderline.wdUnderlineSingle;
            }
        }
        /// <summary>
        /// Resets only when styles were applied, so text sent with STYLE_NONE keeps whatever
        /// formatting was already active.
        /// </summary>
        private void InlineText_Reset_Styles(Microsoft.Office.Interop.Word.Selection selection, TextDTO styledText) {
            if(styledText.styleFlags == TextDTO.STYLE_NONE) {
                return;
            }
            selection.Font.Bold = 0;
            selection.Font.Italic = 0;
            selection.Font.Underline = WdUnderline.wdUnderlineNone;
        }

        /// <summary>
        /// Skipped when DEBUG_DOCVAR is set. An empty oldText is ignored, while an empty newText is
        /// allowed and deletes every match. Every occurrence in the document body is replaced in
        /// one Find.Execute call.
        /// </summary>
        public override void ReplaceText(string oldText, string newText)
        {
            if(DEBUG_DOCVAR) {
                return;
            }
            
            if(String.IsNullOrEmpty(oldText)) {
                return;
            }
            if(newText == null) {  // don't test isNullOrEmpty !
                return;
            }

            // Both strings are normalized the same way, so line breaks in each map to paragraph
            // marks below.
            oldText = oldText.ConvertCRLFToNewLines();
            newText = newText.ConvertCRLFToNewLines();
            
            Log.Debug($"DocumentAddIn.ReplaceText {oldText}  by   {newText}");

            ComRegistry com = new ComRegistry();
            try
            {
                word._Document doc = ThisDocument(com);
                // Searching from doc.Content covers the whole main text, not just the selection.
                word.Find findParams = com.Register(com.Register(doc.Content).Find);
                // Clears format criteria left on the Find object by earlier searches, so matching
                // is on text alone.
                findParams.ClearFormatting();
                // "^p" is a paragraph mark in the search text too.
                findParams.Text = oldText.Replace(System.Environment.NewLine, "^p");

                word.Replacement replParams = com.Register(findParams.Replacement);
                // Likewise, the replacement must not carry formatting from a previous replace.
                replParams.ClearFormatting();
                replParams.Text = newText.Replace(System.Environment.NewLine, "^p");

                // FindText and ReplaceWith stay Missing because Text and Replacement.Text are
                // already set. wdFindContinue with wdReplaceAll replaces every match, wherever the
                // search starts.
                findParams.Execute(
                    FindText: Type.Missing, MatchCase: Type.Missing, MatchWholeWord: Type.Missing,
                    MatchWildcards: Type.Missing, MatchSoundsLike: Type.Missing, MatchAllWordForms: Type.Missing,
                    Forward: Type.Missing, Wrap: WdFindWrap.wdFindContinue, Format: Type.Missing, ReplaceWith: Type.Missing,
                    Replace: WdReplace.wdReplaceAll,
                    MatchKashida: Type.Missing, MatchDiacritics: Type.Missing, MatchAlefHamza: Type.Missing
                );
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Runs only when DEBUG_DOCVAR is set; a null or empty list inserts nothing.
        /// </summary>
        public override void InsertList(TextDTO[] list) {
            if(DEBUG_DOCVAR) {
                if(list == null || list.Length == 0) {
                    return;
                }
                
                ComRegistry com = new ComRegistry();
                try
                {
                    word.Selection selection = ThisSelection(com);
                    if(selection == null) {
                        return;
                    }
                    Log.Debug($"DocumentAddIn.InsertList {list.Length}"); 

                    word.ListFormat listFormat = com.Register(com.Register(selection.Range).ListFormat);
                    // Bullets are switched on before typing, so each paragraph typed below starts
                    // as a bullet item.
                    listFormat.ApplyBulletDefault();
                    for(int i=0; i<list.Length; i++) {
                        // Each item goes through InsertText with its own alignment and style and
                        // is ended with its own paragraph mark.
                        InsertText(list[i]);
                        selection.TypeParagraph();
                    }
                    // RemoveNumbers is called on the ListFormat fetched before typing began.
                    listFormat.RemoveNumbers(WdNumberType.wdNumberParagraph);
                }
                finally { com.ReleaseAll(); }
            }
        }

        /// <summary>
        /// Runs only when DEBUG_DOCVAR is set. It replaces the selection with a table of one header
        /// row plus one row per data entry, with one column per header. Each header's alignment is
        /// applied to its whole column. The method finishes with the cursor moved below the table.
        /// </summary>
        public override void InsertTable(TextDTO[] headers, TextDTO[][] data) {
            if(DEBUG_DOCVAR) {
                ComRegistry com = new ComRegistry();
                try
                {
                    word.Selection selection = ThisSelection(com);
                    if(selection == null) {
                        return;
                    }
                    Log.Debug($"DocumentAddIn.InsertTable {(data == null ? 0 : data.Length)}"); 

                    // delete selection 
                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/worksheet-range-selection-word
                    word.Range range = com.Register(selection.Range); 
                    // The selected content is removed so the table takes its place.
                    range.Delete();

                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/application-options-object-word
                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/document-tables-add-method-word
                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/wddefaulttablebehavior-enumeration-word
                    Table tab = com.Register(com.Register(com.Register(range.Document).Tables).Add(
                        Range:range, 
                        NumRows:1, 
                        NumColumns:headers.Length, 
                        DefaultTableBehavior:WdDefaultTableBehavior.wdWord9TableBehavior,
                        AutoFitBehavior:WdAutoFitBehavior.wdAutoFitWindow
                    ));
                    // Gridline display is set on Word's active window view, not on the table
                    // itself.
                    tab.Application.ActiveWindow.View.TableGridlines = true;
                    tab.ApplyStyleHeadingRows = true;
                    tab.ApplyStyleLastRow = false;
                    tab.ApplyStyleFirstColumn = true;
                    tab.ApplyStyleLastColumn = false;
                    tab.ApplyStyleRowBands = true;
                    tab.ApplyStyleColumnBands = false;

                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/header-cell-text-columns-rows-table-word
                    for(int c=0; c<headers.Length; c++) {
                        // Word row and cell indices start at 1, hence [1] and c+1.
                        com.Register(com.Register(com.Register(com.Register(com.Register(tab.Rows)[1]).Cells)[c+1]).Range).Select();
                        InsertText(headers[c]);
                    }
                    word.Row firstRow = com.Register(com.Register(tab.Rows)[1]);
                    // Bolds the entire header row after the header texts are typed.
                    com.Register(com.Register(firstRow.Range).Font).Bold = 1;
                    for(int c=0; c<headers.Length; c++) {
                        word.Column column = com.Register(com.Register(tab.Columns)[c+1]);
                        // Selecting the column moves the Selection object fetched earlier, so the
                        // alignment below applies to the whole column.
                        column.Select();
                        InlineText_Set_Alignment(selection, headers[c]); 
                    }
                    
                    for(int i=0; data != null && i<data.Length; i++) {
                        word.Row row = com.Register(com.Register(tab.Rows).Add());
                        // A row longer than the headers has its extra values dropped; a shorter
                        // row leaves its trailing cells empty.
                        for(int c=0; c<Math.Min(data[i].Length, headers.Length); c++) {
                            word.Cell cell = com.Register(com.Register(row.Cells)[c+1]);
                            com.Register(cell.Range).Select();
                            // Forcing ALIGN_NONE keeps the column alignment set above; this
                            // changes the caller's DTO in place.
                            data[i][c].align = TextDTO.ALIGN_NONE;
                            InsertText(data[i][c]);
                        }
                    }
                    // The last row's index is 1 + data.Length; for example, three data rows give
                    // Cell(4, 1).
                    com.Register(tab.Cell(1 + (data == null ? 0 : data.Length), 1)).Select();
                    // Moving down one line from the last row leaves the table, so later inserts go
                    // after it.
                    selection.MoveDown(WdUnits.wdLine, 1); 
                }
                finally { com.ReleaseAll(); } 
            }
        }

        /// <summary>
        /// Skipped when DEBUG_DOCVAR is set. The link gets no external address; its sub-address is
        /// the Base64-encoded anchor, which ModifyHyperlink and RemoveHyperlink later search for.
        /// </summary>
        public override void InsertHyperlink(HyperlinkDTO hyperlink)    {
            if(DEBUG_DOCVAR) {
                return; 
            }
            ComRegistry com = new ComRegistry();
            try
            {
                // A null screen tip becomes "".
                string screenTip = String.IsNullOrEmpty(hyperlink.screenTip) ? "" : hyperlink.screenTip;
                Log.Debug($"DocumentAddIn.InsertHyperlink {hyperlink.anchor}  {hyperlink.text}  {hyperlink.screenTip}");

                // apply textDTO style
                InlineText_Set_Alignment(ThisSelection(com), hyperlink.text);

                // InsertAfter extends the selection over the added space. Collapsing to its end
                // places the hyperlink after the space instead of over the selected text.
                ThisSelection(com).InsertAfter(" ");
                ThisSelection(com).Collapse(word.WdCollapseDirection.wdCollapseEnd);

                // Styles are set on the collapsed insertion point so the link text is created with
                // them.
                InlineText_Set_Styles(ThisSelection(com), hyperlink.text);
                
                // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/hyperlinks-add-method-word
                com.Register(com.Register(ThisDocument(com).Hyperlinks).Add(
                        Anchor:com.Register(ThisSelection(com).Range), 
                        Address:Missing.Value, SubAddress:hyperlink.anchor.ToBase64(), 
                        ScreenTip:screenTip, TextToDisplay:hyperlink.text.text, Target:Missing.Value));
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Skipped when DEBUG_DOCVAR is set or the anchor is empty. Every hyperlink whose
        /// sub-address matches the encoded anchor is updated. A null argument leaves that property
        /// alone, while an empty display text is still applied.
        /// </summary>
        public override void ModifyHyperlink(string anchor, string newTextToDisplay, string newAddress) {
            if(DEBUG_DOCVAR) {
                return;
            }
            if(String.IsNullOrEmpty(anchor)) {
                return;
            }
            if(newTextToDisplay != null) { // don't test isNullOrEmpty !
                newTextToDisplay = newTextToDisplay.ConvertCRLFToNewLines();
            }
            Log.Debug($"DocumentAddIn.ModifyHyperlink {anchor} => ttd:{newTextToDisplay}    addr:{newAddress}");

            ComRegistry com = new ComRegistry();
            try
            {
                string subAddress = anchor.ToBase64();
                word._Document doc = ThisDocument(com);
                foreach(word.Hyperlink hl in com.list<word.Hyperlink>(com.Register(doc.Hyperlinks))) {
                    if(hl.SubAddress == subAddress) {
                        if(newTextToDisplay != null) {
                            hl.TextToDisplay = newTextToDisplay;
                        }
                        if(newAddress != null) {
                            hl.Address = newAddress;
                            // Once an address is set, the sub-address is cleared, so this anchor
                            // can no longer find the link.
                            hl.SubAddress = null;
                        }
                    }
                } 
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Skipped when DEBUG_DOCVAR is set or the anchor is empty. Each matching hyperlink's whole
        /// range is deleted, removing the displayed text along with the link.
        /// </summary>
        public override void RemoveHyperlink(string anchor) {
            if(DEBUG_DOCVAR) {
                return;
            }
            if(String.IsNullOrEmpty(anchor)) {
                return;
            }
            Log.Debug($"DocumentAddIn.RemoveHyperlink {anchor} ");

            ComRegistry com = new ComRegistry();
            try
            {
                string subAddress = anchor.ToBase64();
                word._Document doc = ThisDocument(com);
                foreach(word.Hyperlink hl in com.list<word.Hyperlink>(com.Register(doc.Hyperlinks))) {
                    if(hl.SubAddress == subAddress) {
                        com.Register(hl.Range).Delete();
                    }
                } 
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Runs whatever DEBUG_DOCVAR is; the field is placed at the current selection range
        /// through WordUtil.
        /// </summary>
        public override void InsertDocVariableField(string docVarName)    {
            Log.Debug($"DocumentAddIn.InsertDocVariableField {docVarName}");

            ComRegistry com = new ComRegistry();
            try
            {
                Log.Trace($"TODO      WdFieldType  setTextToDocVariableFields {docVarName}");
                WordUtil.InsertDocVariableField(com, ThisDocument(com), com.Register(ThisSelection(com).Range), docVarName);
            }
            finally { com.ReleaseAll(); }
        }
        
        /// <summary>
        /// Skipped when DEBUG_DOCVAR is set or there are no bytes. The branch order matters: asIcon
        /// wins over file type, and text and Word files are merged in as content. Images become
        /// inline pictures, and anything else is embedded as an OLE object. Each branch first
        /// writes the bytes to a temp file.
        /// </summary>
        public override void InsertObject(BlobDTO blob) {
            if(DEBUG_DOCVAR) {
                return;
            }

            if(blob.contentAsByteArray == null) {
                return;
            }

            Log.Debug($"DocumentAddIn.InsertObject {blob.filename}  length={blob.contentAsByteArray.Length}  icon={blob.asIcon}"); 
 
            ComRegistry com = new ComRegistry();
            try
            {
                word.Selection selection = ThisSelection(com);
                // Stops when there is no selection or it has no range to insert at.
                if(selection == null || com.Register(selection.Range) == null)
                {
                    return;
                }

                if(blob.asIcon) {
                    insertAsOleObject(blob);
                }
                else if(blob.filename.IsTextFile()) {
                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/range-insertfile-method-word
                    selection.InsertFile(FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray));
                }
                else if(blob.filename.IsWordFile()) {
                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/documents-insertfile-method-word
                    selection.InsertFile(FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray)); 
                }
                else if(blob.filename.IsImageFile()) {
                    // https://technet.microsoft.com/en-gb/library/ff195247.aspx?f=255&MSPPError=-2147217396
                    // https://msdn.microsoft.com/en-US/office/gg278360.aspx
                    com.Register(com.Register(selection.InlineShapes).AddPicture(FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray)));
                }
                else {
                    // https://technet.microsoft.com/en-us/library/ff835971(v=office.14).aspx
                    // https://msdn.microsoft.com/en-us/VBA/Word-VBA/articles/inlineshapes-addolebject-method-word
                    insertAsOleObject(blob);
                }
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Repeats the flag and content checks because it runs its own registry and selection
        /// lookup.
        /// </summary>
        private void insertAsOleObject(BlobDTO blob) {
            if(DEBUG_DOCVAR) {
                return;
            }

            if(blob.contentAsByteArray == null) {
                return;
            }

            Log.Debug($"DocumentAddIn.insertAsOleObject {blob.filename}  length={blob.contentAsByteArray.Length} "); 
 
            ComRegistry com = new ComRegistry();
            try {
                word.Selection selection = ThisSelection(com);
                if(selection == null || com.Register(selection.Range) == null) {
                    return;
                }

                // The ProgID is set for PDF, Excel and Word files only. For other types it stays
                // null and ClassType is passed as null.
                string progId = null;
                if(blob.filename.IsPdfFile()) { 
                    progId = "AcroExch.Document.11"; 
                }
                else if(blob.filename.IsExcelFile()) { 
                    progId = "Excel.Sheet.12"; 
                }
                else if(blob.filename.IsWordFile()) { 
                    progId = "Word.Document.12"; 
                }
                // Icon mode embeds the file without linking, shown as an icon labelled with the
                // file name at the selection range. Otherwise the object is added with Word's
                // default arguments.
                if(blob.asIcon) {
                    // https://msdn.microsoft.com/en-us/library/2a6awzz7.aspx
                    com.Register(com.Register(selection.InlineShapes).AddOLEObject( 
                        ClassType: progId,
                        FileName: FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray, false), 
                        LinkToFile: false, DisplayAsIcon: true, 
                        IconFileName: null, IconIndex: 0, IconLabel: blob.filename, 
                        Range: com.Register(selection.Range) 
                    ));
                } else {
                    // https://msdn.microsoft.com/en-us/library/328d5415.aspx
                    com.Register(com.Register(selection.InlineShapes).AddOLEObject( 
                        ClassType: progId,
                        FileName: FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray), 
                        LinkToFile: Missing.Value, DisplayAsIcon: Missing.Value, 
                        IconFileName: Missing.Value, IconIndex: Missing.Value, IconLabel: Missing.Value, 
                        Range: Missing.Value 
                    ));
                }
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Runs only when DEBUG_DOCVAR is set, and does nothing if the window has no document.
        /// Changes are never saved: with several documents open only this one closes, and with just
        /// one open Word itself quits.
        /// </summary>
        public override void CloseDocument()    {
            if(DEBUG_DOCVAR) {
                ComRegistry com = new ComRegistry();
                try
                {
                    if(ThisDocument(com) == null) {
                        return;
                    }
                    
                    if(com.Register(ThisApplication(com).Documents).Count > 1) {
                        Log.Debug("DocumentAddIn.CloseDocument this App has many documents => constant close doc");
                        ThisDocument(com).Close(WdSaveOptions.wdDoNotSaveChanges);
                    }
                    else {
                        Log.Debug("DocumentAddIn.CloseDocument this App has only one document => no close");
                        ThisApplication(com).Quit(WdSaveOptions.wdDoNotSaveChanges);
                    }
                }
                finally { com.ReleaseAll(); }
            }
        }

        public override int GetNumberOfTables() {
            ComRegistry com = new ComRegistry();
            try
            {
                // Counting goes through a visitor, so the total is however many tables
                // WordUtil.VisitTables reports.
                TableCounter counter = new TableCounter();
                WordUtil.VisitTables(com, ThisDocument(com), counter);
                return counter.Count();
            }
            finally { com.ReleaseAll(); }
        }

        /// <summary>
        /// Visitor for WordUtil.VisitTables. Visit adds one per call and always returns true, so
        /// Count equals the number of tables visited.
        /// </summary>
        private class TableCounter : WordUtil.ITableVisitor
        {
            private int count = 0;

            public int Count() {
                return count;
            }

            public bool Visit(word.Table table)
            {
                count++;
                return true;
            }
        }
    }
}
