/*
 * Builds the InControl action set for developer cheats and scene switching. The constructor
 * records the given input type, creates every action, then attaches default bindings. The
 * scene-switcher list holds one action for each modifier and function-key pair: twelve keys times
 * two modifiers, which gives twenty-four actions. The remaining cheats are bound mostly to digit
 * keys, F5, F9, the fourth mouse button and the gamepad stick buttons and bumpers.
 */
using InControl;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class EditorAction : PlayerActionSet
{
    /// <summary>
    /// Number of function keys per modifier. Multiplied by the length of modifiers, it sets the
    /// size of SceneSwitcher and the loop bounds in both Assign and SetDefaults.
    /// </summary>
    private const int FKEYS = 12;

    // cheat codes 
    public PlayerAction QuickSave { get; private set; }
    public PlayerAction QuickLoad { get; private set; }
    public PlayerAction Restart { get; private set; }
    public PlayerAction MoveCameraToTarget { get; private set; }
    public PlayerAction ReloadScene { get; private set; }
    public PlayerAction HealPlayer { get; private set; }
    public PlayerAction SpawnTooth { get; private set; }
    public PlayerAction KillPlayer { get; private set; }
    public PlayerAction HurtPlayer { get; private set; }
    public PlayerAction GiveXP { get; private set; }
    public PlayerAction GiveItem { get; private set; }
    public PlayerAction GiveAll { get; private set; }
    public PlayerAction GiveBatteries { get; private set; }
    public PlayerAction Teleport { get; private set; }
    public PlayerAction TeleportReady { get; private set; }
    public PlayerAction ToggleUI { get; private set; }
    public PlayerAction ToggleMusic { get; private set; }
    public PlayerAction PrintVariables { get; private set; }
    public PlayerAction FlushToDisk { get; private set; }
    public PlayerAction TurboMode { get; private set; }
    public PlayerAction Invincibility { get; private set; }
    public PlayerAction NextLevel { get; private set; }

    public PlayerAction CheatsEnabled { get; private set; }

    public List<PlayerAction> SceneSwitcher { get; private set; }
    
    /// <summary>
    /// Order matters: the first twelve scene-switcher actions take Shift and the next twelve take
    /// Control.
    /// </summary>
    Key[] modifiers = new[] { Key.Shift, Key.Control };

    public EditorAction(BindingSourceType inputType = BindingSourceType.None)
    {
        LastInputType = inputType;
        Assign();
        SetDefaults();
    }

    private void Assign()
    {
        // The list is rebuilt here, and SetDefaults indexes it from 0 to FKEYS * modifiers.Length
        // - 1, so it must hold exactly that many actions.
        SceneSwitcher = new List<PlayerAction>();

        for (var i = 0; i < (FKEYS * modifiers.Length); i++)
        {
            SceneSwitcher.Add(CreatePlayerAction("CHEAT_SCENE_BTN_" + i + 1));
        }

        QuickSave = CreatePlayerAction("CHEAT_QUICKSAVE");
        QuickLoad = CreatePlayerAction("CHEAT_QUICKLOAD");
        Restart = CreatePlayerAction("CHEAT_RESTART");
        MoveCameraToTarget = CreatePlayerAction("CHEAT_MOVECAMERATOTARGET");
        ReloadScene = CreatePlayerAction("CHEAT_RELOADSCENE");
        HealPlayer = CreatePlayerAction("CHEAT_HEALPLAYER");
        SpawnTooth = CreatePlayerAction("CHEAT_SPAWNTOOTH");
        KillPlayer = CreatePlayerAction("CHEAT_KILLPLAYER");
        HurtPlayer = CreatePlayerAction("CHEAT_HURTPLAYER");
        GiveXP = CreatePlayerAction("CHEAT_GIVEXP");
        GiveItem = CreatePlayerAction("CHEAT_GIVEITEM");
        GiveAll = CreatePlayerAction("CHEAT_GIVEALL");
        GiveBatteries = CreatePlayerAction("CHEAT_GIVEBATTERIES");
        Teleport = CreatePlayerAction("CHEAT_TELEPORT");
        TeleportReady = CreatePlayerAction("CHEAT_TELEPORT_READY");
        ToggleUI = CreatePlayerAction("CHEAT_TOGGLEUI");
        ToggleMusic = CreatePlayerAction("CHEAT_TOGGLEMUSIC");
        PrintVariables = CreatePlayerAction("CHEAT_PRINTVARIABLES");
        FlushToDisk = CreatePlayerAction("CHEAT_FLUSHTODISK");
        CheatsEnabled = CreatePlayerAction("CHEATS_ENABLED");
        TurboMode = CreatePlayerAction("TURBO_MODE");
        Invincibility = CreatePlayerAction("INVINCIBILITY");
        NextLevel = CreatePlayerAction("NEXT_LEVEL");
    }

    private void SetDefaults()
    {

        // Keeps every Key value whose name contains the letter F, in the order Enum.GetValues
        // returns them. The loop below only ever uses the first twelve entries.
        var fKeys = ((Key[])Enum.GetValues(typeof(Key))).Where(f => f.ToString().Contains("F")).ToList();
        int modifierCounter = 0;
        for (int i = 0; i < (FKEYS * modifiers.Length); i++)
        {
            // Trace: i = 0 to 11 pairs Shift with fKeys[0] to fKeys[11]. At i = 11, (11 + 1) % 12
            // is 0, so modifierCounter becomes 1. Then i = 12 to 23 pairs Control with fKeys[i -
            // 12], which again covers entries 0 to 11.
            SceneSwitcher[i].AddDefaultBinding(modifiers[modifierCounter], fKeys[i - (modifierCounter * FKEYS)]);

            // After i = 23 the counter reaches 2, but the loop ends there, so modifiers is never
            // indexed past its end.
            if ((i + 1) % FKEYS == 0 && modifierCounter < modifiers.Length)
                modifierCounter++;
        }

        // TurboMode and NextLevel take the gamepad bumpers; no other cheat here gets a bumper
        // default.
        TurboMode.AddDefaultBinding(InputControlType.LeftBumper);
        NextLevel.AddDefaultBinding(InputControlType.RightBumper);

        // cheat codes
        QuickSave.AddDefaultBinding(Key.F5);

        QuickLoad.AddDefaultBinding(Key.F9);
        // The unmodified digit keys 0 to 8 each trigger one cheat. Restart, MoveCameraToTarget,
        // ReloadScene, SpawnTooth, GiveAll, ToggleUI, ToggleMusic and CheatsEnabled get no default
        // binding in this method.
        KillPlayer.AddDefaultBinding(Key.Key1);
        HurtPlayer.AddDefaultBinding(Key.Key2);
        HealPlayer.AddDefaultBinding(Key.Key3);
        GiveXP.AddDefaultBinding(Key.Key4);
        GiveItem.AddDefaultBinding(Key.Key5);
        FlushToDisk.AddDefaultBinding(Key.Key6);
        Teleport.AddDefaultBinding(Key.Key0);
        // Teleport is the only cheat with two defaults, adding the fourth mouse button beside the
        // 0 key.
        Teleport.AddDefaultBinding(Mouse.Button4);
        PrintVariables.AddDefaultBinding(Key.Key7);
        GiveBatteries.AddDefaultBinding(Key.Key8);
        // The two stick-click buttons give TeleportReady and Invincibility a gamepad binding.
        TeleportReady.AddDefaultBinding(InputControlType.LeftStickButton);
        Invincibility.AddDefaultBinding(InputControlType.RightStickButton);
    }
}
