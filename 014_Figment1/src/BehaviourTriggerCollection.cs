/*
 * Keeps a named, serializable array of BehaviourTrigger entries and fires them at an
 * ErrorLessStateBehaviour sender. Invoke fires every non-null trigger. Propagate fires only
 * Activatable triggers with a non-null Target, and it warns when ActivatableManager is not
 * propagating. Both pass each trigger its array index, and null slots count toward that index.
 * Receivers and the enumerator are lazy iterators that skip null entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

[Feature][Id(Id.Unique.BehaviourTriggerCollection)]
[Serializable]
public sealed class BehaviourTriggerCollection : IEnumerable<BehaviourTrigger> {
	public string name;
 	public BehaviourTrigger []collection;
 	
	public BehaviourTriggerCollection() : this(string.Empty) {
	}
	
	public BehaviourTriggerCollection(string name) {
		this.name = name;
		// Starts as an empty array rather than null, so loops and Length checks work before
		// anything is added.
		collection = new BehaviourTrigger[0];
	}

	public void Invoke(ErrorLessStateBehaviour sender, bool activated = true, float addedAnimationDelay = 0f) {
		if (collection != null) {
			for (int i = 0; i < collection.Length; ++i) {
				if (collection[i] != null) {
					collection[i].Invoke(sender, activated, addedAnimationDelay, i);
				}
			}
		}
	}

	public void Propagate(ErrorLessStateBehaviour sender, bool activated, float addedAnimationDelay = 0f) {
		if (!ActivatableManager.IsPropagating) {
			// This is only a warning, and the triggers below still fire.
			sender.Warning("Propagate called outside propagation loop");
		}
		if (collection != null) {
			for (int i = 0; i < collection.Length; ++i) {
				if (collection[i] != null && collection[i].Target != null && collection[i].targetType == BehaviourTargetType.Activatable) {
					collection[i].Invoke(sender, activated, addedAnimationDelay, i);
				}
			}
		}
	}
	
	public void Add (ActivatableStateBehaviour activatable) {
		Add(new BehaviourTrigger(activatable));
	}
	
	public void Add (BehaviourTrigger trigger) {
		// The field is passed by reference so the helper can replace the array instance; nothing
		// here rejects null or duplicate triggers.
		ArrayUtility.Add(ref collection, trigger);
	}

	public IEnumerable<IActivationNode> Receivers {
		get {
			if (collection != null) {
				for (int i = 0; i < collection.Length; ++i) {
					if (collection[i] != null && collection[i].Target != null) {
						yield return collection[i].Target;
					}
				}
			}
		}
	}

	public IEnumerator<BehaviourTrigger> GetEnumerator() {
		for (int i = 0; i < collection.Length; ++i) {
			if (collection[i] != null) {
				yield return collection[i];
			}
		}
	}
	IEnumerator IEnumerable.GetEnumerator() {
		return this.GetEnumerator();
	}
}
