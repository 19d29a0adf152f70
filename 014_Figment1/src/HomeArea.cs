/*
 * Marks a circular area on the horizontal plane around this object's position and returns
 * uniformly random points inside it.
 */
using JetBrains.Annotations;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class HomeArea : MonoBehaviour 
{
  public float radius;

  [PublicAPI]
  public Vector3 GetRandomPoint()
  {
    Vector2 randomPoint = Random.insideUnitCircle * this.radius;

    return this.transform.position + new Vector3(randomPoint.x, 0, randomPoint.y);
  }

  public void OnDrawGizmos()
  {
    Gizmos.color = Color.magenta;
    GizmosUtility.DrawCircle(this.transform.position, this.radius, QuaternionUtility.identity);
  }
}
