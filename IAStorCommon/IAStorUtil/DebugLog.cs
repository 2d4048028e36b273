using System;
using System.Globalization;
using System.IO;
using IAStorUtil.Preferences;

namespace IAStorUtil.DebugLogs
{
    public static class DebugLog
    {
        /// <summary>
        /// Appends a time-stamped line to DebugLog.txt in the user's preferences folder.
        /// </summary>
        public static void LogEvent(string message)
        {
            File.AppendAllText(Path.Combine(SystemPreferencesBuilder.PathToUserFile, "DebugLog.txt"),
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine);
        }
    }
}
