namespace FCU_Updater.Classes
{
    /// <summary>
    /// The project open in the main window.
    /// </summary>
    public class CurrentProject
    {
        private static readonly CurrentProject instance = new CurrentProject();

        public string ProjectFolder { get; set; }

        public static CurrentProject GetInstance()
        {
            return instance;
        }
    }
}
