/*
 * Collects the hits the player lands during one attack and, when the attack ends, counts the
 * PlayerWindupSword hits and kills among them to ping two achievements. The instance is found or
 * created lazily. Hits registered before it exists are held in a static list and moved over once
 * EnsureExistence finishes. Initialize subscribes to the player's attack begin and end and to the
 * save preload event, and each of these handlers clears the list, so it only holds hits from the
 * current attack.
 */
using ZaldeLix.Identifiable;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.LegacyManagers;

public sealed class EnemyHitManager : MonoBehaviour
{
    public struct EnemyHit
    {
        public IHarmable harmable;
        public int damageTaken;
        public bool isKillingBlow;
        public DamageType damageType;

        public EnemyHit(IHarmable harmable, int damageTaken, bool wasKilled, DamageType damageType)
        {
            this.harmable = harmable;
            this.damageTaken = damageTaken;
            this.isKillingBlow = wasKilled;
            this.damageType = damageType;
        }
    }

    public AchievementPingable achievementHeavyKill;
    public AchievementPingable achievementHeavyHit;

    public int achievementHeavyKillAmount = 2;
    public int achievementHeavyHitAmount = 3;

    /// <summary>
    /// Hits recorded since the last attack began; emptied on begin, end and save preload.
    /// </summary>
    private List<EnemyHit> enemiesHit = new List<EnemyHit>(4);

    private static EnemyHitManager instance;
    private static bool isCreating;
    /// <summary>
    /// Static so hits can be kept while no instance exists yet; EnsureExistence drains it into the
    /// instance.
    /// </summary>
    private static readonly List<EnemyHit> pendingHits = new List<EnemyHit>(4);

    public static EnemyHitManager Instance
    {
        get
        {
            EnsureExistence();

            return instance;
        }
    }

    /// <summary>
    /// async void, so callers don't wait for it. While CreateManager is being awaited, isCreating
    /// blocks a second creation and instance stays null, so Instance returns null and RegisterHit
    /// buffers instead.
    /// </summary>
    public static async void EnsureExistence()
    {
        if (instance != null || isCreating)
        {
            return;
        }

        EnemyHitManager enemyHitManger = FindObjectOfType<EnemyHitManager>();

        if (enemyHitManger == null)
        {
            isCreating = true;
            enemyHitManger = await ManagerManager.CreateManager<EnemyHitManager>();
            isCreating = false;
        }

        instance = enemyHitManger;

        instance.Initialize();

        // Moves hits that arrived during creation into the new instance so none of them are
        // dropped.
        instance.enemiesHit.AddRange(pendingHits);
        pendingHits.Clear();
    }

    /// <summary>
    /// Calls through Instance, so it may itself start creation; if no manager can be returned yet,
    /// the hit waits in pendingHits.
    /// </summary>
    public static void RegisterHit(EnemyHit hit)
    {
        EnemyHitManager manager = Instance;
        if (manager == null)
        {
            pendingHits.Add(hit);
            return;
        }

        manager.enemiesHit.Add(hit);
    }

    private void Initialize()
    {
        transform.parent = ManagerRoot.SceneRoot;

        // Without a player nothing is subscribed, and the hit list is then never cleared or
        // evaluated.
        if (PlayerManager.PlayerExists)
        {
            SaveManager.OnPreLoad += HandlePreLoad;

            PlayerManager.Fight.OnBeginAttack += HandleBeginAttack;
            PlayerManager.Fight.OnEndAttack += HandleEndAttack;
        }
    }

    private void HandlePreLoad()
    {
        enemiesHit.Clear();
    }

    /// <summary>
    /// Only PlayerWindupSword hits count. For example, two windup hits that both kill give killNum
    /// 2, which meets the default heavy-kill amount of 2, but hitNum 2 stays below the default
    /// heavy-hit amount of 3.
    /// </summary>
    private void HandleEndAttack()
    {
        int killNum = 0;
        int hitNum = 0;
        foreach (var enemy in enemiesHit)
        {
            if (enemy.damageType == DamageType.PlayerWindupSword)
            {
                hitNum++;
                if (enemy.isKillingBlow)
                {
                    killNum++;
                }
            }
        }

        if (killNum >= this.achievementHeavyKillAmount)
        {
            this.achievementHeavyKill.SetProgress(1);
        }
        if (hitNum >= this.achievementHeavyHitAmount)
        {
            this.achievementHeavyHit.SetProgress(1);
        }

        enemiesHit.Clear();
    }

    private void HandleBeginAttack()
    {
        enemiesHit.Clear();
    }

    /// <summary>
    /// Adds straight to this instance's list, skipping the pending buffer that RegisterHit uses.
    /// </summary>
    public void EnemyWasHit(EnemyHit enemy)
    {
        enemiesHit.Add(enemy);
    }
}
