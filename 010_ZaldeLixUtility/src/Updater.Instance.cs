namespace ZaldeLix.Utility
{
    public sealed partial class Updater
    {
        /// <summary>
        /// The single Updater, created on first use by CreateInstance.
        /// </summary>
        private static Updater _instance;
    }
}
