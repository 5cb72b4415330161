/*
 * Flags, error codes and fixed paths used when opening, checking and naming files on FCU18
 * devices.
 */
namespace FCU_Updater.Classes.Files
{
    [System.Flags]
    public enum FCU18FileOpenFlag : ushort
    {
        None = 0,
        /// <summary>
        /// ReadOnly equals None (0) and adds no bit, while ReadWrite | CreateFileIfNotExist |
        /// TruncateFile is 0x602.
        /// </summary>
        ReadOnly = None,
        WriteOnly = 0x01,
        ReadWrite = 0x02,
        MoveToEnd = 0x08,

        CreateFileIfNotExist = 0x200,
        TruncateFile = 0x400,
        FailIfExist = 0x800,
    }

    public enum FCU18FileOperationErrors : sbyte
    {
        /// <summary>
        /// Zero means success and every failure code is negative.
        /// </summary>
        OK = 0,
        IO = -5,
        CORRUPT = -84,
        NOENT = -2,
        EXIST = -17,
        NOTDIR = -20,
        ISDIR = -21,
        NOTEMPTY = -39,
        BADF = -9,
        FBIG = -27,
        INVAL = -22,
        NOSPC = -28,
        NOMEM = -12,
        NOATTR = -61,
        NAMETOOLONG = -36,
    }

    public static class FileConstants
    {
        public const string APPLICATION_FILE_NAME = "app.sab";
        public const string FCU18_APPLICATION_FILE_NAME = "/" + APPLICATION_FILE_NAME;
        public const string FCU18_UPDATE_FILE_NAME = "/system/update/update.bin";
    }
}
