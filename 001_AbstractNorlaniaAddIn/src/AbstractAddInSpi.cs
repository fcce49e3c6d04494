/*
 * Carries the message protocol between the add-in and the sidebar page: inbound JSON is decoded,
 * dispatched by its op code to a handler method found by reflection, and answered with an encoded
 * response. Subclasses fill the op table through registerEventHandlerMethod, and the same table is
 * handed to JsonUtil for decoding and encoding. Messages carry status 'E' for an event, 'R' for a
 * response or 'F' for a failed request, plus the op, the caller's refNo and AddInUtil.Version.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AbstractNorlaniaAddIn {
	public abstract class AbstractAddInSpi : IAddIn {
		private readonly ISideBar m_sideBar;
		private readonly Dictionary<int, MethodInfo> m_eventHandlerByOp;

		/// <param name="window">an object derived from <see cref="System.Windows.Forms.NativeWindow"/>. This object will be hold by a strong reference.</param>
		protected AbstractAddInSpi(WebContext webContext, ISideBar sideBar, object window) {
			m_eventHandlerByOp = new Dictionary<int, MethodInfo>();
			this.WebContext = webContext;
			m_sideBar = sideBar;
			m_sideBar.Controller = this;
			// The handler returns the reply string for each inbound JSON string, or null when
			// there is nothing to answer.
			m_sideBar.InboundJsonEvent += handleInboundSpiJsonString;
			Window = window;

			m_sideBar.ContextDecorationColor = webContext.BackColor;
		}

		public override ISideBar SideBar {
			get {
				return m_sideBar;
			}
		}

		/// <summary>
		/// Looks the method up on clazz, public or not, instance or static; registering the same op
		/// twice keeps the later method. A name that cannot be found throws.
		/// </summary>
		protected void registerEventHandlerMethod(int op, Type clazz, string methodName) {
			MethodInfo ehm = clazz.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			if (ehm == null) {
				throw new Exception("methodName '" + methodName + "' not found in class '" + GetType());
			}
			m_eventHandlerByOp[op] = ehm;
		}

		protected void FireEvent(int op, params object[] args) {
			SafeAction.Run(
				() => {
					m_sideBar.mscom2js(CreateEventMessage(op, args));
				},
				  () => "FireEvent-" + op
			);
		}

		private string handleInboundSpiJsonString(string json) {
			AddInSpiMessage request = null;
			try {
				request = DecodeRequestJsonString(json);
				if (request == null) {
					return null;
				}
				// An op with no registered handler throws KeyNotFoundException here, which the
				// catch turns into an error response.
				MethodInfo ehm = m_eventHandlerByOp[request.op];
				// result is typed object, so the params parameter of CreateResponseMessage wraps
				// it as one argument even when it is an array such as ParticipantDTO[]. An
				// exception thrown inside the handler arrives wrapped in a
				// TargetInvocationException, so ex.Message below is that wrapper's message.
				object result = ehm.IsStatic ? ehm.Invoke(null, request.args) : ehm.Invoke(this, request.args);
				if (ehm.ReturnType != typeof(void)) {
					return CreateResponseMessage(request.op, request.refNo, result);
				} else {
					return CreateResponseMessage(request.op, request.refNo);
				}
			} catch (Exception ex) {
				Log.Error("AddIn doesn't support event: " + json, ex);
				// Without a decoded request there is no refNo to answer, so the failure is only
				// logged.
				if (request != null) {
					return CreateErrorResponseMessage(request.op, request.refNo, ex.Message);
				}
				return null;
			}
		}

		protected string CreateEventMessage(int op, params object[] args) {
			AddInSpiMessage message = new AddInSpiMessage();
			message.status = "E";
			message.op = op;
			message.args = args;
			return EncodeMessage(message);
		}

		private string CreateResponseMessage(int op, string refNo, params object[] args) {
			AddInSpiMessage message = new AddInSpiMessage();
			message.status = "R";
			message.op = op;
			message.refNo = refNo;
			message.args = args;
			return EncodeMessage(message);
		}

		private string CreateErrorResponseMessage(int op, string refNo, string errorMessage) {
			AddInSpiMessage message = new AddInSpiMessage();
			message.status = "F";
			message.message = errorMessage;
			message.op = op;
			message.refNo = refNo;
			return EncodeMessage(message);
		}

		private AddInSpiMessage DecodeRequestJsonString(string json) {
			if (json == null) {
				return null;
			}
			return JsonUtil.Decode(m_eventHandlerByOp, json);
		}

		private string EncodeMessage(AddInSpiMessage message) {
			message.version = AddInUtil.Version;
			return JsonUtil.Encode(m_eventHandlerByOp, message);
		}
	}
}
