/*
 * Shared error reporting and file logging. An int type code indexes into getLogEntryType to label
 * each entry. showAndWriteGenericError first shows a message box and then appends the same
 * details, with a level tag and stack trace, to the log. writeToLog reports its own failures in a
 * message box instead of throwing.
 */
using System;
using System.Windows;
using System.IO;
using System.Reflection;

namespace SendToDigipoort.Classes
{
    internal static class GeneralFunctions
    {
        public enum bpiTreeViewCreator
        {
            bpiDigipoort = 3
        }
        public static string[] getLogEntryType
        {
            // A new array is built on each read. The first three labels are padded to 16
            // characters so log columns line up. Type codes must be 0 to 3, or indexing throws.
            get { return new string[] { "Authentication  ", "GenerateDocument", "SendToDigipoort ", "DataMigrationToNewSchema" }; }
        }
        public static string getTimeString
        {
            // In a .NET custom format, '/' is replaced by the current culture's date separator.
            get { return string.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now); }
        }
        public static void showAndWriteGenericError(string strLogPath, int intLogEntryType, string strMessage, string strType, string strStackTrace, int intLevel)
        {
            showErrorMessageBox(getLogEntryType[intLogEntryType].Trim() + " - " + strMessage, "Fatal Error L" + intLevel + " - " + strType, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            writeToLog(strLogPath, intLogEntryType, "L" + intLevel + " " + strMessage + ". " + strType + ". " + strStackTrace, false);
        }
        public static void showErrorMessageBox(string strMessage, string strTitle, MessageBoxButton msbB, MessageBoxImage msbI)
        {
            // PadRight widens short messages. The title gets the executing assembly's version
            // appended.
            MessageBox.Show(strMessage.PadRight(50), strTitle + "  [" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "]", msbB, msbI);
        }
        public static void writeToLog(string strLogPath, int intLogEntryType, string strLogEntry, bool bStartUp = false)
        {
            try
            {
                StreamWriter sr;
                // With bStartUp true the log file is recreated. Otherwise the entry is appended.
                if (bStartUp) sr = new StreamWriter(strLogPath);
                else sr = new StreamWriter(strLogPath, true);
                sr.WriteLine(getTimeString + " - " + getLogEntryType[intLogEntryType] + " - " + strLogEntry);
                sr.Close();
            }
            catch (Exception ex)
            {
                // Failures are shown to the user and swallowed, so logging never throws to the
                // caller.
                showErrorMessageBox("Couldn't write to log; check permissions - " + ex.Message, "EventLog Error - " + ex.GetType().ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
