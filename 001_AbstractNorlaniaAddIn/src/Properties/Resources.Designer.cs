namespace AbstractNorlaniaAddIn.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the texts and images of Resources.resx.
    /// </summary>
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("AbstractNorlaniaAddIn.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string RibbonBar_Document_Button_Company_Label {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Company_Label", Culture); }
        }

        public static string RibbonBar_Document_Button_Company_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Company_Screentip", Culture); }
        }

        public static string RibbonBar_Document_Button_Company_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Company_Supertip", Culture); }
        }

        public static string RibbonBar_Document_Button_Customer_Label {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Customer_Label", Culture); }
        }

        public static string RibbonBar_Document_Button_Customer_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Customer_Screentip", Culture); }
        }

        public static string RibbonBar_Document_Button_Customer_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Customer_Supertip", Culture); }
        }

        public static string RibbonBar_Document_Button_Person_Label {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Person_Label", Culture); }
        }

        public static string RibbonBar_Document_Button_Person_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Person_Screentip", Culture); }
        }

        public static string RibbonBar_Document_Button_Person_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Document_Button_Person_Supertip", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Company_Label {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Company_Label", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Company_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Company_Screentip", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Company_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Company_Supertip", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Customer_Label {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Customer_Label", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Customer_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Customer_Screentip", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Customer_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Customer_Supertip", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Person_Label {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Person_Label", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Person_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Person_Screentip", Culture); }
        }

        public static string RibbonBar_Explorer_Button_Person_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Explorer_Button_Person_Supertip", Culture); }
        }

        public static string RibbonBar_Group_Actions_Label {
            get { return ResourceManager.GetString("RibbonBar_Group_Actions_Label", Culture); }
        }

        public static string RibbonBar_Settings_Button_Settings_Label {
            get { return ResourceManager.GetString("RibbonBar_Settings_Button_Settings_Label", Culture); }
        }

        public static string RibbonBar_Settings_Button_Settings_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Settings_Button_Settings_Screentip", Culture); }
        }

        public static string RibbonBar_Settings_Button_Settings_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Settings_Button_Settings_Supertip", Culture); }
        }

        public static string RibbonBar_Settings_Group_SaveLink_Label {
            get { return ResourceManager.GetString("RibbonBar_Settings_Group_SaveLink_Label", Culture); }
        }

        public static string RibbonBar_Settings_Group_SaveLink_Screentip {
            get { return ResourceManager.GetString("RibbonBar_Settings_Group_SaveLink_Screentip", Culture); }
        }

        public static string RibbonBar_Settings_Group_SaveLink_Supertip {
            get { return ResourceManager.GetString("RibbonBar_Settings_Group_SaveLink_Supertip", Culture); }
        }

        public static string UserAppLink_Label {
            get { return ResourceManager.GetString("UserAppLink_Label", Culture); }
        }

        public static global::System.Drawing.Bitmap Default {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Default", Culture); }
        }

        public static global::System.Drawing.Bitmap DiscardAndClose {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("DiscardAndClose", Culture); }
        }

        public static global::System.Drawing.Bitmap Image_Save_Link {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Image_Save_Link", Culture); }
        }

        public static global::System.Drawing.Bitmap Image_Settings {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Image_Settings", Culture); }
        }

        public static global::System.Drawing.Bitmap NewCommunication {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("NewCommunication", Culture); }
        }

        public static global::System.Drawing.Bitmap NewCompanyDocument {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("NewCompanyDocument", Culture); }
        }

        public static global::System.Drawing.Bitmap NewCompanyDocument2 {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("NewCompanyDocument2", Culture); }
        }

        public static global::System.Drawing.Bitmap NewPersonDocument {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("NewPersonDocument", Culture); }
        }

        public static global::System.Drawing.Bitmap Save {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Save", Culture); }
        }

        public static global::System.Drawing.Bitmap SaveAndClose {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("SaveAndClose", Culture); }
        }

        public static global::System.Drawing.Bitmap ShowTaskPane {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ShowTaskPane", Culture); }
        }
    }
}
