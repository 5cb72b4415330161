/*
 * Wraps a device file handle number and converts implicitly to and from uint; Null is handle 0,
 * the same as default.
 */
namespace FCU_Updater.Classes.Files
{
    public struct FCU18FileHandler
    {
        uint _handler;

        public static implicit operator FCU18FileHandler(uint value) =>
            new FCU18FileHandler() { _handler = value };
        public static implicit operator uint(FCU18FileHandler value) =>
            value._handler;
        public static readonly FCU18FileHandler Null = new FCU18FileHandler() { _handler = 0 };   
    }
}
