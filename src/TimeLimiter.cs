/*
 * Lets several systems request slowed time. Each frame the global time scale becomes the lowest
 * scale among enabled limiters, capped at 1. Limiters start disabled, and the static list is
 * cleared when a TimeManager awakes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeManager : MonoBehaviour 
{
	public static List<TimeLimiter> timeLims = new List<TimeLimiter>();

	public static TimeLimiter CreateLimiter(float timeScale)
	{
		TimeLimiter ret = new TimeLimiter(timeScale);
		timeLims.Add(ret);
		return ret;
	}
	void Awake()
	{
		timeLims.Clear();
	}
	void Update()
	{
		float grabLimit = 1.0f;
		for (int i = 0; i < timeLims.Count; i++) {
			if (timeLims [i].enabled && timeLims [i].timeScale < grabLimit)
				grabLimit = timeLims [i].timeScale;
		}
		Time.timeScale = grabLimit;
	}
}

public class TimeLimiter
{
	public float timeScale = 1.0f;
	public bool enabled = false;

	public TimeLimiter() {}
	public TimeLimiter(float ts)
	{
		timeScale = ts;
	}
}
