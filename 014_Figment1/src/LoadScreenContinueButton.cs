/*
 * Shows a continue prompt once Activate is called: it plays an appear sound, vibrates the
 * controller, shows the button hint for the current input binding and raises the interpolator
 * toward 1. After that, the first Select press, or mouse press when touch is enabled, lowers the
 * interpolator and plays the disappear sound.
 */
using InControl;
using UnityEngine;

public sealed class LoadScreenContinueButton : MonoBehaviour
{
	public TInterpolator interpolator;
	public GameObject effectsContainer;
	public ControlledAudioSourceClip buttonAppearAudioClip;
	public ControlledAudioSourceClip buttonDisappearAudioClip;

	public float continueVibrationDuration = 1f;
	public Vibration continueVibration;

	private GameObject button;
	private bool initialized;

	/// <summary>
	/// Set by Deactivate so repeated presses play the disappear sound only once.
	/// </summary>
	private bool isDeactivating;

	public void Deactivate()
	{
		isDeactivating = true;
		interpolator.SetTarget(0f);
	}

	public void Activate()
	{
		buttonAppearAudioClip.SafePlay();
		
		InputManager.Vibrate(continueVibration, continueVibrationDuration, PlayDirection.Forward);
		
		effectsContainer.SetActive(false);
		
		InputManager.BindingSourceTypeChanged += HandleBindingSourceTypeChanged;
		SetButton();
		
		interpolator.SetTarget(1f);
		effectsContainer.SetActive(true);
		initialized = true;
	}

	private void Update()
	{
		if (!initialized) return;

		if (InputManager.MenuAction.Select.WasPressed || (InputManager.TouchEnabled && InputManager.AnyMouseButtonWasPressed))
		{
			if (!isDeactivating)
			{
				Deactivate();
				buttonDisappearAudioClip.SafePlay();
			}
		}
	}
	
	public void ButtonActivated()
	{
		
	}

	private void SetButton()
	{
		//Free existing buttonHint
		if (button != null)
		{
			PoolManager.Free(button);
		}

		//Create the right buttonHint
		button = ButtonHintUtility.GetButtonHint(InputManager.MenuAction.Select);
		if (button != null)
		{
			// False keeps the hint's local layout instead of its world position.
			button.transform.SetParent(transform, false);
		}
	}

	private void HandleBindingSourceTypeChanged(BindingSourceType bindingSourceType)
	{
		SetButton();
	}
}
