/*
 * Creates one copy of myGameObject when the scene starts.
 */
using UnityEngine;

public sealed class InstantiateGameObject : MonoBehaviour {
    public GameObject myGameObject;

	void Start () {
        Instantiate(myGameObject);
    }
}
