/*
 * Subscribes to Word application events and routes each one to the add-in. Opening a document
 * starts a trigger handler, and a selection change goes to the sidebar controller of the
 * document's active window. Activating a window refreshes the ribbon, and a document change opens
 * the sidebar. Each handler runs its work inside SafeAction.Run.
 */
using System.Collections.Generic;
using Microsoft.Office.Core;
using AbstractNorlaniaAddIn;
using Word = Microsoft.Office.Interop.Word;

namespace WelsaTec
{
    public partial class ApplicationObserver
    {
        private Word.Application application;
        private List<Word.Document> documents;

        /// <summary>
        /// Hooks the handlers to Word's events: a document opens, the selection changes, a window
        /// is activated, and the documents change.
        /// </summary>
        public ApplicationObserver(Word.Application application)
        {
            this.application = application;
            application.DocumentOpen += application_DocumentOpen;
            application.WindowSelectionChange += selection_DocumentSelectionChange;
            // The lambda drops the document and window arguments because the ribbon refresh does
            // not depend on which window was activated.
            application.WindowActivate += (document, window) => onActiveWindowChange();
            application.DocumentChange += openDocumentsList;
        }

        #region OpenDocuments

        private void openDocumentsList()
        {
            SafeAction.Run(openDocumentsList_);
        }
        private static void openDocumentsList_()
        {
            if (Log.IsTrace) Log.Trace("List of open documents");

            // Runs on every DocumentChange event and passes null for both arguments.
            Globals.ThisAddIn.OpenSideBar(null, null);
        }

        #endregion

        #region Selection

        private void selection_DocumentSelectionChange(Word.Selection selection)
        {
            SafeAction.Run(delegate
            {
                if (Log.IsTrace) Log.Trace("=== SELECTION");
                // Collects the COM objects obtained in this handler so that the finally block
                // releases them, including on the early return when no sidebar exists.
                var com = new ComRegistry();
                try
                {
                    var doc = com.Register(selection.Document);
                    // The sidebar is looked up by the document's active window. It is null when
                    // that window has no DocumentAddIn sidebar controller, and then the selection
                    // is ignored.
                    var sidebar = Globals.ThisAddIn.CustomTaskPanes.GetSideBarController<DocumentAddIn>(com.Register(doc.ActiveWindow));
                    if (sidebar == null)
                    {
                        return;
                    }
                    sidebar.OnSelectionChange(selection);
                }
                finally
                {
                    com.ReleaseAll();
                }
            });
        }
        #endregion

        #region DocOpen

        private void application_DocumentOpen(Word.Document document)
        {
            SafeAction.Run(delegate
            {
                if (Log.IsTrace) Log.Trace("Document open");

                // A new handler instance is created for each opened document.
                new TriggerDocumentHandler().Handle(document);
            });
         }

        #endregion

        #region Init

        private void onActiveWindowChange()
        {
            SafeAction.Run(onActiveWindowChange_);
        }

        /// <summary>
        /// The ribbon follows the active window: its sidebar group and checkbox belong to it.
        /// </summary>
        private static void onActiveWindowChange_()
        {
            if (Log.IsTrace) Log.Trace("Active window changed");
            // The null-conditional call skips the refresh while no ribbon is available.
            Globals.ThisAddIn.Ribbon?.Refresh();
        }

        private void cleanSignDataDuringEncryption_BsiaSignaturschein(Word.Document document)
        {
            SafeAction.Run(delegate
            {
                if (Log.IsTrace) Log.Trace("cleanSignDataDuringEncryption_BsiaSignaturschein");
            });
        }

        #endregion
    }
}
