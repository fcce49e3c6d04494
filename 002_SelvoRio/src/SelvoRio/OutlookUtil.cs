/*
 * Static helpers that read, classify, edit, export and fill Outlook mail, appointment and task
 * items, handing each COM object they obtain to com.Register. Read paths turn an item into an
 * ItemHeaderDTO by combining GetItemId, IsInbound, GetParticipants and GetNorlaniaProperties.
 * Those in turn resolve recipient addresses through GetSMTPAddress and read named properties
 * through GetPropertyAccessor. Write paths add or remove recipients, set named properties and then
 * call Save, or export an item to a BlobDTO through a temporary file. InsertMailContent replaces a
 * mail body from txt, html or zip content, backing up the signature before the body is replaced
 * and restoring it afterwards as a bookmarked range in the Word editor. StartProcessForNewMail
 * changes the shared Preferences.Instance compose-pane flag only for its own duration.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;
using OfficeGlobals;
using Outlook.MailComposeTaskPane;
namespace SelvoRio
{
    /// <summary>
    /// Implements a bunch of static utilities and conveniencies to handle Outlook items.
    /// </summary>
    public sealed partial class OutlookUtil
    {
        /// <summary>
        /// Property tag read by GetMailHeaderString; GetMailHeaders then splits the returned block
        /// into single headers with HEADERS_REGEX.
        /// </summary>
        public const string MAIL_HEADER_SCHEMA = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        /// <summary>
        /// Property read by the default branch of GetSMTPAddress, for address entry types that no
        /// explicit case handles.
        /// </summary>
        public const string SMTP_ADDRESS_SCHEMA = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        /// <summary>
        /// Namespace prefix for named properties. GetNorlaniaProperty, AddNorlaniaProperty and
        /// RemoveNorlaniaProperty all append the bare property name to it, so a value written under
        /// one name is read back only with exactly the same name.
        /// </summary>
        public const string NORLANIA_EXTENDED_PROPERTY_PREFIX = "http://schemas.microsoft.com/mapi/string/{6f873b60-b30c-47da-bd3f-e9f1d518df8f}/";
        /// <summary>
        /// Used with RegexOptions.Multiline, so ^ matches at each line start and each match is one
        /// header. A match is a name of letters, digits and hyphens, then a colon with optional
        /// spaces or tabs, then a value that may run over folded lines (CRLF followed by a space or
        /// tab), then a closing CRLF. Example: "Subject: a\r\n b\r\n" gives name "Subject" and
        /// value "a\r\n b". A last header without a closing CRLF is not matched.
        /// </summary>
        private const string HEADERS_REGEX = "^(?<name>[-A-Za-z0-9]+)(?<delim>:[ \\t]*)(?<value>([^\\r\\n]|\\r\\n[ \\t]+)*)(?<end>\\r\\n)";
        /// <summary>
        /// Bookmark name that both restore methods give to the range holding the reinserted
        /// signature, so the two paths mark the signature the same way.
        /// </summary>
        private const string SIGNATURE_TEXT_KEY = "__initialMailSignature";

        /// <summary>
        /// Reads key=value pairs from a MailItem's BillingInformation, which holds comma-separated
        /// pairs. Each pair is split at its first '=' only, so values may contain '='. Keys are
        /// compared exactly, with no trimming. Example: "a=1,b=x=y" with key "b" returns "x=y",
        /// while " b=2" never matches "b". Non-mail items, empty billing text and keys that are not
        /// found all return null.
        /// </summary>
        public static string GetHiddenProperty(object item, string key)
        {
            return SafeAction.Call(delegate
            {
                string result = null;
                // The first matching pair wins; later pairs with the same key are never reached.
                if (item is MailItem) {
                    string billing = (item as MailItem).BillingInformation;
                    if (string.IsNullOrEmpty(billing)) {
                        return null;
                    }
                    String[] items = billing.Split(new Char[] { ',' });
                    foreach (String item2 in items){
                        String[] tokens = item2.Split(new Char[] { '=' }, 2);
                        if (tokens.Length == 2 && tokens[0] == key) {
                            return tokens[1];
                        }
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Picks an identifier by item type: ConversationIndex for mails and GlobalAppointmentID
        /// for appointments. Null and every other type give null.
        /// </summary>
        public static string GetItemId(object item0)
        {
            return SafeAction.Call(delegate
            {
                string result = null;
                if (item0 == null)
                {
                    return null;
                }
                if (item0 is MailItem)
                {
                    MailItem item = item0 as MailItem;
                    return item.ConversationIndex;
                }
                if (item0 is AppointmentItem)
                {
                    AppointmentItem item = item0 as AppointmentItem;
                    return item.GlobalAppointmentID;
                }
                return result;
            });
        }

        /// <summary>
        /// Goes from the item to its inspector and then to that inspector's WordEditor, cast to a
        /// Word document. Both restore methods use this document to find the end of the body and to
        /// add the signature bookmark.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Document ThisDocument(ComRegistry com, MailItem item)
        {
            return (Microsoft.Office.Interop.Word.Document)com.Register(com.Register<Microsoft.Office.Interop.Outlook.Inspector>(item.GetInspector).WordEditor);
        }

        /// <summary>
        /// Returns the Selection of the Word application that owns the item's document. It reflects
        /// whatever range was last selected there, which is why RestoreMailSignatureWithCutAndPaste
        /// calls Select on a range before fetching it.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Selection ThisSelection(ComRegistry com, MailItem item)
        {
            return com.Register<Microsoft.Office.Interop.Word.Selection>(com.Register<Microsoft.Office.Interop.Word.Application>(ThisDocument(com, item).Application).Selection);
        }

        /// <summary>
        /// Gets a value indicating if the item received.
        /// </summary>
        /// <param name="com">ComRegistry instance.</param>
        /// <param name="item0">An Outlook item (MailItem, AppointmentItem).</param>
        /// <returns>true, if the item is received; false otherwise.</returns>
        public static bool IsInbound(ComRegistry com, object item0)
        {
            // Returns true when the current session user's Address matches the Address of any
            // recipient, ignoring case. The raw AddressEntry.Address values are compared, not
            // SMTP-resolved ones. Non-mail items return false.
            if (item0 is MailItem)
            {
                var item = item0 as MailItem;
                String address = null;
                try
                {
                    address = com.Register(com.Register(com.Register(item.Session).CurrentUser).AddressEntry).Address;
                    foreach (var ri in com.list<Recipient>(com.Register(item.Recipients)))
                    {
                        if (String.Equals(com.Register(ri.AddressEntry).Address,address,StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    if (Log.IsDebug)
                    {
                        Log.Debug("OutlookUtil.IsInbound: received=" + item.SentOn + ", " + item.ReceivedTime + ", from=" + item.SenderName + ", subject=" + item.Subject, ex);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the Address of item.Sender equals the current session user's Address,
        /// ignoring case. Any exception while reading either one gives false and a debug log entry.
        /// </summary>
        public static bool IsOutbound(ComRegistry com, _MailItem item)
        {
            try
            {
                String address = com.Register(com.Register(com.Register(item.Session).CurrentUser).AddressEntry).Address;
                if (String.Equals(com.Register(item.Sender).Address, address, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                if (Log.IsDebug)
                {
                    Log.Debug("OutlookUtil.IsOutbound: received=" + item.SentOn + ", " + item.ReceivedTime + ", from=" + item.SenderName + ", subject=" + item.Subject, ex);
                }
            }
            return false;
        }

        public static string GetSenderSMTPAddress(ComRegistry com, _MailItem item)
        {
            // The "EX" type marks an Exchange sender, whose SenderEmailAddress is not an SMTP
            // address. Every other type returns SenderEmailAddress as is; an Exchange sender is
            // resolved through its Sender address entry with GetSMTPAddress.
            if (item.SenderEmailType != "EX")
            {
                return item.SenderEmailAddress;
            }
            return GetSMTPAddress(com, com.Register(item.Sender));
        }

        /// <summary>
        /// Resolves an address entry to an SMTP address, and returns null for a null entry.
        /// Exchange users, public folders, organizations and remote users use
        /// ExchangeUser.PrimarySmtpAddress. Exchange distribution lists use
        /// ExchangeDistributionList.PrimarySmtpAddress. Contact, contact list and SMTP entries
        /// return Address directly. Any other type reads SMTP_ADDRESS_SCHEMA through the
        /// PropertyAccessor.
        /// </summary>
        public static string GetSMTPAddress(ComRegistry com, AddressEntry ae)
        {
            if (ae == null)
            {
                return null;
            }
            // Besides the lookup delegate, the call receives ae.Address and a lambda that builds a
            // descriptive text only when it is invoked.
            return SafeAction.Call(delegate
            {
                switch (ae.AddressEntryUserType)
                {
                    case OlAddressEntryUserType.olExchangeUserAddressEntry:
                    case OlAddressEntryUserType.olExchangePublicFolderAddressEntry:
                    case OlAddressEntryUserType.olExchangeOrganizationAddressEntry:
                    case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                        {
                            var exu = com.Register(ae.GetExchangeUser());
                            // A null Exchange user yields null instead of an exception.
                            if (exu == null)
                            {
                                return null;
                            }
                            else
                            {
                                return exu.PrimarySmtpAddress;
                            }
                        }
                    case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                        {
                            var edl = com.Register(ae.GetExchangeDistributionList());
                            if (edl == null)
                            {
                                return null;
                            }
                            else
                            {
                                return edl.PrimarySmtpAddress;
                            }
                        }
                    case OlAddressEntryUserType.olOutlookContactAddressEntry:
                    case OlAddressEntryUserType.olOutlookDistributionListAddressEntry:
                    case OlAddressEntryUserType.olSmtpAddressEntry:
                        {
                           return ae.Address;
                        }
                    default:
                        {
                            // The 'as string' cast turns a non-string property value into null.
                            return com.Register(ae.PropertyAccessor).GetProperty(SMTP_ADDRESS_SCHEMA) as string;
                        }
                }
            }, ae.Address, () => "Oveview of SMTP addresses for '" + ae.AddressEntryUserType + "' : " + ae.Address);
        }

        /// <summary>
        /// Creates a SMTP display name using addressentry.
        /// </summary>
        /// <param name="text">The name of the addressentry.</param>
        /// <param name="email">The SMTP email of the addressentry.</param>
        public static string CreateSMTPDisplayText(string text, string email)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrWhiteSpace(text))
            {
                sb.Append("\"");
                sb.Append(text.Replace("\"","'"));
                sb.Append("\"");
                sb.Append(" ");
            }
            if (!String.IsNullOrWhiteSpace(email))
            {
                sb.Append("<");
                sb.Append(email);
                sb.Append(">");
            }
            // Trim drops the trailing space that is left after the name when no address follows.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Creates a new mail, opens an inspector for it and attaches a side bar that shows a
        /// portal URL built from "messages", the token and the optional action. A null webContext
        /// does nothing.
        /// </summary>
        public static void StartProcessForNewMail(ComRegistry com, WebContext webContext, string token, string action = null)
        {
            if (webContext == null)
            {
                return;
            }
            var current = Preferences.Instance.OutlookMailComposeTaskPaneVisible;
            // The preference stays false only while the new inspector and task pane are built. The
            // finally block puts back the saved value even when a step throws.
            Preferences.Instance.OutlookMailComposeTaskPaneVisible = false;
            try {
                _Application app = Globals.ThisAddIn.Application;
                _MailItem item = com.Register( app.CreateItem(OlItemType.olMailItem));
                Inspector inspector = com.Register(com.Register(app.Inspectors).Add(item));
                inspector.Activate();
                Uri url = webContext.NewPortalUrl("messages", token, action);
                var addIn = new MailInspectorAddIn(webContext, Globals.ThisAddIn.Ribbon, new SideBarControl(url), inspector);
                // Hides the create-new-object button on this inspector's ribbon only; the Refresh
                // below makes the change show up.
                addIn.RibbonBar.GetOrCreateRibbonItem("ribbonButtonCreateNewObject").Visible = false;
                var taskPane = Globals.ThisAddIn.CreateTaskPane(addIn, new MailComposeTaskPaneStyle());
                taskPane.Control.Focus();
                addIn.RibbonBar.Refresh();
            }
            finally {
                Preferences.Instance.OutlookMailComposeTaskPaneVisible = current;
            }
        }

        /// <summary>
        /// Null returns null. Appointments and mails are mapped field by field, and every other
        /// type throws NotImplementedException.
        /// </summary>
        public static ItemHeaderDTO ItemToDTO(ComRegistry com, object item0)
        {
            if (item0 == null)
            {
                return null;
            }
            if (item0 is AppointmentItem)
            {
                AppointmentItem item = item0 as AppointmentItem;
                ItemHeaderDTO  dto = new ItemHeaderDTO();
                // Appointments are always reported as inbound.
                dto.itemType = ItemHeaderDTO.ITEM_TYPE_MEETING;
                dto.itemId = OutlookUtil.GetItemId(item);
                dto.subject = item.Subject;
                dto.startDateAsDateTime = item.Start;
                dto.endDateAsDateTime = item.End;
                dto.location = item.Location;
                dto.inbound = true;
                dto.participants = OutlookUtil.GetParticipants(com, item);
                dto.norlaniaCrmProperties = OutlookUtil.GetNorlaniaProperties(com, item);
                return dto;
            }
            if (item0 is MailItem)
            {
                MailItem item = item0 as MailItem;
                ItemHeaderDTO dto = new ItemHeaderDTO();
                dto.itemType = ItemHeaderDTO.ITEM_TYPE_MAIL;
                dto.itemId = OutlookUtil.GetItemId(item);
                dto.subject = item.Subject;
                // Unsent mails keep the DTO's default start and end dates, because SentOn and
                // ReceivedTime are copied only once the mail has been sent.
                if (item.Sent)
                {
                    dto.startDateAsDateTime = item.SentOn;
                    dto.endDateAsDateTime = item.ReceivedTime;
                }
                dto.inbound = OutlookUtil.IsInbound(com, item);
                dto.participants = OutlookUtil.GetParticipants(com, item);
                dto.norlaniaCrmProperties = OutlookUtil.GetNorlaniaProperties(com, item);
                return dto;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every setter and getter below follows one pattern: a null item is ignored (setters) or
        /// yields a null or empty value (getters), and an unsupported type throws
        /// NotImplementedException.
        /// </summary>
        public static void SetSubject(object item, string subject)
        {
            if (item == null)
            {
                return;
            }
            if (item is MailItem)
            {
                (item as MailItem).Subject = subject;
            } else if (item is AppointmentItem)
            {
                (item as AppointmentItem).Subject = subject;
            } else { 
                throw new NotImplementedException();
            }
        }
        public static string GetSubject(object item)
        {
            if (item == null)
            {
                return null;
            }
            if (item is MailItem)
            {
                return (item as MailItem).Subject;
            }
            else if (item is AppointmentItem)
            {
                return (item as AppointmentItem).Subject;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Location exists only on appointments, so mails throw here as well.
        /// </summary>
        public static void SetLocation(object item, string location)
        {
            if (item == null)
            {
                return;
            }
            if (item is AppointmentItem)
            {
                (item as AppointmentItem).Location = location;
            } else { 
                throw new NotImplementedException();
            }
        }
        public static string GetLocation(object item)
        {
            if (item == null)
            {
                return null;
            }
            if (item is AppointmentItem)
            {
                return (item as AppointmentItem).Location;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only appointments accept a start date, although GetStartDate also reads mails through
        /// SentOn.
        /// </summary>
        public static void SetStartDate(object item, DateTime startDate)
        {
            if (item == null)
            {
                return;
            }
            if (item is AppointmentItem)
            {
                (item as AppointmentItem).Start = startDate;
            } else { 
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Returns JsonDateTimeExtensions.EMPTY_DATE for null. Mails use SentOn and appointments
        /// use Start.
        /// </summary>
        public static DateTime GetStartDate(object item)
        {
            if (item == null)
            {
                return JsonDateTimeExtensions.EMPTY_DATE;
            }
            if (item is MailItem)
            {
                return (item as MailItem).SentOn;
            }
            if (item is AppointmentItem)
            {
                return (item as AppointmentItem).Start;
            }
            throw new NotImplementedException();
        }

        public static void SetEndDate(object item, DateTime endDate)
        {
            if (item == null)
            {
                return;
            }
            if (item is AppointmentItem)
            {
                (item as AppointmentItem).End = endDate;
            } else { 
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Mirrors GetStartDate: mails use ReceivedTime, appointments use End, and null gives
        /// EMPTY_DATE.
        /// </summary>
        public static DateTime GetEndDate(object item)
        {
            if (item == null)
            {
                return JsonDateTimeExtensions.EMPTY_DATE;
            }
            if (item is MailItem)
            {
                return (item as MailItem).ReceivedTime;
            }
            if (item is AppointmentItem)
            {
                return (item as AppointmentItem).End;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds a participant to the item.
        /// </summary>
        /// <param name="com">ComRegistry instance.</param>
        /// <param name="item0">An Outlook item (AppointmentItem, MailItem).</param>
        /// <param name="p">Informations about the participant.</param>
        public static void AddParticipant(ComRegistry com, object item0, ParticipantDTO p)
        {
            // For appointments, the role is mapped to a meeting recipient type, with unknown roles
            // becoming required. The new recipient is skipped only if one with the same type and
            // the same SMTP address, ignoring case, already exists. The same address with another
            // type is added again.
            if (item0 is AppointmentItem)
            {
                var item = item0 as AppointmentItem;
                int otype = MeetingRecipientTypeByRole(p.role);
                Log.Debug("AddParticipant: " + p.text + "(" + p.email + ") role=" + p.role + " => " + otype, null);
                // Without an email no duplicate check happens; the recipient is added from its
                // display text alone.
                if (p.email != null)
                {
                    foreach (var ri in com.list<Recipient>(com.Register(item.Recipients)))
                    {
                        String address = GetSMTPAddress(com, com.Register(ri.AddressEntry));
                        Log.Trace("AddParticipant: ... " + address + "," + ri.Type + " ...", null);
                        if (ri.Type == otype && String.Equals(p.email, address, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Trace("AddParticipant: already added.", null);
                            return;
                        }
                    }
                }

                Log.Trace("AddParticipant: ... new recipient ...", null);
                var newRecipient = com.Register(com.Register(item.Recipients).Add(CreateSMTPDisplayText(p.text, p.email)));
                newRecipient.Type = otype;
                // The result of Resolve is not checked, so a recipient that does not resolve stays
                // in the list.
                newRecipient.Resolve();
            }
            else if (item0 is MailItem)
            {
                var item = item0 as MailItem;
                // The originator role adds no recipient. It selects the sending account whose SMTP
                // address matches, and leaves SendUsingAccount unchanged when no account matches.
                if (p.role == ParticipantDTO.ROLE_MAIL_ORIGINATOR)
                {
                    Log.Debug("AddParticipant: sender " + p.email, null);
                    var account = FindAccountByEmail(com, com.Register(item.Application), p.email);
                    if (account != null)
                    {
                        item.SendUsingAccount = account;
                    }
                    return;
                }

                // Unknown mail roles become To recipients; the duplicate check below works as in
                // the appointment branch.
                int otype = MailRecipientTypeByRole(p.role);
                Log.Debug("AddParticipant: " + p.text + "(" + p.email + ") role=" + p.role + " => "  + otype, null);
                if (p.email != null)
                {
                    foreach (var ri in com.list<Recipient>(com.Register(item.Recipients)))
                    {
                        String address = GetSMTPAddress(com, com.Register(ri.AddressEntry));
                        Log.Trace("AddParticipant: ... " + address + "," + ri.Type + " ...", null);
                        if (ri.Type == otype && string.Equals(p.email, address, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Trace("AddParticipant: already added.", null);
                            return;
                        }
                    }
                }

                Log.Trace("AddParticipant: ... new recipient ...", null);
                var newRecipient = com.Register(com.Register(item.Recipients).Add(CreateSMTPDisplayText(p.text, p.email)));
                newRecipient.Type = otype;
                newRecipient.Resolve();
            }
        }

        /// <summary>
        /// Scans the session's accounts in order and returns the first whose SmtpAddress equals the
        /// email, ignoring case. A null email, or no match, returns null.
        /// </summary>
        private static Account FindAccountByEmail(ComRegistry com, Application app, String email)
        {
            if (email == null)
            {
                Log.Trace("OutlookUtil::findAccountByEmail: email is null.", null);
                return null;
            }
            Log.Trace("OutlookUtil::findAccountByEmail: searching '" + email, null);
            Account result = null;
            foreach (var a in com.list<Account>(com.Register(com.Register(app.Session).Accounts)))
            {
                Log.Trace("OutlookUtil::findAccountByEmail: ... " + a.DisplayName + " => '" + a.SmtpAddress + "' ...", null);
                if (string.Equals(email, a.SmtpAddress, StringComparison.OrdinalIgnoreCase))
                {
                    result = a;
                    Log.Debug("OutlookUtil::findAccountByEmail: found account " + a.DisplayName + ".", null);
                    break;
                }
            }
            if (result == null)
            {
                Log.Debug("OutlookUtil::findAccountByEmail: no account found for email '" + email, null);
                return null;
            }
            return result;
        }

        /// <summary>
        /// Maps participant roles to meeting recipient types; any unknown role becomes a required
        /// attendee.
        /// </summary>
        private static int MeetingRecipientTypeByRole(int role)
        {
            switch (role)
            {
                case ParticipantDTO.ROLE_MEETING_ORGANIZER: return (int)OlMeetingRecipientType.olOrganizer;
                case ParticipantDTO.ROLE_MEETING_REQUIRED: return (int)OlMeetingRecipientType.olRequired;
                case ParticipantDTO.ROLE_MEETING_OPTIONAL: return (int)OlMeetingRecipientType.olOptional;
                case ParticipantDTO.ROLE_MEETING_RESOURCE: return (int)OlMeetingRecipientType.olResource;
                default: return (int)OlMeetingRecipientType.olRequired;
            }
        }

        /// <summary>
        /// Maps participant roles to mail recipient types; any unknown role becomes To. The
        /// originator case is never reached from AddParticipant, which returns before mapping that
        /// role.
        /// </summary>
        private static int MailRecipientTypeByRole(int role)
        {
            switch (role)
            {
                case ParticipantDTO.ROLE_MAIL_ORIGINATOR: return (int)OlMailRecipientType.olOriginator;
                case ParticipantDTO.ROLE_MAIL_TO: return (int)OlMailRecipientType.olTo;
                case ParticipantDTO.ROLE_MAIL_CC: return (int)OlMailRecipientType.olCC;
                case ParticipantDTO.ROLE_MAIL_BCC: return (int)OlMailRecipientType.olBCC;
                default: return (int)OlMailRecipientType.olTo;
            }
        }

        /// <summary>
        /// Removes a participant to the item.
        /// </summary>
        /// <param name="com">ComRegistry instance.</param>
        /// <param name="item0">An Outlook item (AppointmentItem, MailItem).</param>
        /// <param name="p">Informations about the participant.</param>
        public static void RemoveParticipant(ComRegistry com, object item0, ParticipantDTO p)
        {
            // A null email removes nothing. Otherwise every recipient whose SMTP address matches,
            // ignoring case, is removed, whatever its type.
            if (p.email == null)
            {
                return;
            }
            if (item0 is AppointmentItem)
            {
                var item = item0 as AppointmentItem;
                int ct = com.Register(item.Recipients).Count;
                // Recipients are 1-based and removing one shifts the later indexes down, so the
                // loop runs from Count down to 1. Example with three recipients matching at 1 and
                // 3: i=3 is removed, i=2 is kept, then i=1 is removed, and no index is skipped.
                for (int i = ct; i > 0; i--)
                {
                    var ri = com.Register(com.Register(item.Recipients)[i]);
                    if (string.Equals(p.email, GetSMTPAddress(com, com.Register(ri.AddressEntry)), StringComparison.OrdinalIgnoreCase))
                    {
                        com.Register(item.Recipients).Remove(i);
                    }
                }
            }
            else if (item0 is MailItem)
            {
                var item = item0 as MailItem;
                int ct = com.Register(item.Recipients).Count;
                for (int i = ct; i > 0; i--)
                {
                    var ri = com.Register(com.Register(item.Recipients)[i]);
                    if (string.Equals(p.email, GetSMTPAddress(com, com.Register(ri.AddressEntry)), StringComparison.OrdinalIgnoreCase))
                    {
                        com.Register(item.Recipients).Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every recipient except those whose Type equals the numeric value of
        /// OlMailRecipientType.olOriginator. It walks backwards for the same index-shift reason as
        /// RemoveParticipant. The same comparison is used for appointments.
        /// </summary>
        public static void ClearParticipants(ComRegistry com, object item0)
        {
            if (item0 is AppointmentItem)
            {
                var item = item0 as AppointmentItem;
                int ct = com.Register(item.Recipients).Count;
                for (int i = ct; i > 0; i--)
                {
                    var ri = com.Register(com.Register(item.Recipients)[i]);
                    if (ri.Type != (int)OlMailRecipientType.olOriginator)
                    {
                        com.Register(item.Recipients).Remove(i);
                    }
                }
            }
            else if (item0 is MailItem)
            {
                var item = item0 as MailItem;
                int ct = com.Register(item.Recipients).Count;
                for (int i = ct; i > 0; i--)
                {
                    var ri = com.Register(com.Register(item.Recipients)[i]);
                    if (ri.Type != (int)OlMailRecipientType.olOriginator)
                    {
                        com.Register(item.Recipients).Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all participants of an item.
        /// </summary>
        /// <param name="com">ComRegistry instance.</param>
        /// <param name="item0">An Outlook item (AppointmentItem, MailItem).</param>
        /// <returns>Returns a list of participants</returns>
        public static ParticipantDTO[] GetParticipants(ComRegistry com, object item0)
        {
            // Builds one DTO for each recipient with a non-blank Address. The email is the
            // SMTP-resolved address, which may be null, and the role comes from the recipient
            // type. Items that are neither appointments nor mails give an empty array.
            if (item0 is AppointmentItem)
            {
                var item = item0 as AppointmentItem;
                var result = new List<ParticipantDTO>();
                foreach (var ri in com.list<Recipient>(com.Register(item.Recipients))) {
                    if (String.IsNullOrWhiteSpace(ri.Address)) {
                        continue;
                    }
                    var p = new ParticipantDTO();
                    p.email = GetSMTPAddress(com, com.Register(ri.AddressEntry));
                    switch (ri.Type)
                    {
                        case (int)OlMeetingRecipientType.olOrganizer: p.role = ParticipantDTO.ROLE_MEETING_ORGANIZER; break;
                        case (int)OlMeetingRecipientType.olRequired:  p.role = ParticipantDTO.ROLE_MEETING_REQUIRED; break;
                        case (int)OlMeetingRecipientType.olOptional:  p.role = ParticipantDTO.ROLE_MEETING_OPTIONAL; break;
                        case (int)OlMeetingRecipientType.olResource:  p.role = ParticipantDTO.ROLE_MEETING_RESOURCE; break;
                        default:                                      p.role = ParticipantDTO.ROLE_OTHER; break;
                    }
                    // Any recipient whose SMTP address equals the organizer's is forced to the
                    // organizer role, whatever its type. The comparison is case-sensitive, and
                    // GetOrganizer is looked up again for each recipient.
                    if (p.email != null && p.email == GetSMTPAddress(com, com.Register(item.GetOrganizer())))
                    {
                        p.role = ParticipantDTO.ROLE_MEETING_ORGANIZER;
                    }
                    result.Add(p);
                }
                return result.ToArray();
            }
            else if (item0 is MailItem)
            {
                var item = item0 as MailItem;
                var result = new List<ParticipantDTO>();
            
                // The sender is listed first, as ROLE_MAIL_FROM. The check uses the raw
                // SenderEmailAddress, while the stored email is the resolved SMTP address.
                if (!String.IsNullOrWhiteSpace(item.SenderEmailAddress))
                {
                    var p = new ParticipantDTO();
                    p.role = ParticipantDTO.ROLE_MAIL_FROM;
                    p.email = GetSenderSMTPAddress(com, item);
                    result.Add(p);
                }

                foreach (var ri in com.list<Recipient>(com.Register(item.Recipients))) {
                    if (String.IsNullOrWhiteSpace(ri.Address)) {
                        continue;
                    }
                    var p = new ParticipantDTO();
                    p.email = GetSMTPAddress(com, com.Register(ri.AddressEntry));
                    switch (ri.Type)
                    {
                        case (int)OlMailRecipientType.olOriginator: p.role = ParticipantDTO.ROLE_MAIL_ORIGINATOR; break;
                        case (int)OlMailRecipientType.olTo:  p.role = ParticipantDTO.ROLE_MAIL_TO; break;
                        case (int)OlMailRecipientType.olCC:  p.role = ParticipantDTO.ROLE_MAIL_CC; break;
                        case (int)OlMailRecipientType.olBCC: p.role = ParticipantDTO.ROLE_MAIL_BCC; break;
                        default :       p.role = ParticipantDTO.ROLE_OTHER; break;
                    }
                    result.Add(p);
                }
                return result.ToArray();
            }
            return new ParticipantDTO[0];
        }
        
        /// <summary>
        /// Saves an item.
        /// </summary>
        /// <param name="item0">An Outlook item (MailItem, AppointmentItem)</param>
        public static void Save(object item0)
        {
            // Saves mail, appointment and task items; any other type is ignored without error.
            SafeAction.Run(delegate
            {
                if (item0 is MailItem)
                {
                    (item0 as MailItem).Save();
                }
                else
                if (item0 is AppointmentItem)
                {
                    (item0 as AppointmentItem).Save();
                }
                else
                if (item0 is TaskItem)
                {
                    (item0 as TaskItem).Save();
                }
            });
        }

        /// <summary>
        /// Returns the registered PropertyAccessor for mail, appointment and task items, and null
        /// for other types.
        /// </summary>
        public static PropertyAccessor GetPropertyAccessor(ComRegistry com, object item0)
        {
            return SafeAction.Call(delegate
            {
                if (item0 is MailItem)
                {
                    MailItem item = item0 as MailItem;
                    return com.Register(item.PropertyAccessor);
                }
                if (item0 is AppointmentItem)
                {
                    AppointmentItem item = item0 as AppointmentItem;
                    return com.Register(item.PropertyAccessor);
                }
                if (item0 is TaskItem)
                {
                    TaskItem item = item0 as TaskItem;
                    return com.Register(item.PropertyAccessor);
                }
                return null;
            });
        }

        /// <summary>
        /// Reads the raw header block as one string. The cast expects the property to be a string.
        /// </summary>
        public static string GetMailHeaderString(ComRegistry com, object item)
        {
            return (string)(GetPropertyAccessor(com, item).GetProperty(MAIL_HEADER_SCHEMA));
        }

        public static Dictionary<string, string> GetMailHeaders(ComRegistry com, object item)
        {
            // Example: "From: a\r\nTo: b\r\n c\r\n" gives From → "a" and To → "b\r\n c"; folded
            // continuation lines stay inside the value as they are.
            string headers = GetMailHeaderString(com, item);
            // Keys are header names exactly as written and are compared case-sensitively.
            // A name that occurs twice, as with several Received lines, keeps its first value.
            // Regex.Matches throws on a null header string.
            return Regex.Matches(headers, HEADERS_REGEX, RegexOptions.Multiline).Cast<Match>().GroupBy(p => p.Groups["name"].Value).ToDictionary(g => g.Key, g => g.First().Groups["value"].Value);
        }

        /// <summary>
        /// Reads the named property stored under the prefix plus name. A null accessor or a
        /// non-string value gives null.
        /// </summary>
        public static string GetNorlaniaProperty(ComRegistry com, object item0, string name)
        {
            try
            {
                PropertyAccessor acc = GetPropertyAccessor(com, item0);
                if (acc != null)
                {
                    return (acc.GetProperty(NORLANIA_EXTENDED_PROPERTY_PREFIX + name) as string);
                }
            }
            catch (System.Exception ex)
            {
                Log.Info("Unable to get '" + name + "' property: " + ex.Message, null);
            }
            return null;
        }

        /// <summary>
        /// Checks a fixed list of two property names in order and returns only those that have a
        /// non-null value, so the array holds zero, one or two entries.
        /// </summary>
        public static NorlaniaPropertyDTO[] GetNorlaniaProperties(ComRegistry com, object item0)
        {
            var result = new List<NorlaniaPropertyDTO>();
            string name = null;
            try
            {
                foreach (var name0 in new string[] { NorlaniaPropertyDTO.NORLANIA_LOGO_URL, NorlaniaPropertyDTO.NORLANIA_INITIAL_EMAIL_SIGNATURE })
                {
                    // The name is kept outside the loop so the catch block can log which property
                    // was being read.
                    name = name0;
                    var value = GetNorlaniaProperty(com, item0, name);
                    if ( value != null) {
                        var p =new NorlaniaPropertyDTO();
                        p.name = name;
                        p.value = value;
                        result.Add(p);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Info("OutlookUtil::GetNorlaniaProperties: Unable to get '" + name, ex);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Sets the named property and saves the item straight away through Save. Nothing happens
        /// for types without an accessor.
        /// </summary>
        public static void AddNorlaniaProperty(ComRegistry com, object item0, string name, string value)
        {
            SafeAction.Run(delegate
            {
                PropertyAccessor acc = GetPropertyAccessor(com, item0);
                if (acc != null)
                {
                    acc.SetProperty(NORLANIA_EXTENDED_PROPERTY_PREFIX + name, value);
                    Save(item0);
                }
            }, () => "Unable to add '" + name);
        }

        /// <summary>
        /// Deletes the named property and saves the item. Any exception is logged at info level and
        /// not rethrown.
        /// </summary>
        public static void RemoveNorlaniaProperty(ComRegistry com, object item0, string name)
        {
            try
            {
                PropertyAccessor acc = GetPropertyAccessor(com, item0);
                if (acc != null)
                {
                    acc.DeleteProperty(NORLANIA_EXTENDED_PROPERTY_PREFIX + name);
                    Save(item0);
                }
            }
            catch (System.Exception ex)
            {
                Log.Info("Unable to remove '" + name, ex);
            }
        }

        /// <summary>
        /// Saves an Outlook item as its original format and return it as a BlobDTO.
        /// </summary>
        /// <param name="item0">An Outlook item (MailItem, AppointmentItem)</param>
        /// <param name="filename">The desired filename.</param>
        /// <returns>filename, content, doc/rtf/html/...</returns>
        public static BlobDTO SaveItemAs(object item0, String filename)
        {
            // A null filename is replaced by a default only for mails and appointments; the
            // default name selects the .msg export.
            if (filename == null)
            {
                if (item0 is MailItem)
                {
                    filename = "mail.msg";
                }
                else if (item0 is AppointmentItem)
                {
                    filename = "appointment.msg";
                }
            }
            Log.Debug("OutlookUtil::SaveItemAs: " + filename, null);
            // The export type comes from the text after the last dot, compared case-sensitively.
            // Example: "report.v2.html" gives "html" and olHTML, while "REPORT.MSG" throws. A name
            // without a dot is read whole as its extension.
            String[] extensionTokens = filename.Split(new Char[] { '.' });
            OlSaveAsType st;
            switch (extensionTokens[extensionTokens.Length - 1])
            {
                case  "msg"  : st = OlSaveAsType.olMSGUnicode ; break;
                case  "doc"  : st = OlSaveAsType.olDoc        ; break;
                case  "html" : st = OlSaveAsType.olHTML ; break;
                case  "mhtml": st = OlSaveAsType.olMHTML; break;
                case  "txt"  : st = OlSaveAsType.olTXT  ; break;
                case  "ics"  : st = OlSaveAsType.olICal ; break;
                case  "vcal" : st = OlSaveAsType.olVCal ; break;
                case  "vcard": st = OlSaveAsType.olVCard; break;
                default      : throw new System.Exception("Unsupported extention:" + extensionTokens[extensionTokens.Length - 1]);
            }

            // The temporary file is always named "mail." plus the extension, whatever filename was
            // given; the caller's filename is kept only on the returned BlobDTO.
            String tempFile = FileUtil.NewTempFile("mail." + extensionTokens[extensionTokens.Length - 1], null, true);
            Log.Debug("OutlookUtil:SaveItemAs: saving to '" + tempFile + "' as type " + st, null);

            // save item to temproray file...
            MailItem mailItem0 = null;
            AppointmentItem appointmentItem0 = null;
            TaskItem taskItem0 = null;
            if (item0 is MailItem)
            {
                mailItem0 = item0 as MailItem;
                // Pending changes are committed to the item before it is exported.
                if (!mailItem0.Saved)
                {
                    mailItem0.Save();
                }
                mailItem0.SaveAs(tempFile, st);
            }
            else if (item0 is AppointmentItem)
            {
                appointmentItem0 = item0 as AppointmentItem;
                if (!appointmentItem0.Saved)
                {
                    appointmentItem0.Save();
                }
                appointmentItem0.SaveAs(tempFile, st);
            }
            else if (item0 is TaskItem)
            {
                taskItem0 = item0 as TaskItem;
                if (!taskItem0.Saved)
                {
                    taskItem0.Save();
                }
                taskItem0.SaveAs(tempFile, st);
            }

            // load file to BlobDTO...
            BlobDTO result = new BlobDTO();
            result.filename = filename;
            // FileShare.ReadWrite lets the export be read even if another handle still has the
            // file open.
            using (FileStream inp = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The whole exported file is copied into memory, so the returned blob holds a copy
                // of its bytes.
                MemoryStream outp = new MemoryStream();
                inp.CopyTo(outp);
                result.contentAsByteArray = outp.ToArray();
            }

            FileUtil.DeleteTempFile(tempFile, true);
            return result;
        }

        public static void InsertMailContent(ComRegistry com, MailItem item, BlobDTO blob)
        {
            // The signature is preserved when either the global preference or the blob asks for
            // it. The backup is taken before the body is replaced, because setting Body, HTMLBody
            // or the ZIP content overwrites the existing body, signature included. The backup
            // value is a file name or null, and RestoreMailSignatureAsFormattedText later appends
            // that file and deletes it.
            var preserveSignature = Preferences.Instance.OutlookMailComposePreserveSignature || blob.preserveMailSignature;
            var textBackup = preserveSignature ? BackupMailSignatureAsFormattedText(com, item) : null;
            Log.Trace("OutlookUtil::InsertMailContent: preserveSignature=" + preserveSignature + ", textBackup='" + textBackup, null);
            String[] extensionTokens = blob.filename.Split(new Char[] { '.' });
            // The extension picks the format: txt becomes a plain body and html or htm an HTML
            // body, both decoded as UTF-8; zip goes through InsertMailContentFromZIP. Any other
            // extension throws once the backup has been taken.
            switch (extensionTokens[extensionTokens.Length - 1])
            {
                case  "txt"  :
                    item.BodyFormat = OlBodyFormat.olFormatPlain;
                    item.Body = System.Text.Encoding.UTF8.GetString(blob.contentAsByteArray);
                    RestoreMailSignatureAsFormattedText(com, item, textBackup);
                    break;
                case  "html" : 
                case  "htm"  :
                    item.BodyFormat = OlBodyFormat.olFormatHTML;
                    item.HTMLBody = System.Text.Encoding.UTF8.GetString(blob.contentAsByteArray);
                    RestoreMailSignatureAsFormattedText(com, item, textBackup);
                    break;
                case  "zip"  :
                    InsertMailContentFromZIP(com, item, blob);
                    RestoreMailSignatureAsFormattedText(com, item, textBackup);
                    break;
                default:
                    throw new System.Exception("Unsupported extention:" + extensionTokens[extensionTokens.Length - 1]);
            }
        }

        /// <summary>
        /// Pastes the clipboard at the end of the body and bookmarks what was pasted. It does
        /// nothing unless wasBackuped is true, and it relies on the signature already being on the
        /// clipboard.
        /// </summary>
        public static void RestoreMailSignatureWithCutAndPaste(ComRegistry com, MailItem item, bool wasBackuped, bool useHtml)
        {
            if (!wasBackuped)
            {
                return;
            }
            int endPosOfBody = 0;
            Microsoft.Office.Interop.Word.Document document = ThisDocument(com, item);
 #pragma warning disable CS1716
            // End minus one places the insertion point before the document's final paragraph mark.
            // An empty document has End 1, which gives position 0, so nothing is pasted.
            endPosOfBody = document.Range(Missing.Value, Missing.Value).End - 1;
 #pragma warning restore CS1716
            if (endPosOfBody > 0)
            {
                    document.Range(endPosOfBody, endPosOfBody).Select();
                    Microsoft.Office.Interop.Word.Selection selection = ThisSelection(com, item);
                    if (selection != null) {
                        Log.Trace("OutlookUtil::RestoreMailSignatureWithCutAndPaste: useHtml=" + useHtml, null);
                        // useHtml pastes with the original formatting kept; otherwise a plain
                        // Paste uses Word's default paste behaviour.
                        if (useHtml)
                        {
                            selection.PasteAndFormat(Microsoft.Office.Interop.Word.WdRecoveryType.wdFormatOriginalFormatting);
                        } else {
                            selection.Paste();
                        }
                        // Example: a body ending at 120 pastes at 119; if 30 characters arrive,
                        // End becomes 150 and the bookmark covers [119, 150].
                        var r = document.Range(endPosOfBody, document.Range(Missing.Value, Missing.Value).End);
                        Log.Trace("OutlookUtil::RestoreMailSignatureWithCutAndPaste: added range ["+r.Start+", "+ r.End+"].", null);
                        document.Bookmarks.Add(SIGNATURE_TEXT_KEY, r);
                    } else {
                        Log.Trace("OutlookUtil::RestoreMailSignatureWithCutAndPaste: no selection available.", null);                        
                    }
                }
        }

        /// <summary>
        /// Appends the backed-up signature file to the end of the body and bookmarks it. A null
        /// filename does nothing.
        /// </summary>
        public static void RestoreMailSignatureAsFormattedText(ComRegistry com, MailItem item, string filename)
        {
            if (filename == null)
            {
                return;
            }
            int endPosOfBody = 0;
            Microsoft.Office.Interop.Word.Document document = ThisDocument(com, item);
 #pragma warning disable CS1716
            endPosOfBody = document.Range(Missing.Value, Missing.Value).End - 1;
 #pragma warning restore CS1716

            if (endPosOfBody > 0)
            {
                Log.Trace("OutlookUtil::RestoreMailSignatureAsFormattedText: filename=" + filename, null);
                // ImportFragment inserts the file's content at the last character's range, and
                // false keeps the fragment's own formatting instead of matching the destination.
                document.Characters.Last.FormattedText.ImportFragment(filename, false);
                Microsoft.Office.Interop.Word.Selection selection = ThisSelection(com, item);

                // The bookmark runs from the old end position to the new document end, the same
                // way as in the cut-and-paste variant.
                var r = document.Range(endPosOfBody, document.Range(Missing.Value, Missing.Value).End);
                Log.Trace("OutlookUtil::RestoreMailSignatureAsFormattedText: added range ["+r.Start+", "+ r.End+"].", null);
                document.Bookmarks.Add(SIGNATURE_TEXT_KEY, r);
            }
            // The backup file is deleted even when the body was too short for the import to run.
            FileUtil.DeleteTempFile(filename, false);
        }

        /// <summary>
        /// Writes the blob to a temporary file and extracts it into a "tmp" subdirectory next to
        /// it. HTML is preferred over RTF, and if neither body file is found the mail body is left
        /// unchanged. The extracted directory and the ZIP file are deleted at the end.
        /// </summary>
        private static void InsertMailContentFromZIP(ComRegistry com, MailItem item, BlobDTO blob)
        {
            String filename = FileUtil.NewTempFile(blob.filename, blob.contentAsByteArray, false);
            Log.Trace("OutlookUtil::InsertMailContentFromZIP: filename=" + filename, null);
            var f = new FileInfo(filename);
            var d = f.Directory.CreateSubdirectory("tmp");
            ZipFile.ExtractToDirectory(filename, d.ToString());

            // Only the top level of the extracted directory is searched for body files; images are
            // searched in all subdirectories.
            var htmlFile = GetMailTextHtmlFile(d);
            var rtfFile = GetMailTextRtfFile(d);
            if (htmlFile != null)
            {
                Log.Trace("OutlookUtil::InsertMailContentFromZIP: item is html: " + htmlFile.FullName, null);
                item.BodyFormat = OlBodyFormat.olFormatHTML;
                string html = File.ReadAllText(htmlFile.FullName, Encoding.UTF8);

                foreach (var f2 in d.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    if (FileFormatStringExtension.IsImageFile(f2.Name))
                    {
                        // Relative path with forward slashes. Example: tmp\img\logo.png under
                        // directory tmp gives "img/logo.png".
                        var name = f2.FullName.Substring(d.FullName.Length+1).Replace(Path.DirectorySeparatorChar, '/');
                        Log.Trace("OutlookUtil::InsertMailContentFromZIP: add attachment '"+f2.FullName+"' len='"+name+"' ...", null);
                        // Only an exact double-quoted "cid:" reference to that path counts; images
                        // the HTML does not reference this way are not attached.
                        int pos = html.IndexOf("\"cid:" + name + "\"");
                        if (pos >= 0)
                        {
                            var att = com.Register(com.Register(item.Attachments).Add(f2.FullName, (int)OlAttachmentType.olByValue, null, f2.Name));
                            // Slashes become underscores in the value stored on the attachment.
                            // "img/logo.png" is stored as "img_logo.png", and its reference is
                            // rewritten to "cid:img_logo.png".
                            var contentId  = name.Replace('/', '_');
                            Log.Trace("OutlookUtil::InsertMailContentFromZIP: add property '" + contentId, null);
                            com.Register(att.PropertyAccessor).SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", contentId);
                            html = html.Replace("\"cid:" + name + "\"", "\"cid:" + contentId + "\"");
                        } else {
                            Log.Trace("OutlookUtil::InsertMailContentFromZIP: skip attachment '"+name+"' ...", null);
                        }
                    }
                }
                // The body is assigned only after the loop, once every cid reference has been
                // rewritten to its stored value.
                item.HTMLBody = html;
            } else if (rtfFile != null) {
                Log.Trace("OutlookUtil::InsertMailContentFromZIP: item is rtf: " + rtfFile.FullName, null);
                item.BodyFormat = OlBodyFormat.olFormatRichText;
                // RTF content is assigned as raw bytes, without any decoding.
                item.RTFBody = File.ReadAllBytes(rtfFile.FullName);
            }
            d.Delete(true);
            FileUtil.DeleteTempFile(filename, true);
        }

        /// <summary>
        /// Returns the first body file present, checked in the order body.html, message.html,
        /// mail.html, or null if none exists.
        /// </summary>
        private static FileInfo GetMailTextHtmlFile(DirectoryInfo dir)
        {
            foreach (var f in dir.EnumerateFiles("body.html"))
                return f;
            foreach (var f in dir.EnumerateFiles("message.html"))
                return f;
            foreach (var f in dir.EnumerateFiles("mail.html"))
                return f;
            return null;
        }

        /// <summary>
        /// Same lookup as the HTML variant, in the order body.rtf then mail.rtf.
        /// </summary>
        private static FileInfo GetMailTextRtfFile(DirectoryInfo dir)
        {
            foreach (var f in dir.EnumerateFiles("body.rtf"))
                return f;
            foreach (var f in dir.EnumerateFiles("mail.rtf"))
                return f;
            return null;
        }
    }
}
