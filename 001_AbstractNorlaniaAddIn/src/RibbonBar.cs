/*
 * Holds the RibbonItems of one ribbon id, keyed by control id, so that the state of each control
 * can be looked up by the id Office reports. The constructor registers the tab item. The Configure
 * methods create or reuse the items for the settings, main and sidebar groups, and each one
 * returns its group item so the caller can keep configuring it. Button actions receive the window
 * and find the bar that owns it through the Ribbon's RibbonBarByWindow delegate. Refresh hands off
 * to the Ribbon, which invalidates the whole ribbon.
 */
using System.Collections.Generic;
using System.Web;

namespace AbstractNorlaniaAddIn
{
    public class RibbonBar
    {
        private readonly Ribbon ribbon;
        /// <summary>
        /// CurrentWebContext reads this provider on every access instead of keeping a copy of the
        /// value.
        /// </summary>
        private readonly WebContextProvider webContextProvider;
        private readonly Dictionary<string, RibbonItem> ribbonItemMap;

        private string ribbonID;

        public RibbonBar(Ribbon ribbon, string ribbonID, WebContextProvider webContextProvider)
        {
            this.ribbon = ribbon;
            this.RibbonID = ribbonID;
            this.webContextProvider = webContextProvider;
            this.ribbonItemMap = new Dictionary<string, RibbonItem>();
            ConfigureBasisGroup();
        }

        public string RibbonID { get => ribbonID; private set => ribbonID = value; }
        public WebContext CurrentWebContext { get => webContextProvider.WebContext; }

        public RibbonItem GetRibbonItem(string id)
        {
            if (ribbonItemMap.TryGetValue(id, out var res))
                return res;
            return null;
        }

        /// <summary>
        /// An existing id returns the same item, so calling a Configure method again updates that
        /// item instead of adding a second one. A new item is tied to this bar and to its Ribbon.
        /// </summary>
        public RibbonItem GetOrCreateRibbonItem(string id)
        {
            if (ribbonItemMap.TryGetValue(id, out var res))
                return res;
            ribbonItemMap[id] = new RibbonItem(ribbon, this, id);
            return ribbonItemMap[id];
        }

        /// <summary>
        /// Removing an unknown id does nothing. A later GetOrCreateRibbonItem for the same id
        /// builds a new item whose flags are false and whose texts and image are null.
        /// </summary>
        public void RemoveRibbonItem(string id)
        {
            ribbonItemMap.Remove(id);
        }
        public void Refresh()
        {
            this.ribbon.Refresh();
        }

        /// <summary>
        /// Runs from the constructor, so the label comes from RegistryUtil.AppTitle as it is when
        /// the bar is created.
        /// </summary>
        internal void ConfigureBasisGroup()
        {
            var root = GetOrCreateRibbonItem("ribbon_tab");
            root.Visible = true;
            root.Enabled = true;
            root.Label = RegistryUtil.AppTitle;
        }

        /// <summary>
        /// Sets up both the group and its button but returns only the group; a click on the button
        /// runs ShowSettings with the window.
        /// </summary>
        public RibbonItem ConfigureSettingsGroup()
        {
            var item = GetOrCreateRibbonItem("ribbon_group_settings");
            item.Visible = true;
            item.Enabled = true;

            item = GetOrCreateRibbonItem("ribbon_button_settings");
            item.Visible = true;
            item.Enabled = true;
            item.Image = Properties.Resources.Image_Settings;
            item.Large = true;
            item.Label = TextUtil.Filter(Properties.Resources.RibbonBar_Settings_Button_Settings_Label);
            item.Screentip = TextUtil.Filter(Properties.Resources.RibbonBar_Settings_Button_Settings_Screentip);
            item.Supertip = TextUtil.Filter(Properties.Resources.RibbonBar_Settings_Button_Settings_Supertip);
            item.RibbonButtonAction = ShowSettings;

            // Cannot be null here, because the item was created a few lines above.
            return this.GetRibbonItem("ribbon_group_settings");
        }

        public RibbonItem ConfigureMainGroup()
        {
            var item = GetOrCreateRibbonItem("ribbon_container_main");
            item.Visible = true;
            item.Enabled = true;

            return this.GetRibbonItem("ribbon_container_main");
        }

        public RibbonItem ConfigureForSidebar(System.Uri uri)
        {
            // The save-link button is touched only when the user may save links and no web context
            // exists yet for uri. In every other case the button is neither created nor changed,
            // so one made by an earlier call stays with its earlier settings.
            if (RegistryUtil.UserCanSaveAppLinks && !RegistryUtil.ExistsWebContextFor(uri))
            {
                var savelinkitem = GetOrCreateRibbonItem("ribbon_button_addlink");
                savelinkitem.Visible = true;
                savelinkitem.Enabled = true;
                savelinkitem.Image = Properties.Resources.Image_Save_Link;
                savelinkitem.Large = true;
                savelinkitem.Label = TextUtil.Filter(Properties.Resources.RibbonBar_Settings_Group_SaveLink_Label);
                savelinkitem.Screentip = TextUtil.Filter(Properties.Resources.RibbonBar_Settings_Group_SaveLink_Screentip);
                savelinkitem.Supertip = TextUtil.Filter(Properties.Resources.RibbonBar_Settings_Group_SaveLink_Supertip);
                // The lambda captures uri, so a click saves a web context for the uri passed to
                // this call, whichever window was clicked.
                savelinkitem.RibbonButtonAction = (window) =>
                {
                    ribbon.RibbonBarByWindow.Invoke(window);
                    RegistryUtil.CreateUserWebContextFor(uri);
                };
            }
            
            var item = GetOrCreateRibbonItem("ribbon_group_action");
            // The action group starts hidden; callers can set Visible on the returned item once it
            // has content.
            item.Visible = false;
            item.Enabled = true;
            item.Label = TextUtil.Filter(Properties.Resources.RibbonBar_Group_Actions_Label);

            return this.GetRibbonItem("ribbon_group_action");
        }

        /// <summary>
        /// c is the window from the ribbon callback. If no bar is found for it, the dialog falls
        /// back to this bar's web context.
        /// </summary>
        private void ShowSettings(object c)
        {
            RibbonBar ribbonBar = ribbon.RibbonBarByWindow.Invoke(c);
            var infoForm = new InfoForm();
            infoForm.LoadData(ribbonBar?.CurrentWebContext ?? CurrentWebContext).ShowDialog();
        }
    }
}
