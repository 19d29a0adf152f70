namespace ZaldeLix.PlayScript
{
    using System.Collections.Generic;
    using System.Reflection;

    public class Environment
    {
        /// <summary>
        /// Used by Add(identifier, ...), so it picks up private and instance members as well,
        /// unlike AddPublicMembers.
        /// </summary>
        public const BindingFlags VALID_BINDINGS = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;

        /// <summary>
        /// Overloads share one set per identifier; the set drops members equal by name, return type
        /// and parameter types.
        /// </summary>
        public Dictionary<string, HashSet<IEnvironmentMember>> IdentifierToGroup { get; private set; }

        public Environment()
        {
            IdentifierToGroup = new Dictionary<string, HashSet<IEnvironmentMember>>();
        }

        /// <summary>
        /// Use this to add get Common environment methods. 
        /// </summary>
        public void AddCommon()
        {
            // Throws KeyNotFoundException if no tagged member declared a "Math" namespace.
            AddNamespace("Math");
        }

        /// <summary>
        /// Adds the namespace and its subnamespaces to the environment.
        /// </summary>
        /// <returns>True if anything was added, otherwise false</returns>
        public bool AddNamespace(string @namespace)
        {
            return AddNamespace(EnvironmentNamespace.GetNamespace(@namespace));
        }

        private bool AddNamespace(EnvironmentNamespace environmentNamespace)
        {
            bool hasAdded = false;

            foreach (var member in environmentNamespace.Members)
            {
                Add(member);
                // Set even when Add changes nothing, since Add always returns true.
                hasAdded = true;
            }

            foreach (var subnamespace in environmentNamespace.Subnamespaces.Values)
            {
                // The result is true if this namespace or any nested namespace held a member.
                hasAdded |= AddNamespace(subnamespace);
            }

            return hasAdded;
        }

        /// <summary>
        /// Adds the static public members of the type to the Environment.
        /// </summary>
        /// <param name="type">the type to extract members from</param>
        /// <returns>True if anything was added, otherwise false</returns>
        public bool AddPublicMembers(System.Type type)
        {
            return AddMembers(type, null, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod);
        }

        /// <summary>
        /// Adds the public members of the object to the environment.
        /// </summary>
        /// <param name="obj">the object to extract members from</param>
        /// <returns>True if anything was added, otherwise false</returns>
        public bool AddPublicMembers(object obj)
        {
            // Throws NullReferenceException for a null object. Static members are included as
            // well, and members found by Create are bound to obj.
            return AddMembers(obj.GetType(), obj, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod);
        }

        private bool AddMembers(System.Type type, object target, BindingFlags bindingFlags)
        {
            // The origin text records whether the member came from a type or an object, for use in
            // listings.
            string origin = string.Format("Added {0} ({1})", target == null ? "type" : "object", type.Name);
            bool hasAdded = false;

            foreach (var memberInfo in type.GetMembers(bindingFlags))
            {
                if (IsValidEnvironmentMember(memberInfo))
                {
                    hasAdded |= Add(EnvironmentMemberInfoMember.Create(memberInfo.Name, origin, string.Empty, memberInfo, target));
                }
            }

            return hasAdded;
        }

        /// <summary>
        /// Only fields, methods and readable properties whose types PlayScript can carry are
        /// accepted. Events, constructors and nested types are rejected.
        /// </summary>
        private static bool IsValidEnvironmentMember(System.Reflection.MemberInfo memberInfo)
        {
            switch (memberInfo.MemberType)
            {
                case MemberTypes.Field:
                    return PlayScriptValueTypeUtility.IsAssignableFrom(((System.Reflection.FieldInfo)memberInfo).FieldType);
                case MemberTypes.Method:
                    var methodInfo = (System.Reflection.MethodInfo)memberInfo;

                    // Special-name methods such as property accessors and operators are skipped,
                    // because properties come in through their own case.
                    if (methodInfo.IsSpecialName || !PlayScriptValueTypeUtility.IsAssignableFrom(methodInfo.ReturnType))
                    {
                        return false;
                    }

                    foreach (var parameter in methodInfo.GetParameters())
                    {
                        // Parameters are checked in the other direction from return types: script
                        // values must be able to flow into them.
                        if (!PlayScriptValueTypeUtility.IsAssignableTo(parameter.ParameterType))
                        {
                            return false;
                        }
                    }

                    return true;
                case MemberTypes.Property:
                    var propertyInfo = (System.Reflection.PropertyInfo)memberInfo;

                    // A property with no public getter cannot be read by scripts, so it is left
                    // out.
                    if (propertyInfo.GetGetMethod() == null)
                    {
                        return false;
                    }

                    return PlayScriptValueTypeUtility.IsAssignableFrom(propertyInfo.PropertyType);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Used to add a custom object that may not be a PlayScript class/object
        /// </summary>
        /// <param name="identifier">a valid identifier</param>
        /// <param name="description">a description for things like intellisense</param>
        /// <param name="target">the object to extract members from</param>
        /// <param name="newName">overrides the name of the target</param>
        /// <returns>True if anything was added, otherwise false</returns>
        public bool Add(string identifier, string description, object target, string newName = null)
        {
            bool hasAddedMembers = false;
            var type = target.GetType();
            // All members are registered under one name, so they become overloads of that
            // identifier.
            var name = newName ?? identifier;

            foreach (var memberInfo in type.GetMembers(VALID_BINDINGS))
            {
                hasAddedMembers |= Add(name, description, memberInfo, target);
            }

            return hasAddedMembers;
        }

        /// <summary>
        /// Adds a specific member to the environment.
        /// </summary>
        /// <param name="identifier">a valid identifier</param>
        /// <param name="description">a description for things like intellisense</param>
        /// <param name="memberInfo">The memberinfo object to create a environment member from</param>
        /// <param name="target">The object that the member info should be invoked on.</param>
        public bool Add(string identifier, string description, MemberInfo memberInfo, object target = null)
        {
            return IsValidEnvironmentMember(memberInfo) 
             && Add(EnvironmentMemberInfoMember.Create(identifier, string.Format("Added member {0} ({1})", memberInfo.Name, memberInfo.DeclaringType.Name), description, memberInfo, target));
        }

        /// <summary>
        /// Adds a collection of environment members to the environment.
        /// </summary>
        /// <returns>True if anything was added, otherwise false</returns>
        public bool Add(IEnumerable<IEnvironmentMember> members)
        {
            bool hasAdded = false;

            foreach (var member in members)
            {
                hasAdded |= Add(member);
            }

            return hasAdded;
        }

        /// <summary>
        /// Adds a member to the environment.
        /// </summary>
        /// <param name="member">The member to be added.</param>
        /// <returns>Always returns True</returns>
        public bool Add(IEnvironmentMember member)
        {
            // Adding a member equal to one already in the group leaves the group unchanged, yet
            // this still reports true.
            GetCreateGroup(member.Name).Add(member);
            return true;
        }

        private HashSet<IEnvironmentMember> GetCreateGroup(string identifier)
        {
            var group = Getgroup(identifier);
            
            if (group == null)
            {
                group = new HashSet<IEnvironmentMember>();
                // A new identifier gets its group on first add; later adds with the same name go
                // into this set.
                IdentifierToGroup.Add(identifier, group);
            }

            return group;
        }

        private HashSet<IEnvironmentMember> Getgroup(string identifier)
        {
            HashSet<IEnvironmentMember> group;

            if (!IdentifierToGroup.TryGetValue(identifier, out group))
            {
                return null;
            }

            return group;
        }

        /// <summary>
        /// Invokes a environment member with the matching identifier and parameter types.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="parameters">Parameters to be used for finding a match.</param>
        /// <returns>The return value from the invoked member.</returns>
        public PlayScriptValue Invoke(string identifier, PlayScriptParameterValueList parameters)
        {
            var group = Getgroup(identifier);

            if (group == null)
            {
                throw new MissingIdentifierException(identifier, this);
            }

            // Resolution uses the runtime types of the argument values, and the chosen member is
            // then called with those same values.
            return GetMatch(identifier, group, parameters).Invoke(parameters);
        }

        /// <summary>
        /// Gets the return type based on identifier and parameters
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="parameters">Parameters to be used for finding a match.</param>
        /// <returns>The return type used by identifier and parameter types.</returns>
        public PlayScriptValueType GetType(string identifier, PlayScriptParameterList parameters)
        {
            var group = Getgroup(identifier);

            if (group == null)
            {
                throw new MissingIdentifierException(identifier, this);
            }

            return GetMatch(identifier, group, parameters).ReturnType;
        }

        /// <summary>
        /// Picks the member needing the fewest implicit conversions. Distance 0 means an exact
        /// match, and null means the member does not fit.
        /// </summary>
        private IEnvironmentMember GetMatch(string identifier, HashSet<IEnvironmentMember> group, PlayScriptParameterList parameters)
        {
            int bestDistance = int.MaxValue;
            IEnvironmentMember match = null;
            bool isAbiguous = false;

            foreach (var member in group)
            {
                var distance = member.GetDistance(parameters);

                if (distance != null)
                {
                    var value = distance.Value;

                    if (value != int.MaxValue)
                    {
                        // A tie is recorded only against the current best. A strictly better match
                        // found later clears it.
                        if (value == bestDistance)
                        {
                            isAbiguous = true;
                        }

                        if (value < bestDistance)
                        {
                            bestDistance = value;
                            match = member;
                            isAbiguous = false;
                        }
                    }
                }
            }

            // Nothing matched, either because every distance was null or because the group was
            // empty.
            if (bestDistance == int.MaxValue)
            {
                throw new MissingOverloadException(identifier, parameters, this);
            }

            if (isAbiguous)
            {
                throw new AmbiguityException(identifier, parameters, this);
            }

            return match;
        }
    }
}
