using System;
using System.Collections.Generic;

using UnityEngine;
using ZaldeLix.LegacyManagers;

public sealed class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Row index is the controller; each row lists the sound groups that controller scales.
    /// </summary>
    private static SoundGroup[][] CONTROL_GROUP_TO_SOUND_GROUPS;
    private static int[][] SOUND_GROUP_TO_CONTROL_GROUPS;
    /// <summary>
    /// This is where you define controlling groups. The element index refer to the control group.
    /// </summary>
    [SerializeField, HideInInspector]
    private float[] controlVolumes;
    /// <summary>
    /// This is a cache of the sound group's values.
    /// </summary>
    [SerializeField, HideInInspector]
    private float[] groupVolumes;

    private static SoundManager instance;

    private bool initialized;

    /// <summary>
    /// Ensuring sound manager
    /// </summary>
    public static SoundManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }
    
    static SoundManager()
    {
        CONTROL_GROUP_TO_SOUND_GROUPS = new SoundGroup[][]
        {
            new SoundGroup[]{ SoundGroup.Dialogue, SoundGroup.Effect, SoundGroup.Music },
            new SoundGroup[]{ default( SoundGroup ) },
            new SoundGroup[]{ SoundGroup.Dialogue },
            new SoundGroup[]{ SoundGroup.Music },
        };
        instance = null;
        InitializeSoundGroupToControlGroups();
    }

    private static void InitializeSoundGroupToControlGroups()
    {
        // Only used as the list's starting capacity.
        int soundGroupIndexRelatedControllers = Enum.GetValues( typeof( SoundGroupController ) ).Length;
        SOUND_GROUP_TO_CONTROL_GROUPS = new int[Enum.GetValues( typeof( SoundGroup ) ).Length][];
        // Loop sound groups.
        for( int soundGroupIndex = 0; soundGroupIndex < SOUND_GROUP_TO_CONTROL_GROUPS.Length; ++soundGroupIndex )
        {
            // Add the related control group indies.
            List<int> controlGroupIndices = new List<int>( soundGroupIndexRelatedControllers );
            for( int controlGroupIndex = 0; controlGroupIndex < CONTROL_GROUP_TO_SOUND_GROUPS.Length; ++controlGroupIndex )
            {    // Loop related soundGroups to control
                for( int soundGroupListIndex = 0; soundGroupListIndex < CONTROL_GROUP_TO_SOUND_GROUPS[controlGroupIndex].Length; ++soundGroupListIndex )
                {
                    // Inverts the table: for each sound group it collects every controller that
                    // lists it; the break skips duplicates within a row.
                    if( ( int )CONTROL_GROUP_TO_SOUND_GROUPS[controlGroupIndex][soundGroupListIndex] == soundGroupIndex )
                    {
                        controlGroupIndices.Add( controlGroupIndex );
                        break;
                    }
                }
            }
            // Set values
            SOUND_GROUP_TO_CONTROL_GROUPS[soundGroupIndex] = controlGroupIndices.ToArray();
        }
    }

    public static void EnsureExistence()
    {
        if( instance != null )
        {
            return;
        }

        // Finds a scene instance first and creates one only if none exists; both paths initialize
        // it.
        SoundManager manager = FindObjectOfType<SoundManager>();
        if( manager == null )
        {
            var original = new GameObject( "SoundManager", new[] { typeof( SoundManager ) } );
            manager = original.GetComponent<SoundManager>();
        }
        instance = manager;
        manager.Initialize();
    }

    void Start()
    {
        
        if( instance == null )
        {
            instance = this;
            Initialize();
        }
        else if( instance != this )
        {
            Log.WarningNoContext( "Multiple Sound Managers in scene." );
            // Only the component is destroyed, not its GameObject.
            Destroy( this );
        }
        
    }
    
    public void Initialize()
    {
        if( initialized )
        {
            return;
        }
        // Reparents under the persistent root so the manager outlives scene loads.
        transform.parent = ManagerRoot.PersistentRoot;
        // Initialize cache array
        if( groupVolumes == null || groupVolumes.Length != Enum.GetValues( typeof( SoundGroup ) ).Length )
        {
            groupVolumes = new float[ Enum.GetValues( typeof( SoundGroup ) ).Length ];
            for( int i = 0; i < groupVolumes.Length; ++i )
            {
                groupVolumes[ i ] = 1f;
            }
        }
        // Initialize group array
        if( controlVolumes == null || controlVolumes.Length != Enum.GetValues( typeof( SoundGroupController ) ).Length )
        {
            controlVolumes = new float[ Enum.GetValues( typeof( SoundGroupController ) ).Length ];
            for( int i = 0; i < controlVolumes.Length; ++i )
            {
                controlVolumes[ i ] = 1f;
            }
        }
    
        initialized = true;
    }

    void Update()
    {
        // Group volumes are recomputed every frame, so a controller change takes effect one Update
        // later.
        SetGroupVolumes();
    }
    // Update all current audio source volumes.
    void SetGroupVolumes()
    {
        for( int soundGroupIndex = 0; soundGroupIndex < groupVolumes.Length; ++soundGroupIndex )
        {
            groupVolumes[soundGroupIndex] = CalculateSoundGroupVolume( soundGroupIndex );
        }
    }

    private float CalculateSoundGroupVolume( int groupIndex )
    {
        int[] controllerIndices = SOUND_GROUP_TO_CONTROL_GROUPS[groupIndex];
        // The result is the product of every controller on the group, e.g. master 0.5 times music
        // 0.8 gives music 0.4; a group with no controllers stays at 1.
        float calculatedVolume = 1f;
        for( int controllerIndex = 0; controllerIndex < controllerIndices.Length; ++controllerIndex )
        {
            int soundGroupControllerIndex = controllerIndices[controllerIndex];
            calculatedVolume *= controlVolumes[soundGroupControllerIndex];
        }
        return calculatedVolume;
    }

    /// <summary>
    /// Gets the volume of a group with group controllers taken into account.
    /// </summary>
    public float GetSoundGroupVolume( SoundGroup soundGroup )
    {
        return GetSoundGroupVolume( ( int )soundGroup );
    }
    /// <summary>
    /// Gets the volume of a group with group controllers taken into account.
    /// </summary>
    public float GetSoundGroupVolume( int soundGroup )
    {
        return groupVolumes[ soundGroup ];
    }

    /// <summary>
    /// Gets the volume of controller.
    /// </summary>
    public float GetSoundGroupControllerVolume( SoundGroupController soundGroupController )
    {
        return GetSoundGroupControllerVolume( ( int )soundGroupController );
    }
    /// <summary>
    /// Gets the controller volume.
    /// </summary>
    public float GetSoundGroupControllerVolume( int soundGroupController )
    {
        return controlVolumes[ soundGroupController ];
    }

    /// <summary>
    /// Sets a controller volume.
    /// </summary>
    public void SetSoundGroupControllerVolume( SoundGroupController soundGroupController, float volume )
    {
        SetSoundGroupControllerVolume( ( int )soundGroupController, volume );
    }
    /// <summary>
    /// Sets a controller volume
    /// </summary>
    public void SetSoundGroupControllerVolume( int soundGroupController, float volume )
    {
        // The value is neither clamped nor validated.
        controlVolumes[ soundGroupController ] = volume;
    }

    /// <summary>
    /// Gets the volume of an audio sources' volume is accordance to its type.
    /// </summary>
    /// <param name="volume">The original volume.</param>
    /// <param name="soundGroup"> The audio source's type </param>
    public float GetTargetVolume( float volume, SoundGroup soundGroup )
    {
        return volume * GetSoundGroupVolume( soundGroup );
    }

    /// <summary>
    /// A list of all controller volumes. This is used mostly for debugging controller volumes during gameplay.
    /// </summary>
    public IEnumerable<KeyValuePair<SoundGroupController, float>> ControllerVolumes
    {
        get
        {
            for( int i = 0; i < controlVolumes.Length; ++i )
            {
                yield return new KeyValuePair<SoundGroupController, float>( ( SoundGroupController )i, controlVolumes[ i ] );
            }
        }
    }
}
