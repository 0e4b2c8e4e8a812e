using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using TMPro;
using Goal = System.Func<(int x, int z, bool a), bool>;

using static Game.Tests.Run;

namespace Game.Tests
{
	public class DoubleSidedTests
	{
		/// <summary>From the menu: `before` writes what earlier runs left in PlayerPrefs.</summary>
		private static GameObject FromTheMenu(string type, int seed, Action before = null)
		{
			Run.Start(0, before);
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			Run.Type("wait 0.5", "tap Play", "wait 0.3", "tap " + type, "wait 0.3");
			UnityEngine.Random.InitState(seed);
			Run.Type("tap Easy", "wait 3");
			return GameObject.Find("Ball");
		}

		private static HashSet<(int, int)> Tiles(string parent, string name = "") =>
			new HashSet<(int, int)>(Children(parent).Where(g => g.name.StartsWith(name)).Select(g => Tile(g.transform.position)));
		private static bool SideA => LevelManager.INSTANCE.PlayerOnSideA;
		private static Transform Camera => GameObject.Find("Main Camera").transform;
		private static int Value(GameObject pickup) => pickup.name.StartsWith("Points500") ? 500 : 100;

		// Tilting to the right of the screen and to its top pulls the ball that way, as the camera
		// shows the board (`top` the screen's top as it lies on the board).
		private static void AssertTiltFollowsTheScreen(Vector3 top)
		{
			Run.Type("tilt 0.2 0", "wait 0.05");
			Assert.True(Vector3.Dot(Physics.gravity, Camera.right) > 2f);
			Run.Type("tilt 0 0.2", "wait 0.05");
			Assert.True(Vector3.Dot(Physics.gravity, top) > 2f);
			Run.Type("tilt 0 0", "wait 0.05");
		}

		// ------------------------------------------------------------ the flat board

		// Each inner wall of a face of the flat board as the two tiles it parts, lower first.
		private static HashSet<(int, int, int, int)> Walls(string parent) => new HashSet<(int, int, int, int)>(Children(parent).Select(Parted));

		private static bool Exit((int x, int z, bool a) s) => !s.a && (s.x == 6 || s.z == 6) && (s.x % 12 == 0 || s.z % 12 == 0);

		// A way over the flat board from where the ball is to a place `goal` accepts: tiles of
		// either face, a hole taking the ball to the other face; no wall, trampoline, lift or exit in
		// the way unless it is the goal.
		private static List<(int x, int z, bool a)> Route(GameObject ball, Goal goal)
		{
			var (bx, bz) = Tile(ball.transform.position);
			var from = (bx, bz, SideA);
			HashSet<(int, int)> holes = Tiles("Floor", "Floor Hole"), trampolinesA = Tiles("Trampolines A"), trampolinesB = Tiles("Trampolines B");
			HashSet<(int, int, int, int)> wallsA = Walls("Walls A"), wallsB = Walls("Walls B");
			var back = new Dictionary<(int, int, bool), (int, int, bool)> { [from] = from };
			var open = new Queue<(int x, int z, bool a)>();
			open.Enqueue(from);
			while (open.Count > 0)
			{
				var s = open.Dequeue();
				if (goal(s))
				{
					List<(int, int, bool)> route = new List<(int, int, bool)> { s };
					while (route[0] != from)
						route.Insert(0, back[route[0]]);
					return route;
				}
				foreach (var (nx, nz) in new[] { (s.x + 1, s.z), (s.x - 1, s.z), (s.x, s.z + 1), (s.x, s.z - 1) })
				{
					bool hole = holes.Contains((nx, nz));
					var n = (nx, nz, hole ? !s.a : s.a);
					if (nx < 0 || nz < 0 || nx > 12 || nz > 12 || back.ContainsKey(n) || hole && holes.Contains((s.x, s.z))
						|| (s.a ? wallsA : wallsB).Contains((Mathf.Min(s.x, nx), Mathf.Min(s.z, nz), Mathf.Max(s.x, nx), Mathf.Max(s.z, nz)))
						|| ((s.a ? trampolinesA : trampolinesB).Contains((nx, nz)) || (nx, nz) == (6, 6) || Exit(n)) && !goal(n))
						continue;
					back[n] = s;
					open.Enqueue(n);
				}
			}
			return null;
		}

