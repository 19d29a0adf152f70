/*
 * Stopwatch on scaled Time.time. Pause freezes the elapsed value in pausedTime, and Resume moves
 * startTime back by that amount. For example, start at 10, pause at 13 (pausedTime 3), resume at
 * 20 (startTime 17), and at 21 the elapsed time reads 4.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
    public class Timer
    {
        public float ElapsedTime
        {
            get
            {
                if (IsStarted && !IsPaused)
                {
                    return currentTime - startTime;
                }

                else if (IsStarted && IsPaused)
                {
                    return pausedTime;
                }

                else
                {
                    return 0f;
                }
            }
        }

        private float currentTime => Time.time;

        private float startTime;
        public bool IsStarted { get; private set; }

        private float pausedTime;
        public bool IsPaused { get; private set; }

        public void Start()
        {
            // Calling Start while the timer is running restarts it from zero and clears any pause.
            startTime = currentTime;
            IsStarted = true;
            IsPaused = false;
        }

        public void Stop()
        {
            // After Stop, ElapsedTime reads 0 until Start is called again.
            IsStarted = false;
            IsPaused = false;
        }

        public void Resume()
        {
            if (IsPaused && IsStarted)
            {
                startTime = currentTime - pausedTime;
                IsPaused = false;
            }
        }

        public void Pause()
        {
            if (IsStarted && !IsPaused)
            {
                // ElapsedTime is read before IsPaused is set, so it still comes from the running
                // branch.
                pausedTime = ElapsedTime;
                IsPaused = true;
            }
        }
    }
}
