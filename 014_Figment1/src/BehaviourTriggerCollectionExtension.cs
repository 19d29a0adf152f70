/*
 * Queries a BehaviourTriggerCollection's raw array, and can rewrite its Activatable entries as
 * pings. A null collection or null array counts as empty. HasTargets checks only the array length,
 * so an array of null slots still counts. The other checks need a matching non-null entry.
 * GetStateType builds on HasActivatableTargets to choose a save state type.
 */
using ZaldeLix.Identifiable;

public static class BehaviourTriggerCollectionExtension {
	public static bool HasTargets(this BehaviourTriggerCollection collection) {
		return collection != null && collection.collection != null && collection.collection.Length > 0;
	}
	
	public static bool HasActivatableTargets(this BehaviourTriggerCollection collection) {
		if (HasTargets(collection)) {
			for (int i = 0; i < collection.collection.Length; i++) {
				BehaviourTrigger behaviourTrigger = collection.collection[i];
				if (behaviourTrigger != null && behaviourTrigger.targetType == BehaviourTargetType.Activatable && behaviourTrigger.target != null) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	public static bool SetActivatableTargetsToPingable(this BehaviourTriggerCollection collection) {
		bool isPingable = false;
		if (HasTargets(collection)) {
			for (int i = 0; i < collection.collection.Length; i++) {
				BehaviourTrigger behaviourTrigger = collection.collection[i];
				// Unlike HasActivatableTargets, this converts Activatable entries even when their
				// target is already null, and it returns true if at least one entry was converted.
				if (behaviourTrigger != null && behaviourTrigger.targetType == BehaviourTargetType.Activatable) {
					behaviourTrigger.target = null;
					behaviourTrigger.targetType = BehaviourTargetType.Ping;
					isPingable = true;
				}
			}
		}
		return isPingable;
	}
	
	public static bool HasPingableTargets(this BehaviourTriggerCollection collection) {
		if (HasTargets(collection)) {
			for (int i = 0; i < collection.collection.Length; i++) {
				BehaviourTrigger behaviourTrigger = collection.collection[i];
				if (behaviourTrigger != null && behaviourTrigger.targetType == BehaviourTargetType.Ping && behaviourTrigger.pingParameter != null && 
				    behaviourTrigger.pingParameter.pingableTarget != null) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Any Activatable entry with a target yields NoSaveState whatever the default is; otherwise
	/// the caller's default, Normal if omitted, is returned.
	/// </summary>
	public static IIdentifiableStateType GetStateType(this BehaviourTriggerCollection collection, IIdentifiableStateType defaultStateType = IIdentifiableStateType.Normal) {
		if (!HasActivatableTargets(collection)) {
			return defaultStateType;
		} else {
			return IIdentifiableStateType.NoSaveState;
		}
	}
}
