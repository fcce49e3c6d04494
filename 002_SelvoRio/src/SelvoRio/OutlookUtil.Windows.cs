using AbstractNorlaniaAddIn;
using Microsoft.Office.Interop.Outlook;
using OfficeGlobals;
using Outlook.AppointmentTaskPane;
using Outlook.ExplorerTaskPane;
using Outlook.MailComposeTaskPane;
using Outlook.MailReadTaskPane;

namespace SelvoRio
{
    public sealed partial class OutlookUtil
    {
        /// <summary>
        /// Gives a mail window its sidebar: a sent mail is read, an unsent one is composed.
        /// </summary>
        public static void ActivateMailInspectorAddIn(ComRegistry com, WebContext context, Inspector inspector)
        {
            if (Globals.ThisAddIn.CustomTaskPanes.GetSideBar(inspector) != null)
            {
                return;
            }
            MailItem item = com.Register(inspector.CurrentItem) as MailItem;
            bool sent = item != null && item.Sent;
            var sideBar = new SideBarControl(context.NewPortalUrl(WebContext.TYPE_OUTLOOK, null, sent ? WebContext.ACTION_MAIL_READ : WebContext.ACTION_MAIL_COMPOSE));
            var addIn = new MailInspectorAddIn(context, Globals.ThisAddIn.Ribbon, sideBar, inspector);
            Globals.ThisAddIn.CreateTaskPane(addIn, sent ? (CustomTaskPaneStyle)new MailReadTaskPaneStyle() : new MailComposeTaskPaneStyle());
        }

        public static void ActivateAppointmentInspectorAddIn(ComRegistry com, WebContext context, Inspector inspector)
        {
            if (Globals.ThisAddIn.CustomTaskPanes.GetSideBar(inspector) != null)
            {
                return;
            }
            var sideBar = new SideBarControl(context.NewPortalUrl(WebContext.TYPE_OUTLOOK, null, WebContext.ACTION_APPOINTMENT));
            var addIn = new AppointmentInspectorAddIn(context, Globals.ThisAddIn.Ribbon, sideBar, inspector);
            Globals.ThisAddIn.CreateTaskPane(addIn, new AppointmentTaskPaneStyle());
        }

        public static void ActivateExplorerAddIn(ComRegistry com, WebContext context, Explorer explorer)
        {
            if (Globals.ThisAddIn.CustomTaskPanes.GetSideBar(explorer) != null)
            {
                return;
            }
            var sideBar = new SideBarControl(context.NewPortalUrl(WebContext.TYPE_OUTLOOK, null, WebContext.ACTION_EXPLORER));
            var addIn = new ExplorerAddIn(context, Globals.ThisAddIn.Ribbon, sideBar, explorer);
            Globals.ThisAddIn.CreateTaskPane(addIn, new ExplorerTaskPaneStyle());
        }

        /// <summary>
        /// Saves the mail's signature, the text under its signature bookmark, to a temp file for
        /// RestoreMailSignatureAsFormattedText; null when the mail has none.
        /// </summary>
        public static string BackupMailSignatureAsFormattedText(ComRegistry com, MailItem item)
        {
            Microsoft.Office.Interop.Word.Document document = ThisDocument(com, item);
            foreach (string name in new[] { SIGNATURE_TEXT_KEY, "_MailAutoSig" })
            {
                if (document.Bookmarks.Exists(name))
                {
                    string filename = FileUtil.NewTempFile("signature.rtf", null, true);
                    document.Bookmarks[name].Range.ExportFragment(filename, Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatRTF);
                    return filename;
                }
            }
            return null;
        }
    }
}
