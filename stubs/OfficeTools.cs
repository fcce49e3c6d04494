// Stand-in for VSTO's Microsoft.Office.Tools task panes (Microsoft.Office.Tools.Common), which
// belong to the VSTO runtime and are not served. Panes are kept in memory with their state; no
// window is made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        private bool visible;

        internal CustomTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
            Width = control.Width;
        }

        public UserControl Control { get; }
        public string Title { get; }
        public object Window { get; }
        public int Width { get; set; }

        public bool Visible
        {
            get { return visible; }
            // Setting Visible only stores the flag and raises VisibleChanged; no pane appears or
            // hides, unlike VSTO, which shows or hides the pane in the Office window.
            set
            {
                if (visible == value) return;
                visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane pane)
        {
            if (!panes.Remove(pane)) return false;
            pane.Control.Dispose();
            return true;
        }

        public int Count { get { return panes.Count; } }

        public void BeginInit() { }
        public void EndInit() { }

        public void Dispose()
        {
            foreach (var pane in panes.ToArray()) Remove(pane);
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() { return panes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