		// Tilts the device toward a point, as a player steers; face B is seen turned over about the
		// board's length, so there the screen's right is -x.
		private static void Steer(GameObject ball, Vector3 to, bool stop, Func<bool> done = null)
		{
			Rigidbody body = ball.GetComponent<Rigidbody>();
			for (int i = 0; i < 100; i++)
			{
				Vector3 d = to - ball.transform.position;
				if (done != null ? done() : d.x * d.x + d.z * d.z < 0.04f && (!stop || body.velocity.magnitude < 0.1f))
					break;
				float x = 0.5f * d.x - 0.25f * body.velocity.x, z = 0.5f * d.z - 0.25f * body.velocity.z;
				Run.Type("tilt " + F(SideA ? x : -x) + " " + F(z), "wait 0.05");
			}
		}

		private static void Follow(GameObject ball, List<(int x, int z, bool a)> route)
		{
			for (int i = 1; i < route.Count; i++)
			{
				var s = route[i];
				if (s.a != route[i - 1].a)
					Steer(ball, new Vector3(s.x, 0, s.z), false, () => SideA == s.a);
				else
					Steer(ball, new Vector3(s.x, 0, s.z), i == route.Count - 1);
			}
			Run.Type("tilt 0 0");
		}

		private static void Through(GameObject ball, List<Vector3> points)
		{
			foreach (Vector3 p in points)
				Steer(ball, p, p == points.Last());
			Run.Type("tilt 0 0");
		}

