using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using TMPro;

using static Game.Tests.Run;

namespace Game.Tests
{
	public class TowerTests
	{
		private static void Play(GameManager.EnumDifficulty difficulty, int seed = 1) =>
			Run.Play(GameManager.EnumGameType.Tower, difficulty, seed);

		private static IEnumerable<GameObject> Named(string prefix) =>
			Engine.SceneObjects().Where(g => g.name.StartsWith(prefix));

		private static bool At(GameObject g, float y) => Mathf.Abs(g.transform.position.y - y) < 0.1f;

		// The tiles (or holes, catwalk tiles) at height y.
		private static HashSet<(int, int)> Cells(string prefix, float y) =>
			new HashSet<(int, int)>(Named(prefix).Where(g => At(g, y)).Select(g => Tile(g.transform.position)));

		// Which layers the objects at height y are on: 10 shown, 8 hidden.
		private static int[] Layers(string prefix, float y) =>
			Named(prefix).Where(g => At(g, y)).Select(g => g.layer).Distinct().ToArray();

		// Each inner wall of a floor as the two tiles it parts, lower first.
		private static HashSet<(int, int, int, int)> Walls(float y) =>
			new HashSet<(int, int, int, int)>(Named("Level Wall A").Where(g => At(g, y)).Select(Parted));

		// The cells from `from` to `to` that the ball can roll along, none if there is no way.
		private static List<(int, int)> Path(HashSet<(int, int)> cells, HashSet<(int, int, int, int)> walls, (int, int) from, (int, int) to) =>
			Run.WayTo(Run.Reach(from, cells.Contains, walls), from, to);

		// Floor f from the lift in its entry corner to `to` (the far corner: its lift or the finish).
		private static List<(int, int)> FloorPath(int f, (int, int) to)
		{
			HashSet<(int, int)> cells = Cells("Floor Tile", f * 8);
			cells.Add((0, 0));
			return Path(cells, Walls(f * 8), (0, 0), to);
		}

		// The catwalk above floor f from the floor's lift in the far corner to the catwalk's lift.
		private static List<(int, int)> CatwalkPath(int f)
		{
			HashSet<(int, int)> cells = Cells("Catwalk Tile(", f * 8 + 4);
			cells.Add((14, 14));
			return Path(cells, new HashSet<(int, int, int, int)>(), (14, 14), (0, 0));
		}

		// Across floor f to its lift, up to the catwalk, along it to the next lift and up to floor f + 1.
		private static void Climb(GameObject ball, int f)
		{
			Steer(ball, FloorPath(f, (14, 14)));
			Run.Type("wait 4.5");
			Steer(ball, CatwalkPath(f));
			Run.Type("wait 4.5");
		}

		// Rolls from `from` over the edge at `to` and lets the ball fall.
		private static void RollOff(GameObject ball, (int, int) from, (int, int) to)
		{
			float y = ball.transform.position.y;
			Run.Type("tilt " + F(to.Item1 - from.Item1) + " " + F(to.Item2 - from.Item2));
			for (int i = 0; i < 40 && ball.transform.position.y > y - 0.5f; i++)
				Run.Type("wait 0.05");
			Run.Type("tilt 0 0", "wait 2");
		}

		// A tile of floor f that its entry reaches, with a hole beside it that has no catwalk under it.
		private static ((int, int) tile, (int, int) hole) NextToHole(int f)
		{
			HashSet<(int, int)> catwalk = Cells("Catwalk Tile(", f * 8 - 4);
			HashSet<(int, int, int, int)> walls = Walls(f * 8);
			return Cells("Floor Hole", f * 8).Where(h => !catwalk.Contains(h))
				.SelectMany(h => new[] { (h.Item1 - 1, h.Item2), (h.Item1, h.Item2 - 1) }
					.Where(t => !walls.Contains((t.Item1, t.Item2, h.Item1, h.Item2)))
					.Select(t => (tile: t, hole: h, path: FloorPath(f, t))))
				.Where(c => c.path != null).OrderBy(c => c.path.Count).Select(c => (c.tile, c.hole)).First();
		}

		private static int OnFloor => Field<int>("playerOnFloor");
		private static Transform Cover => GameObject.Find("Tower Cover").transform;
		private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.05f, expected + " != " + actual);

