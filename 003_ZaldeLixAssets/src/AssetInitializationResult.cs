namespace ZaldeLix.Assets
{
    public struct AssetInitializationResult
    {
        /// <summary>
        /// Ignore is the default value, so a result made with default has this status.
        /// </summary>
        public enum AssetResultCode
        {
            Ignore,
            /// <summary>
            /// Initializer has failed.
            /// </summary>
            Failure,
            /// <summary>
            /// Initializer was a success
            /// </summary>
            Success,
            /// <summary>
            /// Initializer had nothing to do.
            /// </summary>
            Neutral,
            /// <summary>
            /// Initializer ran into an error.
            /// </summary>
            Error,
        }

        public IAssetInitializer initializer;
        public string message;
        public AssetResultCode status;

        public AssetInitializationResult(IAssetInitializer initializer, string message, AssetResultCode status)
        {
            this.initializer = initializer;
            this.message = message;
            this.status = status;
        }

        public AssetInitializationResult(
            IAssetInitializer initializer,
            AssetResultCode status)
        {
            // Clearing the whole struct first leaves message null when only a status is given.
            this = default;
            this.initializer = initializer;
            this.status = status;
        }
    }
}
