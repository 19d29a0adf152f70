/*
 * Shows the localized name of the current scene for a set time. The label fades in and out through
 * a TInterpolator. ShowName activates the object and sets a deadline. Once the deadline passes,
 * Update keeps the fade target at 0 and disables the object when the fade reaches 0. Pausing and
 * loading a save push the fade target to 0.
 */
using TMPro;
using UnityEngine;

public sealed class LevelTextUI : MonoBehaviour
{
    public float defaultStayDuration = 3.0f;
    
    public TInterpolator textInterpolator;
    public TextMeshProUGUI textBox;

    float displayUntil;
    
    void Start ()
    {
        TimeManager.PauseStateChanged += HandlePauseChanged;
        SaveManager.OnPostLoad += HandleLoad;
    }

    void HandleLoad()
    {
        // Always turn off the text label
        SetActivated(false);
    }

    void HandlePauseChanged(bool paused)
    {
        if (paused)
        {
            SetActivated(false);
        }
    }

    public void ShowName()
    {
        ShowName(defaultStayDuration);
    }

    public void ShowName(float duration)
    {
        // The deadline uses scaled Time.time, so it does not advance while time is stopped.
        displayUntil = Time.time + duration;
        SetActivated(true);
    }

    void SetActivated(bool state)
    {
        if (state)
        {
            gameObject.SetActive(state);
        }
        
        string sceneName = SceneManager.SceneName;
        textBox.text = sceneName != null ? LocalizationManager.Get(sceneName) : "";
        
        // Fades in only when asked to show, still before the deadline, and with non-empty text; a
        // scene without a name shows nothing.
        textInterpolator.SetTarget(state && Time.time <= displayUntil && !string.IsNullOrEmpty(textBox.text) ? 1 : 0);
    }

    void Update ()
    {
        if (Time.time > displayUntil)
        {
            SetActivated(false);
            
            // The object is disabled only after the fade-out has fully finished.
            if (textInterpolator.T == 0.0f)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
