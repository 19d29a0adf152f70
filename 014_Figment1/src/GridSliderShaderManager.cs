/*
 * Keeps one shared manager object per scene that registered slider projector lights join through
 * Add, and each frame marks only the registered light nearest the player as active. The manager is
 * found or created on first use of Instance, and Initialize builds the list once when the instance
 * is first set, so lights may register before the manager's own Start runs. A second manager in
 * the scene removes its own component.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using System.Collections.Generic;

/// <summary>
/// Manages shaders for grid sliders as well as dynamic light behaviour.
/// </summary>
public sealed class GridSliderShaderManager : MonoBehaviour
{
    private static GridSliderShaderManager instance;
    public static GridSliderShaderManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    public static bool Exists => instance != null;

    private List<GridSliderProjectorLight> gridSliders;

    public static void Add(GridSliderProjectorLight gridSliderProjectorLight) => Instance.AddInternal(gridSliderProjectorLight);

    public static void EnsureExistence()
    {
        if (!Exists)
        {
            GridSliderShaderManager instance = FindObjectOfType<GridSliderShaderManager>();

            if (instance == null)
            {
                GameObject gameObject = new GameObject("Grid Slider Shader Manager", typeof(GridSliderShaderManager));
                instance = gameObject.GetComponent<GridSliderShaderManager>();
            }

            GridSliderShaderManager.instance = instance;

            // Initialize runs right after assignment, so a later Start on this same object sees
            // itself as the instance and keeps the filled list.
            instance.Initialize();
        }
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning($"Multiple Grid Slider Shader Manager in scene.");

            // Only this component is destroyed; its GameObject stays.
            Destroy(this);
        }
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private void Update()
    {
        SetClosestGridSliderActtive();
    }

    private void Initialize()
    {
        gridSliders = new List<GridSliderProjectorLight>();
    }

    private void AddInternal(GridSliderProjectorLight gridSliderProjectorLight)
    {
        gridSliders.Add(gridSliderProjectorLight);
    }

    private void SetClosestGridSliderActtive()
    {
        // Without a player, distances are measured from the world origin.
        Vector3 position = PlayerManager.HasInstance ? PlayerManager.Position : Vector3Utility.zero;

        GridSliderProjectorLight closestGridSlider = null;
        float closestDistance = float.PositiveInfinity;

        if (gridSliders != null)
        {
            foreach (GridSliderProjectorLight gridSlider in gridSliders)
            {
                // Squared distance gives the same ordering as true distance without a square root.
                float distance = Vector3.SqrMagnitude(gridSlider.transform.position - position);

                // Strict comparison means ties keep the earlier light: with squared distances 4,
                // 4, 9, only the first stays a candidate.
                if (distance < closestDistance)
                {
                    // A former closest light loses its flag once a nearer one is found, so at most
                    // one light ends up active.
                    if (closestGridSlider != null)
                    {
                        // Disable the previous one
                        closestGridSlider.IsActive = false;
                    }

                    closestGridSlider = gridSlider;
                    closestDistance = distance;
                }
                else
                {
                    gridSlider.IsActive = false;
                }
            }
        }

        // Enable closest
        if (closestGridSlider != null)
        {
            closestGridSlider.IsActive = true;
        }
    }
}
