namespace SelvoRio
{
  using System.Threading;

  using AbstractNorlaniaAddIn;

  using Microsoft.Office.Interop.Outlook;

  using OfficeGlobals;

  public partial class InspectorObserver
  {
    /// <summary>
    /// Hooks the inspector's activation and close and its item's open and property changes.
    /// </summary>
    public InspectorObserver(Inspector inspector)
    {
      this.inspector = inspector;
      tokenSource = new CancellationTokenSource();
      var inspectorEvents = (InspectorEvents_10_Event)inspector;
      inspectorEvents.Activate += OnActivate;
      inspectorEvents.Close += OnClose;
      itemEvents = inspector.CurrentItem as ItemEvents_10_Event;
      if (itemEvents != null)
      {
        itemEvents.Open += OnItemOpen;
        itemEvents.PropertyChange += OnContextChange;
      }
    }

    private void OnItemOpen(ref bool cancel)
    {
      OnOpen();
    }

    /// <summary>
    /// An opened item gets its window's sidebar, as the preferences for its kind of window say.
    /// </summary>
    private void OnOpenImpl()
    {
      if (Log.IsDebug) Log.Debug("InspectorObserver.OnOpen: " + GetItemInfo());
      Globals.ThisAddIn.ShowThisPane(WebContextProvider.DEFAULT.WebContext, inspector);
    }

    /// <summary>
    /// Activating the window redraws the ribbon, whose bar depends on the window.
    /// </summary>
    private void OnActivateImpl()
    {
      if (Log.IsDebug) Log.Debug("InspectorObserver.OnActivate: " + GetItemInfo());
      Globals.ThisAddIn.Ribbon.Refresh();
    }

    /// <summary>
    /// A closed window's sidebar goes with it, and the events are unhooked.
    /// </summary>
    private void OnCloseImpl()
    {
      if (Log.IsDebug) Log.Debug("InspectorObserver.OnClose: " + inspector.Caption);
      tokenSource.Cancel();
      var inspectorEvents = (InspectorEvents_10_Event)inspector;
      inspectorEvents.Activate -= OnActivate;
      inspectorEvents.Close -= OnClose;
      if (itemEvents != null)
      {
        itemEvents.Open -= OnItemOpen;
        itemEvents.PropertyChange -= OnContextChange;
      }
      var pane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(inspector);
      if (pane != null)
      {
        Globals.ThisAddIn.CustomTaskPanes.Remove(pane);
      }
    }
  }
}
