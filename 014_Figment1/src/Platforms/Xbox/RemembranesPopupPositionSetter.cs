/*
 * A MonoBehaviour holding only a private RectTransform field, with no behaviour.
 */
using UnityEngine;

namespace Platforms.Xbox
{
    public class RemembranesPopupPositionSetter : MonoBehaviour
    {
		private RectTransform rt;
    }
}
