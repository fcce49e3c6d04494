// Stand-in for the VSTO runtime (Microsoft.Office.Tools.*, Microsoft.VisualStudio.Tools.*), which
// belongs to Visual Studio's Office tools and is not served. It gives an add-in the lifecycle that
// VSTO drives; a host program plays VSTO's part through IEntryPoint.
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int number) { }
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string propertyName);
        void StopCaching(object hostItem, string propertyName);
        bool IsCached(object hostItem, string propertyName);
        bool NeedsFill(object hostItem, string propertyName);
    }

    /// <summary>What the runtime calls on a loaded add-in, in this order, and OnShutdown at the end.</summary>
    public interface IEntryPoint
    {
        void Initialize();
        void InitializeDataBindings();
        void FinishInitialization();
        IRibbonExtensibility CreateRibbonExtensibilityObject();
        void OnShutdown();
    }
}

namespace Microsoft.Office.Tools
{
    public class Factory
    {
        public Ribbon.RibbonFactory GetRibbonFactory() { return new Ribbon.RibbonFactory(); }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(object host, object hostItem, string primaryCookie, string identifier, object containerComponent)
        {
            // All five arguments are ignored: each call gives a new, empty collection tied to no
            // window or add-in, whereas VSTO's collection belongs to the add-in's host.
            return new CustomTaskPaneCollection();
        }
    }

    public abstract class AddInBase : IEntryPoint
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>No cached data is kept.</summary>
        protected object DataHost { get { return null; } }

        /// <summary>The host's object of this type, as the host's service provider gives it.</summary>
        protected T GetHostItem<T>(Type type, string name) { return (T)serviceProvider.GetService(type); }

        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { }
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() { return null; }
        protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }
        protected void BeginInit() { }
        protected void EndInit() { }

        void IEntryPoint.Initialize() { Initialize(); }
        void IEntryPoint.InitializeDataBindings() { InitializeDataBindings(); }
        void IEntryPoint.FinishInitialization() { FinishInitialization(); }
        IRibbonExtensibility IEntryPoint.CreateRibbonExtensibilityObject() { return CreateRibbonExtensibilityObject(); }
        void IEntryPoint.OnShutdown() { OnShutdown(); }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory
    {
    }

    /// <summary>The ribbons of one window: a collection per window, made on first use.</summary>
    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;
        private readonly Dictionary<object, RibbonCollectionBase> byContext = new Dictionary<object, RibbonCollectionBase>();

        protected RibbonCollectionBase(RibbonFactory factory) { this.factory = factory; }

        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase
        {
            if (!byContext.TryGetValue(context, out RibbonCollectionBase collection))
            {
                collection = (T)Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new object[] { factory }, null);
                byContext[context] = collection;
            }
            return (T)collection;
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory : Microsoft.Office.Tools.Factory
    {
    }

    public interface IFormRegion
    {
    }

    public abstract class FormRegionCollectionBase
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list) { List = list; }

        protected IList<IFormRegion> List { get; }
    }

    public abstract class OutlookAddInBase : AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider) { }

        /// <summary>The add-in's form regions: it declares none.</summary>
        public IList<IFormRegion> GetFormRegions() { return new List<IFormRegion>(); }
    }
}

namespace Microsoft.Office.Tools.Word
{
    public class Factory : Microsoft.Office.Tools.Factory
    {
    }

    public abstract class WordAddInBase : AddInBase
    {
        protected WordAddInBase(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider) { }
    }
}
