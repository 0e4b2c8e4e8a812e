using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using TMPro;

using static Game.Tests.Run;

namespace Game.Tests
{
	public class TowerPlusTests
	{
		private static void Play(GameManager.EnumDifficulty difficulty, int seed = 1, System.Action before = null) =>
			Run.Play(GameManager.EnumGameType.TowerPlus, difficulty, seed, before);

		private static float S => LevelManager.INSTANCE.TowerBonusTileScale;
		private static int Floors => Field<int>("totalFloors");
		private static int OnFloor => Field<int>("playerOnFloor");
		private static (int, int) Cell(Vector3 p) => ((int)Mathf.Round(p.x / S), (int)Mathf.Round(p.z / S));
		private static Vector3 At((int x, int z) c) => new Vector3(c.x * S, 0f, c.z * S);
		// The tiles of a floor of the ascent, the connector tile with the top one, shown or not.
		private static List<GameObject> Floor(int floor) => Children("Catwalk")
			.Where(g => Mathf.Abs(g.transform.position.y - floor * 8) < 0.01f && g.transform.position.x < 7.5f * S).ToList();
		private static HashSet<(int, int)> Cells(int floor) => new HashSet<(int, int)>(Floor(floor).Select(g => Cell(g.transform.position)));
		// The descent in the order it is rolled down: ramps drop, landings run toward +x.
		private static List<GameObject> Descent() => Children("Catwalk").Where(g => g.transform.position.x > 7.5f * S)
			.OrderByDescending(g => Mathf.Round(g.transform.position.y * 100f)).ThenBy(g => g.transform.position.x).ToList();
		private static List<GameObject> Lifts() => Engine.SceneObjects().Where(g => g.name == "Elevator(Clone)").OrderBy(g => g.transform.position.y).ToList();
		// Lift k stands at the far corner of the ascent for even k, at the origin for odd k.
		private static (int, int) LiftCell(int k) => k % 2 == 0 ? (6, 14) : (0, 0);

		// The cells from the ball's to `to` over the tiles of the ball's floor; `to` may be a lift.
		private static List<(int, int)> Route(GameObject ball, (int, int) to)
		{
			HashSet<(int, int)> cells = Cells((int)Mathf.Round((ball.transform.position.y - 0.25f) / 8f));
			cells.Add(to);
			var from = Cell(ball.transform.position);
			var back = new Dictionary<(int, int), (int, int)> { [from] = from };
			var open = new Queue<(int x, int z)>();
			open.Enqueue(from);
			while (open.Count > 0)
			{
				var (x, z) = open.Dequeue();
				foreach (var n in new[] { (x + 1, z), (x - 1, z), (x, z + 1), (x, z - 1) })
				{
					if (cells.Contains(n) && !back.ContainsKey(n))
					{
						back[n] = (x, z);
						open.Enqueue(n);
					}
				}
			}
			var route = new List<(int, int)> { to };
			while (route[0] != from)
				route.Insert(0, back[route[0]]);
			return route;
		}

		// Tilts the device toward a point, as a player steers.
		private static void Steer(GameObject ball, Vector3 to, bool stop)
		{
			Rigidbody body = ball.GetComponent<Rigidbody>();
			for (int i = 0; i < 100; i++)
			{
				Vector3 d = to - ball.transform.position;
				if (d.x * d.x + d.z * d.z < 0.04f && (!stop || body.velocity.magnitude < 0.1f))
					break;
				float x = 0.5f * d.x - 0.25f * body.velocity.x, z = 0.5f * d.z - 0.25f * body.velocity.z;
				Run.Type("tilt " + F(x) + " " + F(z), "wait 0.05");
			}
		}

		private static void Follow(GameObject ball, List<(int, int)> route)
		{
			for (int i = 1; i < route.Count; i++)
				Steer(ball, At(route[i]), i == route.Count - 1);
			Run.Type("tilt 0 0");
		}

