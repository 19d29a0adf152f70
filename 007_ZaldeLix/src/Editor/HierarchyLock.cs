/*
 * Declares a component with no members, so attaching it to a GameObject adds no behavior of its
 * own.
 */
using UnityEngine;
using ZaldeLix.Utility;

namespace ZaldeLix.Editor
{
	public class HierarchyLock : MonoBehaviour
	{
	}
}
