/*
 * Keeps the set of engaged combatants and a flag that is true while the set is non-empty.
 * CombatChanged is raised only when that flag flips, and the interpolator is driven toward 1 in
 * combat and 0 out of it. The manager can be created asynchronously, so subscribers that arrive
 * before it exists wait in a static list that Initialize drains. Save loading clears the set
 * before the load and snaps the interpolator to the current state afterwards.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;
using Utility = ZaldeLix.Utility;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Tracks the combatants engaged with the player and whether combat is active.
/// </summary>
public sealed class CombatManager : MonoBehaviour
{
    private static CombatManager instance;

    public TInterpolator combatInterpolator;

    private HashSet<ICombatant> combatants;
    private bool inCombat;

    private SafeAction<CombatChangedEventArgs> combatChanged = new SafeAction<CombatChangedEventArgs>();

    /// <summary>
    /// Static so queued handlers outlive the missing manager; cleared once Initialize subscribes
    /// them.
    /// </summary>
    private static readonly List<Action<CombatChangedEventArgs>> pendingSubscribers = new List<Action<CombatChangedEventArgs>>();
    private static bool creatingInstance;

    public static event Action<CombatChangedEventArgs> CombatChanged
    {
        add
        {
            // Reading Instance may start creation; while that runs Instance is null and the
            // handler is queued instead.
            CombatManager manager = Instance;
            if (manager != null)
            {
                manager.combatChanged.Subscribe(value);
            }
            else
            {
                pendingSubscribers.Add(value);
            }
        }
        remove
        {
            // HasInstance is used here so unsubscribing never starts creating a manager.
            if (HasInstance)
            {
                Instance.combatChanged.Unsubscribe(value);
            }
            else
            {
                pendingSubscribers.Remove(value);
            }
        }
    }

    public static CombatManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    public static bool HasInstance => instance != null;

    public static void EnsureExistence()
    {
        if (instance != null || creatingInstance)
        {
            return;
        }

        // Fire-and-forget: when a manager must be created, Instance can return null until creation
        // completes, and repeated calls wait on the same creation.
        InstantiateManagerAsync();
    }

    private static async void InstantiateManagerAsync()
    {
        // Runs synchronously before any await, so a manager already in the scene is assigned and
        // initialized within the EnsureExistence call.
        CombatManager component = FindObjectOfType<CombatManager>();

        if (component == null)
        {
            creatingInstance = true;
            try
            {
                component = await ManagerManager.CreateManager<CombatManager>();
            }
            finally
            {
                // Cleared even if creation throws, so a later EnsureExistence can try again.
                creatingInstance = false;
            }
        }

        instance = component;
        component.Initialize();
    }

    private void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning("Multiple Combat Managers in scene.");
            Destroy(this);
        }
    }

    private void Initialize()
    {
        combatants = new HashSet<ICombatant>();

        foreach (Action<CombatChangedEventArgs> subscriber in pendingSubscribers)
        {
            combatChanged.Subscribe(subscriber);
        }
        pendingSubscribers.Clear();

        SaveManager.OnPreLoad += OnPreLoad;
        SaveManager.OnPostLoad += OnPostLoad;

        transform.parent = ManagerRoot.SceneRoot;
    }

    /// <summary>
    /// HasInstance is checked first so reading the flag never creates a manager.
    /// </summary>
    public static bool InCombat => HasInstance && Instance.inCombat;

    public HashSet<ICombatant> Combatants => combatants;

    private void OnPreLoad()
    {
        if (combatants != null)
        {
            combatants.Clear();
            UpdateInCombat();
        }
    }

    private void OnPostLoad()
    {
        // SetT places the interpolator at the current state at once, whereas UpdateInCombat only
        // sets a target to move toward.
        combatInterpolator.SetT(inCombat ? 1 : 0);
    }

    public void AddCombatant(ICombatant combatant)
    {
        // Example: adding the first combatant turns inCombat true and raises an entering event
        // with it; adding a second raises nothing; a duplicate is rejected by the set and raises
        // nothing.
        if (combatants.Add(combatant) && UpdateInCombat())
        {
            combatChanged.Invoke(CombatChangedEventArgs.Create(combatant));
        }
    }

    public void RemoveCombatant(ICombatant combatant)
    {
        // Raises an exit event with no exit type only when the last combatant leaves.
        if (combatants.Remove(combatant) && UpdateInCombat())
        {
            combatChanged.Invoke(CombatChangedEventArgs.Create(null, combatant));
        }
    }

    public void RemoveCombatant(ICombatant combatant, CombatExitType exitType)
    {
        if (combatants.Remove(combatant) && UpdateInCombat())
        {
            combatChanged.Invoke(CombatChangedEventArgs.Create(exitType, combatant));
        }
    }

    public void ResetCombatants()
    {
        // Clears the set without raising CombatChanged even when combat ends; only the
        // interpolator target changes.
        combatants.Clear();
        UpdateInCombat();
    }

    /// <summary>
    /// Returns true if the combat state changes.
    /// </summary>
    private bool UpdateInCombat()
    {
        bool newCombat = combatants.Count > 0;

        if (newCombat != inCombat)
        {
            inCombat = newCombat;

            combatInterpolator.SetTarget(inCombat ? 1 : 0);
            return true;
        }

        return false;
    }
}   
