/*
 * Builds the Outlook ribbon model for four window kinds: explorer, mail read, mail compose and
 * appointment. Create first installs delegates that map an Outlook window to a ribbon ID and to
 * its bar. It then configures each bar with a main group, an inspector item and a sidebar checkbox
 * tied to a per-window-type TaskPaneSetting. It also adds up to five content buttons taken from
 * the registry for the bar's current web context. A handler on WebContextProvider.DEFAULT rebuilds
 * those content buttons on all four bars whenever the web context changes.
 */
using System;
using AbstractNorlaniaAddIn;
using System.Collections.Generic;
using SelvoRio.Properties;
using OfficeGlobals;
using ExplorerTaskPanes;
using MailReadTaskPanes;
using MailComposeTaskPanes;
using AppointmentTaskPanes;
using Microsoft.Office.Interop.Outlook;

namespace SelvoRio {

	public class OutlookRibbonFactory : AbstractNorlaniaAddIn.IRibbonFactory {

		/// <summary>
		/// Registry entries carrying this flag are shown only when Outlook's active explorer is on
		/// a mail folder, and only they start a new-mail process when clicked.
		/// </summary>
		private const int FLAG_VISIBLE_ONLY_IN_EXPLORER = RibbonDTO.FLAG_COMPOSE_NEW_MAIL;

		public Ribbon Create() {
			var result = new Ribbon();
			InitializeDelegates(result);
			InitializeRibbonBars(result);
			return result;
		}

		private void InitializeDelegates(Ribbon result) {
			// Accepts exactly the four IDs that InitializeRibbonBars configures.
			result.RibbonIDSupported = (id) => {
				return id == RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER 
					|| id == RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_READ 
					|| id == RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_COMPOSE 
					|| id == RibbonConstants.RIBBON_ID_OUTLOOK_APPOINTMENT;
			};
			// An unsent MailItem maps to compose and a sent one to read. Other inspector items,
			// and any other window type, yield null.
			result.RibbonIDByWindow = (o) => {
				if (o is Explorer) {
					return RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER;
				} else if (o is Inspector) {
					var registry = new ComRegistry();
					try {
						// CurrentItem goes through the ComRegistry so the finally block releases
						// it even when a return happens inside the try.
						dynamic item = registry.Register(((Inspector)o).CurrentItem);
						if (item is MailItem) {
							return ((MailItem)item).Sent 
								? RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_READ 
								: RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_COMPOSE;
						} else if (item is AppointmentItem) {
							return RibbonConstants.RIBBON_ID_OUTLOOK_APPOINTMENT;
						}
					} finally {
						registry.ReleaseAll();
					}
				}
				return null;
			};
			result.RibbonBarByWindow = (o) => {
				IAddIn addIn;
				if (o is Explorer) {
					// Each window's bar comes from its sidebar controller. If there is no
					// controller, or the window type is unknown, the result is null.
					addIn = Globals.ThisAddIn.CustomTaskPanes.GetSideBarController<IAddIn>((Explorer)o);
				} else if (o is Inspector) {
					addIn = Globals.ThisAddIn.CustomTaskPanes.GetSideBarController<IAddIn>((Inspector)o);
				}
				else {
					addIn = null;
				}
				return addIn == null ? null : addIn.RibbonBar; // avoid call on null
			};
		}

		private void InitializeRibbonBars(Ribbon ribbon) {

			// Only the explorer bar gets the CreateNew group label; the other three share the
			// Context label.
			SetupExplorerBar(ribbon, 
				RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER, 
				new ExplorerTaskPaneSetting(), 
				SelvoRio.Properties.Resources.RibbonBar_Explorer_Group_CreateNew_Label);

			SetupExplorerBar(ribbon, 
				RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_READ, 
				new MailReadTaskPaneSetting(), 
				SelvoRio.Properties.Resources.RibbonBar_Explorer_Group_Context_Label);

			SetupExplorerBar(ribbon, 
				RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_COMPOSE, 
				new MailComposeTaskPaneSetting(), 
				SelvoRio.Properties.Resources.RibbonBar_Explorer_Group_Context_Label);

			SetupExplorerBar(ribbon, 
				RibbonConstants.RIBBON_ID_OUTLOOK_APPOINTMENT, 
				new AppointmentTaskPaneSetting(), 
				SelvoRio.Properties.Resources.RibbonBar_Explorer_Group_Context_Label);

			// The closure keeps this ribbon referenced, so every web context change re-evaluates
			// the content buttons of all four bars.
			WebContextProvider.DEFAULT.Changed += delegate (WebContext newWebContext) {
				SetSidebarCheckboxFor(newWebContext, ribbon);
			};
		}

		private void SetSidebarCheckboxFor(WebContext newWebContext, Ribbon ribbon) {
			SafeAction.Run(delegate () {
				SetupCheckboxSidebarFor(ribbon.GetRibbonBar(RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER));
				SetupCheckboxSidebarFor(ribbon.GetRibbonBar(RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_READ));
				SetupCheckboxSidebarFor(ribbon.GetRibbonBar(RibbonConstants.RIBBON_ID_OUTLOOK_MAIL_COMPOSE));
				SetupCheckboxSidebarFor(ribbon.GetRibbonBar(RibbonConstants.RIBBON_ID_OUTLOOK_APPOINTMENT));
			});
			// After all four bars are updated, the ribbon is refreshed once.
			ribbon.Refresh();
		}

