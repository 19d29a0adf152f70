/*
 * Emits particles from shapedParticleSystem at points laid out around this transform: on a line,
 * on a rectangle of parallel lines, on a filled disc of rings or on a fan of arcs, optionally
 * spread over time. Play either emits once or runs PlayLoop, which calls Emit every loopTime
 * seconds, and Emit starts the coroutine for the current shape. Each coroutine computes positions,
 * sizes, optional random velocities and rotations, then passes every point to EmitParticle.
 * EmitParticle drops points that fail the surface or line-of-sight tests. OnDrawGizmosSelected
 * draws the same layouts as spheres in the editor.
 */
using System.Collections;
using UnityEngine;
using static ZaldeLix.VFX.SpawnOnShapeHelpers;

namespace ZaldeLix.Particles
{
    public class SpawnParticlesOnShape : MonoBehaviour
    {
        public enum Shape
        {
            Line,
            Rectangle,
            Circle,
            Cone,
        }

        public Shape shape = Shape.Line;
        public ParticleSystem shapedParticleSystem;

        /// <summary>
        /// Point density per world unit. A line gets (int)(length * particlesPerUnit) steps, so
        /// length 10 at 0.5 gives 5 steps. Rings are spaced about 1/particlesPerUnit apart.
        /// </summary>
        public float particlesPerUnit = 1f;
        /// <summary>
        /// Base seconds to sweep a whole shape; each step waits delta * spawnTime *
        /// spawnTimeMultiplier(t), where delta is one step's share of the shape.
        /// </summary>
        public float spawnTime = 1f;
        /// <summary>
        /// When true, every point of a shape is emitted in the same frame and spawnTime has no
        /// effect.
        /// </summary>
        public bool spawnInstant = false;
        public bool loop = false;
        /// <summary>
        /// Seconds between Emit calls in PlayLoop; a sweep longer than this overlaps the next one,
        /// since Emit does not wait for the previous sweep.
        /// </summary>
        public float loopTime = 1f;

        public float length = 10f;
        /// <summary>
        /// Leading part of the line that gets no points; it is converted to whole steps, so 2.5 at
        /// density 2 skips 5 steps.
        /// </summary>
        public float startLength = 0f;

        public float width = 10f;

        public float radius = 10f;
        /// <summary>
        /// Radius of the inner area left empty in circle and cone; rings are skipped in whole
        /// counts, with the center point as the first one.
        /// </summary>
        public float startRadius = 0f;

        /// <summary>
        /// Cone arc in degrees, centered on the local forward axis.
        /// </summary>
        public float angle = 90f;

        /// <summary>
        /// Half-range per world axis of the random jitter added to each point after it is placed.
        /// </summary>
        public Vector3 randomPositionOffset = Vector3.zero;
        public bool overrideStartSpeed = false;
        /// <summary>
        /// When true, the random velocity is rotated from local into world space.
        /// </summary>
        public bool startSpeedLocalSpace = false;
        public Vector3 startSpeedMin;
        public Vector3 startSpeedMax;
        /// <summary>
        /// Multiplies the particle system's start size, sampled at the point's normalized position
        /// along the shape (0 at the start or center, toward 1 at the far end).
        /// </summary>
        [Header("Keep time between 0 and 1")]
        public AnimationCurve particleSizeMultiplier = AnimationCurve.Constant(0f,1f,1f);

        /// <summary>
        /// Scales the wait after each step, sampled at the same normalized position, so values
        /// below 1 speed up that part of the sweep.
        /// </summary>
        public AnimationCurve spawnTimeMultiplier = AnimationCurve.Constant(0f, 1f, 1f);

        /// <summary>
        /// Enables a linecast from this transform to each point; a point whose path hits
        /// collisionMask is dropped.
        /// </summary>
        public bool checkCollision;
        /// <summary>
        /// Enables a downward ray from 5 units above each point over 10 units; points with no hit
        /// on collisionMask are dropped.
        /// </summary>
        public bool checkForSurface;
        public LayerMask collisionMask;
        /// <summary>
        /// Added to both ends of the line-of-sight linecast.
        /// </summary>
        public Vector3 collisionCheckOffset;

