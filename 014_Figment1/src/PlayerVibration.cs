/*
 * Drives controller vibration for the player. Update vibrates continuously while the fight
 * component's special charge is above a threshold and silences the controller once when the charge
 * drops. The other methods fire fixed-length vibrations for dodge, hurt, death and sword attacks
 * through InputManager. The dodge vibration is a per-instance copy whose side curve is rewritten
 * on every dodge to lean toward the dodge direction.
 */
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class PlayerVibration : MonoBehaviour
{
    [Header("Sword Charge")]
    [FormerlySerializedAs("vibration")]
    public Vibration chargeVibration;
    public float chargeStartThreshold = 0.5f;

    [Header("Sword Spin")] 
    public Vibration swordSpinVibration;
    public float swordSpinVibrationDuration = 0.6f;

    [Header("Sword Attack")] 
    public Vibration swordAttackVibration;
    public float swordAttackVibrationDuration = 0.2f;
    
    [Header("Sword Attack Final")]
    public Vibration swordAttackFinalVibration;
    public float swordAttackFinalVibrationDuration = 0.2f;
    
    [Header("Dodge")] 
    public Vibration dodgeVibration;
    public float dodgeVibrationDuration = 0.76f;
    /// <summary>
    /// Two keys at times 0 and 1 whose values VibrateDodge overwrites; the same array is reassigned
    /// to the cloned vibration's side curve.
    /// </summary>
    private Keyframe[] dodgeVibrationSides = new []
    {
        new Keyframe(0f, 0f),
        new Keyframe(1f, 0f)
    };

    [Header("Hurt")] 
    public Vibration hurtVibration;
    public float hurtVibrationDuration = 0.76f;

    [Header("Death")] 
    public Vibration deathVibration;
    public float deathVibrationDuration = 0.76f;

    private bool chargeVibrating;
    private PlayerFight playerFight;

    private void Awake()
    {
        // Requires a PlayerFight on the same GameObject, because Update reads it every frame.
        playerFight = GetComponent<PlayerFight>();
        
        // Clone original vibration to allow run-time editing.
        dodgeVibration = Instantiate(dodgeVibration);
        // Attaches the editable key array to the clone, so later edits never reach the shared
        // asset.
        dodgeVibration.side.KeyFrames = dodgeVibrationSides;
    }

    private void Update()
    {
        // Pausing stops the charge vibration through the else branch, even while the charge stays
        // high.
        if (playerFight.SpecialCharge > chargeStartThreshold && !TimeManager.IsPaused)
        {
            var chargePercent = playerFight.SpecialCharge;
            chargeVibration.GetValue(chargePercent).Vibrate();
            chargeVibrating = true;
        }
        else if (chargeVibrating)
        {
            // The chargeVibrating flag makes the silence call happen once per drop rather than
            // every frame.
            Vibration.VibrationValue.VibrateSilent();
            chargeVibrating = false;
        }
    }

    public void VibrateDodge(float direction)
    {
        if (dodgeVibration == null)
            return;

        // Indexing the array writes into the Keyframe structs in place. The two ends receive
        // direction and its negation, each mapped from -1..1 into 0..1, so they move in opposite
        // ways as direction changes.
        dodgeVibrationSides[0].value = MathUtility.MapToRange(direction, -1f, 1f, 0f, 1f);
        dodgeVibrationSides[1].value = MathUtility.MapToRange(-direction, -1f, 1f, 0f, 1f);
        // Reassigns the array so the side curve picks up the new values.
        dodgeVibration.side.KeyFrames = dodgeVibrationSides;

        InputManager.Vibrate(dodgeVibration, dodgeVibrationDuration);
    }

    internal void VibrateDeath()
    {
        InputManager.Vibrate(deathVibration, deathVibrationDuration);
    }
    
    internal void VibrateHurt()
    {
        InputManager.Vibrate(hurtVibration, hurtVibrationDuration);
    }
    
    internal void VibrateSwordSpinAttack()
    {
        InputManager.Vibrate(swordSpinVibration, swordSpinVibrationDuration);
    }

    internal void VibrateAttack() {
        InputManager.Vibrate(swordAttackVibration, swordAttackVibrationDuration);
    }

    internal void VibrateFinalAttack() {
        InputManager.Vibrate(swordAttackFinalVibration, swordAttackFinalVibrationDuration);
    }
}
