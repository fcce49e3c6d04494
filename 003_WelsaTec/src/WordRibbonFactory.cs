/*
 * Builds the Word ribbon. Every window maps to one document ribbon ID, and each window's ribbon
 * bar comes from its sidebar controller. The bar gets a settings group, a main group of action
 * buttons and a sidebar checkbox. The action buttons are read from RegistryUtil for the bar's
 * current web context. They are rebuilt, and the ribbon refreshed, whenever
 * WebContextProvider.DEFAULT reports a new context, and each button opens a sidebar on a new or
 * the active document.
 */
using System;
using System.Collections.Generic;
using AbstractNorlaniaAddIn;
using WelsaTec.Properties;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;

namespace WelsaTec
{
    public partial class WordRibbonFactory : IRibbonFactory
    {
        public Ribbon Create()
        {
            Ribbon ribbon = new Ribbon();

            ribbon.RibbonIDSupported = (id) => id == RibbonConstants.RIBBON_ID_WORD_DOCUMENT;
            ribbon.RibbonIDByWindow = (window) => RibbonConstants.RIBBON_ID_WORD_DOCUMENT;
            // The bar is looked up per window through that window's sidebar controller; a window
            // without a controller yields null.
            ribbon.RibbonBarByWindow = (window) =>
            {
                IAddIn addIn = Globals.ThisAddIn.CustomTaskPanes.GetSideBarController<IAddIn>(window as Window);
                if (addIn == null)
                    return null;

                return addIn.RibbonBar;
            };
            // On ribbon load, Word is activated only if the active window already has a sidebar
            // pane; any exception is swallowed.
            ribbon.RibbonLoadAction = delegate
            {
                try
                {
                    if (Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(Globals.ThisAddIn.Application.ActiveWindow) != null)
                    {
                        Globals.ThisAddIn.Application.Activate();
                    }
                }
                catch (Exception)
                {
                    // no background alerts
                }
            };

            // first init
            InitRibbonBar(ribbon, RibbonConstants.RIBBON_ID_WORD_DOCUMENT);

            // init after page context changed
            WebContextProvider.DEFAULT.Changed += delegate(WebContext newWebContext)
            {
                // Each call to Create adds a handler holding this ribbon, so every context change
                // rebuilds the buttons on it.
                ChangeWebContext(newWebContext, ribbon);
            };

            return ribbon;
        }

        private void ChangeWebContext(WebContext newWebContext, Ribbon ribbon)
        {
            SafeAction.Run(delegate
            {
                InitMainBarButtons(ribbon.GetRibbonBar(RibbonConstants.RIBBON_ID_WORD_DOCUMENT));
            });
            // Refresh runs after SafeAction.Run returns, outside the wrapped delegate.
            ribbon.Refresh();
        }

        private void InitRibbonBar(Ribbon ribbon, string ribbonID)
        {
            if (false == Globals.ThisAddIn.IsWord2013OrNewer)
                return;

            Log.Debug("Ribbon: startup " + ribbonID);

            RibbonBar mainBar = ribbon.GetOrCreateRibbonBar(ribbonID);

            // Both groups are configured on the bar; main ends up holding the main group, whose
            // label is set next.
            RibbonItem main = mainBar.ConfigureSettingsGroup();
            main = mainBar.ConfigureMainGroup();
            main.Label = TextUtil.Filter(Resources.RibbonBar_Document_Group_CreateNew_Label);

            InitMainBarButtons(mainBar);

            main = mainBar.GetOrCreateRibbonItem("groupSidebar");
            main.Visible = true;
            main.Enabled = true;
            // The sidebar group shows only for windows that have a sidebar task pane, even though
            // Visible is set to true above.
            main.VisibleFunc = (window) =>
            {
                CustomTaskPane sidebarPane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(window);
                return sidebarPane != null;
            };

            // custom checkbox for testing only
            main = mainBar.GetOrCreateRibbonItem("checkboxSidebar");
            main.Visible = true;
            main.Enabled = true;
            main.Label = TextUtil.Filter(Resources.RibbonBar_Document_Checkbox_Sidebar_Label);
            main.Screentip = TextUtil.Filter(Resources.RibbonBar_Document_Checkbox_Sidebar_Screentip);
            main.Supertip = TextUtil.Filter(Resources.RibbonBar_Document_Checkbox_Sidebar_Supertip);
            // The checkbox is checked only while the window's sidebar pane exists and is visible.
            main.PressedFunc = (window) =>
            {
                CustomTaskPane sidebarPane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(window);
                return sidebarPane != null && sidebarPane.Visible;
            };
            main.RibbonCheckboxAction = OnSidebarCheckboxToggled;
        }

