/*
 * Exposes an inspector-assigned list of webBones transforms and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class SpiderWebHandle : MonoBehaviour {

    public List<Transform> webBones;
}
