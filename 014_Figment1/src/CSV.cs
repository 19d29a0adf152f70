using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Easily read and write data in CSV (Comma-separated values) format.
/// </summary>
public sealed class CSV : IEnumerable<CSV.Row>
{
	/// <summary>
	/// The length of all rows and the header need to be the same length.
	/// </summary>
	public class InvalidRowLengthException : Exception
	{
		public InvalidRowLengthException() : base("Row length is invalid.") { }
	}

	/// <summary>
	/// Rows may not be completely null, empty, or whitespace.
	/// </summary>
	public class InvalidRowException : Exception
	{
		public InvalidRowException() : base("Row is invalid") { }
	}

	/// <summary>
	/// Rows represent data as comma-separated values.
	/// </summary>
	public struct Row : IEnumerable<string>
	{
		/// <summary>
		/// The array is shared with the owning CSV, not copied. Later SetRow calls on that CSV show
		/// through an existing Row, and RemoveRow leaves it holding the removed data.
		/// </summary>
		private string[] row;

		/// <summary>
		/// Construct a row with an array of strings.
		/// </summary>
		/// <param name="row">This array is referenced, not copied.</param>
		public Row(string[] row)
		{
			this.row = row;
		}

		/// <summary>
		/// Length of the row.
		/// </summary>
		public int Length { get { return this.row.Length; } }

		/// <summary>
		/// Enumerable of all elements in the row.
		/// </summary>
		public IEnumerator<string> GetEnumerator()
		{
			foreach (string s in this.row)
			{
				yield return s;
			}
		}

		/// <summary>
		/// Enumerable of all elements in the row.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Get the element at an index.
		/// </summary>
		/// <param name="index">Index is not rangechecked for speed.</param>
		/// <returns>Value at the associated index.</returns>
		public string this[int index]
		{
			get { return this.row[index]; }
		}

		/// <summary>
		/// Make a copy of the row.
		/// </summary>
		/// <returns>Copy of the row.</returns>
		public string[] ToArray()
		{
			var array = new string[this.row.Length];
			Array.Copy(this.row, array, this.row.Length);
			return array;
		}

		/// <summary>
		/// Make text data to write into a file.
		/// </summary>
		/// <returns>A string of all elements of the row separated by commas.</returns>
		public override string ToString()
		{
			// Every field is wrapped in quotes, but quotes inside a field are not doubled. This
			// output differs from what Write produces.
			var builder = new StringBuilder();
			if (this.row.Length > 0)
			{
				builder.Append('"');
				builder.Append(this.row[0]);
				builder.Append('"');
			}
			for (int i = 1; i < this.row.Length; ++i)
			{
				builder.Append(',');
				builder.Append('"');
				builder.Append(this.row[i]);
				builder.Append('"');
			}
			return builder.ToString();
		}
	}

	// Fields used to store and access data.
	private string[] header;
	private List<string[]> rows;

	/// <summary>
	/// Construct a CSV object.
	/// </summary>
	/// <param name="header">This array does not need to be copied because it is copied in the 
	/// other constructor we are invoking with it.</param>
	public CSV(string[] header) :
		this(header, new string[0][])
	{
	}

	/// <summary>
	/// Construct a CSV object.
	/// </summary>
	/// <param name="header">Array will be copied.</param>
	/// <param name="rows">Rows to enumerate.</param>
	public CSV(string[] header, IEnumerable<string[]> rows)
	{
		if (header == null)
		{
			throw new ArgumentNullException("header");
		}

		if (rows == null)
		{
			throw new ArgumentNullException("rows");
		}

		// The header is copied so that later changes to the caller's array do not reach this
		// table.
		this.header = new string[header.Length];
		Array.Copy(header, this.header, this.header.Length);

		this.rows = new List<string[]>();
		foreach (string[] row in rows)
		{
			if (row == null)
			{
				throw new NullReferenceException("Row is null");
			}

			// Every stored row has exactly the header's length. Indexers and the writers depend on
			// this.
			if (row.Length != this.header.Length)
			{
				throw new InvalidRowLengthException();
			}

			// Each row is copied, so the caller keeps ownership of the arrays it passed in.
			var copy = new string[this.header.Length];
			Array.Copy(row, copy, this.header.Length);
			this.rows.Add(copy);
		}
	}

	/// <summary>
	/// Get the row at the index.
	/// </summary>
	/// <param name="index">Index is not rangechecked for speed.</param>
	/// <returns>Row at the associated index.</returns>
	public Row this[int index]
	{
		get { return new Row(this.rows[index]); }
	}

