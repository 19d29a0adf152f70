using System;
using System.Text;

namespace ZaldeLix.Utility {
  /// <summary>
  /// Helpers for building indented, formatted text. Each indentation level adds INDENTATION once.
  /// </summary>
  public static class StringBuilderExtensions {
    /// <summary>
    /// Two spaces per level, so level 3 gives six spaces.
    /// </summary>
    public const string INDENTATION = "  ";

    /// <summary>
    /// Appends an indentation, then the value.
    /// </summary>
    public static void AppendIndented(this StringBuilder stringBuilder, int indentation, string value) {
      AppendIndentation(stringBuilder, indentation);
      stringBuilder.Append(value);
    }

    /// <summary>
    /// Appends an indentation, then the string formatted using String.Format.
    /// </summary>
    public static void AppendIndentedFormat(this StringBuilder stringBuilder, int indentation, string format, params object[] args) {
      AppendIndentation(stringBuilder, indentation);
      stringBuilder.AppendFormat(format, args);
    }

    /// <summary>
    /// Appends an indentation, then the string formatted using String.Format followed by a newline character.
    /// </summary>
    public static void AppendIndentedLine(this StringBuilder stringBuilder, int indentation, string format, params object[] args) {
      AppendIndentation(stringBuilder, indentation);
      // Calls this class's format-aware AppendLine, not the single-string overload of
      // StringBuilder.
      AppendLine(stringBuilder, format, args);
    }

    /// <summary>
    /// Appends the string formatted using String.Format followed by a newline character.
    /// </summary>
    public static void AppendLine(this StringBuilder stringBuilder, string format, params object[] args) {
      // The format string goes through string.Format, so literal braces in it must be doubled.
      stringBuilder.AppendLine(string.Format(format, args));
    }

    /// <summary>
    /// Appends '  ' for (indentation) times.
    /// </summary>
    public static void AppendIndentation(this StringBuilder stringBuilder, int indentation) {
      for (int i = 0; i < indentation; ++i) {
        stringBuilder.Append(INDENTATION);
      }
    }
  }
}
