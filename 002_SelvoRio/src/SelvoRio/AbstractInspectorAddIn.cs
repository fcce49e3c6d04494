/*
 * Binds the add-in's side-bar operations to the one item open in an Outlook Inspector window. The
 * inspector is handed to the base class as its window, and ThisInspector recovers it by casting
 * Window back. Most operations create a fresh ComRegistry, fetch the open item through
 * ThisContextItem so it is registered there, hand the reading or writing to OutlookUtil, and call
 * ReleaseAll in a finally block. That way nothing registered outlives a single call, even when
 * OutlookUtil throws. GetItemType is not overridden here; the appointment subclass supplies it.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;
using OfficeGlobals;

namespace SelvoRio
{
    /// <summary>
    /// Abstract, so a concrete subclass decides which item type it reports, while all item access
    /// goes through the inspector passed to the constructor.
    /// </summary>
    public abstract class AbstractInspectorAddIn : AbstractAddIn
    {

 
        /// <summary>
        /// The inspector goes to the base constructor as the window, and SideBar is renamed only
        /// after that constructor has run.
        /// </summary>
        public AbstractInspectorAddIn(WebContext webContext, Ribbon ribbon, ISideBar sideBar, Microsoft.Office.Interop.Outlook.Inspector inspector) : base(webContext,ribbon,sideBar,inspector)
        {
            SideBar.Name = RegistryUtil.AppTitle + " Context";
        }


        /// <summary>
        /// Registers the inspector's Application object with the caller's registry, so the caller
        /// owns its release. Window must be an Inspector; otherwise the as-cast yields null and
        /// reading Application throws.
        /// </summary>
        public Microsoft.Office.Interop.Outlook._Application ThisApplication(ComRegistry com)
        {
            return com.Register<Microsoft.Office.Interop.Outlook._Application>((Window as Microsoft.Office.Interop.Outlook.Inspector).Application);
        }

        /// <summary>
        /// Null when Window is not an Inspector; CloseDocument checks for that case before closing.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.Inspector ThisInspector 
        {
            get {
                return Window as Microsoft.Office.Interop.Outlook.Inspector;
            }
        }

        /// <summary>
        /// Registers the currently open item with the supplied registry rather than a local one, so
        /// it stays usable until the caller's ReleaseAll. The result is typed object because an
        /// inspector can hold different item kinds.
        /// </summary>
        public object ThisContextItem(ComRegistry com)
        {
            return com.Register(ThisInspector.CurrentItem);
        }


        /// <summary>
        /// Builds a header DTO from the open item and fires it as OUT_CONTEXT_ITEM_CHANGED. The DTO
        /// is built inside try, so the item is still registered while ItemToDTO reads it.
        /// </summary>
        public void SendContextItemChangedEvent()
        {
            ComRegistry com = new ComRegistry();
            try {
                ItemHeaderDTO header = OutlookUtil.ItemToDTO(com, ThisContextItem(com));
                FireEvent(IAddIn.OUT_CONTEXT_ITEM_CHANGED,header);
            } finally {
                com.ReleaseAll();
            }
        }

        /// <summary>
        /// Pushes the open item's header as soon as the script side attaches, so it starts with the
        /// current item instead of waiting for a change.
        /// </summary>
        public override void JavascriptAttached()
        {
            SendContextItemChangedEvent();
        }

        /// <summary>
        /// Finds, among the add-in's custom task panes, the one holding the side bar for this
        /// window, and shows or hides only that pane.
        /// </summary>
        public override void SetSideBarVisible(bool visible)
        {
            CustomTaskPaneExtensions.GetTaskPaneWithSideBar(Globals.ThisAddIn.CustomTaskPanes,Window).Visible = visible;
        }       

        /// <summary>
        /// Follows the same save path as SaveAs but passes a null filename. The return expression
        /// is evaluated inside try, so the blob exists before the item is released.
        /// </summary>
        public override BlobDTO SaveForRibbonAction()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.SaveItemAs(ThisContextItem(com),null);
            } finally {
                com.ReleaseAll();
            }
        }

        public override BlobDTO SaveAs(string filename)
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.SaveItemAs(ThisContextItem(com),filename);
            } finally {
                com.ReleaseAll();
            }
        }
 
        /// <summary>
        /// Unlike SetSubject and the other field setters, the property helpers also receive the
        /// registry, so objects they obtain can be freed by the same ReleaseAll.
        /// </summary>
        public override void AddNorlaniaProperty(string name, string value)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.AddNorlaniaProperty(com,ThisContextItem(com),name,value);
            } finally {
                com.ReleaseAll();
            }
        }
        
 
         public override void RemoveNorlaniaProperty(string name)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.RemoveNorlaniaProperty(com,ThisContextItem(com),name);
            } finally {
                com.ReleaseAll();
            }
        }

        public override string GetNorlaniaProperty(string name)
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetNorlaniaProperty(com,ThisContextItem(com),name	);
            } finally {
                com.ReleaseAll();
            }
        }

        /// <summary>
        /// Participant edits likewise share the registry with OutlookUtil. Each call fetches the
        /// item afresh instead of caching it between calls.
        /// </summary>
        public override void AddParticipant(ParticipantDTO p)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.AddParticipant(com,ThisContextItem(com),p);
            } finally {
                com.ReleaseAll();
            }
        }

        public override void RemoveParticipant(ParticipantDTO p)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.RemoveParticipant(com,ThisContextItem(com),p);
            } finally {
                com.ReleaseAll();
            }
        }
 
        public override void ClearParticipants()
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.ClearParticipants(com,ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }
 
        public override ParticipantDTO[] GetParticipants()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetParticipants(com,ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }
 
        public override void SetSubject(string subject)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.SetSubject(ThisContextItem(com),subject);
            } finally {
                com.ReleaseAll();
            }
        }

        public override string GetSubject()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetSubject(ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }
 
        public override void SetLocation(string location)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.SetLocation(ThisContextItem(com),location);
            } finally {
                com.ReleaseAll();
            }
        }

        public override string GetLocation()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetLocation(ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }
 
        public override void SetStartDate(DateTime startDate)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.SetStartDate(ThisContextItem(com),startDate);
            } finally {
                com.ReleaseAll();
            }
        }

        public override DateTime GetStartDate()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetStartDate(ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }
 
        public override void SetEndDate(DateTime endDate)
        {
            ComRegistry com = new ComRegistry();
            try {
                OutlookUtil.SetEndDate(ThisContextItem(com),endDate);
            } finally {
                com.ReleaseAll();
            }
        }
 
        public override DateTime GetEndDate()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetEndDate(ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }
 

        /// <summary>
        /// OutlookUtil decides the direction from the open item; this method only scopes the
        /// registry around that call.
        /// </summary>
        public override bool IsInbound()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.IsInbound(com,ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }

        public override string GetItemId()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetItemId(ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }

        /// <summary>
        /// Closes with olPromptForSave, so Outlook asks the user about unsaved changes instead of
        /// saving or discarding them silently.
        /// </summary>
        public override void CloseDocument()
        {
            if (ThisInspector == null) return;
            ThisInspector.Close(OlInspectorClose.olPromptForSave);
        }
    
    }
}
