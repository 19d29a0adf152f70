/*
 * On Start, reads a boolean from Unity Remote Settings, falling back to defaultValue, and invokes
 * either onTrue or onFalse once.
 */
using UnityEngine;
using UnityEngine.Events;

public class RemoteSettingsEventSender : MonoBehaviour
{
	public string key;
	public bool defaultValue;
	public UnityEvent onTrue;
	public UnityEvent onFalse;
	// Use this for initialization
	void Start ()
	{
		if (RemoteSettings.GetBool(key, defaultValue))
			onTrue.Invoke();
		else
			onFalse.Invoke();
	}
}
