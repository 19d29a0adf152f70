/*
 * Extension methods that build new Vector3 or Vector2 values from a vector's components and pick
 * the nearest of several candidate positions. The swizzles drop or zero axes, and the Add and
 * Replace methods return a new vector with chosen components offset or overwritten. The component
 * queries look at all three axes. The three GetNearestIndex overloads run the same linear search
 * over plain positions, Transform world positions, or the positions of GameObjects' transforms.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class Vector3Extensions
    {
        /// <summary>
        /// Projects onto the XZ plane: (3, 5, 7) gives (3, 0, 7).
        /// </summary>
        public static Vector3 x0z(this Vector3 vector)
        {
            return new Vector3(vector.x, 0f, vector.z);
        }

        public static Vector2 xy(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }

        /// <summary>
        /// Keeps x and z as the new x and y, so (3, 5, 7) gives (3, 7).
        /// </summary>
        public static Vector2 xz(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.z);
        }

        public static Vector2 yz(this Vector3 vector)
        {
            return new Vector2(vector.y, vector.z);
        }

        /// <summary>
        /// Vector3 is a struct, so each Add and Replace method returns a changed copy; the caller
        /// has to use the result.
        /// </summary>
        public static Vector3 AddX(this Vector3 vector, float value)
        {
            return new Vector3(vector.x + value, vector.y, vector.z);
        }

        public static Vector3 AddY(this Vector3 vector, float value)
        {
            return new Vector3(vector.x, vector.y + value, vector.z);
        }

        public static Vector3 AddZ(this Vector3 vector, float value)
        {
            return new Vector3(vector.x, vector.y, vector.z + value);
        }

        public static Vector3 AddXY(this Vector3 vector, float x, float y)
        {
            return new Vector3(vector.x + x, vector.y + y, vector.z);
        }

        public static Vector3 AddXZ(this Vector3 vector, float x, float z)
        {
            return new Vector3(vector.x + x, vector.y, vector.z + z);
        }

        public static Vector3 AddYZ(this Vector3 vector, float y, float z)
        {
            return new Vector3(vector.x, vector.y + y, vector.z + z);
        }

        public static Vector3 AddXYZ(this Vector3 vector, float x, float y, float z)
        {
            return new Vector3(vector.x + x, vector.y + y, vector.z + z);
        }

        public static Vector3 ReplaceX(this Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }

        public static Vector3 ReplaceY(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }


        public static Vector3 ReplaceZ(this Vector3 vector, float z)
        {
            return new Vector3(vector.x, vector.y, z);
        }

        public static Vector3 ReplaceXY(this Vector3 vector, float x, float y)
        {
            return new Vector3(x, y, vector.z);
        }

        public static Vector3 ReplaceXZ(this Vector3 vector, float x, float z)
        {
            return new Vector3(x, vector.y, z);
        }

        public static Vector3 ReplaceYZ(this Vector3 vector, float y, float z)
        {
            return new Vector3(vector.x, y, z);
        }

        public static float MinComponent(this Vector3 vector)
        {
            return Mathf.Min(vector.x, vector.y, vector.z);
        }

        public static float MaxComponent(this Vector3 vector)
        {
            return Mathf.Max(vector.x, vector.y, vector.z);
        }

        /// <summary>
        /// True when any component is NaN; infinities are not flagged.
        /// </summary>
        public static bool IsNan(this Vector3 vector)
        {
            return float.IsNaN(vector.x) || float.IsNaN(vector.y) || float.IsNaN(vector.z);
        }

        #region GetNearestIndex

        /// <summary>
        /// Returns the index of the candidate closest to vector, or -1 for an empty array; a null
        /// array throws when Length is read.
        /// </summary>
        public static int GetNearestIndex(this Vector3 vector, Vector3[] PossiblePositions)
        {
            // Starts at float.MaxValue so the first finite distance wins. An entry whose squared
            // distance overflows to infinity or is NaN never passes the strict comparison.
            float dist = float.MaxValue;
            float calculatedDist;

            int chosenAlternativeIndex = -1;
            for (int i = 0; i < PossiblePositions.Length; i++)
            {
                // Squared distances keep the same order as distances, so no square root is needed;
                // candidates at distances 3 and 4 compare as 9 and 16.
                calculatedDist = Vector3.SqrMagnitude(PossiblePositions[i] - vector);
                // The strict less-than keeps the earliest index on ties: two candidates both 2
                // units away yield the lower index.
                if (calculatedDist < dist)
                {
                    dist = calculatedDist;
                    chosenAlternativeIndex = i;
                }
            }

            return chosenAlternativeIndex;
        }


        /// <summary>
        /// Same search using each Transform's world position, read once per element.
        /// </summary>
        public static int GetNearestIndex(this Vector3 vector, Transform[] possiblePositionsTransforms)
        {
            float dist = float.MaxValue;
            float calculatedDist;

            int chosenAlternativeIndex = -1;
            for (int i = 0; i < possiblePositionsTransforms.Length; i++)
            {
                calculatedDist = Vector3.SqrMagnitude(possiblePositionsTransforms[i].position - vector);
                if (calculatedDist < dist)
                {
                    dist = calculatedDist;
                    chosenAlternativeIndex = i;
                }
            }

            return chosenAlternativeIndex;
        }


        /// <summary>
        /// Same search, reaching the position through each GameObject's transform.
        /// </summary>
        public static int GetNearestIndex(this Vector3 vector, GameObject[] possiblePositionsGameObjects)
        {
            float dist = float.MaxValue;
            float calculatedDist;

            int chosenAlternativeIndex = -1;
            for (int i = 0; i < possiblePositionsGameObjects.Length; i++)
            {
                calculatedDist = Vector3.SqrMagnitude(possiblePositionsGameObjects[i].transform.position - vector);
                if (calculatedDist < dist)
                {
                    dist = calculatedDist;
                    chosenAlternativeIndex = i;
                }
            }

            return chosenAlternativeIndex;
        }

        #endregion
    }
}