		[Fact]
		public void ClimbingTheTowerFromTheMenuToTheFinish()
		{
			Run.Start();
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			Random.InitState(1);
			Run.Type("wait 0.5", "tap Play", "wait 0.3", "tap Tower", "wait 0.3", "tap Easy", "wait 3");
			Assert.Equal(4, SceneManager.LoadedScene);
			Assert.Equal(200, Score);
			GameObject ball = GameObject.Find("Ball");
			Assert.Equal(new[] { 8 }, Layers("Floor Tile", 8));
			Assert.Equal(new[] { 8 }, Layers("Catwalk Tile(", 4));

			// The lift in the far corner takes the ball up to the catwalk, which fades in with its lift.
			Steer(ball, FloorPath(0, (14, 14)));
			Run.Type("wait 4.5");
			Near(new Vector3(14f, 4.25f, 14f), ball.transform.position);
			Assert.Equal(new[] { 10 }, Layers("Catwalk Tile(", 4));
			Assert.Equal(new[] { 10, 10 }, Named("Elevator(Clone)").Select(g => g.layer));
			Assert.Equal(9f, Cover.localScale.y);

			// The catwalk's lift takes it up to floor 1, which fades in; the cover and the playfield
			// follow the ball.
			Steer(ball, CatwalkPath(0));
			Run.Type("wait 4.5");
			Assert.Equal(1, OnFloor);
			Assert.Equal(new[] { 10 }, Layers("Floor Tile", 8));
			Steer(ball, FloorPath(1, (1, 1)));
			Assert.Equal(new Vector3(1f, 17f, 1f), Cover.localScale);
			Assert.Equal(0.8f, Cover.position.y, 3);
			Assert.Equal(8f, GameObject.Find("Floor").GetComponent<BoxCollider>().center.y);

			Steer(ball, FloorPath(1, (14, 14)).Skip(1));
			Run.Type("wait 4");
			Assert.False(ball.activeSelf);
			Assert.True(Run.Find<CanvasGroup>("Finish Menu").interactable);
			Assert.Equal("0", Run.Find<TextMeshProUGUI>("Finish Holes").text);
			Assert.InRange(Score, 201, 5300);
			Assert.Equal(Score, GameManager.INSTANCE.HighscoreArray[2, 0]);
			Assert.Equal(1, GameManager.INSTANCE.GamesPlayedArray[2, 0]);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TowersAreBuiltForEachDifficulty()
		{
			// The cells each floor leaves open: the entry corner of each upper floor, then the
			// cut-outs in the middle (floor 2 and up) and the slots beside it (floors 3 and 4).
			int[] open = { 0, 1, 26, 32, 38 }, pickups = { 5100, 7900, 10000, 13700 }, cutouts = { 0, 0, 1, 4, 9 };
			for (int d = 0; d < 4; d++)
			{
				Play((GameManager.EnumDifficulty)d);
				int floors = d + 2;
				Assert.Equal(floors * 100, Score);
				Assert.Equal(Enumerable.Range(0, floors), Named("Floor Tile").Select(g => (int)Mathf.Round(g.transform.position.y / 8)).Distinct().OrderBy(f => f));
				Assert.Empty(Cells("Floor Hole", 0));
				for (int f = 0; f < floors; f++)
				{
					HashSet<(int, int)> tiles = Cells("Floor Tile", f * 8), holes = Cells("Floor Hole", f * 8);
					Assert.Equal(225 - open[f], tiles.Count + holes.Count);
					Assert.True(f == 0 || holes.Count > 10);
					Assert.Equal(f >= 2, Enumerable.Range(25, 25).All(c => !tiles.Contains((c / 5, c % 5 + 5)) && !holes.Contains((c / 5, c % 5 + 5))));
					Assert.NotNull(FloorPath(f, (14, 14)));
					Assert.All(Named("Points").Where(p => At(p, f * 8 + 0.5f)), p => Assert.Contains(Tile(p.transform.position), tiles));
					if (f < floors - 1)
						Assert.NotNull(CatwalkPath(f));
				}
				Assert.Equal(cutouts[floors - 1], Named("Cutout(Clone)").Count());
				Assert.Equal(pickups[d], Named("Points100").Count() * 100 + Named("Points500").Count() * 500);
				Assert.Equal(new Vector3(14, (floors - 1) * 8, 14), GameObject.Find("Finish").transform.position);
				// A floor lift and a catwalk lift for each gap; only the first is shown.
				Assert.Equal(Enumerable.Range(0, floors - 1).SelectMany(f => new[] { new Vector3(14, f * 8, 14), new Vector3(0, f * 8 + 4, 0) }),
					Named("Elevator(Clone)").Select(g => g.transform.position));
				Assert.Equal(new[] { 10 }.Concat(Enumerable.Repeat(8, 2 * floors - 3)), Named("Elevator(Clone)").Select(g => g.layer));
			}
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void AHoleDropsTheBallAFloorUnlessACheckpointHoldsIt()
		{
			Play(GameManager.EnumDifficulty.Easy);
			GameObject ball = GameObject.Find("Ball");
			Climb(ball, 0);
			var (tile, hole) = NextToHole(1);
			Steer(ball, FloorPath(1, tile));
			int score = Score;
			RollOff(ball, tile, hole);
			Assert.Equal(0, OnFloor);
			Assert.Equal(0.3f, ball.transform.position.y, 2);
			Assert.InRange(Score, score - 104, score - 100);
			Assert.Equal(1, Field<int>("falls"));
			Assert.Equal(new[] { 8 }, Layers("Floor Tile", 8));
			Assert.Equal(new[] { 8 }, Layers("Catwalk Tile(", 4));
			Assert.Equal(0f, GameObject.Find("Floor").GetComponent<BoxCollider>().center.y);
			Run.Type("wait 2");
			Assert.Equal(1f, Cover.localScale.y);

			// Back up; the lift took the checkpoint button away and leaving it gives it back.
			Climb(ball, 0);
			Steer(ball, FloorPath(1, tile));
			Run.Type("wait 60");
			Assert.Equal("", Run.Type("tap Checkpoint", "wait 1"));
			RollOff(ball, tile, hole);
			Assert.Equal(1, OnFloor);
			Near(new Vector3(tile.Item1, 8.3f, tile.Item2), ball.transform.position);
			Assert.Equal(2, Field<int>("falls"));
			Assert.Equal(new[] { 10 }, Layers("Floor Tile", 8));
			Assert.Equal(8f, GameObject.Find("Floor").GetComponent<BoxCollider>().center.y);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void FallingOffACatwalkOrThroughACutOutDropsAFloor()
		{
			Play(GameManager.EnumDifficulty.Medium);
			GameObject ball = GameObject.Find("Ball");
			Steer(ball, FloorPath(0, (14, 14)));
			Run.Type("wait 4.5");
			List<(int, int)> catwalk = CatwalkPath(0);
			Steer(ball, catwalk.Take(2));
			HashSet<(int, int)> cells = Cells("Catwalk Tile(", 4);
			var (x, z) = catwalk[1];
			RollOff(ball, (x, z), new[] { (x + 1, z), (x - 1, z), (x, z + 1), (x, z - 1) }.First(c => !cells.Contains(c) && c != (14, 14)));
			// Down on floor 0: the catwalk and its lift are hidden, the floor's lift is back down.
			Assert.Equal(0.3f, ball.transform.position.y, 2);
			Assert.Equal(new[] { 8 }, Layers("Catwalk Tile(", 4));
			Assert.Equal(new[] { 10, 8 }, Named("Elevator(Clone)").Take(2).Select(g => g.layer));
			Run.Type("wait 3");
			Assert.Equal(new Vector3(14, 0, 14), Named("Elevator(Clone)").First().transform.position);
			Assert.Equal(1f, Cover.localScale.y);

			// Up on floor 2 the floor and the catwalk two below are hidden; through the cut-out in its
			// middle the ball drops to floor 1, and floor 0 shows again.
			Climb(ball, 0);
			Climb(ball, 1);
			Assert.Equal(2, OnFloor);
			Assert.Equal(new[] { 8 }, Layers("Floor Tile", 0));
			Assert.Equal(new[] { 8 }, Layers("Catwalk Tile(", 4));
			Assert.Equal(new[] { 10 }, Layers("Catwalk Tile(", 12));
			Steer(ball, FloorPath(2, (4, 7)));
			RollOff(ball, (4, 7), (7, 7));
			Assert.Equal(1, OnFloor);
			Assert.Equal(new[] { 8 }, Layers("Floor Tile", 16));
			Assert.Equal(new[] { 10 }, Layers("Floor Tile", 0));
			Assert.InRange(ball.transform.position.y, 8f, 12.5f);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RestartAndNewLevelPutTheTowerBack()
		{
			Play(GameManager.EnumDifficulty.Medium);
			GameObject ball = GameObject.Find("Ball");
			int points = Named("Points").Count();
			Climb(ball, 0);
			Climb(ball, 1);
			Assert.True(Named("Points").Count() < points);
			Run.Type("tap Pause", "wait 0.6", "tap Restart", "wait 1.5");
			Assert.Equal(new Vector3(0f, 0.3f, 0f), ball.transform.position);
			Assert.Equal(0, OnFloor);
			Assert.Equal(300, Score);
			Assert.Equal(new[] { 10 }, Layers("Floor Tile", 0));
			Assert.Equal(new[] { 8 }, Layers("Floor Tile", 8).Concat(Layers("Floor Tile", 16)).Distinct());
			Assert.Equal(new[] { 8 }, Layers("Catwalk Tile(", 4).Concat(Layers("Catwalk Tile(", 12)).Distinct());
			Assert.Equal(new[] { 10, 8, 8, 8 }, Named("Elevator(Clone)").Select(g => g.layer));
			Assert.Equal(1f, Cover.localScale.y);
			Assert.Equal(points, Named("Points").Count());

			HashSet<(int, int)> holes = Cells("Floor Hole", 8);
			Run.Type("tap Pause", "wait 0.6", "tap New Level", "wait 1.5");
			Assert.NotEqual(holes, Cells("Floor Hole", 8));
			Assert.Single(Named("Cutout(Clone)"));
			Assert.Single(Named("FloorTrigger"));
			Assert.Equal(2, GameObject.Find("Collider Move Triggers").GetComponents<BoxCollider>().Length);
			Assert.Equal(4, Named("Elevator(Clone)").Count());
			Climb(ball, 0);
			Assert.Equal(1, OnFloor);
			Assert.Empty(Engine.Errors);
		}
	}
}
