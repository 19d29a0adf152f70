/*
 * Static helpers for shape-based spawners: random position offsets, rotations and seeds,
 * line-of-sight and surface tests against a layer mask, and editor gizmos for line, rectangle,
 * circle and cone layouts. The gizmo methods lay points out with objectsPerUnit the same way
 * SpawnParticlesOnShape does with particlesPerUnit, and DrawGizmos is their only public entry. Its
 * Shape enum is a separate type from SpawnParticlesOnShape.Shape, so a value of one must be
 * converted to pass as the other.
 */
using UnityEngine;
using static UnityEngine.ParticleSystem;
namespace ZaldeLix.VFX
{

    public static class SpawnOnShapeHelpers 
    {
        public enum Shape
        {
            Line,
            Rectangle,
            Circle,
            Cone,
        }

        /// <summary>
        /// Each axis is drawn uniformly from [-c, c] for that component c; a zero component gives
        /// zero.
        /// </summary>
        public static Vector3 GetRandomPositionOffset(Vector3 randomPositionOffset)
        {
            return new Vector3(Random.Range(-randomPositionOffset.x, randomPositionOffset.x), Random.Range(-randomPositionOffset.y, randomPositionOffset.y), Random.Range(-randomPositionOffset.z, randomPositionOffset.z));
        }

        /// <summary>
        /// Euler angles, each within plus or minus its component in degrees, turned into a
        /// rotation.
        /// </summary>
        public static Quaternion GetRandomRotation(Vector3 randomRotation)
        {
            return Quaternion.Euler(new Vector3(Random.Range(-randomRotation.x, randomRotation.x), Random.Range(-randomRotation.y, randomRotation.y), Random.Range(-randomRotation.z, randomRotation.z)));
        }

        /// <summary>
        /// The int overload of Random.Range excludes its upper bound, so results run from 0 to
        /// int.MaxValue - 1.
        /// </summary>
        public static uint GetRandomSeed()
        {
            return (uint)Random.Range(0, int.MaxValue);
        }

        public static bool CanSeeTransform(Vector3 pos , Transform transform, Vector3 collisionCheckOffset, LayerMask collisionMask)
        {
            return CanSeePos(pos, transform.position, collisionCheckOffset, collisionMask);
        }