	/// <summary>
	/// Amount of rows excluding the header.
	/// </summary>
	public int Count { get { return this.rows.Count; } }

	/// <summary>
	/// Write a row to the end of the CSV.
	/// </summary>
	/// <param name="row">Array of fields in the row. The row is copied into the CSV object.</param>
	public void AddRow(string[] row)
	{
		// A null row throws NullReferenceException here, not ArgumentNullException as in the
		// constructor.
		if (this.header.Length != row.Length)
		{
			throw new InvalidRowLengthException();
		}
		var copy = new string[this.header.Length];
		Array.Copy(row, copy, copy.Length);
		this.rows.Add(copy);
	}

	/// <summary>
	/// Change the row at the index.
	/// </summary>
	/// <param name="index">Index is not rangechecked for speed.</param>
	/// <param name="row">Row to write at the index.</param>
	public void SetRow(int index, string[] row)
	{
		if (this.header.Length != row.Length)
		{
			throw new InvalidRowLengthException();
		}
		// The new values are copied into the existing array, so a Row previously handed out for
		// this index sees the change.
		var copy = this.rows[index];
		Array.Copy(row, copy, this.header.Length);
	}

	/// <summary>
	/// Change the header row.
	/// </summary>
	/// <param name="header">Row to change.</param>
	public void SetHeader(string[] header)
	{
		if (this.header.Length != header.Length)
		{
			throw new InvalidRowLengthException();
		}
		// The header is copied into the existing array, so a Row from the Header property reflects
		// the change.
		Array.Copy(header, this.header, this.header.Length);
	}

	/// <summary>
	/// Get the first row.
	/// </summary>
	public Row Header { get { return new Row(this.header); } }

	/// <summary>
	/// Remove the row at the index.
	/// </summary>
	/// <param name="index">Index is not rangechecked for speed.</param>
	public void RemoveRow(int index)
	{
		this.rows.RemoveAt(index);
	}

	/// <summary>
	/// Saved in quotes by default.
	/// </summary>
	public const char DEFAULT_TEXT_DELIMITER = '"';

	/// <summary>
	/// The comma separates fields.
	/// </summary>
	public const char DEFAULT_FIELD_DELIMITER = ',';

	/// <summary>
	/// The header in the CSV is the first row.
	/// </summary>
	private const bool DEFAULT_INCLUDE_HEADER = true;

	/// <summary>
	/// Fields and header text delimiters are only added when necessary.
	/// </summary>
	private const bool DEFAULT_FORCE_TEXT_DELIMITER = false;

