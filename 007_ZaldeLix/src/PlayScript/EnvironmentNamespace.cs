/*
 * Builds a tree of named namespaces from static fields, methods and properties tagged with
 * EnvironmentMemberAttribute in loaded assemblies. The static constructor scans once through
 * Initialize. Attribute paths such as "Math/Sin" are split with Path helpers into a namespace path
 * and a member name. GetNamespace walks the tree by the same path rules, and
 * Environment.AddNamespace copies members from the result.
 */
namespace ZaldeLix.PlayScript
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    public class EnvironmentNamespace
    {
        /// <summary>
        /// Pairs a scanned member with the namespace path its attribute gave, until the root tree
        /// places it.
        /// </summary>
        private struct NamespacedMember
        {
            public IEnvironmentMember Member { get; private set; }
            public string Namespace { get; private set; }

            public NamespacedMember(IEnvironmentMember member, string @namespace)
            {
                Member = member;
                Namespace = @namespace;
            }
        }

        /// <summary>
        /// Root of the tree; it has an empty name and is replaced on each Initialize.
        /// </summary>
        private static EnvironmentNamespace ROOT_NAMESPACE;
        public Dictionary<string, EnvironmentNamespace> Subnamespaces;

        public string Name { get; private set; }
        public List<IEnvironmentMember> Members { get; set; }

        public EnvironmentNamespace(string name)
        {
            Name = name;
            Subnamespaces = new Dictionary<string, EnvironmentNamespace>();
            Members = new List<IEnvironmentMember>();
        }

        /// <summary>
        /// Runs the first scan before any static member of this class is used.
        /// </summary>
        static EnvironmentNamespace()
        {
            Initialize();
        }

        /// <summary>
        /// Rescans the assemblies loaded at the time of the call and builds a new tree, so members
        /// from assemblies loaded after the first scan appear only after calling this again.
        /// </summary>
        public static void Initialize()
        {
            ROOT_NAMESPACE = GetRootNamespace();
        }

        /// <summary>
        /// Looks a path up from the root; an empty or null path returns the root itself.
        /// </summary>
        public static EnvironmentNamespace GetNamespace(string @namespace)
        {
            return ROOT_NAMESPACE.GetNamespaceInternal(@namespace);
        }

        /// <summary>
        /// "A/B/C" splits into directory "A/B" and name "C"; the directory is resolved recursively,
        /// then "C" is taken from it. A segment with no child throws KeyNotFoundException from the
        /// dictionary indexer.
        /// </summary>
        private EnvironmentNamespace GetNamespaceInternal(string @namespace)
        {
            if (string.IsNullOrEmpty(@namespace))
            {
                return this;
            }

            var directory = Path.GetDirectoryName(@namespace);
            var filename = Path.GetFileName(@namespace);

            if (string.IsNullOrEmpty(directory))
            {
                return Subnamespaces[filename];
            }

            return GetNamespaceInternal(directory).GetNamespaceInternal(filename);
        }

        /// <summary>
        /// Same splitting as GetNamespaceInternal, but missing children are created and stored, so
        /// every path segment exists afterwards.
        /// </summary>
        private EnvironmentNamespace GetCreateNamespaceInternal(string @namespace)
        {
            if (string.IsNullOrEmpty(@namespace))
            {
                return this;
            }

            var directory = Path.GetDirectoryName(@namespace);
            var filename = Path.GetFileName(@namespace);

            if (string.IsNullOrEmpty(directory))
            {
                EnvironmentNamespace child;

                if (!Subnamespaces.TryGetValue(filename, out child))
                {
                    child = new EnvironmentNamespace(filename);
                    Subnamespaces.Add(filename, child);
                }

                return child;
            }

            return GetCreateNamespaceInternal(directory).GetCreateNamespaceInternal(filename);
        }

        private void Add(NamespacedMember namespacedMember)
        {
            Add(namespacedMember.Member, namespacedMember.Namespace);
        }

        private void Add(IEnvironmentMember member, string @namespace)
        {
            GetCreateNamespaceInternal(@namespace).Members.Add(member);
        }

        public static string List()
        {
            return ROOT_NAMESPACE.ListInternal();
        }

        /// <summary>
        /// Inserts every scanned member into a fresh root; members sharing a path land in one List,
        /// duplicates included.
        /// </summary>
        private static EnvironmentNamespace GetRootNamespace()
        {
            EnvironmentNamespace root = new EnvironmentNamespace(string.Empty);

            foreach (var member in GetMembers())
            {
                root.Add(member);
            }

            return root;
        }

        /// <summary>
        /// Prints one line per namespace with its member count, depth first. The root prints ": n
        /// Members", a child "Math" prints "Math: n Members", and its child "Trig" prints
        /// "Math/Trig: n Members".
        /// </summary>
        public string ListInternal(string prefix = "")
        {
            string combined = prefix + Name;
            StringBuilder sb = new StringBuilder(string.Format("{0}: {1} Members\r\n", combined, Members.Count));

            // The root's empty name adds no leading "/" to its children.
            string subprefix = string.IsNullOrEmpty(combined) ? string.Empty : combined + "/";

            foreach (var subnamespace in Subnamespaces.Values)
            {
                sb.Append(subnamespace.ListInternal(subprefix));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Skips types that cannot be loaded instead of failing the whole scan.
        /// </summary>
        private static IEnumerable<System.Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static IEnumerable<NamespacedMember> GetMembers()
        {
            var assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            var ownAssembly = typeof(EnvironmentMemberAttribute).Assembly;

            foreach (var assembly in assemblies)
            {
                // Only this assembly and those referencing it can tag members, so no other
                // assembly's attributes have to load.
                if (assembly != ownAssembly && !System.Array.Exists(assembly.GetReferencedAssemblies(), name => name.FullName == ownAssembly.FullName))
                {
                    continue;
                }

                // Types that fail to load are left out, so the other types of the assembly are
                // still scanned.
                foreach (var type in GetLoadableTypes(assembly))
                {
                    // Only static members, public or not, are scanned; instance members are never
                    // tagged into namespaces.
                    foreach (var memberInfo in type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod))
                    {
                        switch (memberInfo.MemberType)
                        {
                            case MemberTypes.Field:
                            case MemberTypes.Method:
                            case MemberTypes.Property:
                                var attribute = memberInfo.GetCustomAttribute<EnvironmentMemberAttribute>();

                                if (attribute != null)
                                {
                                    // "Math/Sin" gives the member name "Sin" and the namespace
                                    // "Math"; a path without a separator gives an empty namespace,
                                    // which places the member on the root.
                                    var name = Path.GetFileName(attribute.Namespace);
                                    var @namespace = Path.GetDirectoryName(attribute.Namespace);
                                    // The target is null because only static members reach this
                                    // point.
                                    yield return new NamespacedMember(EnvironmentMemberInfoMember.Create(name, string.Format("Namespace: {0}", @namespace), attribute.Description, memberInfo, null), @namespace);
                                }

                                break;
                        }
                    }
                }
            }
        }
    }
}
