using UnityEngine;

/// <summary>
/// Optionals are a simple way to show or hide fields in the editor via a toggle.
/// The field to use as a toggle needs the Optional to be hidden itself (possible through [HideInInspector])
/// and inside the same object.
/// </summary>
public sealed class OptionalAttribute : PropertyAttribute
{
	// -------------------------------
	// Variables
	// -------------------------------

	public string		boolean;
	/// <summary>
	/// When true, the field is shown while the named bool is false.
	/// </summary>
	public bool			reversed;

	// -------------------------------
	// Constructor
	// -------------------------------

	public OptionalAttribute(string boolean) : this(boolean, false)
	{
	}

	/// <summary>
	/// Names a bool field in the same object that shows or hides the decorated field; reversed
	/// inverts the toggle.
	/// </summary>
	public OptionalAttribute(string boolean, bool reversed)
	{
		this.boolean	= boolean;
		this.reversed	= reversed;
	}
}
