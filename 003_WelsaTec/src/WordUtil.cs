/*
 * Helpers for the Word add-in that replace or open documents while keeping the side bar bound to
 * the right window, read and delete document properties, manage document variables and the
 * DOCVARIABLE fields that show them, and locate tables. Every COM object obtained is passed
 * through the caller's ComRegistry before it is used, and the same registry is threaded through
 * all helpers. EncodeDocVariableName and DecodeDocVariableName are inverses: insertion writes the
 * encoded name into a field, and the selection lookup decodes it back. The table helpers share one
 * visiting order that GetTableIndex relies on to turn a table into a stable number.
 */
using AbstractNorlaniaAddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace WelsaTec
{
    public sealed class WordUtil
    {
        /// <summary>
        /// The value of the empty marker that asks for a fresh document.
        /// </summary>
        public const string PROPVALUE_TRUE = "1";

        /// <summary>
        /// Close any currently opened document (prompting to save changes), and open a new <c>Document</c>. Optionally, open the specified file.
        /// </summary>
        public static _Document ResetDocument(ComRegistry com, object window, WdSaveOptions saveOption, string newFile = null)
        {
            // Task panes are disabled for the whole reset; the finally block re-enables them on
            // every exit path, including the early null returns for Cancel or a failed close.
            CustomTaskPaneExtensions.ValidateEnabled(Globals.ThisAddIn.CustomTaskPanes, false);
            try
            {
                var taskPane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(window);
                // The side bar is detached from the window before that window's document is
                // closed, and is later attached to the new document's window.
                ISideBar sideBar = taskPane?.Control as ISideBar;
                if (sideBar != null)
                    sideBar.Controller.Window = null;

                _Document document = null;
                // If the window has no readable document the exception is swallowed, and the
                // method goes straight to creating a new document.
                try { document = com.Register((window as Microsoft.Office.Interop.Word.Window).Document); } catch (Exception) { }
                if (document != null)
                {
                    if (saveOption == WdSaveOptions.wdPromptToSaveChanges &&
                        !document.Saved)
                    {
                        switch (MessageBox.Show(string.Format(Properties.Resources.Document_BeforeClose_MessageBox_Text, document.Name),
                                          Properties.Resources.Document_BeforeClose_MessageBox_Title,
                                          MessageBoxButtons.YesNoCancel))
                        {
                            // Yes leaves saveOption unchanged, so it is passed to Close as given.
                            case DialogResult.Yes:
                                break;
                            case DialogResult.No:
                                saveOption = WdSaveOptions.wdDoNotSaveChanges;
                                break;
                            case DialogResult.Cancel:
                                // Cancel returns null before anything is closed or created, so the
                                // current document and side bar binding stay as they were.
                                return null;
                        }
                    }
                    try
                    {
                        document.Close(saveOption, Missing.Value, Missing.Value);
                    }
                    catch (Exception)
                    {
                        // A failed close also returns null without opening a replacement; the side
                        // bar stays detached because its Window was cleared above.
                        return null;
                    }
                }

                // Documents.Add takes a template as its first argument, so newFile becomes the
                // template of a new document, not a file opened in place; with no file every
                // argument is Missing.Value and Word's defaults apply.
                if (newFile != null)
                    document = com.Register(com.Register(Globals.ThisAddIn.Application.Documents).Add(newFile));
                else
                    document = com.Register(com.Register(Globals.ThisAddIn.Application.Documents).Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value));

                if (sideBar != null)
                    sideBar.Controller.Window = document.ActiveWindow;

                return document;
            }
            finally
            {
                CustomTaskPaneExtensions.ValidateEnabled(Globals.ThisAddIn.CustomTaskPanes, true);
            }
        }

        /// <summary>
        /// Creates a document (from newFile as template when given) and, only when baseUrl maps to
        /// a known WebContext, gives its window a side bar showing a portal page built from
        /// rawToken.
        /// </summary>
        public static _Document OpenDocument(ComRegistry com, string newFile, string baseUrl, string rawToken)
        {
            _Document document;
            if (newFile != null)
                document = com.Register(com.Register(Globals.ThisAddIn.Application.Documents).Add(newFile));
            else
                document = com.Register(com.Register(Globals.ThisAddIn.Application.Documents).Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value));

            WebContext context;
            // With no baseUrl, or no WebContext for it, the plain document is returned without any
            // side bar.
            if ((baseUrl == null) ||
                ((context = WebContext.Find(baseUrl)) == null))
                return document;
            Uri url = context.NewPortalUrl("sidebarNorlania", rawToken, null);

            // The token itself is never written to the log, only whether one was supplied.
            Log.Debug("NorlaniaAddIn - ReadNorlaniaToken WordUtil OpenDocument token: " + (string.IsNullOrEmpty(rawToken) ? "<none>" : "<redacted>"), null);
            Microsoft.Office.Interop.Word.Window window = document.ActiveWindow;
            // The new add-in gets its own pane, which takes the focus.
            DocumentAddIn documentAddIn = new DocumentAddIn(context, Globals.ThisAddIn.Ribbon, new SideBarControl(url), window);
            Globals.ThisAddIn.CreateInitializedCustomTaskPane(documentAddIn).Control.Focus();
            // The ribbon is refreshed after the pane exists so it can reflect the new add-in.
            documentAddIn.RibbonBar.Refresh();
            return document;
        }

        /// <summary>
        /// Returns the property as a string, or null on any failure: a missing key makes the
        /// indexer throw, and a non-string value such as a date fails the cast, both caught here
        /// and traced.
        /// </summary>
        public static string GetBuiltInDocumentProperty(ComRegistry com, _Document doc, string key)
        {
            try
            {
                DocumentProperty p = com.Register((com.Register((DocumentProperties)doc.BuiltInDocumentProperties))[key]);
                if (p != null)
                    return (string)p.Value;
            }
            catch (Exception e)
            {
                Log.Trace("NorlaniaAddIn - GetBuiltInDocument: " + key, e);
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetBuiltInDocumentProperty but on the user-defined property set; missing
        /// keys and non-string values also give null.
        /// </summary>
        public static string GetCustomDocumentProperty(ComRegistry com, _Document doc, string key)
        {
            try
            {
                DocumentProperty p = com.Register((com.Register((DocumentProperties)doc.CustomDocumentProperties))[key]);
                if (p != null)
                    return (string)p.Value;
            }
            catch (Exception e)
            {
                Log.Trace("NorlaniaAddIn - GetCustomDocument: " + key, e);
            }
            return null;
        }

        /// <summary>
        /// Deletes the named custom property if present; errors, including a missing key, are
        /// traced and ignored, and the result is null whichever way it ends.
        /// </summary>
        public static string RemoveCustomDocumentProperty(ComRegistry com, _Document doc, string key)
        {
            try
            {
                DocumentProperty p = com.Register(com.Register((DocumentProperties)doc.CustomDocumentProperties)[key]);
                p?.Delete();
            }
            catch (Exception e)
            {
                Log.Trace("NorlaniaAddIn - GetCustomDocument: " + key, e);
            }
            return null;
        }

        /// <summary>
        /// If the selection is within a DocVariable field, return the DocVariable's name. Otherwise return null.
        /// </summary>
        public static string GetSelectedDocVariableFieldName(ComRegistry com, _Document document, Selection selection)
        {
            // A selection inside a header or footer has to be searched among that header's fields,
            // because document.Fields does not cover those stories.
            HeaderFooter header = com.Register(selection.HeaderFooter);
            if (header == null)
                return getSelectedDocVariableFieldName(com, com.Register(document.Fields), selection);
            else
                return getSelectedDocVariableFieldName(com, com.Register(com.Register(header.Range).Fields), selection);
        }

        /// <summary>
        /// Scans fields in collection order and returns the first DOCVARIABLE field near the
        /// selection whose name decodes to non-null.
        /// </summary>
        private static string getSelectedDocVariableFieldName(ComRegistry com, Microsoft.Office.Interop.Word.Fields fields, Selection selection)
        {
            foreach (Field field in com.list<Field>(fields))
            {
                if (field.Type == WdFieldType.wdFieldDocVariable)
                {
                    int start = com.Register(com.Register(field.Code).FormattedText).Start;
                    // The end is pushed past the code by the length of the displayed result, so a
                    // caret inside the shown text still counts; for a code ending at 30 and result
                    // "abc", end is 33.
                    int end = com.Register(com.Register(field.Code).FormattedText).End +
                              (com.Register(field.Result).Text == null ? 0 : com.Register(field.Result).Text.Length);
                    // The field counts when its start or end is at or after the selection start
                    // and its start or end is at or before the selection end; with start 10, end
                    // 33 and a caret at 31, both halves hold.
                    if ((start >= selection.Start || end >= selection.Start) &&
                        (start <= selection.End || end <= selection.End))
                    {
                        string varName = com.Register(field.Code).Text;
                        if (varName != null)
                        {
                            varName = varName.Trim();
                            // Assumes the trimmed code begins with the DOCVARIABLE keyword and
                            // cuts exactly that many characters from the front.
                            varName = varName.Remove(0, "DOCVARIABLE".Length);
                            int index = varName.IndexOf("\\*");
                            if (index >= 0)
                            {
                                varName = varName.Remove(index, "\\*".Length);
                            }
                            varName = varName.Trim();
                            // The name in the field is in encoded form, so it is decoded to match
                            // the names used by GetDocVariable.
                            string decodedVarName = DecodeDocVariableName(varName);
                            if (decodedVarName != null)
                            {
                                return decodedVarName;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static void InsertDocVariableField(ComRegistry com, _Document doc, Microsoft.Office.Interop.Word.Range location, string docVarName)
        {
            // The variable must exist before the field is added, otherwise the new field would
            // have nothing to show; its raw name is used, not the encoded one.
            GetDocVariable(com, doc, docVarName, true);
            string encodedDocVarName = EncodeDocVariableName(docVarName);

            // Add the field that references the document variable we just created
            com.Register(com.Register((Microsoft.Office.Interop.Word.Fields)doc.Fields).Add(location, WdFieldType.wdFieldDocVariable, encodedDocVarName, Missing.Value));
        }

        /// <summary>
        /// Try to find the requested document variable, creating it, if necessary.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Variable GetDocVariable(ComRegistry com, _Document doc, string docVarName, bool createIfMissing)
        {
            // Searches by exact, case-sensitive name; returns null when nothing matches and
            // createIfMissing is false.
            Microsoft.Office.Interop.Word.Variable findDocVariable = null;
            Microsoft.Office.Interop.Word.Variables docVariables = com.Register((Microsoft.Office.Interop.Word.Variables)doc.Variables);
            // Search for a document variable with the matching name
            foreach (Microsoft.Office.Interop.Word.Variable docVariable in com.list<Microsoft.Office.Interop.Word.Variable>(docVariables))
            {
                if (String.Equals(docVariable.Name, docVarName))
                {
                    Log.Trace("NorlaniaAddin - looking for DocVariable: '" + docVarName + "' -- found existing variable", null);
                    findDocVariable = docVariable;
                    break;
                }
            }

            if (findDocVariable == null)
            {
                if (createIfMissing)
                {
                    // If we didn't find it, try to create it
                    Log.Trace("NorlaniaAddin - looking for DocVariable: '" + docVarName + "' -- didn't find existing variable. Adding it", null);
                    // Variables.Add is called with Missing.Value, so the value is replaced just
                    // below.
                    findDocVariable = com.Register(docVariables.Add(docVarName, Missing.Value));
                    Log.Trace("NorlaniaAddin - DocVariable: '" + docVarName + "' added - value: '" + findDocVariable.Value + "'", null);

                    // Newly created variables take their own name as their value.
                    findDocVariable.Value = docVarName;
                }
            }
            return findDocVariable;
        }

        /// <summary>
        /// Null and names already starting with a double quote are returned unchanged, the latter
        /// taken as already encoded.
        /// </summary>
        public static string EncodeDocVariableName(string docVarName)
        {
            if (docVarName == null)
            {
                return docVarName;
            }
            if (docVarName.StartsWith("\""))
            {
                return docVarName;
            }
            Regex r = new Regex("[ @!<>&*\'\"/]");
            if (!r.IsMatch(docVarName))
            {
                return docVarName;
            }

            // Names with one of the listed characters are wrapped in double quotes, so Grand total
            // becomes "Grand total"; names free of them stay as they are. The Replace calls are
            // reversed by DecodeDocVariableName.
            return '"' + docVarName.Replace("\'", "''").Replace("\"", ";:;:||<space>||") + '"';
        }

        /// <summary>
        /// Only a string both starting and ending with a double quote is unwrapped; anything else
        /// is returned as is, so an unquoted name from EncodeDocVariableName survives the round
        /// trip.
        /// </summary>
        public static string DecodeDocVariableName(string s)
        {
            if (s == null)
            {
                return null;
            }
            if (s.StartsWith("\"") && s.EndsWith("\""))
            {
                s = s.Substring(1, s.Length - 2);
                // For example the field text "it''s" decodes to it's; the quote placeholder is
                // restored first, then doubled apostrophes are collapsed.
                return s.Replace(";:;:||<space>||", "\"").Replace("''", "\'");
            }

            return s;
        }

        /// <summary>
        /// Returns the first table touching the selection, or null when there is none.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Table FirstTableInSelection(ComRegistry com, Microsoft.Office.Interop.Word.Selection selection)
        {
            Microsoft.Office.Interop.Word.Tables tables = com.Register(selection.Tables);
            if (tables.Count == 0)
                return null;
            // Word collections are 1-based, so index 1 is the first table.
            Microsoft.Office.Interop.Word.Table table = com.Register(tables[1]);
            // A collapsed selection sitting exactly at the table range's end is treated as lying
            // outside the table.
            if (selection.Start == selection.End && selection.End == com.Register(table.Range).End)
                return null;
            return table;
        }

        /// <summary>
        /// Returns the table's position in VisitTables order, or null when no visited table matches
        /// its range.
        /// </summary>
        public static int? GetTableIndex(ComRegistry com, _Document document, Microsoft.Office.Interop.Word.Table table)
        {
            TableIndexFinder visitor = new TableIndexFinder(com, table);
            VisitTables(com, document, visitor);
            return visitor.GetFoundIndex();
        }

        /// <summary>
        /// Walks every section's header and footer tables first, then the main body's tables; a
        /// false from the visitor ends the whole walk at once.
        /// </summary>
        public static void VisitTables(ComRegistry com, _Document document, ITableVisitor tableVisitor)
        {
            foreach (Section section in com.list<Section>(com.Register(document.Sections)))
            {
                foreach (HeaderFooter header in com.list<HeaderFooter>(com.Register(section.Headers)))
                {
                    if (!VisitTables(com, com.Register(com.Register(header.Range).Tables), tableVisitor))
                        return;
                }
                foreach (HeaderFooter footer in com.list<HeaderFooter>(com.Register(section.Footers)))
                {
                    if (!VisitTables(com, com.Register(com.Register(footer.Range).Tables), tableVisitor))
                        return;
                }
            }
            // Its result is not needed because nothing follows in the walk.
            VisitTables(com, com.Register(document.Tables), tableVisitor);
        }

        /// <summary>
        /// Depth-first: each table is visited before the tables nested in its cells, and returns
        /// false as soon as any visit, nested or not, asks to stop.
        /// </summary>
        public static bool VisitTables(ComRegistry com, Microsoft.Office.Interop.Word.Tables tables, ITableVisitor tableVisitor)
        {
            foreach (Microsoft.Office.Interop.Word.Table table in com.list<Microsoft.Office.Interop.Word.Table>(tables))
            {
                if (!tableVisitor.Visit(table))
                {
                    return false;
                }
                foreach (Cell cell in com.list<Cell>(com.Register(com.Register(table.Range).Cells)))
                {
                    if (!VisitTables(com, com.Register(cell.Tables), tableVisitor))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Counts tables in visiting order until it meets one whose range equals the target; for
        /// two header tables and a body table, the body table gets index 2.
        /// </summary>
        private class TableIndexFinder : ITableVisitor
        {
            private readonly ComRegistry com;
            private readonly Microsoft.Office.Interop.Word.Range targetRange;
            private int index;
            private int? result;

            public int GetCurrentIndex() => index;

            public int? GetFoundIndex() => result;

            public TableIndexFinder(ComRegistry com, Microsoft.Office.Interop.Word.Table table)
            {
                this.com = com;
                targetRange = com.Register(table.Range);
                index = 0;
                result = null;
            }

            public bool Visit(Microsoft.Office.Interop.Word.Table table)
            {
                Microsoft.Office.Interop.Word.Range range = com.Register(table.Range);
                // Equal start and end offsets alone are not enough, since tables in a header and
                // in the body can share offsets, so the header/footer type Word reports for each
                // range must match too.
                if ((targetRange.Information[WdInformation.wdHeaderFooterType] == range.Information[WdInformation.wdHeaderFooterType]) &&
                    (targetRange.Start == range.Start) &&
                    (targetRange.End == range.End))
                {
                    result = index;
                    // Returning false stops VisitTables, so the index is not advanced past the
                    // match.
                    return false;
                }
                index++;
                return true;
            }
        }

        /// <summary>
        /// Visit returns true to continue the walk and false to stop it.
        /// </summary>
        public interface ITableVisitor
        {
            bool Visit(Microsoft.Office.Interop.Word.Table table);
        }
    }
}
