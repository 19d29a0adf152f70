/*
 * Parses values out of the process command line by locating a named flag and reading the element
 * right after it. The argument array is fetched once through the lazy Arguments property and
 * cached for every later lookup. TryGetValueAfterArgument finds the flag's index, takes the next
 * element and converts it by the requested type's TypeCode. Every failure path returns false with
 * a default result instead of throwing.
 */
using System;
using UnityEngine;

using ZaldeLix.Reflection;

namespace ZaldeLix.Utility
{
    public static class CommandLineArgumentUtility
    {
        /// <summary>
        /// Cache shared by all lookups; it stays null until Arguments is first read and is never
        /// refreshed afterwards.
        /// </summary>
        private static string[] arguments;

        public static string[] Arguments
        {
            get
            {
                if (arguments == null)
                {
                    try
                    {
                        arguments = Environment.GetCommandLineArgs();

                        // An empty array replaces null so callers can read Length and index
                        // without null checks.
                        if (arguments == null) { arguments = new string[0]; }
                    }
                    catch (Exception)
                    {
                        // If reading the command line throws, the warning is logged once and the
                        // empty cache then makes every lookup report not found.
                        Debug.LogWarning("Platform not supported for commandline arguments");

                        arguments = new string[0];
                    }
                }

                return arguments;
            }
        }

        public static bool ContainsArgument(string argument)
        {
            return TryGetArgumentIndex(argument, out int _);
        }

        /// <summary>
        /// Reads the element right after the flag. For example, with arguments game.exe, -Port,
        /// 7777 and T of int, the flag "-port" matches at index 1 and index 2 parses to 7777.
        /// </summary>
        public static bool TryGetValueAfterArgument<T>(string argument, out T result)
        {
            return TryGetValueAtIndexAfterArgument<T>(argument, 1, out result);
        }

        private static bool TryGetValueAtIndexAfterArgument<T>(string argument, int argumentsForward, out T result)
        {
            // The bounds check rejects a flag that is the last element, since index + 1 would
            // equal Length.
            if (TryGetArgumentIndex(argument, out int foundIndex) && ((foundIndex + argumentsForward) < Arguments.Length))
            {
                string foundValue = Arguments[foundIndex + argumentsForward];

                // An empty value counts as missing, even for string results.
                if (foundValue == null || foundValue == string.Empty)
                {
                    result = default;

                    return false;
                }

                // Dispatches on TypeCode, so only bool, char, int, long, float, double and string
                // are handled. Any other T skips every case and ends in the default-and-false
                // return.
                switch (Type.GetTypeCode(typeof(T)))
                {
                    case TypeCode.Boolean:
                    {
                        if (bool.TryParse(foundValue, out bool typedResult))
                        {
                            result = ReflectionUtility.SpecializeTypeUnsafe<bool, T>(typedResult);

                            return true;
                        }

                        // A failed parse breaks out to the shared failure return rather than
                        // trying other types.
                        break;
                    }

                    case TypeCode.Char:
                    {
                        if (char.TryParse(foundValue, out char typedResult))
                        {
                            result = ReflectionUtility.SpecializeTypeUnsafe<char, T>(typedResult);

                            return true;
                        }

                        break;
                    }

                    case TypeCode.Int32:
                    {
                        if (int.TryParse(foundValue, out int typedResult))
                        {
                            result = ReflectionUtility.SpecializeTypeUnsafe<int, T>(typedResult);

                            return true;
                        }

                        break;
                    }

                    case TypeCode.Int64:
                    {
                        if (long.TryParse(foundValue, out long typedResult))
                        {
                            result = ReflectionUtility.SpecializeTypeUnsafe<long, T>(typedResult);

                            return true;
                        }

                        break;
                    }

                    case TypeCode.Single:
                    {
                        if (float.TryParse(foundValue, out float typedResult))
                        {
                            result = ReflectionUtility.SpecializeTypeUnsafe<float, T>(typedResult);

                            return true;
                        }

                        break;
                    }

                    case TypeCode.Double:
                    {
                        if (double.TryParse(foundValue, out double typedResult))
                        {
                            result = ReflectionUtility.SpecializeTypeUnsafe<double, T>(typedResult);

                            return true;
                        }

                        break;
                    }

                    case TypeCode.String:
                    {
                        // The double cast through object is how C# converts a string to an open
                        // generic T already known to be string.
                        result = (T)(object)foundValue;

                        return true;
                    }
                }
            }

            result = default;

            return false;
        }

        private static bool TryGetArgumentIndex(string argument, out int index)
        {
            return ContainsArgument(Arguments, argument, out index);
        }

        private static bool ContainsArgument(string[] arguments, string argumentToFind, out int index)
        {
            // Stops at the first match, so a repeated flag only ever yields its first occurrence.
            for (int i = 0; i < arguments.Length; ++i) { if (IsArgument(argumentToFind, arguments[i])) { index = i; return true; } }

            index = -1;

            return false;
        }

        private static bool IsArgument(string argument, string validArgument)
        {
            // The ordinal ignore-case comparison makes "-PORT" and "-port" match, with no
            // culture-specific rules.
            return validArgument.Equals(argument, StringComparison.OrdinalIgnoreCase);
        }
    }
}