		// Rides lift k up: the floor above is shown as the ball comes up through it, and its lift
		// is shown unless it is the top floor.
		private static void Ride(GameObject ball, int k)
		{
			Follow(ball, Route(ball, LiftCell(k)));
			Run.Type("wait 9");
			Assert.Equal(k + 1, OnFloor);
			Assert.Equal(8 * (k + 1) + 0.25f, ball.transform.position.y, 1);
			Assert.All(Floor(k + 1), t => Assert.Equal(10, t.layer));
			if (k + 1 < Floors - 1)
				Assert.Equal(10, Lifts()[k + 1].layer);
		}

		// To the connector: the checkpoint goes on the top floor's far corner and the descent shows.
		private static void ToTheConnector(GameObject ball)
		{
			Follow(ball, Route(ball, (7, 14)));
			Run.Type("wait 10");
			Assert.True(ball.GetComponent<Ball>().CheckpointReached);
			Assert.Equal(0f, Vector3.Distance(new Vector3(6 * S, 8 * (Floors - 1) + 0.3f, 14 * S), ball.GetComponent<Ball>().ResetPosition), 3);
			Assert.All(Descent(), t => Assert.Equal(10, t.layer));
		}

		// Steers off the edge toward `to` until the ball drops, then lets go until it is back at
		// its reset position (or lands elsewhere).
		private static void RollOff(GameObject ball, Vector3 to)
		{
			float y = ball.transform.position.y;
			for (int i = 0; i < 100 && ball.transform.position.y > y - 1f; i++)
			{
				Vector3 d = to - ball.transform.position;
				Run.Type("tilt " + F(0.5f * d.x) + " " + F(0.5f * d.z), "wait 0.05");
			}
			Run.Type("tilt 0 0");
			for (int i = 0; i < 60 && Vector3.Distance(ball.transform.position, ball.GetComponent<Ball>().ResetPosition) > 0.3f; i++)
				Run.Type("wait 0.05");
			Run.Type("wait 0.3");
		}

		private static void Descend(GameObject ball, int from, int tiles)
		{
			foreach (GameObject tile in Descent().Skip(from).Take(tiles))
				Steer(ball, tile.transform.position, false);
		}

