namespace SelvoRio
{
    using AbstractNorlaniaAddIn;
    using Microsoft.Office.Interop.Outlook;
    using OUTLOOK = Microsoft.Office.Interop.Outlook;

    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// The one ribbon of the add-in, with a bar for each kind of window.
        /// </summary>
        internal AbstractNorlaniaAddIn.Ribbon Ribbon
        {
            get { return this.ribbon; }
        }

        internal OUTLOOK.Explorer MainExplorer
        {
            get { return this.Application.ActiveExplorer(); }
        }

        /// <summary>
        /// Opens the window's sidebar, or leaves the one it has, when the preferences show the
        /// sidebar for this kind of window: the explorer, a sent mail (read), an unsent mail
        /// (compose) or an appointment.
        /// </summary>
        internal void ShowThisPane(WebContext context, object window)
        {
            if (!IsSideBarVisibleFor(window))
            {
                return;
            }

            this.ActivateAddIn(context, window);
            this.ribbon?.Refresh();
        }

        private static bool IsSideBarVisibleFor(object window)
        {
            Preferences preferences = Preferences.Instance;
            if (window is OUTLOOK.Explorer)
            {
                return preferences.OutlookExplorerTaskPaneVisible;
            }

            object item = (window as OUTLOOK.Inspector)?.CurrentItem;
            if (item is MailItem mail)
            {
                return mail.Sent ? preferences.OutlookMailReadTaskPaneVisible : preferences.OutlookMailComposeTaskPaneVisible;
            }

            return item is AppointmentItem && preferences.OutlookAppointmentTaskPaneVisible;
        }
    }
}
