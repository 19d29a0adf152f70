/*
 * Wraps a Unity Animator so that parameter, layer-weight and crossfade calls pass through it, and
 * saves and restores its full playback state through IReader and IWriter. SetState plays each
 * layer's saved state at once, queues any saved transition as a Crossfade, buffers parameter
 * values and freezes the animator at speed 0. The next Update then plays the queued crossfades,
 * applies the buffered parameters and restores speed 1. While that restore is pending, GetState
 * reads from the same buffers, so a save made in between writes what was loaded. Update also
 * tracks each layer's state hash to raise OnAnimatorStateChanged and caches the layer weights that
 * GetState writes. Initialize must run, as Awake does, before the parameter and layer arrays are
 * used.
 */
using ZaldeLix.State;
using ZaldeLix.Utility;
using ZaldeLix.Utility.EnumeratorExtensions;
using System;
using System.Collections.Generic;

using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaldeLix.Identifiable
{
    public class ControlledAnimator : StateBehaviour, IControlledAnimator
    {
        #region Events

        /// <summary>
        /// Raised from Update with the layer, the previous short name hash and the new one. The
        /// SafeAction behind it is created in Awake, so subscribe only after Awake has run.
        /// </summary>
        public event Action<int, int, int> OnAnimatorStateChanged
        {
            add => onAnimatorStateChanged.Subscribe(value);
            remove => onAnimatorStateChanged.Unsubscribe(value);
        }

        /// <summary>
        /// The getter adds the forwarder component on first access, so even reading this property
        /// puts a component on the GameObject.
        /// </summary>
        protected OnAnimatorIKEventForwarder OnAnimatorIKEventForwarder
        {
            get
            {
                if (onAnimatorIKEventForwarder == null)
                {
                    onAnimatorIKEventForwarder = gameObject.AddComponent<OnAnimatorIKEventForwarder>();
                }

                return onAnimatorIKEventForwarder;
            }
        }

        /// <summary>
        /// Adding a handler creates the forwarder if needed. Removal checks the field rather than
        /// the property, so removing never creates a component, and the forwarder is destroyed once
        /// its subscriber count drops below one.
        /// </summary>
        public event Action<GameObject, int> OnAnimatorIK
        {
            add => OnAnimatorIKEventForwarder.AnimatorIK += value;
            remove
            {
                if (onAnimatorIKEventForwarder != null)
                {
                    OnAnimatorIKEventForwarder.AnimatorIK -= value;
                    if (OnAnimatorIKEventForwarder.SubscriberCount < 1)
                    {
                        Destroy(OnAnimatorIKEventForwarder);
                        onAnimatorIKEventForwarder = null;
                    }
                }
            }
        }

        protected OnAnimatorMoveEventForwarder OnAnimatorMoveEventForwarder
        {
            get
            {
                if (onAnimatorMoveEventForwarder == null)
                {
                    onAnimatorMoveEventForwarder = gameObject.AddComponent<OnAnimatorMoveEventForwarder>();
                }

                return onAnimatorMoveEventForwarder;
            }
        }

        /// <summary>
        /// Same lifetime as OnAnimatorIK: the move forwarder exists only from the first add until
        /// the last matching remove.
        /// </summary>
        public event Action<GameObject> OnAnimatorMove
        {
            add => OnAnimatorMoveEventForwarder.AnimatorMove += value;
            remove
            {
                if (onAnimatorMoveEventForwarder != null)
                {
                    OnAnimatorMoveEventForwarder.AnimatorMove -= value;
                    if (OnAnimatorMoveEventForwarder.SubscriberCount < 1)
                    {
                        Destroy(OnAnimatorMoveEventForwarder);
                        onAnimatorMoveEventForwarder = null;
                    }
                }
            }
        }
        #endregion

        #region Datatypes

        /// <summary>
        /// A transition that was restored from saved state but not yet started. LoadAnimationStates
        /// records it and Update plays it. The duration is passed to Animator.CrossFade as a
        /// normalized transition duration.
        /// </summary>
        private struct Crossfade
        {
            public int state;
            public float duration;
            public int layer;
            public float normalizedTime;

            public Crossfade(int state, float duration, int layer, float normalizedTime)
            {
                this.state = state;
                this.duration = duration;
                this.layer = layer;
                this.normalizedTime = normalizedTime;
            }

            public void Play(Animator animator)
            {
                animator.CrossFade(state, duration, layer, normalizedTime);
            }
        }

        /// <summary>
        /// Holds one saved parameter value. Only the field that matches the parameter type at the
        /// same index in parameters is meaningful. Each constructor clears the whole struct first,
        /// so the other two fields are zero or false.
        /// </summary>
        private struct ParameterValue
        {
            public bool boolValue;
            public float floatValue;
            public int intValue;

            public ParameterValue(bool value)
            {
                this = new ParameterValue();
                boolValue = value;
            }

            public ParameterValue(float value)
            {
                this = new ParameterValue();
                floatValue = value;
            }

            public ParameterValue(int value)
            {
                this = new ParameterValue();
                intValue = value;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Backs OnAnimatorStateChanged. It is created in Awake.
        /// </summary>
        private SafeAction<int, int, int> onAnimatorStateChanged;

        private bool isInitialized;

        /// <summary>
        /// Stop uses this to pick each layer's state. ErrorCheck reports it when its length differs
        /// from the animator's layer count.
        /// </summary>
        [Tooltip("The default state for each layer. Do NOT set manually - use Bake.")]
        public int[] defaultStates;
        /// <summary>
        /// GetTransitionNormalizedDuration searches this by layer. It must have one entry per
        /// animator layer.
        /// </summary>
        [Tooltip("Set of transitions for each layer. Do NOT set manually - use Bake.")]
        public AnimatorTransitionCollection[] transitions;

        public Animator animator;

        /// <summary>
        /// Crossfades queued by SetState. The list is emptied when Update plays them or when a new
        /// load starts.
        /// </summary>
        private List<Crossfade> crossfades;
        /// <summary>
        /// True from SetState until the next Update applies the buffered state. While it is true,
        /// GetState reads the local buffers instead of the animator.
        /// </summary>
        private bool animatorDirty;

        /// <summary>
        /// A snapshot of animator.parameters taken in Initialize. Every ParameterValue array here
        /// is indexed in the same order.
        /// </summary>
        private AnimatorControllerParameter[] parameters;
        private ParameterValue[] parameterValues;
        /// <summary>
        /// Parameter values read from the animator during Initialize. DoReset writes these back.
        /// </summary>
        private ParameterValue[] defaultParameterValues;

        private int layerCount;
        /// <summary>
        /// False until the first Update has run, so that frame records the initial hashes without
        /// raising state-changed events.
        /// </summary>
        private bool isCurrentStateSet;
        private int[] currentState;

        /// <summary>
        /// Layer weights as of the last Update. GetAnimationStates writes these rather than the
        /// live weights.
        /// </summary>
        private float[] layerWeights;

        protected OnAnimatorIKEventForwarder onAnimatorIKEventForwarder;
        protected OnAnimatorMoveEventForwarder onAnimatorMoveEventForwarder;

        private AnimatorControllerParameter[] Parameters => animator.parameters;

        #endregion

        #region Properties

        public Vector3 DeltaPosition => animator.deltaPosition;

        public Quaternion DeltaRotation => animator.deltaRotation;

        private List<Crossfade> Crossfades
        {
            get
            {
                if (crossfades == null)
                {
                    crossfades = new List<Crossfade>();
                }

                return crossfades;
            }
        }

        /// <summary>
        /// The setter discards SetControlledObject's result, so assigning an object that is not an
        /// Animator leaves the current animator in place without any error.
        /// </summary>
        public object ControlledObject
        {
            get => animator;
            set => SetControlledObject(value);
        }
        #endregion

        #region Unity Methods

        /// <summary>
        /// The event wrapper is created before Initialize. Initialize reads the animator, so the
        /// animator field must already be assigned when Awake runs.
        /// </summary>
        private void Awake()
        {
            onAnimatorStateChanged = new SafeAction<int, int, int>();

            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares the layer's current state against a name through AnimatorStateInfo.IsName. The
        /// layer defaults to 0.
        /// </summary>
        public bool IsCurrentState(string stateName, int layer = 0)
        {
            return animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName);
        }

        /// <summary>
        /// Runs its body only once, on the first call. It takes a single snapshot of the parameters
        /// and the layer count and sizes every per-parameter and per-layer array from them. A later
        /// change of animator does not resize them.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                return;
            }

            parameters = animator.parameters;

            animatorDirty = false;
            crossfades = new List<Crossfade>();
            parameterValues = new ParameterValue[parameters.Length];
            defaultParameterValues = new ParameterValue[parameters.Length];
            // Captures the animator's values at this moment as the defaults that DoReset later
            // restores.
            GetParameters(defaultParameterValues);
            layerCount = animator.layerCount;
            isCurrentStateSet = false;
            currentState = new int[layerCount];
            layerWeights = new float[layerCount];

            isInitialized = true;
        }

        /// <summary>
        /// Applies any state that SetState left pending, then compares each layer's current state
        /// with the last one seen.
        /// </summary>
        private void Update()
        {
            if (animatorDirty)
            {
                // Queued crossfades are played before the buffered parameters are written. This is
                // the same order in which SetState loaded them.
                for (int i = 0; i < crossfades.Count; i++)
                {
                    crossfades[i].Play(animator);
                }
                crossfades.Clear();
                SetParameters(parameterValues);
                animatorDirty = false;
                // Undoes the speed 0 that LoadAnimationStates set, so the animator resumes from
                // the restored pose.
                animator.speed = 1;
            }

            for (int i = 0; i < layerCount; i++)
            {
                var stateInfo = animator.GetCurrentAnimatorStateInfo(i);

                // On the first pass the hashes are only recorded. On later passes a change, for
                // example from hash 10 to hash 20 on layer 1, raises (1, 10, 20) before the stored
                // hash is updated.
                if (!isCurrentStateSet)
                {
                    currentState[i] = stateInfo.shortNameHash;
                }
                else if (currentState[i] != stateInfo.shortNameHash)
                {
                    onAnimatorStateChanged.Invoke(i, currentState[i], stateInfo.shortNameHash);
                    currentState[i] = stateInfo.shortNameHash;
                }

                // Cached here because GetAnimationStates writes the weight from this array.
                layerWeights[i] = animator.GetLayerWeight(i);
            }

            isCurrentStateSet = true;
        }

        /// <summary>
        /// This method and the four that follow pass straight through to Animator extension methods
        /// of the same name and return whatever those methods return.
        /// </summary>
        public bool AddStateNormalizedTimeListener(string state, float normalizedTime, System.Action<string, float> handler)
        {
            return animator.AddStateNormalizedTimeListener(state, normalizedTime, handler);
        }

        public bool AddStateEnterListener(string state, System.Action handler)
        {
            return animator.AddStateEnterListener(state, handler);
        }

        public bool AddStateExitListener(string state, System.Action handler)
        {
            return animator.AddStateExitListener(state, handler);
        }

        public bool AddStateMachineEnterListener(string state, System.Action handler)
        {
            return animator.AddStateMachineEnterListener(state, handler);
        }

        public bool AddStateMachineExitListener(string state, System.Action handler)
        {
            return animator.AddStateMachineExitListener(state, handler);
        }

        /// <summary>
        /// Takes the clip name of each clip currently playing on the layer and joins them with
        /// ToElementString.
        /// </summary>
        public string GetCurrentClipNames(int layer)
        {
            return animator.GetCurrentAnimatorClipInfo(layer).Select(i => i.clip.name).ToElementString();
        }

        /// <summary>
        /// Triggers are driven through SetBool: true sets the trigger and false resets it.
        /// SetParameters relies on the same mapping.
        /// </summary>
        public void SetTrigger(int id)
        {
            SetBool(id, true);
        }

        public void ResetTrigger(int id)
        {
            SetBool(id, false);
        }

        public void SetBool(int id, bool value)
        {
            animator.SetBool(id, value);
        }

        /// <summary>
        /// Rejects infinite and NaN values by logging an error and leaving the parameter unchanged.
        /// For example, SetFloat(id, 1f / 0f) only logs.
        /// </summary>
        public void SetFloat(int id, float value)
        {
            if (float.IsInfinity(value))
            {
                Debug.LogErrorFormat(this, "Attempted setting {0} to infinity.", id);
                return;
            }
            if (float.IsNaN(value))
            {
                Debug.LogErrorFormat(this, "Attempted setting {0} to NaN.", id);
                return;
            }
            animator.SetFloat(id, value);
        }

        /// <summary>
        /// The damped overload applies the same infinity and NaN checks, but logs through BedLog.
        /// </summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            if (float.IsInfinity(value))
            {
                BedLog.LogError(this, $"Attempted setting {id} to infinity.");
                return;
            }
            if (float.IsNaN(value))
            {
                BedLog.LogError(this, $"Attempted setting {id} to NaN.");
                return;
            }
            animator.SetFloat(id, value, dampTime, deltaTime);
        }

        public void SetInteger(int id, int value)
        {
            animator.SetInteger(id, value);
        }

        public bool GetBool(int id)
        {
            return animator.GetBool(id);
        }

        public float GetFloat(int id)
        {
            return animator.GetFloat(id);
        }

        public int GetInteger(int id)
        {
            return animator.GetInteger(id);
        }

        /// <summary>
        /// Indexes at or above layerCount are logged and not applied.
        /// </summary>
        public void SetLayerWeight(int layer, float value)
        {
            if (layer < layerCount)
            {
                animator.SetLayerWeight(layer, value);
            }
            else
            {
                BedLog.LogError(this, $"Attempted to access out of bounds layer {layer}.");
            }
        }

        /// <summary>
        /// An index at or above layerCount is logged and returns 0 instead of throwing.
        /// </summary>
        public float GetLayerWeight(int layer)
        {
            if (layer < layerCount)
            {
                return animator.GetLayerWeight(layer);
            }

            BedLog.LogError(this, $"Attempted to access out of bounds layer {layer}.");
            return 0f;
        }

        public void CrossFade(
            int stateNameHash, 
            float transitionDuration, 
            int layer, 
            float normalizedTime)
        {
            animator.CrossFade(stateNameHash, transitionDuration, layer, normalizedTime);
        }
        
        public bool HasState(int layerIndex, int stateID)
        {
            return animator.HasState(layerIndex, stateID);
        }

        public bool HasParameter(int id, AnimatorControllerParameterType type)
        {
            return false;
        }

        /// <summary>
        /// Calls Initialize first so that the parameter snapshot exists even before Awake. It then
        /// does a linear search of the snapshot for a matching nameHash.
        /// </summary>
        public bool HasParameter(int id)
        {
            Initialize();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].nameHash == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Jumps the layer straight to its baked default state with no transition. defaultStates
        /// must hold an entry for that index.
        /// </summary>
        public void Stop(int layer)
        {
            animator.Play(defaultStates[layer], layer);
        }

        public void Stop()
        {
            for (int i =0; i < layerCount; i++)
            {
                Stop(i);
            }
        }

        /// <summary>
        /// The animator is held at speed 0 while the states and default parameters are written,
        /// then set back to 1.
        /// </summary>
        public void DoReset()
        {
            animator.speed = 0;
            Stop();
            SetParameters(defaultParameterValues);
            animator.speed = 1;
        }

        /// <summary>
        /// Looks up the baked normalized duration whose id matches the hash and scales it by the
        /// source state's speed. For example, a baked 0.25 at speed 2 gives 0.125. If no entry
        /// matches, it logs a warning and returns 1 / sourceSpeed.
        /// </summary>
        private float GetTransitionNormalizedDuration(int layer, int hash, float sourceSpeed)
        {
            var transitionList = transitions[layer];
            for (int i = 0; i < transitionList.Length; i++)
            {
                if (transitionList[i].transitionID == hash)
                {
                    return transitionList[i].transitionNormalizedDuration / sourceSpeed;
                }
            }

            BedLog.LogWarning(this, $"Unable to find state {hash}");
            return 1 / sourceSpeed;
        }
    
        /// <summary>
        /// Reads one record per animator layer: weight, state hash, normalized time, then a flag.
        /// When the flag is set, the record continues with the transition duration, the next state
        /// hash and the next normalized time. This is the layout GetAnimationStates writes.
        /// </summary>
        private void LoadAnimationStates(IReader reader)
        {
            crossfades.Clear();
            int layers = animator.layerCount;
            for (int i = 0; i < layers; i++)
            {
                SetLayerWeight(i, reader.ReadSingle());

                int stateID = reader.ReadInt32();
                float normalizedTime = reader.ReadSingle();
                animator.Play(stateID, i, normalizedTime);

                if (reader.ReadBoolean())
                {
                    float normalizedTransitionDuration = reader.ReadSingle();
                    // The duration is clamped to 0..1, so a saved 1.3 is queued as 1.
                    normalizedTransitionDuration = Mathf.Clamp01(normalizedTransitionDuration);
                    int nextStateID = reader.ReadInt32();
                    float nextNormalizedTime = reader.ReadSingle();
                    crossfades.Add(new Crossfade(nextStateID, normalizedTransitionDuration, i, nextNormalizedTime));
                }
            }

            // Holds the restored pose until Update plays the queued crossfades and restores speed
            // 1.
            animator.speed = 0;
        }

        /// <summary>
        /// Reads one value per snapshot parameter, in snapshot order, into parameterValues. Nothing
        /// is applied to the animator here; Update does that while the dirty flag is set.
        /// </summary>
        private void LoadParameters(IReader reader)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                switch (parameters[i].type)
                {
                    case AnimatorControllerParameterType.Float:
                        parameterValues[i] = new ParameterValue(reader.ReadSingle());
                        break;

                    case AnimatorControllerParameterType.Int:
                        parameterValues[i] = new ParameterValue(reader.ReadInt32());
                        break;

                    case AnimatorControllerParameterType.Bool:
                    // Triggers are stored as bools, matching how GetParametersFromLocalValues and
                    // GetParametersFromAnimator write them.
                    case AnimatorControllerParameterType.Trigger:
                        parameterValues[i] = new ParameterValue(reader.ReadBoolean());
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the given array in place and writes only the field that matches each parameter's
        /// type. Initialize uses it to capture the defaults.
        /// </summary>
        private void GetParameters(ParameterValue[] parameterValues)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                switch (parameters[i].type)
                {
                    case AnimatorControllerParameterType.Float:
                        parameterValues[i].floatValue =
                            GetFloat(parameters[i].nameHash);
                        break;

                    case AnimatorControllerParameterType.Int:
                        parameterValues[i].intValue =
                            GetInteger(parameters[i].nameHash);
                        break;

                    case AnimatorControllerParameterType.Bool:
                    case AnimatorControllerParameterType.Trigger:
                        parameterValues[i].boolValue =
                            GetBool(parameters[i].nameHash);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes every snapshot parameter to the animator through this class's setters. As a
        /// result, NaN or infinite float values are logged and skipped.
        /// </summary>
        private void SetParameters(ParameterValue[] parameterValues)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                switch (parameters[i].type)
                {
                    case AnimatorControllerParameterType.Float:
                        SetFloat(parameters[i].nameHash, parameterValues[i].floatValue);
                        break;

                    case AnimatorControllerParameterType.Int:
                        SetInteger(parameters[i].nameHash, parameterValues[i].intValue);
                        break;

                    case AnimatorControllerParameterType.Bool:
                        SetBool(parameters[i].nameHash, parameterValues[i].boolValue);
                        break;

                    // A stored true fires the trigger and a stored false clears it, so a restored
                    // trigger ends up in its saved state.
                    case AnimatorControllerParameterType.Trigger:
                        if (parameterValues[i].boolValue)
                        {
                            SetTrigger(parameters[i].nameHash);
                        }
                        else
                        {
                            ResetTrigger(parameters[i].nameHash);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Animation states must be read before parameters because GetState writes them in that
        /// order. The dirty flag defers applying the buffered values until the next Update.
        /// </summary>
        public override void SetState(IReader reader)
        {
            LoadAnimationStates(reader);
            LoadParameters(reader);
            animatorDirty = true;
        }

        /// <summary>
        /// Writes all animation states first and all parameters second. SetState reads them back in
        /// exactly this sequence.
        /// </summary>
        public override void GetState(IWriter writer)
        {
            GetAnimationStates(writer);
            GetParameters(writer);
        }

        /// <summary>
        /// Writes, for each layer, the weight cached by the last Update, the current state hash and
        /// its normalized time, then the pending-transition block.
        /// </summary>
        private void GetAnimationStates(IWriter writer)
        { 
            int layers = animator.layerCount;
            for (int i = 0; i < layers; i++)
            {
                writer.Write(layerWeights[i]);

                var state = animator.GetCurrentAnimatorStateInfo(i);
                writer.Write(state.shortNameHash);
                writer.Write(state.normalizedTime);

                // While a load is pending, the animator has not started the queued crossfade yet,
                // so the transition is taken from the local queue instead.
                if (animatorDirty)
                {
                    GetNextStateFromLocalQueue(writer, i);
                }
                else
                {
                    GetNextStateFromAnimator(writer, i);
                }
            }
        }

        /// <summary>
        /// Writes the first queued crossfade for the layer in the same layout LoadAnimationStates
        /// reads. If the layer has nothing queued, it writes only false.
        /// </summary>
        private void GetNextStateFromLocalQueue(IWriter writer, int layer)
        {
            for (int i = 0; i < crossfades.Count; i++)
            {
                if (crossfades[i].layer == layer)
                {
                    writer.Write(true);
                    writer.Write(crossfades[i].duration);
                    writer.Write(crossfades[i].state);
                    writer.Write(crossfades[i].normalizedTime);
                    return;
                }
            }
            writer.Write(false);
        }

        /// <summary>
        /// Records an in-progress transition as the part that remains. For example, a transition 40
        /// percent done, with a baked duration of 0.5 and a source speed of 1, writes (1 - 0.4) *
        /// 0.5 = 0.3. Crossfading over 0.3 on load then covers only the rest.
        /// </summary>
        private void GetNextStateFromAnimator(IWriter writer, int layer)
        {
            bool inTransition = animator.IsInTransition(layer);
            writer.Write(inTransition);

            if (inTransition)
            {
                var state = animator.GetCurrentAnimatorStateInfo(layer);
                var transitionInfo = animator.GetAnimatorTransitionInfo(layer);
                var normalizedTime = transitionInfo.normalizedTime;
                // userNameHash is the value matched against the baked transitionID entries for
                // this layer.
                var normalizedTransitionDuration = (1 - normalizedTime) * GetTransitionNormalizedDuration(layer, transitionInfo.userNameHash, state.speed);
                writer.Write(normalizedTransitionDuration);

                var nextState = animator.GetNextAnimatorStateInfo(layer);
                writer.Write(nextState.shortNameHash);
                writer.Write(nextState.normalizedTime);
            }
        }

        /// <summary>
        /// Chooses the source the same way GetAnimationStates does, so the states and parameters in
        /// one save always come from the same moment.
        /// </summary>
        private void GetParameters(IWriter writer)
        {
            if (animatorDirty)
            {
                GetParametersFromLocalValues(writer);
            }
            else
            {
                GetParametersFromAnimator(writer);
            }
        }

        private void GetParametersFromLocalValues(IWriter writer)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                switch (parameters[i].type)
                {
                    case AnimatorControllerParameterType.Float:
                        writer.Write(parameterValues[i].floatValue);
                        break;

                    case AnimatorControllerParameterType.Int:
                        writer.Write(parameterValues[i].intValue);
                        break;

                    case AnimatorControllerParameterType.Bool:
                    case AnimatorControllerParameterType.Trigger:
                        writer.Write(parameterValues[i].boolValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the animator to AddToBuilderNotNull. If an animator is set, it also reports that
        /// baking is required whenever either baked array is missing or its length differs from the
        /// layer count.
        /// </summary>
        public override StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = builder.AddToBuilderNotNull(animator);

            if (animator != null &&
                (defaultStates == null || defaultStates.Length != animator.layerCount ||
                transitions == null || transitions.Length != animator.layerCount))
            {
                builder = builder.AddToBuilderFormat("Baked values does not match statemachine. Bake required.");
            }

            return builder;
        }

        /// <summary>
        /// Reads live values for each snapshot parameter in snapshot order and writes triggers as
        /// bools.
        /// </summary>
        private void GetParametersFromAnimator(IWriter writer)
        { 
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                switch (parameter.type)
                {
                    case AnimatorControllerParameterType.Float:
                        writer.Write(animator.GetFloat(parameter.nameHash));
                        break;

                    case AnimatorControllerParameterType.Int:
                        writer.Write(animator.GetInteger(parameter.nameHash));
                        break;

                    case AnimatorControllerParameterType.Bool:
                    case AnimatorControllerParameterType.Trigger:
                        writer.Write(animator.GetBool(parameter.nameHash));
                        break;
                }
            }
        }
        
        private void LogStateSubscriptionError(string state, Action handler)
        {
            Debug.LogError($"Failed to sign up state listener event \"{state}\" in {handler.Method.DeclaringType.Name}");
        }

        /// <summary>
        /// Accepts null, which clears the animator and returns true, or an Animator, which is
        /// assigned and returns true. Any other object returns false and leaves the field as it
        /// was. Initialize is not rerun, so the parameter snapshot and layer count stay as they
        /// were first captured.
        /// </summary>
        public bool SetControlledObject(object controlledObject)
        {
            if (controlledObject == null)
            {
                animator = null;
                return true;
            }

            var outAnimator = controlledObject as Animator;
            if (outAnimator != null)
            {
                animator = outAnimator;
                return true;
            }

            return false;
        }
        #endregion
    }
}
