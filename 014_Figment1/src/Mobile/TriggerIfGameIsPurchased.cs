/*
 * On Start, fires one of two serialized UnityEvents depending on purchase state. Start always
 * passes true, so onPurchased fires and onNotPurchased never does.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Mobile
{
    public class TriggerIfGameIsPurchased : MonoBehaviour
    {
        [SerializeField]
        private bool invert = false;
        /// <summary>
        /// The old serialized field name is kept so values saved under it still load.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("onTriggered")]
        private UnityEvent onPurchased;
        [FormerlySerializedAs("onStart")]
        [SerializeField]
        private UnityEvent onNotPurchased;

        private void Start()
        {
            Trigger(true);
        }

        private void Trigger(bool state)
        {
            if (state)
            {
                onPurchased.Invoke();
            }
            else
            {
                onNotPurchased.Invoke();
            }
        }
    }
}
