// Stand-in for the "Csv" NuGet package (namespace Csv; not served here): a small CSV reader with only the members the game calls.
// Every row is returned, the first (header) row included, as Brivono.Launcher.Localizations reads it.
using System.Collections.Generic;
using System.Text;

namespace Csv
{
	public sealed class CsvOptions
	{
		// Joins the lines of a quoted value that spans lines.
		public string NewLine { get; set; } = "\r\n";
		public bool AllowNewLineInEnclosedFieldValues { get; set; }
		public char Separator { get; set; } = ',';
	}

	public interface ICsvLine
	{
		string[] Values { get; }
		int ColumnCount { get; }
	}

	public static class CsvReader
	{
		sealed class Line : ICsvLine
		{
			public string[] Values { get; set; }
			public int ColumnCount => Values.Length;
		}

		// Lines end at \r\n, \n or \r; a field in double quotes may hold the separator, "" for a quote and
		// (when allowed) line breaks. Empty lines are skipped.
		public static IEnumerable<ICsvLine> ReadFromText(string text, CsvOptions options = null)
		{
			options ??= new CsvOptions();
			var values = new List<string>();
			var field = new StringBuilder();
			bool quoted = false, any = false;
			for (int i = 0; i <= (text ??= "").Length; i++)
			{
				char c = i < text.Length ? text[i] : '\n';
				// An unclosed quote ends with the text.
				if (quoted && i < text.Length)
				{
					if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
					else if (c == '"') quoted = false;
					else if (c == '\r' || c == '\n')
					{
						if (!options.AllowNewLineInEnclosedFieldValues) throw new System.FormatException("Line break inside a quoted CSV value");
						if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
						field.Append(options.NewLine);
					}
					else field.Append(c);
					continue;
				}
				if (c == '"' && field.Length == 0) { quoted = any = true; continue; }
				if (c == options.Separator) { values.Add(field.ToString()); field.Clear(); any = true; continue; }
				if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
					if (any || field.Length > 0)
					{
						values.Add(field.ToString());
						yield return new Line { Values = values.ToArray() };
					}
					values.Clear(); field.Clear(); any = false;
					continue;
				}
				field.Append(c); any = true;
			}
		}
	}
}
