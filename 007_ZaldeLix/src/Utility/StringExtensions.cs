using System;
using System.Text;

namespace ZaldeLix.Utility {
  /// <summary>
  /// Converts identifiers between case styles. All of them go through ToFormat, which finds the
  /// word starts.
  /// </summary>
  public static class StringExtensions {
    public static string ToPascalCase(this string value) {
      // For example, "hello world" becomes "HelloWorld".
      return value.ToFormat(true, ToUpper, ToLower);
    }

    public static string ToCamelCase(this string value) {
      // The first word is not a split, so "Hello world" becomes "helloWorld".
      return value.ToFormat(false, ToUpper, ToLower);
    }

    public static string ToSeparatedUpper(this string value, string separator = "_") {
      // For example, "fooBar" becomes "FOO_BAR". The first letter gets no separator because it is
      // not a split.
      return value.ToFormat(false, GetPrefixToUpper(separator), ToUpper);
    }

    public static string ToSeparatedLower(this string value, string separator = "-") {
      return value.ToFormat(false, GetPrefixToLower(separator), ToLower);
    }

    public static string ToSeparated(this string value, string separator = " ") {
      // For example, "fooBar" becomes "foo Bar". Case is left as it is.
      return value.ToFormat(false, GetPrefixer(separator), Identity);
    }

    /// <summary>
    /// Returns a function that adds the prefix followed by the upper character.
    /// </summary>
    private static Func<char, string> GetPrefixToUpper(string prefix) {
      return c => string.Concat(prefix, char.ToUpper(c).ToString());
    }

    /// <summary>
    /// Returns a function that adds the prefix folowed by the lower character.
    /// </summary>
    private static Func<char, string> GetPrefixToLower(string prefix) {
      return c => string.Concat(prefix, char.ToLower(c).ToString());
    }

    /// <summary>
    /// Returns a function that adds the prefix followed by the unchanged character.
    /// </summary>
    private static Func<char, string> GetPrefixer(string prefix) {
      return c => string.Concat(prefix, c.ToString());
    }

    private static string ToUpper(char c) {
      return char.ToUpper(c).ToString();
    }

    private static string ToLower(char c) {
      return char.ToLower(c).ToString();
    }

    private static string Identity(char c) {
      return c.ToString();
    }

    /// <summary>
    /// Splits the string by converting the start character to a split character. 
    /// If isFirstSplitLetter is true, the first character will always be a split character.
    /// Numbers are never split characters.
    /// </summary>
    private static string ToFormat(
        this string value,
        bool isFirstSplitLetter,
        Func<char, string> toSplitLetter,
        Func<char, string> toNonSplitLetter
      ) {
      // Null passes through unchanged.
      if (value == null) {
        return value;
      }

      var result = new StringBuilder(value.Length);
      // Forces the next letter to be treated as a word start.
      var toUpperNext = isFirstSplitLetter;
      var previousWasUpper = false;
      var wasLetter = false;

      for (int i = 0; i < value.Length; i++) {
        char c = value[i];
        var isLetter = char.IsLetter(c);

        // Characters that are neither letters nor digits are dropped. A digit is kept but never
        // starts a word.
        if (!isLetter) {
          if (char.IsDigit(c)) {
            result.Append(toNonSplitLetter(c));
          }

          // After a letter, a non-letter such as a space or digit makes the next letter a word
          // start. So "a1b" gives "a1B" in Pascal case.
          toUpperNext |= wasLetter;
          continue;
        }

        var isUpper = char.IsUpper(c);

        // A lower-to-upper change starts a word. An upper after an upper does not, so "HTTPServer"
        // stays one word.
        if (toUpperNext || (wasLetter && !previousWasUpper && isUpper)) {
          result.Append(toSplitLetter(c));
          toUpperNext = false;
        } else {
          result.Append(toNonSplitLetter(c));
        }

        previousWasUpper = isUpper;
        wasLetter = true;
      }

      return result.ToString();
    }

    /// <summary>
    /// Returns the value or an empty string, if the value was null.
    /// </summary>
    public static string Safe(this string value) {
      return value.Safe(string.Empty);
    }

    /// <summary>
    /// Returns the value or the specified fallback, if the value was null.
    /// </summary>
    public static string Safe(this string value, string fallback) {
      return value ?? fallback;
    }

    /// <summary>
    /// Returns true if the string is null or length 0.
    /// </summary>
    public static bool IsNullOrEmpty(this string value) {
      return string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Null, empty, or only whitespace characters all count as true.
    /// </summary>
    public static bool IsNullOrWhiteSpace(this string value) {
      if (value == null) {
        return true;
      }

      for (int i = 0; i < value.Length; ++i) {
        if (!char.IsWhiteSpace(value[i])) {
          return false;
        }
      }

      return true;
    }

    public static bool ContainsNoCase(this string value, string subString) {
      if (value == null) {
        return false;
      }

      // Compares using the invariant culture, ignoring case. Null value gives false.
      return value.IndexOf(subString, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    /// <summary>
    /// Returns a string with the first alphabetic character capitalized.
    /// </summary>
    public static string Capitalize(string value) {
      if (value == null) {
        return value;
      }

      for (int i = 0; i < value.Length; ++i) {
        if (char.IsLetter(value[i])) {
          if (char.IsUpper(value[i])) {
            break;
          }

          var result = new StringBuilder(value);
          result[i] = char.ToUpper(result[i]);
          value = result.ToString();
          break;
        }
      }

      return value;
    }
  }
}
