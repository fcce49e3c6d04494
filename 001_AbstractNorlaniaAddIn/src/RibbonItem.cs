/*
 * Holds the state of one ribbon control, known by its id, that the ribbon callbacks read: visible,
 * enabled and pressed flags along with optional delegates for each, texts, size, image, and the
 * button and checkbox actions. Images are turned into COM picture types by RibbonImageProvider,
 * using the owning bar's current web context. Refresh asks Office to query this one control again.
 * Load fills the item from a RibbonDTO and maps its icon name to a built-in resource image.
 */
using stdole;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;

namespace AbstractNorlaniaAddIn
{
    public class RibbonItem
    {
        /// <summary>
        /// Empty has no Ribbon or RibbonBar, so its picture methods return null and its Refresh
        /// does nothing. It is one static instance, so any change made to it is seen by every user.
        /// </summary>
        public static readonly RibbonItem Empty = new RibbonItem(null, null, "Empty");

        /// <summary>
        /// Control ids of the window bars in the ribbon layout: the sidebar group and its checkbox,
        /// and the box of action buttons, whose ids are RIBBON_ITEM_BASIC_CONTENT with 1 to 5.
        /// </summary>
        public const string RIBBON_ITEM_BASIC_INSPECTOR = "ribbon_basic_inspector";
        public const string RIBBON_ITEM_BASIC_TASKPANE = "ribbon_basic_taskpane";
        public const string RIBBON_ITEM_BASIC_CHECKBOX = "ribbon_basic_checkbox";
        public const string RIBBON_ITEM_BASIC_CONTENT = "ribbon_basic_content";

        /// <summary>
        /// The control id given to InvalidateControl; it is fixed when the item is constructed.
        /// </summary>
        private readonly string id;
        private Ribbon ribbon;
        private RibbonBar ribbonBar;

        private bool visible;
        private bool enabled;
        private bool pressed;
        /// <summary>
        /// These delegates are only stored here; nothing in this class calls them, so whoever reads
        /// the item decides whether the delegate or the plain flag counts.
        /// </summary>
        private RibbonVisibleFunc visibleFunc;
        private RibbonEnabledFunc enabledFunc;
        private RibbonPressedFunc pressedFunc;
        private string label;
        private string screentip;
        private string supertip;
        private bool large;
        private Bitmap image;
        private RibbonButtonAction ribbonButtonAction;
        private RibbonCheckboxAction ribbonCheckboxAction;

        public Ribbon Ribbon { get => ribbon; private set => ribbon = value; }

        public RibbonBar RibbonBar { get => ribbonBar; private set => ribbonBar = value; }

        public RibbonItem(Ribbon ribbon, RibbonBar bar, string id)
        {
            this.Ribbon = ribbon;
            this.RibbonBar = bar;
            this.id = id;
        }

        public bool Visible { get => visible; set => visible = value; }
        public bool Enabled { get => enabled; set => enabled = value; }
        public bool Pressed { get => pressed; set => pressed = value; }
        public RibbonVisibleFunc VisibleFunc { get => visibleFunc; set => visibleFunc = value; }
        public RibbonEnabledFunc EnabledFunc { get => enabledFunc; set => enabledFunc = value; }
        public RibbonPressedFunc PressedFunc { get => pressedFunc; set => pressedFunc = value; }
        public string Label { get => label; set => label = value; }
        public string Screentip { get => screentip; set => screentip = value; }
        public string Supertip { get => supertip; set => supertip = value; }
        public bool Large { get => large; set => large = value; }
        /// <summary>
        /// Derived from Image, so it cannot be set directly. Load assigns an image in every branch
        /// of its switch.
        /// </summary>
        public bool ShowImage { get => Image != null; }
        public Bitmap Image { get => image; set => image = value; }
        public RibbonButtonAction RibbonButtonAction { get => ribbonButtonAction; set => ribbonButtonAction = value; }
        public RibbonCheckboxAction RibbonCheckboxAction { get => ribbonCheckboxAction; set => ribbonCheckboxAction = value; }

        public IPictureDisp GetPictureDisp()
        {
            // No bar means no web context to render with; Empty is one such item.
            if (this.RibbonBar == null) return null;
            return RibbonImageProvider.GetPictureDisp(Image, this.RibbonBar.CurrentWebContext);
        }

        public IStream GetPictureStream()
        {
            if (this.RibbonBar == null) return null;
            return RibbonImageProvider.GetPictureStream(Image, this.RibbonBar.CurrentWebContext);
        }

        public void Refresh()
        {
            // Before Ribbon.Load has stored a ribbon UI this does nothing. After that, Office
            // queries only this control's callbacks again.
            if (this.Ribbon != null && this.Ribbon.RibbonUI != null)
            {
                this.Ribbon.RibbonUI.InvalidateControl(id);
            }
        }

        /// <summary>
        /// Overwrites the texts and the image and sets Large, Visible and Enabled to true. Pressed,
        /// the delegates and the actions are left as they were.
        /// </summary>
        public void Load(RibbonDTO dto)
        {
            this.Large = true;
            this.Visible = true;
            this.Enabled = true;
            // Each text goes through TextUtil.Filter, the same way the texts set in RibbonBar do.
            this.Label = TextUtil.Filter(dto.text);
            this.Screentip = TextUtil.Filter(dto.screentip);
            this.Supertip = TextUtil.Filter(dto.supertip);
            // The match is exact and case-sensitive. For example, "save", an empty string or a
            // null icon falls to the default case and gets Properties.Resources.Default.
            switch (dto.icon)
            {
                case "Discard":
                    this.Image = Properties.Resources.DiscardAndClose;
                    break;
                case "CreateCommunication":
                    this.Image = Properties.Resources.NewCommunication;
                    break;
                case "CreateCompanyDocument":
                    this.Image = Properties.Resources.NewCompanyDocument;
                    break;
                case "CreateCompanyDocument2":
                    this.Image = Properties.Resources.NewCompanyDocument2;
                    break;
                case "CreatePersonDocument":
                    this.Image = Properties.Resources.NewPersonDocument;
                    break;
                case "Save":
                    this.Image = Properties.Resources.Save;
                    break;
                case "SaveAndClose":
                    this.Image = Properties.Resources.SaveAndClose;
                    break;
                case "ShowTaskPane":
                    this.Image = Properties.Resources.ShowTaskPane;
                    break;
                default:
                    this.Image = Properties.Resources.Default;
                    break;
            }
        }
    }
}
