/*
 * Timeline playable behaviour that calls a configured method when its clip starts playing. The
 * clip supplies the MonoBehaviour to call through SetBehaviour, and the behaviour copies it into
 * TargetMethod again just before each call.
 */
using UnityEngine;
using UnityEngine.Playables;
using System;
using ZaldeLix.Utility;

namespace ZaldeLix.Timeline
{
    [Serializable]
    public class InvokeMethodBehaviour : PlayableBehaviour
    {
        public InvokeMethodTarget TargetMethod;

        public MonoBehaviour TargetBehaviour;

        /// <summary>
        /// Allows the invokeatble method behaviour to be changed at runtime.
        /// </summary>
        public void SetBehaviour(MonoBehaviour TargetBehaviour) 
        {
            this.TargetBehaviour = TargetBehaviour;
            TargetMethod.target = TargetBehaviour;
        }
        /// <summary>
        /// When false, a clip that starts in edit mode does nothing, and only play mode calls the
        /// method.
        /// </summary>
        public bool InvokeInEditor;

        override public void OnPlayableCreate(Playable playable)
        {

        }
        override public void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // OnBehaviourPlay fires when the clip becomes active, so the method runs once each
            // time playback enters the clip.
            if (Application.isPlaying || InvokeInEditor)
            {
                // Re-syncs the target in case TargetBehaviour changed after SetBehaviour ran.
                TargetMethod.target = TargetBehaviour;
                TargetMethod.Invoke();
            }
        }
        override public void ProcessFrame(Playable playable, FrameData info, object playerData)
        {

        }
    }
}
