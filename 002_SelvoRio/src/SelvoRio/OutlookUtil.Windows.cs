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
            MailItem item = com.Register(inspector.CurrentItem) as MailItem;
            bool sent = item != null && item.Sent;
            Activate(inspector, context, sent ? WebContext.ACTION_MAIL_READ : WebContext.ACTION_MAIL_COMPOSE,
                sent ? (CustomTaskPaneStyle)new MailReadTaskPaneStyle() : new MailComposeTaskPaneStyle(),
                sideBar => new MailInspectorAddIn(context, Globals.ThisAddIn.Ribbon, sideBar, inspector));
        }

        public static void ActivateAppointmentInspectorAddIn(ComRegistry com, WebContext context, Inspector inspector)
        {
            Activate(inspector, context, WebContext.ACTION_APPOINTMENT, new AppointmentTaskPaneStyle(),
                sideBar => new AppointmentInspectorAddIn(context, Globals.ThisAddIn.Ribbon, sideBar, inspector));
        }

        public static void ActivateExplorerAddIn(ComRegistry com, WebContext context, Explorer explorer)
        {
            Activate(explorer, context, WebContext.ACTION_EXPLORER, new ExplorerTaskPaneStyle(),
                sideBar => new ExplorerAddIn(context, Globals.ThisAddIn.Ribbon, sideBar, explorer));
        }

        /// <summary>
        /// Unless the window has a sidebar already, builds its add-in on a sidebar for the portal's
        /// page of this action, and the add-in's task pane in the given style.
        /// </summary>
        private static void Activate(object window, WebContext context, string action, CustomTaskPaneStyle style, System.Func<SideBarControl, IAddIn> newAddIn)
        {
            if (Globals.ThisAddIn.CustomTaskPanes.GetSideBar(window) != null)
            {
                return;
            }
            IAddIn addIn = newAddIn(new SideBarControl(context.NewPortalUrl(WebContext.TYPE_OUTLOOK, null, action)));
            Globals.ThisAddIn.CreateTaskPane(addIn, style);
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
