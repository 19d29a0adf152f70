/// <summary>
/// Reserved state ids (shorts). Save chunks key the manager states with them, so the values are
/// fixed: the global ones match the raw ids read by the save upgraders (SaveVersion3/4Utility) and
/// the managers' own Identifier (PlayerHealth -26, TriggerManager -160, audio manager -100), and
/// Ignore/None/Error/AudioManager match ZaldeLix.Identifiable.Identifier. A cast from a short gives
/// an Identifier that compares and switches on these constants.
/// </summary>
public readonly struct Identifier
{
    public const short Error = short.MinValue;
    public const short EmptyIdentifier = 0;
    public const short Ignore = -1;
    public const short IgnoreButSave = -2;
    public const short NULL_ID = -3;

    public const short GlobalInventory = -21;
    public const short GlobalVariableManager = -22;
    public const short GlobalSceneManager = -23;
    public const short GlobalObjectives = -24;
    public const short GlobalAchievements = -25;
    public const short GlobalHealth = -26;
    public const short GlobalPlayerAppearance = -27;
    public const short CollectiblesCollected = -28;

    public const short AudioManager = -100;
    public const short SceneAudioManager = AudioManager;
    public const short SceneAudioManagerIdleSnapshotClockWorkControlledAudioSource = -101;
    public const short SceneAudioManagerActionSnapshotClockWorkControlledAudioSource = -102;
    public const short ScenePlayerPosition = -150;
    public const short ScenePlayerManager = -151;
    public const short SceneTriggerManager = -160;
    public const short SceneDialogueManager = -170;

    private readonly short value;

    private Identifier(short value)
    {
        this.value = value;
    }

    public static explicit operator Identifier(short value) => new Identifier(value);

    public static implicit operator short(Identifier identifier) => identifier.value;

    public override string ToString() => value.ToString();
}
