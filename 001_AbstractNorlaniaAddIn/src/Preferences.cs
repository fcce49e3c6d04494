using System;

namespace AbstractNorlaniaAddIn {

    /**
     * The preferences of a user are stored in his or her registry.
     * This class isolates this functionality from the other code in this library.
     */
    public class Preferences {

        /**
         * Defines the start up.
         */
        public StartupMode Startup { get; private set; }

        /**
         * Sets the startup mode.
         * 
         * @since 1.1.12
         * @param mode The mode.
         */
        public void SetStartup(StartupMode mode) {
            Startup = mode;
            // Store never writes Startup, so it is persisted here at once. The log level only
            // follows it on the next Load.
            RegistryUtil.WritePreference(@"Startup", mode.ToString(), false);
        }

        /**
         * Defines the feature mask.
         */
        public int FeatureMask { get; private set; }

        /**
         * Defines the task pane's width in pixels for the document type "Document".
         */
        public int WordTaskPaneWidth { get; set; }

        /**
         * Defines the task pane's width in pixels for the document type "Note Book".
         */
        public int OneNoteTaskPaneWidth { get; set; }

        /**
         * Defines the task pane's width in pixels for the document type "Mail & Appointment".
         */
        public int OutlookExplorerTaskPaneWidth { get; set; }

        /**
         * Defines the task pane's width in pixels for the document type "Mail & Appointment".
         */
        public int OutlookMailReadTaskPaneWidth { get; set; }

        /**
         * Defines the task pane's width in pixels for the document type "Mail & Appointment".
         */
        public int OutlookMailComposeTaskPaneWidth { get; set; }
        /**
         * Defines the task pane's width in pixels for the document type "Mail & Appointment".
         */

        public int OutlookAppointmentTaskPaneWidth { get; set; }

        /**
        * Defines the task pane's startup visibility for the document type "Mail & Appointment".
        */
        public bool OutlookExplorerTaskPaneVisible { get; set; }

        /**
         * Defines the task pane's startup visibility for the document type "Mail & Appointment".
         */
        public bool OutlookMailReadTaskPaneVisible { get; set; }

        /**
         * Defines the task pane's startup visibility for the document type "Mail & Appointment".
         */
        public bool OutlookMailComposeTaskPaneVisible { get; set; }
        /**
         * Defines the task pane's startup visibility for the document type "Mail & Appointment".
         */

        public bool OutlookAppointmentTaskPaneVisible { get; set; }
        /**
         * Defines whether the signature of an outgoing email will be preserved.
         * 
         * @since 1.1.10
         */
        public bool OutlookMailComposePreserveSignature { get; private set; }

        /**
         * Defines whether script errors of all browser controls are suppressed.
         * 
         * @since 1.1.11
         */
        public bool BrowserScriptErrorsSuppressed { get; private set; }

        /**
         * Defines whether WebView2 is enabled. 
         * WebView2 must first be installed manually by the user.
         * 
         * @since 1.1.20
         */
        public bool WebView2Enabled { get; private set; }

        /**
         * The instance.
         */
        public static Preferences Instance { get; private set; }

        /**
         * Creates a new preferences object.
         * 
         * @since 1.1.0 
         */
        public Preferences() {
        }

        /**
         * The preferences are loaded statically.
         */
        static Preferences() {
            // Instance must exist before Load runs, because Load writes every value into it. The
            // static constructor runs once, before the first use of the class, so callers always
            // see loaded values.
            Instance = new Preferences();
            Load();
        }

        /**
         * Clears the preferences and stores the cleared values.
         * 
         * @since 1.1.4
         */
        public static void Clear() {
            // The new instance holds type defaults (widths 0, panels hidden), not the Load
            // defaults such as 500 or 65535. Store writes only the panel values, so those become 0
            // and false in the registry, while Startup and the other values keep what is stored
            // there.
            Instance = new Preferences();
            Store();
        }

