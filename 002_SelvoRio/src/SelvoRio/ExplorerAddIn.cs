/*
 * Binds the same side-bar operations to whatever is selected in an Outlook Explorer window.
 * ThisContextItem resolves the context item from the explorer's selection and yields null unless
 * exactly one item is selected; that null is passed on to OutlookUtil unchanged. Each item
 * operation follows one pattern: a fresh ComRegistry, the item looked up again through
 * ThisContextItem, the work handed to OutlookUtil, and ReleaseAll in a finally block. Unlike the
 * inspector add-in, it checks the item's runtime type itself in GetItemType and has no
 * CloseDocument override.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;
using OfficeGlobals;

namespace SelvoRio
{
    /// <summary>
    /// Derives directly from AbstractAddIn rather than the inspector base, so the selection lookup
    /// below takes the place of the inspector's CurrentItem.
    /// </summary>
    public class ExplorerAddIn : AbstractAddIn
    { 
        
        /// <summary>
        /// The explorer is kept in its own typed property as well as passed to the base as the
        /// window, so the selection code needs no cast from Window.
        /// </summary>
        public ExplorerAddIn(WebContext webContext, Ribbon ribbon, ISideBar sideBar, Microsoft.Office.Interop.Outlook.Explorer explorer) : base(webContext, ribbon, sideBar, explorer)
        {
            ThisExplorer = explorer;
            SideBar.Name = RegistryUtil.AppTitle + " Email/Calendar Explorer";
        }

        /// <summary>
        /// The private setter means only the constructor assigns it.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.Explorer ThisExplorer {get;private set;}

        /// <summary>
        /// Registers both the Selection collection and the chosen item with the caller's registry,
        /// so the caller releases both. Outlook collections are 1-based, so selection[1] is the
        /// first and only item. For example, with two messages highlighted Count is 2 and the
        /// method returns null; an empty selection has Count 0 and also returns null.
        /// </summary>
        public object ThisContextItem(ComRegistry com)
        {
            Microsoft.Office.Interop.Outlook.Selection selection = com.Register<Microsoft.Office.Interop.Outlook.Selection>(ThisExplorer.Selection);
            // Guards the Count read against a missing selection object.
            if (selection == null) return null; 
            if (selection.Count != 1) return null;
            return com.Register(selection[1]);
        }

        /// <summary>
        /// Sends the header for the current selection as soon as the script side attaches, so it
        /// starts in step with the explorer.
        /// </summary>
        public override void JavascriptAttached()
        {
            SendContextItemChangedEvent();
        }

        /// <summary>
        /// When nothing or several items are selected, ItemToDTO receives null, and the event is
        /// still fired with whatever header it returns for that.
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
        /// Looks up the task pane holding this explorer's side bar and shows or hides only that
        /// pane.
        /// </summary>
        public override void SetSideBarVisible(bool visible)
        {
            CustomTaskPaneExtensions.GetTaskPaneWithSideBar(Globals.ThisAddIn.CustomTaskPanes,Window).Visible = visible;
        }       

        /// <summary>
        /// Saves the selected item with a null filename. The blob is produced inside try, before
        /// ReleaseAll frees the item and the selection.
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
        /// The property helpers get the registry, so objects they obtain during the call fall under
        /// the same ReleaseAll.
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
        /// Participants are read and written on whichever item is selected at the moment of each
        /// call. A selection change between two calls therefore targets a different item.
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
 
        /// <summary>
        /// Field setters and getters receive only the item, not the registry.
        /// </summary>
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
        /// OutlookUtil works out the direction; this method only scopes the registry around that
        /// call.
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

        /// <summary>
        /// Tests the runtime type of the selected item. MailItem maps to ITEM_TYPE_MAIL,
        /// AppointmentItem maps to ITEM_TYPE_MEETING, and any other kind, or no single selection,
        /// maps to 0. For example, a selected contact yields 0, and so does selecting two mails.
        /// </summary>
        public override int GetItemType()
        {
            ComRegistry com = new ComRegistry();
            try {
                dynamic item = ThisContextItem(com);
                if (item == null) return 0;
                if (item is Microsoft.Office.Interop.Outlook.MailItem) return ItemHeaderDTO.ITEM_TYPE_MAIL;
                if (item is Microsoft.Office.Interop.Outlook.AppointmentItem) return ItemHeaderDTO.ITEM_TYPE_MEETING;
                return 0;
            } finally {
                com.ReleaseAll();
            }
        }


        /// <summary>
        /// Reads the id of the selected item; when there is no single selection, OutlookUtil
        /// receives null.
        /// </summary>
        public override string GetItemId()
        {
            ComRegistry com = new ComRegistry();
            try {
                return OutlookUtil.GetItemId(ThisContextItem(com));
            } finally {
                com.ReleaseAll();
            }
        }


    }
}
