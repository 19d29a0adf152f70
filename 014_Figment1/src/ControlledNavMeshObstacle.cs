using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Represents a script that allows the active state of the navmesh obstacle to be controlled.
/// </summary>
[RequireComponent(typeof(NavMeshObstacle))]
public sealed class ControlledNavMeshObstacle : ErrorLessStateBehaviour, IEnableable
{
    /// <summary>
    /// Target NavMesh Obstacle to be controlled.
    /// </summary>
    public NavMeshObstacle navMeshObstacle;

    /// <summary>
    /// Returns whether the navmesh obstacle is active.
    /// </summary>
    public bool IsActive {
        get { return navMeshObstacle.enabled; }
        set {
            // Writes only on change to avoid toggling the obstacle and triggering navmesh carving
            // work when nothing differs.
            if (navMeshObstacle.enabled != value)
                navMeshObstacle.enabled = value;
        }
    }


    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset; an existing assignment
    /// is kept.
    /// </summary>
    private void Reset()
    {
        if (navMeshObstacle == null)
            navMeshObstacle = GetComponent<NavMeshObstacle>();
    }

    public override void GetState(IWriter writer) => writer.Write(IsActive);

    /// <summary>
    /// Restores the saved flag straight onto the obstacle, so it must be read back in the same
    /// order GetState wrote it.
    /// </summary>
    public override void SetState(IReader reader) => IsActive = reader.ReadBoolean();
}
