/*
 * Reads a base URL, an auth token and an empty marker from a Word document's custom properties.
 * When the URL and token are present and the token parses, it passes them to OnTrigger, which
 * opens a sidebar for the document's window. Properties that were read with a value are deleted
 * afterwards whatever the outcome, and COM objects are released through a ComRegistry.
 */
using System;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Interop.Word;

namespace WelsaTec
{
    public class TriggerDocumentHandler
    {
        public bool Handle(global::Microsoft.Office.Interop.Word._Document doc)
        {
            // These are declared outside the delegate so the finally block and the description
            // lambda still see any values read before an early return or failure.
            string baseUrl = null;
            string rawToken = null;
            string emptyMarker = null;
            return SafeAction.Call(delegate
            {
                ComRegistry registry = new ComRegistry();
                try
                {
                    Log.Debug("TriggerDocumentHandler: " + doc.Name);

                    try
                    {
                        baseUrl = WordUtil.GetCustomDocumentProperty(registry, doc, IAddIn.CUSTOMDOCPROPERTY_BASE_URL);
                        Log.Debug("TriggerDocumentHandler.baseUrl: " + baseUrl);
                        if (string.IsNullOrEmpty(baseUrl))
                            return false;

                        rawToken = WordUtil.GetCustomDocumentProperty(registry, doc, IAddIn.CUSTOMDOCPROPERTY_TOKEN);
                        // The token is logged only as '***'; when it is null or empty, that empty
                        // value is printed instead, so the real token never reaches the log.
                        Log.Debug("TriggerDocumentHandler.rawToken: " + (string.IsNullOrEmpty(rawToken) ? rawToken : "***"));
                        if (string.IsNullOrEmpty(rawToken))
                            return false;

                        emptyMarker = WordUtil.GetCustomDocumentProperty(registry, doc, IAddIn.CUSTOMDOCPROPERTY_EMPTY);
                        Log.Debug("TriggerDocumentHandler.emptyMarker: " + emptyMarker);

                        AddInAuthToken token = new AddInAuthToken();
                        if (false == token.Parse(rawToken))
                            return false;

                        // The empty flag is true only when the marker equals
                        // WordUtil.PROPVALUE_TRUE; a missing marker counts as false.
                        OnTrigger(doc, baseUrl, token, emptyMarker == WordUtil.PROPVALUE_TRUE);

                        return true;
                    }
                    finally
                    {
                        // Only properties that held a value are removed. Example: a base URL with
                        // an empty token returns false before the marker is read, so only the base
                        // URL property is deleted.
                        if (false == string.IsNullOrEmpty(baseUrl))
                            WordUtil.RemoveCustomDocumentProperty(registry, doc, IAddIn.CUSTOMDOCPROPERTY_BASE_URL);
                        if (false == string.IsNullOrEmpty(rawToken))
                            WordUtil.RemoveCustomDocumentProperty(registry, doc, IAddIn.CUSTOMDOCPROPERTY_TOKEN);
                        if (false == string.IsNullOrEmpty(emptyMarker))
                            WordUtil.RemoveCustomDocumentProperty(registry, doc, IAddIn.CUSTOMDOCPROPERTY_EMPTY);
                    }
                }
                finally
                {
                    registry.ReleaseAll();
                }
            }, false, () => "handle document data for" + " BaseUrl: " + baseUrl + " Token: " + (string.IsNullOrEmpty(rawToken) ? rawToken : "***") + " Empty?: " + emptyMarker);
        }

        /// <summary>
        /// Does nothing on Word versions where IsWord2013OrNewer is false.
        /// </summary>
        protected virtual void OnTrigger(global::Microsoft.Office.Interop.Word._Document doc, string baseUrl, AddInAuthToken token, bool empty)
        {
            if (false == Globals.ThisAddIn.IsWord2013OrNewer)
                return;

            ComRegistry registry = new ComRegistry();
            try
            {
                Window window = doc.ActiveWindow;

                // For an empty trigger the document is reset without saving changes, and the
                // sidebar is attached to the generated document's window instead of the original
                // one.
                if (empty)
                {
                    if(Log.IsDebug) Log.Debug("saving new document");
                    global::Microsoft.Office.Interop.Word._Document generatedDocument = WordUtil.ResetDocument(registry, window, WdSaveOptions.wdDoNotSaveChanges);
                    window = generatedDocument.ActiveWindow;
                }

                // A sidebar is created only when the window has none yet; an existing one is left
                // as it is, and a base URL with no matching WebContext ends the call.
                DocumentAddIn sidebarController = Globals.ThisAddIn.CustomTaskPanes.GetSideBarController<DocumentAddIn>(window);
                if (sidebarController == null)
                {
                    WebContext webContext = WebContext.Find(baseUrl);
                    if (webContext == null)
                        return;

                    // The portal URL carries the raw token and no action id, unlike the ribbon
                    // buttons, which pass an action id and no token.
                    Uri url = webContext.NewPortalUrl("frontend/pgrBindJS.ashx", token.RawToken, null);
                    Log.Debug("TriggerDocumentHandler.payload: parsed");

                    sidebarController = new DocumentAddIn(webContext, Globals.ThisAddIn.Ribbon, new SideBarControl(url), window);
                    Globals.ThisAddIn.CreateInitializedCustomTaskPane(sidebarController);
                    Globals.ThisAddIn.Application.Activate();
                    sidebarController.RibbonBar.Refresh();
                }
            }
            finally
            {
                registry.ReleaseAll();
            }
        }
    }
}
