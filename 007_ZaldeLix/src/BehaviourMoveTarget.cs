/*
 * Concrete MoveTarget that keeps its offset or position in a public serialized field, which the
 * PositionVector property reads and writes directly.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;

namespace ZaldeLix
{
    [Serializable]
    public class BehaviourMoveTarget : MoveTarget
    {
        public Vector3 positionVector;

        public override Vector3 PositionVector
        {
            get
            {
                return positionVector;
            }

            set
            {
                positionVector = value;
            }
        }
    }
}
