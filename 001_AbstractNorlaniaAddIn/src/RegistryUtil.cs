/*
 * Reads and writes the add-in's settings in the Windows registry, with LocalMachine holding
 * central configuration and CurrentUser holding per-user overrides and user-added web links. Most
 * paths start from InternalVersionedKey, which picks the first of two root keys that exists in a
 * hive, and all registry access goes through the Internal* helpers wrapped in SafeAction. Web
 * contexts are resolved from LocalMachine first, and from CurrentUser only when
 * UserCanSaveAppLinks is set and the stored salted hash matches the URL. Ribbon buttons come from
 * registry entries with hard-coded defaults as fallback, then are filtered and sorted for one
 * ribbon. Title, save permission and default web context are cached in static fields.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using AbstractNorlaniaAddIn.Properties;

namespace AbstractNorlaniaAddIn {
	public class RegistryUtil {

		private const string RegistryKeyName = @"Software\NorlaniaAddIn";
		private const string CrmRegistryKeyName = @"Software\NorlaniaCrmAddIn";
		private const string ContextsKeyName = "Contexts";
		private const string RibbonsKeyName = "Ribbons";

		/// <summary>
		/// Prepended to a URL before hashing, both when CreateWebContextFor stores UrlHash and when
		/// WebContextForKey checks it; changing it makes every stored user hash mismatch, so all
		/// existing user links stop resolving.
		/// </summary>
		private const string SALT = "SALT_PLACEHOLDER";

		/// <summary>
		/// Order is the lookup preference for InternalVersionedKey: the first root key found in a
		/// hive wins, and the first entry is the result when none exists. Each hive is checked on
		/// its own, so LocalMachine and CurrentUser can resolve to different roots.
		/// </summary>
		private static string[] DataVersions = new string[] { RegistryKeyName, CrmRegistryKeyName };

		private static string mCachedTitle = null;
		/// <summary>
		/// Tri-state cache: -1 means not yet read, 0 false, 1 true. Once set it is never reset, so
		/// a registry change takes effect only after restart.
		/// </summary>
		private static int mCanSave = -1;
		/// <summary>
		/// Only a non-null result is effectively cached; while nothing resolves, every get reads
		/// the registry again.
		/// </summary>
		private static WebContext mDefaultWebContext = null;

		public static string AppTitle {
			get {
				if (mCachedTitle == null) {
					string activeVersion = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
					mCachedTitle = RegistryUtil.InternalRead(Registry.LocalMachine, activeVersion, "AppTitle", "NorlaniaRiskAddIn");
				}
				return mCachedTitle;
			}
		}

		public static bool UserCanSaveAppLinks {
			get {
				if (mCanSave == -1) {
					string activeVersion = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
					bool canSave = RegistryUtil.InternalRead(Registry.LocalMachine, activeVersion, "UserCanSaveAppLinks", false);
					mCanSave = canSave ? 1 : 0;
				}
				return mCanSave == 1;
			}
		}

		public static WebContext DefaultWebContext {
			get {
				if (mDefaultWebContext == null) {
					// CurrentUser is tried first so a user's choice overrides the machine default;
					// a stored key that no longer resolves to a context yields null and falls
					// through to LocalMachine.
					string activeVersion = RegistryUtil.InternalVersionedKey(Registry.CurrentUser, DataVersions);
					mDefaultWebContext = WebContextForKey(RegistryUtil.InternalRead<string>(Registry.CurrentUser, activeVersion, "DefaultWebContext", null));
				}
				if (mDefaultWebContext == null) {
					string activeVersion = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
					mDefaultWebContext = WebContextForKey(RegistryUtil.InternalRead<string>(Registry.LocalMachine, activeVersion, "DefaultWebContext", null));
				}
				return mDefaultWebContext;
			}

			set {
				if (value == null || value.Key == null) {
					return;
				}

				// Clearing the cache instead of storing value makes the next get re-resolve the
				// key through WebContextForKey, so an unresolvable key is not returned.
				mDefaultWebContext = null;
				string activeVersion = RegistryUtil.InternalVersionedKey(Registry.CurrentUser, DataVersions);
				// With removeIfTypeDefault true and a string value, only null would delete the
				// value; value.Key is non-null here, so this always writes.
				RegistryUtil.InternalWrite<string>(Registry.CurrentUser, activeVersion, "DefaultWebContext", value.Key, true);
			}
		}

		public static List<WebContext> GetAllWebContexts() {
			List<WebContext> result = new List<WebContext>();

			// Machine contexts are listed under the versioned root, user contexts under
			// RegistryKeyName only. Each subkey name is resolved through WebContextForKey, which
			// prefers LocalMachine, so a name found in both hives is added twice and both entries
			// hold the machine data.
			string data_version = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
			string contextsKey = data_version + '\\' + ContextsKeyName;
			List<string> subKeys = RegistryUtil.InternalEnumSubKeys(Registry.LocalMachine, contextsKey);
			foreach (string subKey in subKeys) {
				WebContext wc = WebContextForKey(subKey);
				if (wc != null) {
					result.Add(wc);
				}
			}

			data_version = RegistryKeyName;
			contextsKey = data_version + '\\' + ContextsKeyName;
			subKeys = RegistryUtil.InternalEnumSubKeys(Registry.CurrentUser, contextsKey);
			foreach (string subKey in subKeys) {
				WebContext wc = WebContextForKey(subKey);
				if (wc != null) {
					result.Add(wc);
				}
			}

			return result;
		}

		/// <summary>
		/// LocalMachine holds approved links and needs no hash check; CurrentUser links are
		/// considered only when saving app links is allowed, so turning that setting off hides
		/// every user link without deleting it.
		/// </summary>
		private static WebContext WebContextForKey(string contextKey) {
			WebContext context;

			// zugelassene Links sind in LocalMachine

			context = WebContextForKey(contextKey, Registry.LocalMachine, false);
			if (context != null) {
				return context;
			}

			// User hinzugefügte Links in CurrentUser

			if (UserCanSaveAppLinks) {
				context = WebContextForKey(contextKey, Registry.CurrentUser, true);
				if (context != null) {
					return context;
				}
			}

			return null;
		}

		/// <summary>
		/// Builds a context from the Url, UrlHash, ActionLabel, Color and Ribbons values under
		/// Contexts\contextKey in the given hive. A missing or empty Url, or for user contexts a
		/// missing or mismatching UrlHash, yields null.
		/// </summary>
		private static WebContext WebContextForKey(string contextKey, RegistryKey hive, bool isUserContext) {
			if (contextKey == null) {
				return null;
			}
			string data_version = RegistryUtil.InternalVersionedKey(hive, DataVersions);
			string context_key = data_version + '\\' + ContextsKeyName + '\\' + contextKey;
			string url = RegistryUtil.InternalRead<string>(hive, context_key, "Url", null);
			if (string.IsNullOrEmpty(url)) {
				return null;
			}
			if (isUserContext) {
				// vor angezeigten Benutzerlinks Hash prüfen
				string hash = RegistryUtil.InternalRead<string>(hive, context_key, "UrlHash", null);
				if (string.IsNullOrEmpty(hash)) {
					return null;
				}
				// The hash is recomputed from the stored URL, so editing Url in the registry
				// without a matching UrlHash hides the link.
				string check = TextUtil.SHA256Hash(SALT + url);
				if (!string.Equals(hash, check)) {
					return null;
				}
			}
			string description = RegistryUtil.InternalRead<string>(hive, context_key, "ActionLabel", null);
			string color = RegistryUtil.InternalRead<string>(hive, context_key, "Color", null);
			string ribbonStr = RegistryUtil.InternalRead<string>(hive, context_key, "Ribbons", null);
			string[] ribbons = (ribbonStr == null) ? null
				: ribbonStr.Replace(" ", "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			return new WebContext(contextKey, url, TextUtil.Filter(description), color, ribbons);
		}

		private static string GetTargetUrlMainPart(Uri targetUri) {
			string link = targetUri.OriginalString;
			int pos = link.LastIndexOf('/');
			if (pos > 0) {
				link = link.Substring(0, pos + 1);
			}
			return link;
		}

		/// <summary>
		/// Matches by exact, case-sensitive string equality against each context Url, so the stored
		/// Url must carry the same trailing slash that GetTargetUrlMainPart produces.
		/// </summary>
		public static bool ExistsWebContextFor(Uri targetUri) {
			string link = GetTargetUrlMainPart(targetUri);
			foreach (WebContext ctxt in GetAllWebContexts()) {
				if (ctxt != null && string.Equals(ctxt.Url, link)) {
					return true;
				}
			}
			return false;
		}

		public static void CreateUserWebContextFor(Uri targetUri) {
			// The context id is the hash of the link, so the same link always maps to the same
			// subkey and a repeat call overwrites that entry rather than adding a second one.
			string link = GetTargetUrlMainPart(targetUri);
			CreateWebContextFor(TextUtil.SHA256Hash(link), link
				, TextUtil.Filter(Resources.UserAppLink_Label), null, "Support,Document");
		}

		public static void CreateWebContextFor(string contextId, string url, string description, string color, string ribbons) {
			if (!UserCanSaveAppLinks) {
				return;
			}
			RegistryKey reg = Registry.CurrentUser;
			// Empty id or url returns silently, as does a user without save permission, so callers
			// get no signal that nothing was written.
			if (string.IsNullOrEmpty(contextId) || string.IsNullOrEmpty(url)) {
				return;
			}
			string data_version = RegistryKeyName;
			string context_key = data_version + '\\' + ContextsKeyName + '\\' + contextId;
			// Written under the fixed RegistryKeyName root, the same root GetAllWebContexts
			// enumerates for CurrentUser. With removeIfTypeDefault true, a null description, color
			// or ribbons deletes any older value left by an earlier write of the same id.
			InternalWrite(reg, context_key, "Url", url, true);
			InternalWrite(reg, context_key, "UrlHash", TextUtil.SHA256Hash(SALT + url), true);
			InternalWrite(reg, context_key, "ActionLabel", description, true);
			InternalWrite(reg, context_key, "Color", color, true);
			InternalWrite(reg, context_key, "Ribbons", ribbons, true);

			// Null here means no stored default resolves to a context; the getter re-reads because
			// a null result is not cached. The new id is then written as default and pushed to the
			// global provider.
			if (DefaultWebContext == null) {
				// first user context -> make it default context for global widget
				string activeVersion = RegistryUtil.InternalVersionedKey(Registry.CurrentUser, DataVersions);
				RegistryUtil.InternalWrite<string>(Registry.CurrentUser, activeVersion, "DefaultWebContext", contextId, true);

				WebContextProvider.DEFAULT.WebContext = WebContextForKey(contextId);
			}
		}

		/// <summary>
		/// DeleteSubKeyTree is called with throwOnMissingSubKey false, so removing an unknown id
		/// does nothing. A DefaultWebContext already cached for this id stays cached until the
		/// setter runs.
		/// </summary>
		public static void RemoveWebContextForCurrentUser(string contextId) {
			if (!UserCanSaveAppLinks) {
				return;
			}
			RegistryKey reg = Registry.CurrentUser;
			if (string.IsNullOrEmpty(contextId)) {
				return;
			}
			string data_version = RegistryKeyName;
			string context_key = data_version + '\\' + ContextsKeyName + '\\' + contextId;
			InternalRemove(reg, context_key);
		}

		/// <summary>
		/// Key sources are tried in order: the context's own RibbonKeys, then the machine-wide
		/// Ribbons value, then every subkey under the machine Ribbons key plus four built-in ids. A
		/// later source is used only when the earlier one is null, so an existing machine Ribbons
		/// value stops subkey enumeration.
		/// </summary>
		public static List<RibbonDTO> GetRibbons(WebContext webContext, string ribbonID) {

			// ribbons of url or default machine config
			string[] ribbonKeys = (webContext == null) ? null : webContext.RibbonKeys;

			// all ribbon keys/ids of machine
			List<string> keys = new List<string>();
			if (ribbonKeys == null) {
				string data_version = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
				string str = RegistryUtil.InternalRead<string>(Registry.LocalMachine, data_version, "Ribbons", null);
				ribbonKeys = (str == null) ? null : str.Replace(" ", "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
			if (ribbonKeys != null) {
				foreach (var key in ribbonKeys) {
					keys.Add(key);
				}
			}
			if (ribbonKeys == null) {
				string data_version = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
				string ribbonsKey = data_version + '\\' + RibbonsKeyName;
				// InternalEnumSubKeys returns a fresh list, so the built-in ids can be appended to
				// it directly.
				keys = RegistryUtil.InternalEnumSubKeys(Registry.LocalMachine, ribbonsKey);
				keys.Add(GlobalVars.RibbonId_EditAnalysisWS_Document);
				keys.Add(GlobalVars.RibbonId_EditAbstractProcess_Document);
				keys.Add(GlobalVars.RibbonId_EditAnalysisWS_Explorer);
				keys.Add(GlobalVars.RibbonId_EditAbstractProcess_Explorer);
			}

			// ribbond dtos: regisrty (machine), remaining defaults
			Dictionary<string, RibbonDTO> ribbonsMap = new Dictionary<string, RibbonDTO>();
			// Registry definitions win over built-in defaults; keys with neither are skipped. Only
			// the first DTO per key is kept, so ["A", "B", "A"] yields two entries.
			foreach (var key in keys) {
				RibbonDTO dto = LoadRibbonFromReg(key);
				if (dto == null) {
					dto = CreateDefaultRibbon(key);
				}
				if (dto != null && !ribbonsMap.ContainsKey(dto.key)) {
					ribbonsMap.Add(dto.key, dto);
				}
			}

			// return only inside output ribbons: the caller shaell later show, hide or in some cases ignore
			List<RibbonDTO> results = new List<RibbonDTO>(ribbonsMap.Values).FindAll(r => r.ShowIn(ribbonID));
			// List.Sort is not stable, so buttons with equal order values have no fixed relative
			// position.
			results.Sort((x, y) => x.order.CompareTo(y.order));
			return results;
		}

		/// <summary>
		/// Both ActionId and Text must be non-empty, otherwise null is returned and GetRibbons
		/// falls back to CreateDefaultRibbon for the same key. Order and Flags default to 0 when
		/// absent or not a DWORD.
		/// </summary>
		private static RibbonDTO LoadRibbonFromReg(string ribbonKey) {
			if (ribbonKey == null) {
				return null;
			}

			// available only in machine registry: no user space for deployment, dev maintenance, etc. needed
			string data_version = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
			string ribbonKeyPath = data_version + '\\' + RibbonsKeyName + '\\' + ribbonKey;
			string actionId = RegistryUtil.InternalRead<string>(Registry.LocalMachine, ribbonKeyPath, "ActionId", null);
			if (string.IsNullOrEmpty(actionId)) {
				return null;
			}
			string text = RegistryUtil.InternalRead<string>(Registry.LocalMachine, ribbonKeyPath, "Text", null);
			if (string.IsNullOrEmpty(text)) {
				return null;
			}

			string ribbonIDFilter = RegistryUtil.InternalRead<string>(Registry.LocalMachine, ribbonKeyPath, "RibbonIDFilter", null);
			int order = RegistryUtil.InternalRead(Registry.LocalMachine, ribbonKeyPath, "Order", 0);
			int flags = RegistryUtil.InternalRead(Registry.LocalMachine, ribbonKeyPath, "Flags", 0);
			string icon = RegistryUtil.InternalRead<string>(Registry.LocalMachine, ribbonKeyPath, "Icon", null);
			string screentip = RegistryUtil.InternalRead<string>(Registry.LocalMachine, ribbonKeyPath, "Screentip", null);
			string supertip = RegistryUtil.InternalRead<string>(Registry.LocalMachine, ribbonKeyPath, "Supertip", null);

			return new RibbonDTO() {
				key = ribbonKey,
				order = order,
				actionId = actionId,
				text = TextUtil.Filter(text),
				screentip = TextUtil.Filter(screentip),
				supertip = TextUtil.Filter(supertip),
				icon = icon,
				flags = flags,
				ribbonIDFilter = ribbonIDFilter
			};
		}

		private static RibbonDTO CreateDefaultRibbon(string ribbonKey) {
			// Switch cases need compile-time constants, so these GlobalVars ids must stay const.
			// Any other key returns null.
			switch (ribbonKey) {
				case GlobalVars.RibbonId_EditAnalysisWS_Document_GroupShellBar:
					return new RibbonDTO() {
						key = ribbonKey,
						order = 5,
						actionId = GlobalVars.ActionId_EditCustomer,
						text = Resources.RibbonBar_Document_Button_Customer_Label,
						screentip = Resources.RibbonBar_Document_Button_Customer_Screentip,
						supertip = Resources.RibbonBar_Document_Button_Customer_Supertip,
						icon = "address_book_icon_48",
						flags = (int)RibbonFactory.ButtonFlags.RIBBONOUTPUT__DEFAULT_ONLY_TRUST_CENTERED,
						ribbonIDFilter = GlobalVars.RIBBON_FILTER_DOCUMENT_INLINE
					};
				case GlobalVars.RibbonId_EditAnalysisWS_Document:
					return new RibbonDTO() {
						key = ribbonKey,
						order = 10,
						actionId = GlobalVars.ActionId_EditAnalysisWS,
						text = Resources.RibbonBar_Document_Button_Person_Label,
						screentip = Resources.RibbonBar_Document_Button_Person_Screentip,
						supertip = Resources.RibbonBar_Document_Button_Person_Supertip,
						icon = "address_book_icon_48",
						flags = (int)RibbonFactory.ButtonFlags.RIBBONOUTPUT__DEFAULT_ONLY_TRUST_CENTERED,
						ribbonIDFilter = GlobalVars.RIBBON_FILTER_DOCUMENT_INLINE
					};
				case GlobalVars.RibbonId_EditAbstractProcess_Document:
					return new RibbonDTO() {
						key = ribbonKey,
						order = 20,
						actionId = GlobalVars.ActionId_EditAbstractProcess,
						text = Resources.RibbonBar_Document_Button_Company_Label,
						screentip = Resources.RibbonBar_Document_Button_Company_Screentip,
						supertip = Resources.RibbonBar_Document_Button_Company_Supertip,
						icon = "widgets",
						flags = (int)RibbonFactory.ButtonFlags.RIBBONOUTPUT__DEFAULT_ONLY_TRUST_CENTERED,
						ribbonIDFilter = GlobalVars.RIBBON_FILTER_DOCUMENT_INLINE
					};
				case GlobalVars.RibbonId_EditCustomer_Explorer:
					return new RibbonDTO() {
						key = ribbonKey,
						order = 10,
						actionId = GlobalVars.ActionId_EditCustomer,
						text = Resources.RibbonBar_Explorer_Button_Customer_Label,
						screentip = Resources.RibbonBar_Explorer_Button_Customer_Screentip,
						supertip = Resources.RibbonBar_Explorer_Button_Customer_Supertip,
						icon = "address_book_icon_48",
						flags = (int)RibbonFactory.ButtonFlags.RIBBONOUTPUT__EXPLORER,
						ribbonIDFilter = GlobalVars.RIBBON_FILTER_EXPLORER
					};
				case GlobalVars.RibbonId_EditAnalysisWS_Explorer:
					return new RibbonDTO() {
						key = ribbonKey,
						order = 10,
						actionId = GlobalVars.ActionId_EditAnalysisWS,
						text = Resources.RibbonBar_Explorer_Button_Person_Label,
						screentip = Resources.RibbonBar_Explorer_Button_Person_Screentip,
						supertip = Resources.RibbonBar_Explorer_Button_Person_Supertip,
						icon = "address_book_icon_48",
						flags = (int)RibbonFactory.ButtonFlags.RIBBONOUTPUT__EXPLORER,
						ribbonIDFilter = GlobalVars.RIBBON_FILTER_EXPLORER
					};
				case GlobalVars.RibbonId_EditAbstractProcess_Explorer:
					return new RibbonDTO() {
						key = ribbonKey,
						order = 20,
						actionId = GlobalVars.ActionId_EditAbstractProcess,
						text = Resources.RibbonBar_Explorer_Button_Company_Label,
						screentip = Resources.RibbonBar_Explorer_Button_Company_Screentip,
						supertip = Resources.RibbonBar_Explorer_Button_Company_Supertip,
						icon = "widgets",
						flags = (int)RibbonFactory.ButtonFlags.RIBBONOUTPUT__EXPLORER,
						ribbonIDFilter = GlobalVars.RIBBON_FILTER_EXPLORER
					};
			}
			return null;
		}

		public RegistryUtil() {
		}

		/// <summary>
		/// The machine value becomes the default for the user read, so a user value overrides the
		/// machine one. Example: machine 5 and no user value gives 5; a user value of 3 gives 3.
		/// </summary>
		public static T ReadPreference<T>(string name, T defaultValue) {
			string key;
			T value;

			key = RegistryUtil.InternalVersionedKey(Registry.LocalMachine, DataVersions);
			value = RegistryUtil.InternalRead<T>(Registry.LocalMachine, key, name, defaultValue);
			Log.Debug("Read T {key[" + key + "]name[" + name + "]default[" + defaultValue + "]valueMachine[" + value);

			string userKey = RegistryUtil.InternalVersionedKey(Registry.CurrentUser, DataVersions);
			T userValue = RegistryUtil.InternalRead<T>(Registry.CurrentUser, userKey, name, value);
			Log.Debug("Read T {key[" + key + "]name[" + name + "]default[" + value + "]valueMachine[" + userValue);

			return userValue;
		}

		/// <summary>
		/// With removeIfTypeDefault true, writing default(T) such as 0 or false deletes the user
		/// value, so ReadPreference falls back to the machine setting again.
		/// </summary>
		public static void WritePreference<T>(string name, T value, bool removeIfTypeDefault) {

			// nur Benutzereinstellungen setzen, zentrale Einstellung unberührt lassen

			string key = RegistryUtil.InternalVersionedKey(Registry.CurrentUser, DataVersions);
			Log.Debug("Write T {key[" + key + "]name[" + name + "]name[" + value + "]removeIfTypeDefault[" + removeIfTypeDefault + "]}");

			RegistryUtil.InternalWrite<T>(Registry.CurrentUser, key, name, value, removeIfTypeDefault);
		}

		/// <summary>
		/// Returns the first key that opens in the hive, else keys[0]. keys[0] is evaluated before
		/// the call, so an empty keys array throws outside SafeAction.
		/// </summary>
		public static string InternalVersionedKey(RegistryKey hive, params string[] keys) {
			return SafeAction.Call(() => {
				foreach (string key in keys) {
					using (RegistryKey SubTree = hive.OpenSubKey(key)) {
						if (SubTree != null) {
							return key;
						}
					}
				}
				return keys[0];

			}, keys[0]);
		}

		/// <summary>
		/// GetValue returns defaultValue when the name is missing, and a missing key returns it
		/// directly.
		/// </summary>
		public static T InternalRead<T>(RegistryKey hive, string key, string name, T defaultValue) {

			object rawValue = defaultValue;
			return SafeAction.Call(() => {

				using (RegistryKey Subtree = hive.OpenSubKey(key)) {
					if (Subtree != null) {
						rawValue = Subtree.GetValue(name, defaultValue);
					} else {
						return defaultValue;
					}
				}

				// Int32 and Boolean are accepted only from DWORD values: a string "5" gives
				// defaultValue. For Boolean only 1 is true, so a stored 2 reads as false.
				if (typeof(T) == typeof(Int32)) {
					var intValue = rawValue as Int32?;
					if (!intValue.HasValue) {
						return defaultValue;
					}
					rawValue = intValue.Value;
				} else if (typeof(T) == typeof(Boolean)) {
					var intValue = rawValue as Int32?;
					if (!intValue.HasValue) {
						return defaultValue;
					}
					rawValue = intValue.Value == 1;
				}
				return (T)rawValue;

			}, defaultValue, () => "read=" + hive.Name + Cons.cPATHSYM + key + Cons.cPATHSYM + name);
		}

		public static void InternalWrite<T>(RegistryKey hive, string key, string name, T value, bool removeIfTypeDefault) {
			SafeAction.Run(() => {
				// Deleting with throwOnMissingValue false makes removing an absent value a no-op,
				// and a missing key is skipped.
				if (value == null || (removeIfTypeDefault && object.Equals(value, default(T)))) {
					using (RegistryKey Subtree = hive.OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
						if (Subtree != null) {
							Subtree.DeleteValue(name, false);
						}
					}
					return;
				}
				RegistryValueKind kind = RegistryValueKind.String;
				object valueToWrite = value;

				if (typeof(T) == typeof(Int32)) {
					kind = RegistryValueKind.DWord;
					valueToWrite = value;
				} else if (typeof(T) == typeof(Boolean)) {
					kind = RegistryValueKind.DWord;
					valueToWrite = object.Equals(value, true) ? 1 : 0;
				}

				// CreateSubKey opens the key or creates the whole missing path, so writes need no
				// prior setup.
				using (RegistryKey NewSubtree = hive.CreateSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
					NewSubtree.SetValue(name, valueToWrite, kind);
				}
			}, () => "write=" + hive.Name + Cons.cPATHSYM + key + Cons.cPATHSYM + name + Cons.cEQ + value);
		}

		public static void InternalRemove(RegistryKey hive, string key) {
			SafeAction.Run(() => {
				hive.DeleteSubKeyTree(key, false);
			}, () => "remove=" + hive.Name + Cons.cPATHSYM + key);
		}

		/// <summary>
		/// Never returns null: a missing key or a failing enumeration still gives the list created
		/// before the call. Empty and duplicate names are dropped.
		/// </summary>
		public static List<string> InternalEnumSubKeys(RegistryKey hive, string key) {
			List<string> result = new List<string>();
			SafeAction.Run(() => {
				using (RegistryKey Subtree = hive.OpenSubKey(key)) {
					if (Subtree != null) {
						foreach (var subKey in Subtree.GetSubKeyNames()) {
							if (!string.IsNullOrEmpty(subKey) && !result.Contains(subKey)) {
								result.Add(subKey);
							}
						}
					}
				}
			}, () => "enumSubTree=" + hive.Name + Cons.cPATHSYM + key);
			return result;
		}

	}


}
