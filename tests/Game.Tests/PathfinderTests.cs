/*
 * Drives the Pathfinder and PathfinderPlus maze games through scripted taps, tilts and waits, then
 * checks the scene, score, menus, audio, ads, saved statistics and achievements. Helpers read the
 * built maze back from the scene: holes come from the floor children, inner walls are tile pairs,
 * and a reachability map from a start tile feeds Path, whose tile route Steer follows. NextToHole
 * picks a hole-side tile that the start can reach, and RollInto tilts from there into the hole
 * until the ball drops. Most tests begin with Play and end by requiring Engine.Errors to be empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using TMPro;
using UnityEngine.Advertisements;
using UnityEngine.UI;

using static Game.Tests.Run;

namespace Game.Tests
{
	public class PathfinderTests
	{
		/// <summary>
		/// Holes are the floor children whose names start with "Floor Hole", mapped to tile
		/// coordinates by Tile; the set collapses duplicates.
		/// </summary>
		private static HashSet<(int, int)> Holes() => new HashSet<(int, int)>(Children("Floor").Where(g => g.name.StartsWith("Floor Hole")).Select(g => Tile(g.transform.position)));

		// Each inner wall as the two tiles it parts, lower first.
		private static HashSet<(int, int, int, int)> Walls() => new HashSet<(int, int, int, int)>(Children("Walls A").Select(Parted));

		// How the ball can roll from `from`: each tile it reaches and the tile before it on the way.
		private static Dictionary<(int, int), (int, int)> Reach((int, int) from)
		{
			// The floor is square, so its side is the square root of the tile count, holes
			// included: 225 floor children give size 15. Rounding absorbs float error from Sqrt.
			int size = (int)Mathf.Round(Mathf.Sqrt(Children("Floor").Count()));
			HashSet<(int, int)> holes = Holes();
			// A tile is passable when it lies inside 0..size-1 on both axes and is not a hole; the
			// walls set is handed to Run.Reach along with this test.
			return Run.Reach(from, t => t.Item1 >= 0 && t.Item2 >= 0 && t.Item1 < size && t.Item2 < size && !holes.Contains(t), Walls());
		}

		// The tiles from `from` to `to` that the ball can roll along: no hole, no wall between.
		private static List<(int, int)> Path((int, int) from, (int, int) to) => Run.WayTo(Reach(from), from, to);

		// A floor tile the start reaches and the hole beside it (no wall between), the nearest the start.
		private static ((int, int) tile, (int, int) hole) NextToHole()
		{
			// The walls are read once, outside the lambdas, so the set is not rebuilt for every
			// hole.
			HashSet<(int, int, int, int)> walls = Walls();
			// Only the neighbours at x-1 and z-1 are tried, so (tile, hole) is already lower first
			// and matches the keys in Walls. Negative neighbours are dropped, candidates with no
			// path are skipped, and First throws if none is left.
			return Holes().SelectMany(h => new[] { (h.Item1 - 1, h.Item2), (h.Item1, h.Item2 - 1) }
					.Where(t => t.Item1 >= 0 && t.Item2 >= 0 && !walls.Contains((t.Item1, t.Item2, h.Item1, h.Item2)))
					.Select(t => (tile: t, hole: h, path: Path((0, 0), t))))
				.Where(c => c.path != null).OrderBy(c => c.path.Count).Select(c => (c.tile, c.hole)).First();
		}

		/// <summary>
		/// Tilts along the unit step from tile to hole, so tile (3,5) and hole (4,5) give "tilt 1
		/// 0". It then waits in 0.05 s steps, at most 40 (2 s), until the ball is at y -1 or below.
		/// Finally it levels the board and waits 1.5 s.
		/// </summary>
		private static void RollInto(GameObject ball, (int, int) tile, (int, int) hole)
		{
			Run.Type("tilt " + F(hole.Item1 - tile.Item1) + " " + F(hole.Item2 - tile.Item2));
			for (int i = 0; i < 40 && ball.transform.position.y > -1f; i++)
				Run.Type("wait 0.05");
			Run.Type("tilt 0 0", "wait 1.5");
		}

		/// <summary>
		/// Menus are judged clickable by their CanvasGroup's interactable flag.
		/// </summary>
		private static bool Clickable(string menu) => Run.Find<CanvasGroup>(menu).interactable;
		/// <summary>
		/// PathfinderPlus spawns its balls as clones named "Ball(Clone)"; this lists them.
		/// </summary>
		private static List<GameObject> Balls() => Engine.SceneObjects().Where(g => g.name == "Ball(Clone)").ToList();

		/// <summary>
		/// Steers through the center tile, where the x2 pickup sits, and then to the far corner,
		/// where the Finish is. For size 15 this is (0,0) to (7,7) to (14,14). The 4 s wait lets
		/// the finish menu come up.
		/// </summary>
		private static GameObject RollToTheFinish()
		{
			GameObject ball = GameObject.Find("Ball");
			int size = (int)Mathf.Round(Mathf.Sqrt(Children("Floor").Count())), center = (size - 1) / 2;
			Steer(ball, Path((0, 0), (center, center)).Concat(Path((center, center), (size - 1, size - 1))));
			Run.Type("wait 4");
			return ball;
		}

		[Fact]
		public void MazesAreBuiltForEachDifficulty()
		{
			// Both arrays are indexed by d, which is cast to EnumDifficulty, so they must keep the
			// enum's order.
			int[] sizes = { 15, 21, 31, 47 }, balls = { 2, 3, 4, 8 };
			for (int d = 0; d < 4; d++)
			{
				Play(GameManager.EnumGameType.Pathfinder, (GameManager.EnumDifficulty)d);
				int size = sizes[d], center = (size - 1) / 2;
				Assert.Equal(size * size, Children("Floor").Count());
				// For Easy this allows from 15 up to 225/4 = 56 holes, using integer division.
				Assert.InRange(Holes().Count, size, size * size / 4);
				Assert.NotEmpty(Children("Walls A"));
				// Each outer wall must match the length formula: size 15 gives 0.83333*15 +
				// 0.16667 ≈ 12.667, within 1e-3.
				Assert.Equal(4, Children("Outer Walls").Count(w => Mathf.Abs(w.transform.localScale.x - (0.83333f * size + 0.16667f)) < 1e-3f));
				Assert.Equal(new Vector3(center, 0.5f, center), GameObject.Find("ScoreMulti2x(Clone)").transform.position);
				Assert.Equal((size - 1, size - 1), Tile(GameObject.Find("Finish").transform.position));
				// The starting score is 50 a row, so 750 for size 15.
				Assert.Equal(size * 50, Score);
				int[] targets = ScoresAndTimes.GetScoresAndTimes();
				// The target array holds the three star scores first, and the star times after
				// them.
				Assert.Equal(targets.Take(3), Field<int[]>("scoreToStars"));
				Assert.Equal(targets.Skip(3), Field<int[]>("timeToStars"));

				Play(GameManager.EnumGameType.PathfinderPlus, (GameManager.EnumDifficulty)d);
				// PathfinderPlus always builds a 15 by 15 maze, whatever the difficulty, so its
				// score starts at 750.
				Assert.Equal(15 * 15, Children("Floor").Count());
				Assert.Equal(balls[d], Balls().Count);
				Assert.Null(GameObject.Find("Ball"));
				Assert.Equal(750, Score);
			}
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RollingToTheFinishFromTheMenuShowsSavesAndUnlocksTheRunAsTheMusicFollows()
		{
			// The prefs are set in the start callback, so they are in place before the game reads
			// them. The final check expects the total to be 9000 plus this run's score.
			Run.Start(0, () =>
			{
				PlayerPrefs.SetInt("StarHighscoreArray01", 3);
				PlayerPrefs.SetInt("TotalScoreArray0", 9000);
			});
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			// A fixed seed makes the maze the same on every run, so the routes are stable.
			Random.InitState(1);
			AudioSource music = Run.Find<AudioSource>("Music"), effects = Run.Find<AudioSource>("Effects");
			// After only 0.02 s on the level the music has not started yet.
			Run.Type("wait 0.5", "tap Play", "wait 0.3", "tap Pathfinder", "wait 0.3", "tap Easy", "wait 0.02");
			Assert.False(music.isPlaying);
			Run.Type("wait 1");
			Assert.Equal(2, SceneManager.LoadedScene);
			// For about the first second the score text reads "Calibrating..." and both sources
			// stay paused; two seconds later the game music plays.
			Assert.Equal("Calibrating...", Text("Score"));
			Assert.True(music.isPaused && effects.isPaused);
			Run.Type("wait 2");
			Assert.Equal("Game Music", music.clip.name);
			Assert.True(music.isPlaying && effects.isPlaying);
			Assert.Equal(750, Score);
			GameObject ball = RollToTheFinish();
			Assert.Equal("x2", Text("Score Addition"));
			Assert.Null(GameObject.Find("ScoreMulti2x(Clone)"));
			Assert.False(ball.activeSelf);
			Assert.True(Clickable("Finish Menu"));
			Assert.False(Clickable("HUD"));
			Assert.True(music.isPaused && effects.isPaused);
			int score = Score;
			// With the x2 pickup taken, the finish score must lie between 751 and 1499.
			Assert.InRange(score, 751, 1499);
			Assert.Equal(score.ToString(), Text("Finish Score"));
			Assert.Equal("0", Text("Last Highscore"));
			Assert.Equal("0", Text("Finish Holes"));
			// The time shows as 00:SS with seconds from 00 to 39.
			Assert.Matches("^00:[0-3][0-9]$", Text("Finish Time"));
			Assert.Equal(3, Run.Find<Animator>("Finish Stars").GetInteger("Stars"));

			// Back in the menu the menu music plays and the run's stars and score open the bonus mode
			// and the next difficulty; its statistics are kept to the next start.
			Run.Type("tap To Menu", "wait 1.5");
			Assert.Equal("Menu Music", music.clip.name);
			Assert.True(music.isPlaying);
			Assert.False(effects.isPlaying || effects.isPaused);
			Run.Type("tap Play", "wait 0.3");
			Assert.True(Run.Find<Button>("PathfinderPlus").interactable);
			Run.Type("tap Pathfinder", "wait 0.3");
			Assert.True(Run.Find<Button>("Medium").interactable);
			// The restart and reload show that the run's statistics survive a fresh start.
			Run.Restart();
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			Run.Type("wait 0.5", "tap Statistics", "wait 0.3");
			Assert.Equal(score.ToString(), Text("Highscore A Easy"));
			// Counts the active star children under the Easy row.
			Assert.Equal(3, Run.Find<Transform>("Stars A Easy").Cast<Transform>().Count(t => t.gameObject.activeSelf));
			Assert.Equal("1", Text("Games Played A Easy"));
			Assert.Equal(score.ToString(), Text("Overall Score"));
			Assert.Equal("1", Text("Overall Games"));
			Assert.Equal(9000 + score, GameManager.INSTANCE.TotalScoreArray[0]);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PathfinderPlusFinishesWhenEveryBallIsThroughAndPaysTheStreak()
		{
			Play(GameManager.EnumGameType.PathfinderPlus, GameManager.EnumDifficulty.Medium);
			List<GameObject> balls = Balls();
			List<string> additions = new List<string>();
			// Stops once no ball is active, or after five finish attempts, so a stuck ball cannot
			// loop forever.
			while (balls.Any(b => b.activeInHierarchy) && additions.Count < 5)
			{
				GameObject ball = balls.First(b => b.activeInHierarchy);
				Assert.False(Clickable("Finish Menu"));
				// Each active ball is steered from its current tile to the finish corner (14,14).
				Steer(ball, Path(Tile(ball.transform.position), (14, 14)));
				Run.Type("wait 3");
				additions.Add(Text("Score Addition"));
			}
			// Each finish pays 100 more than the one before, back to 100 after a fall.
			Assert.Equal(new[] { "+100", "+200", "+300" }, additions);
			// One fall happened among the Medium level's three balls, and the finish menu opens
			// only after every ball is through.
			Assert.Equal("1", Text("Finish Holes"));
			Assert.True(Clickable("Finish Menu"));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void FallThroughAHoleCostsHundredAndResetsTheBall()
		{
			Play(GameManager.EnumGameType.Pathfinder, GameManager.EnumDifficulty.Easy);
			GameObject ball = GameObject.Find("Ball");
			Transform camera = GameObject.Find("Camera Rig").transform;
			var (tile, hole) = NextToHole();
			Steer(ball, Path((0, 0), tile));
			Run.Type("wait 0.5");
			// The camera's z follows the ball's z clamped to 2..11, checked to one decimal place.
			Assert.Equal(Mathf.Clamp(ball.transform.position.z, 2f, 11f), camera.position.z, 1);
			int score = Score;
			RollInto(ball, tile, hole);
			Assert.Equal("-100", Text("Score Subtraction"));
			// The score drops by 100, allowing up to 4 more in the time the fall takes.
			Assert.InRange(Score, score - 104, score - 100);
			Assert.Equal(1, Field<int>("falls"));
			// A fall puts the ball back at the start and the camera at (6,0,2).
			Assert.Equal(new Vector3(0f, 0.3f, 0f), ball.transform.position);
			Assert.Equal(new Vector3(6f, 0f, 2f), camera.position);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CheckpointFillsAFallReturnsThereAndAchievementsMove()
		{
			Play(GameManager.EnumGameType.Pathfinder, GameManager.EnumDifficulty.Easy);
			GameObject ball = GameObject.Find("Ball");
			var (tile, hole) = NextToHole();
			Steer(ball, Path((0, 0), tile));
			Slider fill = Run.Find<Slider>("Checkpoint Slider");
			// After the steer the checkpoint meter is only partly full, so a tap is refused.
			Assert.InRange(fill.value, 1f, 99f);
			Assert.Contains("Checkpoint is not interactable", Run.Type("tap Checkpoint"));
			// Once 60 s have filled the meter, the first tap works and prints nothing, a second
			// tap is refused, and exactly one rewarded video is shown.
			Run.Type("wait 60");
			Assert.Equal(100f, fill.value);
			Assert.Equal("", Run.Type("tap Checkpoint"));
			Assert.Contains("Checkpoint is not interactable", Run.Type("tap Checkpoint"));
			Assert.Equal(new[] { "rewardedVideo" }, Advertisement.Shown);
			Assert.Equal(tile, Tile(GameObject.Find("Checkpoint Particle(Clone)").transform.position));
			RollInto(ball, tile, hole);
			// With a checkpoint set, a fall returns the ball to the checkpoint tile and not to the
			// start.
			Assert.Equal(new Vector3(tile.Item1, 0.3f, tile.Item2), ball.transform.position);

			// The ad and the checkpoint count toward their achievements, the tenth fall of a run and
			// its 25th pickup unlock theirs, and the achievements menu shows them.
			GameManager manager = GameManager.INSTANCE;
			Assert.Equal(1, manager.AchievementProgress("CgkIr9K-0tYNEAIQLA"));
			Assert.Equal(1, manager.AchievementProgress("ACHIEVEMENT_ID_CHECKPOINTS"));
			Assert.Equal("Ad watcher", Text("Toast Detailed Title"));
			Assert.Equal("1 / 10", Text("Toast Detailed Text"));
			// Nine more falls make ten in this run. Progress reads 0 before each one and 100 after
			// the tenth.
			for (int i = 1; i < 10; i++)
			{
				Assert.Equal(0, manager.AchievementProgress("ACHIEVEMENT_ID_HOLES_IN_ONE_GAME"));
				RollInto(ball, tile, hole);
			}
			Assert.Equal(100, manager.AchievementProgress("ACHIEVEMENT_ID_HOLES_IN_ONE_GAME"));
			Assert.Equal("10 holes in one game", Text("Toast Title"));
			// pickupCount is forced to 24 through reflection, so taking the center pickup makes it
			// 25.
			typeof(LevelManager).GetField("pickupCount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(LevelManager.INSTANCE, 24);
			// size/2 gives the same center as (size-1)/2 for odd sizes: 15/2 = 7.
			int center = (int)Mathf.Round(Mathf.Sqrt(Children("Floor").Count())) / 2;
			Steer(ball, Path(tile, (center, center)));
			Run.Type("wait 5");
			Assert.Equal(100, manager.AchievementProgress("ACHIEVEMENT_ID_PICKUPS_IN_ONE_GAME"));
			Run.Type("tap Pause", "wait 0.6", "tap Menu", "wait 1.5", "tap Statistics", "wait 0.3", "tap Achievements", "wait 0.3");
			Assert.Equal("Achievement Locked", Run.Find<Image>("Achievement 1").sprite.name);
			Assert.Equal(0.3f, Run.Find<Image>("Achievement 1").color.a);
			// A fill of 0.1 is one step of ten.
			Assert.Equal(0.1f, Run.Find<Image>("Achievement 1 Progress").fillAmount, 5);
			Assert.Equal(0.1f, Run.Find<Image>("Achievement 8 Progress").fillAmount, 5);
			Assert.Equal("Achievement 6", Run.Find<Image>("Achievement 6").sprite.name);
			Assert.Equal("Achievement 7", Run.Find<Image>("Achievement 7").sprite.name);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ScoreIncreaseAdRaisesTheScoreAndTheMenuComesAfterAnInterstitial()
		{
			// A slow run: the clock starts as the ball leaves the start, and it earns no star.
			Play(GameManager.EnumGameType.Pathfinder, GameManager.EnumDifficulty.Easy);
			// A short tilt moves the ball off the start, which starts the clock; 80 idle seconds
			// then rule out any star.
			Run.Type("tilt 0.1 0", "wait 0.3", "tilt 0 0", "wait 80");
			RollToTheFinish();
			Animator stars = Run.Find<Animator>("Finish Stars");
			Assert.Equal(0, stars.GetInteger("Stars"));
			int score = Score;
			Assert.Equal("", Run.Type("tap Score Increase", "wait 5"));
			// The raise is truncated: a score of 1000 gives 1000 + (int)(50 + 375) = 1425, with
			// 750/2 done as integer division.
			int raised = score + (int)(score * 0.05f + 750 / 2);
			Assert.Equal(raised.ToString(), Text("Finish Score"));
			Assert.Equal(raised, GameManager.INSTANCE.HighscoreArray[0, 0]);
			Assert.InRange(stars.GetInteger("Stars"), 1, 3);
			Assert.Equal(stars.GetInteger("Stars"), GameManager.INSTANCE.StarHighscoreArray[0, 0]);
			Assert.Equal(stars.GetInteger("Stars"), GameManager.INSTANCE.OverallStars);
			Assert.Equal(1, GameManager.INSTANCE.AchievementProgress("ACHIEVEMENT_ID_SPONSOR_OF_THE_MONTH"));
			// The score-increase control cannot be used twice.
			Assert.Contains("no active control", Run.Type("tap Score Increase"));
			// After a rewarded ad no interstitial is shown.
			Run.Type("tap To Menu", "wait 1");
			Assert.Equal(1, SceneManager.LoadedScene);
			Assert.Equal(new[] { "rewardedVideo" }, Advertisement.Shown);

			Play(GameManager.EnumGameType.Pathfinder, GameManager.EnumDifficulty.Easy);
			RollToTheFinish();
			Run.Type("tap To Menu", "wait 1");
			// Finishing a run without a rewarded ad means leaving shows the interstitial "video".
			Assert.Equal(new[] { "video" }, Advertisement.Shown);
			Assert.Equal(1, SceneManager.LoadedScene);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PauseResumeRestartNewLevelAndBackToTheMenu()
		{
			Play(GameManager.EnumGameType.Pathfinder, GameManager.EnumDifficulty.Easy);
			GameObject ball = GameObject.Find("Ball");
			Steer(ball, Path((0, 0), NextToHole().tile));
			Run.Type("tap Pause", "wait 0.6");
			// Pausing sets timeScale to 0, so the score holds still through the 3 s wait.
			Assert.Equal(0f, Time.timeScale);
			Assert.True(Clickable("Pause Menu"));
			int score = Score;
			Run.Type("wait 3");
			Assert.Equal(score, Score);
			Run.Type("tap Resume", "wait 0.6");
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Clickable("Pause Menu"));
			Assert.True(Clickable("HUD"));

			HashSet<(int, int)> holes = Holes();
			// Restart keeps the same holes, resets the score and the ball, and counts one game
			// played.
			Run.Type("tap Pause", "wait 0.6", "tap Restart", "wait 1.5");
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(750, Score);
			Assert.Equal(new Vector3(0f, 0.3f, 0f), ball.transform.position);
			Assert.Equal(holes, Holes());
			Assert.Equal(1, GameManager.INSTANCE.GamesPlayedArray[0, 0]);

			// New Level builds a different hole layout and counts another game.
			Run.Type("tap Pause", "wait 0.6", "tap New Level", "wait 1.5");
			Assert.NotEqual(holes, Holes());
			Assert.Equal(750, Score);
			Assert.True(Clickable("HUD"));
			Assert.Equal(2, GameManager.INSTANCE.GamesPlayedArray[0, 0]);

			RollToTheFinish();
			Run.Type("tap Next Level", "wait 1.5");
			Assert.False(Clickable("Finish Menu"));
			Assert.True(ball.activeSelf);
			Assert.Equal(750, Score);

			Run.Type("tap Pause", "wait 0.6", "tap Menu", "wait 1");
			Assert.Equal(1, SceneManager.LoadedScene);
			Assert.Equal(1f, Time.timeScale);
			// The finish, Next Level and leaving for the menu bring the count from 2 to 4.
			Assert.Equal(4, GameManager.INSTANCE.GamesPlayedArray[0, 0]);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PauseMenuLowersTheFrameRateAndResumeBringsBackPlays()
		{
			Play(GameManager.EnumGameType.Pathfinder, GameManager.EnumDifficulty.Easy);
			Run.Type("wait 2");
			// The target frame rate is 50 while playing and 15 while paused.
			Assert.Equal(50, Application.targetFrameRate);
			Run.Type("tap Pause", "wait 0.6");
			Assert.Equal(15, Application.targetFrameRate);
			Run.Type("tap Resume", "wait 0.6");
			Assert.Equal(50, Application.targetFrameRate);
		}

		[Fact]
		public void EveryFloorTileOfAMazeCanBeReached()
		{
			// The twelve seeds cycle through the four difficulties three times each.
			for (int seed = 0; seed < 12; seed++)
			{
				Play(GameManager.EnumGameType.Pathfinder, (GameManager.EnumDifficulty)(seed % 4), seed);
				// Every tile that is not a hole must be reachable from the start corner.
				Assert.Equal(Children("Floor").Count() - Holes().Count, Reach((0, 0)).Count);
			}
		}
	}
}