        /**
         * Loads from the current user registry hive.
         * 
         * @since 1.1.0
         */
        public static void Load() {
            SafeAction.Run(delegate () {
                StartupMode mode = StartupMode.Default;
                // Parsing ignores case, so "trace" and "Trace" both match.
                Enum.TryParse(RegistryUtil.ReadPreference<string>("Startup", null), true, out mode);
                Instance.Startup = mode;

                // In design mode the log level is left untouched whatever the startup mode.
                if (!Log.DesignMode) {
                    switch (Instance.Startup) {
                        case StartupMode.Trace: {
                                Log.Level = LogLevel.TRACE;
                                break;
                            }
                        case StartupMode.Debug: {
                                Log.Level = LogLevel.DEBUG;
                                break;
                            }
                        case StartupMode.Info: {
                                Log.Level = LogLevel.INFO;
                                break;
                            }
                        // StartupMode.Default and any mode without its own case log at WARNING.
                        default: {
                                Log.Level = LogLevel.WARNING;
                                break;
                            }
                    }
                }
                Log.Info("Log level set as: " + Log.Level);

                // 65535 is 0xFFFF, so with no stored value every one of the low 16 bits is set.
                Instance.FeatureMask = RegistryUtil.ReadPreference("FeatureMask", 65535);

                // Without a stored value each panel opens 500 pixels wide.
                Instance.WordTaskPaneWidth = RegistryUtil.ReadPreference("WordTaskPaneWidth", 500);
                Instance.OneNoteTaskPaneWidth = RegistryUtil.ReadPreference("OneNoteTaskPaneWidth", 500);
                Instance.OutlookExplorerTaskPaneWidth = RegistryUtil.ReadPreference("OutlookExplorerTaskPaneWidth", 500);
                Instance.OutlookMailReadTaskPaneWidth = RegistryUtil.ReadPreference("OutlookMailReadTaskPaneWidth", 500);
                Instance.OutlookMailComposeTaskPaneWidth = RegistryUtil.ReadPreference("OutlookMailComposeTaskPaneWidth", 500);
                Instance.OutlookAppointmentTaskPaneWidth = RegistryUtil.ReadPreference("OutlookAppointmentTaskPaneWidth", 500);

                // Without a stored value each panel starts hidden.
                Instance.OutlookExplorerTaskPaneVisible = RegistryUtil.ReadPreference("OutlookExplorerTaskPaneVisible", false);
                Instance.OutlookMailReadTaskPaneVisible = RegistryUtil.ReadPreference("OutlookMailReadTaskPaneVisible", false);
                Instance.OutlookMailComposeTaskPaneVisible = RegistryUtil.ReadPreference("OutlookMailComposeTaskPaneVisible", false);
                Instance.OutlookAppointmentTaskPaneVisible = RegistryUtil.ReadPreference("OutlookAppointmentTaskPaneVisible", false);

                // This value and the two below have private setters and are never written by
                // Store, so they only change through the registry and a new Load.
                Instance.OutlookMailComposePreserveSignature = RegistryUtil.ReadPreference("OutlookMailComposePreserveSignature", false);

                Instance.BrowserScriptErrorsSuppressed = RegistryUtil.ReadPreference("BrowserScriptErrorsSuppressed", false);

                Instance.WebView2Enabled = RegistryUtil.ReadPreference("WebView2Enabled", false);
            });
        }

        /**
         * Stores the preferences to current user registry hive.
         * 
         * @since 1.1.0
         */
        public static void Store() {
            SafeAction.Run(delegate () {
                // Only panel widths and visibility are persisted here. Startup is saved by
                // SetStartup, and the feature mask, signature, script error and browser values are
                // never written by this class.
                RegistryUtil.WritePreference("WordTaskPaneWidth", Instance.WordTaskPaneWidth, true);
                RegistryUtil.WritePreference("OneNoteTaskPaneWidth", Instance.OneNoteTaskPaneWidth, true);
                RegistryUtil.WritePreference("OutlookExplorerTaskPaneWidth", Instance.OutlookExplorerTaskPaneWidth, true);
                RegistryUtil.WritePreference("OutlookMailReadTaskPaneWidth", Instance.OutlookMailReadTaskPaneWidth, true);
                RegistryUtil.WritePreference("OutlookMailComposeTaskPaneWidth", Instance.OutlookMailComposeTaskPaneWidth, true);
                RegistryUtil.WritePreference("OutlookAppointmentTaskPaneWidth", Instance.OutlookAppointmentTaskPaneWidth, true);

                RegistryUtil.WritePreference("OutlookExplorerTaskPaneVisible", Instance.OutlookExplorerTaskPaneVisible, true);
                RegistryUtil.WritePreference("OutlookMailReadTaskPaneVisible", Instance.OutlookMailReadTaskPaneVisible, true);
                RegistryUtil.WritePreference("OutlookMailComposeTaskPaneVisible", Instance.OutlookMailComposeTaskPaneVisible, true);
                RegistryUtil.WritePreference("OutlookAppointmentTaskPaneVisible", Instance.OutlookAppointmentTaskPaneVisible, true);
            });
        }
    }
}
