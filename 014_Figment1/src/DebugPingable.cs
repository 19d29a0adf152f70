/*
 * Logs what happens to a pingable state behaviour: pings pass to the base handling, the pinged
 * appearance logs the name and ping parameter, and state reads and writes only log that they ran.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class DebugPingable : PingableStateBehaviour
{
    public string name;

    void Awake()
    {
        // An empty name falls back to the GameObject's own name.
        if (string.IsNullOrEmpty(name))
        {
            name = base.name;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        base.Ping(sender, parameter, animationDelay, index);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        this.Debug("{0}: {1}", name, parameter.ToString());
    }

    public override void SetState(IReader reader)
    {
        this.Debug("Set State was called");
    }

    public override void GetState(IWriter writer)
    {
        this.Debug("Get State was called");
    }
}