        /// <summary>
        /// There is no enable flag here, so the linecast runs on every call. Both ends are shifted
        /// by collisionCheckOffset, and any collider on collisionMask between them makes pos count
        /// as unseen.
        /// </summary>
        public static bool CanSeePos(Vector3 pos, Vector3 target, Vector3 collisionCheckOffset, LayerMask collisionMask)
        {
            if (Physics.Linecast(target + collisionCheckOffset, pos + collisionCheckOffset, (int)collisionMask))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only if a collider on collisionMask lies within rayLength straight below pos.
        /// </summary>
        public static bool CheckForSurface(Vector3 pos, float rayLength, LayerMask collisionMask)
        {
            if(Physics.Raycast(pos, Vector3.down, rayLength, (int)collisionMask))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// startLength and length feed line and rectangle, width only the rectangle, and
        /// startRadius and radius feed circle and cone, with angle used by the cone alone; the
        /// other values are ignored for each shape.
        /// </summary>
        public static void DrawGizmos(Shape shape, Transform transform, float startLength, float startRadius, float length, float width, float radius, float angle, float objectsPerUnit)
        {
            switch (shape)
            {
                case Shape.Line:
                    DrawLineGizmo(Vector3.zero, transform, startLength, length, objectsPerUnit);
                    break;
                case Shape.Rectangle:
                    DrawRectangleGizmo(transform, startLength, length, width, objectsPerUnit);
                    break;
                case Shape.Circle:
                    DrawCircleGizmo(transform, startRadius, radius, objectsPerUnit);
                    break;
                case Shape.Cone:
                    DrawConeGizmo(transform, startRadius, radius, angle, objectsPerUnit);
                    break;

            }
        }

        private static void DrawLineGizmo(Vector3 startPos, Transform transform, float startLength, float length, float objectsPerUnit)
        {
            Vector3 origin = transform.position + startPos;
            Vector3 target = transform.position + transform.forward * length + startPos;

            Gizmos.DrawLine(origin, target);
            // Example: length 10, objectsPerUnit 1 and startLength 3 give 10 steps and spheres
            // from t = 0.3 in 0.1 steps, plus one at the end, each of radius 0.33.
            int objectCount = (int)(length * objectsPerUnit);
            float SkipPercent =  (int)(startLength * objectsPerUnit) / (float)(objectCount);

            float delta = 1.0f / objectCount;
            for (float i = 0 + SkipPercent; i < 1.0f; i += delta)
            {
                Gizmos.DrawSphere(Vector3.Lerp(origin, target, i), (length / objectCount) * 0.33f);
            }
            Gizmos.DrawSphere(target, (length / objectCount) * 0.33f);
        }

        private static void DrawRectangleGizmo(Transform transform, float startLength, float length, float width, float objectsPerUnit)
        {
            int objectCount = Mathf.Abs((int)(width* objectsPerUnit));

            // Lines sit at offsets interpolated from +x to just short of -x half width, plus one
            // at the negated +x offset for the -x edge.
            Vector3 leftEdge = Vector3.right * width * 0.5f;
            Vector3 rightEdge = Vector3.left * width * 0.5f;
            leftEdge = transform.TransformPoint(leftEdge) - transform.position;
            rightEdge = transform.TransformPoint(rightEdge) - transform.position;

            float delta = 1.0f / objectCount;
            DrawLineGizmo(leftEdge * -1f, transform, startLength, length, objectsPerUnit);
            for (int i = 0; i < objectCount; i++)
            {
                Vector3 linePosition = Vector3.Lerp(leftEdge, rightEdge, i * delta);
                DrawLineGizmo(linePosition, transform, startLength, length, objectsPerUnit);
            }
        }

        private static void DrawCircleGizmo(Transform transform, float startRadius, float radius, float objectsPerUnit)
        {

            int numberOfCircles = Mathf.Abs((int)(radius * objectsPerUnit));
            int skipCircles = Mathf.Abs((int)(startRadius * objectsPerUnit));

            int skipAdd = skipCircles;
            // Ring spacing is radius over the ring count, about 1/objectsPerUnit; rings are drawn
            // for indices 1 to numberOfCircles - 1.
            float circleDelta = (radius / numberOfCircles);
            float toRads = Mathf.Deg2Rad;
            // The center counts as ring 0: a skip of 3 drops it and rings 1 and 2, so the loop
            // starts at 3.
            if (skipCircles == 0)
            {
                Gizmos.DrawSphere(transform.position, (1f / objectsPerUnit) * 0.5f);
            }
            else
            {
                skipAdd--;
            }
            for (int i = 1 + skipAdd; i < numberOfCircles; i++)
            {
                // Circumference times density: a ring of radius 2 at density 1 gives (int)(12.57)
                // = 12 spheres, 30° apart, starting from local +z.
                int numberOfSegments = Mathf.Abs((int)(2 * Mathf.PI * (i * circleDelta) * objectsPerUnit));
                float segmentDelta = 360f / numberOfSegments;
                for (int j = 0; j < numberOfSegments; j++)
                {
                    float angle = (segmentDelta * j + 90f) * toRads;
                    float xVal = (circleDelta * i) * Mathf.Cos(angle);
                    float zVal = (circleDelta * i) * Mathf.Sin(angle);
                    Gizmos.DrawSphere(transform.TransformPoint(new Vector3(xVal, 0, zVal)), (1f / objectsPerUnit) * 0.5f); ;
                }
            }
        }


        private static void DrawConeGizmo(Transform transform, float startRadius, float radius, float angle, float objectsPerUnit)
        {

            int numberOfCircles = Mathf.Abs((int)(radius * objectsPerUnit));
            int skipCircles = Mathf.Abs((int)(startRadius * objectsPerUnit));

            int skipAdd = skipCircles;
            float circleDelta = (radius / numberOfCircles);
            float toRads = Mathf.Deg2Rad;
            if (skipCircles == 0)
            {
                Gizmos.DrawSphere(transform.position, (1f / objectsPerUnit) * 0.5f);
            }
            else
            {
                skipAdd--;
            }
            for (int i = 1 + skipAdd; i < numberOfCircles; i++)
            {
                float tmpAngle = angle / 360f;
                // Arc length over angle degrees times density; numberOfSegments + 1 spheres cover
                // both arc ends, centered on local +z.
                int numberOfSegments = Mathf.Abs((int)(2 * Mathf.PI * (i * circleDelta) * tmpAngle * objectsPerUnit));
                float segmentDelta = 0;

                // An arc too short for one segment is drawn as a single sphere on the forward
                // axis.
                if (numberOfSegments == 0)
                {
                    Gizmos.DrawSphere(transform.TransformPoint(new Vector3(0, 0, circleDelta * i)), (1f / objectsPerUnit) * 0.5f);
                }
                else
                {
                    segmentDelta = angle / numberOfSegments;
                    for (int j = 0; j < numberOfSegments + 1; j++)
                    {
                        float circleAngle = (segmentDelta * j + 90 - angle * 0.5f) * toRads;
                        float xVal = (circleDelta * i) * Mathf.Cos(circleAngle);
                        float zVal = (circleDelta * i) * Mathf.Sin(circleAngle);

                        Gizmos.DrawSphere(transform.TransformPoint(new Vector3(xVal, 0, zVal)), (1f / objectsPerUnit) * 0.5f); ;
                    }
                }
            }
        }
    }
}
