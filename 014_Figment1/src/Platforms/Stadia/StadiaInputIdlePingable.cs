/*
 * A pingable state behaviour with no persisted state. SetState and GetState read and write
 * nothing, and AppearPinged returns for every ping parameter type because its switch has only a
 * default case.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using InControl;
using UnityEngine;

namespace Platforms.Stadia
{
    public class StadiaInputIdlePingable : PingableStateBehaviour
    {
        public int howLongIdle = 120;

        public override void SetState(IReader reader)
        {
        }

        public override void GetState(IWriter writer)
        {
        }

        public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
        {
            switch (parameter.parameterType)
            {
                default:
                    return;
            }
        }
    }
}
