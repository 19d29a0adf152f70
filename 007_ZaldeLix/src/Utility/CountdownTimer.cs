using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Represents a timer that operates in countdown mode, which can be controlled to start, pause, and resume counting down.
	/// </summary>
	public class CountdownTimer
	{
		/// <summary>
		/// Gets a value indicating whether the timer has been started. This property returns <c>true</c> after Start() is called,
		/// indicating that the timer is active and counting down. Once Stop() is called, this property resets to <c>false</c>,
		/// indicating that the timer is inactive. This can be used to determine if the timer is currently in use or if it is ready
		/// to be reused.
		/// </summary>
		public bool Started { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the timer is currently paused. This property returns <c>true</c> when Pause() is called,
		/// which pauses the countdown. Calling Resume() will unpause the timer and allow it to continue counting down, setting this property back to <c>false</c>.
		/// This is useful for temporarily halting the timer without stopping it or resetting its value.
		/// </summary>
		public bool IsPaused { get; private set; }

		/// <summary>
		/// Gets the time remaining on the timer. This is calculated based on the amount of time that has passed since the timer was started,
		/// adjusted by the total countdown time. If the timer is paused, this method returns the time remaining at the moment of pausing,
		/// without further decrements. If the timer is not paused and the countdown is in progress, this method dynamically calculates the remaining
		/// time by subtracting the elapsed time since start from the total countdown time, ensuring it does not return a negative value. This property
		/// is useful for updating UI displays or making game logic decisions based on the remaining time in the countdown.
		/// </summary>
		public float TimeRemaining
		{
			get
			{
				if (!Started)
				{
					return 0f;
				}

				if (!IsPaused)
				{
					// Clamped so an expired timer reports 0 rather than a negative value.
					return Mathf.Max(endTime - currentTime, 0);
				}

				return remainingTime;
			}
		}

		/// <summary>
		/// Gets the normalized value of the time remaining, calculated as the time remaining divided by the total countdown time. 
		/// </summary>
		public float NormalizedTimeRemaining => TimeRemaining / totalCountDownTime;

		/// <summary>
		/// Uses scaled game time, so time-scale changes speed the countdown up or slow it down.
		/// </summary>
		private float currentTime => Time.time;

		private float endTime;

		private float remainingTime;

		private float totalCountDownTime;

		/// <summary>
		/// Unpauses the countdown timer, resuming it from where it was left off when <c>Pause</c> was called. This method has an effect only if
		/// the timer is currently paused; otherwise, it does nothing. When resumed, the timer adjusts its end time to ensure accurate tracking of
		/// the countdown. This function is crucial for implementing pausable countdown functionality, such as during game pauses or when waiting for
		/// certain conditions before continuing the countdown.
		/// </summary>
		public void Resume()
		{
			if (!IsPaused)
				return;
			
			// The end time is rebuilt from the frozen remainder so time spent paused is not
			// counted.
			endTime = currentTime + remainingTime;
			IsPaused = false;
		}

		/// <summary>
		/// Starts the timer with a specified countdown duration. This method sets up the timer to count down from the given amount of time.
		/// It marks the timer as started and resets the pause state, allowing the countdown to proceed without interruption. The end time
		/// is calculated based on the current time plus the countdown duration. This function prepares the timer for use, initiating
		/// the countdown mechanism.
		/// </summary>
		/// <param name="totalCountDownTime">The total countdown time in seconds to initialize the timer with.</param>
		public void Start(float totalCountDownTime)
		{
			this.totalCountDownTime = totalCountDownTime;
			Started = true;
			IsPaused = false;
			// Restarting while running or paused discards the previous countdown.
			endTime = currentTime + totalCountDownTime;
		}

		/// <summary>
		/// Pauses the countdown timer, freezing it at the current countdown value. This method captures the remaining time at the moment of pause,
		/// allowing the countdown to be resumed later from this exact point without losing track of time. It sets the <c>IsPaused</c> flag to <c>true</c>,
		/// indicating that the timer is in a paused state. If the timer is already paused, this method has no effect.
		/// This functionality is useful for implementing pausable countdowns, such as game time limits or turn-based actions, where the timer needs to halt temporarily.
		/// </summary>
		public void Pause()
		{
			if (IsPaused)
				return;

			// This must be read before IsPaused is set, since TimeRemaining returns the stored
			// remainder once paused.
			remainingTime = TimeRemaining;
			IsPaused = true;
		}

		/// <summary>
		/// Stops the timer, marking it as not started and not paused.
		/// </summary>
		public void Stop()
		{
			// Stop leaves endTime and remainingTime untouched; TimeRemaining reports 0 until Start
			// is called again.
			Started = false;
			IsPaused = false;
		}

		/// <summary>
		/// Adds additional time to the timer.
		/// </summary>
		/// <param name="time">The amount of time to add, in seconds.</param>
		public void AddTime(float time)
		{
			if (IsPaused)
			{
				remainingTime += time;
				return;
			}

			// Negative time shortens the countdown; TimeRemaining clamps at 0.
			endTime += time;
		}
	}
}