        /// <summary>
        /// Rotation settings used by SpecialCenterRotation, which only circle and cone points go
        /// through.
        /// </summary>
        public bool centerRotation = false;
        public bool centerRandomYRotation = false;
        public float centerRotationY = 0f;
        /// <summary>
        /// Tilts each particle's facing from straight up toward the outward (positive) or inward
        /// (negative) direction of its point.
        /// </summary>
        [Range(-1f, 1f)]
        public float centerLeanAmount = 0f;

        public bool showGizmos = true;


        /// <summary>
        /// Handle of the running PlayLoop, kept so Play and Stop can end it.
        /// </summary>
        Coroutine loopRoutine;
        /// <summary>
        /// While true, spawn coroutines exit on start and before any wait.
        /// </summary>
        bool playstatechanging = false;
        void Start()
        {
        }

        /// <summary>
        /// In loop mode any running loop is stopped first, so repeated Play calls leave only one
        /// loop.
        /// </summary>
        public void Play()
        {
            if(loop)
            {
                if (loopRoutine != null)
                    StopCoroutine(loopRoutine);
                loopRoutine = StartCoroutine(PlayLoop());
            }
            else
            {
                Emit();
            }
        }

        /// <summary>
        /// Ends only the loop; sweeps that Emit has already started keep running.
        /// </summary>
        public void Stop()
        {
            if (loop)
            {
                if(loopRoutine != null)
                    StopCoroutine(loopRoutine);
            }
        }

        /// <summary>
        /// Each call starts a separate coroutine, so calls made while a sweep is still running
        /// produce overlapping sweeps.
        /// </summary>
        public void Emit()
        {
            switch (shape)
            {
                case Shape.Line:
                    StartCoroutine(SpawnLineParticles(Vector3.zero));
                    break;
                case Shape.Rectangle:
                    StartCoroutine(SpawnRectangleParticles());
                    break;
                case Shape.Circle:
                    StartCoroutine(SpawnCircleParticles());
                    break;
                case Shape.Cone:
                    StartCoroutine(SpawnConeParticles());
                    break;
            }
        }

        /// <summary>
        /// Runs until ended with StopCoroutine.
        /// </summary>
        IEnumerator PlayLoop()
        {
            while (true)
            {
                Emit();
                yield return new WaitForSeconds(loopTime);
            }
        }

        /// <summary>
        /// Emits one line that starts at transform.position + startPos and runs length units along
        /// transform.forward; startPos lets the rectangle shift whole lines sideways.
        /// </summary>
        IEnumerator SpawnLineParticles(Vector3 startPos)
        {
            if (playstatechanging)
            {
                yield break;
            }
            var emitParams = new ParticleSystem.EmitParams();
            shapedParticleSystem.Play();

            if (overrideStartSpeed)
            {
                emitParams.velocity = GetRandomVelocity();
            }

            // Example: length 10, density 2 and startLength 2.5 give objectCount 20, delta 0.05
            // and SkipPercent 5/20 = 0.25. So i runs 0.25, 0.30 and on below 1, about 15 points,
            // plus one more at the end below.
            int objectCount = (int)(length * particlesPerUnit);
            float SkipPercent = (int)(startLength * particlesPerUnit) / (float)objectCount;
            float delta = 1.0f / objectCount;
            Vector3 origin = transform.position + startPos;
            Vector3 target = transform.position + transform.forward * length + startPos;
            Vector3 startPosition, positionOffset;

            float tempSpawnTime = 0;
            float resetTime = 0;
            // i is the normalized position on the line and also drives both curves.
            for (float i = 0 + SkipPercent; i < 1.0f; i += delta)
            {
                tempSpawnTime = spawnTime * spawnTimeMultiplier.Evaluate(i);
                startPosition = Vector3.Lerp(origin, target, i);
                positionOffset = GetRandomPositionOffset();
                emitParams.position = startPosition + positionOffset;
                emitParams.startSize = GetParticleSize(i) ;
                if (overrideStartSpeed)
                {
                    emitParams.velocity = GetRandomVelocity();
                }
                EmitParticle(emitParams);
                if (!spawnInstant)
                {
                    // If this step's wait plus the waits already banked fits in the last frame's
                    // Time.deltaTime, it is banked in resetTime with no yield. Otherwise the
                    // coroutine waits for the banked total plus this step and clears the bank.
                    // With 0.005 s steps at 60 fps (about 0.0167 s), three steps bank 0.015 s and
                    // the fourth waits 0.02 s.
                    if (delta * tempSpawnTime + resetTime <= Time.deltaTime)
                    {
                        resetTime += delta * tempSpawnTime;
                    }
                    else
                    {
                        if(playstatechanging)
                        {
                            yield break;
                        }
                        yield return new WaitForSeconds(delta * tempSpawnTime + resetTime);
                        resetTime = 0;
                    }
                }
            }
            // The loop stops before i reaches 1, so the end point is emitted here; it keeps the
            // startSize set on the last step, if any.
            startPosition = target;
            positionOffset = GetRandomPositionOffset();
            emitParams.position = startPosition + positionOffset;
            if (overrideStartSpeed)
            {
                emitParams.velocity = GetRandomVelocity();
            }
            EmitParticle(emitParams);

            yield return null;
        }

