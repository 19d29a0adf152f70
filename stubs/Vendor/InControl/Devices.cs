// Stand-in for InControl's devices and InputManager (InControl input library): no device is ever attached, so everything reads idle.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	/// <summary>One control of a device; with nothing behind it, it stays at rest.</summary>
	public class InputControl
	{
		public InputControl(string handle, InputControlType target)
		{
			Handle = handle;
			Target = target;
		}

		public string Handle { get; }
		public InputControlType Target { get; }
		public float Value { get; set; }
		public bool IsPressed => Value != 0f;
		public bool WasPressed => false;
		public bool HasChanged => false;
	}

	/// <summary>A stick or pad pair of axes, at rest.</summary>
	public class TwoAxisInputControl
	{
		public Vector2 Value { get; set; }
		public float X => Value.x;
		public float Y => Value.y;
		public bool IsPressed => Value.x != 0f || Value.y != 0f;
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
		public InputDeviceClass DeviceClass { get; set; }
		public bool IsKnown { get; set; }
		public bool IsAttached { get; set; }

		public TwoAxisInputControl Direction { get; } = new TwoAxisInputControl();
		public TwoAxisInputControl DPad { get; } = new TwoAxisInputControl();

		public InputControl Action1 => GetControl(InputControlType.Action1);
		public InputControl Action2 => GetControl(InputControlType.Action2);
		public InputControl Action3 => GetControl(InputControlType.Action3);
		public InputControl Action4 => GetControl(InputControlType.Action4);

		public bool CommandWasPressed => false;
		public bool AnyButtonWasPressed => false;

		public InputControl GetControl(InputControlType type)
		{
			if (!controls.TryGetValue(type, out InputControl control))
				controls[type] = control = new InputControl(type.ToString(), type);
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
