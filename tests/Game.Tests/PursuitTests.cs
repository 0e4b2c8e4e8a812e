using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

using static Game.Tests.Run;

namespace Game.Tests
{
	public class PursuitTests
	{
		/// <summary>Chooses the game in the menu as a player does; PursuitPlus opens with Pursuit's stars.</summary>
		private static void FromMenu(string type, int seed = 1)
		{
			Run.Start(0, () =>
			{
				PlayerPrefs.SetInt("StarHighscoreArray30", 3);
				PlayerPrefs.SetInt("StarHighscoreArray31", 3);
			});
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			Random.InitState(seed);
			Run.Type("wait 0.5", "tap Play", "wait 0.3", "tap " + type, "wait 0.3", "tap Easy", "wait 3");
		}

		private static int Size => (int)Mathf.Round(Mathf.Sqrt(Children("Floor").Count() / 2));
		private static IEnumerable<GameObject> Tiles => Children("Floor").Where(g => g.name == "Floor Tile A(Clone)");
		private static HashSet<(int, int)> Open() => new HashSet<(int, int)>(Tiles.Where(g => g.layer == 8).Select(g => Tile(g.transform.position)));

		// The markers shown ahead of the holes, on the tiles about to open.
		private static IEnumerable<(int, int)> PreHoles() => Engine.SceneObjects()
			.Where(g => g.name.StartsWith("Pre Hole") && g.GetComponent<ParticleSystem>().isPlaying).Select(g => Tile(g.transform.position));

		// What the ball keeps off: the tiles about to open and Pursuit's trampolines.
		private static IEnumerable<(int, int)> Hazards() =>
			PreHoles().Concat(Engine.SceneObjects().Where(g => g.name == "Trampolin(Clone)").Select(g => Tile(g.transform.position)));

		// Each inner wall as the two tiles it parts, lower first.
		private static HashSet<(int, int, int, int)> Walls() => new HashSet<(int, int, int, int)>(Children("Walls A").Select(Parted));

		// The tiles from `from` to `to` the ball can roll along, around the blocked ones.
		private static List<(int, int)> Path((int, int) from, (int, int) to, HashSet<(int, int)> blocked)
		{
			int size = Size;
			return Run.WayTo(Run.Reach(from, t => t.Item1 >= 0 && t.Item2 >= 0 && t.Item1 < size && t.Item2 < size && !blocked.Contains(t), Walls()), from, to);
		}

		/// <summary>
		/// Rolls the ball toward a tile the level may move, tile by tile, choosing the way again at
		/// each one around open holes and hazards, and waiting beside a hole in the way until it
		/// closes. Stops when `done` says so or time is up.
		/// </summary>
		private static void Chase(GameObject ball, Func<(int, int)> target, Func<bool> done, float seconds = 60f)
		{
			Rigidbody body = ball.GetComponent<Rigidbody>();
			for (float t = 0f; t < seconds && !done();)
			{
				(int, int) from = Tile(ball.transform.position), to = target();
				HashSet<(int, int)> open = Open(), blocked = new HashSet<(int, int)>(open.Concat(Hazards()));
				blocked.Remove(to);
				List<(int x, int z)> path = Path(from, to, blocked) ?? Path(from, to, open) ?? new List<(int, int)> { from };
				var (x, z) = path.Count > 1 && !open.Contains(path[1]) ? path[1] : path[0];
				for (int i = 0; i < 20 && !done(); i++, t += 0.05f)
				{
					Vector3 d = new Vector3(x, 0, z) - ball.transform.position;
					Run.Type("tilt " + F(0.5f * d.x - 0.25f * body.velocity.x) + " " + F(0.5f * d.z - 0.25f * body.velocity.z), "wait 0.05");
					if (d.x * d.x + d.z * d.z < 0.04f && (path.Count > 1 || body.velocity.magnitude < 0.1f))
						break;
				}
			}
			Run.Type("tilt 0 0");
		}

