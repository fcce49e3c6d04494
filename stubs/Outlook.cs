// Stand-in for Microsoft.Office.Interop.Outlook, the parts that the Outlook add-in calls (Outlook
// belongs to Office and is not served). Items keep what the add-in writes so it can be read back;
// a mail's body is edited in its inspector through a Word document, as Outlook's editor is Word.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using OfficeStubs;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3 }
    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0, olExchangeDistributionListAddressEntry = 1, olExchangePublicFolderAddressEntry = 2,
        olExchangeAgentAddressEntry = 3, olExchangeOrganizationAddressEntry = 4, olExchangeRemoteUserAddressEntry = 5,
        olOutlookContactAddressEntry = 10, olOutlookDistributionListAddressEntry = 11, olLdapAddressEntry = 20,
        olSmtpAddressEntry = 30, olOtherAddressEntry = 40
    }
    public enum OlMeetingRecipientType { olOrganizer = 0, olRequired = 1, olOptional = 2, olResource = 3 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlSaveAsType { olTXT = 0, olRTF = 1, olTemplate = 2, olMSG = 3, olDoc = 4, olHTML = 5, olVCard = 6, olVCal = 7, olICal = 8, olMSGUnicode = 9, olMHTML = 10 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public delegate void ApplicationEvents_11_QuitEventHandler();
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_ViewSwitchEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

    public interface ApplicationEvents_11_Event { event ApplicationEvents_11_QuitEventHandler Quit; }
    public interface ExplorersEvents_Event { event ExplorersEvents_NewExplorerEventHandler NewExplorer; }
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
    }
    public interface InspectorsEvents_Event { event InspectorsEvents_NewInspectorEventHandler NewInspector; }
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
    }

    public interface _Application
    {
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        NameSpace Session { get; }
        dynamic CreateItem(OlItemType ItemType);
        Explorer ActiveExplorer();
        void Quit();
    }

    public class Application : _Application, ApplicationEvents_11_Event
    {
        private ApplicationEvents_11_QuitEventHandler quit;

        public Application(string userName, string userAddress)
        {
            Session = new NameSpace(this, userName, userAddress);
            Explorers = new Explorers(this);
            Inspectors = new Inspectors(this);
        }

        public NameSpace Session { get; }
        public Explorers Explorers { get; }
        public Inspectors Inspectors { get; }
        public List<MailItem> Outbox { get; } = new List<MailItem>();

        public dynamic CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem: return new MailItem(this);
                case OlItemType.olAppointmentItem: return new AppointmentItem(this);
                case OlItemType.olTaskItem: return new TaskItem(this);
                // olContactItem and any other type throw a COMException in this stub, whereas
                // Outlook's CreateItem also makes contact items.
                default: throw new COMException("Unsupported item type " + ItemType);
            }
        }

        public Explorer ActiveExplorer() { return Explorers.Active; }

        /// <summary>Outlook quits: the Quit event goes out.</summary>
        public void Quit() { quit?.Invoke(); }

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit { add { quit += value; } remove { quit -= value; } }
    }

    public class NameSpace
    {
        internal NameSpace(Application application, string userName, string userAddress)
        {
            Application = application;
            CurrentUser = new Recipient(application, OutlookParse.DisplayText(userName, userAddress));
            CurrentUser.Resolve();
            Accounts = new Accounts();
        }

        public Application Application { get; }
        public Recipient CurrentUser { get; }
        public Accounts Accounts { get; }
    }

    public class Accounts : ComCollection<Account>
    {
        internal Accounts() : base(new List<Account>()) { }

        public Account Add(string displayName, string smtpAddress)
        {
            var account = new Account { DisplayName = displayName, SmtpAddress = smtpAddress };
            Items.Add(account);
            return account;
        }
    }

    public class Account
    {
        public string DisplayName { get; internal set; }
        public string SmtpAddress { get; internal set; }
    }

    /// <summary>Parses recipient display texts such as "Ann Lee" &lt;ann@example.org&gt;.</summary>
    internal static class OutlookParse
    {
        private static readonly Regex displayText = new Regex("^\\s*(?:\"?(?<name>[^\"<]*?)\"?\\s*)?<(?<address>[^>]+)>\\s*$");

        internal static string DisplayText(string name, string address) { return "\"" + name + "\" <" + address + ">"; }

        internal static void Split(string text, out string name, out string address)
        {
            var match = displayText.Match(text ?? "");
            if (match.Success)
            {
                address = match.Groups["address"].Value.Trim();
                name = match.Groups["name"].Value.Trim();
                if (name.Length == 0) name = address;
            }
            else
            {
                name = (text ?? "").Trim();
                address = name.Contains("@") ? name : null;
            }
        }
    }

    public class Recipient
    {
        private readonly string text;

        internal Recipient(Application application, string text)
        {
            Application = application;
            this.text = text;
            OutlookParse.Split(text, out string name, out string address);
            Name = name;
        }

        public Application Application { get; }
        public string Name { get; private set; }
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        public AddressEntry AddressEntry { get; private set; }
        public string Address { get { return AddressEntry?.Address; } }

        /// <summary>Resolves the display text to an SMTP address entry; false when it holds no address.</summary>
        public bool Resolve()
        {
            OutlookParse.Split(text, out string name, out string address);
            if (address == null) return false;
            AddressEntry = new AddressEntry(name, address);
            return true;
        }
    }

    public class Recipients : ComCollection<Recipient>
    {
        private readonly Application application;

        internal Recipients(Application application) : base(new List<Recipient>()) { this.application = application; }

        public Recipient Add(string Name)
        {
            var recipient = new Recipient(application, Name);
            Items.Add(recipient);
            return recipient;
        }

        public void Remove(int Index)
        {
            var unused = this[Index];
            Items.RemoveAt(Index - 1);
        }
    }

    public class AddressEntry
    {
        public AddressEntry(string name, string address)
        {
            Name = name;
            Address = address;
            PropertyAccessor = new PropertyAccessor();
        }

        public string Name { get; }
        public string Address { get; }
        public OlAddressEntryUserType AddressEntryUserType { get; set; } = OlAddressEntryUserType.olSmtpAddressEntry;
        public PropertyAccessor PropertyAccessor { get; }
        public ExchangeUser ExchangeUser { get; set; }
        public ExchangeDistributionList ExchangeDistributionList { get; set; }

        public ExchangeUser GetExchangeUser() { return ExchangeUser; }
        public ExchangeDistributionList GetExchangeDistributionList() { return ExchangeDistributionList; }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class ExchangeDistributionList
    {
        public string PrimarySmtpAddress { get; set; }
    }

    /// <summary>An item's named properties; reading one never set throws, as Outlook does.</summary>
    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object GetProperty(string SchemaName)
        {
            if (!values.TryGetValue(SchemaName, out object value)) throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            return value;
        }

        public void SetProperty(string SchemaName, object Value) { values[SchemaName] = Value; }

        /// <summary>The names of the properties set, for the host to list.</summary>
        public IEnumerable<string> SchemaNames { get { return values.Keys; } }

        public void DeleteProperty(string SchemaName)
        {
            if (!values.Remove(SchemaName)) throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
        }
    }

    public class Attachments : ComCollection<Attachment>
    {
        internal Attachments() : base(new List<Attachment>()) { }

        /// <summary>Attaches a copy of the file's bytes; the position is taken as 1-based.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Source is cast to a file path, so an Outlook item passed as Source throws an
            // InvalidCastException here, whereas Outlook attaches items too.
            string path = (string)Source;
            var attachment = new Attachment
            {
                FileName = System.IO.Path.GetFileName(path),
                DisplayName = DisplayName as string ?? System.IO.Path.GetFileName(path),
                Content = System.IO.File.ReadAllBytes(path)
            };
            // Position is taken as a 1-based place in the list, and a value outside 1 to Count, or
            // one that is not an int, appends; Outlook reads it as a place in a rich-text body
            // instead.
            int at = Position is int p && p >= 1 && p <= Items.Count ? p - 1 : Items.Count;
            Items.Insert(at, attachment);
            return attachment;
        }
    }

    public class Attachment
    {
        public string FileName { get; internal set; }
        public string DisplayName { get; internal set; }
        public byte[] Content { get; internal set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
    }

    /// <summary>What mails, appointments and tasks share: subject, properties, saving.</summary>
    public abstract class OutlookItem : ItemEvents_10_Event
    {
        private string subject;
        private ItemEvents_10_OpenEventHandler open;
        private ItemEvents_10_PropertyChangeEventHandler propertyChange;

        protected OutlookItem(Application application)
        {
            Application = application;
            Recipients = new Recipients(application);
        }

        public Application Application { get; }
        public NameSpace Session { get { return Application.Session; } }
        public Recipients Recipients { get; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public Attachments Attachments { get; } = new Attachments();
        public bool Saved { get; internal set; }
        public OlSaveAsType? SavedAsType { get; private set; }
        public virtual string Body { get; set; }

        public string Subject
        {
            get { return subject; }
            set { subject = value; Changed("Subject"); }
        }

        protected void Changed(string property)
        {
            Saved = false;
            propertyChange?.Invoke(property);
        }

        /// <summary>
        /// Save only sets the Saved flag and writes nothing anywhere, unlike Outlook, which stores
        /// the item in its folder.
        /// </summary>
        public void Save() { Saved = true; }

        internal bool RaiseOpen()
        {
            bool cancel = false;
            open?.Invoke(ref cancel);
            return !cancel;
        }

        /// <summary>Writes the item to the file, as a web page for the HTML types and as text otherwise.</summary>
        public void SaveAs(string Path, object Type = null)
        {
            var text = new StringBuilder();
            foreach (var line in Describe()) text.Append(line.Key).Append(": ").Append(line.Value).Append("\r\n");
            text.Append("\r\n").Append(Body);
            string content = text.ToString();
            // Only olHTML and olMHTML change the output; olMSG, olRTF, every other type and no
            // type at all get the same UTF-8 text, whereas Outlook writes each type's own format.
            if (Equals(Type, OlSaveAsType.olHTML) || Equals(Type, OlSaveAsType.olMHTML))
                content = "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(content) + "</pre></body></html>";
            System.IO.File.WriteAllText(Path, content, new UTF8Encoding(false));
            SavedAsType = Type as OlSaveAsType?;
        }

        protected virtual IEnumerable<KeyValuePair<string, string>> Describe()
        {
            yield return new KeyValuePair<string, string>("Subject", Subject);
            yield return new KeyValuePair<string, string>("To", string.Join("; ", Recipients.Cast<Recipient>().Select(r => r.Address ?? r.Name)));
        }

        event ItemEvents_10_OpenEventHandler ItemEvents_10_Event.Open { add { open += value; } remove { open -= value; } }
        event ItemEvents_10_PropertyChangeEventHandler ItemEvents_10_Event.PropertyChange { add { propertyChange += value; } remove { propertyChange -= value; } }
    }

    public interface _MailItem
    {
        NameSpace Session { get; }
        string Subject { get; set; }
        bool Sent { get; }
        bool Saved { get; }
        DateTime SentOn { get; }
        DateTime ReceivedTime { get; }
        string SenderName { get; }
        AddressEntry Sender { get; }
        string SenderEmailType { get; }
        string SenderEmailAddress { get; }
        void Save();
        void Send();
    }

    public class MailItem : OutlookItem, _MailItem
    {
        private static readonly DateTime none = new DateTime(4501, 1, 1);
        private string htmlBody;
        private byte[] rtfBody;
        private Microsoft.Office.Interop.Word.Document editor;

        internal MailItem(Application application) : base(application) { }

        public string BillingInformation { get; set; }
        public string ConversationIndex { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; } = none;
        public DateTime ReceivedTime { get; set; } = none;
        public AddressEntry Sender { get; set; }
        public string SenderName { get { return Sender?.Name; } }
        public string SenderEmailType { get { return Sender == null ? null : Sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ? "EX" : "SMTP"; } }
        public string SenderEmailAddress { get { return Sender?.Address; } }
        public Account SendUsingAccount { get; set; }
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatPlain;

        /// <summary>The mail body as a Word document, as the inspector edits it.</summary>
        internal Microsoft.Office.Interop.Word.Document Editor
        {
            get
            {
                if (editor == null) editor = new Microsoft.Office.Interop.Word.Application().Documents.Add();
                return editor;
            }
        }

        /// <summary>The inspector the mail is open in, or one that is not shown.</summary>
        public Inspector GetInspector { get { return Application.Inspectors.Of(this) ?? new Inspector(Application, this); } }

        public override string Body
        {
            get { return Editor.Text; }
            set
            {
                Editor.Content.Text = (value ?? "").Replace("\r\n", "\r").Replace('\n', '\r') + "\r";
                Changed("Body");
            }
        }

        /// <summary>Setting the HTML body also sets the text body to the page's text.</summary>
        public string HTMLBody
        {
            get { return htmlBody ?? "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(Body) + "</pre></body></html>"; }
            set
            {
                // BodyFormat is left as it was here, while Outlook switches it to HTML. The text
                // comes from turning br, /p and /div tags into line breaks and dropping all other
                // tags, so "<p>Hi</p><br>x" gives Hi, an empty line, then x.
                Body = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(value ?? "", "<(br|/p|/div)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));
                htmlBody = value;
                Changed("HTMLBody");
            }
        }

        /// <summary>The RTF body's bytes; setting them also sets the text body to the text without
        /// control words and groups.</summary>
        public object RTFBody
        {
            get { return rtfBody; }
            set
            {
                rtfBody = (byte[])value;
                string rtf = Regex.Replace(Encoding.ASCII.GetString(rtfBody), "\r|\n", "");
                // The text comes from a plain strip, not an RTF reader, and BodyFormat is left
                // unchanged. For example, {\rtf1 Hi\par there} loses its line ends, \par and one
                // following space become a line break, and the other control words and the braces
                // go, leaving Hi and there on two lines.
                Body = Regex.Replace(Regex.Replace(rtf, @"\\par(?![a-z])\s?", "\n"), @"\\[a-z]+-?\d*\s?|[{}]", "");
                Changed("RTFBody");
            }
        }

        /// <summary>Sending puts the mail in the outbox; a sent mail can't be sent again.</summary>
        public void Send()
        {
            // After Send the mail stays readable here and only a second Send throws; in Outlook
            // the sent item can no longer be read or changed.
            if (Sent) throw new COMException("The item has been moved or deleted.");
            Sent = true;
            SentOn = DateTime.Now;
            Application.Outbox.Add(this);
        }

        protected override IEnumerable<KeyValuePair<string, string>> Describe()
        {
            yield return new KeyValuePair<string, string>("From", SenderEmailAddress);
            foreach (var line in base.Describe()) yield return line;
        }
    }

    public class AppointmentItem : OutlookItem
    {
        private string location;
        private DateTime start = new DateTime(4501, 1, 1);
        private DateTime end = new DateTime(4501, 1, 1);

        internal AppointmentItem(Application application) : base(application) { }

        public string GlobalAppointmentID { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public AddressEntry Organizer { get; set; }
        public string Location { get { return location; } set { location = value; Changed("Location"); } }
        public DateTime Start { get { return start; } set { start = value; Changed("Start"); } }
        public DateTime End { get { return end; } set { end = value; Changed("End"); } }

        public AddressEntry GetOrganizer() { return Organizer; }

        protected override IEnumerable<KeyValuePair<string, string>> Describe()
        {
            foreach (var line in base.Describe()) yield return line;
            yield return new KeyValuePair<string, string>("Location", Location);
            yield return new KeyValuePair<string, string>("Start", Start.ToString("s"));
            yield return new KeyValuePair<string, string>("End", End.ToString("s"));
        }
    }

    public class TaskItem : OutlookItem
    {
        internal TaskItem(Application application) : base(application) { }
    }

    public class MAPIFolder
    {
        public MAPIFolder(string name, OlItemType defaultItemType)
        {
            Name = name;
            DefaultItemType = defaultItemType;
        }

        public string Name { get; }
        public OlItemType DefaultItemType { get; }
        public List<object> Items { get; } = new List<object>();
    }

    public class Selection : ComCollection<object>
    {
        internal Selection(List<object> items) : base(items) { }

        public new dynamic this[int Index] { get { return base[Index]; } }
    }

    public class Explorers : ComCollection<Explorer>, ExplorersEvents_Event
    {
        private readonly Application application;
        private ExplorersEvents_NewExplorerEventHandler newExplorer;

        internal Explorers(Application application) : base(new List<Explorer>()) { this.application = application; }

        internal Explorer Active { get; set; }

        /// <summary>A new explorer window on the folder; NewExplorer goes out.</summary>
        public Explorer Add(MAPIFolder Folder)
        {
            var explorer = new Explorer(application, Folder);
            Items.Add(explorer);
            Active = Active ?? explorer;
            newExplorer?.Invoke(explorer);
            return explorer;
        }

        event ExplorersEvents_NewExplorerEventHandler ExplorersEvents_Event.NewExplorer { add { newExplorer += value; } remove { newExplorer -= value; } }
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        private readonly List<object> selected = new List<object>();
        private ExplorerEvents_10_ActivateEventHandler activate;
        private ExplorerEvents_10_SelectionChangeEventHandler selectionChange;
        private ExplorerEvents_10_ViewSwitchEventHandler viewSwitch;

        internal Explorer(Application application, MAPIFolder folder)
        {
            Application = application;
            CurrentFolder = folder;
        }

        public Application Application { get; }
        public MAPIFolder CurrentFolder { get; private set; }
        public string Caption { get { return CurrentFolder.Name + " - Outlook"; } }
        public Selection Selection { get { return new Selection(selected); } }

        public void Activate()
        {
            Application.Explorers.Active = this;
            activate?.Invoke();
        }

        /// <summary>The user selects these items; SelectionChange goes out.</summary>
        public void Select(params object[] items)
        {
            selected.Clear();
            selected.AddRange(items);
            selectionChange?.Invoke();
        }

        /// <summary>The user switches to another folder; ViewSwitch goes out.</summary>
        public void SwitchTo(MAPIFolder folder)
        {
            CurrentFolder = folder;
            selected.Clear();
            viewSwitch?.Invoke();
        }

        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate { add { activate += value; } remove { activate -= value; } }
        event ExplorerEvents_10_SelectionChangeEventHandler ExplorerEvents_10_Event.SelectionChange { add { selectionChange += value; } remove { selectionChange -= value; } }
        event ExplorerEvents_10_ViewSwitchEventHandler ExplorerEvents_10_Event.ViewSwitch { add { viewSwitch += value; } remove { viewSwitch -= value; } }
    }

    public class Inspectors : ComCollection<Inspector>, InspectorsEvents_Event
    {
        private readonly Application application;
        private InspectorsEvents_NewInspectorEventHandler newInspector;

        internal Inspectors(Application application) : base(new List<Inspector>()) { this.application = application; }

        internal Inspector Of(object item) { return Items.FirstOrDefault(i => i.Item == item); }

        /// <summary>Opens the item in a new inspector: NewInspector, then the item's Open event.</summary>
        public Inspector Add(object Item)
        {
            var inspector = new Inspector(application, Item);
            Items.Add(inspector);
            newInspector?.Invoke(inspector);
            if (!inspector.IsClosed && Item is OutlookItem item && !item.RaiseOpen()) inspector.Close(OlInspectorClose.olDiscard);
            return inspector;
        }

        internal void Closed(Inspector inspector) { Items.Remove(inspector); }

        event InspectorsEvents_NewInspectorEventHandler InspectorsEvents_Event.NewInspector { add { newInspector += value; } remove { newInspector -= value; } }
    }

    public interface _Inspector
    {
        dynamic CurrentItem { get; }
        string Caption { get; }
        void Close(OlInspectorClose SaveMode);
    }

    public class Inspector : _Inspector, InspectorEvents_10_Event
    {
        private InspectorEvents_10_ActivateEventHandler activate;
        private InspectorEvents_10_CloseEventHandler close;

        internal Inspector(Application application, object item)
        {
            Application = application;
            Item = item;
        }

        internal readonly object Item;

        public Application Application { get; }
        public dynamic CurrentItem { get { return Item; } }
        public bool IsClosed { get; private set; }
        public OlInspectorClose? ClosedWith { get; private set; }
        public string Caption { get { return ((Item as OutlookItem)?.Subject ?? "Untitled") + " - " + (Item is AppointmentItem ? "Appointment" : "Message"); } }

        /// <summary>The item's body as a Word document; only mails have one.</summary>
        public object WordEditor { get { return (Item as MailItem)?.Editor; } }

        public void Activate() { activate?.Invoke(); }

        /// <summary>Closes the window; olSave saves the item first, olDiscard drops its changes.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (IsClosed) return;
            // olPromptForSave asks nothing here and falls through like olDiscard, whereas Outlook
            // prompts the user to save.
            if (SaveMode == OlInspectorClose.olSave && Item is OutlookItem item) item.Save();
            IsClosed = true;
            ClosedWith = SaveMode;
            close?.Invoke();
            Application.Inspectors.Closed(this);
        }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate { add { activate += value; } remove { activate -= value; } }
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add { close += value; } remove { close -= value; } }
    }
}
