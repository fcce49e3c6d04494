using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;

namespace SelvoRio
{
    public class ExplorersObserver
    {
        private Explorers _explorersObserver;

        public ExplorersObserver(Explorers explorers)
        {
            _explorersObserver = explorers;
            ((ExplorersEvents_Event)explorers).NewExplorer += OnNewExplorer;
        }

        private void OnNewExplorer(Explorer p)
        {
            SafeAction.Run(() => {
                if(Log.IsDebug) Log.Debug($"ExplorersObserver.OnNewExplorer: {p.Caption}");
                // The observer is created for its side effect; the local variable is otherwise
                // unused.
                var x = new ExplorerObserver(p);
            });
        }
    }
}