		[Fact]
		public void BothFacesAndBonusLevelsAreBuiltForEachDifficulty()
		{
			int[] pickups = { 2100, 2600, 3600, 5400 };
			for (int d = 0; d < 4; d++)
			{
				Play(GameManager.EnumGameType.DoubleSided, (GameManager.EnumDifficulty)d);
				Assert.Equal(169, Children("Floor").Count());
				Assert.NotEmpty(Tiles("Floor", "Floor Hole"));
				Assert.NotEmpty(Children("Walls A"));
				Assert.Equal(4, Children("Outer Walls A").Count());
				Assert.Equal(12, Children("Outer Walls B").Count());
				Assert.Equal(pickups[d], Children("Pickups A").Sum(Value));
				Assert.Equal(ScoresAndTimes.GetScoresAndTimes().Take(3).Select(s => s + 2 * pickups[d]), Field<int[]>("scoreToStars"));
				Assert.NotEmpty(Children("Trampolines A").Concat(Children("Trampolines B")));
				Assert.All(Children("Trampolines B"), t => Assert.Equal(-0.15f, t.GetComponent<Collider>().bounds.center.y, 3));
				Assert.Equal(130, Score);
				// Bonus level A: a path from beside the lift, high above the board, with the x2 at its end.
				List<Vector3> path = Children("Bonus Level A").Where(g => g.name.StartsWith("Floor Tile")).Select(g => g.transform.position).ToList();
				Assert.Equal(1f, Vector3.Distance(new Vector3(6, 5, 6), path[0]), 0);
				Assert.Equal(new Vector3(path.Last().x, 5.3f, path.Last().z), GameObject.Find("ScoreMulti2x(Clone)").transform.position);
				Assert.Equal(new Vector3(6, 0, 6), GameObject.Find("Elevator(Clone)").transform.position);
				// Bonus level B: a ring round face B with a 500 on each corner, hidden until an exit opens it.
				Assert.Equal(new HashSet<(int, int)> { (-5, -5), (17, -5), (-5, 17), (17, 17) }, Tiles("Bonus Level B Pickups"));
				Assert.All(Children("Bonus Level B").Where(g => g.name.StartsWith("Floor Tile")), t => Assert.Equal(8, t.layer));
				Assert.Equal(4, Engine.SceneObjects().Count(g => g.name == "Bonus Level B Exit(Clone)"));
			}
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DoubleSidedIsPlayedOverBothFacesAndBothBonusLevelsToTheFinish()
		{
			GameObject ball = FromTheMenu("DoubleSided", 1);
			Assert.Equal(3, SceneManager.LoadedScene);
			Animator sides = Run.Find<Animator>("Camera Sides");
			Vector3 top = Vector3.forward;

			// A pickup of face A, then through a hole: on face B the ball rolls under the board,
			// seen from below, and the tilt follows the screen.
			HashSet<(int, int)> pickupsA = Tiles("Pickups A");
			Follow(ball, Route(ball, s => s.a && pickupsA.Contains((s.x, s.z))));
			Assert.Matches(@"^\+[15]00$", Text("Score Addition"));
			AssertTiltFollowsTheScreen(top);
			Follow(ball, Route(ball, s => !s.a));
			Run.Type("wait 0.5");
			Assert.Equal("AtoB", sides.Triggers.Last());
			Assert.True(Camera.position.y < -5f);
			Assert.Equal(-0.3f, ball.transform.position.y, 1);
			Assert.Equal(9.81f, Physics.gravity.y, 2);
			AssertTiltFollowsTheScreen(top);

			// Back up through a hole and onto the lift in the middle of face A, up to bonus level A.
			Follow(ball, Route(ball, s => s.a && (s.x, s.z) == (6, 6)));
			Assert.Equal("BtoA", sides.Triggers.Last());
			Run.Type("wait 6");
			Assert.Equal(5.25f, ball.transform.position.y, 1);
			Assert.Equal(ball.transform.position.y, Camera.parent.parent.position.y, 0);
			List<GameObject> tiles = Children("Bonus Level A").Where(g => g.name.StartsWith("Floor Tile")).ToList();
			Assert.All(tiles, t => Assert.Equal(10, t.layer));
			List<Vector3> path = tiles.Select(t => t.transform.position).ToList();
			Through(ball, path);
			Assert.Equal("x2", Text("Score Addition"));

			// Off its end, down onto face A: the path fades and the lift goes back down.
			HashSet<(int, int)> unsafeA = new HashSet<(int, int)>(Tiles("Floor", "Floor Hole").Concat(Tiles("Trampolines A")).Append((6, 6)));
			HashSet<(int, int, int, int)> wallsA = Walls("Walls A");
			var (ex, ez) = Tile(path.Last());
			var (dx, dz) = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }.First(d => Tile(path[path.Count - 2]) != (ex + d.Item1, ez + d.Item2)
				&& !unsafeA.Contains((ex + d.Item1, ez + d.Item2)) && !wallsA.Contains((Math.Min(ex, ex + d.Item1), Math.Min(ez, ez + d.Item2), Math.Max(ex, ex + d.Item1), Math.Max(ez, ez + d.Item2))));
			Steer(ball, new Vector3(ex + dx, 0, ez + dz), false, () => ball.transform.position.y < 4f);
			Run.Type("tilt 0 0", "wait 5.5");
			Assert.Equal(0.3f, ball.transform.position.y, 1);
			Assert.Equal(0f, Camera.parent.parent.position.y, 1);
			Assert.All(tiles, t => Assert.Equal(8, t.layer));
			Assert.Equal(0f, GameObject.Find("Elevator(Clone)").transform.position.y);

			// Out of face B by an exit, which opens bonus level B, round the ring to a corner's 500
			// with the camera let loose, and back in.
			List<(int x, int z, bool a)> toExit = Route(ball, Exit);
			Follow(ball, toExit);
			var e = toExit.Last();
			Vector3 exit = new Vector3(e.x, 0, e.z), outward = new Vector3(e.x == 0 ? -1 : e.x == 12 ? 1 : 0, 0, e.z == 0 ? -1 : e.z == 12 ? 1 : 0), along = new Vector3(outward.z, 0, outward.x);
			List<Vector3> ring = Enumerable.Range(1, 5).Select(k => exit + outward * k).Concat(Enumerable.Range(1, 11).Select(k => exit + outward * 5 + along * k)).ToList();
			Through(ball, ring);
			Assert.True(LevelManager.INSTANCE.PlayerOnBonusLevelB);
			Assert.Equal("+500", Text("Score Addition"));
			Assert.Equal(Tile(ring.Last()), Tile(Camera.parent.parent.position));
			ring.Reverse();
			Through(ball, ring.Append(exit).ToList());
			Follow(ball, Route(ball, s => !s.a && !Exit(s)));
			Assert.False(LevelManager.INSTANCE.PlayerOnBonusLevelB);
			Run.Type("wait 3");
			Assert.All(Children("Bonus Level B").Where(g => g.name.StartsWith("Floor Tile")), t => Assert.Equal(8, t.layer));

			// To the finish in the far corner of face A.
			Follow(ball, Route(ball, s => s.a && (s.x, s.z) == (12, 12)));
			Run.Type("wait 4");
			Assert.True(Run.Find<CanvasGroup>("Finish Menu").interactable);
			Assert.Equal("0", Text("Finish Holes"));
			Assert.Equal(Score, GameManager.INSTANCE.HighscoreArray[1, 0]);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void NewLevelFromFaceBRebuildsTheBoardWithTheBallOnFaceAAndRestartPutsBackTheX2()
		{
			Play(GameManager.EnumGameType.DoubleSided, GameManager.EnumDifficulty.Medium);
			GameObject ball = GameObject.Find("Ball");
			Follow(ball, Route(ball, s => !s.a));
			HashSet<(int, int)> holes = Tiles("Floor", "Floor Hole");
			Run.Type("tap Pause", "wait 0.6", "tap New Level", "wait 2.5");
			Assert.True(SideA);
			Assert.Equal("BtoA", Run.Find<Animator>("Camera Sides").Triggers.Last());
			Assert.Equal(new Vector3(0, 0.3f, 0), ball.transform.position);
			Assert.Equal(-9.81f, Physics.gravity.y, 2);
			Assert.Equal(169, Children("Floor").Count());
			Assert.NotEqual(holes, Tiles("Floor", "Floor Hole"));
			Assert.Single(Engine.SceneObjects(), g => g.name == "Elevator(Clone)");
			Assert.Single(Engine.SceneObjects(), g => g.name == "ScoreMulti2x(Clone)");
			Assert.Equal(4, Engine.SceneObjects().Count(g => g.name == "Bonus Level B Exit(Clone)"));

			// A restart lays a new x2, and bonus level A's pickups are that one alone.
			Run.Type("tap Pause", "wait 0.6", "tap Restart", "wait 1.5");
			Assert.Equal(Engine.SceneObjects().Where(g => g.name == "ScoreMulti2x(Clone)"), Field<List<GameObject>>("bonusLevelAPickUpsList"));
			Assert.Single(Field<List<GameObject>>("bonusLevelAPickUpsList"));
			Assert.Empty(Engine.Errors);
		}

		// ------------------------------------------------------------ the upright board

		// The upright board: tile (x, y) stands at (x, y, 0), face A in front (-z), face B behind.
		private static readonly (int x, int y)[] Down = { (0, -1), (-1, 0), (0, 1), (1, 0) };
		private static (int, int) Cell(Vector3 p) => ((int)Mathf.Round(p.x), (int)Mathf.Round(p.y));

		// The walls standing on a face of the upright board, as the two tiles each parts, lower first.
		private static HashSet<(int, int, int, int)> UprightWalls(string parent)
		{
			HashSet<(int, int, int, int)> walls = new HashSet<(int, int, int, int)>();
			foreach (GameObject w in Children(parent))
			{
				var (x, y) = Cell(w.transform.position);
				Vector3 size = w.GetComponent<Collider>().bounds.size;
				walls.Add(size.x > size.y ? (x, y, x, y + 1) : (x, y, x + 1, y));
			}
			return walls;
		}

		// Tries the moves from where the ball rests, as far as walls let it fall after each: a turn
		// (0 with the CW button, 1 CCW; not on a hole, which locks turning), a roll to the side (2,
		// 3), through the hole it rests on (4). Gives the first move of the shortest way over the
		// finish on face B.
		private static int NextMove((int x, int y) cell, bool a, int r)
		{
			int size = (int)Mathf.Round(Mathf.Sqrt(Children("Floor").Count()));
			HashSet<(int, int)> holes = new HashSet<(int, int)>(Children("Floor").Where(g => g.name.StartsWith("Floor Hole")).Select(g => Cell(g.transform.position)));
			HashSet<(int, int, int, int)>[] walls = { UprightWalls("Walls B"), UprightWalls("Walls A") };
			Func<bool, (int x, int y), (int x, int y), bool> open = (side, c, d) =>
				c.x + d.x >= 0 && c.y + d.y >= 0 && c.x + d.x < size && c.y + d.y < size
				&& !walls[side ? 1 : 0].Contains((Mathf.Min(c.x, c.x + d.x), Mathf.Min(c.y, c.y + d.y), Mathf.Max(c.x, c.x + d.x), Mathf.Max(c.y, c.y + d.y)));
			var first = new Dictionary<(int, int, bool, int), int> { [(cell.x, cell.y, a, r)] = -1 };
			var queue = new Queue<(int x, int y, bool a, int r)>();
			queue.Enqueue((cell.x, cell.y, a, r));
			while (queue.Count > 0)
			{
				var s = queue.Dequeue();
				for (int move = 0; move < 5; move++)
				{
					(int x, int y) c = (s.x, s.y);
					bool side = s.a, onHole = holes.Contains(c);
					int rot = s.r;
					if (move < 2 && !onHole)
						rot = (rot + ((move == 0) == side ? 1 : 3)) % 4;
					else if (move < 4 && !onHole)
					{
						(int x, int y) d = Down[(rot + 1) % 4];
						d = move == 2 ? d : (-d.x, -d.y);
						if (!open(side, c, d))
							continue;
						c = (c.x + d.x, c.y + d.y);
					}
					else if (move == 4 && onHole)
						side = !side;
					else
						continue;
					bool finish = !side && c == (size - 1, size - 1);
					while (open(side, c, Down[rot]))
					{
						c = (c.x + Down[rot].x, c.y + Down[rot].y);
						finish |= !side && c == (size - 1, size - 1);
					}
					int via = first[(s.x, s.y, s.a, s.r)] < 0 ? move : first[(s.x, s.y, s.a, s.r)];
					if (finish)
						return via;
					if (first.TryAdd((c.x, c.y, side, rot), via))
						queue.Enqueue((c.x, c.y, side, rot));
				}
			}
			return -1;
		}

		private static void Settle(GameObject ball)
		{
			for (int i = 0; i < 60; i++)
			{
				Run.Type("wait 0.1");
				if (i > 2 && ball.GetComponent<Rigidbody>().velocity.magnitude < 0.05f)
					break;
			}
		}

		// Plays the upright board a move at a time, looking again after each; returns the holes passed.
		private static int PlayToTheFinish(GameObject ball)
		{
			Rigidbody body = ball.GetComponent<Rigidbody>();
			int holes = 0;
			for (int step = 0; step < 60 && !LevelManager.INSTANCE.GameFinished; step++)
			{
				(int x, int y) cell = Cell(ball.transform.position);
				int r = Field<int>("playfieldRotation");
				int move = NextMove(cell, SideA, r);
				Assert.True(move >= 0);
				if (move < 2)
					Run.Type(move == 0 ? "tap Rotate CW" : "tap Rotate CCW");
				else if (move < 4)
				{
					// Tilted along the screen's right until the ball is over the next tile.
					(int x, int y) d = Down[(r + 1) % 4];
					d = move == 2 ? d : (-d.x, -d.y);
					Vector3 target = new Vector3(cell.x + d.x, cell.y + d.y, 0f), down = new Vector3(Down[r].x, Down[r].y, 0f);
					for (int i = 0; i < 100; i++)
					{
						float along = Vector3.Dot(target - ball.transform.position, Camera.right);
						if (Mathf.Abs(along) < 0.2f || Vector3.Dot(body.velocity, down) > 0.5f)
							break;
						Run.Type("tilt " + F(Mathf.Clamp(0.4f * along - 0.5f * Vector3.Dot(body.velocity, Camera.right), -0.2f, 0.2f)) + " 0", "wait 0.05");
					}
					Run.Type("tilt 0 0");
				}
				else
				{
					// Tilted toward the top of the screen, the ball goes into the board and through.
					bool a = SideA;
					for (int i = 0; i < 40 && SideA == a; i++)
						Run.Type("tilt 0 0.4", "wait 0.05");
					Run.Type("tilt 0 0", "wait 0.5");
					Assert.Equal(a ? "AtoB" : "BtoA", Run.Find<Animator>("Camera Sides").Triggers.Last());
					Assert.True(ball.transform.position.z * (a ? 1 : -1) > 0.3f);
					AssertTiltFollowsTheScreen(Camera.forward);
					holes++;
				}
				Settle(ball);
			}
			return holes;
		}

		[Fact]
		public void UprightBoardIsBuiltForEachDifficultyWithPickupsOnBothFaces()
		{
			int[] sizes = { 13, 15, 17, 21 }, pickups = { 4100, 5100, 7100, 11900 };
			for (int d = 0; d < 4; d++)
			{
				Play(GameManager.EnumGameType.DoubleSidedPlus, (GameManager.EnumDifficulty)d);
				int size = sizes[d];
				Assert.Equal(size * size, Children("Floor").Count());
				Assert.All(Children("Floor"), t => Assert.Equal(0f, t.transform.position.z, 3));
				Assert.Equal(new Vector3(size - 1, size - 1, 0.115f), GameObject.Find("Finish").transform.position);
				Assert.All(Children("Pickups A"), p => Assert.Equal(-0.6f, p.transform.position.z, 3));
				Assert.All(Children("Pickups B"), p => Assert.Equal(0.6f, p.transform.position.z, 3));
				Assert.NotEmpty(Children("Pickups A"));
				Assert.NotEmpty(Children("Pickups B"));
				Assert.Equal(pickups[d], Children("Pickups A").Concat(Children("Pickups B")).Sum(Value));
				Assert.Equal(size * 20, Score);
			}
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DoubleSidedPlusIsTurnedAndPassedThroughToTheFinish()
		{
			GameObject ball = FromTheMenu("DoubleSidedPlus", 2, () =>
			{
				PlayerPrefs.SetInt("StarHighscoreArray10", 3);
				PlayerPrefs.SetInt("StarHighscoreArray11", 3);
			});
			Assert.Equal(7, SceneManager.LoadedScene);
			Transform rig = GameObject.Find("Camera Rig").transform;
			AssertTiltFollowsTheScreen(Camera.forward);

			// A turn turns gravity and the camera with it; the next turn waits a quarter second.
			Run.Type("tap Rotate CW", "wait 0.1");
			Assert.Equal(new Vector3(-9.81f, 0, 0), Physics.gravity);
			Assert.Equal(270f, rig.eulerAngles.z, 1);
			Run.Type("tap Rotate CW", "wait 0.05");
			Assert.Equal(new Vector3(-9.81f, 0, 0), Physics.gravity);
			AssertTiltFollowsTheScreen(Camera.forward);
			Run.Type("tap Rotate CCW", "wait 0.1");
			Assert.Equal(new Vector3(0, -9.81f, 0), Physics.gravity);
			Assert.Equal(0f, rig.eulerAngles.z, 1);
			Settle(ball);

			Assert.True(PlayToTheFinish(ball) > 0);
			Run.Type("wait 4");
			Assert.True(Run.Find<CanvasGroup>("Finish Menu").interactable);
			Assert.Equal("-", Text("Finish Holes"));
			Assert.Equal(Score, GameManager.INSTANCE.HighscoreArray[5, 0]);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void BallFallingPastAHoleOfItsFaceStaysOnIt()
		{
			Play(GameManager.EnumGameType.DoubleSidedPlus, GameManager.EnumDifficulty.Easy, 2);
			GameObject ball = GameObject.Find("Ball");
			Assert.Contains((3, 0), Children("Floor").Where(g => g.name.StartsWith("Floor Hole")).Select(g => Cell(g.transform.position)));
			// Turned, the ball falls along the bottom row over the hole at (3, 0).
			Run.Type("tap Rotate CCW", "wait 2");
			Assert.True(SideA);
			Assert.Equal(Vector3.zero, Run.Find<Animator>("Camera Sides").transform.localEulerAngles);
			Assert.Equal((5, 0), Cell(ball.transform.position));
			Assert.True(ball.transform.position.z < 0f);
			Assert.False(LevelManager.INSTANCE.PlayfieldRotationLocked);
		}
	}
}
