// Stand-in for InControl's PlayerAction, PlayerTwoAxisAction and PlayerActionSet (InControl input library): named actions holding their bindings; with no device attached they read idle.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using UnityEngine;

namespace InControl
{
	public class PlayerAction
	{
		public readonly List<BindingSource> defaultBindings = new List<BindingSource>();
		public readonly List<BindingSource> regularBindings = new List<BindingSource>();

		public PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name;
			Owner = owner;
			owner?.AddPlayerAction(this);
		}

		public string Name { get; }
		public PlayerActionSet Owner { get; }
		public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();
		public bool IsListeningForBinding { get; private set; }
		public BindingSourceType LastInputType { get; set; }
		public ReadOnlyCollection<BindingSource> Bindings => regularBindings.AsReadOnly();

		// Nothing feeds input, so the action stays at rest.
		public float Value => 0f;
		public bool State => false;
		public bool IsPressed => false;
		public bool WasPressed { get; set; }   // a value holder: a test stands for this frame's press

		public static implicit operator bool(PlayerAction action) => action.State;

		public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));
		public void AddDefaultBinding(Mouse control) => AddDefaultBinding(new MouseBindingSource(control));
		public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));

		public void AddDefaultBinding(BindingSource binding)
		{
			if (binding == null || defaultBindings.Contains(binding))
				return;
			defaultBindings.Add(binding);
			AddBinding(binding);
		}

		public bool AddBinding(BindingSource binding)
		{
			if (binding == null || regularBindings.Contains(binding))
				return false;
			regularBindings.Add(binding);
			return true;
		}

		public bool HasBinding(BindingSource binding) => regularBindings.Contains(binding);

		public void RemoveBinding(BindingSource binding) => regularBindings.Remove(binding);

		public int CountBindingsOfType(BindingSourceType type) => regularBindings.Count(b => b.BindingSourceType == type);

		public void RemoveFirstBindingOfTypes(params BindingSourceType[] types)
		{
			int index = regularBindings.FindIndex(b => types.Contains(b.BindingSourceType));
			if (index >= 0)
				regularBindings.RemoveAt(index);
		}

		public void ClearBindings() => regularBindings.Clear();

		public void ResetBindings()
		{
			regularBindings.Clear();
			regularBindings.AddRange(defaultBindings);
		}

		/// <summary>Waits for the next pressed control; with no device attached none arrives.</summary>
		public void ListenForBinding() => IsListeningForBinding = true;

		public void StopListeningForBinding() => IsListeningForBinding = false;
	}

	/// <summary>Two axes built from four actions (negative/positive x and y).</summary>
	public class PlayerTwoAxisAction
	{
		public PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			NegativeX = negativeX;
			PositiveX = positiveX;
			NegativeY = negativeY;
			PositiveY = positiveY;
		}

		public PlayerAction NegativeX { get; }
		public PlayerAction PositiveX { get; }
		public PlayerAction NegativeY { get; }
		public PlayerAction PositiveY { get; }

		public float X => PositiveX.Value - NegativeX.Value;
		public float Y => PositiveY.Value - NegativeY.Value;
		public Vector2 Value => new Vector2(X, Y);
	}

	public abstract class PlayerActionSet
	{
		readonly List<PlayerAction> actions = new List<PlayerAction>();
		readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();

		public ReadOnlyCollection<PlayerAction> Actions => actions.AsReadOnly();
		/// <summary>
		/// Only stored here: no action reads this flag. In InControl a disabled set's actions
		/// report no input, but here every action already reads at rest.
		/// </summary>
		public bool Enabled { get; set; } = true;
		public BindingSourceType LastInputType { get; set; }

		/// <summary>The action with that name, or null.</summary>
		public PlayerAction this[string actionName] => actions.FirstOrDefault(a => a.Name == actionName);

		protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

		internal void AddPlayerAction(PlayerAction action)
		{
			if (this[action.Name] != null)
				throw new InvalidOperationException("Action '" + action.Name + "' already exists in this set.");
			actions.Add(action);
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			var action = new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
			twoAxisActions.Add(action);
			return action;
		}

		/// <summary>Puts every action back to its default bindings.</summary>
		public void Reset()
		{
			foreach (PlayerAction action in actions)
				action.ResetBindings();
		}

		/// <summary>
		/// The bindings as one Base64 line: UTF-8 text, one action a line: name, then tab-separated
		/// bindings (K:key+key, M:mouse, D:control).
		/// </summary>
		public string Save()
		{
			var sb = new StringBuilder();
			foreach (PlayerAction action in actions)
			{
				sb.Append(action.Name);
				foreach (BindingSource b in action.Bindings)
				{
					if (b is KeyBindingSource k)
						sb.Append("\tK:").Append(string.Join("+", Enumerable.Range(0, k.Control.IncludeCount).Select(k.Control.GetInclude)));
					else if (b is MouseBindingSource m)
						sb.Append("\tM:").Append(m.Control);
					else if (b is DeviceBindingSource d)
						sb.Append("\tD:").Append(d.Control);
				}
				sb.Append('\n');
			}
			// Unlike InControl, which Base64-encodes a binary record, this stub Base64-encodes
			// plain text, so strings saved by one cannot be loaded by the other.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
		}

		/// <summary>Reads what Save wrote; actions it names get exactly those bindings, others keep theirs.</summary>
		public void Load(string data)
		{
			if (string.IsNullOrEmpty(data))
				return;
			foreach (string line in Encoding.UTF8.GetString(Convert.FromBase64String(data)).Split('\n'))
			{
				string[] parts = line.Split('\t');
				PlayerAction action = this[parts[0]];
				if (action == null)
					continue;
				action.ClearBindings();
				for (int i = 1; i < parts.Length; i++)
				{
					string value = parts[i].Length > 2 ? parts[i].Substring(2) : "";
					switch (parts[i][0])
					{
						case 'K': action.AddBinding(new KeyBindingSource(value.Split('+').Select(s => (Key)Enum.Parse(typeof(Key), s)).ToArray())); break;
						case 'M': action.AddBinding(new MouseBindingSource((Mouse)Enum.Parse(typeof(Mouse), value))); break;
						case 'D': action.AddBinding(new DeviceBindingSource((InputControlType)Enum.Parse(typeof(InputControlType), value))); break;
					}
				}
			}
		}
	}
}
