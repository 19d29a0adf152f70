/*
 * Rewrites save data by reading serialized object records out of scene save chunks, changing a few
 * fields, and writing them back, and by advancing achievement progress kept in a global chunk.
 * Each nested Info class mirrors one record's binary layout, with a static Read and usually a
 * Write that handle fields in the same order, so a record read and then written keeps its layout.
 * SetAchievementsNotReceived takes the global chunk stored under key -1, then runs the
 * collectible, knock and rat steps on one scene chunk. Each step checks specific records by id
 * and, when a condition holds, reads the whole achievement list from record -25 of the global
 * chunk, raises progress, and writes the list back. Some steps also clear a relay's Transmit flag
 * in the scene chunk.
 */
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SaveVersion4Utility
{
    /// <summary>
    /// One achievement entry, stored as three Int32 values in the order Id, Progress,
    /// ProgressSteps; Read and Write must keep that order.
    /// </summary>
    public class AchievementInfo
    {
        public int Id { get; set; }
        public int Progress { get; set; }
        public int ProgressSteps { get; set; }

        AchievementInfo(int id, int progress, int progressSteps)
        {
            Id = id;
            Progress = progress;
            ProgressSteps = progressSteps;
        }

        public static AchievementInfo Read(IReader reader)
        {
            return new AchievementInfo(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        public void Write(IWriter writer)
        {
            writer.Write(Id);
            writer.Write(Progress);
            writer.Write(ProgressSteps);
        }
    }

    /// <summary>
    /// A cycling relay record: Index is stored as a single byte, followed by the Transmit bool.
    /// </summary>
    public class CycleRelayPingableInfo
    {
        public int Index { get; set; }
        public bool Transmit { get; set; }

        CycleRelayPingableInfo(int index, bool transmit)
        {
            Index = index;
            Transmit = transmit;
        }

        /// <summary>
        /// Index goes through ReadByte here and WriteByte in Write, so only values that fit in one
        /// byte survive a round trip.
        /// </summary>
        public static CycleRelayPingableInfo Read(IReader reader)
        {
            return new CycleRelayPingableInfo(reader.ReadByte(), reader.ReadBoolean());
        }

        public void Write(IWriter writer)
        {
            writer.WriteByte(Index);
            writer.Write(Transmit);
        }
    }

    /// <summary>
    /// A relay record that holds only two flags, both stored through the
    /// BooleanReader/BooleanWriter pair.
    /// </summary>
    public class PingableRelayInfo
    {
        public bool Transmit { get; set; }
        public bool TargetsActivated { get; set; }

        PingableRelayInfo(bool transmit, bool targetsActivated)
        {
            Transmit = transmit;
            TargetsActivated = targetsActivated;
        }

        public static PingableRelayInfo Read(IReader reader)
        {
            // Both flags come from the same BooleanReader, in the order Transmit then
            // TargetsActivated, matching the order Write uses.
            BooleanReader booleanReader = new BooleanReader(reader);
            return new PingableRelayInfo(booleanReader.Read(), booleanReader.Read());
        }

        public void Write(IWriter writer)
        {
            BooleanWriter booleanWriter = new BooleanWriter(writer);
            booleanWriter.Write(Transmit);
            booleanWriter.Write(TargetsActivated);
            // Close follows the last flag, so both flags are handed to the underlying writer
            // before Write returns.
            booleanWriter.Close();
        }
    }

    /// <summary>
    /// Animator snapshot: all layer states come first, then one value per parameter. Neither the
    /// layer count nor the parameter types are stored in the stream, so callers must pass the same
    /// counts and types the data was written with.
    /// </summary>
    public class AnimatorInfo
    {
        public LayerState[] LayerStates { get; set; }
        public ParameterValue[] ParameterValues { get; set; }
        public UnityEngine.AnimatorControllerParameterType[] ParameterTypes { get; set; }

        public AnimatorInfo(LayerState[] layerStates, ParameterValue[] parameterValues, UnityEngine.AnimatorControllerParameterType[] parameterTypes)
        {
            LayerStates = layerStates;
            ParameterValues = parameterValues;
            ParameterTypes = parameterTypes;
        }

        /// <summary>
        /// parameterTypes is kept on the result so Write can choose each value's encoding later
        /// without the caller passing the types again.
        /// </summary>
        public static AnimatorInfo Read(IReader reader, int layerCount, UnityEngine.AnimatorControllerParameterType[] parameterTypes)
        {
            LayerState[] layerStates = ReadLayerStates(reader, layerCount);
            ParameterValue[] parameterValues = ReadParameterValues(reader, parameterTypes);
            return new AnimatorInfo(layerStates, parameterValues, parameterTypes);
        }

        /// <summary>
        /// The result has one slot per entry in parameterTypes, in the same order, so a wrong or
        /// reordered type list misreads every value after the first mismatch.
        /// </summary>
        public static ParameterValue[] ReadParameterValues(IReader reader, UnityEngine.AnimatorControllerParameterType[] parameterTypes)
        {
            ParameterValue[] parameterValues = new ParameterValue[parameterTypes.Length];
            for (int i = 0; i < parameterValues.Length; i++)
            {
                // Bool and Trigger share the boolean encoding. Float reads a single and Int an
                // Int32, and only the matching field of the ParameterValue is set.
                switch (parameterTypes[i])
                {
                    case UnityEngine.AnimatorControllerParameterType.Bool:
                    case UnityEngine.AnimatorControllerParameterType.Trigger:
                        parameterValues[i] = new ParameterValue(reader.ReadBoolean());
                        break;
                    case UnityEngine.AnimatorControllerParameterType.Float:
                        parameterValues[i] = new ParameterValue(reader.ReadSingle());
                        break;
                    case UnityEngine.AnimatorControllerParameterType.Int:
                        parameterValues[i] = new ParameterValue(reader.ReadInt32());
                        break;
                }
            }
            return parameterValues;
        }

        /// <summary>
        /// layerCount decides how many LayerState records are consumed. Zero yields an empty array
        /// and reads nothing.
        /// </summary>
        public static LayerState[] ReadLayerStates(IReader reader, int layerCount)
        {
            LayerState[] layerStates = new LayerState[layerCount];
            for (int i = 0; i < layerCount; i++)
            {
                layerStates[i] = LayerState.Read(reader);
            }
            return layerStates;
        }

        public void Write(IWriter writer)
        {
            WriteLayerStates(writer, LayerStates);
            WriteParameterValues(writer, ParameterValues, ParameterTypes);
        }

        /// <summary>
        /// Writes exactly layerStates.Length records with no count prefix; the reader relies on the
        /// caller-supplied layer count instead.
        /// </summary>
        public static void WriteLayerStates(IWriter writer, LayerState[] layerStates)
        {
            for (int i = 0; i < layerStates.Length; i++)
            {
                layerStates[i].Write(writer);
            }
        }

        /// <summary>
        /// Loops over parameterValues and indexes parameterTypes at the same position, so the types
        /// array must be at least as long as the values array.
        /// </summary>
        public static void WriteParameterValues(IWriter writer, ParameterValue[] parameterValues, UnityEngine.AnimatorControllerParameterType[] parameterTypes)
        {
            for (int i = 0; i < parameterValues.Length; i++)
            {
                switch (parameterTypes[i])
                {
                    case UnityEngine.AnimatorControllerParameterType.Bool:
                    case UnityEngine.AnimatorControllerParameterType.Trigger:
                        writer.Write(parameterValues[i].BoolValue);
                        break;
                    case UnityEngine.AnimatorControllerParameterType.Float:
                        writer.Write(parameterValues[i].FloatValue);
                        break;
                    case UnityEngine.AnimatorControllerParameterType.Int:
                        writer.Write(parameterValues[i].IntValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Holds one parameter value; only the field that matches the constructor used is set, and
        /// the others keep their defaults.
        /// </summary>
        public class ParameterValue
        {
            public bool BoolValue { get; set; }
            public float FloatValue { get; set; }
            public int IntValue { get; set; }

            public ParameterValue(bool value)
            {
                BoolValue = value;
            }

            public ParameterValue(float value)
            {
                FloatValue = value;
            }

            public ParameterValue(int value)
            {
                IntValue = value;
            }
        }

        /// <summary>
        /// One animator layer: weight, current state, and an optional transition made of the time
        /// remaining plus the next state.
        /// </summary>
        public class LayerState
        {
            public float LayerWeight { get; set; }
            public AnimationState CurrentState { get; set; }
            public float? TransitionRemaining { get; set; }
            public AnimationState NextState { get; set; }

            LayerState()
            {
            }

            /// <summary>
            /// Layout: single weight, current AnimationState, a presence bool, then remaining time
            /// and next state only when that bool is true.
            /// </summary>
            public static LayerState Read(IReader reader)
            {
                LayerState state = new LayerState();
                state.LayerWeight = reader.ReadSingle();
                state.CurrentState = AnimationState.Read(reader);
                // When the flag is false, neither TransitionRemaining nor NextState is in the
                // stream, and both come back null.
                if (reader.ReadBoolean())
                {
                    state.TransitionRemaining = reader.ReadSingle();
                    state.NextState = AnimationState.Read(reader);
                }
                else
                {
                    state.TransitionRemaining = null;
                    state.NextState = null;
                }
                return state;
            }

            /// <summary>
            /// Write emits the presence bool that Read expects, so output from this method lines
            /// up with Read's layout.
            /// </summary>
            public void Write(IWriter writer)
            {
                writer.Write(LayerWeight);
                // CurrentState must be non-null here. NextState must be non-null whenever
                // TransitionRemaining has a value, because it is written without a check.
                CurrentState.Write(writer);
                writer.Write(TransitionRemaining.HasValue);
                if (TransitionRemaining.HasValue)
                {
                    writer.Write(TransitionRemaining.Value);
                    NextState.Write(writer);
                }
            }

            /// <summary>
            /// One playing animation state stored as an Int32 hash followed by a single normalized
            /// time.
            /// </summary>
            public class AnimationState
            {
                public int ShortNameHash { get; set; }
                public float NormalizedTime { get; set; }

                public AnimationState(int shortNameHash, float normalizedTime)
                {
                    ShortNameHash = shortNameHash;
                    NormalizedTime = normalizedTime;
                }

                public static AnimationState Read(IReader reader)
                {
                    return new AnimationState(reader.ReadInt32(), reader.ReadSingle());
                }

                public void Write(IWriter writer)
                {
                    writer.Write(ShortNameHash);
                    writer.Write(NormalizedTime);
                }
            }
        }
    }

    /// <summary>
    /// Both fields are optional. Two presence flags are stored first, then only the values that are
    /// present.
    /// </summary>
    public class DeathOrbSpawnerInfo
    {
        public int? SpawnedOrbsCount { get; set; }
        public Vector3? DeathPosition { get; set; }

        DeathOrbSpawnerInfo(int? spawnedOrbsCount, Vector3? deathPosition)
        {
            SpawnedOrbsCount = spawnedOrbsCount;
            DeathPosition = deathPosition;
        }

        /// <summary>
        /// Both flags are read before either value, because Write packs both flags together ahead
        /// of the optional data.
        /// </summary>
        public static DeathOrbSpawnerInfo Read(IReader reader)
        {
            BooleanReader bReader = new BooleanReader(reader);
            bool hasSpawnedOrbsCount = bReader.Read();
            bool hasDeathPosition = bReader.Read();
            int? spawnedOrbsCount;
            if (hasSpawnedOrbsCount)
            {
                // The count is stored as one byte, so it is read back with ReadByte.
                spawnedOrbsCount = reader.ReadByte();
            }
            else
            {
                spawnedOrbsCount = null;
            }
            Vector3? deathPosition;
            if (hasDeathPosition)
            {
                deathPosition = reader.ReadVector3();
            }
            else
            {
                deathPosition = null;
            }
            return new DeathOrbSpawnerInfo(spawnedOrbsCount, deathPosition);
        }

        /// <summary>
        /// Layout matches Read: two presence flags, then the orb count if present, then the
        /// position if present.
        /// </summary>
        public void Write(IWriter writer)
        {
            BooleanWriter bWriter = new BooleanWriter(writer);
            bWriter.Write(SpawnedOrbsCount.HasValue);
            bWriter.Write(DeathPosition.HasValue);
            // Close comes after the flags and before the optional values, keeping the flag data
            // ahead of the values in the stream, as Read expects.
            bWriter.Close();
            if (SpawnedOrbsCount.HasValue)
            {
                writer.WriteByte(SpawnedOrbsCount.Value);
            }
            if (DeathPosition.HasValue)
            {
                writer.Write(DeathPosition.Value);
            }
        }
    }

    /// <summary>
    /// Ground effect state: three flags, a single free delay, then a nested interpolator record.
    /// </summary>
    public class GroundEffectInstanceInfo
    {
        public bool ToBeFreed { get; set; }
        public bool WairForHiding { get; set; }
        public bool ForwardReached { get; set; }
        public float FreeDelay { get; set; }
        public TInterpolatorInfo Interpolator { get; set; }

        public static GroundEffectInstanceInfo Read(IReader reader)
        {
            GroundEffectInstanceInfo readResult = new GroundEffectInstanceInfo();
            BooleanReader bReader = new BooleanReader(reader);
            readResult.ToBeFreed = bReader.Read();
            readResult.WairForHiding = bReader.Read();
            readResult.ForwardReached = bReader.Read();
            // FreeDelay is read from the plain reader after the three packed flags, matching
            // Write, which closes its BooleanWriter before writing FreeDelay.
            readResult.FreeDelay = reader.ReadSingle();
            readResult.Interpolator = TInterpolatorInfo.Read(reader);
            return readResult;
        }

        public void Write(IWriter writer)
        {
            BooleanWriter bWriter = new BooleanWriter(writer);
            bWriter.Write(ToBeFreed);
            bWriter.Write(WairForHiding);
            bWriter.Write(ForwardReached);
            bWriter.Close();
            writer.Write(FreeDelay);
            // Interpolator must be non-null here, since it is written unconditionally.
            Interpolator.Write(writer);
        }
    }

    /// <summary>
    /// Interpolator state packed into one flag byte plus up to two optional singles; T and TargetT
    /// are omitted from the stream whenever they are exactly 0 or 1.
    /// </summary>
    public class TInterpolatorInfo
    {
        public enum TInterpolatorState
        {
            Stopped,
            MovingForward,
            MovingBackwards,
            ForwardReached,
            BackwardsReached,
        }

        public bool IsMoving { get; set; }
        public float T { get; set; }
        public float TargetT { get; set; }
        public TInterpolatorState State { get; set; }

        TInterpolatorInfo()
        {
        }

        public static TInterpolatorInfo Read(IReader reader)
        {
            TInterpolatorInfo readResult = new TInterpolatorInfo();
            // All flags and the state share this one byte; any T or TargetT singles follow it.
            byte booleanPacker = reader.ReadByte();
            // Flag 0 means T was exactly 0 or 1, and flag 1 then picks which; otherwise a full
            // single follows.
            if (BooleanPacker.Get(booleanPacker, 0))
            {
                readResult.T = BooleanPacker.Get(booleanPacker, 1) ? 1f : 0f;
            }
            else
            {
                readResult.T = reader.ReadSingle();
            }
            // TargetT is only stored while moving; when not moving, Read sets TargetT equal to T
            // rather than reading it.
            readResult.IsMoving = BooleanPacker.Get(booleanPacker, 2);
            if (readResult.IsMoving)
            {
                if (BooleanPacker.Get(booleanPacker, 3))
                {
                    readResult.TargetT = BooleanPacker.Get(booleanPacker, 4) ? 1f : 0f;
                }
                else
                {
                    readResult.TargetT = reader.ReadSingle();
                }
            }
            else
            {
                readResult.TargetT = readResult.T;
            }
            // State is unpacked with the same position and width arguments, 5 and 3, that Write
            // uses with BooleanPacker.Set.
            readResult.State = (TInterpolatorState)BooleanPacker.Get(booleanPacker, 5, 3);
            return readResult;
        }

        /// <summary>
        /// Example: T = 0.5, IsMoving true, TargetT = 1 sets flags 1 through 4 and leaves flag 0
        /// clear. It writes the byte and then 0.5; TargetT is not written because flag 3 with flag
        /// 4 already encodes 1.
        /// </summary>
        public void Write(IWriter writer)
        {
            byte booleanPacker = 0;
            bool tIsZeroOrOne = T == 0 || T == 1;
            booleanPacker = BooleanPacker.Set(booleanPacker, 0, tIsZeroOrOne);
            // Flag 1 is set for any nonzero T, so for T = 1 it decodes to 1f. When flag 0 is
            // clear, Read ignores flag 1.
            booleanPacker = BooleanPacker.Set(booleanPacker, 1, T != 0);
            booleanPacker = BooleanPacker.Set(booleanPacker, 2, IsMoving);
            bool targetTIsZeroOrOne = TargetT == 0 || TargetT == 1;
            booleanPacker = BooleanPacker.Set(booleanPacker, 3, targetTIsZeroOrOne);
            booleanPacker = BooleanPacker.Set(booleanPacker, 4, TargetT != 0);
            // State is packed into the same byte as the flags, using BooleanPacker.Set with
            // arguments 5 and 3.
            booleanPacker = BooleanPacker.Set(booleanPacker, 5, 3, (byte)State);
            writer.Write(booleanPacker);
            // The order here, T before TargetT, must match Read's order.
            if (!tIsZeroOrOne)
            {
                writer.Write(T);
            }
            if (IsMoving)
            {
                if (!targetTIsZeroOrOne)
                {
                    writer.Write(TargetT);
                }
            }
        }
    }

    /// <summary>
    /// Rat enemy record. Only a Read exists here; which optional fields are in the stream depends
    /// on the state, health, combat and cover values read before them.
    /// </summary>
    public class RatInfo
    {
        public enum RatState
        {
            Idle,
            Surfacing,
            Surfaced,
            Targeting,
            Windup,
            Sneezing,
            Digging,
            Pacified,
        }

        public AnimatorInfo AnimatorInfo { get; set; }
        public RatState State { get; set; }
        public float StateStartTime { get; set; }
        public int Health { get; set; }
        public bool IsRespawnGasActive { get; set; }
        public bool InCombat { get; set; }
        public bool IsCovering { get; set; }
        public bool IsDigDownParticlesActive { get; set; }
        public float SurfaceTime { get; set; }
        public float RotationForce { get; set; }
        public float TimeOfDefeat { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 LastStruckDirection { get; set; }
        public int LastEncounterHealth { get; set; }
        public float CoverBegin { get; set; }
        public float CoverT { get; set; }
        public Vector3 CoverOrigin { get; set; }
        public Vector3 CoverDestination { get; set; }
        public int SneezeCount { get; set; }
        public DeathOrbSpawnerInfo DeathOrbSpawnerInfo { get; set; }
        public GroundEffectInstanceInfo GroundEffectInstanceInfo { get; set; }

        RatInfo()
        {
        }

        /// <summary>
        /// Layout: animator, state byte, state start time, health, five packed flags, one
        /// state-specific single, then position, struck direction, encounter health and cover
        /// block, each only under its condition. SneezeCount always follows, then the optional
        /// death orb and ground effect records.
        /// </summary>
        public static RatInfo Read(IReader reader, int animatorLayerCount, UnityEngine.AnimatorControllerParameterType[] animatorParameterTypes, bool hasDeathOrbSpawner)
        {
            RatInfo readResult = new RatInfo();
            readResult.AnimatorInfo = AnimatorInfo.Read(reader, animatorLayerCount, animatorParameterTypes);
            readResult.State = (RatState)reader.ReadByte();
            readResult.StateStartTime = reader.ReadSingle();
            readResult.Health = reader.ReadInt32();
            BooleanReader bReader = new BooleanReader(reader);
            readResult.InCombat = bReader.Read();
            readResult.IsRespawnGasActive = bReader.Read();
            readResult.IsCovering = bReader.Read();
            readResult.IsDigDownParticlesActive = bReader.Read();
            // The fifth flag is not kept on the result. It only decides whether a
            // GroundEffectInstanceInfo record is at the end of the stream.
            bool groundEffectInstanceInfoHasData = bReader.Read();
            // Defaults for the three state-specific fields; the switch below overwrites at most
            // one of them.
            readResult.SurfaceTime = float.PositiveInfinity;
            readResult.RotationForce = 0;
            readResult.TimeOfDefeat = float.PositiveInfinity;
            // Idle stores SurfaceTime, Targeting and Windup store RotationForce, Pacified stores
            // TimeOfDefeat, and the other states store no single here.
            switch (readResult.State)
            {
                case RatState.Idle:
                    readResult.SurfaceTime = reader.ReadSingle();
                    break;
                case RatState.Targeting:
                case RatState.Windup:
                    readResult.RotationForce = reader.ReadSingle();
                    break;
                case RatState.Pacified:
                    readResult.TimeOfDefeat = reader.ReadSingle();
                    break;
            }
            // Position is absent for Idle rats and defaults to zero.
            if (readResult.State != RatState.Idle)
            {
                readResult.Position = reader.ReadVector3();
            }
            else
            {
                readResult.Position = Vector3Utility.zero;
            }
            // The struck direction is only stored when Health is below 1. Example: Health 0 reads
            // a Vector3 here, and Health 3 reads nothing.
            if (readResult.Health < 1)
            {
                readResult.LastStruckDirection = reader.ReadVector3();
            }
            else
            {
                readResult.LastStruckDirection = Vector3Utility.zero;
            }
            // LastEncounterHealth is stored only when the rat is not in combat.
            if (!readResult.InCombat)
            {
                readResult.LastEncounterHealth = reader.ReadInt32();
            }
            else
            {
                readResult.LastEncounterHealth = 0;
            }
            // The cover block is two singles followed by two vectors, present only while
            // IsCovering is set.
            if (readResult.IsCovering)
            {
                readResult.CoverBegin = reader.ReadSingle();
                readResult.CoverT = reader.ReadSingle();
                readResult.CoverOrigin = reader.ReadVector3();
                readResult.CoverDestination = reader.ReadVector3();
            }
            else
            {
                readResult.CoverBegin = 0;
                readResult.CoverT = 0;
                readResult.CoverOrigin = Vector3Utility.zero;
                readResult.CoverDestination = Vector3Utility.zero;
            }
            // SneezeCount is always present, regardless of the flags.
            readResult.SneezeCount = reader.ReadInt32();
            // Whether a death orb record follows is not stored in the stream, so the caller must
            // know it from the object type.
            if (hasDeathOrbSpawner)
            {
                readResult.DeathOrbSpawnerInfo = DeathOrbSpawnerInfo.Read(reader);
            }
            else
            {
                readResult.DeathOrbSpawnerInfo = null;
            }
            // This uses the fifth packed flag read above.
            if (groundEffectInstanceInfoHasData)
            {
                readResult.GroundEffectInstanceInfo = GroundEffectInstanceInfo.Read(reader);
            }
            else
            {
                readResult.GroundEffectInstanceInfo = null;
            }
            return readResult;
        }
    }

    /// <summary>
    /// Parameter types for rat animators in stream order: eight entries, all Bool except a Float at
    /// index 3. Changing the order or count shifts every value read after the change.
    /// </summary>
    public static UnityEngine.AnimatorControllerParameterType[] RAT_PARAMETERS = new UnityEngine.AnimatorControllerParameterType[]
    {
        UnityEngine.AnimatorControllerParameterType.Bool,
        UnityEngine.AnimatorControllerParameterType.Bool,
        UnityEngine.AnimatorControllerParameterType.Bool,
        UnityEngine.AnimatorControllerParameterType.Float,
        UnityEngine.AnimatorControllerParameterType.Bool,
        UnityEngine.AnimatorControllerParameterType.Bool,
        UnityEngine.AnimatorControllerParameterType.Bool,
        UnityEngine.AnimatorControllerParameterType.Bool,
    };

    /// <summary>
    /// Both accessors pass straight through to SaveVersion3Utility with the same chunk and record
    /// id.
    /// </summary>
    public static SingleReadLimitedMemoryStreamReader GetReader(SaveChunk saveChunk, short id)
    {
        return SaveVersion3Utility.GetReader(saveChunk, id);
    }

    public static SingleWriteMemoryStreamWriter GetWriter(SaveChunk saveChunk, short id)
    {
        return SaveVersion3Utility.GetWriter(saveChunk, id);
    }

    /// <summary>
    /// Returns false for null arguments or when idToChunk has no entry under -1. Otherwise it runs
    /// the three steps and returns the rat step's result.
    /// </summary>
    public static bool SetAchievementsNotReceived(SaveChunk saveChunk, Dictionary<int, SaveChunk> idToChunk)
    {
        if (saveChunk == null || idToChunk == null)
        {
            return false;
        }
        if (!idToChunk.TryGetValue(-1, out var globalChunk))
        {
            return false;
        }
        // Each step rereads the achievement list from the global chunk before changing it, so
        // later steps build on progress written by earlier ones.
        SetAchievementsNotReceivedCollectibles(saveChunk, globalChunk);
        SetAchievementsNotReceivedKnocks(saveChunk, globalChunk);
        return SetAchievementsNotReceivedRats(saveChunk, globalChunk);
    }

    /// <summary>
    /// Casts the chunk id to SceneIdentifier. Returns true for the two listed scenes even when no
    /// progress was added, and false for any other scene.
    /// </summary>
    public static bool SetAchievementsNotReceivedKnocks(SaveChunk saveChunk, SaveChunk globalChunk)
    {
        switch ((SceneIdentifier)saveChunk.Id)
        {
            // Key Knock
            case SceneIdentifier.W01_L02: // The_Void
                // Progress is added only when the cycle relay's Index is above zero; only in that
                // case is the paired relay's Transmit cleared.
                if (ProgressKnockFreeIfIndexGreaterThanZero(saveChunk, 585, globalChunk)) // Pulsing_Energy_Relay_89
                {
                    SetPingableRelayTransmit(saveChunk, 956, globalChunk, false); // Pulsing_Energy_Relay_778
                }
                return true;
            case SceneIdentifier.W01_L03: // Water_Pipework
                if (ProgressKnockFreeIfIndexGreaterThanZero(saveChunk, 511, globalChunk)) // Pulsing_Energy_Relay_32
                {
                    SetPingableRelayTransmit(saveChunk, 782, globalChunk, false); // Pulsing_Energy_Relay_787
                }
                return true;
        }
        return false;
    }

    /// <summary>
    /// Compares the raw chunk id with SaveChunkId.SCENE_5; any other chunk returns false without
    /// reading anything.
    /// </summary>
    public static bool SetAchievementsNotReceivedRats(SaveChunk saveChunk, SaveChunk globalChunk)
    {
        switch (saveChunk.Id)
        {
            // Action Rats
            case SaveChunkId.SCENE_5:
                // Counts the dead rats among the three records so the achievement is read and
                // written once with the total. Example: two dead rats add 2 in a single update.
                int count = 0;
                if (IsRatDead(saveChunk, 238))
                {
                    count++;
                    SetPingableRelayTransmit(saveChunk, 890, globalChunk, false); // Pulsing_Energy_Relay_436
                }
                if (IsRatDead(saveChunk, 241))
                {
                    count++;
                    SetPingableRelayTransmit(saveChunk, 1087, globalChunk, false); // Pulsing_Energy_Relay_846
                }
                if (IsRatDead(saveChunk, 239))
                {
                    count++;
                    SetPingableRelayTransmit(saveChunk, 990, globalChunk, false); // Pulsing_Energy_Relay_536
                }
                // With no dead rats, the achievement record is left untouched.
                if (count > 0)
                {
                    ProgressActionRats(globalChunk, count);
                }
                return true;
        }
        return false;
    }

    /// <summary>
    /// Parses the whole rat record only to test Health; a value below 1 counts as dead.
    /// </summary>
    static bool IsRatDead(SaveChunk saveChunk, short id)
    {
        // Uses 2 animator layers, the rat parameter list and a death orb record, and these must
        // match how rat records in this chunk were written.
        RatInfo ratInfo = RatInfo.Read(GetReader(saveChunk, id), 2, RAT_PARAMETERS, true);
        return ratInfo.Health < 1;
    }

    /// <summary>
    /// Reads the relay, changes only Transmit, and writes the record back, so TargetsActivated is
    /// kept as read.
    /// </summary>
    static void SetPingableRelayTransmit(SaveChunk saveChunk, short id, SaveChunk globalChunk, bool transmit)
    {
        PingableRelayInfo pingableRelayInfo = PingableRelayInfo.Read(GetReader(saveChunk, id));
        pingableRelayInfo.Transmit = transmit;
        // Writes through a new SingleWriteMemoryStreamWriter for the same chunk and id; the using
        // block disposes it after the record is written.
        using (SingleWriteMemoryStreamWriter iWriter = new SingleWriteMemoryStreamWriter(saveChunk, id, false))
        {
            pingableRelayInfo.Write(iWriter);
        }
    }

    /// <summary>
    /// Returns true and adds one step to the knock achievement only when the cycle relay's Index is
    /// above zero.
    /// </summary>
    static bool ProgressKnockFreeIfIndexGreaterThanZero(SaveChunk saveChunk, short id, SaveChunk globalChunk)
    {
        CycleRelayPingableInfo cycleRelayPingableInfo = CycleRelayPingableInfo.Read(GetReader(saveChunk, id));
        if (cycleRelayPingableInfo.Index > 0)
        {
            Dictionary<int, AchievementInfo> achievementInfos = ReadAchievementInfos(globalChunk);
            ProgressKnockFree(achievementInfos, 1);
            WriteAchievementInfos(globalChunk, achievementInfos);
            return true;
        }
        return false;
    }

    static void ProgressKnockFree(Dictionary<int, AchievementInfo> achievementsInfos, int amount)
    {
        ProgressAchievement(achievementsInfos, -1085427072, amount); // Key_Knock
    }

    /// <summary>
    /// Loads the achievement list, advances the rat achievement by amount, and writes the full list
    /// back to the global chunk.
    /// </summary>
    static void ProgressActionRats(SaveChunk globalChunk, int amount)
    {
        Dictionary<int, AchievementInfo> achievementInfos = ReadAchievementInfos(globalChunk);
        ProgressActionRats(achievementInfos, amount);
        WriteAchievementInfos(globalChunk, achievementInfos);
    }

    static void ProgressActionRats(Dictionary<int, AchievementInfo> achievementsInfos, int amount)
    {
        ProgressAchievement(achievementsInfos, -215624064, amount); // Action_Rats
    }

    /// <summary>
    /// Same pattern as the knock step: listed scenes return true whether or not progress was added,
    /// and other scenes return false.
    /// </summary>
    public static bool SetAchievementsNotReceivedCollectibles(SaveChunk saveChunk, SaveChunk globalChunk)
    {
        switch ((SceneIdentifier)saveChunk.Id)
        {
            // Code Fragments
            case SceneIdentifier.W01_L01: // Blank_Space
                ProgressCollectibleIfFalse(saveChunk, 339, globalChunk); // Code_Fragment_7
                return true;
            case SceneIdentifier.W02_L03: // Forgotten_Archive
                ProgressCollectibleIfFalse(saveChunk, 1445, globalChunk); // Code_Fragment_23
                return true;
            case SceneIdentifier.W02_L05: // The_Garden
                // This scene checks two separate records, so it can add up to 2 progress in one
                // run.
                ProgressCollectibleIfFalse(saveChunk, 495, globalChunk); // Code_Fragment_16
                ProgressCollectibleIfFalse(saveChunk, 626, globalChunk); // Code_Fragment_17
                return true;
            // World Data
            case SceneIdentifier.W00_L01: // Collecting_Data
                ProgressCollectibleIfFalse(saveChunk, 75, globalChunk); // World_Data_1
                return true;
        }
        return false;
    }

    /// <summary>
    /// Reads only the first bool of the record. When it is false, one progress step is added and
    /// true is returned.
    /// </summary>
    static bool ProgressCollectibleIfFalse(SaveChunk saveChunk, short id, SaveChunk globalChunk)
    {
        SingleReadLimitedMemoryStreamReader reader = GetReader(saveChunk, id);
        if (!reader.ReadBoolean())
        {
            Dictionary<int, AchievementInfo> achievementInfos = ReadAchievementInfos(globalChunk);
            ProgressCollectibles(achievementInfos, 1);
            WriteAchievementInfos(globalChunk, achievementInfos);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Every call advances all three listed ids by the same amount, whichever scene triggered it.
    /// </summary>
    static void ProgressCollectibles(Dictionary<int, AchievementInfo> achievementsInfos, int amount)
    {
        ProgressAchievement(achievementsInfos, 1093070976, amount); // Code_Fragments
        ProgressAchievement(achievementsInfos, -899843392, amount); // World_Data
        ProgressAchievement(achievementsInfos, 183833600, amount); // Collector
    }

    /// <summary>
    /// Missing ids are logged and skipped, so the other ids in the same call still advance.
    /// </summary>
    static void ProgressAchievement(Dictionary<int, AchievementInfo> achievementsInfos, int id, int amount)
    {
        if (achievementsInfos.TryGetValue(id, out var achievementInfo))
        {
            // Clamped to the range 0 to ProgressSteps. Example: Progress 9, ProgressSteps 10 and
            // amount 2 give 10, and a negative amount cannot go below 0.
            achievementInfo.Progress = Mathf.Clamp(achievementInfo.Progress + amount, 0, achievementInfo.ProgressSteps);
        }
        else
        {
            Debug.LogErrorFormat("Unable to set progress for achievment {0}", id);
        }
    }

    /// <summary>
    /// The achievement list lives in record -25 of the global chunk; WriteAchievementInfos writes
    /// back to the same id.
    /// </summary>
    static Dictionary<int, AchievementInfo> ReadAchievementInfos(SaveChunk globalChunk)
    {
        return ReadAchievementInfos(GetReader(globalChunk, -25));
    }

    /// <summary>
    /// Layout: an Int32 count followed by that many AchievementInfo records. A count of zero or
    /// less yields an empty dictionary.
    /// </summary>
    static Dictionary<int, AchievementInfo> ReadAchievementInfos(IReader reader)
    {
        Dictionary<int, AchievementInfo> achievementsInfos = new Dictionary<int, AchievementInfo>();
        int achievementsInfosCount = reader.ReadInt32();
        for (int i = 0; i < achievementsInfosCount; i++)
        {
            AchievementInfo achievementInfo = AchievementInfo.Read(reader);
            // Dictionary.Add throws if two records share an Id.
            achievementsInfos.Add(achievementInfo.Id, achievementInfo);
        }
        return achievementsInfos;
    }

    /// <summary>
    /// Replaces the whole achievement record; the using block disposes the writer after the count
    /// and every entry are written.
    /// </summary>
    static void WriteAchievementInfos(SaveChunk globalChunk, Dictionary<int, AchievementInfo> achievementsInfos)
    {
        using (SingleWriteMemoryStreamWriter writer = GetWriter(globalChunk, -25))
        {
            WriteAchievementInfos(writer, achievementsInfos);
        }
    }

    /// <summary>
    /// Writes the count first, then every entry, matching the layout ReadAchievementInfos expects.
    /// </summary>
    static void WriteAchievementInfos(IWriter writer, Dictionary<int, AchievementInfo> achievementsInfos)
    {
        writer.Write(achievementsInfos.Count);
        foreach (AchievementInfo achievementInfo in achievementsInfos.Values)
        {
            achievementInfo.Write(writer);
        }
    }
}
