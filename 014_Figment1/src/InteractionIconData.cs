/*
 * Asset that holds one sprite for each kind of interaction; GetInteractionSprite maps an action
 * localization id to its sprite.
 */
using UnityEngine;
using Figment;

[CreateAssetMenu(fileName = "New IteractionIconData", menuName = "Figment/InteracationIconData")]
public class InteractionIconData : ScriptableObject
{
    public Sprite GenericInteractionSprite;
    public Sprite KnockOnDoorSprite;
    public Sprite PickUpSprite;
    public Sprite ExamineSprite;
    public Sprite TalkSprite;
    public Sprite PushPullSprite;
    public Sprite KickSprite;
    public Sprite ExitAreaSprite;

    public Sprite GetInteractionSprite(Localization interactionType)
    {
        // Cases match the identifier names of the LocalizationID action entries. Any other id,
        // EMPTY included, falls back to GenericInteractionSprite. A sprite field left unassigned
        // in the asset returns null for its action.
        switch (interactionType)
        {
            case nameof(LocalizationID.ACTION_KNOCK): return KnockOnDoorSprite;
            case nameof(LocalizationID.ACTION_PICK_UP): return PickUpSprite;
            case nameof(LocalizationID.ACTION_EXAMINE): return ExamineSprite;
            case nameof(LocalizationID.ACTION_TALK): return TalkSprite;
            case nameof(LocalizationID.ACTION_PUSHPULL): return PushPullSprite;
            case nameof(LocalizationID.ACTION_KICK): return KickSprite;
            case nameof(LocalizationID.ACTION_EXITLEVEL): return ExitAreaSprite;
            default: return GenericInteractionSprite;
        }
    }
}
