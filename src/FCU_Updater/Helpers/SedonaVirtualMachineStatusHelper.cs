namespace FCU_Updater.Helpers
{
    public static class SedonaVirtualMachineStatusHelper
    {
        /// <summary>
        /// The Sedona VM status read from register 99. Only the state before anything was read
        /// has a name; other register values stay numbers.
        /// </summary>
        public enum SvmStatus
        {
            EMPTY_STRING = -1,
        }
    }
}
