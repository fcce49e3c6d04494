/*
 * Watches one Outlook inspector window and reacts to its open, close, activate and context-change
 * events. A context change restarts a short timer, and when it elapses the add-in pane is shown
 * for this inspector on the thread that raised the event.
 */
namespace SelvoRio
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows.Threading;

  using AbstractNorlaniaAddIn;

  using Microsoft.Office.Interop.Outlook;
  using Microsoft.Office.Tools;

  using OfficeGlobals;

  using Exception = System.Exception;

  public partial class InspectorObserver
  {
    private Inspector inspector;
    private ItemEvents_10_Event itemEvents;
    private CancellationTokenSource tokenSource;

    /// <summary>
    /// Builds a short label from the item's type and subject, or from the window caption for other
    /// item types.
    /// </summary>
    private string GetItemInfo()
    {
      var com = new ComRegistry();
      try
      {
        object item = com.Register(inspector.CurrentItem);
        switch (item)
        {
          case MailItem mailItem:
            return "Mail: " + mailItem.Subject;
          case AppointmentItem apptItem:
            return "Appt: " + apptItem.Subject;
          default:
            return "Item: " + inspector.Caption;
        }
      }
      finally
      {
        // Runs on every return path, so the registered item is released once the label is built.
        com.ReleaseAll();
      }
    }

    private void OnOpen()
    {
      SafeAction.Run(OnOpenImpl);
    }

    private void OnClose()
    {
      SafeAction.Run(OnCloseImpl);
    }

    private void OnActivate()
    {
      SafeAction.Run(OnActivateImpl);
    }

    private void OnContextChange(string name)
    {
      SafeAction.Run(() =>
      {
        if (Log.IsTrace)
        {
          Log.Trace("Outlook.OnContextChange");
        }
        if (Log.IsTrace)
        {
          Log.Trace("Triggered by:" + name);
        }
        // Debounces the pane refresh: each change cancels the pending one. For example, with
        // changes at 0 ms and 100 ms, the first token is cancelled, so only the second refresh
        // runs, at about 300 ms.
        tokenSource.Cancel();
        tokenSource = new CancellationTokenSource();
        CancellationToken ct = tokenSource.Token;

        // Captured here because the ContinueWith callback runs off this thread.
        Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        Task.Delay(200, ct).ContinueWith(p =>
        {
          // The cancelled token also stops a callback that was already queued.
          dispatcher.InvokeAsync
          (
            () => { Globals.ThisAddIn.ShowThisPane (WebContextProvider.DEFAULT.WebContext, inspector); },
            DispatcherPriority.Normal,
            ct
          );
        });
      });
    }
  }
}
