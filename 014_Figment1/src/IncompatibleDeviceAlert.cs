/*
 * Pingable state behaviour of the Isolated state type. It holds a serialized popup reference, a
 * RemoteSettingsStorage and a remote settings key name, and its ping, save and load overrides have
 * empty bodies.
 */
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.Persistence;
using ZaldeLix.State;
using UnityEngine;

public class IncompatibleDeviceAlert : PingableStateBehaviour
{
    #region PingableStateBehaviour
    public override IIdentifiableStateType StateBehaviourType => IdentifiableStateType.Isolated;

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {    
    }

    public override void SetState(IReader reader)
    {        
    }

    public override void GetState(IWriter writer)
    {        
    }
    #endregion PingableStateBehaviour

    #region Fields
    [SerializeField]
    private RaisePopupMenuPingable popup;

    private RemoteSettingsStorage remoteSettingsStorage = new RemoteSettingsStorage();

    private const string incompatibleDeviceKey = "incompatible_devices";
    #endregion Fields
}
