/*
 * Parses and rebuilds GameObject paths, treating both '/' and '\' as separators and trimming
 * whitespace around each segment. Split does most of the work: it drops empty segments and
 * capitalizes each name, upper-casing the first letter and lower-casing the rest. Combine joins
 * the segments of several paths with '/', and Normalize is Split followed by Combine. For example,
 * " a//B c \d " normalizes to "A/B c/D". GetName, GetRoot and GetParent scan from one end of the
 * string instead of splitting it.
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class GameObjectPath
{
	public const char PATH_SEPERATOR = '/';
	public const char ALT_PATH_SEPERATOR = '\\';

	/// <summary>
	/// Returns true when the trimmed path has exactly one non-empty segment. For example, " Foo/ "
	/// gives true, while "a/b", an empty string and a path made only of separators give false.
	/// </summary>
	public static bool IsRoot(string path)
	{
		if (path == null)
		{
			return false;
		}

		int i;
		for (i = 0; i < path.Length; i++)
		{
			if (IsSeperatorOrWhiteSpace(path[i]))
			{
				continue;
			}

			break;
		}

		if (i >= path.Length)
		{
			return false;
		}

		for (; i < path.Length; i++)
		{
			if (IsSeperator(path[i]) == false)
			{
				continue;
			}

			break;
		}

		for (; i < path.Length; i++)
		{
			if (IsSeperatorOrWhiteSpace(path[i]))
			{
				continue;
			}

			break;
		}

		return i >= path.Length;
	}

	/// <summary>
	/// Scans backward past trailing separators and whitespace, then back to the previous separator.
	/// It records the leftmost non-whitespace character so the name is trimmed on both sides. For
	/// example, "a/ Bar /" gives "Bar", and a path with no name gives an empty string.
	/// </summary>
	public static string GetName(string path)
	{
		if (path == null)
		{
			return null;
		}

		int i;
		for (i = path.Length - 1; i >= 0; i--)
		{
			if (IsSeperatorOrWhiteSpace(path[i]))
			{
				continue;
			}

			break;
		}

		var startNameIndexInclusive = i;
		var nameLength = 0;
		for (; i >= 0; i--)
		{
			if (IsSeperator(path[i]))
			{
				break;
			}

			var current = path[i];

			if (IsWhiteSpace(current) == false)
			{
				nameLength = startNameIndexInclusive - i + 1;
			}
		}

		if (nameLength > 0)
		{
			var name = path.Substring(startNameIndexInclusive - nameLength + 1, nameLength);
			return Capitalize(name);
		}

		return string.Empty;
	}

	/// <summary>
	/// Mirrors GetName from the start of the string, but passes the segment through Normalize. For
	/// example, " root /x" gives "Root".
	/// </summary>
	public static string GetRoot(string path)
	{
		if (path == null)
		{
			return null;
		}

		int i;
		for (i = 0; i < path.Length; i++)
		{
			if (IsSeperatorOrWhiteSpace(path[i]))
			{
				continue;
			}

			break;
		}

		var startNameIndexInclusive = i;
		var nameLength = 0;
		for (; i < path.Length; i++)
		{
			if (IsSeperator(path[i]))
			{
				break;
			}

			var current = path[i];

			if (IsWhiteSpace(current) == false)
			{
				nameLength = i - startNameIndexInclusive + 1;
			}
		}

		if (nameLength > 0)
		{
			var root = path.Substring(startNameIndexInclusive, nameLength);
			return Normalize(root);
		}

		return string.Empty;
	}

	/// <summary>
	/// Uses three backward scans: past trailing separators and whitespace, past the last name, then
	/// past the separators before it. Whatever remains is normalized. For example, "a/b/c/" gives
	/// "A/B", and a single name gives an empty string.
	/// </summary>
	public static string GetParent(string path)
	{
		if (path == null)
		{
			return null;
		}

		int i;
		for (i = path.Length - 1; i >= 0; i--)
		{
			if (IsSeperatorOrWhiteSpace(path[i]))
			{
				continue;
			}

			break;
		}

		for (; i >= 0; i--)
		{
			if (IsSeperator(path[i]) == false)
			{
				continue;
			}

			break;
		}

		for (; i >= 0; i--)
		{
			if (IsSeperator(path[i]))
			{
				continue;
			}

			break;
		}

		var lastChild = i + 1;
		if (lastChild > 0)
		{
			return Normalize(path.Substring(0, lastChild));
		}

		return string.Empty;
	}

	public static string Combine(string[] paths)
	{
		if (paths == null)
		{
			return null;
		}

		var fragments = new List<string>();
		for (var i = 0; i < paths.Length; i++)
		{
			// A null entry splits to null and is skipped. For example, ["a/b", null, "c"] combines
			// to "A/B/C".
			var split = Split(paths[i]);
			if (split != null)
			{
				for (var j = 0; j < split.Length; j++)
				{
					var item = split[j];
					if (item != null)
					{
						fragments.Add(item);
					}
				}
			}
		}

		return string.Join(PATH_SEPERATOR.ToString(), fragments.ToArray());
	}

	public static string Normalize(string path)
	{
		if (path == null)
		{
			return null;
		}

		return Combine(Split(path));
	}

	public static string[] Split(string path)
	{
		if (path == null)
		{
			return null;
		}

		var fragments = new List<string>();

		int i;
		for (i = 0; i < path.Length; i++)
		{
			if (IsSeperatorOrWhiteSpace(path[i]))
			{
				continue;
			}

			break;
		}

		// Each pass reads one segment up to the next separator, keeps it only if it contains a
		// non-whitespace character, then skips the separators and whitespace that follow.
		while (i < path.Length)
		{
			var startNameIndexInclusive = i;
			var nameLength = 0;
			for (; i < path.Length; i++)
			{
				if (IsSeperator(path[i]))
				{
					break;
				}

				var current = path[i];

				if (IsWhiteSpace(current) == false)
				{
					nameLength = i - startNameIndexInclusive + 1;
				}
			}

			if (nameLength > 0)
			{
				var name = path.Substring(startNameIndexInclusive, nameLength);
				fragments.Add(Capitalize(name));
			}

			for (; i < path.Length; i++)
			{
				if (IsSeperatorOrWhiteSpace(path[i]))
				{
					continue;
				}

				break;
			}
		}

		return fragments.ToArray();
	}

	private static string Capitalize(string value)
	{
		if (value == null)
		{
			return null;
		}

		var builder = new StringBuilder(value.Length);

		if (value.Length > 0)
		{
			// char.ToUpper and char.ToLower use the current culture, so case changes can vary with
			// the system locale.
			builder.Append(char.ToUpper(value[0]));
		}

		for (var i = 1; i < value.Length; i++)
		{
			builder.Append(char.ToLower(value[i]));
		}

		return builder.ToString();
	}

	private static bool IsSeperatorOrWhiteSpace(char c)
	{
		return IsSeperator(c) || IsWhiteSpace(c);
	}

	private static bool IsSeperator(char c)
	{
		return c == PATH_SEPERATOR || c == ALT_PATH_SEPERATOR;
	}

	private static bool IsWhiteSpace(char c)
	{
		return Char.IsWhiteSpace(c);
	}
}
