using System;
using System.Drawing;
using System.Windows.Forms;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Answers one JSON message of the page with the JSON answer, or null for none.
    /// </summary>
    public delegate string OnInboundJsonEvent(string json);

    /// <summary>
    /// The sidebar that hosts the page: it hands the page's JSON to its controller and sends the
    /// controller's events to the page.
    /// </summary>
    public interface ISideBar
    {
        IAddIn Controller { get; set; }

        event OnInboundJsonEvent InboundJsonEvent;

        Color ContextDecorationColor { get; set; }

        Uri TargetUri { get; }

        UserControl UserControl { get; }

        string Name { get; set; }

        void mscom2js(string json);
    }
}
