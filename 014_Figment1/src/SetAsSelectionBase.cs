/*
 * Makes this object the selection base when clicking its children in the scene view.
 */
using UnityEngine;

[SelectionBase]
public sealed class SetAsSelectionBase : MonoBehaviour
{

}
