/*
 * Drives a global shader Vector4 from up to four curves, and the curves restart each time one of
 * the chosen dialogue events fires. Start subscribes HandleEvent to the dialogue manager. Each
 * trigger stamps the current DSP time as the curve start and asks the manager for the earliest
 * upcoming occurrence of any trigger event as the end. Every frame, Update samples the curves at
 * the normalized position between those two times and writes the result to the shader property.
 * One component can also publish its vector through the static InstanceVector.
 */
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.Audio;

public sealed class DialogueEventShaderCurve : MonoBehaviour
{
    /// <summary>
    /// Returns Vector4Utility.zero when no component has claimed the global slot in Awake.
    /// </summary>
    public static Vector4 InstanceVector { get { return instance == null ? Vector4Utility.zero : instance.Vector; } }

    [Tooltip("Name of the shader property to modify. A Vector4/float4 will be set.")]
    public string shaderProperty;

    [Tooltip("The DialogueEvents which signifies a new start of the curve. Curves are evaluated from t=0 to t=1 between each event.")]
    public DialogueEvent[] triggerEvents;

    [Tooltip("Curves which defines the values to set each component of the vector4 to at any given time. Element 0 = x, Element 1 = y, Element 2 = z, Element 3 = w.")]
    public ExtendedCurve[] curves;

    [Tooltip("If true, this DialogueEventShaderCurve will be used as the globally accessible vector.")]
    public bool setGlobalVector;

    /// <summary>
    /// Cached ID of shaderProperty, filled in Awake so that SetValue does not look up the name each
    /// frame.
    /// </summary>
    private int propertyId;

    /// <summary>
    /// One delegate instance is kept so that the same handler is passed to both AddSubscriber and
    /// RemoveSubscriber.
    /// </summary>
    private System.Action eventHandler;
    private bool isApplicationQuitting;


    public Vector4 Vector
    {
        get
        {
            // Curves past the fourth are ignored, and missing ones leave their component at zero;
            // with two curves, z and w stay 0.
            int count = Mathf.Min(curves.Length, 4);

            var vector = new Vector4();
            for (int i = 0; i < count; i++)
            {
                vector[i] = curves[i].Get(T);
            }

            return vector;
        }
    }

    private float begin, end;
    /// <summary>
    /// Unity's InverseLerp clamps to 0..1 and returns 0 when begin equals end, so before any event
    /// (both 0) every curve is sampled at t=0. With end at positive infinity the divisor is
    /// infinite and t also stays 0. For example, begin 10, end 14 and DSP 11 give t=0.25.
    /// </summary>
    private float T
    {
        get { return Mathf.InverseLerp(begin, end, (float)DeprecatedAudioManager.DspTime); }
    }

    private static DialogueEventShaderCurve instance;

    private void Awake()
    {
        // Only the first component with setGlobalVector claims the static slot. Later ones log an
        // error and keep running without it.
        if (setGlobalVector)
        {
            if (instance == null)
                instance = this;
            else
                UnityExtensions.Error(this, "Global DialogueEventShaderCurve is already set.");
        }

        propertyId = Shader.PropertyToID(shaderProperty);
        eventHandler = HandleEvent;
    }

    private void Start()
    {
        RegisterEvents();
    }

    private void OnDestroy()
    {
        // During shutdown the manager may already be gone, so unsubscribing is skipped.
        if (isApplicationQuitting)
            return;

        // RemoveSubscriber checks HasInstance first, so destroying this object never creates a
        // manager.
        for (int i = 0; i < triggerEvents.Length; i++)
            DialogueManager.RemoveSubscriber(eventHandler, triggerEvents[i]);
    }

    private void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    private void RegisterEvents()
    {
        for (int i = 0; i < triggerEvents.Length; i++)
            DialogueManager.Instance.AddSubscriber(eventHandler, triggerEvents[i]);
    }

    /// <summary>
    /// An entry that fired has its start below the source's cached time at that check, so
    /// GetNextEventTime skips it and end becomes the next scheduled occurrence of any trigger
    /// event. If none is scheduled, end stays infinite and the curve holds at t=0.
    /// </summary>
    private void HandleEvent()
    {
        begin = (float)DeprecatedAudioManager.DspTime;
        end = float.PositiveInfinity;

        for (int i = 0; i < triggerEvents.Length; i++)
        {
            var next = DialogueManager.Instance.GetNextEventTime(triggerEvents[i]);

            if (next.HasValue)
                end = Mathf.Min(end, (float)next.Value);
        }
    }

    private void Update()
    {
        SetValue();
    }

    private void SetValue()
    {
        // Written to the global shader property whether or not setGlobalVector is set; that flag
        // only controls InstanceVector.
        Shader.SetGlobalVector(propertyId, Vector);
    }
}