        /// <summary>
        /// Fills a band width units wide with parallel lines, each run as its own
        /// SpawnLineParticles coroutine, so all lines sweep at the same time.
        /// </summary>
        IEnumerator SpawnRectangleParticles()
        {
            if (playstatechanging)
            {
                yield break;
            }
            // Number of lines across the width; Abs keeps the count positive for a negative width
            // or density.
            int objectCount = Mathf.Abs((int)(width * particlesPerUnit));

            // Half-width offsets along local +x and -x; the +x one is rounded to a whole number,
            // the -x one is not.
            Vector3 leftEdge = Vector3.right * Mathf.Round(width * 0.5f);
            Vector3 rightEdge = Vector3.left * width * 0.5f;
            // Subtracting the position turns local points into world-space offsets that include
            // rotation and scale, which is what SpawnLineParticles expects for startPos.
            leftEdge = transform.TransformPoint(leftEdge) - transform.position;
            rightEdge = transform.TransformPoint(rightEdge) - transform.position;

            float delta = 1.0f / objectCount;
            // The negated +x offset gives a line on the -x side, which the loop below stops one
            // step short of. With width 10 and density 1, the loop places lines at offsets 5, 4
            // and on down to -4, and this call adds -5, eleven lines in all.
            StartCoroutine(SpawnLineParticles(leftEdge * -1f));
            for (int i = 0; i < objectCount; i++)
            {
                Vector3 linePosition = Vector3.Lerp(leftEdge, rightEdge, i * delta);
                StartCoroutine(SpawnLineParticles(linePosition));
            }

            yield return null;
        }

