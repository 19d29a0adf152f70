// Stand-in for InControl's binding sources (InControl input library): what an action is bound to; with no device attached each reads 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace InControl
{
	public abstract class BindingSource : IEquatable<BindingSource>
	{
		public abstract string Name { get; }
		public abstract BindingSourceType BindingSourceType { get; }
		public virtual InputDeviceClass DeviceClass => InputDeviceClass.Unknown;
		public virtual InputDeviceStyle DeviceStyle => InputDeviceStyle.Unknown;

		/// <summary>Nothing is attached, so every binding reads at rest.</summary>
		public virtual float GetValue(InputDevice device) => 0f;

		public abstract bool Equals(BindingSource other);
		public override bool Equals(object obj) => Equals(obj as BindingSource);
		public override int GetHashCode() => Name.GetHashCode();
		public override string ToString() => Name;

		public static bool operator ==(BindingSource a, BindingSource b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
		public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);
	}

	public class DeviceBindingSource : BindingSource
	{
		public DeviceBindingSource(InputControlType control)
		{
			Control = control;
		}

		public InputControlType Control { get; }
		public override string Name => Control.ToString();
		public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;
		public override InputDeviceClass DeviceClass => InputDeviceClass.Controller;
		public override bool Equals(BindingSource other) => other is DeviceBindingSource d && d.Control == Control;
	}

	/// <summary>A key chord: all included keys held together.</summary>
	public struct KeyCombo
	{
		/// <summary>
		/// Kept here as an array of any length. InControl packs at most eight keys into one number
		/// and also has exclude keys, which this stub does not have.
		/// </summary>
		readonly Key[] includes;

		public KeyCombo(params Key[] keys)
		{
			includes = keys ?? new Key[0];
		}

		public int IncludeCount => includes == null ? 0 : includes.Length;
		public Key GetInclude(int index) => includes[index];
		public override string ToString() => string.Join(" + ", includes ?? new Key[0]);
	}

	public class KeyBindingSource : BindingSource
	{
		public KeyBindingSource(KeyCombo keyCombo)
		{
			Control = keyCombo;
		}

		public KeyBindingSource(params Key[] keys) : this(new KeyCombo(keys))
		{
		}

		public KeyCombo Control { get; }
		public override string Name => Control.ToString();
		public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;
		public override InputDeviceClass DeviceClass => InputDeviceClass.Keyboard;
		public override InputDeviceStyle DeviceStyle => InputDeviceStyle.Keyboard;

		public override bool Equals(BindingSource other)
		{
			if (!(other is KeyBindingSource k) || k.Control.IncludeCount != Control.IncludeCount)
				return false;
			for (int i = 0; i < Control.IncludeCount; i++)
				if (k.Control.GetInclude(i) != Control.GetInclude(i))
					return false;
			return true;
		}
	}

	public class MouseBindingSource : BindingSource
	{
		public MouseBindingSource(Mouse mouseControl)
		{
			Control = mouseControl;
		}

		public Mouse Control { get; }
		public override string Name => Control.ToString();
		public override BindingSourceType BindingSourceType => BindingSourceType.MouseBindingSource;
		public override InputDeviceClass DeviceClass => InputDeviceClass.Mouse;
		public override bool Equals(BindingSource other) => other is MouseBindingSource m && m.Control == Control;

		/// <summary>No mouse is read here, so no button is ever down.</summary>
		public static bool ButtonIsPressed(Mouse control) => false;
	}

	/// <summary>A control of a device with no known profile.</summary>
	public struct UnknownDeviceControl
	{
		public UnknownDeviceControl(InputControlType control)
		{
			Control = control;
		}

		public InputControlType Control { get; }
	}

	public class UnknownDeviceBindingSource : BindingSource
	{
		public UnknownDeviceBindingSource(UnknownDeviceControl control)
		{
			Control = control;
		}

		public UnknownDeviceControl Control { get; }
		public override string Name => Control.Control.ToString();
		public override BindingSourceType BindingSourceType => BindingSourceType.UnknownDeviceBindingSource;
		public override bool Equals(BindingSource other) => other is UnknownDeviceBindingSource u && u.Control.Control == Control.Control;
	}

	public class BindingListenOptions
	{
		public bool IncludeControllers = true;
		public bool IncludeUnknownControllers;
		public bool IncludeNonStandardControls = true;
		public bool IncludeMouseButtons;
		public bool IncludeKeys = true;
		public bool IncludeModifiersAsFirstClassKeys;
		public uint MaxAllowedBindings;
		public uint MaxAllowedBindingsPerType;
		public bool AllowDuplicateBindingsPerSet;
		public bool UnsetDuplicateBindingsOnSet;
		public bool RejectRedundantBindings;

		/// <summary>
		/// ListenForBinding here only sets a flag and no binding is ever found, so none of these
		/// three callbacks is ever called. InControl calls them while it listens.
		/// </summary>
		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
		public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
	}
}