		/// <summary>
		/// Waits while the trail chases the ball, until the ball falls or time is up; returns each
		/// tile as it opens, with the time.
		/// </summary>
		private static List<((int, int) tile, float time)> Trail(GameObject ball, float seconds)
		{
			List<((int, int), float)> opened = new List<((int, int), float)>();
			HashSet<(int, int)> open = Open();
			for (float t = 0f; t < seconds && ball.transform.position.y > 0f; t += 0.02f)
			{
				Run.Type("wait 0.02");
				HashSet<(int, int)> now = Open();
				Assert.InRange(now.Count, 0, Object.FindObjectOfType<LevelPursuit>().HolesCount);
				foreach ((int, int) tile in now.Except(open))
					opened.Add((tile, Time.time));
				open = now;
			}
			return opened;
		}

		private static bool Resting(GameObject ball, (int, int) tile) => Tile(ball.transform.position) == tile && ball.GetComponent<Rigidbody>().velocity.magnitude < 0.1f;

		[Fact]
		public void PursuitTrailChasesTheBallAndEachFallLengthensIt()
		{
			FromMenu("Pursuit");
			Assert.Equal(5, SceneManager.LoadedScene);
			Assert.Equal(600, Score);
			GameObject ball = GameObject.Find("Ball");
			LevelPursuit level = Object.FindObjectOfType<LevelPursuit>();
			(int, int) away = Path((0, 0), (14, 14), new HashSet<(int, int)>())[3];
			for (int run = 0; run < 2; run++)
			{
				Chase(ball, () => away, () => Resting(ball, away), 6f);
				Assert.Empty(Open());
				var opened = Trail(ball, 20f);
				// From the start, one tile each step toward the ball, until it opens under the ball.
				Assert.Equal((0, 0), opened[0].tile);
				Assert.Equal(away, opened.Last().tile);
				for (int i = 1; i < opened.Count; i++)
				{
					Assert.Equal(1, Mathf.Abs(opened[i].tile.Item1 - opened[i - 1].tile.Item1) + Mathf.Abs(opened[i].tile.Item2 - opened[i - 1].tile.Item2));
					// The step takes 1.5 s less 0.06 per sensitivity step: 5 by default, 9 after.
					Assert.Equal(run == 0 ? 1.2f : 0.96f, opened[i].time - opened[i - 1].time, 1);
				}
				// 100 a hole, as much as is left: 300, then all of the less than 400 left.
				int score = Score;
				Run.Type("wait 1.5");
				if (run == 0)
				{
					Assert.Equal("-300", Text("Score Subtraction"));
					Assert.InRange(Score, score - 302, score - 300);
				}
				else
					Assert.Equal(0, Score);
				Assert.Equal(run + 4, level.HolesCount);
				Assert.Equal(new Vector3(0f, 0.3f, 0f), ball.transform.position);
				Run.Type("tap Pause", "wait 0.6", "set Sensitivity 9", "tap Resume", "wait 0.6");
			}
			Assert.Equal(2, Field<int>(LevelManager.INSTANCE, "falls"));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PostHolePickupOnTheClosedTailPaysPerHoleAndPursuitCanBeFinished()
		{
			GameObject ball = null;
			bool paid = false;
			for (int seed = 1; seed < 12 && !paid; seed++)
			{
				// Away from the start; once the trail is longer than three holes, its oldest closes
				// there under the post-hole marker and its pickup.
				Play(GameManager.EnumGameType.Pursuit, GameManager.EnumDifficulty.Easy, seed);
				ball = GameObject.Find("Ball");
				GameObject pickup = GameObject.Find("Post Hole").transform.GetChild(0).gameObject;
				(int, int) away = Path((0, 0), (14, 14), new HashSet<(int, int)>())[4];
				Chase(ball, () => away, () => pickup.activeSelf, 12f);
				Assert.Equal((0, 0), Tile(pickup.transform.position));
				Assert.DoesNotContain((0, 0), Open());
				// Into the pickup, else beside the oldest hole, where the pickup comes next.
				List<Vector3> trail = Field<List<Vector3>>(Object.FindObjectOfType<LevelPursuit>(), "holePositionList");
				Func<(int, int)> target = () => Path(Tile(ball.transform.position), Tile(pickup.transform.position), new HashSet<(int, int)>(Open().Concat(Hazards()))) != null ? Tile(pickup.transform.position) : Tile(trail[0]);
				int score = Score;
				Chase(ball, target, () => !pickup.activeSelf, 15f);
				paid = !pickup.activeSelf && Field<int>(LevelManager.INSTANCE, "falls") == 0;
				if (paid)
				{
					Assert.Equal("+300", Text("Score Addition"));
					Assert.InRange(Score, score + 290, score + 300);
				}
			}
			Assert.True(paid);

			Chase(ball, () => (14, 14), () => !ball.activeSelf);
			Run.Type("wait 4");
			Assert.True(Run.Find<CanvasGroup>("Finish Menu").interactable);
			Assert.Equal(Score, GameManager.INSTANCE.HighscoreArray[3, 0]);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void MazesAreBuiltForEachDifficultyWithTheWallsOfTheirPlan()
		{
			int[] sizes = { 15, 19, 23, 31 }, holes = { 2, 3, 4, 6 };
			for (int d = 0; d < 8; d++)
			{
				bool plus = d > 3;
				Play(plus ? GameManager.EnumGameType.PursuitPlus : GameManager.EnumGameType.Pursuit, (GameManager.EnumDifficulty)(d % 4), d);
				int size = sizes[d % 4], center = (size - 1) / 2;
				Assert.Equal(size, Size);
				Assert.Equal(size * size, Children("Floor").Count(g => g.name == "Floor Hole A(Clone)" && !g.GetComponentInChildren<CapsuleCollider>().enabled));
				Assert.Empty(Open());
				Assert.Equal(4, Children("Outer Walls").Count(w => Mathf.Abs(w.transform.localScale.x - (0.83333f * size + 0.16667f)) < 1e-3f));
				Assert.Equal(new Vector3(center, 0.5f, center), GameObject.Find("ScoreMulti2x(Clone)").transform.position);
				Assert.Equal((size - 1, size - 1), Tile(GameObject.Find("Finish").transform.position));
				Assert.Equal(size * 40, Score);
				// PursuitPlus raises the star scores by all the post-hole pickups it can hand out.
				int[] targets = ScoresAndTimes.GetScoresAndTimes();
				Assert.Equal(targets.Take(3).Select(t => t + (plus ? 800 * holes[d % 4] : 0)), Field<int[]>(LevelManager.INSTANCE, "scoreToStars"));

				// Each inner wall of the plan, north (slot 1) or east (slot 2) of its tile, and no other.
				MonoBehaviour level = plus ? Object.FindObjectOfType<LevelPursuitBonus>() : Object.FindObjectOfType<LevelPursuit>();
				int[,,] plan = Field<int[,,]>(level, "tileDetails");
				HashSet<(int, int, int, int)> planned = new HashSet<(int, int, int, int)>();
				for (int x = 0; x < size; x++)
					for (int z = 0; z < size; z++)
					{
						if (plan[x, z, (int)LevelWall.NorthEast] == 1 && z < size - 1)
							planned.Add((x, z, x, z + 1));
						if (plan[x, z, (int)LevelWall.SouthEast] == 1 && x < size - 1)
							planned.Add((x, z, x + 1, z));
					}
				Assert.NotEmpty(planned);
				Assert.Equal(planned, Walls());
				Assert.Equal(planned.Count, Children("Walls A").Count());
				if (!plus)
					Assert.InRange(Children("Trampolines").Count(), 1, size * size / 10);
			}
			Assert.Empty(Engine.Errors);
		}

		private static List<GameObject> PostHolePickups() => Engine.SceneObjects().Where(g => g.name == "Post Hole Pickup" && g.activeInHierarchy).ToList();

		[Fact]
		public void PursuitPlusSendsLinesOfHolesFromTheFourSidesAndCanBeFinished()
		{
			FromMenu("PursuitPlus");
			Assert.Equal(9, SceneManager.LoadedScene);
			Assert.Equal(600, Score);
			GameObject ball = GameObject.Find("Ball");
			LevelPursuitBonus level = Object.FindObjectOfType<LevelPursuitBonus>();
			(int x, int z) spot = Path((0, 0), (14, 14), new HashSet<(int, int)>())[3];
			Chase(ball, () => spot, () => PreHoles().Any(), 8f);
			Assert.Equal(0, Field<int>(LevelManager.INSTANCE, "falls"));
			// A line from each side, in the ball's row and column, heading across.
			Assert.Equal(new[] { (spot.x, 0), (0, spot.z), (spot.x, 14), (14, spot.z) }.OrderBy(t => t), PreHoles().OrderBy(t => t));
			Run.Type("wait 1.4");
			Assert.Equal(new[] { (spot.x, 1), (1, spot.z), (spot.x, 13), (13, spot.z) }.OrderBy(t => t), PreHoles().OrderBy(t => t));
			Assert.Equal(new[] { (spot.x, 0), (0, spot.z), (spot.x, 14), (14, spot.z) }.OrderBy(t => t), Open().OrderBy(t => t));
			// A fall costs 100 a hole of a line.
			int score = Score;
			for (int i = 0; i < 100 && ball.transform.position.y > -1f; i++)
				Run.Type("wait 0.1");
			Run.Type("wait 0.1");
			Assert.Equal("-200", Text("Score Subtraction"));
			Assert.InRange(Score, score - 210, score - 200);

			// The post-hole pickups pay 100 a hole; chasing the nearest first, then the finish,
			// until a maze suits this simple player.
			bool paid = false;
			for (int seed = 2; seed < 12 && !(paid && !ball.activeSelf); seed++)
			{
				FromMenu("PursuitPlus", seed);
				ball = GameObject.Find("Ball");
				level = Object.FindObjectOfType<LevelPursuitBonus>();
				paid = false;
				Func<GameObject> pickup = () => PostHolePickups().OrderBy(g => (g.transform.position - ball.transform.position).sqrMagnitude).FirstOrDefault();
				Chase(ball, () => !paid && pickup() != null ? Tile(pickup().transform.position) : (14, 14), () => (paid |= Text("Score Addition") == "+200") && !ball.activeSelf, 150f);
			}
			Assert.True(paid);
			Assert.InRange(Field<int>(level, "pickedupPickups"), 1, 8);
			Run.Type("wait 4");
			Assert.True(Run.Find<CanvasGroup>("Finish Menu").interactable);
			Assert.Equal(Field<int>(LevelManager.INSTANCE, "falls").ToString(), Text("Finish Holes"));
			Assert.Equal(Score, GameManager.INSTANCE.HighscoreArray[7, 0]);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RestartClosesTheHolesAndNewLevelBuildsAnotherMaze()
		{
			foreach (GameManager.EnumGameType type in new[] { GameManager.EnumGameType.Pursuit, GameManager.EnumGameType.PursuitPlus })
			{
				Play(type, GameManager.EnumDifficulty.Easy);
				Run.Type("tilt 0.2 0", "wait 0.3", "tilt 0 0", "wait 5");
				Assert.NotEmpty(Open());
				HashSet<(int, int, int, int)> walls = Walls();
				Run.Type("tap Pause", "wait 0.6", "tap Restart", "wait 1.5");
				Assert.Empty(Open());
				Assert.Empty(PreHoles());
				Assert.Equal(600, Score);
				Assert.Equal(walls, Walls());
				Run.Type("tap Pause", "wait 0.6", "tap New Level", "wait 1.5");
				Assert.NotEqual(walls, Walls());
				Assert.Equal(2 * 15 * 15, Children("Floor").Count());
				Assert.Equal(600, Score);
				// The holes come again once the ball leaves the start.
				Run.Type("tilt 0.2 0", "wait 0.3", "tilt 0 0", "wait 5");
				Assert.NotEmpty(Open());
			}
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void NewLevelWhileTheStartHoleIsOpenLeavesTheBallRolling()
		{
			Play(GameManager.EnumGameType.Pursuit, GameManager.EnumDifficulty.Easy);
			GameObject ball = GameObject.Find("Ball");
			Run.Type("tilt 0.2 0", "wait 0.3", "tilt 0 0");
			for (int i = 0; i < 100 && !Open().Contains((0, 0)); i++)
				Run.Type("wait 0.05");
			Assert.Contains((0, 0), Open());
			Run.Type("tap Pause", "wait 0.6", "tap New Level", "wait 1.5", "tilt 0.2 0", "wait 0.5");
			Assert.True(ball.GetComponent<Rigidbody>().velocity.x > 0.5f);
			Assert.Empty(Engine.Errors);
		}

		private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
	}
}
