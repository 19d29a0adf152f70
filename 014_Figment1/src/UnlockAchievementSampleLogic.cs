/*
 * A MonoBehaviour that unlocks the achievement with ID string "1" through
 * Helpers.UnlockAchievement and shows a status message in a UI Text.
 */
using Microsoft.Xbox.Gdk;
using UnityEngine;
using UnityEngine.UI;

public class UnlockAchievementSampleLogic : MonoBehaviour
{
    public Text output;

    public void UnlockAchievement()
    {
        Helpers.UnlockAchievement("1");
        // The text is set right after the call is made, without waiting for any result.
        output.text = "Unlocking achievement...";
    }
}
