/*
 * An empty component that adds no data or behaviour beyond being present on a GameObject.
 */
using UnityEngine;

public sealed class TrainTrack : MonoBehaviour
{

}
