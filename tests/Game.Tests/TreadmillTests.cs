using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

using static Game.Tests.Run;

namespace Game.Tests
{
	public class TreadmillTests
	{
		private static IEnumerable<GameObject> Named(string name) => Engine.SceneObjects().Where(g => g.name == name && g.activeInHierarchy);

		// The path as the level keeps it, oldest tile first.
		private static List<GameObject> Track()
		{
			LevelTreadmill level = Object.FindObjectOfType<LevelTreadmill>();
			IList list = (IList)typeof(LevelTreadmill).GetField("tileList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(level);
			return list.Cast<object>().Select(t => (GameObject)t.GetType().GetProperty("Tile").GetValue(t)).ToList();
		}

		/// <summary>
		/// Steers the ball along the path, toward the tile after the one it is nearest, for the given
		/// time; returns the time of each tile added.
		/// </summary>
		private static List<float> Follow(GameObject ball, float seconds, bool steer = true)
		{
			Rigidbody body = ball.GetComponent<Rigidbody>();
			List<float> built = new List<float>();
			GameObject last = Track().LastOrDefault();
			for (float t = 0f; t < seconds; t += 0.05f)
			{
				List<GameObject> track = Track();
				if (steer && track.Count > 0)
				{
					int near = Enumerable.Range(0, track.Count).OrderBy(i => (track[i].transform.position - ball.transform.position).sqrMagnitude).First();
					Vector3 d = track[Mathf.Min(near + 1, track.Count - 1)].transform.position - ball.transform.position;
					Run.Type("tilt " + F(0.5f * d.x - 0.25f * body.velocity.x) + " " + F(0.5f * d.z - 0.25f * body.velocity.z));
				}
				Run.Type("wait 0.05");
				if (Track().LastOrDefault() is GameObject head && head != last && head.name == "Tile U Piece(Clone)" && (last == null || head.transform.position != last.transform.position))
					built.Add(Time.time);
				last = Track().LastOrDefault();
			}
			Run.Type("tilt 0 0");
			return built;
		}

		[Fact]
		public void TreadmillLaysItsPathTileByTileAndKeepsTheBestRun()
		{
			Run.Start(0, () =>
			{
				PlayerPrefs.SetInt("AchievementProgress2", 100);
				PlayerPrefs.SetInt("AchievementProgress3", 100);
				PlayerPrefs.SetInt("AchievementProgress4", 100);
			});
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			Random.InitState(1);
			Run.Type("wait 0.5", "tap Play", "wait 0.3", "tap Treadmill", "wait 1.5");
			Assert.Equal(10, SceneManager.LoadedScene);
			GameObject ball = GameObject.Find("Ball");
			Assert.Equal(0, Score);
			Assert.Equal(4, Named("Tile Angle Edge(Clone)").Count());
			Assert.Empty(Track());
			Assert.False(Engine.SceneObjects().First(g => g.name == "Checkpoint").activeSelf);

			List<float> built = Follow(ball, 40f);
			// One tile each 0.7 s at sensitivity 5; the score counts them.
			Assert.InRange(built.Count, 50, 55);
			for (int i = 1; i < built.Count; i++)
				Assert.Equal(0.7f, built[i] - built[i - 1], 1);
			Assert.Equal(built.Count, Score);
			Assert.Empty(Named("Tile Angle Edge(Clone)"));
			Assert.True(ball.transform.position.y > 0f);
			// From the 21st tile on, trampolines on the path.
			Assert.NotEmpty(Named("Trampolin(Clone)"));

			// Left to roll on, the ball leaves the path; the level starts again and keeps the run.
			int best = Fall();
			Assert.Equal(best, GameManager.INSTANCE.TreadmillHighscore);
			Assert.InRange((ball.transform.position - new Vector3(0f, 0.3f, 0f)).magnitude, 0f, 0.05f);
			Assert.Equal(4, Named("Tile Angle Edge(Clone)").Count());

			// Sensitivity 9 lays a tile each 0.5 s; a shorter run leaves the best one.
			Run.Type("tap Pause", "wait 0.6", "set Sensitivity 9", "tap Resume", "wait 0.6");
			built = Follow(ball, 8f);
			for (int i = 1; i < built.Count; i++)
				Assert.Equal(0.5f, built[i] - built[i - 1], 1);
			Assert.InRange(Fall(), 1, best - 1);
			Assert.Equal(best, GameManager.INSTANCE.TreadmillHighscore);

			Run.Type("tap Pause", "wait 0.6", "tap Menu", "wait 1", "tap Statistics", "wait 0.3");
			Assert.Equal(1, SceneManager.LoadedScene);
			Assert.Equal(best.ToString(), Run.Find<TextMeshProUGUI>("Treadmill Highscore").text);
			Assert.Empty(Engine.Errors);
		}

		// Waits, not steering, until the level starts again; returns the last score shown.
		private static int Fall()
		{
			int last = Score;
			for (int i = 0; i < 200 && Score >= last; i++)
			{
				last = Score;
				Run.Type("wait 0.05");
			}
			Assert.Equal(0, Score);
			Assert.Empty(Track());
			return last;
		}

	}
}