		[Fact]
		public void EachDifficultyBuildsATowerThatIsClimbedAndDescendedToTheFinish()
		{
			int[] floors = { 3, 3, 5, 5 }, pickups = { 2100, 2600, 4100, 5100 };
			for (int d = 0; d < 4; d++)
			{
				Play((GameManager.EnumDifficulty)d);
				GameObject ball = GameObject.Find("Ball");
				Assert.Equal(floors[d], Floors);
				Assert.Equal(floors[d] * 100 + 160, Score);
				Assert.Equal(pickups[d], Children("Catwalk Pickups").Sum(p => p.name.StartsWith("Points500") ? 500 : 100));
				Assert.Equal(ScoresAndTimes.GetScoresAndTimes().Take(3).Select(s => s + pickups[d]), Field<int[]>("scoreToStars"));
				// Floor 0 and its lift only are shown; each lift stands at the end of its floor.
				Assert.All(Floor(0), t => Assert.Equal(10, t.layer));
				Assert.All(Children("Catwalk").Except(Floor(0)), t => Assert.Equal(8, t.layer));
				Assert.Equal(Enumerable.Range(0, floors[d] - 1).Select(k => At(LiftCell(k)) + Vector3.up * 8 * k), Lifts().Select(l => l.transform.position));
				Assert.Equal(new[] { 10 }.Concat(Enumerable.Repeat(8, floors[d] - 2)), Lifts().Select(l => l.layer));

				for (int k = 0; k < floors[d] - 1; k++)
					Ride(ball, k);
				ToTheConnector(ball);
				Descend(ball, 0, int.MaxValue);
				Run.Type("tilt 0 0", "wait 5");
				Assert.True(LevelManager.INSTANCE.GameFinished);
				Assert.Equal(0, Field<int>("falls"));
				Assert.Equal(0, OnFloor);
				// The descent fades behind the ball down to the ground landing.
				Assert.All(Descent(), t => Assert.Equal(t.transform.position.y > 0f ? 8 : 10, t.layer));
				// The finish stands on the last landing; score, stars and statistics are kept.
				Assert.Equal(Cell(Descent().Last().transform.position), Cell(GameObject.Find("Finish").transform.position));
				int score = int.Parse(Run.Find<TextMeshProUGUI>("Finish Score").text);
				Assert.Equal(score, GameManager.INSTANCE.HighscoreArray[6, d]);
				Assert.Equal(Field<int>("stars"), GameManager.INSTANCE.StarHighscoreArray[6, d]);
				Assert.InRange(Field<int>("stars"), 1, 3);
				Assert.Equal(1, GameManager.INSTANCE.GamesPlayedArray[6, d]);
				// Below the top sensitivity a run without falls is no elite feat.
				Assert.Equal(0, GameManager.INSTANCE.AchievementProgress("ACHIEVEMENT_ID_TOWER_ELITE_FEAT"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void ARunWithoutFallsAtTheTopSensitivityIsTheEliteFeat()
		{
			Play(GameManager.EnumDifficulty.Easy, 1, () => PlayerPrefs.SetFloat("Sensitivity", 9f));
			GameObject ball = GameObject.Find("Ball");
			for (int run = 0; run < 2; run++)
			{
				// The first run falls off floor 0 once; the replay has no fall.
				if (run == 0)
					RollOff(ball, At((-1, 0)));
				for (int k = 0; k < Floors - 1; k++)
					Ride(ball, k);
				ToTheConnector(ball);
				Descend(ball, 0, int.MaxValue);
				Run.Type("tilt 0 0", "wait 5");
				Assert.True(LevelManager.INSTANCE.GameFinished);
				Assert.Equal(1 - run, Field<int>("falls"));
				Assert.Equal(100 * run, GameManager.INSTANCE.AchievementProgress("ACHIEVEMENT_ID_TOWER_ELITE_FEAT"));
				Run.Type("tap Replay", "wait 2");
			}
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void FallsOnTheWayUpDropAFloorOrResetToTheCheckpoint()
		{
			Play(GameManager.EnumDifficulty.Easy);
			GameObject ball = GameObject.Find("Ball");
			Ball script = ball.GetComponent<Ball>();

			// Off floor 0 nothing catches the ball: back to the start, 100 points less.
			int score = Score;
			RollOff(ball, At((-1, 0)));
			Assert.InRange(Score, score - 104, score - 100);
			Assert.Equal(1, Field<int>("falls"));
			Assert.Equal((0, 0), Cell(ball.transform.position));
			Assert.Equal(0.25f, ball.transform.position.y, 1);

			// Off floor 1 onto a tile of floor 0: floor 1 fades, the ball is on floor 0 again, no
			// points are lost and lift 0 comes back down for it.
			Ride(ball, 0);
			HashSet<(int, int)> floor0 = Cells(0), floor1 = Cells(1);
			var (edge, below) = floor1.SelectMany(c => new[] { (c, (c.Item1 + 1, c.Item2)), (c, (c.Item1 - 1, c.Item2)), (c, (c.Item1, c.Item2 + 1)), (c, (c.Item1, c.Item2 - 1)) })
				.First(p => floor0.Contains(p.Item2) && !floor1.Contains(p.Item2) && p.Item2 != LiftCell(0) && p.Item2 != LiftCell(1));
			Follow(ball, Route(ball, edge));
			score = Score;
			RollOff(ball, At(below));
			Assert.Equal(0, OnFloor);
			Assert.Equal(0.25f, ball.transform.position.y, 1);
			Assert.InRange(Score, score - 4, score);
			Assert.Equal(2, Field<int>("falls"));
			Assert.All(Floor(1), t => Assert.Equal(8, t.layer));
			Run.Type("wait 9");
			Assert.Equal(At(LiftCell(0)), Lifts()[0].transform.position);
			Assert.Equal(10, Lifts()[0].layer);

			// A checkpoint taken on floor 1, once off the lift; a fall from floor 1 comes back there.
			Ride(ball, 0);
			(int, int) tile = Cells(1).Contains((6, 13)) ? (6, 13) : (5, 14);
			Steer(ball, At(tile), true);
			Run.Type("tilt 0 0", "wait 60");
			Assert.Equal("", Run.Type("tap Checkpoint"));
			Assert.Equal(0f, Vector3.Distance(At(tile) + new Vector3(0, 8.3f, 0), script.ResetPosition), 3);
			score = Score;
			RollOff(ball, At(tile) + (tile == (6, 13) ? Vector3.right : Vector3.forward) * S);
			Assert.Equal(tile, Cell(ball.transform.position));
			Assert.Equal(8.25f, ball.transform.position.y, 1);
			Assert.Equal(1, OnFloor);
			Assert.All(Floor(1), t => Assert.Equal(10, t.layer));
			Assert.InRange(Score, score - 104, score - 100);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TheDescentPassesTheFloorsAFallReturnsToTheConnectorAndRestartsStartOver()
		{
			Play(GameManager.EnumDifficulty.Easy, 2);
			GameObject ball = GameObject.Find("Ball");
			int pickups = Children("Catwalk Pickups").Count();
			Ride(ball, 0);
			Ride(ball, 1);
			ToTheConnector(ball);

			// Down the first ramp the ball passes the top floor, which fades, and the floor count
			// goes down with it.
			Descend(ball, 0, 8);
			Assert.Equal(1, OnFloor);
			Assert.All(Floor(2), t => Assert.Equal(8, t.layer));
			// Off the ramp it falls past every floor and is reset to the connector's checkpoint,
			// with the top floor and the whole descent shown again.
			int score = Score;
			RollOff(ball, ball.transform.position + Vector3.left * S);
			Assert.Equal(2, OnFloor);
			Assert.Equal((6, 14), Cell(ball.transform.position));
			Assert.Equal(16.25f, ball.transform.position.y, 1);
			Assert.InRange(Score, score - 104, score - 100);
			Assert.All(Floor(2), t => Assert.Equal(10, t.layer));
			Assert.All(Descent(), t => Assert.Equal(10, t.layer));

			// A checkpoint at the foot of the first ramp, its landing faded behind the ball: a fall
			// from there brings the descent back and the ball onto that ramp, and the descent goes on
			// fading behind the ball from there down to the ground.
			List<GameObject> descent = Descent();
			Descend(ball, 0, 14);
			Assert.Equal(8, descent[0].layer);
			Assert.Equal("", Run.Type("tap Checkpoint"));
			Assert.True(ball.GetComponent<Ball>().CheckpointOnRamp);
			score = Score;
			RollOff(ball, ball.transform.position + Vector3.left * S);
			Assert.InRange(Score, score - 104, score - 100);
			Assert.Equal(Cell(descent[13].transform.position), Cell(ball.transform.position));
			Assert.All(descent.Skip(1), t => Assert.Equal(10, t.layer));
			Descend(ball, 14, int.MaxValue);
			Run.Type("tilt 0 0", "wait 5");
			Assert.True(LevelManager.INSTANCE.GameFinished);
			Assert.All(descent, t => Assert.Equal(t.transform.position.y > 0f ? 8 : 10, t.layer));

			// Replay: floor 0 only, the lifts down, every pickup back, the ball at the start.
			HashSet<(int, int)> floor1 = Cells(1);
			Run.Type("tap Replay", "wait 2");
			Assert.Equal(0, OnFloor);
			Assert.Equal(460, Score);
			Assert.Equal((0, 0), Cell(ball.transform.position));
			Assert.False(ball.GetComponent<Ball>().CheckpointReached);
			Assert.All(Children("Catwalk").Except(Floor(0)), t => Assert.Equal(8, t.layer));
			Assert.Equal(pickups, Children("Catwalk Pickups").Count());
			Assert.Equal(new[] { 0f, 8f }, Lifts().Select(l => l.transform.position.y));
			Assert.Equal(new[] { 10, 8 }, Lifts().Select(l => l.layer));
			Ride(ball, 0);

			// A new level: new floors in place of the old, nothing of the old left.
			Run.Type("tap Pause", "wait 0.6", "tap New Level", "wait 2.5");
			Assert.Equal(0, OnFloor);
			Assert.NotEqual(floor1, Cells(1));
			Assert.Equal(Children("Catwalk").Count(), Children("Catwalk").Select(t => t.transform.position).Distinct().Count());
			Assert.All(Children("Catwalk").Except(Floor(0)), t => Assert.Equal(8, t.layer));
			Assert.Equal(2, Lifts().Count);
			Ride(ball, 0);
			Assert.Empty(Engine.Errors);
		}
	}
}
