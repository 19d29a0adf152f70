// Stand-in for InControl's devices and InputManager (InControl input library): no device is ever attached, so everything reads idle.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	/// <summary>One control of a device, named by its handle.</summary>
	public class InputControl
	{
		public InputControl(string handle)
		{
			Handle = handle;
		}

		public string Handle { get; }
	}

	/// <summary>A stick or pad pair of axes, at rest.</summary>
	public class TwoAxisInputControl
	{
		public Vector2 Value => Vector2.zero;
		public bool HasChanged => false;
	}

	public class InputDevice
	{
		/// <summary>The device read when none is attached.</summary>
		public static readonly InputDevice Null = new InputDevice("None");

		readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

		public InputDevice(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public InputDeviceStyle DeviceStyle { get; set; }
		public bool IsKnown { get; set; }
		public bool IsAttached { get; set; }

		public TwoAxisInputControl Direction { get; } = new TwoAxisInputControl();
		public TwoAxisInputControl DPad { get; } = new TwoAxisInputControl();

		public bool CommandWasPressed => false;
		public bool AnyButtonWasPressed => false;

		public InputControl GetControl(InputControlType type)
		{
			if (!controls.TryGetValue(type, out InputControl control))
				controls[type] = control = new InputControl(type.ToString());
			return control;
		}

		/// <summary>No rumble motor here: the request is dropped.</summary>
		public virtual void Vibrate(float leftMotor, float rightMotor)
		{
		}
	}

	/// <summary>The device InControl's touch controls feed.</summary>
	public class TouchInputDevice : InputDevice
	{
		public TouchInputDevice() : base("TouchInputDevice")
		{
		}
	}

	/// <summary>InControl's device manager, with no device attached.</summary>
	public static class InputManager
	{
		// No device ever attaches or detaches, so these never fire.
		public static event Action<InputDevice> OnDeviceAttached { add { } remove { } }
		public static event Action<InputDevice> OnDeviceDetached { add { } remove { } }

		public static ReadOnlyCollection<InputDevice> Devices { get; } = new List<InputDevice>().AsReadOnly();
		public static InputDevice ActiveDevice => InputDevice.Null;
		public static bool AnyKeyIsPressed => false;
	}
}
