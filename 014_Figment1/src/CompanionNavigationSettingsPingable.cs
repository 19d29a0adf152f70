/*
 * Lets pings change the shared companion's follow settings. None applies newValues, Reset restores
 * the values read at Start, and Bool freezes or unfreezes movement through CanMove. Ping passes
 * only those three parameter types on to the base class and logs any other type as wrong.
 * AppearPinged maps each of the three types to its effect. Nothing is persisted, because GetState
 * and SetState are empty.
 */
using System;
using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class CompanionNavigationSettingsPingable : PingableStateBehaviour
{
    /// <summary>
    /// These defaults equal CompanionNavigation's own field defaults for playerDistance, moveSpeed
    /// and brakeDistance.
    /// </summary>
    public Data newValues = new Data(1.2f, 10, 5);
    private CompanionNavigation companion;
    private Data originalValues;
    [Serializable]
    public struct Data {
        public float playerDistance;
        public float moveSpeed;
        public float brakeDistance;

        public Data(float playerDist, float speed, float brakeDist)
        {
            this.playerDistance = playerDist;
            this.moveSpeed = speed;
            this.brakeDistance = brakeDist;
        }
    }

    #region MonoBehaviour
    protected override void Start()
    {
        base.Start();

        // Cache the companion
        companion = CompanionManager.Navigation;

        // Read once at Start, so Reset restores what the companion had at that moment, not values
        // written later by other pings.
        originalValues.playerDistance = companion.playerDistance;
        originalValues.moveSpeed = companion.moveSpeed;
        originalValues.brakeDistance = companion.brakeDistance;
    }
    #endregion

    #region Logic
    /// <summary>
    /// Writes only the three tuning fields. The companion picks them up the next time its speed or
    /// destination logic reads them.
    /// </summary>
    public void SetCompanion(Data data)
    {
        companion.playerDistance = data.playerDistance;
        companion.moveSpeed = data.moveSpeed;
        companion.brakeDistance = data.brakeDistance;
    }

    private void FreezeCompanion(bool canMove)
    {
        // CanMove zeroes the animator speed only when the value actually changes. Turning movement
        // back on also recomputes the destination from the player's position.
        companion.CanMove = canMove;
    }
    #endregion
    #region PingableStateBehaviour
    public override IIdentifiableStateType StateBehaviourType => IdentifiableStateType.Pingable;

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                SetCompanion(newValues);
                break;
            case PingParameterType.Reset:
                SetCompanion(originalValues);
                break;
            case PingParameterType.Bool:
                FreezeCompanion(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    #endregion
    #region IPersistentState
    public override void GetState(IWriter writer)
    {
    }

    public override void SetState(IReader reader)
    {
    }
    #endregion
}
