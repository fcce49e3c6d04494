namespace SelvoRio
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Security.Permissions;
    using AbstractNorlaniaAddIn;
    using Microsoft.CSharp.RuntimeBinder;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools;
    using Microsoft.Office.Tools.Outlook;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using OfficeGlobals;
    using SWF=System.Windows.Forms;
    using OUTLOOK=Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Hauptklasse des Outlook-AddIns mit globalen Kontroll- und Ereignismethoden.
    /// </summary>
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
    public sealed partial class ThisAddIn: OutlookAddInBase
    {
        private static CallSite<Func<CallSite, ComRegistry, object, object>> currentItemCallSite;

        /// <summary>
        /// Erzeugt die Indirektionsklasse für das Ribbon-Menü.
        /// Die indirekte Klasse ermöglicht einem Ribbon den Zugriff auf private
        /// oder interne Methoden im AddIn.
        /// </summary>
        /// <returns>Gibt die Indirektionsklasse für das Ribbon zurück.</returns>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return SafeAction.Call(() => this.CreateRibbon(), null);
        }

        internal CustomTaskPane CreateTaskPane(AbstractNorlaniaAddIn.IAddIn addIn, AbstractNorlaniaAddIn.CustomTaskPaneStyle style)
        {
            CustomTaskPane taskPane = this.CustomTaskPanes.AddNewController(addIn, style);
            taskPane.VisibleChanged += this.OnTaskPaneVisibleChanged;
            return taskPane;
        }

        internal void OnTaskPaneVisibleChanged(object sender, EventArgs e)
        {
            if (AddInUtil.Embedded)
            {
                return;
            }

            if (!AddInUtil.FeatureRibbons)
            {
                return;
            }

            SafeAction.Run(() => this.RefreshRibbon());
        }

        internal void ActivateAddIn(WebContext context, object window)
        {
            if (AddInUtil.Embedded)
            {
                return;
            }

            if (context == null)
            {
                return;
            }

            if (Log.IsTrace)
            {
                Log.Trace(StringTable.Get(6042));
            }

            if (Log.IsTrace)
            {
                Log.Trace(StringTable.Get(6080) + context.Url + StringTable.Get(6122) + window);
            }

            var registry=  new ComRegistry();
            try
            {
                if (window is OUTLOOK.Inspector)
                {
                    var inspector=  window as OUTLOOK.Inspector;
                    object item;
                    if (currentItemCallSite == null)
                    {
                        currentItemCallSite = CallSite<Func<CallSite, ComRegistry, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, StringTable.Get(16), null, typeof(ThisAddIn), new CSharpArgumentInfo[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }

                    item = currentItemCallSite.Target(currentItemCallSite, registry, inspector.CurrentItem);
                    if (item is MailItem)
                    {
                        OutlookUtil.ActivateMailInspectorAddIn(registry, context, inspector);
                    }
                    else if (item is AppointmentItem)
                    {
                        OutlookUtil.ActivateAppointmentInspectorAddIn(registry, context, inspector);
                    }
                }
                else if (window is OUTLOOK.Explorer)
                {
                    var explorer=  window as OUTLOOK.Explorer;
                    OutlookUtil.ActivateExplorerAddIn(registry, context, explorer);
                }
            }
            finally
            {
                registry.ReleaseAll();
            }
        }

        /// <summary>
        /// Wird im Moment des Erscheinens der Outlook-Anwendung ausgeführt.
        /// </summary>
        /// <param name="sender">Der versendende Ereignissender.</param>
        /// <param name="e">Ereignisinformationen oder null.</param>
        internal void ThisAddIn_Startup(object sender, EventArgs e)
        {
            if (AddInUtil.Embedded)
            {
                return;
            }

            SafeAction.Run(() => this.PerformStartupActions());
        }

        /// <summary>
        /// Wird im Moment des Schließens der Outlook-Anwendung ausgeführt.
        /// </summary>
        /// <param name="sender">Der versendende Ereignissender.</param>
        /// <param name="e">Ereignisinformationen oder null.</param>
        internal void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            if (AddInUtil.Embedded)
            {
                return;
            }

            SafeAction.Run(PerformShutdownActions);
        }

        /// <summary>
        /// Registriert alle Methoden für allgemeine Ereignisse.
        /// </summary>
        private void InternalStartup()
        {
            if (AddInUtil.Embedded)
            {
                return;
            }

            this.Startup += this.ThisAddIn_Startup;
            this.Shutdown += this.ThisAddIn_Shutdown;
        }

        #region VSTO Designer generated code

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<OUTLOOK.Application>(typeof(OUTLOOK.Application), ("Application"));
            Globals.ThisAddIn = this;
            SWF.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeComponents();
            this.InitializeControls();
            this.InitializeData();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        #region Von VSTO generierter Code
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private void StartCaching(string propertyName)
        {
            ((ICachedDataProvider)this.DataHost).StartCaching(this, propertyName);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private void StopCaching(string propertyName)
        {
            ((ICachedDataProvider)this.DataHost).StopCaching(this, propertyName);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private bool IsCached(string propertyName)
        {
            return ((ICachedDataProvider)this.DataHost).IsCached(this, propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private bool NeedsFill(string propertyName)
        {
            return ((ICachedDataProvider)this.DataHost).NeedsFill(this, propertyName);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
            {
                return;
            }

            if (((ICachedDataProvider)this.DataHost).IsCacheInitialized)
            {
                ((ICachedDataProvider)this.DataHost).FillCachedData(this);
            }
        }
        
        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            ((IDisposable)this.CustomTaskPanes).Dispose();
            base.OnShutdown();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
            this.CustomTaskPanes = Globals.GetFactory().CreateCustomTaskPaneCollection(null, null, ("NorlaniaCTPs"), ("NorlaniaCTPs"), this);
        }
        
        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeControls()
        {
        }
        #endregion

        #endregion

        /// <summary>
        /// Liefert das Standard-Ribbon der Basisklasse.
        /// </summary>
        /// <returns>Gibt das Ribbon der Basisklasse zurück.</returns>
        private IRibbonExtensibility CreateBaseRibbonExtensibilityObject()
        {
            return base.CreateRibbonExtensibilityObject();
        }

        /// <summary>
        /// Erzeugt die Indirektionsklasse für das Ribbon-Menü.
        /// Die indirekte Klasse ermöglicht einem Ribbon den Zugriff auf private
        /// oder interne Methoden im AddIn.
        /// </summary>
        /// <returns>Gibt die Indirektionsklasse für das Ribbon zurück.</returns>
        private IRibbonExtensibility CreateRibbon()
        {
            if (AddInUtil.Embedded)
            {
                return this.CreateBaseRibbonExtensibilityObject();
            }

            if (!AddInUtil.FeatureRibbons)
            {
                return this.CreateBaseRibbonExtensibilityObject();
            }

            this.ribbon = new OutlookRibbonFactory().Create();
            return new RibbonUIAdapter(this.ribbon);
        }

        /// <summary>
        /// Aktualisiert das Ribbon.
        /// </summary>
        private void RefreshRibbon()
        {
            this.ribbon.Refresh();
        }

        /// <summary>
        /// Führt die Anwendungs-Startaktionen durch, wird zum _Anwendungsstart_ (<code>OnStartup</code>) ausgeführt.
        /// </summary>
        private void PerformStartupActions()
        {
            if (Log.IsInfo)
            {
                Log.Info(StringTable.Get(6230));
            }

            if (Log.IsTrace)
            {
                Log.Trace(StringTable.Get(6268) + string.Format(StringTable.Get(6296), Preferences.Instance.FeatureMask));
                Log.Trace(StringTable.Get(6312) + AddInUtil.FeatureRibbons);
                Log.Trace(StringTable.Get(6336) + AddInUtil.FeatureObservers);
                Log.Trace(StringTable.Get(6364) + AddInUtil.FeatureVstoObservers);
                Log.Trace(StringTable.Get(6404) + AddInUtil.FeatureStorePreferences);
                Log.Trace(StringTable.Get(6450) + AddInUtil.FeatureDeleteTempFiles);
            }

            if (AddInUtil.FeatureObservers)
            {
                if (Log.IsDebug)
                {
                    Log.Debug(StringTable.Get(6496));
                }

                new ApplicationObserver(this.Application);
            }

            if (Log.IsDebug)
            {
                Log.Debug(StringTable.Get(6532));
            }
        }

        /// <summary>
        /// Führt die Anwendungs-Endaktionen durch, wird zum _Anwendungsende_ (<code>OnShutdown</code>) ausgeführt.
        /// </summary>
        private static void PerformShutdownActions()
        {
            if (Log.IsInfo)
            {
                Log.Info(StringTable.Get(6568));
            }

            if (AddInUtil.FeatureStorePreferences)
            {
                if (Log.IsDebug)
                {
                    Log.Debug(StringTable.Get(6608));
                }

                Preferences.Store();
            }

            if (AddInUtil.FeatureDeleteTempFiles)
            {
                if (Log.IsDebug)
                {
                    Log.Debug(StringTable.Get(6646));
                }

                FileUtil.DeleteTempFiles();
            }

            if (Log.IsDebug)
            {
                Log.Debug(StringTable.Get(6684));
            }
        }
    }
}
