/*
 * Holds process-wide add-in settings in static members that the host sets before use, with
 * preferences created on first read unless a value was set.
 */
using System;
using System.IO;
using Autodesk.DataManagement.Addin.Framework.Configuration;
using Autodesk.DataManagement.Addin.Workflow;

namespace Autodesk.DataManagement.Addin.Framework.Currency
{
    /// <summary>
    /// Options of the add-in, set by the host and the user.
    /// </summary>
    public static class SystemOptions
    {
        private static Preferences _preferences;

        /// <summary>
        /// User preferences, by default from the user's application-data folder.
        /// </summary>
        public static Preferences Preferences
        {
            get
            {
                // A null field, at start or after null was assigned, makes the next read build
                // preferences for <ApplicationData>/DataManagementAddin/Preferences.txt.
                if (_preferences == null)
                {
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    _preferences = new Preferences(Path.Combine(folder, "DataManagementAddin", "Preferences.txt"));
                }
                return _preferences;
            }
            set
            {
                _preferences = value;
            }
        }

        public static bool IsConsoleApp { get; set; }
        public static bool SupportReferenceEdit { get; set; }
        public static CheckInOptions CheckInOptions { get; private set; }

        public static void InitializeCheckInOptions()
        {
            // Each call replaces the options, so values set on the earlier object are no longer
            // returned.
            CheckInOptions = new CheckInOptions();
        }
    }
}
