/*
 * Runs a pooled ground splat drawn by a child Projector that uses its own copy of the material.
 * The splat fades in, stays, fades out and then frees itself to PoolManager. Activate schedules
 * the fade-in, fade-out and first damage tick. Update, only while allocated, advances the fade,
 * applies knockback during fade-in, and deals periodic damage and slowing. Whether the player
 * stands on the splat is read from the projected texture's pixels, while other objects are found
 * with a capsule cast under the projector. A pool deallocation request starts an early fade-out,
 * and a pending save load frees the splat at once.
 */
using System;
using UnityEngine;

using ZaldeLix.Utility;

public sealed class Splat : MonoBehaviour, IPoolable
{
  private const int HIT_BUFFER_SIZE = 8;
  private const string NAME_FORMAT = "Splat {0}";

  private const string FADE_IN_PROPERTY_NAME = "_Step";
  private const string FADE_OUT_PROPERTY_NAME = "_Opacity";

  private static int nextID;

  private static RaycastHit[] hitBuffer = new RaycastHit[HIT_BUFFER_SIZE];
  
  #region Inspector Variables
  [Tooltip("Amount of damage the splat inflicts on those it touch.")]
  public int damagePerTick = 1;
  [Tooltip("Amount of damage the splat inflicts on those it touch.")]
  public int damageKnockback = 1;
  [Tooltip("The factor by which the player will be slowed when touching the splat.")]
  public float slowFactor = 0.5f;
  [Tooltip("Duration in seconds the player will be slowed from a single tick.")]
  public float slowTime = 0.5f;
  [Tooltip("Duration in seconds the splat will be present present (includes the time for fading out).")]
  public float duration;

  [Tooltip("Interpolation used to fade the splat from nothing to visible.")]
  public Interpolation fadeInInterpolation;
  [Tooltip("Duration in seconds for the splat to fade from nothing to visible.")]
  public float fadeInDuration;
  [Tooltip("Interpolation used to fade the splat from visible to nothing.")]
  public Interpolation fadeOutInterpolation;
  [Tooltip("Duration in seconds for the splat to fade from visible to nothing.")]
  public float fadeOutDuration;
  [Tooltip("Delay in seconds between each damage tick.")]
  public float damageDelay;
  [Tooltip("Delay in seconds from the moment the splat appears to the first damage tick.")]
  public float firstDamageDelay;

  [Tooltip("True if the splat should do a knockback when it first appear, false if it should not.")]
  public bool doKnockback;
  [Tooltip("Minimum duration in seconds the player will be stunned if hit by knockback.")]
  public float knockbackMinimumStunTime;

  [Tooltip("Layermask defining which colliders the splat can hit (player need not be added).")]
  public LayerMask hitMask;
  #endregion

  #region Non-Inspector Variables
  private float fadeSpeed;
  private Material material;
  private Texture2D texture;
  private float t;
  private float targetT;
  private bool isFading;
  private bool isAllocated;
  private float fadeInStart;
  private float fadeOutStart;
  private float nextTick;
  private Transform cachedTransform;
  private Projector cachedProjector;
  private Transform projectorTransform;
  private string fadeProperty;
  private Interpolation fadeInterpolation;
  #endregion

  public static string MoveNextName()
  {
    // Each call returns the next name from a static counter: "Splat 0", then "Splat 1", and so on.
    return string.Format(NAME_FORMAT, nextID++);
  }

  private void Awake()
  {
    this.cachedTransform = this.GetComponent<Transform>();
    this.cachedProjector = this.cachedTransform.GetComponentInChildren<Projector>();
    this.projectorTransform = this.cachedProjector.GetComponent<Transform>();

    // Copying the material lets each splat set its fade properties without changing other splats
    // that share the projector's material. The copy's texture is later read per pixel by
    // DamageZoneContains.
    this.material = new Material(this.cachedProjector.material);
    this.texture = this.material.mainTexture as Texture2D;

    this.cachedProjector.material = material;

    SaveManager.OnPreLoad += this.HandleLoad;

    this.Initialize();
  }

  private void Update()
  {
    if(!this.isAllocated) return;
    
    this.HandleFade();
    this.HandleKnockBack();
    this.HandleDamage();
  }

  private void Initialize()
  {
    this.t = 0;
    this.targetT = 0;
    this.isFading = false;
    
    this.fadeSpeed = float.PositiveInfinity;
    
    this.nextTick = float.PositiveInfinity;
    
    PoolManager.OnDeallocationRequest += this.HandleDeallocationRequest;
    
    this.ResetFade();
  }

