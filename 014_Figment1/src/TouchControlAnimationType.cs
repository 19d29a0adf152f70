/// <summary>
/// Touch control animations for a tutorial, an interaction flash or a button press.
/// </summary>
public enum TouchControlAnimationType
{
    Tutorial = 0,
    InteractionAvailableFlash = 1,
    ButtonPressed = 2,
}
