// Stand-in for InControl.InControlInputModule (InControl input library): the UI input module driven by InControl actions; with no device or mouse attached nothing moves.
using UnityEngine;
using UnityEngine.EventSystems;

namespace InControl
{
	public class InControlInputModule : BaseInputModule
	{
		public bool allowMouseInput = true;

		public PlayerTwoAxisAction MoveAction { get; set; }
		public PlayerAction SubmitAction { get; set; }
		public PlayerAction CancelAction { get; set; }

		/// <summary>No mouse is read here, so it never moves.</summary>
		public bool MouseHasMoved => false;
	}
}
