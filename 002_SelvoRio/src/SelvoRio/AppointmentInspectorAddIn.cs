using Microsoft.Office.Interop.Outlook;
using AbstractNorlaniaAddIn;

namespace SelvoRio
{
    /// <summary>
    /// Inspector add-in used for appointment windows.
    /// </summary>
    public class  AppointmentInspectorAddIn : AbstractInspectorAddIn
    {
        public AppointmentInspectorAddIn(WebContext webContext, Ribbon ribbon, ISideBar sideBar, Microsoft.Office.Interop.Outlook.Inspector inspector) : base(webContext,ribbon,sideBar,inspector)
        {
        }
        


        public AppointmentItem ThisAppointmentItem(ComRegistry com)
        {
            // Returns null if the open item is not an AppointmentItem. It is valid only until com
            // is released.
            return ThisContextItem(com) as AppointmentItem;
        }

        /// <summary>
        /// Fixed at the appointment code that the Explorer add-in also uses, without reading the item.
        /// </summary>
        public override int GetItemType()
        {
            return ItemHeaderDTO.ITEM_TYPE_MEETING;
        }


    }
}
