using UnityEngine;

///Pingable behaviour that triggers targets on intervals, with random wait times.
public sealed class RandomPingableTimer : PingableTimer {

	public float minTime, maxTime;

	protected override void Update() {
		if (playState != PlayControls.Play)
			return;
		int ticks = Mathf.FloorToInt((Time.time - lastTime) / delay);
		lastTime += ticks * delay;

		if (transmit) {
			for (int time = 0; time < ticks; time++) {
				targets.Invoke(this);
				// A new random delay is drawn after each tick; lastTime above has already advanced
				// by the previous delay, so a catch-up frame fires the extra ticks even though the
				// delay has changed.
				delay = Random.Range(minTime, maxTime);
				// Keeps the tick count division away from zero when minTime is 0.
				delay = Mathf.Max(delay, MIN_DELAY);
			}
			wasInvoked = true;
		}
	}

}
