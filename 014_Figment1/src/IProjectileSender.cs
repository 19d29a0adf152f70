using UnityEngine;

/// <summary>
/// Whatever threw a projectile that can be struck back to it.
/// </summary>
public interface IProjectileSender
{
    Vector3 Position { get; }

    void InvokeReturningToSender();

    void InvokeReturnedToSender();
}
