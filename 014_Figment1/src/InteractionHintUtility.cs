/*
 * Checks for interaction hints: CanPlaceItem needs an interactable that accepts items and has an
 * empty receiver, and CanUse reports the Useable component's CanBeUsed; a null interactable or a
 * missing part gives false.
 */
using UnityEngine;

public static class InteractionHintUtility
{
    public static bool CanPlaceItem(Interactable interactable)
    {
        bool result = false;

        if (interactable != null && interactable.CanReceiveItem)
        {
            if (interactable.ItemReceiverPingable != null)
            {
                result = !interactable.ItemReceiverPingable.HasItem;
            }

            // When both a pingable receiver and a socket exist, the socket's result overrides the
            // receiver's.
            if (interactable.ItemSocket != null)
            {
                result = !interactable.ItemSocket.HasItem;
            }
        }

        return result;
    }

    public static bool CanUse(Interactable interactable)
    {
        bool result = false;

        if (interactable != null && interactable.Useable != null)
        {
            result = interactable.Useable.CanBeUsed;
        }
        return result;
    }

}
