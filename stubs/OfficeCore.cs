// Stand-in for the Office host's Microsoft.Office.Core ribbon interfaces (office.dll), which
// belong to Office and are not served. RibbonUI and RibbonControl play the host's part: Office
// hands such objects to the add-in's ribbon callbacks.
using System.Collections.Generic;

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

    /// <summary>The host's ribbon: it records what the add-in asked it to redraw or activate.</summary>
    public class RibbonUI : IRibbonUI
    {
        public int InvalidateCount { get; private set; }
        public List<string> InvalidatedControls { get; } = new List<string>();
        public string ActiveTab { get; private set; }

        public void Invalidate() { InvalidateCount++; }
        public void InvalidateControl(string ControlID) { InvalidatedControls.Add(ControlID); }
        public void ActivateTab(string ControlID) { ActiveTab = ControlID; }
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
