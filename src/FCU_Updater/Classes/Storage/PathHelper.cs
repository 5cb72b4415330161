using System;

namespace FCU_Updater.Classes.Storage
{
    public static class PathHelper
    {
        /// <summary>
        /// The program's folder.
        /// </summary>
        public static string AppPath => AppDomain.CurrentDomain.BaseDirectory;
    }
}
