/*
 * Keeps one RibbonBar per ribbon id, creating each bar the first time it is asked for, and holds
 * the Office IRibbonUI handed in by Load so that other code can switch to the tab or invalidate
 * controls. The host plugs behaviour in through four delegates: whether an id is supported, which
 * id or bar belongs to a window, and an action to run once the ribbon has loaded. Activate and
 * Refresh do nothing while no ribbon UI is stored, so Load has to run before they have any effect.
 */
using System.Collections.Generic;

namespace AbstractNorlaniaAddIn
{
    public class Ribbon
    {
        /// <summary>
        /// Keyed by ribbon id; there is at most one bar per id, because GetOrCreateRibbonBar checks
        /// the map before it adds a bar.
        /// </summary>
        private readonly Dictionary<string, RibbonBar> ribbonBars;

        private RibbonIDSupportedDelegate ribbonIDSupported;
        private RibbonIDByWindowDelegate ribbonIDByWindow;
        private RibbonBarByWindowDelegate ribbonBarByWindow;
        private RibbonLoadActionDelegate ribbonLoadAction;
        private Microsoft.Office.Core.IRibbonUI ribbonUI;

        public Ribbon()
        {
            ribbonBars = new Dictionary<string, RibbonBar>();
        }

        /// <summary>
        /// Returns null for an unknown id and, unlike GetOrCreateRibbonBar, never adds a bar to the
        /// map.
        /// </summary>
        public RibbonBar GetRibbonBar(string ribbonID)
        {
            return SafeAction.Call(() =>
            {
                if (ribbonBars.TryGetValue(ribbonID, out var res)) return res;
                return null;
            });
        }

        public RibbonBar GetOrCreateRibbonBar(string ribbonID)
        {
            return SafeAction.Call(() =>
            {
                if (ribbonBars.TryGetValue(ribbonID, out var res)) return res;
                // Every new bar uses WebContextProvider.DEFAULT, and the RibbonBar constructor
                // already sets up that bar's "ribbon_tab" item.
                res = new RibbonBar(this, ribbonID, WebContextProvider.DEFAULT);
                ribbonBars[ribbonID] = res;
                return res;
            });
        }

        public RibbonIDSupportedDelegate RibbonIDSupported { get => ribbonIDSupported; set => ribbonIDSupported = value; }
        public RibbonIDByWindowDelegate RibbonIDByWindow { get => ribbonIDByWindow; set => ribbonIDByWindow = value; }
        public RibbonBarByWindowDelegate RibbonBarByWindow { get => ribbonBarByWindow; set => ribbonBarByWindow = value; }
        public RibbonLoadActionDelegate RibbonLoadAction { get => ribbonLoadAction; set => ribbonLoadAction = value; }

        public void Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            // The ribbon UI is stored before the load action runs, so the action can already call
            // Activate or Refresh and have them take effect.
            Log.Debug("Ribbon.Load: " + ribbonUI, null);
            RibbonUI = ribbonUI;
            if (RibbonLoadAction != null)
            {
                SafeAction.Run(() => RibbonLoadAction());
            }
        }

        public Microsoft.Office.Core.IRibbonUI RibbonUI { get => ribbonUI; private set => ribbonUI = value; }

        public void Activate()
        {
            SafeAction.Run(() =>
            {
                if (RibbonUI != null)
                {
                    // "ribbon_tab" is the same control id that RibbonBar.ConfigureBasisGroup
                    // registers for every bar.
                    this.RibbonUI.ActivateTab("ribbon_tab");
                }
            });
        }

        public void Refresh()
        {
            SafeAction.Run(() =>
            {
                if (RibbonUI != null)
                {
                    Log.Debug("Ribbon.Refresh", null);
                    // Invalidate makes Office query every control again through its callbacks,
                    // whereas RibbonItem.Refresh invalidates a single control.
                    this.RibbonUI.Invalidate();
                }
            });
        }

        /// <summary>
        /// Set by the host through the properties above; Load calls RibbonLoadAction only when it
        /// is not null, and RibbonBar calls RibbonBarByWindow to map a window to its bar.
        /// </summary>
        public delegate bool RibbonIDSupportedDelegate(string ribbonID);
        public delegate string RibbonIDByWindowDelegate(object window);
        public delegate RibbonBar RibbonBarByWindowDelegate(object window);
        public delegate void RibbonLoadActionDelegate();
    }
}
