// Stand-in for the Office host's Microsoft.Office.Core ribbon interfaces (office.dll), which
// belong to Office and are not served. RibbonUI and RibbonControl play the host's part: Office
// hands such objects to the add-in's ribbon callbacks.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
        void ActivateTab(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }

    /// <summary>The host's ribbon: it counts the add-in's requests to redraw it whole.</summary>
    public class RibbonUI : IRibbonUI
    {
        public int InvalidateCount { get; private set; }

        public void Invalidate() { InvalidateCount++; }
        public void InvalidateControl(string ControlID) { }
        public void ActivateTab(string ControlID) { }
    }

    /// <summary>The control Office passes to a callback: its id and the window it sits in.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; }
        public object Context { get; }
    }
}
