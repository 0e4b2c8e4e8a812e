// Stand-in for the Google Play Games plugin's PlayGamesPlatform: whoever asks is signed in, what is
// reported and shown is recorded, and nothing is sent or shown.
using System;
using System.Collections.Generic;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		/// <summary>The session of the last Activate; a new start of the program activates a new one.</summary>
		public static PlayGamesPlatform Instance { get; private set; } = new PlayGamesPlatform();

		private bool authenticated;

		/// <summary>Achievement progress as reported: percent for ReportProgress, summed steps for IncrementAchievement.</summary>
		public Dictionary<string, double> Achievements { get; } = new Dictionary<string, double>();

		/// <summary>The best score reported to each leaderboard.</summary>
		public Dictionary<string, long> Scores { get; } = new Dictionary<string, long>();

		/// <summary>Every view opened, in order: "achievements", "leaderboards" or a leaderboard id.</summary>
		public List<string> Shown { get; } = new List<string>();

		public static PlayGamesPlatform Activate()
		{
			Instance = new PlayGamesPlatform();
			return Instance;
		}

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback?.Invoke(true);
		}

		public bool IsAuthenticated() => authenticated;

		public void SignOut() => authenticated = false;

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (authenticated)
				Achievements[achievementID] = Math.Max(progress, Achievements.GetValueOrDefault(achievementID));
			callback?.Invoke(authenticated);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			if (authenticated)
				Achievements[achievementID] = Achievements.GetValueOrDefault(achievementID) + steps;
			callback?.Invoke(authenticated);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (authenticated)
				Scores[board] = Math.Max(score, Scores.GetValueOrDefault(board));
			callback?.Invoke(authenticated);
		}

		public void ShowAchievementsUI()
		{
			if (authenticated)
				Shown.Add("achievements");
		}

		public void ShowLeaderboardUI()
		{
			if (authenticated)
				Shown.Add("leaderboards");
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			if (authenticated)
				Shown.Add(leaderboardId);
		}
	}
}
