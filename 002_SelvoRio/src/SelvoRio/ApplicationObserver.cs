/*
 * Hooks Outlook application events: on quit it runs the add-in's shutdown routine, and it attaches
 * observers to the explorer and inspector collections and to each explorer already open.
 */
using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;
using OfficeGlobals;

namespace SelvoRio
{
    public class ApplicationObserver
    {
        private Microsoft.Office.Interop.Outlook.Application _application;

        /// <summary>
        /// Answers Outlook's quit and starts the observers of its explorers and inspectors.
        /// </summary>
        public ApplicationObserver(Microsoft.Office.Interop.Outlook.Application application)
        {
            _application = application;
            ((ApplicationEvents_11_Event)application).Quit += OnQuit;
            new ExplorersObserver(application.Explorers);
            new InspectorsObserver(application.Inspectors);
            // Explorers opened before this point raise no NewExplorer event, so each one gets its
            // observer here.
            foreach (Explorer explorer in application.Explorers)
            {
                new ExplorerObserver(explorer);
            }
        }

        private void OnQuit()
        {
            SafeAction.Run(() => { 
                Observer();
            });
        }
        private static void Observer()
        {
            if (Log.IsTrace)
                Log.Trace($"{nameof(ApplicationObserver)}.Observer", null);
            Globals.ThisAddIn.ThisAddIn_Shutdown(null, null);
        }
    }
}
