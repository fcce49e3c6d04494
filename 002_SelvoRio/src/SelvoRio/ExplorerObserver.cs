/*
 * Ties one Outlook explorer window to the add-in's UI. Activation and selection changes are
 * debounced, then show the add-in pane for that explorer on the UI thread. A view switch refreshes
 * the ribbon at once. The debounce keeps one CancellationTokenSource per explorer and replaces it
 * on each event, so only the last event of a burst reaches ShowThisPane.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;
using OfficeGlobals;
using System.Windows.Threading;
using System.Windows;

namespace SelvoRio
{
    public class ExplorerObserver
    {
        private Microsoft.Office.Interop.Outlook.Explorer _explorer;
        /// <summary>
        /// Token of the pending pane update; each new activation or selection event cancels it and
        /// swaps in a fresh source.
        /// </summary>
        private CancellationTokenSource _cancelExplorerActivate = new CancellationTokenSource();

        /// <summary>
        /// Activation and selection changes refresh the explorer's sidebar; a view switch refreshes
        /// the ribbon.
        /// </summary>
        public ExplorerObserver(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            _explorer = explorer;
            var events = (ExplorerEvents_10_Event)explorer;
            events.Activate += OnExplorerActivities;
            events.SelectionChange += OnExplorerActivities;
            events.ViewSwitch += OnExplorerViewSwitch;
        }

        private string SelectionItemInfo
        {
            get
            {
                var reg = new ComRegistry();
                try
                {
                    Selection selection = reg.Track<Selection>(_explorer.Selection);

                    dynamic selectedItem = ((selection != null) && (selection.Count == 1)) ? reg.Track(selection[1] as dynamic) : null;

                    if (selectedItem is MailItem)
                        return "Item: " + (selectedItem as MailItem).Subject;
                    if (selectedItem is AppointmentItem)
                        return "Item: " + (selectedItem as AppointmentItem).Subject;

                    return "Item: " + _explorer.Caption;
                }
                finally
                {
                    reg.ReleaseAll();
                }
            }
        }

        private void OnExplorerActivities()
        {
            SafeAction.Run(() => {
                OnExplorerEventsAsync();
            });
        }

        private void OnExplorerEventsAsync()
        {

            if (Log.IsTrace)
                Log.Trace($"{nameof(OnExplorerEventsAsync)} cancel pending actions", null);
            // Cancelling first aborts the previous delayed update. For example, selections at 0 ms
            // and 50 ms yield a single pane update near 250 ms instead of two.
            _cancelExplorerActivate.Cancel();
            _cancelExplorerActivate = new CancellationTokenSource();

            var cancelToken = _cancelExplorerActivate.Token;
            
            if (Log.IsTrace)
                Log.Trace($"{nameof(OnExplorerEventsAsync)} Setup new delayed action", null);
            
            // Captured on the event thread because the continuation below runs on a thread pool
            // thread, and the pane work must return to this dispatcher.
            var context = Dispatcher.CurrentDispatcher;
            
            Task.Delay(200, cancelToken)
            .ContinueWith((task) =>
            {
                context.InvokeAsync(() =>
                {
                    if (Log.IsTrace)
                        Log.Trace($"{nameof(OnExplorerEventsAsync)} Starts active processing", null);
                    Globals.ThisAddIn.ShowThisPane(WebContextProvider.DEFAULT.WebContext, _explorer);
                    if (Log.IsTrace)
                        Log.Trace($"{nameof(OnExplorerEventsAsync)} done", null);
                }, DispatcherPriority.Normal, cancelToken);
            });
        }

        private void OnExplorerViewSwitch()
        {
            SafeAction.Run(() => {
                RefreshExplorer();
            });
        }

        private static void RefreshExplorer()
        {
            if (Log.IsTrace)
                Log.Trace($"{nameof(OnExplorerViewSwitch)} refresh", null);
            // View switches are not debounced; the ribbon refreshes on each one.
            Globals.ThisAddIn.Ribbon.Refresh();
        }
    }
}
