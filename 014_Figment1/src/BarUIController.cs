/*
 * Holds inspector references to a canvas fader, XP and health bars.
 */
using UnityEngine;

public sealed class BarUIController : MonoBehaviour
{
    public CanvasGroupFader fader;
    public XPBarUI XPBar;
    public HealthBarUI healthBar;
    public BarUIFading fading;
}
