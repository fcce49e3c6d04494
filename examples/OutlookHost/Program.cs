// Plays Outlook's part for the SelvoRio add-in: an Outlook stand-in with a user, an account and an
// inbox, the add-in loaded as VSTO loads it, and the user's and the page's acts read from
// standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OfficeHosts;
using SelvoRio;

namespace OutlookHost
{
    /// <summary>
    /// Serves the Outlook Application to the add-in through GetService, builds an inbox, loads the
    /// add-in and then turns each command line into calls on the Outlook objects and the ribbon.
    /// The fields below carry state from one command to the next; window decides which ribbon,
    /// sidebar and item every later command works on.
    /// </summary>
    public class Program : IServiceProvider
    {
        private Application outlook;
        private MAPIFolder inbox;
        private IEntryPoint addIn;
        private RibbonHost ribbon;
        /// <summary>
        /// The window that commands act on: an Explorer or an Inspector, kept as object so both
        /// fit. Ribbon callbacks receive it as their context, and the sidebar lookup and
        /// CurrentItem also use it.
        /// </summary>
        private object window;
        /// <summary>
        /// The mail that NewMail created most recently. The header and billing commands edit this
        /// mail, not the selected or open item.
        /// </summary>
        private MailItem lastMail;

        /// <summary>
        /// Any requested type other than Application yields null. outlook is set only in Start, so
        /// before Start even Application yields null.
        /// </summary>
        public object GetService(Type serviceType) { return serviceType == typeof(Application) ? outlook : null; }

        [STAThread]
        public static void Main()
        {
            var program = new Program();
            // Run calls Start from the form's Load event on the UI thread, and it starts reading
            // commands only afterwards, so Execute never runs before the add-in is loaded.
            new HostShell(program.Execute).Run(program.Start);
        }

