using System;

/// <summary>
/// Tells a spawner when the object it spawned is gone.
/// </summary>
public interface IOnDestroyedFeedback
{
    event Action OnDestroyed;
}
