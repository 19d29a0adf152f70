using UnityEngine;

/// <summary>
/// This class should be added to an object which has colliders that should not be ignored by the navigation system.
/// It should usually be attached to a root object which has a collider attached. If the flooring has colliders, it should also be attached there.
/// </summary>
public sealed class NavigatableCollider : MonoBehaviour
{

}