        private void Start()
        {
            outlook = new Application("Ann Lee", "ann.lee@example.org");
            outlook.Session.Accounts.Add("Ann Lee", "ann.lee@example.org");
            inbox = new MAPIFolder("Inbox", OlItemType.olMailItem);
            // NewMail also adds the mail to the inbox and sets lastMail, so the returned value is
            // not needed here.
            MailItem mail = NewMail("Quarterly report", "Bob Stone", "bob.stone@example.org", "Hello Ann,\nthe report is attached.");
            AppointmentItem meeting = outlook.CreateItem(OlItemType.olAppointmentItem);
            meeting.Subject = "Planning";
            meeting.Location = "Room 4";
            meeting.Start = new DateTime(2026, 12, 14, 10, 0, 0);
            meeting.End = new DateTime(2026, 12, 14, 11, 0, 0);
            meeting.Organizer = new AddressEntry("Ann Lee", "ann.lee@example.org");
            meeting.Recipients.Add("\"Bob Stone\" <bob.stone@example.org>").Resolve();
            meeting.Save();
            // The appointment is added after the mail, so "items" lists the mail as 1 and the
            // meeting as 2. The ready message below counts exactly these two.
            inbox.Items.Add(meeting);
            // The first window is an explorer over the inbox. Nothing is selected yet, so
            // CurrentItem gives null until a select command runs.
            window = outlook.Explorers.Add(inbox);

            // VSTO's part: construct, initialize, ask for the ribbon, start.
            var thisAddIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), this);
            addIn = thisAddIn;
            addIn.Initialize();
            addIn.InitializeDataBindings();
            // RibbonHost keeps only the ids for which the add-in returns non-empty XML, so the
            // RibbonIds printed below show which of these four ids the add-in serves.
            ribbon = new RibbonHost(addIn.CreateRibbonExtensibilityObject(), RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER,
                RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_READ, RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_COMPOSE, RibbonConstants.RIBBON_ID_OUTLOOK_APPOINTMENT);
            addIn.FinishInitialization();
            Console.WriteLine("Outlook ready: inbox holds 1 mail and 1 appointment; ribbons " + string.Join(", ", ribbon.RibbonIds));
        }

        /// <summary>
        /// Builds a mail that looks received: it is marked sent, addressed to the account's user,
        /// received after it was sent, and carries a raw header text under the header schema
        /// property. It is saved before it enters the inbox, so PrintItem reports it as saved.
        /// </summary>
        private MailItem NewMail(string subject, string senderName, string senderAddress, string body)
        {
            MailItem mail = outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = body;
            mail.Sender = new AddressEntry(senderName, senderAddress);
            mail.Recipients.Add("\"Ann Lee\" <ann.lee@example.org>").Resolve();
            mail.Sent = true;
            mail.SentOn = new DateTime(2026, 12, 12, 9, 30, 0);
            // ReceivedTime is one minute after SentOn, so a mail sent at 9:30 shows as received at
            // 9:31.
            mail.ReceivedTime = mail.SentOn.AddMinutes(1);
            // Each header line ends in CRLF, and the header command appends further lines in the
            // same form. For the subject "Quarterly report" this stores "From:
            // <address>\r\nSubject: Quarterly report\r\n".
            mail.PropertyAccessor.SetProperty(OutlookUtil.MAIL_HEADER_SCHEMA, "From: " + senderAddress + "\r\nSubject: " + subject + "\r\n");
            mail.Save();
            inbox.Items.Add(mail);
            lastMail = mail;
            return mail;
        }

        /// <summary>
        /// Asks the application for its active explorer on every read; no explorer is stored.
        /// </summary>
        private Explorer Explorer { get { return outlook.ActiveExplorer(); } }

        /// <summary>
        /// In an inspector this is the inspector's item. In an explorer it is the selected item
        /// only when exactly one item is selected (the selection is 1-based, hence [1]); zero or
        /// several give null, which PrintItem prints as "no item".
        /// </summary>
        private object CurrentItem
        {
            get
            {
                if (window is Inspector inspector) return inspector.CurrentItem;
                var selection = Explorer.Selection;
                return selection.Count == 1 ? selection[1] : null;
            }
        }

        /// <summary>
        /// Picks the ribbon id for the current window. An explorer has its own id, and an inspector
        /// uses the appointment id for appointments. A mail inspector splits on Sent: a received
        /// mail gets the read ribbon, a new unsent mail the compose ribbon. For an item that is
        /// neither, the cast throws, and HostShell prints the error.
        /// </summary>
        private string RibbonIdOfWindow()
        {
            if (window is Explorer) return RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER;
            object item = ((Inspector)window).CurrentItem;
            if (item is AppointmentItem) return RibbonConstants.RIBBON_ID_OUTLOOK_APPOINTMENT;
            return ((MailItem)item).Sent ? RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_READ : RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_COMPOSE;
        }

        private SideBarControl SideBar
        {
            // Asks the add-in's task pane collection for the sidebar of the current window. The js
            // command treats a null result as "no sidebar".
            get { return (SideBarControl)OfficeGlobals.Globals.ThisAddIn.CustomTaskPanes.GetSideBar(window); }
        }

        /// <summary>
        /// Splits the line once at the first space, so "select 1 2" gives the verb "select" and the
        /// argument "1 2". Settings commands are handled first so that they still work while a
        /// modal dialog holds an earlier command.
        /// </summary>
        private bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string verb = words[0];
            string argument = words.Length > 1 ? words[1] : "";
            if (HostShell.SettingsCommand(verb, argument)) return true;
            // A closed window hands the focus on to the newest window.
            if (window is Inspector current && current.IsClosed)
                window = outlook.Inspectors.Count > 0 ? (object)outlook.Inspectors[outlook.Inspectors.Count] : Explorer;
            // The count taken before the command lets the check below notice inspectors that the
            // command caused to open.
            int inspectors = outlook.Inspectors.Count;
            bool goOn = Execute(verb, argument);
            // A window that the add-in opens becomes the active one, as in Outlook.
            if (outlook.Inspectors.Count > inspectors && verb != "open" && verb != "new-mail")
            {
                // open and new-mail set window and report it themselves, so they are left out
                // above. The newest inspector sits at index Count because the collection is
                // 1-based.
                window = outlook.Inspectors[outlook.Inspectors.Count];
                ReportWindow();
            }
            return goOn;
        }

        /// <summary>
        /// Returns false only for quit, which stops the reading loop. Every other verb returns
        /// true, unknown ones included. Exceptions, for example from a non-numeric index, pass up
        /// to HostShell, which prints them.
        /// </summary>
        private bool Execute(string verb, string argument)
        {
            switch (verb)
            {
                case "items":
                    // Inbox items are indexed from 0 here, while the printed numbers start at 1.
                    // select and open subtract 1 to map the printed numbers back.
                    for (int i = 0; i < inbox.Items.Count; i++) Console.WriteLine((i + 1) + " " + Describe(inbox.Items[i]));
                    break;
                case "select":
                    window = Explorer;
                    // The window switches to the explorer first, so that later ribbon and item
                    // commands follow the selection. Empty pieces from repeated spaces are
                    // dropped. "select 1 2" selects both items, and CurrentItem then gives null
                    // because more than one item is selected.
                    Explorer.Select(argument.Split(' ').Where(a => a.Length > 0).Select(a => inbox.Items[int.Parse(a) - 1]).ToArray());
                    break;
                case "receive":
                    // The argument becomes the subject and the body stays empty. The new mail
                    // becomes lastMail, and its printed number is the new inbox count.
                    NewMail(argument, "Carol Diaz", "carol.diaz@example.org", "");
                    Console.WriteLine("mail " + inbox.Items.Count + " received");
                    break;
                case "header":
                    // Reads the stored header text and appends the argument as one more
                    // CRLF-terminated line. "header X-Flag: 1" adds "X-Flag: 1\r\n" after the
                    // existing lines.
                    var headers = (string)lastMail.PropertyAccessor.GetProperty(OutlookUtil.MAIL_HEADER_SCHEMA);
                    lastMail.PropertyAccessor.SetProperty(OutlookUtil.MAIL_HEADER_SCHEMA, headers + argument + "\r\n");
                    break;
                case "billing":
                    lastMail.BillingInformation = argument;
                    break;
                case "open":
                    // The argument is the 1-based number that "items" prints. The new inspector
                    // becomes the window and is reported.
                    window = outlook.Inspectors.Add(inbox.Items[int.Parse(argument) - 1]);
                    ReportWindow();
                    break;
                case "new-mail":
                    window = outlook.Inspectors.Add(outlook.CreateItem(OlItemType.olMailItem));
                    ReportWindow();
                    break;
                case "explorer":
                    window = Explorer;
                    Explorer.Activate();
                    break;
                case "inspector":
                    // The argument is the 1-based inspector number as "windows" prints it, so it
                    // is used without the -1 offset that item numbers need.
                    window = outlook.Inspectors[int.Parse(argument)];
                    ((Inspector)window).Activate();
                    break;
                case "windows":
                    Console.WriteLine("explorer " + Explorer.Caption + Pane(Explorer));
                    for (int i = 1; i <= outlook.Inspectors.Count; i++) Console.WriteLine("inspector " + i + " " + outlook.Inspectors[i].Caption + Pane(outlook.Inspectors[i]));
                    break;
                case "ribbon":
                    // The ribbon id follows the kind of window, so the controls listed differ
                    // between the explorer, mail inspectors and appointment inspectors.
                    ribbon.List(RibbonIdOfWindow(), window, Console.Out);
                    break;
                case "click":
                    // A null pressed state means a button click; check passes a bool to set a
                    // checkbox.
                    ribbon.Act(argument, window, null);
                    break;
                case "check":
                    string[] check = argument.Split(' ');
                    // Any second word other than "off", or none at all, sets the box on: "check x"
                    // and "check x on" both pass true.
                    ribbon.Act(check[0], window, check.Length < 2 || check[1] != "off");
                    break;
                case "js":
                    SideBarControl sideBar = SideBar;
                    // Hands the argument to the sidebar's js2mscom, as the page would, and prints
                    // what it returns.
                    Console.WriteLine(sideBar == null ? "no sidebar in this window" : "answer: " + sideBar.js2mscom(argument));
                    break;
                case "item":
                    PrintItem(CurrentItem);
                    break;
                case "outbox":
                    foreach (MailItem sent in outlook.Outbox) PrintItem(sent);
                    break;
                case "log":
                    HostShell.PrintLog();
                    break;
                case "quit":
                    // Outlook quits before the add-in's OnShutdown runs. Returning false ends
                    // command reading, and the message loop then closes.
                    outlook.Quit();
                    addIn.OnShutdown();
                    Console.WriteLine("Outlook closed");
                    return false;
                default:
                    Console.WriteLine("unknown command: " + verb);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Expects window to hold an Inspector. If the inspector is already closed (the add-in may
        /// close it while it opens), the focus falls back to the newest remaining inspector or to
        /// the explorer, as in Execute. The last line then reports whichever window is current.
        /// </summary>
        private void ReportWindow()
        {
            var inspector = (Inspector)window;
            if (inspector.IsClosed)
            {
                Console.WriteLine("inspector closed (" + inspector.ClosedWith + ")");
                window = outlook.Inspectors.Count > 0 ? (object)outlook.Inspectors[outlook.Inspectors.Count] : Explorer;
            }
            Console.WriteLine("window: " + (window is Inspector i ? "inspector " + i.Caption : "explorer") + Pane(window));
        }

        /// <summary>
        /// Returns "" when the window has no sidebar pane. Otherwise it returns a suffix with the
        /// pane's visibility, the sidebar's TargetUri and the pane width.
        /// </summary>
        private static string Pane(object window)
        {
            CustomTaskPane pane = OfficeGlobals.Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(window);
            if (pane == null) return "";
            return ", sidebar " + (pane.Visible ? "shown" : "hidden") + " " + ((ISideBar)pane.Control).TargetUri + " width " + pane.Width;
        }

        private static string Describe(object item)
        {
            // Any other item falls back to its ToString through string concatenation, and null
            // yields "".
            return item is AppointmentItem a ? "appointment " + a.Subject : item is MailItem m ? "mail " + m.Subject : "" + item;
        }

        private static void PrintItem(object item)
        {
            if (!(item is OutlookItem outlookItem))
            {
                Console.WriteLine("no item");
                return;
            }
            Console.WriteLine(Describe(item) + (outlookItem.Saved ? ", saved" : ", not saved"));
            if (item is MailItem mail) Console.WriteLine("  from: " + mail.SenderEmailAddress + (mail.Sent ? ", sent " + mail.SentOn.ToString("s") : ", not sent") + (mail.SendUsingAccount != null ? ", account " + mail.SendUsingAccount.SmtpAddress : ""));
            if (item is AppointmentItem appointment) Console.WriteLine("  location: " + appointment.Location + ", " + appointment.Start.ToString("s") + " to " + appointment.End.ToString("s"));
            foreach (Recipient recipient in outlookItem.Recipients) Console.WriteLine("  recipient: type " + recipient.Type + " " + recipient.Name + " <" + recipient.Address + ">");
            // Only properties whose schema names start with the add-in's prefix are printed, with
            // the prefix removed.
            foreach (string name in outlookItem.PropertyAccessor.SchemaNames.Where(n => n.StartsWith(OutlookUtil.NORLANIA_EXTENDED_PROPERTY_PREFIX)))
                Console.WriteLine("  property " + name.Substring(OutlookUtil.NORLANIA_EXTENDED_PROPERTY_PREFIX.Length) + ": " + outlookItem.PropertyAccessor.GetProperty(name));
            if (item is MailItem html && html.BodyFormat == OlBodyFormat.olFormatHTML) Console.WriteLine("  html: " + html.HTMLBody);
            // Continuation lines are indented by eight spaces, so they line up under the text
            // after "  body: ".
            Console.WriteLine("  body: " + (outlookItem.Body ?? "").Replace("\n", "\n        "));
            if (item is MailItem withEditor)
            {
                // Tables and pictures are read from the Word document behind the mail's inspector,
                // not from the mail's body text.
                var editor = (Microsoft.Office.Interop.Word.Document)withEditor.GetInspector.WordEditor;
                foreach (Microsoft.Office.Interop.Word.Table table in editor.Tables) Console.WriteLine("  table: " + table.ToString().Replace("\n", " / "));
                foreach (var shape in editor.Shapes) Console.WriteLine("  picture: " + System.IO.Path.GetFileName(shape.FileName));
            }
            foreach (Attachment attachment in outlookItem.Attachments) Console.WriteLine("  attachment: " + attachment.DisplayName + " (" + attachment.Content.Length + " bytes)");
        }
    }
}
