/*
 * Plays attack slash trails from a pool of ten prefab instances. SetTrails takes the next instance
 * in round-robin order and parents it to trailParent at a fixed offset and rotation. A coroutine
 * then waits an optional offset and drives the material's _Length, _Radius and _Alpha from curves
 * over animLength seconds. After detachTime the trail is unparented, so it stays put in world
 * space.
 */
using System.Collections;
using ZaldeLix.Utility;
using UnityEngine;

[System.Serializable()]
public sealed class AttackTrailValues
{
    #region Fields

    public string name = "Values";
    [Tooltip("Only positive, zero and negative will be ignored")]
    public float animOffset;
    [Tooltip("Length of the animation in seconds, will start after offset")]
    public float animLength;
    public AnimationCurve radius;
    public AnimationCurve length;
    public AnimationCurve alpha;
    [Tooltip("The time at which the trail will detach from parent")]
    public float detachTime;
    public Vector3 rotation;

    #endregion Fields
}

[System.Serializable()]
public class WeaponTrailRenderer
{
    #region Fields

    public Transform trans;
    public MeshRenderer meshRenderer;

    #endregion Fields
}

public class AttackTrails : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// When set, every attack takes its timing and curves from trailValues[0], but its rotation
    /// still comes from its own index.
    /// </summary>
    public bool useSameValuesForAll;
    public AttackTrailValues[] trailValues;

    public Transform trailPrefab;
    public Transform trailParent;
    private Vector3 trailOffset = new Vector3(-0.2513551f, -0.04900116f, 0);

    /// <summary>
    /// Slots are reused in turn. An eleventh trail started while the first is still animating takes
    /// over that same instance.
    /// </summary>
    WeaponTrailRenderer[] trailPool = new WeaponTrailRenderer[10];
    int currentTrail;

    public bool isActive = true;
    private float move;

    #endregion Fields

    #region Functions

    public void Awake()
    {
        for (int i = 0; i < trailPool.Length; i++)
        {
            trailPool[i] = new WeaponTrailRenderer();
            trailPool[i].trans = Instantiate(
                trailPrefab,
                -Vector3Utility.up * 100,
                QuaternionUtility.identity);
            trailPool[i].trans.name = "TrailAttack " + i;
            trailPool[i].meshRenderer = trailPool[i].trans.GetComponent<MeshRenderer>();
        }
    }

    public void SetTrails(int i)
    {
        if (!isActive)
            return;

        // Increments before use, so the first trail uses slot 1 and slot 0 comes after slot 9.
        currentTrail++;
        if (currentTrail >= trailPool.Length)
            currentTrail = 0;

        trailPool[currentTrail].trans.localScale = Vector3Utility.one;
        trailPool[currentTrail].trans.parent = trailParent;
        trailPool[currentTrail].trans.localPosition = trailOffset;

        trailPool[currentTrail].trans.localEulerAngles = trailValues[i].rotation;

        StartCoroutine(AnimateTrail(i, currentTrail));
        PlayerManager.Controller.Move(base.transform.forward * move);
    }

    IEnumerator AnimateTrail(int i, int cur)
    {
        bool parented = true;
        int valuesIndex = i;
        if (useSameValuesForAll)
        {
            valuesIndex = 0;
        }

        //	offset
        var offsetTimer = 0f;
        if (trailValues[valuesIndex].animOffset > 0)
        {
            while (offsetTimer < 1)
            {
                // Normalised to 1: an animOffset of 0.2 at 60 fps takes about 12 frames.
                offsetTimer += Time.deltaTime / trailValues[valuesIndex].animOffset;
                yield return new WaitForEndOfFrame();
            }
        }

        trailPool[cur].meshRenderer.enabled = true;

        var timer = 0f;
        var detachTimer = 0f;
        while (timer < 1)
        {
            trailPool[cur].meshRenderer.material.SetFloat("_Length", trailValues[valuesIndex].length.Evaluate(timer));
            trailPool[cur].meshRenderer.material.SetFloat("_Radius", trailValues[valuesIndex].radius.Evaluate(timer));
            trailPool[cur].meshRenderer.material.SetFloat("_Alpha", trailValues[valuesIndex].alpha.Evaluate(timer));

            // With animLength 0.5 and 0.02 s frames, the curves are sampled at 0, 0.04, 0.08 and
            // so on, until the timer reaches 1.
            timer += Time.deltaTime / trailValues[valuesIndex].animLength;

            // Counts seconds since the trail became visible, so detachTime is measured after the
            // offset.
            detachTimer += Time.deltaTime;
            if(detachTimer > trailValues[valuesIndex].detachTime && parented)
            {
                parented = false;
                trailPool[cur].trans.parent = null;
            }

            yield return new WaitForEndOfFrame();

        }
        trailPool[cur].meshRenderer.enabled = false;
        yield return null;
    }
    #endregion Functions
}
