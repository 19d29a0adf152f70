/*
 * Applies rain intensity presets whenever the W03_RainState variable changes. `Update` polls
 * `VariableManager` and, on a change, clamps the value to a preset index. `SetRainState` then sets
 * splash and cloud emission rates, toggles the splash sub-emitters, and enables a fraction of the
 * raindrops. The drops are shuffled once at `Start`, so the active subset is random but stays
 * stable between changes.
 */
using UnityEngine;

[System.Serializable]
public sealed class RainState
{
    public string name = "RainState";
    public float splashRate = 100f;
    public float cloudRainRate = 200f;
    [Range(0, 1)]
    public float rainDropPercentage = 1f;

}

public class RainController : MonoBehaviour
{
    /// <summary>
    /// Starts at -1, so the first `Update` applies a preset for any other variable value.
    /// </summary>
    private int currentState = -1;

    public ParticleSystem splashSystem;
    public ParticleSystem[] cloudRain;
    public ParallaxRainDrop[] rainDrops;
    public RainState[] rainStates;
    ParticleSystem collision0;

    // Use this for initialization
    void Start()
    {
        if (splashSystem != null)
            collision0 = splashSystem.subEmitters.GetSubEmitterSystem(0);

        Shuffle(rainDrops);

    }
    private void Update()
    {
        if (VariableManager.Get(Variable.W03_RainState) != currentState)
        {
            // Out-of-range values use the nearest preset. A value of 7 with three presets uses
            // index 2.
            SetRainState(rainStates[GetStateIndex(VariableManager.Get(Variable.W03_RainState))]);
            currentState = VariableManager.Get(Variable.W03_RainState);
        }
    }

    void SetRainState(RainState state)
    {
        // A splash rate of 0 only disables the sub-emitters; the emission rate keeps its last
        // value.
        if (state.splashRate == 0)
        {
            SetSplashCollision(false);
            

        }
        else
        {
            if (splashSystem != null)
            {
                ParticleSystem.EmissionModule splashEmission = splashSystem.emission;
                ParticleSystem.MinMaxCurve curve = splashEmission.rate;

                // Only the curve's `constantMax` is replaced; the rest of the rate curve is kept.
                curve.constantMax = state.splashRate;

                splashEmission.rate = curve;

                SetSplashCollision(true);
            }
                
        }


        foreach (ParticleSystem rain in cloudRain)
        {
            ParticleSystem.EmissionModule rainEmission = rain.emission;
            ParticleSystem.MinMaxCurve curve = rainEmission.rate;

            curve.constantMax = state.cloudRainRate;

            rainEmission.rate = curve;
        }
        

        

        for (int i = 0; i < rainDrops.Length; i++)
        {
            // Truncated. For example, 20 drops at 0.35 gives 7 active drops, indices 0 to 6.
            int activeDropCount = (int)(rainDrops.Length * state.rainDropPercentage);
           
            if (i >= activeDropCount)
            {
                
                // Inactive drops keep moving until they next leave the rectangle. Then `GotKilled`
                // sees `move` false and parks them.
                rainDrops[i].move = false;
                rainDrops[i].transform.parent = rainDrops[i].controller.outOfRotationParkingLot;
            }
            else
            {
                // Active drops are unparked and put back under their layer.
                rainDrops[i].move = true;
                rainDrops[i].parked = false;
                rainDrops[i].transform.parent = rainDrops[i].controller.parallaxLayers[(int)rainDrops[i].parallaxLayer];
            }
        }
    }

    /// <summary>
    /// Fisher–Yates shuffle: each index swaps with a random index from itself to the end, since
    /// `Random.Range`'s int maximum is exclusive.
    /// </summary>
    void Shuffle(ParallaxRainDrop[] drops)
    {
        for (int i = 0; i < drops.Length; i++)
        {
            var tmp = drops[i];
            var randomIndex = Random.Range(i, drops.Length);
            drops[i] = drops[randomIndex];
            drops[randomIndex] = tmp;
        }
    }

    int GetStateIndex(int i)
    {
        return Mathf.Clamp(i, 0, rainStates.Length - 1);
    }

    void SetSplashCollision(bool condition)
    {
        if (splashSystem != null)
        {
            ParticleSystem.SubEmittersModule subEmittersModule = splashSystem.subEmitters;
            subEmittersModule.enabled = condition;
        }
    }

}
