namespace WelsaTec
{
    using System;
    using AbstractNorlaniaAddIn;
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools;
    using WelsaTec.TaskPane;
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// The Word add-in as Word loads it: the ribbon, the observer of Word's events, and a sidebar
    /// pane for each document window that opens one.
    /// </summary>
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Word.WordAddInBase
    {
        internal Word.Application Application;

        internal CustomTaskPaneCollection CustomTaskPanes;

        private AbstractNorlaniaAddIn.Ribbon ribbon;

        public ThisAddIn(Microsoft.Office.Tools.Word.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider)
        {
            Globals.Factory = factory;
        }

        /// <summary>
        /// The one ribbon of the add-in, made by WordRibbonFactory.
        /// </summary>
        internal AbstractNorlaniaAddIn.Ribbon Ribbon
        {
            get { return this.ribbon; }
        }

        /// <summary>
        /// True for Word 15 (2013) and newer, read from Application.Version such as "16.0".
        /// </summary>
        internal bool IsWord2013OrNewer
        {
            get
            {
                string version = this.Application.Version ?? "";
                int dot = version.IndexOf('.');
                return int.TryParse(dot < 0 ? version : version.Substring(0, dot), out int major) && major >= 15;
            }
        }

        /// <summary>
        /// Gives the add-in's sidebar its pane in its window.
        /// </summary>
        internal CustomTaskPane CreateInitializedCustomTaskPane(DocumentAddIn addIn)
        {
            return this.CustomTaskPanes.AddNewController(addIn, new WordTaskPaneStyle());
        }

        /// <summary>
        /// Runs when Word reports its documents: the panes of windows that closed are dropped, and
        /// the ribbon follows the active window.
        /// </summary>
        internal void OpenSideBar(object sender, EventArgs args)
        {
            this.CustomTaskPanes.Validate(window => ((Word.Window)window).Caption);
            this.ribbon?.Refresh();
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Word.Application>(typeof(Word.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "NorlaniaCTPs", "NorlaniaCTPs", this);
        }

        protected override void FinishInitialization()
        {
            if (!AddInUtil.Embedded)
            {
                this.Startup += this.ThisAddIn_Startup;
                this.Shutdown += this.ThisAddIn_Shutdown;
            }
            this.OnStartup();
        }

        protected override void OnShutdown()
        {
            ((IDisposable)this.CustomTaskPanes).Dispose();
            base.OnShutdown();
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return SafeAction.Call(() =>
            {
                if (AddInUtil.Embedded || !AddInUtil.FeatureRibbons)
                {
                    return base.CreateRibbonExtensibilityObject();
                }
                this.ribbon = new WordRibbonFactory().Create();
                return new RibbonUIAdapter(this.ribbon);
            }, null);
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            SafeAction.Run(() =>
            {
                Log.Info("WelsaTec startup, feature mask " + Preferences.Instance.FeatureMask);
                if (AddInUtil.FeatureObservers)
                {
                    new ApplicationObserver(this.Application);
                }
            });
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            SafeAction.Run(() =>
            {
                Log.Info("WelsaTec shutdown");
                if (AddInUtil.FeatureStorePreferences)
                {
                    Preferences.Store();
                }
                if (AddInUtil.FeatureDeleteTempFiles)
                {
                    FileUtil.DeleteTempFiles();
                }
            });
        }
    }
}
