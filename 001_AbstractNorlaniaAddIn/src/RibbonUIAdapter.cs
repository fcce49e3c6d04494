/*
 * Bridges Office's COM ribbon callbacks to the add-in's Ribbon object. GetCustomUI hands Office
 * the embedded ribbon XML when the Ribbon accepts the requested ribbon ID, and Ribbon_load passes
 * the loaded IRibbonUI on to it. Every later getter and action callback resolves its RibbonItem
 * through FindRibbonItem, using the control's window context and ID. It then reads the item's
 * stored values or invokes its delegates. Most callbacks run inside SafeAction.Run or
 * SafeAction.Call, with a message delegate naming the control ID.
 */
#region Usings

using System;
using Microsoft.Office.Core;
using stdole;

#endregion

namespace AbstractNorlaniaAddIn {

	/// <summary>
	/// This adapter calls the custom ribbon UI.
	/// As Office can only load ribbon types decorated with ComVisible, we need an extra layer that
	/// binds the Ribbon with the AnyRibbon implementation.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class RibbonUIAdapter : IRibbonExtensibility {

		#region Member Fields

		/// <summary>
		/// Source of the lookup delegates and ribbon bars that every callback goes through.
		/// </summary>
		private readonly Ribbon _ribbon;
		
		#endregion
		
		#region Constructor

		public RibbonUIAdapter (Ribbon ribbon) {
			_ribbon = ribbon;
		}

		#endregion
		
		#region IRibbonExtensibility Implementation

		public string GetCustomUI(string ribbonID) {
            return SafeAction.Call(delegate {
                // A null RibbonIDSupported delegate counts as unsupported, so the empty string is
                // returned for every ribbon ID.
                bool idSupported = _ribbon.RibbonIDSupported != null && _ribbon.RibbonIDSupported(ribbonID);
                Log.Debug("GetCustomUI: " + ribbonID + ", supported: " + idSupported);
                if (idSupported) {
                    return LoadXML(typeof(RibbonUIAdapter), "RibbonNorlaniaAddIn.xml");
                } else {
                    return string.Empty;
                }
            }, String.Empty);
		}
		
		/// <summary>
		/// This callback is called after the UIRibbon is loaded
		/// </summary>
		public void Ribbon_load(IRibbonUI ribbonUI) {
            // Office calls this only if the XML names it as the onLoad callback; the Ribbon
            // receives the IRibbonUI it needs to invalidate controls later.
            SafeAction.Run(delegate {
                Log.Debug("Ribbon_load: " + ribbonUI);
                _ribbon.Load(ribbonUI);
            });
		}

		/// <summary>
		/// Resolves a ribbon item via the control context and ID. 
		/// The ribbon item can be a {@link RibbonButton} or a {@link RibbonCheckbox}.
		/// </summary>
		/// <param name="control">Contains the id of the requested ribbon item.</param>
		/// <returns>The corresponding ribbon item.</returns>
		public RibbonItem FindRibbonItem (IRibbonControl control) {
            return SafeAction.Call(delegate {
                // First lookup asks the Ribbon for the bar tied to the control's window; either
                // delegate may be null, which skips that step.
                RibbonBar ribbonBar =
                    _ribbon.RibbonBarByWindow != null
                        ? _ribbon.RibbonBarByWindow(control.Context) // By Window
                        : null;
                var ribbonItem = ribbonBar != null ? ribbonBar.GetRibbonItem(control.Id) : null;
                if (ribbonItem != null) {
                    return ribbonItem;
                }
                // Second lookup maps the window to a ribbon ID and then fetches that bar by ID, so
                // an item is still found when no bar is registered directly for the window.
                string ribbonId =
                    _ribbon.RibbonIDByWindow != null
                        ? _ribbon.RibbonIDByWindow(control.Context) // By Window
                        : null;
                ribbonBar = ribbonId != null ? _ribbon.GetRibbonBar(ribbonId) : null;
                ribbonItem = ribbonBar != null ? ribbonBar.GetRibbonItem(control.Id) : null;
                if (ribbonItem != null) {
                    return ribbonItem;
                }
                // With neither lookup matching, callers get RibbonItem.Empty and read its default
                // values instead of a null.
                return RibbonItem.Empty;
            }, RibbonItem.Empty, delegate {
                return "FindRibbonItem. Control id: " + control.Id;
            });
		}

        /// <summary>
        /// A VisibleFunc result wins over the stored Visible flag; if the function throws, the
        /// exception is logged only in debug mode and the stored flag is used. GetEnabled and
        /// GetPressed follow the same pattern.
        /// </summary>
        public bool GetVisible(IRibbonControl control) {
            RibbonItem ribbonItem = FindRibbonItem(control);
            RibbonVisibleFunc visibleFunc = ribbonItem.VisibleFunc;
            if (visibleFunc != null) {
                try {
                    return visibleFunc(control.Context);
                } catch (Exception e) {
                    if (Log.IsDebug) {
                        Log.Debug("GetVisible Function", e);
                    }
                }
            }
            return ribbonItem.Visible;
        }
        