  private void HandleDeallocationRequest(Type type)
  {
    if(this.gameObject.activeSelf && type == this.GetType())
    {
      // Zero lies in the past, so the next HandleFade starts fading out from the current t and
      // frees the splat when t reaches 0.
      this.fadeOutStart = 0f;
    }
  }
  
  public void Activate()
  {
    this.t = 0;
    this.ResetFade();
    
    this.fadeInStart = Time.time;
    // Subtracts one fade length at the current fadeSpeed. Initialize leaves fadeSpeed infinite,
    // which makes this term zero, so fade-out then starts duration seconds after fade-in.
    this.fadeOutStart = this.fadeInStart + this.duration - (1f / this.fadeSpeed);

    this.nextTick = Time.time + this.firstDamageDelay;
  }

  private void HandleLoad()
  {
    if(this.isAllocated)
    {
      PoolManager.Free(this);
    }
  }

  private void HandleKnockBack()
  {
    if(this.doKnockback
       && this.isFading
       && this.targetT == 1
       && PlayerManager.CanBeKnockedBack
       && this.DamageZoneContains(PlayerManager.Position))
    {
      Vector2 direction = this.cachedTransform.forward.xz();
      Vector2 position = this.cachedTransform.position.xz();
      Vector2 terminus = position + (direction * this.cachedProjector.orthographicSize * 2f);
      
      float t = VectorUtility.GetClosestTOnLineSegment(PlayerManager.Position.xz(), position, terminus);
      
      // The push shrinks along the projector's length. With orthographicSize 2 the segment is 4
      // units long, so a player at t 0.25 gets a force of 3 times direction, and one at the far
      // end gets none.
      Vector2 knockbackForce = direction * (1 - t) * this.cachedProjector.orthographicSize * 2f;
      
      if(!PlayerManager.InState(PlayerState.Dodging))
      {
        PlayerManager.KnockBack.Knockback(knockbackForce, this.knockbackMinimumStunTime);
      
        if(damageKnockback > 0)
        {
          PlayerManager.Health.Hit(this.damageKnockback, DamageType.Slime);
        }
      }
    }
  }

  private void HandleDamage()
  {
    if(Time.time >= this.nextTick)
    {
      // The next tick is scheduled before any damage is dealt, so ticks keep their spacing whether
      // or not anything is hit.
      this.nextTick = Time.time + this.damageDelay;

      if(PlayerManager.PlayerExists
         && !PlayerManager.State.IsAny(PlayerState.KnockedBack)
         && this.DamageZoneContains(PlayerManager.Position))
      {
        if (this.damagePerTick > 0)
        {
          PlayerManager.Health.Hit(this.damagePerTick, DamageType.Slime);
        }

        PlayerManager.Movement.SlowPlayer(this.slowFactor, this.slowTime);
      }

      this.DamageObjects();
    }
  }

  private void DamageObjects()
  {
    float height = this.cachedProjector.orthographicSize * 2f;
    float width = height * this.cachedProjector.aspectRatio;
    
    // The capsule lies along the projector's local y axis at its far clip plane. With
    // orthographicSize 2 and aspectRatio 0.5, height 4 and width 2 give ends at y 1 and -1 with
    // radius 1, covering y -2 to 2.
    Vector3 capsuleTop = new Vector3(0, (height - width) / 2f, this.cachedProjector.farClipPlane);
    Vector3 capsuleBottom = capsuleTop - new Vector3(0, height - width, 0);
    
    capsuleTop = this.cachedProjector.transform.TransformDirection(capsuleTop) + this.cachedProjector.transform.position;
    capsuleBottom = this.cachedProjector.transform.TransformDirection(capsuleBottom) + this.cachedProjector.transform.position;
    
    float raycastDistance = this.cachedProjector.farClipPlane - this.cachedProjector.nearClipPlane;

    // Casts back toward the projector over the far-to-near clip distance. The shared static buffer
    // keeps at most 8 hits per cast.
    int hitCount = Physics.CapsuleCastNonAlloc(capsuleTop,
                                               capsuleBottom,
                                               width / 2f,
                                               -this.cachedProjector.transform.forward,
                                               hitBuffer,
                                               raycastDistance,
                                               this.hitMask);
    
    for(int i = 0; i < hitCount; i++)
    {
      var hitList = HarmableManager.GetHarmables(hitBuffer[i].collider);

      if(hitList != null)
      {
        for (int j = 0; j < hitList.Count; j++)
        {
          hitList[j].ReceiveDamage(this.damagePerTick, this, DamageType.Slime);
        }
      }
    }
  }

