/*
 * Drives the Outlook add-in through the shared OutlookWorld: ribbon clicks and checkboxes,
 * inspector and explorer windows, and page requests sent through a window's sidebar. Call uses the
 * sidebar the add-in itself attached to a window. Other tests build an ExplorerAddIn on a
 * PageSideBar so that pushed events can be read back. The world outlives each test, so tests that
 * change preferences, the log level, the synchronization context or the pane checkbox put them
 * back in finally blocks. Pump runs the Windows Forms message loop so that work posted to the UI
 * thread happens before the assertions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Interop.Outlook;
using SelvoRio;
using Xunit;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace NorlaniaAddIns.Tests
{
    [Collection("Office")]
    public class OutlookTests
    {
        private readonly OutlookWorld world;

        /// <summary>
        /// xUnit passes the collection's single fixture; reading Outlook builds the world if no
        /// earlier test class did.
        /// </summary>
        public OutlookTests(OfficeFixture office) { world = office.Outlook; }

        /// <summary>Runs the UI thread's message loop, as Outlook's, until the condition holds.</summary>
        private static void Pump(Func<bool> until)
        {
            // At most 400 rounds of DoEvents and a 5 ms sleep, about two seconds, after which it
            // returns silently; callers assert afterwards, so a timeout shows as a failed
            // assertion rather than a hang.
            for (int i = 0; i < 400 && !until(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Opens the mail and waits until the add-in has discarded that inspector and another has
        /// appeared; the replacement is taken as the last one, Outlook collections being 1-based.
        /// </summary>
        private Inspector OpenTrigger(MailItem mail)
        {
            int before = world.Outlook.Inspectors.Count;
            Inspector opened = world.Outlook.Inspectors.Add(mail);
            // Both parts are needed: with 2 inspectors before, Add makes 3 and closing makes 2
            // again, so only a count above 2 shows the new window has opened.
            Pump(() => opened.IsClosed && world.Outlook.Inspectors.Count > before);
            Assert.Equal(OlInspectorClose.olDiscard, opened.ClosedWith);
            return world.Outlook.Inspectors[world.Outlook.Inspectors.Count];
        }

        /// <summary>A new mail with its sidebar, as the ribbon's action button starts it.</summary>
        private Inspector NewMailFromRibbon()
        {
            // The first content button is BASIC_CONTENT + 1; exactly one new inspector must
            // appear, and the last in the collection is taken as that window.
            int before = world.Outlook.Inspectors.Count;
            world.Click(RibbonItem.RIBBON_ITEM_BASIC_CONTENT + 1, world.Explorer);
            Assert.Equal(before + 1, world.Outlook.Inspectors.Count);
            return world.Outlook.Inspectors[world.Outlook.Inspectors.Count];
        }

        /// <summary>
        /// Goes through the sidebar the add-in attached to that window, so a window without one
        /// gives a null reference here.
        /// </summary>
        private Dictionary<string, object> Call(object window, int op, params object[] args)
        {
            return Protocol.Parse(world.SideBar(window).js2mscom(Protocol.Request(op, args)));
        }

        [Fact]
        public void StartupHooksTheObserversAndQuitStoresPreferencesAndDeletesTempFiles()
        {
            // Each folder switch is expected to invalidate the ribbon once, so two switches add
            // exactly 2; ending on the inbox leaves the explorer where later tests expect it.
            int refreshed = world.RibbonUI.InvalidateCount;
            world.Explorer.SwitchTo(new MAPIFolder("Calendar", OlItemType.olAppointmentItem));
            world.Explorer.SwitchTo(world.Inbox);
            Assert.Equal(refreshed + 2, world.RibbonUI.InvalidateCount);

            int width = Preferences.Instance.OutlookAppointmentTaskPaneWidth;
            // Created through FileUtil so that Quit is expected to delete it.
            string temp = FileUtil.NewTempFile("quit.txt", new byte[] { 1 });
            try
            {
                Preferences.Instance.OutlookAppointmentTaskPaneWidth = 777;
                // Quit is expected to store Preferences to the registry, so 777 is read back, and
                // to remove the temp file.
                world.Outlook.Quit();
                Assert.Equal(777, RegistryUtil.ReadPreference("OutlookAppointmentTaskPaneWidth", 0));
                Assert.False(File.Exists(temp));
            }
            finally
            {
                // Quit already wrote 777, so the width is restored in memory and stored again for
                // the tests that follow.
                Preferences.Instance.OutlookAppointmentTaskPaneWidth = width;
                Preferences.Store();
            }
        }

        [Fact]
        public void SidebarCheckboxShowsOrHidesThePaneAndStoresThePreference()
        {
            string checkbox = RibbonItem.RIBBON_ITEM_BASIC_TASKPANE;
            // Checking sets the preference and creates the pane; the finally unchecks it so later
            // tests start with no explorer pane.
            world.Check(checkbox, world.Explorer, true);
            try
            {
                Assert.True(Preferences.Instance.OutlookExplorerTaskPaneVisible);
                Assert.True(world.Adapter.GetPressed(new Microsoft.Office.Core.RibbonControl(checkbox, world.Explorer)));
                var pane = world.AddIn.CustomTaskPanes.GetTaskPaneWithSideBar(world.Explorer);
                Assert.True(pane.Visible);
                // The sidebar target is the default context's Url plus the add-in type and action
                // for an explorer.
                Assert.Equal("http://localhost:8080/test-portal/cecc/catalogapiredirection.ashx?addin_type=outlook&addin_action=explorer&forceNewClientSession=1",
                    world.SideBar(world.Explorer).TargetUri.ToString());
                Assert.IsType<ExplorerAddIn>(world.SideBar(world.Explorer).Controller);
                // The window's bar offers to save the sidebar's link.
                Assert.True(world.Visible("ribbon_button_addlink", world.Explorer));
            }
            finally { world.Check(checkbox, world.Explorer, false); }
            // Unchecking is expected to remove the pane entirely, not just hide it, hence the null
            // lookup.
            Assert.False(Preferences.Instance.OutlookExplorerTaskPaneVisible);
            Assert.Null(world.AddIn.CustomTaskPanes.GetTaskPaneWithSideBar(world.Explorer));
        }

        [Fact]
        public void SettingsButtonOpensTheDialogOnTheWindowsContext()
        {
            string shown = null;
            // Settings opens a modal InfoForm, so Click blocks until it closes; this Windows Forms
            // timer keeps ticking inside that modal loop, reads the URL field and cancels the
            // dialog so Click can return.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                InfoForm form = System.Windows.Forms.Application.OpenForms.OfType<InfoForm>().FirstOrDefault();
                // Ticks before the dialog exists do nothing and the timer keeps running.
                if (form == null) return;
                timer.Stop();
                shown = form.Controls.Find("urlField", true).Single().Text;
                form.CancelButton.PerformClick();
            };
            timer.Start();
            world.Click("ribbon_button_settings", world.Explorer);
            // If the dialog never appeared, shown is still null and the assertion below fails.
            timer.Dispose();
            // The dialog is expected to show the explorer's context, the one named by
            // DefaultWebContext.
            Assert.Equal(WebContext.Find(OfficeFixture.PortalUrl).ToString(), shown);
        }

        [Fact]
        public void ActionButtonStartsANewMailWithItsSidebar()
        {
            // Content buttons are numbered from BASIC_CONTENT + 1; with the fixture's contexts the
            // first two are visible and the third is not.
            Assert.Equal("Person mail", world.Label(RibbonItem.RIBBON_ITEM_BASIC_CONTENT + 1, world.Explorer));
            Assert.True(world.Visible(RibbonItem.RIBBON_ITEM_BASIC_CONTENT + 2, world.Explorer));
            Assert.False(world.Visible(RibbonItem.RIBBON_ITEM_BASIC_CONTENT + 3, world.Explorer));
            // Kept so the test can show that a sidebar opened from the ribbon leaves the stored
            // compose-pane preference unchanged.
            bool composeVisible = Preferences.Instance.OutlookMailComposeTaskPaneVisible;

            Inspector inspector = NewMailFromRibbon();
            Assert.False(((MailItem)inspector.CurrentItem).Sent);
            // The action id in the URL ties the sidebar to the button that started the mail.
            Assert.Contains("addin_type=messages&addin_action=" + GlobalVars.ActionId_EditAnalysisWS, world.SideBar(inspector).TargetUri.ToString());
            Assert.IsType<MailInspectorAddIn>(world.SideBar(inspector).Controller);
            Assert.Equal(composeVisible, Preferences.Instance.OutlookMailComposeTaskPaneVisible);
            Assert.False(world.Visible("ribbonButtonCreateNewObject", inspector));
            inspector.Close(OlInspectorClose.olDiscard);
            // Closing the window is expected to drop its sidebar with it.
            Assert.Null(world.SideBar(inspector));
        }

        [Fact]
        public void ExplorerSidebarSendsTheSelectedItemWhenThePageAttaches()
        {
            // A second explorer, so selecting here and building an add-in by hand leaves the
            // shared world.Explorer alone.
            Explorer explorer = world.Outlook.Explorers.Add(world.Inbox);
            MailItem mail = world.ReceivedMail("Attach test");
            explorer.Select(mail);
            // The add-in is built directly on a PageSideBar rather than in a task pane, so every
            // message it pushes lands in page.Sent.
            var page = new PageSideBar(OfficeFixture.PortalUrl);
            new ExplorerAddIn(WebContext.Find(OfficeFixture.PortalUrl), world.AddIn.Ribbon, page, explorer);
            // The attach answer must carry status R and push exactly one message: the header of
            // the item selected at that moment.
            Assert.Equal("R", page.Call(IAddIn.IN_JAVASCRIPT_ATTACHED)[Protocol.Status]);
            var changed = page.Sent.Single();
            Assert.Equal(IAddIn.OUT_CONTEXT_ITEM_CHANGED, changed[Protocol.Op]);
            var header = (Dictionary<string, object>)changed.Arg();
            Assert.Equal("Attach test", header["subject"]);
            Assert.Equal(ItemHeaderDTO.ITEM_TYPE_MAIL, header["itemType"]);
            // A received mail is expected to count as inbound.
            Assert.Equal(true, header["inbound"]);
        }

        [Fact]
        public void PageRequestsOnTheExplorersSelectedItem()
        {
            AppointmentItem meeting = world.Meeting("Planning");
            world.Check(RibbonItem.RIBBON_ITEM_BASIC_TASKPANE, world.Explorer, true);
            try
            {
                world.Explorer.Select(meeting);
                // With the explorer pane shown, requests act on whatever the explorer has
                // selected, here the meeting.
                Call(world.Explorer, IAddIn.IN_SET_SUBJECT, "Planning 2027");
                Call(world.Explorer, IAddIn.IN_SET_LOCATION, "Room 4");
                Assert.Equal("Planning 2027", meeting.Subject);
                Assert.Equal("Room 4", Call(world.Explorer, IAddIn.IN_GET_LOCATION).Arg());
                // The date format is a hidden string, so dates are set through the add-in's own methods.
                var addIn = (ExplorerAddIn)world.SideBar(world.Explorer).Controller;
                addIn.SetStartDate(new DateTime(2027, 1, 4, 10, 0, 0));
                addIn.SetEndDate(new DateTime(2027, 1, 4, 11, 0, 0));
                Assert.Equal(new DateTime(2027, 1, 4, 11, 0, 0), meeting.End);
                Assert.Equal(new DateTime(2027, 1, 4, 10, 0, 0), addIn.GetStartDate());
                Assert.Equal(ItemHeaderDTO.ITEM_TYPE_MEETING, Call(world.Explorer, IAddIn.IN_GET_ITEM_TYPE).Arg());
                Assert.Equal(meeting.GlobalAppointmentID, Call(world.Explorer, IAddIn.IN_GET_ITEM_ID).Arg());
                // Unlike the received mails above, this meeting is expected to report false.
                Assert.Equal(false, Call(world.Explorer, IAddIn.IN_IS_INBOUND).Arg());

                var bob = new ParticipantDTO { role = ParticipantDTO.ROLE_MEETING_OPTIONAL, email = "bob.stone@example.org", text = "Bob" };
                Call(world.Explorer, IAddIn.IN_ADD_PARTICIPANT, bob);
                // The same participant is added twice; only two roles come back after three adds,
                // in insertion order, so the duplicate is expected to be ignored.
                Call(world.Explorer, IAddIn.IN_ADD_PARTICIPANT, bob);
                Call(world.Explorer, IAddIn.IN_ADD_PARTICIPANT, new ParticipantDTO { role = ParticipantDTO.ROLE_MEETING_RESOURCE, email = "room4@example.org" });
                // The serializer gives the list as an ArrayList of dictionaries whose roles are
                // ints.
                var participants = (ArrayList)Call(world.Explorer, IAddIn.IN_GET_PARTICIPANTS).Arg();
                Assert.Equal(new[] { ParticipantDTO.ROLE_MEETING_OPTIONAL, ParticipantDTO.ROLE_MEETING_RESOURCE },
                    participants.Cast<Dictionary<string, object>>().Select(p => (int)p["role"]));
                Call(world.Explorer, IAddIn.IN_REMOVE_PARTICIPANT, bob);
                // After removal the resource is first in the 1-based Recipients.
                Assert.Equal("room4@example.org", meeting.Recipients[1].Address);
                Call(world.Explorer, IAddIn.IN_CLEAR_PARTICIPANTS);
                Assert.Equal(0, meeting.Recipients.Count);

                Call(world.Explorer, IAddIn.IN_ADD_NORLANIA_PROPERTY, "crm", "42");
                Assert.Equal("42", Call(world.Explorer, IAddIn.IN_GET_NORLANIA_PROPERTY, "crm").Arg());
                Call(world.Explorer, IAddIn.IN_REMOVE_NORLANIA_PROPERTY, "crm");
                // Once the property is removed, the get answers with a null argument rather than
                // failing.
                Assert.Null(Call(world.Explorer, IAddIn.IN_GET_NORLANIA_PROPERTY, "crm").Arg());
                // Saved being true shows the property changes are expected to be written back to
                // the item.
                Assert.True(meeting.Saved);

                // The answer carries the file name and Base64 content; decoding it shows the
                // location set earlier.
                var saved = (Dictionary<string, object>)Call(world.Explorer, IAddIn.IN_SAVE_AS, "meeting.html").Arg();
                Assert.Equal("meeting.html", saved["filename"]);
                Assert.Contains("Location: Room 4", Encoding.UTF8.GetString(Convert.FromBase64String((string)saved["content"])));
                // This request answers with status F instead of a saved file.
                Assert.Equal("F", Call(world.Explorer, IAddIn.IN_SAVE_AS, "meeting.MSG")[Protocol.Status]);

                Call(world.Explorer, IAddIn.IN_SET_SIDEBAR_VISIBLE, false);
                // Hiding from the page keeps the pane, only invisible; the finally then removes it
                // through the checkbox.
                Assert.False(world.AddIn.CustomTaskPanes.GetTaskPaneWithSideBar(world.Explorer).Visible);
            }
            finally { world.Check(RibbonItem.RIBBON_ITEM_BASIC_TASKPANE, world.Explorer, false); }
        }

        [Fact]
        public void RibbonActionEventCarriesTheSavedItemWhenItsFlagAsks()
        {
            Explorer explorer = world.Outlook.Explorers.Add(world.Inbox);
            explorer.Select(world.ReceivedMail("Action test"));
            var page = new PageSideBar(OfficeFixture.PortalUrl);
            var addIn = new ExplorerAddIn(WebContext.Find(OfficeFixture.PortalUrl), world.AddIn.Ribbon, page, explorer);
            // Gives the hand-built add-in a pane on this explorer, so the ribbon lookups and
            // clicks below reach it through that window.
            world.AddIn.CreateTaskPane(addIn, new Outlook.ExplorerTaskPane.ExplorerTaskPaneStyle());
            // The page defines two buttons; they appear as Item1 and Item2 by position, Root is
            // visible and there is no Item3.
            page.Call(IAddIn.IN_SETUP_RIBBONS, new object[] { new[] {
                new RibbonDTO { key = "a", actionId = "with-item", text = "Keep", flags = RibbonDTO.FLAG_INCLUDE_DOCUMENT },
                new RibbonDTO { key = "b", actionId = "without", text = "Plain" } } });
            Assert.Equal("Keep", world.Label("Item1", explorer));
            Assert.True(world.Visible("Root", explorer));
            Assert.False(world.Visible("Item3", explorer));

            world.Click("Item1", explorer);
            world.Click("Item2", explorer);
            // Only ribbon-action events, in click order; the serializer gives Op as an int.
            var events = page.Sent.Where(e => (int)e[Protocol.Op] == IAddIn.OUT_RIBBON_ACTION).Select(e => (Dictionary<string, object>)e.Arg()).ToList();
            Assert.Equal("with-item", events[0]["actionId"]);
            // The flagged button's event carries the selected mail saved as mail.msg, the name
            // SaveItemAs uses when none is given; the other carries a null blob.
            Assert.Equal("mail.msg", ((Dictionary<string, object>)events[0]["blob"])["filename"]);
            Assert.Equal("without", events[1]["actionId"]);
            Assert.Null(events[1]["blob"]);
        }

        [Fact]
        public void PageRequestsOnAMailWindow()
        {
            Inspector inspector = NewMailFromRibbon();
            var mail = (MailItem)inspector.CurrentItem;
            var document = (Microsoft.Office.Interop.Word.Document)inspector.WordEditor;
            // The file extension chooses the body format: .html sets an HTML body, .txt a plain
            // one.
            Call(inspector, IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "body.html", contentAsByteArray = Encoding.UTF8.GetBytes("<p>Dear Bob</p>") });
            Assert.Equal(OlBodyFormat.olFormatHTML, mail.BodyFormat);
            Assert.Equal("<p>Dear Bob</p>", mail.HTMLBody);
            Call(inspector, IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "body.txt", contentAsByteArray = Encoding.UTF8.GetBytes("Dear Bob,") });
            Assert.Equal(OlBodyFormat.olFormatPlain, mail.BodyFormat);

            Call(inspector, IAddIn.IN_SET_SUBJECT, "Offer");
            // Double quotes in the display text become single quotes in the recipient name, and
            // the CC role maps to olCC.
            Call(inspector, IAddIn.IN_ADD_PARTICIPANT, new ParticipantDTO { role = ParticipantDTO.ROLE_MAIL_CC, email = "carol@example.org", text = "Carol \"C\"" });
            // An originator sets the sending account, with its address lowercased.
            Call(inspector, IAddIn.IN_ADD_PARTICIPANT, new ParticipantDTO { role = ParticipantDTO.ROLE_MAIL_ORIGINATOR, email = "ANN.LEE@example.org" });
            Assert.Equal((int)OlMailRecipientType.olCC, mail.Recipients[1].Type);
            Assert.Equal("Carol 'C'", mail.Recipients[1].Name);
            Assert.Equal("ann.lee@example.org", mail.SendUsingAccount.SmtpAddress);
            Assert.Equal(ItemHeaderDTO.ITEM_TYPE_MAIL, Call(inspector, IAddIn.IN_GET_ITEM_TYPE).Arg());

            // Collapses the selection just before the final paragraph mark so the inserts go at
            // the end of the body.
            document.Range(document.Content.End - 1, document.Content.End - 1).Select();
            Call(inspector, IAddIn.IN_INSERT_NEW_LINE, false);
            Call(inspector, IAddIn.IN_INSERT_TEXT, new TextDTO(TextDTO.ALIGN_CENTER, TextDTO.STYLE_BOLD, "our offer"));
            Call(inspector, IAddIn.IN_INSERT_TEXT0, " follows");
            Call(inspector, IAddIn.IN_REPLACE_TEXT, "offer", "quote");
            Assert.Equal("Dear Bob,\nour quote follows", mail.Body);
            // The search text may span a line break; the \n in both arguments matches the body's
            // break.
            Call(inspector, IAddIn.IN_REPLACE_TEXT, "Bob,\nour", "Ann,\nyour");
            Assert.Equal("Dear Ann,\nyour quote follows", mail.Body);
            Call(inspector, IAddIn.IN_INSERT_LIST, new object[] { new[] { new TextDTO { text = "one" }, new TextDTO { text = "two" } } });
            // The header has two cells and the data row three; the third is expected to be
            // dropped, leaving a two-column table.
            Call(inspector, IAddIn.IN_INSERT_TABLE, new object[] { new[] { new TextDTO { text = "Name" }, new TextDTO { text = "Price" } }, new[] { new[] { new TextDTO { text = "A" }, new TextDTO { text = "1" }, new TextDTO { text = "cut" } } } });
            Assert.Equal("Name | Price\nA | 1", document.Tables[1].ToString());
            // The PDF is expected to become an attachment, while the image becomes an inline shape
            // in the body.
            Call(inspector, IAddIn.IN_INSERT_OBJECT, new BlobDTO { filename = "terms.pdf", contentAsByteArray = new byte[] { 37, 80 } });
            Call(inspector, IAddIn.IN_INSERT_OBJECT, new BlobDTO { filename = "logo.png", contentAsByteArray = new byte[] { 1 } });
            Assert.Equal("terms.pdf", mail.Attachments[1].DisplayName);
            Assert.Equal("logo.png", Path.GetFileName(document.Shapes.Single().FileName));
            Call(inspector, IAddIn.IN_SELECT_ALL);
            Assert.Equal(document.Content.End, document.ActiveWindow.Selection.End);

            // Sending must answer R and move the mail to Outbox.
            Assert.Equal("R", Call(inspector, IAddIn.IN_SEND_MAIL)[Protocol.Status]);
            Assert.Contains(mail, world.Outlook.Outbox);
            Call(inspector, IAddIn.IN_CLOSE_DOCUMENT);
            // The later close request closes with a prompt for saving rather than discarding.
            Assert.Equal(OlInspectorClose.olPromptForSave, inspector.ClosedWith);
        }

        [Fact]
        public void SignatureIsKeptWhenTheContentAsksForIt()
        {
            Inspector inspector = NewMailFromRibbon();
            var mail = (MailItem)inspector.CurrentItem;
            var document = (Microsoft.Office.Interop.Word.Document)inspector.WordEditor;
            // Word ends paragraphs with \r; positions 3 to 10 cover the seven characters from the
            // first dash to the last n, marked as the signature by the bookmark below.
            document.Content.Text = "Hi\r-- \rAnn\r";
            document.Bookmarks.Add("_MailAutoSig", document.Range(3, 10));
            // With preserveMailSignature the new text replaces only what comes before the
            // signature, which is kept and marked again under __initialMailSignature.
            Call(inspector, IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "body.txt", contentAsByteArray = Encoding.UTF8.GetBytes("Dear Bob\n"), preserveMailSignature = true });
            Assert.Equal("Dear Bob\n-- \nAnn", mail.Body);
            Assert.Equal("-- \rAnn\r", document.Bookmarks["__initialMailSignature"].Range.Text);
            // Without the flag the whole body, signature included, is replaced.
            Call(inspector, IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "body.txt", contentAsByteArray = Encoding.UTF8.GetBytes("Plain") });
            Assert.Equal("Plain", mail.Body);
            inspector.Close(OlInspectorClose.olDiscard);
        }

        [Fact]
        public void ZipContentBecomesTheHtmlBodyWithItsReferencedImages()
        {
            Inspector inspector = NewMailFromRibbon();
            var mail = (MailItem)inspector.CurrentItem;
            var zip = new MemoryStream();
            // The archive must be disposed to write its directory before ToArray; leaveOpen keeps
            // the memory stream from being closed with it.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // The HTML refers to its image by a cid: path that contains a slash.
                using (var writer = new StreamWriter(archive.CreateEntry("body.html").Open())) writer.Write("<img src=\"cid:img/logo.png\">");
                archive.CreateEntry("img/logo.png").Open().Dispose();
                // Not referenced by the HTML, so it is expected not to be attached.
                archive.CreateEntry("img/unused.png").Open().Dispose();
            }
            Call(inspector, IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "mail.zip", contentAsByteArray = zip.ToArray() });
            // The slash becomes an underscore, cid:img/logo.png turning into cid:img_logo.png; the
            // single attachment shows logo.png and carries img_logo.png in the property checked
            // below.
            Assert.Equal("<img src=\"cid:img_logo.png\">", mail.HTMLBody);
            Attachment logo = mail.Attachments.Cast<Attachment>().Single();
            Assert.Equal("logo.png", logo.DisplayName);
            Assert.Equal("img_logo.png", logo.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E"));
            // An empty .HTML blob answers with status F.
            Assert.Equal("F", Call(inspector, IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "mail.HTML", contentAsByteArray = new byte[0] })[Protocol.Status]);

            // An RTF body file becomes the rich text body.
            byte[] rtf = Encoding.ASCII.GetBytes("{\\rtf1\\ansi Dear {\\b Bob}\\par}");
            // A fresh archive holding only an RTF body entry.
            zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var body = archive.CreateEntry("body.rtf").Open()) body.Write(rtf, 0, rtf.Length);
            Call(inspector, IAddIn.IN_NEW_DOCUMENT, new BlobDTO { filename = "mail.zip", contentAsByteArray = zip.ToArray() });
            Assert.Equal(OlBodyFormat.olFormatRichText, mail.BodyFormat);
            // RTFBody is expected to hold the entry's bytes unchanged.
            Assert.Equal(rtf, mail.RTFBody);
            inspector.Close(OlInspectorClose.olDiscard);
        }

        [Fact]
        public void TriggerMailIsDiscardedAndANewMailOpensForItsContext()
        {
            // A Windows Forms context lets work the add-in posts run in the message loop that
            // OpenTrigger pumps; the finally restores the previous context.
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                // The headers are logged, the token's value not.
                long logged = new FileInfo(Log.ActiveLogFile).Length;
                // Only this open runs at DEBUG; the level goes back to WARNING here and again in
                // finally.
                Log.Level = LogLevel.DEBUG;
                // The base URL header names the second context, so the new mail's sidebar points
                // there with the token in its query.
                Inspector mail = OpenTrigger(world.ReceivedMail("Trigger", "Received: from a by b\r\nReceived: from c by a\r\nX-Add-In-NORLANIA-Base-Url: " + OfficeFixture.OtherUrl + "\r\nX-Add-In-NORLANIA-Token: abc\r\n"));
                Log.Level = LogLevel.WARNING;
                // Reads only what this open appended, from the length measured before it.
                string log = File.ReadAllText(Log.ActiveLogFile).Substring((int)logged);
                Assert.Contains("X-Add-In-NORLANIA-Token:", log);
                Assert.DoesNotContain("abc", log);
                Assert.Equal("http://localhost:8080/test-other/cecc/catalogapiredirection.ashx?addin_type=messages&addin_token=abc&forceNewClientSession=1", world.SideBar(mail).TargetUri.ToString());
                mail.Close(OlInspectorClose.olDiscard);

                MailItem billed = world.ReceivedMail("Billed", "Subject: Billed\r\n");
                // The same pair can come from BillingInformation as comma-separated name=value
                // entries; t=2 survives whole because only the first equals sign splits name from
                // value.
                billed.BillingInformation = "NORLANIA-Base-Url=" + OfficeFixture.PortalUrl + ",NORLANIA-Token=t=2";
                mail = OpenTrigger(billed);
                Assert.Contains("addin_token=t=2", world.SideBar(mail).TargetUri.ToString());
                mail.Close(OlInspectorClose.olDiscard);

                MailItem plain = world.ReceivedMail("Plain", "Subject: Plain\r\n");
                // A mail with neither headers nor billing entries is not handled, so Handle
                // returns false.
                Assert.False(new TriggerDocumentHandler().Handle(world.Outlook.Inspectors.Add(plain)));
            }
            finally
            {
                Log.Level = LogLevel.WARNING;
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public void HeadersAreParsedWithFoldedValues()
        {
            // A line starting with a space continues the previous header, so Subject keeps the
            // folded line with its CRLF; the last header has no CRLF after it and is expected to
            // be dropped.
            MailItem mail = world.ReceivedMail("Headers", "Subject: Hi\r\n there\r\nX-A: 1\r\nX-Last: no end");
            Dictionary<string, string> headers = OutlookUtil.GetMailHeaders(new ComRegistry(), mail);
            Assert.Equal("Hi\r\n there", headers["Subject"]);
            Assert.Equal("1", headers["X-A"]);
            Assert.False(headers.ContainsKey("X-Last"));
            MailItem twice = world.ReceivedMail("Twice", "Received: a\r\nReceived: b\r\n");
            // When a header repeats, the first value is the one kept.
            Assert.Equal("a", OutlookUtil.GetMailHeaders(new ComRegistry(), twice)["Received"]);
        }

        [Fact]
        public void HiddenPropertiesRolesAndDisplayTexts()
        {
            MailItem mail = world.ReceivedMail("Hidden");
            // a appears twice and the first value, 1, is returned; the lookup is case-sensitive,
            // so A finds nothing.
            mail.BillingInformation = "a=1,b=x=y,a=2";
            Assert.Equal("1", OutlookUtil.GetHiddenProperty(mail, "a"));
            Assert.Equal("x=y", OutlookUtil.GetHiddenProperty(mail, "b"));
            Assert.Null(OutlookUtil.GetHiddenProperty(mail, "A"));
            Assert.Null(OutlookUtil.GetHiddenProperty(world.Meeting("No billing"), "a"));

            // Quotes in the name become single quotes and the name is wrapped in double quotes; a
            // blank name leaves only the bracketed address.
            Assert.Equal("\"Ann 'A'\" <ann@example.org>", OutlookUtil.CreateSMTPDisplayText("Ann \"A\"", "ann@example.org"));
            Assert.Equal("<ann@example.org>", OutlookUtil.CreateSMTPDisplayText(" ", "ann@example.org"));

            var com = new ComRegistry();
            OutlookUtil.AddParticipant(com, mail, new ParticipantDTO { role = ParticipantDTO.ROLE_MAIL_BCC, email = "x@example.org" });
            OutlookUtil.AddParticipant(com, mail, new ParticipantDTO { role = ParticipantDTO.ROLE_MAIL_FROM, email = "y@example.org" });
            var roles = OutlookUtil.GetParticipants(com, mail).Select(p => p.role + " " + p.email);
            // Roles compare as numbers: the first two entries came with the received mail, and the
            // FROM participant added here reads back as 12, the same number as the mail's existing
            // one.
            Assert.Equal(new[] { "10 bob.stone@example.org", "12 ann.lee@example.org", "14 x@example.org", "12 y@example.org" }, roles);
            Assert.True(OutlookUtil.IsInbound(com, mail));
            OutlookUtil.ClearParticipants(com, mail);
            // Clearing is expected to leave only FROM participants.
            Assert.DoesNotContain(OutlookUtil.GetParticipants(com, mail), p => p.role != ParticipantDTO.ROLE_MAIL_FROM);
        }

        [Fact]
        public void SaveFormatsFollowTheExtension()
        {
            MailItem mail = world.ReceivedMail("Save formats");
            // Each extension picks an OlSaveAsType, and the returned file name is the one asked
            // for.
            foreach (var (name, type) in new[] { ("a.doc", OlSaveAsType.olDoc), ("a.txt", OlSaveAsType.olTXT), ("a.ics", OlSaveAsType.olICal), ("a.vcard", OlSaveAsType.olVCard) })
            {
                Assert.Equal(name, OutlookUtil.SaveItemAs(mail, name).filename);
                Assert.Equal(type, mail.SavedAsType);
            }
            // A null name falls back to mail.msg saved as Unicode MSG.
            Assert.Equal("mail.msg", OutlookUtil.SaveItemAs(mail, null).filename);
            Assert.Equal(OlSaveAsType.olMSGUnicode, mail.SavedAsType);
            // Assert.Throws needs exactly System.Exception, not a subclass.
            Assert.Throws<System.Exception>(() => OutlookUtil.SaveItemAs(mail, "a.eml"));
        }
    }
}
