using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;

namespace SelvoRio
{
    public class ApplicationObserver
    {
        private Microsoft.Office.Interop.Outlook.Application _application;

        /// <summary>
        /// Runs through SafeAction so that an exception is not raised back into Outlook's quit
        /// event.
        /// </summary>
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
            // When Outlook quits, the add-in shuts itself down with null arguments, because no
            // event sender or args exist here.
            Globals.ThisAddIn.Quit(null, null);
        }
    }
}
