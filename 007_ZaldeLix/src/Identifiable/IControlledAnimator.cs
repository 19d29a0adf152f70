using System;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
    /// <summary>
    /// An interface which represents control over the most common Animator methods and events
    /// </summary>
    public interface IControlledAnimator : IController
    {
        /// <summary>
        /// Root motion position change for the last evaluated frame.
        /// </summary>
        Vector3 DeltaPosition
        {
            get;
        }

        /// <summary>
        /// Root motion rotation change for the last evaluated frame.
        /// </summary>
        Quaternion DeltaRotation
        {
            get;
        }

        /// <summary>
        /// Adds the given listener to the list of listeners for a given layer and state
        /// The function is called at the begining of the transition(when the transition is selected), 
        /// you can't change that transition from the callback.The end state of the transition and 
        /// the transition itself can be retrieved from the callback by using IControlledAnimator.GetNextAnimatorStateInfo
        /// The function is only called for transitions to actual states, transitions to exit(which is represented by 255) are not called.
        /// </summary>
        /// <param name="state">A state name that you wish to register this listener for. The name must be the full path name, ie "BaseLayer.StateMachine_Name.Idle"</param>
        /// <param name="handler">A delegate containing the callback function, which will be called when the Animator Controller selects a transition</param>
        bool AddStateEnterListener(string state, Action handler);

        /// <summary>
        /// Adds the given listener to the list of listeners for a given layer and state
        /// The function is called at the end of this state.
        /// </summary>
        /// <param name="state">A state name that you wish to register this listener for. The name must be the full path name, ie "BaseLayer.StateMachine_Name.Idle"</param>
        /// <param name="handler">A delegate containing the callback function, which will be called when the Animator Controller selects a transition</param>
        bool AddStateExitListener(string state, Action handler);

        /// <summary>
        /// Adds the given listener to the list of listeners for a given layer and state machine
        /// The function is called at the begining of the transition(when the transition is selected), 
        /// you can't change that transition from the callback. The end state of the transition and 
        /// the transition itself can be retrieved from the callback by using IControlledAnimator.GetNextAnimatorStateInfo.
        /// The function is only called for transitions to actual state machines, transitions to exit(which is represented by 255) are not called.
        /// </summary>
        /// <param name="state">A state machine name that you wish to register this listener for. The name must be the full path name, ie "BaseLayer.StateMachine_Name"</param>
        /// <param name="handler">A delegate containing the callback function, which will be called when the Animator Controller selects a transition</param>
        bool AddStateMachineEnterListener(string state, Action handler);

        /// <summary>
        /// Adds the given listener to the list of listeners for a given layer and state
        /// The function is called at the end of the state machine.
        /// </summary>
        /// <param name="state">A state machine name that you wish to register this listener for. The name must be the full path name, ie "BaseLayer.StateMachine_Name"</param>
        /// <param name="handler">A delegate containing the callback function, which will be called when the Animator Controller selects a transition</param>
        bool AddStateMachineExitListener(string state, Action handler);

        /// <summary>
        /// Sets the value of the given trigger parameter.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        void SetTrigger(int id);

        /// <summary>
        /// Resets the value of the given trigger parameter.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        void ResetTrigger(int id);


        /// <summary>
        /// Sets the value of the given boolean parameter.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        /// <param name="value">The new parameter value.</param>
        void SetBool(int id, bool value);

        /// <summary>
        /// Send float values to the Animator to affect transitions.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        /// <param name="value">The new parameter value.</param>
        void SetFloat(int id, float value);

        /// <summary>
        /// Send float values to the Animator to affect transitions.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        /// <param name="value">The new parameter value.</param>
        /// <param name="dampTime">The damper total time.</param>
        /// <param name="deltaTime">The time delta between calls to SetFloat.</param>
        void SetFloat(int id, float value, float dampTime, float deltaTime);

        /// <summary>
        /// Sets the value of the given integer parameter.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        /// <param name="value">The new parameter value.</param>
        void SetInteger(int id, int value);

        /// <summary>
        /// Returns the value of the given boolean parameter.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        bool GetBool(int id);

        /// <summary>
        /// Returns the value of the given float parameter.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        float GetFloat(int id);

        /// <summary>
        /// Returns the value of the given integer parameter.
        /// </summary>
        /// <param name="id">The unique identifier of the Animator's parameter</param>
        int GetInteger(int id);

        /// <summary>
        /// Creates an overriden transition from the current state to a specified normalized time on a given layer. 
        /// Layers are used to play multiple animation in parallel e.g. body, facial expressions.
        /// </summary>
        /// <param name="stateNameHash">The hash of the state name to transition to</param>
        /// <param name="transitionDuration">The transition duration</param>
        /// <param name="layer">The layer where the transition will happend.</param>
        /// <param name="normalizedTime">Time to start transition. Note: This parameter represents a normalized time which is 
        /// clamped between 0 and 1 when it is passed</param>
        void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime);

        /// <summary>
        /// Determines if the state identifier exists
        /// </summary>
        bool HasState(int layerIndex, int stateID);

        /// <summary>
        /// Determines if the parameter exists
        /// </summary>
        /// <param name="id">Name hash</param>
        /// <returns>True if the parameter with the hash run-time constant exists</returns>
        bool HasParameter(int id);

        /// <summary>
        /// Stops the animation playback.
        /// </summary>
        void Stop(int layer);

        /// <summary>
        /// Stops playing animation on all layers.
        /// </summary>
        void Stop();
    }
}
