using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;

namespace SelvoRio
{
    public class InspectorsObserver
    {
        private Inspectors _inspectorsObserver;

        public InspectorsObserver(Inspectors inspectors)
        {
            _inspectorsObserver = inspectors;
            ((InspectorsEvents_Event)inspectors).NewInspector += OnNewInspector;
        }

        private void OnNewInspector(Inspector p)
        {
            SafeAction.Run(() => {
                if (Log.IsDebug) Log.Debug($"InspectorsObserver.OnNewInspector: {p.Caption}");
                var inspector = new InspectorObserver(p);
                // Each new inspector gets an observer and then document handling, in that order,
                // all inside SafeAction so failures stay contained.
                new TriggerDocumentHandler().Handle(p);
            });
        }
    }
}