	/// <summary>
	/// Read CSV data from an array.
	/// </summary>
	/// <param name="data">Array of CSV-formatted data.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(byte[] data)
	{
		return Read(data, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from an array.
	/// </summary>
	/// <param name="data">Array of CSV-formatted data.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(byte[] data, char textDelimiter)
	{
		return Read(data, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from an array.
	/// </summary>
	/// <param name="data">Array of CSV-formatted data.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(byte[] data, char textDelimiter, char fieldDelimiter)
	{
		// The stream is opened read-only over the caller's array and disposed after parsing.
		using (var input = new MemoryStream(data, false))
		{
			return Read(input, textDelimiter, fieldDelimiter);
		}
	}

	/// <summary>
	/// Read CSV data from an array, but apply a header you've made.
	/// </summary>
	/// <param name="data">Array of CSV-formatted data.</param>
	/// <param name="header">Header row to assume.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(byte[] data, string[] header)
	{
		return Read(data, header, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from an array, but apply a header you've made.
	/// </summary>
	/// <param name="data">Array of CSV-formatted data.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(byte[] data, string[] header, char textDelimiter)
	{
		return Read(data, header, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from an array, but apply a header you've made.
	/// </summary>
	/// <param name="data">Array of CSV-formatted data.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(byte[] data, string[] header, char textDelimiter, char fieldDelimiter)
	{
		using (var input = new MemoryStream(data, false))
		{
			return Read(input, header, textDelimiter, fieldDelimiter);
		}
	}

	/// <summary>
	/// Thrown when two delimiters are the same.
	/// </summary>
	public class EqualDelimitersException : System.Exception
	{
		public EqualDelimitersException() : base("Delimiters may not be the same.") { }
	}

	/// <summary>
	/// Read CSV data from a text string.
	/// </summary>
	/// <param name="source">CSV-formatted data.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(string source)
	{
		return Read(source, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a text string.
	/// </summary>
	/// <param name="source">CSV-formatted data.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(string source, char textDelimiter)
	{
		return Read(source, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a text string.
	/// </summary>
	/// <param name="source">CSV-formatted data.</param>
	/// <param name="textDelimiter">Character that wraps around text in a field that may have `fieldDelimiter` in it.</param>
	/// <param name="fieldDelimiter">Character that splits each field in a row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(string source, char textDelimiter, char fieldDelimiter)
	{
		using (var reader = new StringReader(source))
		{
			return Read(reader, textDelimiter, fieldDelimiter);
		}
	}

	/// <summary>
	/// Read CSV data from a text string, but use a header created by you.
	/// </summary>
	/// <param name="source">CSV-formatted data.</param>
	/// <param name="header">Header row to assume.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(string source, string[] header)
	{
		return Read(source, header, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a text string, but use a header created by you.
	/// </summary>
	/// <param name="source">CSV-formatted data.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(string source, string[] header, char textDelimiter)
	{
		return Read(source, header, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a text string, but use a header created by you.
	/// </summary>
	/// <param name="source">CSV-formatted data.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(string source, string[] header, char textDelimiter, char fieldDelimiter)
	{
		using (var reader = new StringReader(source))
		{
			return Read(reader, header, textDelimiter, fieldDelimiter);
		}
	}

	/// <summary>
	/// Read CSV data from a stream.
	/// </summary>
	/// <param name="stream">Stream to read from.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(Stream stream)
	{
		return Read(stream, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a stream.
	/// </summary>
	/// <param name="stream">Stream to read from.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(Stream stream, char textDelimiter)
	{
		return Read(stream, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a stream.
	/// </summary>
	/// <param name="stream">Stream to read from.</param>
	/// <param name="textDelimiter">Character that wraps around text in a field that may have `fieldDelimiter` in it.</param>
	/// <param name="fieldDelimiter">Character that splits each field in a row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(Stream stream, char textDelimiter, char fieldDelimiter)
	{
		// The StreamReader is not disposed, so the caller's stream stays open. It detects the
		// encoding and may buffer past the data it needs.
		return Read(new StreamReader(stream), textDelimiter, fieldDelimiter);
	}

	/// <summary>
	/// Read CSV data from a stream, but use a header created by you.
	/// </summary>
	/// <param name="stream">Stream to read from.</param>
	/// <param name="header">Header row to assume.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(Stream stream, string[] header)
	{
		return Read(stream, header, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a stream, but use a header created by you.
	/// </summary>
	/// <param name="stream">Stream to read from.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(Stream stream, string[] header, char textDelimiter)
	{
		return Read(stream, header, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a stream, but use a header created by you.
	/// </summary>
	/// <param name="stream">Stream to read from.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(Stream stream, string[] header, char textDelimiter, char fieldDelimiter)
	{
		return Read(new StreamReader(stream), header, textDelimiter, fieldDelimiter);
	}

	/// <summary>
	/// Read CSV data from a text reader.
	/// </summary>
	/// <param name="reader">Reader to read from.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(TextReader reader)
	{
		return Read(reader, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a text reader.
	/// </summary>
	/// <param name="reader">Reader to read from.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(TextReader reader, char textDelimiter)
	{
		return Read(reader, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Read CSV data from a text reader.
	/// </summary>
	/// <param name="reader">Reader to read from.</param>
	/// <param name="textDelimiter">Character that wraps around text in a field that may have `fieldDelimiter` in it.</param>
	/// <param name="fieldDelimiter">Character that splits each field in a row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(TextReader reader, char textDelimiter, char fieldDelimiter)
	{
		// A null first line means the input is empty; there is then no header to build the table
		// from, so reading fails instead of returning an empty table.
		string line = ReadLine(reader, textDelimiter);
		if (line == null)
		{
			throw new NullReferenceException("Row is null");
		}

		// The header is parsed with no expected size, so its field count sets the length every
		// later row must match.
		string[] header = ParseLine(line, textDelimiter, fieldDelimiter, 0);
		if (header == null)
		{
			throw new InvalidRowException();
		}

		return Read(reader, header, textDelimiter, fieldDelimiter);
	}

	private static string ReadLine(TextReader reader, char textDelimiter)
	{
		int count = 0;
		string line;
		if ((line = reader.ReadLine()) != null)
		{
			count = CharacterCount(line, textDelimiter);
		}

		// An even count of text delimiters means every quoted section on the line is closed, so
		// the line is a whole row. A null line also has a count of zero and is returned as null to
		// signal the end of input.
		if (count % 2 == 0)
		{
			return line;
		}
		else
		{
			// An odd count means a quoted field runs on past the line break, so following lines
			// are joined until the count is even again. For example, a line with one quote plus a
			// next line with one quote gives a count of two and ends the row.
			StringBuilder builder = new StringBuilder(line.Length * 2);
			// AppendLine keeps the line break inside the joined text, so a quoted field that spans
			// lines keeps its newline when parsed.
			builder.AppendLine(line);

			// If the input ends while a quote is still open, the loop stops and the partial row is
			// returned as it is.
			while (count % 2 != 0 && (line = reader.ReadLine()) != null)
			{
				builder.AppendLine(line);
				count += CharacterCount(line, textDelimiter);
			}

			// The line break after the last joined line ends the row; it is not part of a field.
			builder.Length -= Environment.NewLine.Length;
			return builder.ToString();
		}
	}

	/// <summary>
	/// This counts every delimiter character, including doubled escape pairs. A pair adds two, so
	/// it never changes whether the count is even.
	/// </summary>
	private static int CharacterCount(string line, char c)
	{
		int count = 0;
		for (int i = 0; i < line.Length; ++i)
		{
			if (line[i] == c)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Read CSV data from a text reader, but use a header created by you.
	/// </summary>
	/// <param name="reader">Reader to read from.</param>
	/// <param name="header">Header row to assume.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(TextReader reader, string[] header)
	{
		return Read(reader, header, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Create a CSV object from a text reader.
	/// </summary>
	/// <param name="reader">Reader to read from.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(TextReader reader, string[] header, char textDelimiter)
	{
		return Read(reader, header, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Create a CSV object from a text reader.
	/// </summary>
	/// <param name="reader">Reader to read from.</param>
	/// <param name="header">Header row to assume.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	/// <returns>CSV object based on data given.</returns>
	public static CSV Read(TextReader reader, string[] header, char textDelimiter, char fieldDelimiter)
	{
		// Equal delimiters would make a field boundary and a quote indistinguishable, so every
		// read path checks this before any parsing.
		if (textDelimiter == fieldDelimiter)
		{
			throw new EqualDelimitersException();
		}

		string line;
		// Every data row must have exactly as many fields as the header. Rows that differ are
		// dropped here instead of throwing, unlike the constructor and AddRow.
		int length = header.Length;
		int lineCount = 0;
		// A linked list is used because rows are only ever appended while reading. The CSV
		// constructor then copies them into its own list.
		LinkedList<string[]> rows = new LinkedList<string[]>();
		while ((line = ReadLine(reader, textDelimiter)) != null)
		{
			string[] fields = ParseLine(line, textDelimiter, fieldDelimiter, length);

			if (fields != null && fields.Length == length)
			{
				rows.AddLast(fields);
			}
			else
			{
				// The number logged is the zero-based index of the row read after any header line.
				// A row joined from several physical lines counts as one.
				LogWarning("Could not parse line {0}", lineCount);
			}

			// The counter advances for both kept and skipped rows, so warnings point at the row's
			// position in the input.
			lineCount++;
		}

		return new CSV(header, rows);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <returns>A string of CSV data.</returns>
	public string WriteString()
	{
		using (var writer = new StringWriter())
		{
			this.Write(writer);
			return writer.GetStringBuilder().ToString();
		}
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="stream">Stream to write to.</param>
	public void Write(Stream stream)
	{
		Write(stream, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="stream">Stream to write to.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	public void Write(Stream stream, char textDelimiter)
	{
		Write(stream, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="stream">Stream to write to.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	public void Write(Stream stream, char textDelimiter, char fieldDelimiter)
	{
		Write(stream, DEFAULT_INCLUDE_HEADER, textDelimiter, fieldDelimiter);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="stream">Stream to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	public void Write(Stream stream, bool includeHeader)
	{
		Write(stream, includeHeader, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="stream">Stream to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	public void Write(Stream stream, bool includeHeader, char textDelimiter)
	{
		Write(stream, includeHeader, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="stream">Stream to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	public void Write(Stream stream, bool includeHeader, char textDelimiter, char fieldDelimiter)
	{
		Write(stream, includeHeader, textDelimiter, fieldDelimiter, DEFAULT_FORCE_TEXT_DELIMITER);
	}

	/// <param name="stream">Stream to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	/// <param name="forceTextDelimiter">To use the textDelimiter for every field and the header.</param>
	public void Write(Stream stream, bool includeHeader, char textDelimiter, char fieldDelimiter, bool forceTextDelimiter)
	{
		// The StreamWriter is flushed at the end of writing but not disposed, so the caller's
		// stream stays open.
		Write(new StreamWriter(stream), includeHeader, textDelimiter, fieldDelimiter, forceTextDelimiter);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="writer">TextWriter to write to.</param>
	public void Write(TextWriter writer)
	{
		Write(writer, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="writer">TextWriter to write to.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	public void Write(TextWriter writer, char textDelimiter)
	{
		Write(writer, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="writer">TextWriter to write to.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	public void Write(TextWriter writer, char textDelimiter, char fieldDelimiter)
	{
		Write(writer, DEFAULT_INCLUDE_HEADER, textDelimiter, fieldDelimiter);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="writer">TextWriter to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	public void Write(TextWriter writer, bool includeHeader)
	{
		Write(writer, includeHeader, DEFAULT_TEXT_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="writer">TextWriter to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	public void Write(TextWriter writer, bool includeHeader, char textDelimiter)
	{
		Write(writer, includeHeader, textDelimiter, DEFAULT_FIELD_DELIMITER);
	}

	/// <summary>
	/// Create CSV data to save to a file.
	/// </summary>
	/// <param name="writer">TextWriter to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	public void Write(TextWriter writer, bool includeHeader, char textDelimiter, char fieldDelimiter)
	{
		Write(writer, includeHeader, textDelimiter, fieldDelimiter, DEFAULT_FORCE_TEXT_DELIMITER);
	}

	/// <param name="writer">TextWriter to write to.</param>
	/// <param name="includeHeader">If header is to be written.</param>
	/// <param name="textDelimiter">Character used to define text between fields.</param>
	/// <param name="fieldDelimiter">Character used to delimit fields in each row.</param>
	/// <param name="forceTextDelimiter">To use the textDelimiter for every field and the header.</param>
	public void Write(TextWriter writer, bool includeHeader, char textDelimiter, char fieldDelimiter, bool forceTextDelimiter)
	{
		if (textDelimiter == fieldDelimiter)
		{
			throw new EqualDelimitersException();
		}

		if (includeHeader)
		{
			WriteRow(writer, this.header, textDelimiter, fieldDelimiter, forceTextDelimiter);
		}

		// Rows are separated by line breaks with no break after the last one. The header is
		// followed by a break only when rows follow it.
		if (this.rows.Count > 0)
		{
			if (includeHeader)
			{
				writer.WriteLine();
			}
			WriteRow(writer, this.rows[0], textDelimiter, fieldDelimiter, forceTextDelimiter);
		}

		for (int i = 1; i < this.rows.Count; ++i)
		{
			writer.WriteLine();
			WriteRow(writer, this.rows[i], textDelimiter, fieldDelimiter, forceTextDelimiter);
		}

		// The flush matters when the writer wraps a stream the caller reads afterwards.
		writer.Flush();
	}

	private static void WriteRow(TextWriter writer, string[] row, char textDelimiter, char fieldDelimiter, bool forceTextDelimiter)
	{
		if (textDelimiter == fieldDelimiter)
		{
			throw new EqualDelimitersException();
		}

		if (row.Length != 0)
		{
			WriteField(writer, row[0], textDelimiter, fieldDelimiter, forceTextDelimiter);
		}

		for (int i = 1; i < row.Length; ++i)
		{
			writer.Write(fieldDelimiter);
			WriteField(writer, row[i], textDelimiter, fieldDelimiter, forceTextDelimiter);
		}
	}

	private static void WriteField(TextWriter writer, string field, char textDelimiter, char fieldDelimiter, bool forceTextDelimiter)
	{
		bool containsFieldDelimiter = false;
		bool containsTextDelimiter = false;
		bool startsWithTextDelimiter = false;

		// A null field is written as an empty field.
		if (field == null)
		{
			field = "";
		}

		// Only the first character can mark the field as starting with a quote. A field delimiter
		// there is recorded here because the loop below starts at index 1.
		if (field.Length > 0)
		{
			char c = field[0];
			if (c == textDelimiter)
			{
				startsWithTextDelimiter = true;
			}
			else if (c == fieldDelimiter)
			{
				containsFieldDelimiter = true;
			}
		}

		for (int i = 1; i < field.Length; ++i)
		{
			char c = field[i];
			if (c == textDelimiter)
			{
				containsTextDelimiter = true;
				continue;
			}
			if (c == fieldDelimiter)
			{
				containsFieldDelimiter = true;
			}
			// The scan stops early once both flags are set, since nothing later can change which
			// branch is taken.
			if (containsFieldDelimiter && containsTextDelimiter)
			{
				break;
			}
		}

		// A field is quoted with inner quotes doubled if it has a quote anywhere, so the reader
		// never sees an odd quote count. For example, a,"b is written as "a,""b" and a"b as "a""b".
		if (startsWithTextDelimiter || containsTextDelimiter)
		{
			writer.Write(textDelimiter);
			for (int i = 0; i < field.Length; ++i)
			{
				char c = field[i];
				if (c == textDelimiter)
				{
					writer.Write(textDelimiter);
				}
				writer.Write(c);
			}
			writer.Write(textDelimiter);
		}
		// A line break is quoted too, so the reader keeps it inside the field instead of ending the row.
		else if (containsFieldDelimiter || forceTextDelimiter || ContainsCharacter(field, '\n') || ContainsCharacter(field, '\r'))
		{
			writer.Write(textDelimiter);
			writer.Write(field);
			writer.Write(textDelimiter);
		}
		else
		{
			writer.Write(field);
		}
	}

	private static bool ContainsCharacter(string value, char character)
	{
		for (int i = 0; i < value.Length; ++i)
		{
			if (value[i] == character)
			{
				return true;
			}
		}
		return false;
	}

	private static string[] ParseLine(string line, char textDelimiter, char fieldDelimiter, int defaultSize)
	{
		if (line == null)
		{
			return null;
		}

		if (textDelimiter == fieldDelimiter)
		{
			throw new EqualDelimitersException();
		}

		// The default size only reserves capacity. The number of fields returned comes from the
		// line itself.
		List<string> fields = new List<string>(defaultSize);
		StringBuilder builder = new StringBuilder();
		bool isWithinTextDelimiters = false;
		bool isStartOfField = true;

		for (int i = 0; i < line.Length; ++i)
		{
			char c = line[i];
			if (c == textDelimiter)
			{
				// Start a text section
				if (isStartOfField)
				{
					isWithinTextDelimiters = true;
				}
				// Escape the text delimiter
				else if (line.Length > i + 1 && line[i + 1] == textDelimiter)
				{
					builder.Append(textDelimiter);
					i++;
				}
				// End a text section
				else if (isWithinTextDelimiters)
				{
					isWithinTextDelimiters = false;
				}
				// Single textDelimiter
				else
				{
					// A lone quote in the middle of an unquoted field is kept as text.
					builder.Append(SafeChar(c));
				}
			}
			// New field
			else if (c == fieldDelimiter && !isWithinTextDelimiters)
			{
				// A new builder is started for each field, so later characters do not run into the
				// stored value.
				fields.Add(builder.ToString());
				builder = new StringBuilder();
				isStartOfField = true;
				continue;
			}
			// Normal character
			else
			{
				builder.Append(SafeChar(c));
			}

			// Any character that does not end a field, including the opening quote, clears the
			// start flag. A quote later in the field is then treated as an escape, a close or a
			// literal.
			isStartOfField = false;
		}
		// The last field is always added, so a line ending in a field delimiter produces a
		// trailing empty field and an empty line produces one empty field.
		fields.Add(builder.ToString());

		return fields.ToArray();
	}

	/// <summary>
	/// Convert fancy characters to fundamental characters.
	/// </summary>
	private static char SafeChar(char c)
	{
		// Curly double quotes in field text become plain double quotes. This is applied only to
		// text that is kept, never to delimiter matching.
		if (c == '”' || c == '“')
		{
			c = '"';
		}
		return c;
	}

	private static void LogWarning(string format, params object[] args)
	{
		Log.WarningNoContext(string.Format(format, args));
	}

	/// <summary>
	/// Return an enumerator of rows.
	/// </summary>
	/// <returns>Enumerator of the rows in the CSV.</returns>
	public IEnumerator<Row> GetEnumerator()
	{
		foreach (var row in this.rows)
		{
			// Each Row wraps the stored array without copying it. Modifying the table while this
			// enumerator runs makes the list enumerator throw.
			yield return new Row(row);
		}
	}

	/// <summary>
	/// Return an enumerator of rows.
	/// </summary>
	/// <returns>Enumerator of the rows in the CSV.</returns>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