  private bool DamageZoneContains(Vector3 point)
  {
    Vector3 local = this.projectorTransform.InverseTransformPoint(point);

    if(local.z < 0) return false;

    float halfWidth = this.cachedProjector.orthographicSize * this.cachedProjector.aspectRatio;

    Vector2 uvCoord = local.xy() + new Vector2(halfWidth, this.cachedProjector.orthographicSize);
    // u and v run from 0 to 1 across the projector rectangle, with the centre at 0.5, and are then
    // scaled to pixel coordinates.
    float u = uvCoord.x / (halfWidth * 2);
    float v = uvCoord.y / (this.cachedProjector.orthographicSize * 2);
    
    int x = Mathf.RoundToInt(u * this.texture.width);
    int y = Mathf.RoundToInt(v * this.texture.height);
    
    // Samples a 9 by 9 grid around the pixel, using offsets from -32 to 32 in steps of 8, so any
    // damaging pixel within that reach counts.
    const int SEARCH_SIZE = 64, SEARCH_RADIUS = SEARCH_SIZE / 2, SEARCH_INTERVAL = SEARCH_SIZE / 8;
    
    for(int i = -SEARCH_RADIUS; i <= SEARCH_RADIUS; i += SEARCH_INTERVAL)
    {
      for(int j = -SEARCH_RADIUS; j <= SEARCH_RADIUS; j += SEARCH_INTERVAL)
      {
        Color c = this.texture.GetPixel(x + i, y + j);

        if(this.IsDamagePixel(c))
        {
          return true;
        }
      }
    }

    return false;
  }

  private bool IsDamagePixel(Color c)
  {
    // The mask rises from 0 to 1 as t times 1.1 passes the pixel's blue value. At t 0.4, a pixel
    // with blue 0.5 gets mask 0; at t 1 it gets mask 1, and it then counts once green times t
    // exceeds 0.1.
    float mask = this.SmoothStep(c.b, c.b + 0.05f, this.t * 1.1f);
    return c.g * mask * this.t > 0.1f;
  }

  private float SmoothStep(float a, float b, float x)
  {
    // Cubic Hermite ease of x between a and b, clamped to 0..1. Here b - a is always 0.05.
    float t = Mathf.Clamp01((x - a) / (b - a));
    
    return t * t * (3 - 2 * t);
  }

  private void HandleFade()
  {
    float time = Time.time;

    // Each branch runs once per scheduled start because it sets its start time to infinity. If
    // both start times have passed in the same frame, the fade-out settings are applied second and
    // win.
    if(time > this.fadeInStart)
    {
      this.isFading = true;
      this.targetT = 1;
      this.fadeSpeed = 1f / this.fadeInDuration;
      this.fadeProperty = FADE_IN_PROPERTY_NAME;
      this.fadeInterpolation = this.fadeInInterpolation;
      
      this.fadeInStart = float.PositiveInfinity;
      
      this.material.SetFloat(FADE_OUT_PROPERTY_NAME, 1);
    }

    if(time > this.fadeOutStart)
    {
      this.isFading = true;
      this.targetT = 0;
      this.fadeSpeed = 1f / this.fadeOutDuration;
      this.fadeProperty = FADE_OUT_PROPERTY_NAME;
      this.fadeInterpolation = this.fadeOutInterpolation;
      
      this.fadeOutStart = float.PositiveInfinity;
    }

    if(this.isFading)
    {
      // With fadeInDuration 0.5, fadeSpeed is 2, so at 60 frames per second t grows by about 0.033
      // a frame.
      this.t = Mathf.MoveTowards(this.t, this.targetT, this.fadeSpeed * Time.deltaTime);

      this.material.SetFloat(this.fadeProperty, Interpolate.Get(this.t, this.fadeInterpolation));

      if(this.t == this.targetT)
      {
        this.isFading = false;

        // Reaching 0 means the fade-out has finished, and the splat returns itself to the pool.
        // Reaching 1 simply holds until fade-out begins.
        if(this.targetT == 0)
        {
          PoolManager.Free(this.gameObject);
        }
      }
    }
  }

  public void Allocate()
  {
    this.Initialize();

    this.isAllocated = true;
  }

  public void Free()
  {
    PoolManager.OnDeallocationRequest -= this.HandleDeallocationRequest;

    this.ResetFade();
    
    this.isAllocated = false;
  }

  private void ResetFade()
  {
    this.material.SetFloat(FADE_IN_PROPERTY_NAME, 0);
    this.material.SetFloat(FADE_OUT_PROPERTY_NAME, 1);
  }
}
