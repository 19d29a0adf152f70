namespace ZaldeLix.Versioning
{
    using System;
    using System.Text;

    using UnityEngine;

    using ZaldeLix.Persistence;
    using ZaldeLix.Utility;

    /// <summary>
    /// <para>
    /// Serializable data containing version information. 
    /// </para>
    /// <para>
    /// It is loaded from the resource at <see cref="VERSION_RESOURCE_PATH"/>.
    /// </para>
    /// </summary>
    public class Version : ScriptableObject, IEquatable<Version>
    {
        /// <summary>
        /// This is a path relative to a Resources folder, without an extension, as Resources.Load
        /// expects.
        /// </summary>
        public const string VERSION_RESOURCE_PATH = "Version/Version";

        public const string DEFAULT_PRODUCT_NAME = "Unknown Product";
        public const string DEFAULT_COMPANY_NAME = "Unknown Company";
        public const string DEFAULT_BUILD_TARGET = "Unknown Build Target";
        public const string DEFAULT_SCRIPTING_DEFINE_SYMBOLS = "Unknown Scripting Define Symbols";
        public const string DEFAULT_UNITY_VERSION_NAME = "Unknown Unity Version";
        public const string DEFAULT_VERSION_NAME = "Unknown Version";
        public const string DEFAULT_PERSISTENCE_VERSION_NAME = "Unknown Persistence Version";
        public const string DEFAULT_BUILD_TIME = "Unknown Build Time";
        public const string DEFAULT_BUILD_HOST = "Unknown Host";

        /// <summary>
        /// This is the default tolerance, in hours, for build times that Equals treats as the same
        /// build.
        /// </summary>
        const double MAX_WAIT_HOURS = 2;

        /// <summary>
        /// The cached asset. The == null check is Unity's overloaded one, so a destroyed asset is
        /// loaded again.
        /// </summary>
        static Version instance;

        [SerializeField]
        string productName;

        [SerializeField]
        string companyName;

        [SerializeField]
        string buildTarget;

        [SerializeField]
        string scriptingDefineSymbols;

        [SerializeField]
        string unityVersionName;

        [SerializeField]
        string versionName;

        [SerializeField]
        string persistenceVersionName;

        [SerializeField]
        RepositoryRevision primaryRevision;

        [SerializeField]
        RepositoryRevision[] packageRevisions;

        [SerializeField]
        UnityDateTime buildTime;

        [SerializeField]
        string buildHost;

        [SerializeField]
        Metadata metadata;

        /// <summary>
        /// Returns the statically loaded <see cref="Version"/> instance created 
        /// at build time. Not guaranteed to be valid if not running a 
        /// signed build.
        /// </summary>
        /// <returns>The statically loaded <see cref="Version"/> instance.</returns>
        public static Version GetVersion()
        {
            if (instance == null)
            {
                // This returns null when no asset exists at the path. Every static accessor below
                // checks for that.
                instance = Resources.Load<Version>(VERSION_RESOURCE_PATH);
            }

            return instance;
        }

        /// <summary>
        /// Returns the product name supplied during build time.
        /// If not found, will return <see cref="DEFAULT_PRODUCT_NAME"/>.
        /// </summary>
        public static string ProductName
        {
            get
            {
                var version = GetVersion();
                return version != null && !string.IsNullOrWhiteSpace(version.productName) 
                    ? version.productName 
                    : DEFAULT_PRODUCT_NAME;
            }
        }

        /// <summary>
        /// Returns the company name supplied during build time.
        /// If not found, will return <see cref="DEFAULT_COMPANY_NAME"/>.
        /// </summary>
        public static string CompanyName
        {
            get
            {
                var version = GetVersion();
                return version != null && !string.IsNullOrWhiteSpace(version.companyName) 
                    ? version.companyName 
                    : DEFAULT_COMPANY_NAME;
            }
        }

        /// <summary>
        /// Returns the build target supplied during build time.
        /// If not found, will return <see cref="DEFAULT_BUILD_TARGET"/>.
        /// </summary>
        public static string BuildTarget
        {
            get
            {
                var version = GetVersion();
                return version != null && !string.IsNullOrWhiteSpace(version.buildTarget) 
                    ? version.buildTarget 
                    : DEFAULT_BUILD_TARGET;
            }
        }

        /// <summary>
        /// Returns the scripting define symbols supplied during build time.
        /// If not found, will return <see cref="DEFAULT_SCRIPTING_DEFINE_SYMBOLS"/>.
        /// </summary>
        public static string ScriptingDefineSymbols
        {
            get
            {
                var version = GetVersion();
                // Unlike the other accessors, a blank value is returned as it is. The default
                // applies only when the asset is missing.
                return version != null
                    ? version.scriptingDefineSymbols
                    : DEFAULT_SCRIPTING_DEFINE_SYMBOLS;
            }
        }

        /// <summary>
        /// Returns the unity version name supplied during build time.
        /// If not found, will return <see cref="DEFAULT_UNITY_VERSION_NAME"/>.
        /// </summary>
        public static string UnityVersionName
        {
            get
            {
                var version = GetVersion();
                return version != null && !string.IsNullOrWhiteSpace(version.unityVersionName) 
                    ? version.unityVersionName 
                    : DEFAULT_UNITY_VERSION_NAME;
            }
        }

        /// <summary>
        /// Returns the version name supplied during build time.
        /// If not found, will return <see cref="DEFAULT_VERSION_NAME"/>.
        /// </summary>
        public static string VersionName
        {
            get 
            {
                var version = GetVersion();
                return version != null && !string.IsNullOrWhiteSpace(version.versionName) 
                    ? version.versionName 
                    : DEFAULT_VERSION_NAME;
            }
        }

        public static string PersistenceVersionName
        {
            get 
            {
                var version = GetVersion();
                return version != null && !string.IsNullOrWhiteSpace(version.persistenceVersionName) 
                    ? version.persistenceVersionName 
                    : DEFAULT_PERSISTENCE_VERSION_NAME;
            }
        }

        /// <summary>
        /// Returns the primary revision supplied during build time.
        /// If not found, will return <c>null</c>.
        /// </summary>
        public static RepositoryRevision RepositoryRevision
        {
            get
            {
                var version = GetVersion();
                return version != null ? version.primaryRevision : null;
            }
        }

        /// <summary>
        /// Returns the package revisions supplied during build time.
        /// If not found, will return <c>null</c>.
        /// </summary>
        public static RepositoryRevision[] PackageRevisions
        {
            get
            {
                var version = GetVersion();
                return version != null ? version.packageRevisions : null;
            }
        }

        /// <summary>
        /// Returns the revision of the primary repository supplied during build time.
        /// If not found, will return <see cref="RepositoryRevision.UNKNOWN_REVISION"/>.
        /// </summary>
        public static string Revision
        {
            get
            {
                var repositoryRevision = RepositoryRevision;
                // A null primary revision still gives the unknown placeholder, matching
                // DecoratedRevision's own fallback.
                return repositoryRevision != null ? repositoryRevision.DecoratedRevision : RepositoryRevision.UNKNOWN_REVISION;
            }
        }

        /// <summary>
        /// Returns the date and time on which this runtime instance was built.
        /// </summary>
        public static DateTime BuildTime
        {
            get
            {
                var version = GetVersion();
                // The explicit cast goes through UnityDateTime's implicit conversion, which yields
                // default for an unparsable string.
                return version != null ? (DateTime)version.buildTime : default;
            }
        }

        /// <summary>
        /// Returns the date and time on which this runtime instance was built in string form.
        /// </summary>
        public static string BuildTimeString
        {
            get
            {
                // default(DateTime) serves as the marker for "not set", so a genuine build time of
                // 0001-01-01 would print as unknown.
                return BuildTime != default ? BuildTime.ToString("s") : DEFAULT_BUILD_TIME;
            }
        }

        /// <summary>
        /// Returns the name of the host of the system that built this runtime instance.
        /// </summary>
        public static string BuildHost
        {
            get
            {
                var version = GetVersion();
                return version != null && !string.IsNullOrWhiteSpace(version.buildHost) 
                    ? version.buildHost
                    : DEFAULT_BUILD_HOST;
            }
        }

        public static MetadataBase Metadata
        {
            get
            {
                var version = GetVersion();
                // The check is on buildHost, not on metadata. When the host is blank, a fresh
                // Metadata is returned even if one was stored.
                return version != null && !string.IsNullOrWhiteSpace(version.buildHost) 
                    ? version.metadata
                    : new Metadata();
            }
        }

        /// <summary>
        /// This overwrites every field at once. It changes only this instance; a cached static
        /// instance is affected only if it is this object.
        /// </summary>
        public void SetVersion(
            string productName, 
            string companyName, 
            string buildTarget, 
            string scriptingDefineSymbols, 
            string unityVersionName, 
            string versionName, 
            string persistenceVersionName, 
            RepositoryRevision primaryRevision, 
            RepositoryRevision[] packageRevisions, 
            DateTime buildTime, 
            string buildHost, 
            Metadata metadata)
        {
            this.productName = productName;
            this.companyName = companyName;
            this.buildTarget = buildTarget;
            this.scriptingDefineSymbols = scriptingDefineSymbols;
            this.unityVersionName = unityVersionName;
            this.versionName = versionName;
            this.persistenceVersionName = persistenceVersionName;
            this.primaryRevision = primaryRevision;
            this.packageRevisions = packageRevisions;
            this.buildTime = buildTime;
            this.buildHost = buildHost;
            this.metadata = metadata;
        }

        /// <summary>
        /// Returns a string that provides details about this <see cref="Version"/> 
        /// asset and its contents.
        /// </summary>
        public string ToVersionString()
        {
            // Package revisions and Metadata come from the static accessors, meaning the loaded
            // asset, not this instance. primaryRevision must be non-null.
            return $"{productName}\n{companyName}\nPlatform: {buildTarget}\nBuild Host: {buildHost}\nUnity: {unityVersionName}\nVersion: {versionName}\nPersistence-Version: {persistenceVersionName}\nRevision: {primaryRevision.DecoratedRevision}\n{GetPrefixedPackageRevisions("  ")}{buildTime.ToString("s")}\nMetadata:{Metadata}";
        }

        public string GetPrefixedPackageRevisions(string prefix) 
        {
            var builder = new StringBuilder();

            if (PackageRevisions != null)
            {
                foreach (var repositoryRevision in PackageRevisions)
                {
                    if (repositoryRevision != null)
                    {
                        // Null entries in the array are skipped, not printed as placeholders.
                        builder.AppendFormat("{0}{1}\r\n", prefix, repositoryRevision.NamedDecoratedRevision);
                    }
                }
            }

            return builder.ToString();
        }

        public static bool Equals(Version a, Version b)
        {
            // The primary revisions are compared by reference, since RepositoryRevision does not
            // override equality. Both arguments must be non-null.
            return
                a.productName == b.productName &&
                a.buildTarget == b.buildTarget &&
                a.versionName == b.versionName &&
                a.primaryRevision == b.primaryRevision &&
                a.buildHost == b.buildHost &&
                DateTimesWithinLimit(a.buildTime, b.buildTime);
        }

        public static bool DateTimesWithinLimit(DateTime a, DateTime b, double limit = MAX_WAIT_HOURS)
        {
            // The result is symmetric because of Abs. For example, builds at 10:00 and 11:59 match
            // within 2 hours, but 10:00 and 12:00 do not.
            TimeSpan difference = b - a;
            return Math.Abs(difference.TotalHours) < limit;
        }

        public bool Equals(Version other)
        {
            return Equals(this, other);
        }
    }
}
