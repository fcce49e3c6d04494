/*
 * Watches Outlook's explorer collection and gives each newly opened explorer window its own
 * ExplorerObserver, so later windows get the same pane and ribbon handling as those open at
 * startup.
 */
using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;

namespace SelvoRio
{
    public class ExplorersObserver
    {
        private Explorers _explorers;

        public ExplorersObserver(Explorers explorers)
        {
            _explorers = explorers;
            ((ExplorersEvents_Event)explorers).NewExplorer += OnNewExplorer;
        }

        private void OnNewExplorer(Explorer p)
        {
            SafeAction.Run(() => {
                if(Log.IsDebug) Log.Debug($"ExplorersObserver.OnNewExplorer: {p.Caption}");
                new ExplorerObserver(p);
            });
        }
    }
}
