/*
 * Provides developer cheats through two entry points. Button sequences read from game input each
 * frame advance cheat codes that flip saved configuration flags. A static scan collects every
 * parameterless void method marked with CheatAttribute and keys it by a negative ID, so those
 * cheats can be held and used as inventory items while the CheatItemsActive flag is on. In play
 * mode, Start registers the codes and deactivates the object unless its parent is the player, and
 * Update also teleports debug teleportables to the mouse while the teleport flag is on. The
 * component runs in edit mode too, so play-mode checks guard the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ZaldeLix.Persistence;
using ZaldeLix.Reflection;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Cheats;

[ExecuteInEditMode]
public sealed class DeveloperCheats : MonoBehaviour
{
    [Header("Scene and entrypoint mapped to Shift + F key (+1)")]
    public List<SceneEntryPoint> shift_F_KeySceneSwitcher = new List<SceneEntryPoint>(12);

    [Header("Give this item when item cheat is executed")]
    public InventoryItemType giveItem = InventoryItemType.BATTERY_01;

    /// <summary>
    /// Tracks progress through one sequence of single-bit button flags. Finishing the sequence
    /// toggles the configuration flag, runs the action, or does both if both are set.
    /// </summary>
    private class CheatCode
    {
        private byte[] code;
        /// <summary>
        /// Index of the next expected button; it returns to 0 on a wrong press or on completion.
        /// </summary>
        private int unlockIndex;
        private ValueStore<bool> config;
        public Action action;

        public CheatCode(ValueStore<bool> config, params byte[] code)
        {
            this.code = code;
            this.config = config;
        }

        public CheatCode(Action action, params byte[] code)
        {
            this.code = code;
            this.action = action;
        }

        /// <summary>
        /// Frames with no press leave progress alone. A frame with presses advances progress if the
        /// expected button is among them and otherwise restarts it. For code DOWN, DOWN, DODGE,
        /// pressing DOWN three times resets at the third press, and that press does not count as a
        /// fresh first step.
        /// </summary>
        public void CheckForUnlock(byte inputStates)
        {
            // With neither a flag nor an action, finishing the code would do nothing, so input is
            // ignored.
            if (config == null && action == null) return;
            if (inputStates > 0)
            {
                // check if we pressed the correct button
                if (IsDown(code[unlockIndex], inputStates))
                {
                    unlockIndex++;
                }
                else
                {
                    unlockIndex = 0;
                }

                // a cheat is unlocked by arriving at the end of the code
                if (unlockIndex == code.Length)
                {
                    // On completion, the code applies its effect, reports analytics and resets so
                    // it can be entered again, then gives glow and vibration feedback.
                    if (config != null) config.Value = !config.Value;
                    if (action != null) action();
                    AnalyticsManager.SendEvent(Analytic.CheatsActivated);
                    unlockIndex = 0;
                    PlayerManager.PlayerAppearance.glow.Glow();
                    InputManager.Vibrate(Vibration.CreateVibration(), 1, PlayDirection.Forward);
                }
            }
        }

        /// <summary>
        /// Checks if the key is down
        /// </summary>
        /// <param name="key">The key to get the state of</param>
        /// <returns>A boolean that indicates whether the key is down</returns>
        private bool IsDown(byte key, byte inputStates)
        {
            // Only the eight single-bit constants can match. Any other byte in a code, including a
            // combination of bits, returns false, so progress can never pass that step.
            switch (key)
            {
                case UP:
                    return (inputStates & UP) > 0;
                case DOWN:
                    return (inputStates & DOWN) > 0;
                case LEFT:
                    return (inputStates & LEFT) > 0;
                case RIGHT:
                    return (inputStates & RIGHT) > 0;
                case DODGE:
                    return (inputStates & DODGE) > 0;
                case ATTACK:
                    return (inputStates & ATTACK) > 0;
                case OPENINVENTORY:
                    return (inputStates & OPENINVENTORY) > 0;
                case USE:
                    return (inputStates & USE) > 0;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Describes a reflected cheat: its display name, its negative ID and the delegate that runs
    /// it.
    /// </summary>
    public class CheatInfo
    {
        public string name;
        public int ID;
        public Action method;

        public CheatInfo(string name, int id, Action method)
        {
            this.name = name;
            this.ID = id;
            this.method = method;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Filled by InitializeCheats and polled every frame by CheckForUnlock.
    /// </summary>
    private List<CheatCode> cheatList = new List<CheatCode>();

    /// <summary>
    /// Each constant holds one bit. GetInputStates passes the bit positions 0 to 7 in the same
    /// order, Up through Use.
    /// </summary>
    private const byte UP = 0b00000001;
    private const byte DOWN = 0b00000010;
    private const byte LEFT = 0b00000100;
    private const byte RIGHT = 0b00001000;
    private const byte DODGE = 0b00010000;
    private const byte ATTACK = 0b00100000;
    private const byte OPENINVENTORY = 0b01000000;
    private const byte USE = 0b10000000;


    private Camera sceneCam;
    DebugMoveCharacter mover;

    /// <summary>
    /// Keyed by negative IDs and filled once by the static constructor, so every instance shares
    /// it.
    /// </summary>
    private static Dictionary<int, CheatInfo> cheatMethods = new Dictionary<int, CheatInfo>();

    /// <summary>
    /// Keeps only methods that return void and take no parameters, since they are wrapped as
    /// Action. IDs come from the position in the full method list, including skipped ones, so the
    /// third method found gets -3. An exception is logged and ends the scan, so methods after it
    /// are left out.
    /// </summary>
    static DeveloperCheats()
    {
        // Gather all cheats
        var bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        var methods = ReflectionUtility.GetMethodsWithAttribute<CheatAttribute>(typeof(DeveloperCheats).Assembly, bindingFlags).ToList();
        try
        {
            for (int i = 0; i < methods.Count; i++)
            {
                MethodInfo method = methods[i];
                if (method.ReturnType != typeof(void)) continue;
                if (method.GetParameters().Count() != 0) continue;
                CheatAttribute cheatAttribute = method.GetCustomAttribute<CheatAttribute>();
                if (cheatAttribute == null) continue;
                Action action = Delegate.CreateDelegate(typeof(Action), method) as Action;
                // Negative IDs keep cheats apart from regular item values; IsCheatItem and
                // UseCheatItem rely on the sign.
                var info = new CheatInfo(NicifyVariableName(method.Name), -(i + 1), action);
                cheatMethods[info.ID] = info;
            }
        }
        catch (Exception ex)
        {
            Log("Failed to set up cheats. Reason: {0}", ex);
        }
    }

    private ZaldeLix.Persistence.ValueStore<bool> CheatsEnabled;

    /// <summary>
    /// Set only in InitializeCheats and read as a bool in Update.
    /// </summary>
    private ZaldeLix.Persistence.ValueStore<bool> cheatsTeleport;

    /// <summary>
    /// Codes are registered unless the build metadata has a "cheats" entry that is false and no
    /// "cheats" command-line argument is given. A missing entry makes TryGetValue return false, so
    /// the codes are added.
    /// </summary>
    void InitializeCheats()
    {
        FigmentConfiguration configData = SaveManager.Configuration;
        cheatsTeleport = configData.CheatsTeleport;

        // This subscription comes before the build gate, so cheat items still follow the flag even
        // when no codes are registered.
        SaveManager.Configuration.CheatItemsActive.OnValueChanged += CheatItemsActiveChanged;

        // only add cheats if they are enabled in the build
        bool cheatsEnabled;
        if (ZaldeLix.Versioning.Version.Metadata.TryGetValue("cheats", out cheatsEnabled) && !cheatsEnabled)
        {
            if (!CommandLineArgumentUtility.ContainsArgument("cheats"))
            {
                return;
            }
        }
        // Cheat Codes

        AddCheat(configData.CheatPiper, DOWN, DOWN, DODGE, UP, UP, DODGE, USE);
        // Completing this code flips CheatItemsActive, which raises CheatItemsActiveChanged and
        // adds or removes every reflected cheat item.
        AddCheat(configData.CheatItemsActive,
            UP, UP, DOWN, DOWN,
            LEFT, RIGHT, LEFT, RIGHT,
            DODGE, ATTACK);
    }

    /// <summary>
    /// Wraps each reflected cheat as an inventory item with no world, then adds all of them or
    /// removes all of them to match the new flag value.
    /// </summary>
    void CheatItemsActiveChanged(bool active)
    {
        var methodKeys = cheatMethods.Keys;
        foreach (var key in methodKeys)
        {
            InventoryManager.InventoryItemWrapper item = new InventoryManager.InventoryItemWrapper(cheatMethods[key], World.None);
            if (active)
            {
                InventoryManager.Instance.AddInventoryItem(item, false);
            }
            else
            {
                InventoryManager.Instance.RemoveInventoryItem(item);
            }
        }
    }

    void AddCheat(ValueStore<bool> config, params byte[] code)
    {
        cheatList.Add(new CheatCode(config, code));
    }

    void AddCheat(Action action, params byte[] code)
    {
        cheatList.Add(new CheatCode(action, code));
    }

    /// <summary>
    /// Packs this frame's WasPressed states into one byte. C# evaluates arguments left to right, so
    /// the innermost call (Up) takes index 0 and the outermost (Use) takes 7, matching the flag
    /// constants.
    /// </summary>
    public byte GetInputStates()
    {
        InputAction action = InputManager.GameAction;
        byte inputStates = 0;
        int index = 0;
        // Get inputstates
        return BooleanPacker.Set(
            BooleanPacker.Set(
                BooleanPacker.Set(
                    BooleanPacker.Set(
                        BooleanPacker.Set(
                            BooleanPacker.Set(
                                BooleanPacker.Set(
                                    BooleanPacker.Set(inputStates, index++, action.Up.WasPressed),
                                        index++, action.Down.WasPressed),
                                    index++, action.Left.WasPressed),
                                index++, action.Right.WasPressed),
                            index++, action.Dodge.WasPressed),
                        index++, action.Attack.WasPressed),
                    index++, action.OpenInventory.WasPressed),
                index++, action.Use.WasPressed);
    }

    private void Start()
    {
        // ExecuteInEditMode makes Start run in the editor as well, so everything here is limited
        // to play mode.
        if (Application.isPlaying)
        {
            // Runs before the parent check, so codes and the flag subscription exist even on an
            // object that is deactivated next.
            InitializeCheats();
            // dev cheats only for moveable character
            if (transform.parent != null && PlayerManager.IsPlayer(transform.parent))
            {
                return;
            }
            // not useable
            this.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        CheckForUnlock();

        // isPlaying is tested first, so in edit mode cheatsTeleport, which is only assigned in
        // play mode, is never read.
        if (Application.isPlaying && cheatsTeleport)
        {
            if (UnityEngine.Input.GetMouseButtonDown(GetTeleportButton()))
            {
                Teleporter.DebugTeleportablesToMouse();
            }
        }
    }
    private static int GetTeleportButton()
    {
        // Mouse button index 3, passed to Input.GetMouseButtonDown.
        return 3;
    }

    private void CheckForUnlock()
    {
        if (!Application.isPlaying) return;

        byte inputStates = GetInputStates();
        // The same input byte goes to every code each frame, so all codes advance independently on
        // one press.
        for (int i = 0; i < cheatList.Count; i++)
        {
            cheatList[i].CheckForUnlock(inputStates);
        }
    }
    internal static bool UseCheatItem(InventoryItemType activeItem)
    {
        // Inventory item values are cast straight to cheat IDs, so only negative item values can
        // match.
        return UseCheatItem((int)activeItem);
    }
    private static bool UseCheatItem(int id)
    {
        CheatInfo info = null;

        // Returns false without side effects when the ID is not a reflected cheat.
        if (cheatMethods.TryGetValue(id, out info))
        {
            Debug.Log($"Used cheat: {info}");
            info.method();
            return true;
        }
        return false;
    }

    #region Cheats

    [Cheat]
    static void PreviousLevel()
    {
        // Loads the scene whose identifier value is one below the current one.
        SceneManager.LoadScene((SceneIdentifier)((int)SceneManager.Scene - 1), SceneManager.LoadMode.UseLoadscreen, true);
    }

    [Cheat]
    static void NextLevel()
    {
        SceneManager.LoadScene((SceneIdentifier)((int)SceneManager.Scene + 1), SceneManager.LoadMode.UseLoadscreen, true);
    }

    [Cheat]
    static void ToggleTeleport()
    {
        SaveManager.Configuration.CheatsTeleport.Value = !SaveManager.Configuration.CheatsTeleport;
    }

    [Cheat]
    static void PrintVariables()
    {

        foreach (var v in (Variable[])Enum.GetValues(typeof(Variable)))
        {
            UnityEngine.Debug.Log($"{v}: {VariableManager.Get(v)}");
        }
    }

    static void ToggleUI()
    {
        // Can't use PlayerPrefs bool,
        // because it returns false if not found
        string key = "UIEnabled";
        bool value = true;
        if (PersistenceManager.LocalStorage.TryGetBool(key, out bool stored)) value = stored;
        // With no stored value the UI counts as enabled, so the first call turns it off.
        value = !value;
        PersistenceManager.LocalStorage.SetBool(key, value);
        IngameUIManager.UIEnabled = value;
    }

    static void GiveAll()
    {
        foreach (var v in (InventoryItemType[])Enum.GetValues(typeof(InventoryItemType)))
        {
            InventoryManager.Instance.AddInventoryItem(v, false);
        }
    }

    [Cheat]
    static void ToggleTurboMode()
    {
        // Switches between time scale 1 and 3; any other current value goes to 1.
        TimeManager.defaultTimeScale = TimeManager.defaultTimeScale == 1 ? 3 : 1;
    }

    static void ToggleInvincibility()
    {
        SaveManager.Configuration.CheatInvulnerability.Value = !SaveManager.Configuration.CheatInvulnerability;
    }

    [Cheat]
    static void GiveWhatYouNeed()
    {
        // Each link from player to interactable to receiver is checked, and a missing one makes
        // the call do nothing.
        if (PlayerManager.PlayerExists)
        {
            PlayerInteract interact = PlayerManager.Interact;
            if (interact != null)
            {
                var interactable = interact.NearestInteractable;
                if (interactable != null)
                {
                    var receiver = interactable.itemReceiver;

                    if (receiver != null)
                    {
                        foreach (var v in (InventoryItemType[])Enum.GetValues(typeof(InventoryItemType)))
                        {
                            // Items are tried in enum order, and only the first missing item the
                            // receiver accepts is given, so each call adds at most one.
                            if (!InventoryManager.Instance.Items.Contains(v) && receiver.CanUse(v))
                            {
                                InventoryManager.Instance.AddInventoryItem(v, false);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    internal static bool IsCheatItem(InventoryItemType itemType)
    {
        // Matches the negative IDs assigned to reflected cheats.
        return itemType < 0;
    }

    internal static string NicifyCheatItem(int v)
    {
        CheatInfo info = null;
        if (cheatMethods.TryGetValue(v, out info))
        {
            return info.name;
        }
        // Unknown IDs fall back to the number itself as text.
        return v.ToString();
    }

    internal static string NicifyVariableName(string v)
    {
        // Inserts a space where an uppercase run meets a capitalised word, before an uppercase
        // letter that follows a non-uppercase one, and between a letter and a non-letter. For
        // example, "ToggleTurboMode" becomes "Toggle Turbo Mode" and "GiveXP" becomes "Give XP".
        return Regex.Replace(v, @"
                (?<=[A-Z])(?=[A-Z][a-z]) |
                 (?<=[^A-Z])(?=[A-Z]) |
                 (?<=[A-Za-z])(?=[^A-Za-z])", " ", RegexOptions.IgnorePatternWhitespace);
    }

    static void GiveBatteries()
    {
        InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_01, false);
        InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_02, false);
        InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_03, false);
        InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_04, false);
        InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_05, false);
        InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_EMPTY, false);
    }

    static void ReloadScene()
    {
        SceneManager.RestartScene();
    }

    static void GiveXP()
    {
        PlayerManager.Health.XP += 30;
    }

    static void KillPlayer()
    {
        PlayerManager.Health.Hit(Int32.MaxValue, DamageType.PlayerSword);
    }

    static void HurtPlayer()
    {
        PlayerManager.Health.Hit(1, DamageType.PlayerSword);
    }

    static void HealPlayer()
    {
        PlayerManager.Health.Heal(1);
    }

    [Cheat]
    static void ToggleInvulnerable()
    {
        SaveManager.Configuration.CheatInvulnerability.Value = !SaveManager.Configuration.CheatInvulnerability.Value;
        SaveManager.Configuration.CheatInvulnerability.Save();
    }

    static void TogglePiper()
    {
        SaveManager.Configuration.CheatPiper.Value = !SaveManager.Configuration.CheatPiper.Value;
        SaveManager.Configuration.CheatPiper.Save();
    }

    static void MoveCameraToTarget()
    {
        CameraManager.CameraController.Warp();
    }

    static void SpawnTooth()
    {
        foreach (var instance in GameObject.FindObjectsOfType<FallingToothMelodyZone>())
        {
            instance.SpawnTooth();
        }
    }

    [Cheat]
    static void FlushToDisk()
    {
        if (SaveManager.Instance.ForceFlushToDisk())
        {
            UnityEngine.Debug.Log("Force flushed to disk");
        }
    }
    [Cheat]
    static void Save()
    {
        SaveManager.Instance.Save();
    }

    [Cheat]
    static void RandomTrophyProgress()
    {
        var unlocked = Achievement.GetAllAchievements().Values.Where(a => !a.IsAchieved).ToList();
        var index = UnityEngine.Random.Range(0, unlocked.Count);
        var achievement = unlocked[index];
        // Random.Range with int arguments excludes its maximum, so with 6 steps left this adds 1
        // to 5 steps.
        var steps = UnityEngine.Random.Range(1, achievement.progressSteps - achievement.progress);

        AchievementManager.Instance.AddProgress(achievement.ID, steps);
    }

    [Cheat]
    static void RandomTrophyComplete()
    {
        var unlocked = Achievement.GetAllAchievements().Values.Where(a => !a.IsAchieved).ToList();
        var index = UnityEngine.Random.Range(0, unlocked.Count);
        var achievement = unlocked[index];
        // Ignores existing progress: with progressSteps 10 this adds 1 to 9 steps.
        var steps = UnityEngine.Random.Range(1, achievement.progressSteps);

        AchievementManager.Instance.AddProgress(achievement.ID, steps);
    }
    static void Load()
    {
        SaveManager.Instance.LoadAsync();
    }

    static void RestartGame()
    {
        SceneManager.LoadScene(SceneEntryPoint.W01_L01_E01, SceneManager.LoadMode.UseLoadscreen, true);
    }


    #endregion

    /// <summary>
    /// Logs to unity console with the prefix [DeveloperCheats]
    /// </summary>
    /// <param name="format"> Format the way you can use <see cref="Debug.Log"/></param>
    public static void Log(string format, params object[] parameters)
    {
        // The message is built with string.Format before the prefix is added, so placeholders
        // follow its rules. The static constructor uses this to report a failed cheat scan.
        Debug.Log($"[{nameof(DeveloperCheats)}] {string.Format(format, parameters)}");
    }
}
