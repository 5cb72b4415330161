/*
 * Appends one line per message, prefixed with the local time, to FCU_Updater.log in the
 * PathHelper.AppPath folder, creating the file on first use.
 */
using FCU_Updater.Classes.Storage;
using System;
using System.IO;

namespace FCU_Updater.Classes
{
    public static class MessageLogger
    {
        public static void LogMessageFromApplication(string message)
        {
            File.AppendAllText(Path.Combine(PathHelper.AppPath, "FCU_Updater.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
