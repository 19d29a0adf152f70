namespace ZaldeLix.PlayScript
{
    using System;

    public abstract class PlayScriptParameterList : IEquatable<PlayScriptParameterList>
    {
        public abstract int Count { get; }

        public static int GetParameterCount(PlayScriptParameterList list)
        {
            return list == null ? 0 : list.Count;
        }

        public abstract PlayScriptValueType GetType(int index);

        /// <summary>
        /// The assignee holds the declared types and the assigner holds the argument types. Each
        /// position that differs but can be converted adds 1. For example, declared (A, B) with
        /// arguments (A, C), where C converts to B, gives 1.
        /// </summary>
        public static int? GetDistance(PlayScriptParameterList assignee, PlayScriptParameterList assigner)
        {
            int distance = 0;
            int count = GetParameterCount(assignee);

            // Counts must match exactly, so optional and params parameters are not supported.
            if (count != GetParameterCount(assigner))
            {
                return null;
            }

            for (int i = 0; i < count; i++)
            {
                var source = assignee.GetType(i);
                var target = assigner.GetType(i);

                if (assignee.GetType(i) != assigner.GetType(i))
                {
                    if (PlayScriptValueTypeUtility.IsAssignableFrom(source, target))
                    {
                        distance++;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return distance;
        }

        public bool Equals(PlayScriptParameterList other)
        {
            return PlayScriptParameterList.Equals(this, other);
        }

        public static bool Equals(PlayScriptParameterList a, PlayScriptParameterList b)
        {
            // Covers both lists being null or the same instance. A null and an empty list also
            // compare equal through the count check.
            if (a == b)
            {
                return true;
            }

            if (GetParameterCount(a) != GetParameterCount(b))
            {
                return false;
            }

            for (int i = 0; i < GetParameterCount(a); i++)
            {
                if (a.GetType(i) != b.GetType(i))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PlayScriptParameterList);
        }

        public override int GetHashCode()
        {
            var hashCode = 290545926;

            for (int i = 0; i < Count; i++)
            {
                hashCode = hashCode * -1521134295 + GetType(i).GetHashCode();
            }

            return hashCode;
        }
    }

    public class PlayScriptParameterTypeList : PlayScriptParameterList
    {
        private PlayScriptValueType[] ParameterTypes { get; set; }

        public PlayScriptValueType this[int index]
        {
            get
            {
                return ParameterTypes[index];
            }
            set
            {
                ParameterTypes[index] = value;
            }
        }

        public override int Count
        {
            get
            {
                return ParameterTypes == null ? 0 : ParameterTypes.Length;
            }
        }

        /// <summary>
        /// The slots start out default and must be filled through the indexer.
        /// </summary>
        public PlayScriptParameterTypeList(int count) : this(new PlayScriptValueType[count])
        {
        }

        public PlayScriptParameterTypeList(params PlayScriptValueType[] parameterTypes)
        {
            ParameterTypes = parameterTypes;
        }

        public override PlayScriptValueType GetType(int index)
        {
            return ParameterTypes[index];
        }
    }

    public class PlayScriptParameterValueList : PlayScriptParameterList
    {
        public PlayScriptValue[] ParameterValues { get; set; }

        public PlayScriptValue this[int index]
        {
            get
            {
                return ParameterValues[index];
            }
            set
            {
                ParameterValues[index] = value;
            }
        }

        public override int Count
        {
            get
            {
                return ParameterValues == null ? 0 : ParameterValues.Length;
            }
        }

        /// <summary>
        /// An empty list with a null array; Count still reports 0.
        /// </summary>
        public PlayScriptParameterValueList() : this((PlayScriptValue[])null)
        {
        }

        public PlayScriptParameterValueList(int count) : this(new PlayScriptValue[count])
        {
        }

        public PlayScriptParameterValueList(params PlayScriptValue[] parameterValues)
        {
            ParameterValues = parameterValues;
        }

        public override PlayScriptValueType GetType(int index)
        {
            // Uses the runtime type of each value, so every slot must hold a value before
            // matching.
            return ParameterValues[index].Type;
        }
    }
}
