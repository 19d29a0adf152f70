using UnityEngine;
using UnityEngine.Playables;

namespace ZaldeLix.Timeline
{
    public class InvokeMethodMixerBehaviour : PlayableBehaviour
    {
        // NOTE: This function is called at runtime and edit time.  Keep that in mind when setting the values of properties.
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            MonoBehaviour trackBinding = playerData as MonoBehaviour;

            // Unity's bool conversion also treats a destroyed object as missing.
            if (!trackBinding)
                return;

            int inputCount = playable.GetInputCount ();

            // Reads each input's weight and behaviour but does nothing with them; calls happen in
            // the clip's OnBehaviourPlay.
            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                ScriptPlayable<InvokeMethodBehaviour> inputPlayable = (ScriptPlayable<InvokeMethodBehaviour>)playable.GetInput(i);
                InvokeMethodBehaviour input = inputPlayable.GetBehaviour ();
            }
        }
    }
}
