/*
 * Computes a world-space axis-aligned box around a projector's orthographic volume by transforming
 * its eight corners and encapsulating each one into bounds that start out inverted.
 */
using UnityEngine;

public static class ProjectorExtensions
{
	#region Methods

	public static Bounds GetBounds (this Projector projector)
	{
			// Values
			Transform projectorTransform = projector.GetComponent <Transform> ();
			// The corners are built in local space and then transformed by
			// TransformPoint.
			float verticalSize = projector.orthographicSize;
			float horizontalSize = verticalSize * projector.aspectRatio;
			
			// Calculate
			Bounds boundingBox = new Bounds ();

			// Reset (flushing)
			boundingBox.SetMinMax (VectorUtility.POSITIVE_INFINITY, VectorUtility.NEGATIVE_INFINITY);
			
			for (int i = 0; i < 2; i++)
			{
				for (int i2 = 0; i2 < 2; i2++)
				{
					for (int i3 = 0; i3 < 2; i3++)
					{
						// Corners sit at plus or minus each half-size, and depth is nearClipPlane
						// when i is 0 and near plus far when i is 1, so near 1 and far 10 span z
						// from 1 to 11.
						Vector3 iterationVertex = projectorTransform.TransformPoint (new Vector3 (-horizontalSize + horizontalSize * 2 * i3, -verticalSize + verticalSize * 2 * i2, projector.nearClipPlane + projector.farClipPlane * i));
						boundingBox.Encapsulate (iterationVertex);
                    }
                }
			}

		// Return
		return boundingBox;
	}
	#endregion
}
