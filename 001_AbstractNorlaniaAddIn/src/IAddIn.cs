namespace AbstractNorlaniaAddIn {
	/// <summary>
	/// IAddIn is the interface that has to be implemented by a subclass of this library.
	/// </summary>
	public abstract class IAddIn {
		public const string CUSTOMDOCPROPERTY_BASE_URL = "X-BaseUrl";
		public const string CUSTOMDOCPROPERTY_TOKEN = "X-Token";
		public const string CUSTOMDOCPROPERTY_EMPTY = "X-Empty";

		/// <summary>
		/// In the comments, parameters left of "||" come with the request and those right of it go
		/// back in the response. IN_ values key the handler map, so each must stay unique, or one
		/// handler silently replaces another.
		/// </summary>
		public const int IN_SETUP_RIBBONS = 1; // || Params|param0 : array<RibbonDTO>
		public const int IN_SET_SIDEBAR_VISIBLE = 2; // param0 : bool ||
		public const int IN_NEW_DOCUMENT = 10; // param0 : BlobDTO
		public const int IN_OPEN_DOCUMENT = 11; // param0 : BlobDTO, param1 : string, param2 : string
		public const int IN_IS_SAVE_NEEDED = 20; // || Response|param0 : bool
		public const int IN_SAVE_AS = 30; // param0 : string || Response|param0 : BlobDTO
		public const int IN_SELECT_ALL = 40; // ||
		public const int IN_INSERT_TEXT = 50; // param0 : TextDTO ||
		public const int IN_INSERT_TEXT0 = 51; // param0 : text ||
		public const int IN_INSERT_NEW_LINE = 52; // param0 : bool || # NewLine (+ ClearFormatting)
		public const int IN_REPLACE_TEXT = 60; // param0 : oldText, param1 : newText ||
		public const int IN_INSERT_OBJECT = 70; // param0 : BlobDTO
		public const int IN_INSERT_LIST = 100; // param0 : array<TextDTO> ||
		public const int IN_INSERT_TABLE = 110; // param0: array<TextDTO>, param1: array<array<TextDTO>> ||
		public const int IN_INSERT_HYPERLINK = 115; // param0 : HyperlinkDTO ||
		public const int IN_MODIFY_HYPERLINK = 116; // param0 : anchor, param1 : newText, param2 : newAdress ||
		public const int IN_REMOVE_HYPERLINK = 117; // param0 : anchor ||
		public const int IN_ADD_PARTICIPANT = 120; // param0 : ParticipantDTO ||
		public const int IN_REMOVE_PARTICIPANT = 121; // param0 : ParticipantDTO ||
		public const int IN_CLEAR_PARTICIPANTS = 122; // ||
		public const int IN_GET_PARTICIPANTS = 123; // || Response|param0 : array<ParticipantDTO>
		public const int IN_SET_SUBJECT = 130; // param0 : subject ||
		public const int IN_GET_SUBJECT = 131; // || Response|param0 : subject
		public const int IN_ADD_NORLANIA_PROPERTY = 140; // param0 : name, param1 : value ||
		public const int IN_REMOVE_NORLANIA_PROPERTY = 141; // param0 : name ||
		public const int IN_GET_NORLANIA_PROPERTY = 142; // param0 : name || Response|param0 : NORLANIA-Property-Value
		public const int IN_SET_LOCATION = 150; // param0 : location ||
		public const int IN_GET_LOCATION = 151; // || Response|param0 : location
		public const int IN_SET_START_DATE = 160; // param0 : startDate ||
		public const int IN_GET_START_DATE = 161; // || Response|param0 : startDate
		public const int IN_SET_END_DATE = 170; // param0 : endDate ||
		public const int IN_GET_END_DATE = 171; // || Response|param0 : endDate
		public const int IN_IS_INBOUND = 180; // || Response|param0 : bool
		public const int IN_GET_ITEM_TYPE = 190; // || Response|param0 : integer
		public const int IN_GET_ITEM_ID = 200; // || Response|param0 : string
		public const int IN_INSERT_DOCVARIABLE_FIELD = 210; // param0 : string ||
		public const int IN_GET_NUMBER_OF_TABLES = 220; // || Response|param0 : number of tables
		public const int IN_OPEN_URL_IN_BROWSER = 230; // param0 : url ||
		public const int IN_CLOSE_DOCUMENT = 990; // ||
		public const int IN_SEND_MAIL = 991; // ||
		public const int IN_JAVASCRIPT_ATTACHED = 1000; // ||

		/// <summary>
		/// OUT_ codes are never registered as handlers. An inbound request carrying one gets an
		/// error response.
		/// </summary>
		public const int OUT_RIBBON_ACTION = 1001; // param0 : RibbonEventDTO
		public const int OUT_SELECTION_CHANGED = 1010; // param0 : SelectionEventDTO
		public const int OUT_PING = 1020; // && Response
		public const int OUT_CONTEXT_ITEM_CHANGED = 3020;

		public readonly int DebugId;
		private object m_window;

		protected IAddIn() {
			DebugId = DebugUtil.NextDebugId;
		}

		public abstract RibbonBar RibbonBar {
			get;
		}

		public abstract ISideBar SideBar {
			get;
		}

		public object Window {
			set {
				m_window = value;
			}
			get {
				return m_window;
			}
		}

		private WebContext m_context;

		public WebContext WebContext {
			get {
				return m_context;
			}
			protected set {
				m_context = value;
			}
		}

		public abstract void SendPingEvent();
	}
}