        /// <summary>
        /// Shows or hides the window's sidebar pane.
        /// </summary>
        private void OnSidebarCheckboxToggled(object window, bool pressed)
        {
            // Without a pane nothing is changed, but the ribbon is still refreshed, so the
            // checkbox re-reads PressedFunc and shows as unpressed.
            CustomTaskPane pane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(window);
            if (pane != null)
            {
                pane.Visible = pressed;
            }
            Globals.ThisAddIn.Ribbon.Refresh();
        }

        private void InitMainBarButtons(RibbonBar mainBar)
        {
            if (false == Globals.ThisAddIn.IsWord2013OrNewer)
                return;

            const int MAX_ACTION_COUNT = 5;
            RibbonItem main = mainBar.GetOrCreateRibbonItem("buttonAnonymousMain");

            List<RibbonDTO> ribbons = RegistryUtil.GetRibbons(mainBar.CurrentWebContext, mainBar.RibbonID);
            Log.Debug("Ribbon: startup buttons. ribbon " + mainBar.RibbonID + " contains " + ribbons.Count + " items.");

            // The anonymous main button is shown only when the web context supplies at least one
            // ribbon entry.
            main.Visible = ribbons.Count > 0;

            // Buttons are named button1 to button5, and i stops the loop once five are configured.
            // Example: three entries fill button1 to button3 and leave i at 4, so the loop below
            // removes button4 and button5; seven entries fill all five and remove none.
            int i = 1;
            foreach (RibbonDTO ribbon in ribbons)
            {
                Log.Debug("Init button " + i + ": '" + ribbon.text);
                main = mainBar.GetOrCreateRibbonItem("button" + i);
                main.Load(ribbon);
                // This runs at click time, so the Word version and the bar's current web context
                // are checked then, not when the button was built.
                main.RibbonButtonAction = (window) =>
                {
                    if (Globals.ThisAddIn.IsWord2013OrNewer == false)
                        return;
                    if (mainBar.CurrentWebContext == null)
                        return;

                    ComRegistry registry = new ComRegistry();
                    try
                    {
                        // When the entry's FLAG_NEW_DOCUMENT bit is set, a new document is added
                        // and activated; otherwise the active document is used.
                        global::Microsoft.Office.Interop.Word.Document activeDoc;
                        // neues Dokument erstellen
                        if ((ribbon.flags & RibbonDTO.FLAG_NEW_DOCUMENT) != 0)
                        {
                            // Each COM object is registered so that ReleaseAll in the finally
                            // block frees it.
                            Documents documents = registry.Register<Documents>(Globals.ThisAddIn.Application.Documents);
                            activeDoc = registry.Register<global::Microsoft.Office.Interop.Word.Document>(documents.Add());
                            if (activeDoc == null)
                                return;
                            activeDoc.Activate();
                        }
                        else
                        {
                            activeDoc = registry.Register<global::Microsoft.Office.Interop.Word.Document>(Globals.ThisAddIn.Application.ActiveDocument);
                            if (activeDoc == null)
                                return;
                        }

                        // The URL carries the entry's action id and no token, and each click
                        // creates a new sidebar controller without checking for an existing one.
                        Uri url = mainBar.CurrentWebContext.NewPortalUrl("frontend/pgrBindJS.ashx", null, ribbon.actionId);
                        DocumentAddIn sidebarController = new DocumentAddIn(mainBar.CurrentWebContext, Globals.ThisAddIn.Ribbon, new SideBarControl(url), activeDoc.ActiveWindow);
                        CustomTaskPane taskPane = Globals.ThisAddIn.CreateInitializedCustomTaskPane(sidebarController);
                        taskPane.Control.Focus();
                        sidebarController.RibbonBar.Refresh();
                    }
                    finally
                    {
                        registry.ReleaseAll();
                    }
                };
                i++;
                if (i > MAX_ACTION_COUNT)
                    break;
            }

            // Removes every button slot after the last configured one, up to button5.
            for (/* continue of i */; i <= MAX_ACTION_COUNT; i++)
            {
                // remove obsolete buttons
                mainBar.RemoveRibbonItem("button" + i);
            }
        }
    }
}
