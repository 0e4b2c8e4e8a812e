// Stand-in for Unity Ads (the legacy Advertisement API) and Unity Analytics: local, nothing is sent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	/// <summary>Initialize marks it ready; Show reports Finished at once.</summary>
	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }
		public static bool isShowing => false;

		/// <summary>Every placement shown, in order.</summary>
		public static List<string> Shown { get; } = new List<string>();

		public static void Initialize(string gameId, bool testMode) => isInitialized = true;

		public static bool IsReady() => isInitialized;

		public static bool IsReady(string placementId) => isInitialized;

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Shown.Add(placementId);
			showOptions?.resultCallback?.Invoke(ShowResult.Finished);
		}

		internal static void Reset()
		{
			isInitialized = false;
			Shown.Clear();
		}
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

	/// <summary>Records each custom event.</summary>
	public static class Analytics
	{
		public static List<(string name, IDictionary<string, object> data)> Events { get; } = new List<(string, IDictionary<string, object>)>();

		public static AnalyticsResult CustomEvent(string customEventName)
		{
			Events.Add((customEventName, null));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Events.Add((customEventName, eventData));
			return AnalyticsResult.Ok;
		}
	}
}
