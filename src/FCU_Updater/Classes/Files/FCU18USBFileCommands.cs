/*
 * Command codes for FCU18 file operations, from directory creation to size query.
 */
namespace FCU_Updater.Classes.Files
{
    public enum FCU18USBFileCommands : byte
    {
        FCU18_MAKE_DIRECTORY = 100,
        FCU18_REMOVE_FILE = 101,
        FCU18_OPEN_FILE = 102,
        FCU18_READ_FILE = 103,
        FCU18_WRITE_FILE = 104,
        FCU18_CLOSE_FILE = 105,
        FCU18_FILE_SIZE = 110,
    }
}
