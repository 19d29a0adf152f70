using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZaldeLix.Utility
{
    /// <summary>
    /// Builds loudness curves from audio clips and picks peaks out of them. The curve values are
    /// mean absolute sample amplitudes.
    /// </summary>
    public static class SignalProcessing
    {
        /// <summary>
        /// Generates a smoothed Animation Curve based on loudness of an audio clip.
        /// </summary>
        /// <param name="clip">Audio Clip from which to sample the curve</param>
        /// <param name="loopsPerSecond">Sampling rate. Curve values per second.</param>
        /// <param name="sampleDataLength">Number of frequency samples taken for each loop. More samples = more smooth curve.</param>
        /// <param name="normalize">Should the curve be normalized</param>
        /// <param name="normalizedMax">If normalizing, value will be normalized around this point.</param>
        /// <returns>Animation Curve</returns>
        public static AnimationCurve GenerateCurve(AudioClip clip, int loopsPerSecond, int sampleDataLength, bool normalize = true, float normalizedMax = 1f)
        {
            // A temporary object carrying an AudioSource for the clip. It is destroyed before the
            // method returns.
            GameObject container = new GameObject();
            container.gameObject.AddComponent<AudioSource>().clip = clip;

            AnimationCurve loudnessCurve = new AnimationCurve();
            loudnessCurve = new AnimationCurve();
            float[] samples = new float[sampleDataLength];

            // Loops to graph
            int loopsAvailable = (int)(clip.length * loopsPerSecond);

            // Samples per whole second of clip. For example, 96000 samples over a 2.0 s clip gives
            // 48000.
            int loopMultiplier = clip.frequency;

            // Add key at time 0
            loudnessCurve.AddKey(0, 0);

            // Generate Curve
            for (int loop = 1; loop < loopsAvailable; loop++)
            {
                // Sample offset for this loop. With 48000 per second and 10 loops per second, loop
                // 3 reads from sample 48000 * 3 / 10 = 14400. The multiplication comes first so
                // integer division does not drop the fraction early.
                int tSamples = loopMultiplier * loop / loopsPerSecond;
                // Reads sampleDataLength values starting at tSamples straight from the clip data,
                // without playing it.
                float loudness = GetCurrentLoudness(clip, tSamples, samples, sampleDataLength);
                // Converts the sample offset back to seconds. 14400 / 48000 Hz = 0.3 s.
                float time = (float)tSamples / (float)clip.frequency;

                loudnessCurve.AddKey(time, loudness);
            }
            // The curve is pinned to zero at both the start and the clip end.
            loudnessCurve.AddKey(clip.length, 0);

            // Normalize Curve
            if (normalize)
            {
                // Replaces the curve with a new one whose highest key equals normalizedMax.
                loudnessCurve = NormalizeCurve(loudnessCurve, normalizedMax);
            }

            Object.DestroyImmediate(container);

            return loudnessCurve;
        }

        /// <summary>
        /// Normalize an Animation Curve
        /// </summary>
        /// <param name="curve">Animation Curve in </param>
        /// <param name="normalizedMax">Value to normalize around</param>
        /// <returns>Normalized animation curve</returns>
        public static AnimationCurve NormalizeCurve(AnimationCurve curve, float normalizedMax)
        {
            AnimationCurve newCurve = new AnimationCurve();

            // Find max value
            float max = 0f;
            for (int i = 0; i < curve.length; i++)
            {
                max = curve.keys[i].value > max ? curve.keys[i].value : max;
            }

            // Calc multiplier for normalization
            float multiplier = (normalizedMax) / max;

            // Create normalized curve
            for (int i = 0; i < curve.length; i++)
            {
                Keyframe key = curve.keys[i];
                newCurve.AddKey(key.time, multiplier * key.value);
            }

            return newCurve;
        }

        /// <summary>
        /// Removes runs of quiet keys. An inner key below the threshold is kept only when a
        /// neighbour is at or above it, and then it is set to 0. So each quiet stretch keeps only
        /// its edges, at zero. The first and last keys are always kept unchanged. An empty curve
        /// makes First() throw.
        /// </summary>
        public static AnimationCurve LowerThresholdTrimCurve(AnimationCurve curve, float lowerThreshold = 0.1f)
        {
            AnimationCurve newCurve = new AnimationCurve();

            newCurve.AddKey(curve.keys.First());

            for (int i = 1; i < curve.keys.Length - 1; i++)
            {
                // A quiet key with quiet neighbours on both sides carries no shape, so it is
                // dropped.
                if (curve.keys[i].value < lowerThreshold &&
                    curve.keys[i - 1].value < lowerThreshold &&
                    curve.keys[i + 1].value < lowerThreshold)
                {
                    // Skip as it will skipped below
                }
                else
                {
                    Keyframe newKey = curve.keys[i];
                    if (newKey.value < lowerThreshold)
                        newKey.value = 0;
                    newCurve.AddKey(newKey);
                }
            }
            newCurve.AddKey(curve.keys.Last());
            return newCurve;
        }

        /// <summary>
        /// Reduces the number of keyframes in a curve.
        /// </summary>
        /// <param name="curve">Input animation curve</param>
        /// <returns>Simplified animation curve</returns>
        public static AnimationCurve SimplifyCurve(AnimationCurve curve)
        {
            for (int i = 1; i < curve.keys.Length - 1; i++)
            {
                float a = curve.keys[i].value;
                float b = curve.keys[i - 1].value;
                float c = curve.keys[i + 1].value;

                if (b < a && c > a)
                {
                    curve.RemoveKey(i);
                }
                else if (b > a && c < a)
                {
                    curve.RemoveKey(i);
                }
            }
            return curve;
        }

        /// <summary>
        /// A peak is an inner key that is at least 0.1, is not lower than either neighbour, and
        /// rises at least minimumSlopeHeight above the key before it. The threshold argument is not
        /// read here. The first and last keys can never be peaks.
        /// </summary>
        public static List<Peak> GeneratePeaks(AnimationCurve curve, float threshold, float minimumSlopeHeight = 0.05f)
        {
            List<Peak> peaks = new List<Peak>();

            List<Vector2> points = new List<Vector2>();

            foreach (Keyframe key in curve.keys)
            {
                points.Add(new Vector2(key.time, key.value));
            }

            for (int i = 1; i < points.Count - 1; i++)
            {
                // This fixed 0.1 floor applies whatever threshold is passed.
                bool notTooSmall = points[i].y >= 0.1f;
                bool lowerSideSmaller = points[i - 1].y <= points[i].y;
                bool upperSideSmaller = points[i + 1].y <= points[i].y;
                // Only the rising side is tested. A key 0.3 after a key of 0.27 fails the test
                // with the default 0.05 slope.
                bool notSmallSlope = (points[i].y - points[i - 1].y) >= minimumSlopeHeight;

                if (notTooSmall && lowerSideSmaller && upperSideSmaller && notSmallSlope)
                {
                    peaks.Add(new Peak(points[i].x, points[i].y));
                }
            }

            return peaks;
        }

        /// <summary>
        /// Average absolute amplitude of the buffer, read from the source's current play position.
        /// sampleDataLength is only the divisor, so it should match the buffer length.
        /// </summary>
        public static float GetCurrentLoudness(AudioSource audioSource, float[] clipSampleData, float sampleDataLength = 1024)
        {
            float currentLoudness = 0f;

            audioSource.clip.GetData(clipSampleData, audioSource.timeSamples);

            foreach (float sample in clipSampleData)
            {
                currentLoudness += Mathf.Abs(sample);
            }

            // For example, absolute values summing to 51.2 over 1024 samples give 0.05.
            currentLoudness /= sampleDataLength;
            return currentLoudness;
        }

        // Uh its the same with a little modification
        public static float GetCurrentLoudness(AudioClip clip, int timeSamples, float[] clipSampleData, float sampleDataLength = 1024)
        {
            float currentLoudness = 0f;

            clip.GetData(clipSampleData, timeSamples);

            foreach (float sample in clipSampleData)
            {
                currentLoudness += Mathf.Abs(sample);
            }

            currentLoudness /= sampleDataLength;
            return currentLoudness;
        }
    }
}
