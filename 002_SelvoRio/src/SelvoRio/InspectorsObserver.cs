/*
 * Watches Outlook's inspector collection so that each newly opened item window gets an
 * InspectorObserver and is then passed to TriggerDocumentHandler.Handle, both inside one
 * SafeAction.Run call.
 */
using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;

namespace SelvoRio
{
    public class InspectorsObserver
    {
        private Inspectors _inspectors;

        public InspectorsObserver(Inspectors inspectors)
        {
            _inspectors = inspectors;
            ((InspectorsEvents_Event)inspectors).NewInspector += OnNewInspector;
        }

        private void OnNewInspector(Inspector p)
        {
            SafeAction.Run(() => {
                if (Log.IsDebug) Log.Debug($"InspectorsObserver.OnNewInspector: {p.Caption}");
                new InspectorObserver(p);
                new TriggerDocumentHandler().Handle(p);
            });
        }
    }
}
