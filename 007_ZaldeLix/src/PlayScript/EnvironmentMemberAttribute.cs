namespace ZaldeLix.PlayScript
{
    using System;

    /// <summary>
    /// Use on static fields, methods and properties to add them to Namespace
    /// </summary>
    public class EnvironmentMemberAttribute : Attribute
    {
        /// <summary>
        /// A slash-separated path whose last segment is the member name.
        /// </summary>
        public string Namespace { get; private set; }
        public string Description { get; private set; }

        public EnvironmentMemberAttribute(string @namespace, string description = "")
        {
            Namespace = @namespace;
            Description = description;
        }
    }
}
