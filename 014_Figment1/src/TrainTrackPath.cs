/*
 * Exposes an ordered array of control point transforms as a track, with its first and last points
 * as start and end and an identifier for lookup through IIdentifiable. Start and end are null when
 * there are no points, and a single point makes them the same transform.
 */
using ZaldeLix.Identifiable;
using UnityEngine;

public sealed class TrainTrackPath : MonoBehaviour, IIdentifiable
{
    /// <summary>
    /// Null when there is no start transform, so callers must check HasValue.
    /// </summary>
    public System.Nullable<Vector3> StartPosition
    {
       get
        {
            if (StartTransform == null)
            {
                return null;
            }

            return StartTransform.position;
        }
    }
    public System.Nullable<Vector3> EndPosition
    {
        get
        {
            if (EndTransform == null)
            {
                return null;
            }

            return EndTransform.position;
        }
    }

    public short identifier;

    public Transform[] controlPoints;

    public Transform StartTransform
    {
        get
        {
            if (controlPoints != null && controlPoints.Length >= 1)
            {
                return controlPoints[0];
            }
            else
            {
                return null;
            }
        }
    }

    public Transform EndTransform
    {
        get
        {
            if (controlPoints != null && controlPoints.Length >= 1)
            {
                return controlPoints[controlPoints.Length - 1];
            }
            else
            {
                return null;
            }
        }
    }

    public int Count
    {
        get
        {
            // Zero when the array is unassigned.
            if (controlPoints != null)
            {
                return controlPoints.Length;
            }
            return 0;
        }
    }

    public Transform this[int index]
    {
        get
        {
            // Out-of-range indexes clamp to the ends: -1 gives the first point, and 10 with four
            // points gives the last; at least one point is needed.
            return controlPoints[Mathf.Clamp(index, 0, controlPoints.Length - 1)];
        }
    }

    #region IIdentifiable

    public short Identifier
    {
        get
        {
            return identifier;
        }
        set
        {
            identifier = value;
        }
    }

    #endregion
}