        /// <summary>
        /// Fills a disc of concentric rings in this transform's local xz plane, with a single
        /// center point standing as ring 0.
        /// </summary>
        IEnumerator SpawnCircleParticles()
        {
            if (playstatechanging)
            {
                yield break;
            }
            
            var emitParams = new ParticleSystem.EmitParams();
            shapedParticleSystem.Play();

            if (overrideStartSpeed)
            {
                emitParams.velocity = GetRandomVelocity();
            }

            // Radius 10 at density 1 gives 10 rings 1 unit apart (circleDelta). The loop emits
            // rings 1 to 9 only, so the outermost ring sits at radius 9.
            int numberOfCircles = Mathf.Abs((int)(radius * particlesPerUnit));
            int skipCircles = Mathf.Abs((int)(startRadius * particlesPerUnit));
            // skipAdd turns the skip count into a start index: startRadius 3 at density 1 skips
            // the center and rings 1 and 2, so the loop starts at ring 3.
            int skipAdd = skipCircles;
            float delta = 1.0f / numberOfCircles;
            float circleDelta = (radius / numberOfCircles);
            float toRads = Mathf.Deg2Rad;
            Vector3 startPosition, positionOffset;
            float tempSpawnTime = 0;
            float resetTime = 0;

            

            // The center uses the curve value at t = 0 for both its wait and its size.
            tempSpawnTime = spawnTime * spawnTimeMultiplier.Evaluate(0);
            if (skipCircles == 0)
            {
                startPosition = transform.position;
                positionOffset = GetRandomPositionOffset();
                emitParams.position = startPosition + positionOffset;
                emitParams.startSize = GetParticleSize(0);
                if (overrideStartSpeed)
                {
                    emitParams.velocity = GetRandomVelocity();
                }
               
                EmitParticle(emitParams);
            }
            else
            {
                skipAdd--;
            }
            // Same frame-budget pacing as on the line, applied once after the center point.
            if (!spawnInstant)
            {
                if (delta * tempSpawnTime + resetTime <= Time.deltaTime)
                {
                    resetTime += delta * tempSpawnTime;
                }
                else
                {
                    if (playstatechanging)
                    {
                        yield break;
                    }
                    yield return new WaitForSeconds(delta * tempSpawnTime + resetTime);
                    resetTime = 0;
                }
            }
            for (int i = 1 + skipAdd; i < numberOfCircles; i++)
            {
                // Points per ring follow its circumference times density: ring 3 at spacing 1 and
                // density 1 gives (int)(2π·3) = 18 points, 20° apart.
                int numberOfSegments = Mathf.Abs((int)(2*Mathf.PI*(i*circleDelta)*particlesPerUnit));
                float segmentDelta = 360f / numberOfSegments;
                for (int j = 0; j < numberOfSegments; j++)
                {
                    // Adding 90° starts each ring on local +z, the forward axis; TransformPoint
                    // then applies this object's rotation and scale.
                    float angle = (segmentDelta * j + 90f) * toRads;
                    float cosAngle = Mathf.Cos(angle);
                    float sinAngle = Mathf.Sin(angle);
                    float xVal = circleDelta * i * cosAngle;
                    float zVal = circleDelta * i * sinAngle;
                    startPosition = transform.TransformPoint(new Vector3(xVal, 0, zVal));
                    positionOffset = GetRandomPositionOffset();
                    emitParams.position = startPosition + positionOffset;
                    // Size uses the ring's normalized radius i / numberOfCircles.
                    emitParams.startSize = GetParticleSize((float)i/(float)numberOfCircles);

                    // cos and sin give the point's unit outward direction, which the center
                    // rotation leans toward or away from.
                    SpecialCenterRotation(ref emitParams, cosAngle, sinAngle);
                   
                    if (overrideStartSpeed)
                    {
                        emitParams.velocity = GetRandomVelocity();
                    }

                    EmitParticle(emitParams);
                }
                // A whole ring is emitted at once, then one wait follows for that ring, using the
                // curve at the ring's normalized radius.
                tempSpawnTime = spawnTime * spawnTimeMultiplier.Evaluate((float)i/ (float)numberOfCircles);
                if (!spawnInstant)
                {
                    if (delta * tempSpawnTime + resetTime <= Time.deltaTime)
                    {
                        resetTime += delta * tempSpawnTime;
                    }
                    else
                    {
                        if (playstatechanging)
                        {
                            yield break;
                        }
                        yield return new WaitForSeconds(delta * tempSpawnTime + resetTime);
                        resetTime = 0;
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Same ring layout as the circle, but each ring is only an arc of angle degrees centered
        /// on the local forward axis.
        /// </summary>
        IEnumerator SpawnConeParticles()
        {
            if (playstatechanging)
            {
                yield break;
            }
            var emitParams = new ParticleSystem.EmitParams();
            shapedParticleSystem.Play();

            if (overrideStartSpeed)
            {
                emitParams.velocity = GetRandomVelocity();
            }
            int numberOfCircles = Mathf.Abs((int)(radius * particlesPerUnit));
            int skipCircles = Mathf.Abs((int)(startRadius * particlesPerUnit));
            int skipAdd = skipCircles;
            float delta = 1.0f / numberOfCircles;
            float circleDelta = (radius / numberOfCircles);
            float toRads = Mathf.Deg2Rad;
            Vector3 startPosition, positionOffset;
            float tempSpawnTime = 0;
            float resetTime = 0;
            

            tempSpawnTime = spawnTime * spawnTimeMultiplier.Evaluate(0);

            if (skipCircles == 0)
            {
                startPosition = transform.position;
                positionOffset = GetRandomPositionOffset();
                emitParams.position = startPosition + positionOffset;
                emitParams.startSize = GetParticleSize(0);
                if (overrideStartSpeed)
                {
                    emitParams.velocity = GetRandomVelocity();
                }
                EmitParticle(emitParams);
            }
            else
            {
                skipAdd--;
            }
            if (!spawnInstant)
            {
                if (delta * tempSpawnTime + resetTime <= Time.deltaTime)
                {
                    resetTime += delta * tempSpawnTime;
                }
                else
                {
                    if (playstatechanging)
                    {
                        yield break;
                    }
                    yield return new WaitForSeconds(delta * tempSpawnTime + resetTime);
                    resetTime = 0f;
                }
            }
            for (int i = 1 + skipAdd; i < numberOfCircles; i++)
            {
                float tmpAngle = angle / 360f;
                // Arc length times density: angle 90 on ring 3 at spacing 1 and density 1 gives
                // (int)(2π·3·0.25) = 4 segments of 22.5°.
                int numberOfSegments = Mathf.Abs((int)(2 * Mathf.PI * (i * circleDelta) * tmpAngle * particlesPerUnit));
                float segmentDelta = 0;

                // Arcs too short for one segment, as near the center or with a tiny angle, emit
                // one point straight ahead at the ring's radius.
                if (numberOfSegments == 0)
                {
                    startPosition = transform.TransformPoint(new Vector3(0, 0, circleDelta * i));
                    positionOffset = GetRandomPositionOffset();
                    emitParams.position = startPosition + positionOffset;
                    emitParams.startSize = GetParticleSize((float)i / (float)numberOfCircles);
                    if (overrideStartSpeed)
                    {
                        emitParams.velocity = GetRandomVelocity();
                    }
                    EmitParticle(emitParams);
                }
                else
                {
                    segmentDelta = angle / numberOfSegments;
                    // numberOfSegments + 1 points include both ends of the arc; the example above
                    // gives 5 points from 45° to 135°, that is 45° either side of forward.
                    for (int j = 0; j < numberOfSegments + 1; j++)
                    {
                        float circleAngle = (segmentDelta * j + 90f - angle * 0.5f)* toRads;
                        float cosAngle = Mathf.Cos(circleAngle);
                        float sinAngle = Mathf.Sin(circleAngle);
                        float xVal = circleDelta * i * cosAngle;
                        float zVal = circleDelta * i * sinAngle;

                        startPosition = transform.TransformPoint(new Vector3(xVal, 0, zVal));
                        positionOffset = GetRandomPositionOffset();
                        emitParams.position = startPosition + positionOffset;
                        emitParams.startSize = GetParticleSize((float)i / (float)numberOfCircles);

                        SpecialCenterRotation(ref emitParams, cosAngle, sinAngle);
                        
                        if (overrideStartSpeed)
                        {
                            emitParams.velocity = GetRandomVelocity();
                        }
                        EmitParticle(emitParams);
                    }
                }

                tempSpawnTime = spawnTime * spawnTimeMultiplier.Evaluate((float)i / (float)numberOfCircles);

                if (!spawnInstant)
                {
                    if (delta * tempSpawnTime + resetTime <= Time.deltaTime)
                    {
                        resetTime += delta * tempSpawnTime;
                    }
                    else
                    {
                        if (playstatechanging)
                        {
                            yield break;
                        }
                        yield return new WaitForSeconds(delta * tempSpawnTime + resetTime);
                        resetTime = 0;
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Filters a point before emitting it. CheckForSurface, from SpawnOnShapeHelpers, casts
        /// down from 5 units above over 10 units, so a surface must lie within 5 units above or
        /// below. The line-of-sight test then runs.
        /// </summary>
        private void EmitParticle(ParticleSystem.EmitParams emitParams)
        {
            if(checkForSurface && !CheckForSurface(emitParams.position + Vector3.up * 5f, 10f, collisionMask))
            {
                return;
            }
            if (!CanSeeOrigin(emitParams.position))
            {
                return;
            }

            // Emits exactly one particle with the prepared parameters.
            shapedParticleSystem.Emit(emitParams, 1);

        }

        /// <summary>
        /// The gizmo methods mirror the spawn layouts without timing, collision or random offsets;
        /// here each sphere's radius is a third of the step length.
        /// </summary>
        private void DrawLineGizmo(Vector3 startPos)
        {
            Vector3 origin = transform.position + startPos;
            Vector3 target = transform.position + transform.forward * length + startPos;

            Gizmos.DrawLine(origin, target);
            int objectCount = (int)(length * particlesPerUnit);
            float SkipPercent =  (int)(startLength * particlesPerUnit) / (float)(objectCount);

            float delta = 1.0f / objectCount;
            for (float i = 0 + SkipPercent; i < 1.0f; i += delta)
            {
                Gizmos.DrawSphere(Vector3.Lerp(origin, target, i), (length / objectCount) * 0.33f);
            }
            Gizmos.DrawSphere(target, (length / objectCount) * 0.33f);
        }

        /// <summary>
        /// Unlike SpawnRectangleParticles, both edge offsets here use the exact half width.
        /// </summary>
        private void DrawRectangleGizmo()
        {
            int objectCount = Mathf.Abs((int)(width* particlesPerUnit));

            Vector3 leftEdge = Vector3.right * width * 0.5f;
            Vector3 rightEdge = Vector3.left * width * 0.5f;
            leftEdge = transform.TransformPoint(leftEdge) - transform.position;
            rightEdge = transform.TransformPoint(rightEdge) - transform.position;

            float delta = 1.0f / objectCount;
            DrawLineGizmo(leftEdge * -1f);
            for (int i = 0; i < objectCount; i++)
            {
                Vector3 linePosition = Vector3.Lerp(leftEdge, rightEdge, i * delta);
                DrawLineGizmo(linePosition);
            }
        }

        /// <summary>
        /// Sphere radius is half of 1/particlesPerUnit, the nominal ring spacing.
        /// </summary>
        private void DrawCircleGizmo()
        {

            int numberOfCircles = Mathf.Abs((int)(radius * particlesPerUnit));
            int skipCircles = Mathf.Abs((int)(startRadius * particlesPerUnit));

            int skipAdd = skipCircles;
            float circleDelta = (radius / numberOfCircles);
            float toRads = Mathf.Deg2Rad;
            if (skipCircles == 0)
            {
                Gizmos.DrawSphere(transform.position, (1f / particlesPerUnit) * 0.5f);
            }
            else
            {
                skipAdd--;
            }
            for (int i = 1 + skipAdd; i < numberOfCircles; i++)
            {
                int numberOfSegments = Mathf.Abs((int)(2 * Mathf.PI * (i * circleDelta) * particlesPerUnit));
                float segmentDelta = 360f / numberOfSegments;
                for (int j = 0; j < numberOfSegments; j++)
                {
                    float angle = (segmentDelta * j + 90) * toRads;
                    float xVal = (circleDelta * i) * Mathf.Cos(angle);
                    float zVal = (circleDelta * i) * Mathf.Sin(angle);
                    Gizmos.DrawSphere(transform.TransformPoint(new Vector3(xVal, 0, zVal)), (1f / particlesPerUnit) * 0.5f); ;
                }
            }
        }


        private void DrawConeGizmo()
        {

            int numberOfCircles = Mathf.Abs((int)(radius * particlesPerUnit));
            int skipCircles = Mathf.Abs((int)(startRadius * particlesPerUnit));

            int skipAdd = skipCircles;
            float circleDelta = (radius / numberOfCircles);
            float toRads = Mathf.Deg2Rad;
            if (skipCircles == 0)
            {
                Gizmos.DrawSphere(transform.position, (1f / particlesPerUnit) * 0.5f);
            }
            else
            {
                skipAdd--;
            }
            for (int i = 1 + skipAdd; i < numberOfCircles; i++)
            {
                float tmpAngle = angle / 360;
                int numberOfSegments = Mathf.Abs((int)(2 * Mathf.PI * (i * circleDelta) * tmpAngle * particlesPerUnit));
                float segmentDelta = 0;

                if (numberOfSegments == 0)
                {
                    Gizmos.DrawSphere(transform.TransformPoint(new Vector3(0, 0, circleDelta * i)), (1f / particlesPerUnit) * 0.5f);
                }
                else
                {
                    segmentDelta = angle / numberOfSegments;
                    for (int j = 0; j < numberOfSegments + 1; j++)
                    {
                        float circleAngle = (segmentDelta * j + 90 - angle * 0.5f) * toRads;
                        float xVal = (circleDelta * i) * Mathf.Cos(circleAngle);
                        float zVal = (circleDelta * i) * Mathf.Sin(circleAngle);

                        Gizmos.DrawSphere(transform.TransformPoint(new Vector3(xVal, 0, zVal)), (1f / particlesPerUnit) * 0.5f); ;
                    }
                }
            }
        }

        /// <summary>
        /// Draws only while the object is selected in the editor and showGizmos is on.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (showGizmos)
            {

                switch (shape)
                {
                    case Shape.Line:
                        DrawLineGizmo(Vector3.zero);
                        break;
                    case Shape.Rectangle:
                        DrawRectangleGizmo();
                        break;
                    case Shape.Circle:
                        DrawCircleGizmo();
                        break;
                    case Shape.Cone:
                        DrawConeGizmo();
                        break;

                }
            }
        }

        /// <summary>
        /// Uniform jitter in [-c, c] per axis, where c is that component of randomPositionOffset; a
        /// zero component adds nothing on that axis.
        /// </summary>
        private Vector3 GetRandomPositionOffset()
        {
            return new Vector3(Random.Range(-randomPositionOffset.x, randomPositionOffset.x), Random.Range(-randomPositionOffset.y, randomPositionOffset.y), Random.Range(-randomPositionOffset.z, randomPositionOffset.z));
        }

        /// <summary>
        /// Samples the main module's start size at time 0 with a random blend between its min and
        /// max, then scales it by particleSizeMultiplier at t; a constant start size yields that
        /// constant.
        /// </summary>
        private float GetParticleSize(float t)
        {
            return shapedParticleSystem.main.startSize.Evaluate(0,Random.value) * particleSizeMultiplier.Evaluate(t);
        }

        /// <summary>
        /// Non-negative value below int.MaxValue, since the int overload of Random.Range excludes
        /// its upper bound.
        /// </summary>
        private uint GetRandomSeed()
        {
            return (uint)Random.Range(0, int.MaxValue);
        }

        /// <summary>
        /// Each axis is drawn on its own between startSpeedMin and startSpeedMax.
        /// </summary>
        private Vector3 GetRandomVelocity()
        {
            Vector3 randomVelocity = new Vector3(Random.Range(startSpeedMin.x, startSpeedMax.x), Random.Range(startSpeedMin.y, startSpeedMax.y), Random.Range(startSpeedMin.z, startSpeedMax.z));
            if (startSpeedLocalSpace)
            {
                // TransformDirection applies only rotation, so this object's scale does not change
                // the speed.
                randomVelocity = transform.TransformDirection(randomVelocity);
            }
            return randomVelocity;
        }

        private bool CanSeeOrigin(Vector3 pos)
        {
            return CanSeePos(pos, transform.position);
        }

        /// <summary>
        /// Returns true when checkCollision is off; otherwise false if the linecast between the two
        /// offset points hits anything on collisionMask.
        /// </summary>
        private bool CanSeePos(Vector3 pos, Vector3 target)
        {
            if (!checkCollision)
            {
                return true;
            }

            if (Physics.Linecast(target + collisionCheckOffset, pos + collisionCheckOffset, (int)collisionMask))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets a particle's 3D rotation from its point's direction when centerRotation is on, and
        /// leaves emitParams untouched otherwise.
        /// </summary>
        private void SpecialCenterRotation(ref ParticleSystem.EmitParams emitParams, float cosAngle, float sinAngle)
        {
            if (centerRotation)
            {
                // Built from the local cos and sin, so it is the point's outward direction in the
                // xz plane, not turned by this object's rotation.
                Vector3 worldPos = new (cosAngle, 0, sinAngle);
                Vector3 lookVector;
                // Lean 0 looks straight up, +1 along the outward direction, -1 along the inward
                // one.
                if (centerLeanAmount > 0f)
                {
                    lookVector = Vector3.Slerp(Vector3.up, worldPos, centerLeanAmount);
                }
                else
                {
                    lookVector = Vector3.Slerp(Vector3.up, -worldPos, Mathf.Abs(centerLeanAmount));
                }
                Quaternion rot = Quaternion.LookRotation(lookVector, Vector3.up);
                float yRot = centerRotationY;
                if (centerRandomYRotation)
                {
                    yRot = 360f * Random.value;
                }
                // Post-multiplying spins the particle about its own look axis by yRot degrees,
                // either centerRotationY or a random value from 0 to 360.
                rot = rot * Quaternion.AngleAxis(yRot, Vector3.forward);
                emitParams.rotation3D = rot.eulerAngles;
                emitParams.axisOfRotation = lookVector;
            }
        }
    }
}
