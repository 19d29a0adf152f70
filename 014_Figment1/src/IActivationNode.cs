using System.Collections.Generic;

/// <summary>
/// A node in the activation graph that ActivatableManager propagates signals over.
/// </summary>
public interface IActivationNode
{
    /// <summary>
    /// Nodes that can receive signals from this node.
    /// </summary>
    IEnumerable<IActivationNode> Receivers { get; }

    void Propagate();
}
