/*
 * Measures named intervals with Time.realtimeSinceStartup and reports each one to the Unity log,
 * Crashlytics and an Answers custom event.
 */
using System.Collections.Generic;
using Fabric.Crashlytics;
using UnityEngine;
using Fabric.Answers;

namespace MelneNia
{
	public static class TimeMeasurement
	{
		public enum Clock
		{
			Boot,
			NorbenoApp,
			SwitchCharacter
		}

		private static Dictionary<Clock, float> times;

		/// <summary>
		/// Starts the timer.
		/// </summary>
		/// <param name="timer">Timer.</param>
		public static void StartTimer (Clock timer)
		{
            if (times == null) {
				times = new Dictionary<Clock, float> ();
			}

			// Restarting a clock overwrites its start time; entries are never removed, so a second
			// StopTimer measures from the same start.
			times [timer] = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Stops the timer.
		/// </summary>
		/// <param name="timer">Timer.</param>
		public static void StopTimer (Clock timer)
		{
			if (times == null || !times.ContainsKey (timer)) {
				return;
			}

			// A clock started at 2.0 and stopped at 5.5 logs 3.5000s under its label; stopping a
			// clock that was never started does nothing.
			var delta = Time.realtimeSinceStartup - times [timer];
			string timerName = string.Empty;

			switch (timer) {
			case Clock.Boot:
				timerName = "Tempo de boot";
				break;
			case Clock.SwitchCharacter:
				timerName = "Tempo carregando personagem";
				break;
			case Clock.NorbenoApp:
				timerName = "Tempo até abrir a camera";
				break;
			}


			string logText = string.Format ("{0}: {1:F4}s", timerName, delta);
			Debug.Log (logText);
			Crashlytics.Log (logText);
			Answers.LogCustom (timerName, new Dictionary<string, object> () { { "Tempo", delta } });
		}
	}
}