        public bool GetEnabled(IRibbonControl control) {
            RibbonItem ribbonItem = FindRibbonItem(control);
            RibbonEnabledFunc enabledFunc = ribbonItem.EnabledFunc;
            if (enabledFunc != null) {
                try {
                    return enabledFunc(control.Context);
                } catch (Exception e) {
                    if (Log.IsDebug) {
                        Log.Debug("GetEnabled Function", e);
                    }
                }
            }
            return ribbonItem.Enabled;
        }

        public bool GetPressed(IRibbonControl control) {
            RibbonItem ribbonItem = FindRibbonItem(control);
            RibbonPressedFunc pressedFunc = ribbonItem.PressedFunc;
            if (pressedFunc != null) {
                try {
                    return pressedFunc(control.Context);
                } catch (Exception e) {
                    if (Log.IsDebug) {
                        Log.Debug("GetPressed Function", e);
                    }
                }
            }
            return ribbonItem.Pressed;
        }

        /// <summary>
        /// The label of a button, groupbox or checkbox.
        /// Supports plain text.
        /// </summary>
        public string GetLabel(IRibbonControl control) {
            return FindRibbonItem(control).Label;
        }

        public string GetScreentip(IRibbonControl control) {
            return FindRibbonItem(control).Screentip;
        }

        public string GetSupertip(IRibbonControl control) {
            return FindRibbonItem(control).Supertip;
        }

        /// <summary>
        /// Large true maps to the large control size and false to the regular size, for example a
        /// button whose Large is false is drawn regular.
        /// </summary>
        public RibbonControlSize GetSize(IRibbonControl control) {
            return FindRibbonItem(control).Large ? RibbonControlSize.RibbonControlSizeLarge : RibbonControlSize.RibbonControlSizeRegular;
        }

        public bool GetShowImage(IRibbonControl control) {
            return FindRibbonItem(control).ShowImage;
        }

        /// <summary>
        /// Null is passed to SafeAction.Call as the alternative result for the picture.
        /// </summary>
        public IPictureDisp GetImage(IRibbonControl control) {
            return SafeAction.Call(delegate {
                return FindRibbonItem(control).GetPictureDisp();
            }, null, delegate {
                return "GetImage. Control id: " + control.Id;
            });
        }

        /// <summary>
        /// This Method implements the OnActionHandler callback behaviour and calls the OnButtonAction Method of the addin.
        ///
        /// This callback is executed when the user presses the button in
        /// the actual taskpane.
        /// </summary>
        public void OnButtonAction(IRibbonControl control) {
            // A button without a RibbonButtonAction does nothing when clicked.
            SafeAction.Run(delegate {
                RibbonButtonAction buttonAction = FindRibbonItem(control).RibbonButtonAction;
                if (buttonAction != null) {
                    buttonAction(control.Context);
                }
            }, delegate {
                return "OnButtonAction. Control id: " + control.Id;
            });
        }

        public void OnCheckboxAction(IRibbonControl control, bool isPressed) {
            SafeAction.Run(delegate {
                RibbonItem ribbonItem = FindRibbonItem(control);
                // The new state is stored before the action runs. A later GetPressed on an item
                // with no PressedFunc then returns what the user just chose.
                ribbonItem.Pressed = isPressed;
                RibbonCheckboxAction checkboxAction = ribbonItem.RibbonCheckboxAction;
                if (checkboxAction != null) {
                    checkboxAction(control.Context, isPressed);
                }
            }, delegate {
                return "OnCheckboxAction. Control id: " + control.Id;
            });
        }
		#endregion

        #region Other

        /// <summary>
        /// Searches the manifest resources of the assembly that declares the given type. The
        /// comparison covers the whole resource name, ignoring case, so the name passed must equal
        /// a complete manifest resource name.
        /// </summary>
        internal static string LoadXML(Type t, string name) {
            var myAssembly = System.Reflection.Assembly.GetAssembly(t);
            string[] names = myAssembly.GetManifestResourceNames();
            for (int i = 0; i < names.Length; i++) {
                if (string.Compare(name, names[i], StringComparison.OrdinalIgnoreCase) == 0) {
                    using (var stream = new System.IO.StreamReader(myAssembly.GetManifestResourceStream(names[i]))) {
                        if (stream != null) {
                            return stream.ReadToEnd();
                        }
                    }
                }
            }

            // Reached when no manifest name matches. GetCustomUI calls this inside
            // SafeAction.Call, so the exception is thrown within that call.
            throw new Exception("XMLRessource " + name + " not found in " + myAssembly);
        }

        #endregion
    }
}
