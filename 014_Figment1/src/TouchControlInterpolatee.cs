/*
 * Writes t into each touch sprite's idle color through ReplaceA; the touch control is looked up on
 * the first set.
 */
using UnityEngine;
using InControl;
using ZaldeLix.Utility;

[RequireComponent(typeof(ITouchControlNonAlloc))]
public class TouchControlInterpolatee : MonoBehaviour, ITInterpolatee
{
    ITouchControlNonAlloc control;
    float t;
    public float T
    {
        get { return t; }
        set
        {
            if (control == null)
                control = GetComponent<ITouchControlNonAlloc>();

            foreach (TouchSprite touchSprite in control.TouchSprites)
                touchSprite.IdleColor = touchSprite.IdleColor.ReplaceA(value);

            t = value;
        }
    }
}
