/*
 * Plays a pooled hit marker that drifts by moveOffset and fades out, then returns itself to the
 * pool. Play records the start time and position. Each Update then interpolates the offset over
 * moveDuration, places the marker at its start point or at Target, and fades opacity from 1 to 0
 * over fadeOutDuration. Before a save is loaded, an allocated marker with autoDeallocate set is
 * also freed.
 */
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class HitIndicator : MonoBehaviour, IPoolable
{
	public bool autoDeallocate = true;
	public string opacityPropertyName = "_Opacity";
	public float fadeOutDuration = 0.25f;
	public Interpolation fadeOutInterpolation = Interpolation.FastSlow;
	public Vector3 moveOffset = new Vector3(0f, 0.2f, 0f);
	public float moveDuration = 0.5f;
	public bool matchPosition = false;
	public bool matchRotation = false;
	public Interpolation moveInterpolation;
	/// <summary>
	/// Resolved from opacityPropertyName in Awake, so renaming the property afterwards has no
	/// effect.
	/// </summary>
	private int OPACITY_PROPERTY;
	private RendererMaterials[] materials;
	private bool isAllocated = false;
	private bool isRunning = false;
	private float startTime;
	private Vector3 startPosition;
	private Vector3 positionOffset;
	private Transform cachedTransform;
	private Transform target;

	public Transform Target
	{
		get
		{
			return target;
		}
		set
		{
			target = value;

			if (target != null)
			{
				// A non-null target snaps the marker at once, using the current start position and
				// offset.
				UpdateTransform();
			}
		}
	}

	public Vector3 Position
	{
		get
		{
			if (cachedTransform != null)
			{
				return cachedTransform.position;
			}
			else
			{
				return Vector3Utility.zero;
			}
		}
		set
		{
			if (cachedTransform != null)
			{
				cachedTransform.position = value;
			}
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return cachedTransform.rotation;
		}
		set
		{
			if (cachedTransform != null)
			{
				cachedTransform.rotation = value;
			}
		}
	}

	private void Awake()
	{
		isAllocated = false;

		OPACITY_PROPERTY = Shader.PropertyToID(opacityPropertyName);

		cachedTransform = GetComponent<Transform>();

		LoadMaterials();

		SaveManager.OnPreLoad += Deallocate;

		DoReset();
	}

	private void Update()
	{
		if (isRunning)
		{
			UpdateOffset();
			UpdateTransform();
			UpdateOpacity();
		}
	}

	private void Deallocate()
	{
		if (autoDeallocate && isAllocated)
		{
			PoolManager.Free(this);
		}
	}

	private void UpdateTransform()
	{
		// With matchPosition and a Target the marker follows the target; otherwise it stays at the
		// point Play recorded. The offset is added in both cases.
		cachedTransform.position = ((matchPosition && Target != null) ? Target.position : startPosition) + positionOffset;

		if (matchRotation && Target != null)
		{
			cachedTransform.rotation = Target.rotation;
		}
	}

	private void UpdateOffset()
	{
		// The parameter is elapsed time over moveDuration: with 0.5, it reaches 0.5 after 0.25
		// seconds.
		positionOffset = Interpolate.Get(
			Vector3Utility.zero,
			moveOffset,
			(Time.time - startTime) / moveDuration,
			moveInterpolation);
	}

	private void UpdateOpacity()
	{
		float alpha = Interpolate.Get(1.0f, 0.0f, (Time.time - startTime) / fadeOutDuration, fadeOutInterpolation);
		SetOpacity(alpha);

		// The marker is freed only once alpha reaches 0, and Deallocate also requires
		// autoDeallocate and a pool allocation.
		if (alpha <= 0.0f)
		{
			Deallocate();
		}
	}

	private void SetOpacity(float opacity)
	{
		for (int i = 0; i < materials.Length; i++)
		{
			materials[i].SetOpacity(OPACITY_PROPERTY, opacity);
		}
	}

	private void LoadMaterials()
	{
		List<RendererMaterials> loadedMaterials = new List<RendererMaterials>();

		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			// Renderer.materials gives this renderer its own material instances, so opacity
			// changes stay on this marker.
			loadedMaterials.Add(new RendererMaterials(renderers[i], renderers[i].materials));
		}

		materials = loadedMaterials.ToArray();
	}

	public void Play()
	{
		startTime = Time.time;
		startPosition = cachedTransform.position;

		SetOpacity(1.0f);

		isRunning = true;
	}

	/// <summary>
	/// isAllocated is set here, so Deallocate can return the indicator to the pool.
	/// </summary>
	public void Allocate()
	{
		DoReset();
		isAllocated = true;
	}

	public void Free()
	{
		DoReset();
		isAllocated = false;
	}

	private void DoReset()
	{
		isRunning = false;

		positionOffset = Vector3Utility.zero;
		SetOpacity(0.0f);
	}

	private readonly struct RendererMaterials
	{
		private readonly Renderer renderer;

		private readonly Material[] materials;

		public RendererMaterials(Renderer renderer, Material[] materials)
		{
			this.renderer = renderer;
			this.materials = materials;
		}

		public void SetOpacity(int opacityProperty, float opacity)
		{
			// Positive opacity writes the value to every material and enables the renderer. Zero
			// or less only disables the renderer, leaving the material values as they were.
			if (opacity > 0.0f)
			{
				for (int i = 0; i < materials.Length; i++)
				{
					materials[i].SetFloat(opacityProperty, opacity);
				}

				if (!renderer.enabled)
				{
					renderer.enabled = true;
				}
			}
			else
			{
				if (renderer.enabled)
				{
					renderer.enabled = false;
				}
			}
		}
	}
}