		/// <summary>
		/// Shared by all four bars; sidebarSetting holds the sidebar preference for that window type.
		/// </summary>
		private void SetupExplorerBar(Ribbon ribbon, string ribbonID, TaskPaneSetting sidebarSetting, string label) {
			// Because the bar is fetched with GetOrCreate, calling this again for the same ID
			// reconfigures the existing bar instead of adding a second one.
			var bar = ribbon.GetOrCreateRibbonBar(ribbonID);

			bar.ConfigureSettingsGroup();

			{ // main
				var main = bar.ConfigureMainGroup();
				main.Label = TextUtil.Filter(label);
				main.Visible = true;
				main.Enabled = true;
			}

			{ // inspector
				var inspector = bar.GetOrCreateRibbonItem(RibbonItem.RIBBON_ITEM_BASIC_INSPECTOR);
				inspector.Visible = true;
				inspector.Enabled = true;
			}

			{ // task pane
				var taskPane = bar.GetOrCreateRibbonItem(RibbonItem.RIBBON_ITEM_BASIC_TASKPANE);
				taskPane.Visible = true;
				taskPane.Enabled = true;

				taskPane.Label = TextUtil.Filter(Resources.RibbonBar_Explorer_Checkbox_Sidebar_Label);
				taskPane.Screentip = TextUtil.Filter(Resources.RibbonBar_Explorer_Checkbox_Sidebar_Screentip);
				taskPane.Supertip = TextUtil.Filter(Resources.RibbonBar_Explorer_Checkbox_Sidebar_Supertip);
				// The pressed state is read from the stored preference on each query, not from the
				// actual pane, so it reflects the setting for this window type.
				taskPane.PressedFunc = (o) => {
					return sidebarSetting.Visible;
				}; 
				// The preference is saved first and the pane is shown when checked. An existing
				// pane is touched only if its visibility differs from the checkbox, and when
				// unchecked it is hidden and then removed.
				taskPane.RibbonCheckboxAction = (o, c) => {
					sidebarSetting.Visible = c;
					if (c) {
						Globals.ThisAddIn.ShowThisPane(bar.CurrentWebContext, o);
					}
					var customTaskPane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(o);
					if (customTaskPane != null && customTaskPane.Visible != c) {
						customTaskPane.Visible = c;
						if (!c) {
							Globals.ThisAddIn.CustomTaskPanes.Remove(customTaskPane);
						}
					}
					Globals.ThisAddIn.Ribbon.Refresh();
				};
			}

			// Fills the content buttons once, using whatever web context the bar holds at setup
			// time.
			SetupCheckboxSidebarFor(bar);
		}

		private void SetupCheckboxSidebarFor(RibbonBar bar) {
			var ribbonCheckbox = bar.GetOrCreateRibbonItem(RibbonItem.RIBBON_ITEM_BASIC_CHECKBOX);
			// The checkbox item is visible only when the registry returns at least one entry for
			// this context and ribbon ID.
			var ribbons = RegistryUtil.GetRibbons(bar.CurrentWebContext, bar.RibbonID);
			Log.Debug("RIBBON FOR ID: " + bar.RibbonID + " ribbons: " + ribbons.Count);
			ribbonCheckbox.Visible = ribbons.Count > 0;
			// Starting at 1 makes the content items RIBBON_ITEM_BASIC_CONTENT + 1 through + 5.
			int index = 1;
			foreach (var r in ribbons) {
				RibbonButtonAction action = null;
				// Each closure captures this iteration's r. Unflagged entries are always visible,
				// while flagged ones need an active explorer whose current folder's default item
				// type is mail. Both COM objects are released in finally.
				RibbonVisibleFunc visible = (o) => {
					// visible only if opened mail Inbox/item directly from outlook
					// (easy check by getting the current folder selected in the Explorer)
					var registry = new ComRegistry();
					try {
						if ((r.flags & FLAG_VISIBLE_ONLY_IN_EXPLORER) > 0) {
							var explorer = registry.Register(Globals.ThisAddIn.Application.ActiveExplorer());
							var currentFolder = explorer != null ? registry.Register(explorer.CurrentFolder) : null;
							return explorer != null && currentFolder != null && currentFolder.DefaultItemType == OlItemType.olMailItem;
						} else {
							return true;
						}
					} finally {
						registry.ReleaseAll();
					}
				};

				// The action does nothing without a web context. Only flagged entries start a
				// new-mail process, passing the entry's actionId.
				action = (o) => {
					if (bar.CurrentWebContext == null) return;
					if ((r.flags & FLAG_VISIBLE_ONLY_IN_EXPLORER) > 0) {
						var registry = new ComRegistry();
						try {
							OutlookUtil.StartProcessForNewMail(registry, bar.CurrentWebContext, null, r.actionId);
						} finally {
							registry.ReleaseAll();
						}
					}
				};

				Log.Debug("RIBBON ITEM " + index + ": " + r.text);
				var ribbonItem = bar.GetOrCreateRibbonItem(RibbonItem.RIBBON_ITEM_BASIC_CONTENT + index);
				ribbonItem.Load(r);
				// The delegates are assigned after Load, so these closures are the ones the item
				// ends up with.
				ribbonItem.VisibleFunc = visible;
				ribbonItem.RibbonButtonAction = action;

				index++;
				// With 7 entries, items 1 to 5 are filled, index becomes 6, the loop breaks and
				// the removal loop below does nothing.
				if (index > 5) break; // max 5 actions from the registry supported.
			}
			// This removes items left over from an earlier, larger list. For example, with 2
			// entries index ends at 3, so items 3, 4 and 5 are removed.
			for (; index <= 5; index++) {
				bar.RemoveRibbonItem(RibbonItem.RIBBON_ITEM_BASIC_CONTENT + index);
			}
		}
	}
}
