/*
 * Holds a saved on/off triggered flag for a dig area and tells every registered Rat to refresh
 * when the flag changes. Pings with a bool parameter set the flag. SetState restores it without
 * notifying anyone, and the post-load event then refreshes all rats.
 */
using System.Collections.Generic;

using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class RatDigAreaPingable : PingableStateBehaviour
{
  #region Inspector Variables
  [Tooltip("The radius of the area in which the rats may surface.")]
  public float digRadius;
  #endregion

  #region Non-Inspector Variables
  private bool triggered;
  private List<Rat> rats;
  private bool reset;
  #endregion

  private void Awake()
  {
    this.rats = new List<Rat>();
  }

  public void AddRat(Rat rat)
  {
    // Rats are kept in the order added and are not removed here. UpdateRats calls each one in that
    // order.
    this.rats.Add(rat);
  }
  
  public bool Triggered
  {
    get
    {
      return this.triggered;
    }
    set
    {
      // Repeated values are ignored, except for the first assignment after SetState. That
      // assignment always reaches the rats because SetState sets reset.
      if(this.triggered == value && !this.reset) return;

      this.reset = false;
      this.triggered = value;

      this.UpdateRats();
    }
  }

  private void UpdateRats()
  {
    for(int i = 0; i < this.rats.Count; i++)
    {
      this.rats[i].UpdateTriggered();
    }
  }

  public Vector3 DigCenter
  {
    get
    {
      return this.CachedTransform.position;
    }
  }

  private void OnDrawGizmosSelected()
  {
    this.DrawGizmos();
  }

  public void DrawGizmos()
  {
    var transform = this.GetComponent<Transform>();
    
    Gizmos.color = Color.magenta;
    GizmosUtility.DrawCircle(transform.position, this.digRadius, QuaternionUtility.identity, 30);
  }

  public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
  {
    switch(parameter.parameterType)
    {
      case PingParameterType.Bool:
        this.Triggered = parameter.boolParameter;
        break;
      default:
        this.LogWrongTypeError(parameter);
        break;
    }
  }

  protected override void Start()
  {
    base.Start();
    SaveManager.OnPostLoad += this.HandlePostLoad;
  }

  private void HandlePostLoad()
  {
    this.UpdateRats();
  }

  public override void GetState(IWriter writer)
  {
    writer.Write(this.triggered);
  }

  public override void SetState(IReader reader)
  {
    this.reset = true;
    // Writes the field directly without notifying rats. HandlePostLoad calls UpdateRats once
    // loading has finished.
    this.triggered = reader.ReadBoolean();
  }
}
