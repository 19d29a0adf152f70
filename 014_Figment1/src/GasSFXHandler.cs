/*
 * Uses one spawned audio object to follow the nearest gas cloud that is shown as enabled, measured
 * from the audio listener. The object is hidden when no such cloud exists. The cloud list is
 * gathered once in Awake, so clouds added later are not followed.
 */
using UnityEngine;

public sealed class GasSFXHandler : MonoBehaviour
{
    public GameObject gasAudioSourcePrefab;

    private PoisonGasCloud[] gasClouds;
    private Transform gasAudioTransform;

    private void Awake()
    {
        gasClouds = FindObjectsOfType<PoisonGasCloud>();
        if (gasClouds == null)
        {
            enabled = false;
            return;
        }

        var gasAudioObject = Instantiate(gasAudioSourcePrefab);
        gasAudioTransform = gasAudioObject.transform;
    }
    

    private void Update()
    {
        // float.MaxValue marks "no cloud found". It survives the loop only when every cloud is
        // null or disabled, and then the audio object is deactivated below.
        var distanceSqr = float.MaxValue;
        foreach(var gasCloud in gasClouds)
        {
            if(gasCloud != null && gasCloud.AppearEnabled)
            {
                var gasDistanceSqr = (AudioListenerManager.Position - gasCloud.CachedTransform.position).sqrMagnitude;
                if(gasDistanceSqr < distanceSqr)
                {
                    distanceSqr = gasDistanceSqr;
                    gasAudioTransform.position = gasCloud.CachedTransform.position;
                }
            }
        }
        gasAudioTransform.gameObject.SetActive(distanceSqr < float.MaxValue);
    }


}
