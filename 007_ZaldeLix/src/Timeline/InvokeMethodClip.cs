/*
 * Timeline clip asset whose playable is a clone of the template behaviour, with the clip's
 * TargetBehaviour pushed into it. InvokeMethodTrack sets TargetBehaviour from the track binding
 * before the playables are built.
 */
using UnityEngine;
using System;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using ZaldeLix.Utility;

namespace ZaldeLix.Timeline
{
    [Serializable]
    public class InvokeMethodClip : PlayableAsset, ITimelineClipAsset
    {
        public InvokeMethodBehaviour template = new InvokeMethodBehaviour();
        //The MonoBehaviour that holds the local timeline methods
        [HideInInspector]
        public MonoBehaviour TargetBehaviour;
        public ClipCaps clipCaps
        {
            // No blending, extrapolation or speed features are advertised to Timeline.
            get { return ClipCaps.None; }
        }

        override public Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<InvokeMethodBehaviour>.Create(graph, template);
            // Set on the cloned behaviour, so each playable instance targets the binding the track
            // supplied.
            playable.GetBehaviour().SetBehaviour(TargetBehaviour);
            return playable;
        }
    }
}
