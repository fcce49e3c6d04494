/*
 * Reads add-in settings once, in the static constructor, and exposes them as read-only static
 * properties: the executing assembly's version, whether the process command line carries either of
 * two switches, and a feature bit mask taken from preferences, where each feature property tests a
 * single bit.
 */
using System;
using System.Reflection;
namespace AbstractNorlaniaAddIn
{
    public static class AddInUtil
    {
        private static readonly string version;

        private static readonly bool embeddedByFirstSwitch;

        private static readonly bool embeddedBySecondSwitch;

        private static readonly int featureMask;

        /// <summary>
        /// Runs once, before the first use of any member, so later changes to the preferences or
        /// the command line are not seen. The version becomes the text of the assembly version,
        /// such as 1.0.0.0.
        /// </summary>
        static AddInUtil()
        {
            version = string.Concat(Assembly.GetExecutingAssembly().GetName().Version);
            embeddedByFirstSwitch = HasSwitch("");
            embeddedBySecondSwitch = HasSwitch("");
            // Bits used: 1 ribbons, 2 the Word add-in's document-variable handlers, 4 observers, 8
            // VSTO observers, 0x10 store preferences, 0x20 delete temp files. Example: a mask of
            // 0x25 enables ribbons, observers and temp-file deletion.
            featureMask = Preferences.Instance.FeatureMask;
        }

        /// <summary>
        /// An empty switch names nothing, so it matches no command line.
        /// </summary>
        private static bool HasSwitch(string commandLineSwitch)
        {
            // Lowercases the whole command line and matches by substring, so a switch matches only
            // when it is written in lowercase, and it also matches inside longer arguments.
            return commandLineSwitch.Length > 0 && Environment.CommandLine.ToLowerInvariant().Contains(commandLineSwitch);
        }

        public static string Version
        {
            get
            {
                return version;
            }
        }

        public static bool Embedded
        {
            get
            {
                return embeddedByFirstSwitch || embeddedBySecondSwitch;
            }
        }

        /// <summary>
        /// Example: with a mask of 3, this property and FeatureDebugDocVar are true and every other
        /// feature property is false.
        /// </summary>
        public static bool FeatureRibbons
        {
            get
            {
                return ((featureMask & 1) != 0);
            }
        }

        public static bool FeatureDebugDocVar
        {
            get
            {
                return ((featureMask & 2) != 0);
            }
        }

        public static bool FeatureObservers
        {
            get
            {
                return ((featureMask & 4) != 0);
            }
        }

        public static bool FeatureVstoObservers
        {
            get
            {
                return ((featureMask & 8) != 0);
            }
        }

        public static bool FeatureStorePreferences
        {
            get
            {
                return ((featureMask & 0x10) != 0);
            }
        }

        public static bool FeatureDeleteTempFiles
        {
            get
            {
                return ((featureMask & 0x20) != 0);
            }
        }
    }
}
