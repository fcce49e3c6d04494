/*
 * Builds test worlds that stand up an Outlook or Word object model, construct an add-in against it
 * and drive its ribbon the way the VSTO runtime would. Each world is the add-in's IServiceProvider
 * and hands back its own application object. Constructors fill the host first, then create the
 * add-in and run Load, so the add-in starts against a host that is already populated. Small
 * helpers wrap each ribbon callback in a RibbonControl built from a control id and a window, so
 * tests act per window.
 */
using System;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Word = Microsoft.Office.Interop.Word;

namespace NorlaniaAddIns.Tests
{
    /// <summary>Outlook with a user, an account and an inbox of a mail and an appointment, and the add-in loaded as VSTO loads it.</summary>
    public sealed class OutlookWorld : IServiceProvider
    {
        public readonly Application Outlook = new Application("Ann Lee", "ann.lee@example.org");
        public readonly MAPIFolder Inbox = new MAPIFolder("Inbox", OlItemType.olMailItem);
        public readonly SelvoRio.ThisAddIn AddIn;
        /// <summary>
        /// Ribbon extensibility object returned during Load; every Check, Click, Label and Visible
        /// call goes through it.
        /// </summary>
        public readonly RibbonUIAdapter Adapter;
        public readonly RibbonUI RibbonUI = new RibbonUI();
        public readonly Explorer Explorer;

        public OutlookWorld()
        {
            // The account exists before the add-in is built, so the add-in finds it when it
            // initializes.
            Outlook.Session.Accounts.Add("Ann Lee", "ann.lee@example.org");
            Explorer = Outlook.Explorers.Add(Inbox);
            // Passing this lets the add-in reach Outlook through GetService, which returns null
            // for any type other than Application.
            AddIn = new SelvoRio.ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), this);
            Adapter = Load(AddIn, RibbonUI);
        }

        public object GetService(Type serviceType) { return serviceType == typeof(Application) ? Outlook : null; }

        /// <summary>VSTO's part: initialize, ask for the ribbon, load it, start.</summary>
        internal static RibbonUIAdapter Load(IEntryPoint entry, RibbonUI ribbonUI)
        {
            // Steps run in the same order as the host runtime: initialize, bind data, create the
            // ribbon object, load the ribbon, and only then finish initialization.
            entry.Initialize();
            entry.InitializeDataBindings();
            // Throws InvalidCastException if the add-in's ribbon object is not a RibbonUIAdapter.
            var adapter = (RibbonUIAdapter)entry.CreateRibbonExtensibilityObject();
            adapter.Ribbon_load(ribbonUI);
            entry.FinishInitialization();
            return adapter;
        }

        /// <summary>
        /// Headers default to empty and are stored under the add-in's mail header property, so
        /// tests can feed header text to code that reads it.
        /// </summary>
        public MailItem ReceivedMail(string subject, string headers = "")
        {
            MailItem mail = Outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = "Hello Ann";
            mail.Sender = new AddressEntry("Bob Stone", "bob.stone@example.org");
            mail.Recipients.Add("\"Ann Lee\" <ann.lee@example.org>").Resolve();
            mail.Sent = true;
            mail.SentOn = new DateTime(2026, 12, 12, 9, 30, 0);
            // The received time is one minute after the sent time.
            mail.ReceivedTime = mail.SentOn.AddMinutes(1);
            mail.PropertyAccessor.SetProperty(SelvoRio.OutlookUtil.MAIL_HEADER_SCHEMA, headers);
            // The item is saved before it is added to the inbox.
            mail.Save();
            Inbox.Items.Add(mail);
            return mail;
        }

        public AppointmentItem Meeting(string subject)
        {
            AppointmentItem meeting = Outlook.CreateItem(OlItemType.olAppointmentItem);
            meeting.Subject = subject;
            meeting.Organizer = new AddressEntry("Ann Lee", "ann.lee@example.org");
            meeting.Save();
            Inbox.Items.Add(meeting);
            return meeting;
        }

        /// <summary>
        /// Each call builds a new RibbonControl, so the same control id can be driven separately in
        /// different windows.
        /// </summary>
        public void Check(string id, object window, bool pressed) { Adapter.OnCheckboxAction(new RibbonControl(id, window), pressed); }
        public void Click(string id, object window) { Adapter.OnButtonAction(new RibbonControl(id, window)); }
        public string Label(string id, object window) { return Adapter.GetLabel(new RibbonControl(id, window)); }
        public bool Visible(string id, object window) { return Adapter.GetVisible(new RibbonControl(id, window)); }

        public SideBarControl SideBar(object window)
        {
            // Throws InvalidCastException if the sidebar returned for the window is not a
            // SideBarControl.
            return (SideBarControl)AddIn.CustomTaskPanes.GetSideBar(window);
        }
    }

    /// <summary>Word with one empty document, and the add-in loaded as VSTO loads it.</summary>
    public sealed class WordWorld : IServiceProvider, IDisposable
    {
        public readonly Word.Application Word = new Word.Application();
        public readonly WelsaTec.ThisAddIn AddIn;
        public readonly RibbonUIAdapter Adapter;
        public readonly RibbonUI RibbonUI = new RibbonUI();

        public WordWorld()
        {
            // A document is added before the add-in exists, so Word has an active window when the
            // ribbon loads.
            Word.Documents.Add();
            AddIn = new WelsaTec.ThisAddIn(new Microsoft.Office.Tools.Word.Factory(), this);
            Adapter = OutlookWorld.Load(AddIn, RibbonUI);
        }

        public object GetService(Type serviceType) { return serviceType == typeof(Word.Application) ? Word : null; }

        /// <summary>
        /// Read on every access, so this follows whichever window Word reports as active at the
        /// time of the call.
        /// </summary>
        public Word.Window Window { get { return Word.ActiveWindow; } }

        /// <summary>A new document whose sidebar is the test's page, given its pane as the add-in gives it.</summary>
        public PageSideBar NewDocumentWithPage()
        {
            Word.Documents.Add();
            var page = new PageSideBar(OfficeFixture.PortalUrl);
            // The new document's add-in shares the main add-in's Ribbon and is bound to the window
            // that is active after the document is added.
            var addIn = new WelsaTec.DocumentAddIn(WebContext.Find(OfficeFixture.PortalUrl), AddIn.Ribbon, page, Window);
            AddIn.CreateInitializedCustomTaskPane(addIn);
            return page;
        }

        public void Check(string id, bool pressed) { Adapter.OnCheckboxAction(new RibbonControl(id, Window), pressed); }
        public void Click(string id) { Adapter.OnButtonAction(new RibbonControl(id, Window)); }
        public bool Visible(string id) { return Adapter.GetVisible(new RibbonControl(id, Window)); }

        /// <summary>
        /// OnShutdown is reached through IEntryPoint, so disposing the world shuts the add-in down.
        /// </summary>
        public void Dispose() { ((IEntryPoint)AddIn).OnShutdown(); }
    }
}
