/*
 * Fades a loading indicator by setting the target of its TInterpolator; ToOpaque maps to 1 and
 * ToTransparent to 0, and a missing interpolator is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LoadingIndicator : MonoBehaviour
{
    public enum Fade
    {
        ToTransparent,
        ToOpaque
    }

    [SerializeField]
    private TInterpolator interpolator;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, picking the
    /// interpolator on the same object.
    /// </summary>
    void Reset()
    {
        interpolator = GetComponent<TInterpolator>();
    }

    public void DoFade(float target)
    {
        if (interpolator != null)
        {
            interpolator.SetTarget(target);
        }
    }

    public void DoFade(Fade fadeType)
    {
        DoFade(fadeType == Fade.ToOpaque ? 1.0f : 0.0f);
    }
}
