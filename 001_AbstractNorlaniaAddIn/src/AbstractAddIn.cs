/*
 * Base class for an add-in that serves a sidebar page: it maps each inbound request code to a
 * virtual method of the runtime type, builds the ribbon from descriptions the page sends, and
 * reports selection changes, ribbon clicks and pings back through FireEvent from AbstractAddInSpi.
 * Most request handlers throw until a subclass overrides them, and the dispatcher in the base
 * class turns that into an error response. The base constructor runs first and wires the sidebar;
 * this constructor then registers the handlers and builds the ribbon bar. OpenUrlInBrowser passes
 * only file and mailto URLs to Process.Start, and refuses file URLs that name programs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AbstractNorlaniaAddIn {
	public abstract class AbstractAddIn : AbstractAddInSpi {
		/// <summary>
		/// Ribbon descriptions from the latest SetupRibbons call, keyed by actionId; a later entry
		/// with the same actionId replaces an earlier one. Button clicks look their description up
		/// here when they fire.
		/// </summary>
		private readonly Dictionary<string, RibbonDTO> m_ribbonDtoById;

		protected AbstractAddIn(WebContext webContext, Ribbon ribbon, ISideBar sideBar, object window)
			: base(webContext, sideBar, window) {
			m_ribbonDtoById = new Dictionary<string, RibbonDTO>();
			// Registration uses GetType(), the runtime subclass, so the subclass's overrides are
			// what the dispatcher invokes; a method name that cannot be found makes
			// registerEventHandlerMethod throw, which aborts construction.
			initEventHandlerMethods();
			m_ribbonBar = new RibbonBar(ribbon, null, new WebContextProvider(webContext));
			m_ribbonBar.ConfigureForSidebar(sideBar.TargetUri);
			// This first refresh happens before any SetupRibbons call, so no items from the page
			// are loaded yet; SetupRibbons refreshes again after loading them.
			m_ribbonBar.Refresh();
		}

		private RibbonBar m_ribbonBar;

		public override RibbonBar RibbonBar {
			get {
				return m_ribbonBar;
			}
		}

		/// <summary>
		/// Ties each IN_ code to a handler by name; each name must match a method on the runtime
		/// type exactly, since registration finds it by reflection.
		/// </summary>
		internal void initEventHandlerMethods() {
			registerEventHandlerMethod(IAddIn.IN_JAVASCRIPT_ATTACHED, GetType(), "JavascriptAttached");
			registerEventHandlerMethod(IAddIn.IN_SETUP_RIBBONS, GetType(), "SetupRibbons");
			registerEventHandlerMethod(IAddIn.IN_SET_SIDEBAR_VISIBLE, GetType(), "SetSideBarVisible");

			registerEventHandlerMethod(IAddIn.IN_NEW_DOCUMENT, GetType(), "CreateNewDocument");
			registerEventHandlerMethod(IAddIn.IN_OPEN_DOCUMENT, GetType(), "OpenDocument");
			registerEventHandlerMethod(IAddIn.IN_IS_SAVE_NEEDED, GetType(), "IsSaveNeeded");
			registerEventHandlerMethod(IAddIn.IN_SAVE_AS, GetType(), "SaveAs");
			registerEventHandlerMethod(IAddIn.IN_SELECT_ALL, GetType(), "SelectAll");
			registerEventHandlerMethod(IAddIn.IN_INSERT_TEXT, GetType(), "InsertText");
			registerEventHandlerMethod(IAddIn.IN_INSERT_TEXT0, GetType(), "InsertText0");
			registerEventHandlerMethod(IAddIn.IN_INSERT_NEW_LINE, GetType(), "InsertNewLine");
			registerEventHandlerMethod(IAddIn.IN_REPLACE_TEXT, GetType(), "ReplaceText");
			registerEventHandlerMethod(IAddIn.IN_INSERT_OBJECT, GetType(), "InsertObject");
			registerEventHandlerMethod(IAddIn.IN_INSERT_LIST, GetType(), "InsertList");
			registerEventHandlerMethod(IAddIn.IN_INSERT_TABLE, GetType(), "InsertTable");
			registerEventHandlerMethod(IAddIn.IN_INSERT_HYPERLINK, GetType(), "InsertHyperlink");
			registerEventHandlerMethod(IAddIn.IN_MODIFY_HYPERLINK, GetType(), "ModifyHyperlink");
			registerEventHandlerMethod(IAddIn.IN_REMOVE_HYPERLINK, GetType(), "RemoveHyperlink");
			registerEventHandlerMethod(IAddIn.IN_ADD_PARTICIPANT, GetType(), "AddParticipant");
			registerEventHandlerMethod(IAddIn.IN_REMOVE_PARTICIPANT, GetType(), "RemoveParticipant");
			registerEventHandlerMethod(IAddIn.IN_CLEAR_PARTICIPANTS, GetType(), "ClearParticipants");
			registerEventHandlerMethod(IAddIn.IN_GET_PARTICIPANTS, GetType(), "GetParticipants");
			registerEventHandlerMethod(IAddIn.IN_SET_SUBJECT, GetType(), "SetSubject");
			registerEventHandlerMethod(IAddIn.IN_GET_SUBJECT, GetType(), "GetSubject");
			registerEventHandlerMethod(IAddIn.IN_ADD_NORLANIA_PROPERTY, GetType(), "AddNorlaniaProperty");
			registerEventHandlerMethod(IAddIn.IN_REMOVE_NORLANIA_PROPERTY, GetType(), "RemoveNorlaniaProperty");
			registerEventHandlerMethod(IAddIn.IN_GET_NORLANIA_PROPERTY, GetType(), "GetNorlaniaProperty");
			registerEventHandlerMethod(IAddIn.IN_SET_LOCATION, GetType(), "SetLocation");
			registerEventHandlerMethod(IAddIn.IN_GET_LOCATION, GetType(), "GetLocation");
			registerEventHandlerMethod(IAddIn.IN_SET_START_DATE, GetType(), "SetStartDate");
			registerEventHandlerMethod(IAddIn.IN_GET_START_DATE, GetType(), "GetStartDate");
			registerEventHandlerMethod(IAddIn.IN_SET_END_DATE, GetType(), "SetEndDate");
			registerEventHandlerMethod(IAddIn.IN_GET_END_DATE, GetType(), "GetEndDate");
			registerEventHandlerMethod(IAddIn.IN_IS_INBOUND, GetType(), "IsInbound");
			registerEventHandlerMethod(IAddIn.IN_GET_ITEM_TYPE, GetType(), "GetItemType");
			registerEventHandlerMethod(IAddIn.IN_GET_ITEM_ID, GetType(), "GetItemId");
			registerEventHandlerMethod(IAddIn.IN_INSERT_DOCVARIABLE_FIELD, GetType(), "InsertDocVariableField");
			registerEventHandlerMethod(IAddIn.IN_GET_NUMBER_OF_TABLES, GetType(), "GetNumberOfTables");
			registerEventHandlerMethod(IAddIn.IN_CLOSE_DOCUMENT, GetType(), "CloseDocument");
			registerEventHandlerMethod(IAddIn.IN_SEND_MAIL, GetType(), "SendMail");
			registerEventHandlerMethod(IAddIn.IN_OPEN_URL_IN_BROWSER, GetType(), "OpenUrlInBrowser");
		}

		/// <summary>
		/// Builds a SelectionEventDTO from the cursor position and sends it unless it equals the
		/// last one sent. For example, tableIndex 2 with anchors {"a","b"} gives table true,
		/// tableIndex 2 and two hyperlinks, each built from an anchor and null; a null tableIndex
		/// gives table false.
		/// </summary>
		public void SendSelectionChangedEvent(string anchor, int? tableIndex, string[] anchorsInTable, string docVariableFieldName) {
			SelectionEventDTO dto = new SelectionEventDTO();
			if (anchor != null) {
				dto.hyperlink = new HyperlinkDTO(anchor, null);
			}
			dto.table = tableIndex != null;
			dto.tableIndex = tableIndex;
			dto.docVariableFieldName = docVariableFieldName;
			if (anchorsInTable != null) {
				dto.hyperlinksInTable = new HyperlinkDTO[anchorsInTable.Length];
				for (int i = 0; i < anchorsInTable.Length; i++) {
					dto.hyperlinksInTable[i] = new HyperlinkDTO(anchorsInTable[i], null);
				}
			}
			// Equality is SelectionEventDTO.Equals; m_oldSelectionEvent starts null and changes
			// only when an event is actually sent, so a suppressed event never replaces it.
			if (dto.Equals(m_oldSelectionEvent)) {
				Log.Trace("ignoring selection-changed-event, because position didn't change, anchor: '" + anchor + "', tableIndex: '" + tableIndex + "', hyperlinksInTable: '" + (anchorsInTable != null ? string.Join(",", anchorsInTable) : "") + "', docVariableFieldName: '" + docVariableFieldName + "'");
				return;
			}
			m_oldSelectionEvent = dto;
			Log.Debug("sending selection-changed-event, anchor: '" + anchor + "', tableIndex: '" + tableIndex + "', hyperlinksInTable: '" + (anchorsInTable != null ? string.Join(",", anchorsInTable) : "") + "', docVariableFieldName: '" + docVariableFieldName + "'");
			FireEvent(IAddIn.OUT_SELECTION_CHANGED, dto);
		}

		/// <summary>
		/// The document blob from SaveForRibbonAction is attached only when the
		/// FLAG_INCLUDE_DOCUMENT bit is set in the description's flags, so other actions skip the
		/// save.
		/// </summary>
		public virtual void SendRibbonActionEvent(RibbonDTO dto) {
			Log.Debug("sending ribbon-action-event, actionId: " + dto.actionId);
			RibbonEventDTO ribbonEventDto = new RibbonEventDTO();
			ribbonEventDto.actionId = dto.actionId;
			if ((dto.flags & RibbonDTO.FLAG_INCLUDE_DOCUMENT) != 0) {
				ribbonEventDto.blob = SaveForRibbonAction();
			}
			FireEvent(IAddIn.OUT_RIBBON_ACTION, ribbonEventDto);
		}

		public override void SendPingEvent() {
			Log.Debug("sending ping-event");
			FireEvent(IAddIn.OUT_PING);
		}

		/// <summary>
		/// Extended application should initialize the RibbonAction in this event handler.
		/// </summary>
		public virtual void JavascriptAttached() {
			// nothing
		}

		/// <summary>
		/// Rebuilds the ribbon from the page's list; the map is cleared first so clicks on actions
		/// dropped from the list do nothing. Items are named Item1, Item2 and onward in list order,
		/// and slots up to Item5 that the list does not fill are removed. With two descriptions,
		/// Item1 and Item2 are loaded and Item3 to Item5 are removed; with six, Item6 is created
		/// and nothing is removed. A null array throws, and the dispatcher returns an error
		/// response.
		/// </summary>
		public virtual void SetupRibbons(RibbonDTO[] dtos) {
			m_ribbonDtoById.Clear();
			foreach (var dto in dtos) {
				m_ribbonDtoById[dto.actionId] = dto;
			}
			// Root is shown only when at least one description came in; the count is of distinct
			// actionIds.
			RibbonBar.GetOrCreateRibbonItem("Root").Visible = m_ribbonDtoById.Count > 0;
			int index = 1;
			foreach (var dto in dtos) {
				Log.Debug("creating ribbon-item for " + GetType() + " - " + index + ": " + dto.text);
				var ribbon = RibbonBar.GetOrCreateRibbonItem("Item" + index);
				ribbon.Load(dto);
				// The handler looks the actionId up at click time instead of using the captured
				// dto, so it sends the latest registered description for that id and does nothing
				// once a later SetupRibbons has dropped it.
				ribbon.RibbonButtonAction = new RibbonButtonAction(window => {
					SafeAction.Run(
						() => {
							RibbonDTO registeredDto;
							if (!m_ribbonDtoById.TryGetValue(dto.actionId, out registeredDto)) {
								return;
							}
							SendRibbonActionEvent(registeredDto);
						},
					   () => "RibbonButtonAction-" + dto.actionId);
				});
				index++;
			}
			while (index <= 5) {
				RibbonBar.RemoveRibbonItem("Item" + index);
				index++;
			}
			RibbonBar.Refresh();
		}

		/// <summary>
		/// Every subclass must provide this; the IN_SET_SIDEBAR_VISIBLE request passes one bool.
		/// </summary>
		public abstract void SetSideBarVisible(bool visible);

		// The page's requests. Each add-in overrides those its application supports; the others fail,
		// and the page gets an error response.
		public virtual void CreateNewDocument(BlobDTO blob) {
			throw new NotImplementedException();
		}

		public virtual void OpenDocument(BlobDTO blob, string baseUrl, string rawToken) {
			throw new NotImplementedException();
		}

		public virtual bool IsSaveNeeded() {
			throw new NotImplementedException();
		}

		public virtual BlobDTO SaveAs(string filename) {
			throw new NotImplementedException();
		}

		public virtual void SelectAll() {
			throw new NotImplementedException();
		}

		public virtual void InsertText(TextDTO styledText) {
			throw new NotImplementedException();
		}

		public virtual void InsertText0(string text) {
			throw new NotImplementedException();
		}

		public virtual void InsertNewLine(bool clearFormatting) {
			throw new NotImplementedException();
		}

		public virtual void ReplaceText(string oldText, string newText) {
			throw new NotImplementedException();
		}

		public virtual void InsertObject(BlobDTO blob) {
			throw new NotImplementedException();
		}

		public virtual void InsertList(TextDTO[] list) {
			throw new NotImplementedException();
		}

		public virtual void InsertTable(TextDTO[] headers, TextDTO[][] data) {
			throw new NotImplementedException();
		}

		public virtual void InsertHyperlink(HyperlinkDTO hyperlink) {
			throw new NotImplementedException();
		}

		public virtual void ModifyHyperlink(string anchor, string newTextToDisplay, string newAddress) {
			throw new NotImplementedException();
		}

		public virtual void RemoveHyperlink(string anchor) {
			throw new NotImplementedException();
		}

		public virtual void AddParticipant(ParticipantDTO participant) {
			throw new NotImplementedException();
		}

		public virtual void RemoveParticipant(ParticipantDTO participant) {
			throw new NotImplementedException();
		}

		public virtual void ClearParticipants() {
			throw new NotImplementedException();
		}

		public virtual ParticipantDTO[] GetParticipants() {
			throw new NotImplementedException();
		}

		public virtual void SetSubject(string subject) {
			throw new NotImplementedException();
		}

		public virtual string GetSubject() {
			throw new NotImplementedException();
		}

		public virtual void AddNorlaniaProperty(string name, string value) {
			throw new NotImplementedException();
		}

		public virtual void RemoveNorlaniaProperty(string name) {
			throw new NotImplementedException();
		}

		public virtual string GetNorlaniaProperty(string name) {
			throw new NotImplementedException();
		}

		public virtual void SetLocation(string location) {
			throw new NotImplementedException();
		}

		public virtual string GetLocation() {
			throw new NotImplementedException();
		}

		public virtual void SetStartDate(DateTime startDate) {
			throw new NotImplementedException();
		}

		public virtual DateTime GetStartDate() {
			throw new NotImplementedException();
		}

		public virtual void SetEndDate(DateTime endDate) {
			throw new NotImplementedException();
		}

		public virtual DateTime GetEndDate() {
			throw new NotImplementedException();
		}

		public virtual bool IsInbound() {
			throw new NotImplementedException();
		}

		public virtual int GetItemType() {
			throw new NotImplementedException();
		}

		public virtual string GetItemId() {
			throw new NotImplementedException();
		}

		public virtual void InsertDocVariableField(string docVarName) {
			throw new NotImplementedException();
		}

		public virtual int GetNumberOfTables() {
			throw new NotImplementedException();
		}

		public virtual void CloseDocument() {
			throw new NotImplementedException();
		}

		public virtual void SendMail() {
			throw new NotImplementedException();
		}

		/// <summary>
		/// ClearContent and GotoEnd have no entry in initEventHandlerMethods, so the page cannot
		/// reach them through a request; only direct calls do.
		/// </summary>
		public virtual void ClearContent() {
			throw new NotImplementedException();
		}

		public virtual void GotoEnd() {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Supplies the document blob that SendRibbonActionEvent attaches for actions flagged
		/// FLAG_INCLUDE_DOCUMENT; it is called once per such click.
		/// </summary>
		public abstract BlobDTO SaveForRibbonAction();

		/// <summary>
		/// Last selection event actually sent; SendSelectionChangedEvent compares against it to
		/// drop repeats.
		/// </summary>
		private SelectionEventDTO m_oldSelectionEvent;

		/// <summary>
		/// Extensions that the shell runs as programs instead of opening them as documents.
		/// </summary>
		private static readonly string[] PROGRAM_EXTENSIONS = { ".exe", ".com", ".bat", ".cmd", ".pif", ".scr", ".msi", ".msp", ".lnk", ".cpl", ".hta", ".js", ".jse", ".vbs", ".vbe", ".wsf", ".wsh", ".ps1", ".jar", ".reg", ".url", ".application", ".appref-ms" };

		/// <summary>
		/// True when the file URL names a program; the trailing dots and spaces that the shell drops
		/// are dropped first.
		/// </summary>
		private static bool IsProgram(string fileUrl) {
			// new Uri throws on a malformed URL, and the exception reaches the caller. Example: a
			// local path ending in 'run.EXE. ' trims to 'run.EXE', giving '.EXE', lowercased to
			// '.exe', which is listed.
			string extension = System.IO.Path.GetExtension(new Uri(fileUrl).LocalPath.TrimEnd('.', ' '));
			// PROGRAM_EXTENSIONS entries must be lowercase, since only the extension is lowercased
			// before the lookup.
			return Array.IndexOf(PROGRAM_EXTENSIONS, extension.ToLowerInvariant()) >= 0;
		}

		public virtual void OpenUrlInBrowser(string url) {
			// A file URL opens a folder or a document, never a program.
			if ((url.StartsWith("file://") && !IsProgram(url)) || url.StartsWith("mailto:")) {
				Log.Debug("OpenUrlInBrowser '" + url + "'");
				Process.Start(url);
			} else {
				Log.Debug("OpenUrlInBrowser ignored '" + url + "'");
			}
		}
	}
}
