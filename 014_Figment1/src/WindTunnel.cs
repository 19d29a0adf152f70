/*
 * Fades the tunnel material's alpha between 0 and 0.5 over one second whenever the parent
 * Windmill's Enabled flag changes. Start sets the alpha for the initial state. tunnelActive
 * records which fade was last started, so each change starts one coroutine.
 */
using System.Collections;
using UnityEngine;

public sealed class WindTunnel : MonoBehaviour {
    public MeshRenderer tunnel;
    // tunnel color mat cache
    private Material mat;
    private Windmill windmill;
    private Color startCol;
    private bool tunnelActive;

    // Use this for initialization
    void Start () {
        // material returns this renderer's own instance, so the fades leave the shared asset
        // alone.
        mat = tunnel.material;
        startCol = mat.GetColor("_Color");

        windmill = transform.parent.GetComponent<Windmill>();

        if (windmill.Enabled) {
            mat.SetColor("_Color", new Color(startCol.r, startCol.g, startCol.b, 0.5f));
        } else {
            mat.SetColor("_Color", new Color(startCol.r, startCol.g, startCol.b, 0f));
        }
        
    }

    void Update() {
        if (windmill.Enabled && !tunnelActive) {
            tunnelActive = true;
            StartCoroutine(ToggleTunnel(0f, 0.5f, false));
        }

        if (!windmill.Enabled && tunnelActive) {
            tunnelActive = false;
            StartCoroutine(ToggleTunnel(0.5f, 0f, true));
        }
    }

    private IEnumerator ToggleTunnel(float alphaFrom, float alphaTo, bool breakCompare) {
        for (float i = 0; i < 1f; i += Time.deltaTime) {
            mat.SetColor("_Color", new Color(startCol.r, startCol.g, startCol.b, Mathf.Lerp(alphaFrom, alphaTo, i)));
            yield return new WaitForEndOfFrame();
            // breakCompare is the opposite of the state this fade serves. When tunnelActive flips
            // back, this fade stops and the newer coroutine takes over.
            if (breakCompare == tunnelActive) {
                yield break;
            }
        }
        // Sets the exact final alpha, because the loop ends before the lerp fraction reaches 1.
        mat.SetColor("_Color", new Color(startCol.r, startCol.g, startCol.b, alphaTo));

        yield return null;
    }
}
