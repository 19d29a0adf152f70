using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Class that can spawn orbs given the ping. Ping type should be int;
/// </summary>
public sealed class OrbSpawnPingable : PingableStateBehaviour
{
    //The mode in which the behaviors to spawn are used
    [Tooltip("The sequence the Spawn Infos should be used in")]
    public SequenceMode spawnSequenceMode;
    //The behavior to spawn
    [Tooltip("Array of the spawns this component can perform")]
    public OrbSpawnInfo[] spawnInfos;

    /// <summary>
    /// Orbs are placed and later rebuilt from this origin, so changing it between save and load
    /// moves restored orbs that have no stored destination.
    /// </summary>
    [Tooltip("If set, the position of the set transform will be used as the origin position for spawning orbs. If not set, orbs will spawn from the transform of this component")]
    public Transform positionOverride;

    [Tooltip("If true, the orbs will survive a game load. If false, they will not")]
    public bool persistOrbs;

    //A sequence that encompasses the spawns possible
    private Sequence<OrbSpawnInfo> spawnSequence;
    /// <summary>
    /// Each entry pairs the index into spawnInfos that produced the orb with its wrapper; the index
    /// is saved so a load can rebuild the orb with the same spawn info.
    /// </summary>
    private List<KeyValuePair<int, OrbWrapper>> orbs;


    private Vector3 Origin => positionOverride == null ? transform.position : positionOverride.position;

    protected override void Start()
    {
        base.Start();

        //Preallocate the orb spawns
        for (int i = 0; i < spawnInfos.Length; i++)
        {
            // One instance of each orb prefab is pooled up front so the first spawn does not have
            // to create it.
            spawnInfos[i].PreAllocate(1);
        }
    }

    private void Awake()
    {
        // Built in Awake rather than Start so the sequence and list exist before Start or any ping
        // can spawn or load orbs.
        spawnSequence = new Sequence<OrbSpawnInfo>(spawnInfos, spawnSequenceMode);
        orbs = new List<KeyValuePair<int, OrbWrapper>>();
    }

    private void Update()
    {
        //Update all the orbs
        for (int i = 0; i < orbs.Count; i++)
        {
            // Every orb keeps following the current origin while it jumps, so moving the origin
            // bends jumps already in flight.
            orbs[i].Value.Update(Origin);
        }
    }

    private void OnValidate()
    {
        if (spawnInfos != null)
        {
            for (int i = 0; i < spawnInfos.Length; i++)
            {
                spawnInfos[i].OnValidate();
            }
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Int)
            base.Ping(sender, parameter, animationDelay, index);
        else
            LogWrongTypeError(parameter);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Int)
            Spawn(parameter.intParameter);
        else
            LogWrongTypeError(parameter);
    }

    private void Spawn(int count)
    {
        for (int i = 0; i < count; i++)
            Spawn();
    }

    private void Spawn()
    {
        //Get the spawn info from the sequence
        int spawnIndex = spawnSequence.Index;
        // The index is read before Get advances the sequence, so this spawn uses the current entry
        // and the next one moves on.
        spawnSequence.Get(spawnSequenceMode);
        OrbSpawnInfo spawn = spawnInfos[spawnIndex];

        //Spawn the orb
        OrbWrapper wrapper = spawn.SpawnOrb(Origin);
        AddOrb(spawnIndex, wrapper);
    }

    private void AddOrb(int index, OrbWrapper orbWrapper)
    {
        orbs.Add(new KeyValuePair<int, OrbWrapper>(index, orbWrapper));

        //Remove the orb from the list when it's done
        orbWrapper.OnDespawned += OnOrbDespawn;
    }

    private void OnOrbDespawn(OrbWrapper orbWrapper)
    {
        //Get the orb in the list
        KeyValuePair<int, OrbWrapper>? wrapperKVP = null;
        foreach (var kvp in orbs)
        {
            if (kvp.Value == orbWrapper)
            {
                wrapperKVP = kvp;
                break;
            }
        }

        //Remove the orb from the lists
        if (wrapperKVP.HasValue)
        {
            // Removing by value matches both key and wrapper; a wrapper is added at most once per
            // spawn, so this removes only that entry.
            orbs.Remove(wrapperKVP.Value);
        }
    }

    private bool TestPosition(Vector3 position, GameObject prefab)
    {
        //Check if there is space for the orb at the given position
        return !prefab.Check(position);
    }

    /// <summary>
    /// Orbs spawned so far are freed before reading, so a load replaces the live orbs instead of
    /// adding to them.
    /// </summary>
    public override void SetState(IReader reader)
    {
        //Destroy the spawned orbs
        DestroyOrbs();

        // Reading must mirror GetState exactly: a count byte, then per orb a spawn index byte and
        // the orb data, then the sequence.
        if (persistOrbs)
        {
            //Read the orbs
            byte orbAmount = reader.ReadByte();
            for (int i = 0; i < orbAmount; i++)
            {
                // The stored index points into spawnInfos, so reordering or shortening that array
                // breaks orbs already in saves.
                int behaviorIndex = reader.ReadByte();

                OrbWrapper wrapper = OrbWrapper.Read(reader, Origin, spawnInfos[behaviorIndex]);
                AddOrb(behaviorIndex, wrapper);
            }

            //Read the sequence
            spawnSequence.SetState(reader);
        }
    }

    public override void GetState(IWriter writer)
    {
        if (persistOrbs)
        {
            //Write the amount of spawned orbs
            int orbAmount = orbs.Count;
            // The count is written as one byte, so it can only describe up to 255 orbs.
            writer.WriteByte(orbAmount);

            for (int i = 0; i < orbAmount; i++)
            {
                //Write the orb
                KeyValuePair<int, OrbWrapper> kvp = orbs[i];

                // Also one byte, so it only holds spawn info indices up to 255.
                writer.WriteByte(kvp.Key);
                kvp.Value.Write(writer);
            }

            //Write the sequence
            spawnSequence.GetState(writer);
        }
    }

    private void DestroyOrbs()
    {
        for (int i = 0; i < orbs.Count; i++)
        {
            orbs[i].Value.Free();
        }

        orbs.Clear();
    }
}
