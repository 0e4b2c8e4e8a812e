/*
 * Exercises the GameManager singleton inside the scripted GameHost runtime. Each test starts a run
 * and feeds timed commands through Run.Type, then reads manager properties,
 * Application.targetFrameRate or the calls recorded on PlayGamesPlatform.Instance. MenuWithPopup
 * and StartBehindTheCheck provide a reachable menu and a loaded language, so a test can skip the
 * language choice and the imprint. Most tests save, call Run.Restart and then assert, checking
 * that the new run's manager reads back what the old one stored.
 */
using System.Reflection;
using GameHost;
using GooglePlayGames;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class GameManagerTests
	{
		/// <summary>
		/// Read anew on each use, so after Run.Restart it yields the restarted run's GameManager
		/// rather than the one from before the restart.
		/// </summary>
		private static GameManager Manager => GameManager.INSTANCE;

		/// <summary>Scene 1 as the menu holds the Play Games popup; the game scenes left empty.</summary>
		private static void MenuWithPopup()
		{
			// The popup's two buttons are found by name, so "tap Sign In" and "tap No Thanks" in a
			// test end in EnableGPGS(true) or EnableGPGS(false) on the popup script.
			SceneManager.Register(1, () =>
			{
				GameObject popup = Make.Panel("GPGS Popup", null);
				gpgsPopupScript script = popup.AddComponent<gpgsPopupScript>();
				Make.Button("Sign In", popup.transform, () => script.EnableGPGS(true));
				Make.Button("No Thanks", popup.transform, () => script.EnableGPGS(false));
			});
			// Scenes 2 through 10 get empty builders, so loading a level or returning from one
			// needs no level content.
			for (int i = 2; i <= 10; i++)
				SceneManager.Register(i, () => { });
		}

		/// <summary>
		/// With restart set, the run is restarted rather than started fresh; the Play Games test
		/// uses this to see a sign-in choice carried into the next run.
		/// </summary>
		private static void StartBehindTheCheck(bool restart = false)
		{
			if (restart)
				Run.Restart();
			else
				Run.Start();
			MenuWithPopup();
			// Loads language 0 directly, in place of tapping a language button.
			LocalizationManager.instance.LoadLocalizedText(0);
			Run.Type("wait 0.1");
		}

		[Fact]
		public void SecondStartSkipsLanguageChoiceAndImprint()
		{
			Run.Start();
			MenuWithPopup();
			// French is index 2, the value the last assertion expects to find already selected
			// after the restart.
			Run.Type("wait 2.5", "tap French", "wait 0.5");
			// Imprint is a private instance method, invoked by reflection on the scene's
			// StartupManager to reach the imprint whose Accept button loads scene 1.
			typeof(StartupManager).GetMethod("Imprint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Object.FindObjectOfType<StartupManager>(), null);
			Run.Type("wait 0.6", "tap Accept", "wait 0.5");
			Assert.Equal(1, SceneManager.LoadedScene);
			Run.Restart();
			Run.Type("wait 3");
			Assert.False(Run.Find<CanvasGroup>("Language Selection").interactable);
			Assert.Equal(2, LocalizationManager.instance.SelectedLanguage);
		}

		[Fact]
		public void EveryLoadOfTheMenuOrALevelSetsItsFrameRate()
		{
			Run.Start();
			LocalizationManager.instance.LoadLocalizedText(0);
			typeof(StartupManager).GetMethod("Imprint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Object.FindObjectOfType<StartupManager>(), null);
			Run.Type("wait 0.6", "tap Accept", "wait 3");
			// The menu runs at 15 frames per second, a level loaded by Easy at 50, and leaving
			// through the pause menu brings back 15.
			Assert.Equal(15, Application.targetFrameRate);
			Run.Type("tap Play", "wait 0.3", "tap Pathfinder", "wait 0.3", "tap Easy", "wait 3");
			Assert.Equal(50, Application.targetFrameRate);
			Run.Type("tap Pause", "wait 0.6", "tap Menu", "wait 3");
			Assert.Equal(15, Application.targetFrameRate);
			// The next level's pause menu lowers the rate again.
			Run.Type("tap Play", "wait 0.3", "tap Pathfinder", "wait 0.3", "tap Easy", "wait 3", "tap Pause", "wait 0.6");
			Assert.Equal(15, Application.targetFrameRate);
		}

		[Fact]
		public void FinishedLeftAndTreadmillRunsAreRecordedAndKept()
		{
			StartBehindTheCheck();
			Manager.Gametype = GameManager.EnumGameType.Tower;
			Manager.Difficulty = GameManager.EnumDifficulty.Medium;
			// The expected totals follow from these calls: time 95.5 + 20 + 60 + 10 = 185.5, four
			// AlterPlayerData calls give OverallGames 4, the two Tower Medium ones give
			// GamesPlayedArray[2, 1] of 2, and the score is 800 + 290 = 1090.
			Manager.AlterPlayerData(2, 800, 95.5f, 3, 10, true);
			Manager.Save(true);
			Manager.AlterPlayerData(3, 300, 20f, 1, 2, false);
			Manager.Save(true);
			Manager.IncreaseScore(1, 290);
			Manager.Save(true);
			Manager.Gametype = GameManager.EnumGameType.Treadmill;
			Manager.AlterPlayerData(0, 1234, 60f, 1, 0, false);
			Manager.AlterPlayerData(0, 500, 10f, 1, 0, false);
			Manager.Save(true);

			Run.Restart();
			Assert.Equal(1090, Manager.HighscoreArray[2, 1]);
			Assert.Equal(3, Manager.StarHighscoreArray[2, 1]);
			Assert.Equal(2, Manager.GamesPlayedArray[2, 1]);
			Assert.Equal(1090, Manager.TotalScoreArray[2]);
			// 1234 is the larger of the two Treadmill runs; the later 500 does not replace it.
			Assert.Equal(1234, Manager.TreadmillHighscore);
			Assert.Equal(1090, Manager.OverallScore);
			Assert.Equal(3, Manager.OverallStars);
			Assert.Equal(6, Manager.OverallHoles);
			Assert.Equal(4, Manager.OverallGames);
			Assert.Equal(185.5f, Manager.OverallTime, 3);
			Assert.Equal(3, Helper.GetUnlockStarsValue(2));
			Assert.Equal(0, Helper.GetUnlockStarsValue(0));
			Assert.Equal(6, Helper.GetUnlockStarsNeeded(2));
		}

		[Fact]
		public void NewUnlockMarkerIsKeptUntilThatDifficultyIsPlayed()
		{
			StartBehindTheCheck();
			Assert.False(Manager.GameUnlocked);
			// Both arrays are 8 game types by 4 difficulties, and only Medium of types 0 and 1 is
			// set. The marker array is assigned back through its setter, so the change goes
			// through it whether or not the getter returned a copy.
			bool[,] unlocked = new bool[8, 4];
			unlocked[0, 1] = unlocked[1, 1] = true;
			bool[,] marked = Manager.NewDifficultyUnlock;
			marked[0, 1] = marked[1, 1] = true;
			Manager.DifficultyButtonsUnlocked = unlocked;
			Manager.NewDifficultyUnlock = marked;

			Run.Restart();
			Assert.True(Manager.DifficultyButtonsUnlocked[0, 1]);
			Assert.False(Manager.DifficultyButtonsUnlocked[0, 2]);
			Manager.Gametype = GameManager.EnumGameType.Pathfinder;
			Manager.Difficulty = GameManager.EnumDifficulty.Medium;
			// Playing type 0 on Medium clears only that pair's marker; [1, 1] stays set.
			Manager.AlterPlayerData(0, 0, 1f, 0, 0, false);
			Assert.False(Manager.NewDifficultyUnlock[0, 1]);
			Assert.True(Manager.NewDifficultyUnlock[1, 1]);
			Assert.False(Manager.GameUnlocked);
		}

		[Fact]
		public void StarThresholdsRiseInScoreAndFallInTime()
		{
			StartBehindTheCheck();
			for (int g = 0; g < 8; g++)
			{
				for (int d = 0; d < 4; d++)
				{
					Manager.Gametype = (GameManager.EnumGameType)g;
					Manager.Difficulty = (GameManager.EnumDifficulty)d;
					int[] t = ScoresAndTimes.GetScoresAndTimes();
					// Indexes 0 to 2 must be rising score thresholds and 3 to 5 falling time
					// thresholds; the message names the failing pair as "g/d".
					Assert.True(t[0] < t[1] && t[1] < t[2] && t[3] > t[4] && t[4] > t[5], g + "/" + d);
				}
			}
		}

		[Fact]
		public void UnlockedAchievementsAreCountedKeptAndFiveOpenTheTreadmill()
		{
			StartBehindTheCheck();
			// Achievements a run moves are in PathfinderTests; here the count, its keeping and the treadmill.
			foreach (string id in new[] { "ACHIEVEMENT_ID_TOWER_ELITE_FEAT", "ACHIEVEMENT_ID_HOLES_IN_ONE_GAME", "ACHIEVEMENT_ID_PICKUPS_IN_ONE_GAME" })
				Manager.UnlockAchievement(id, false);
			// Unlocking with false fires no toast trigger, yet the count still reaches 3.
			Assert.Empty(Run.Find<Animator>("Toast").Triggers);
			Assert.Equal(3, Manager.UnlockedAchievements);

			Run.Restart();
			Assert.Equal(100, Manager.AchievementProgress("ACHIEVEMENT_ID_PICKUPS_IN_ONE_GAME"));
			// After the restart the progress is read back, but the count is 0 until
			// CountUnlockedAchievements recomputes it.
			Assert.Equal(0, Manager.UnlockedAchievements);
			Manager.CountUnlockedAchievements();
			Assert.Equal(3, Manager.UnlockedAchievements);
			LocalizationManager.instance.LoadLocalizedText(1);
			Manager.UnlockAchievement("ACHIEVEMENT_ID_COMMITMENT_CHALLENGE", false);
			Assert.NotEqual(100, Manager.AchievementProgress("ACHIEVEMENT_ID_PLACEHOLDER"));
			for (int i = 0; i < 5; i++)
				Manager.IncrementAchievement("ACHIEVEMENT_ID_SPONSOR_OF_THE_MONTH", 1, true);
			Assert.Equal(100, Manager.AchievementProgress("ACHIEVEMENT_ID_PLACEHOLDER"));
			// Six is the three above, the challenge, the sponsor achievement after its fifth
			// increment, and the placeholder that this fifth unlock completes, announced by the
			// German treadmill toast.
			Assert.Equal(6, Manager.UnlockedAchievements);
			Assert.Equal("Laufband freigeschaltet", Run.Find<TextMeshProUGUI>("Toast Title").text);
		}

		[Fact]
		public void PlayGamesChoiceIsAskedOnTheMenuAndRemembered()
		{
			StartBehindTheCheck();
			SceneManager.LoadScene(1);
			Run.Type("wait 0.1");
			// Loading the menu stores a non-empty firstStartup value and fades the popup in; while
			// signed out, the achievements request is dropped and Shown stays empty.
			Assert.NotEqual("", PlayerPrefs.GetString("firstStartup"));
			Assert.Contains("FadeIn", Run.Find<Animator>("GPGS Popup").Triggers);
			Assert.False(Manager.AuthenticationStatus());
			Manager.ShowAchievementsUi();
			Assert.Empty(PlayGamesPlatform.Instance.Shown);

			Run.Type("wait 0.3", "tap Sign In");
			Assert.True(Manager.AuthenticationStatus());
			Manager.AlterPlayerData(1, 700, 50f, 0, 0, true);
			Manager.Save(true);
			Manager.UnlockAchievement("ACHIEVEMENT_ID_TOWER_ELITE_FEAT", false);
			Manager.ShowAchievementsUi();
			Manager.ShowSpecificLeaderboard(Manager.GetHighscoreLeaderboardGPGSId(8));
			// After sign-in, Save(true) posts 700 to the Pathfinder board and the time 50f as
			// 50000, a factor of 1000.
			Assert.Equal(700, PlayGamesPlatform.Instance.Scores["LEADERBOARD_ID_PATHFINDER"]);
			Assert.Equal(50000, PlayGamesPlatform.Instance.Scores["LEADERBOARD_ID_OVERALL_TIME"]);
			Assert.Equal(100, PlayGamesPlatform.Instance.Achievements["ACHIEVEMENT_ID_TOWER_ELITE_FEAT"]);
			// Shown lists the screens in call order; leaderboard index 8 resolves to the treadmill
			// board.
			Assert.Equal(new[] { "achievements", "LEADERBOARD_ID_TREADMILL" }, PlayGamesPlatform.Instance.Shown);

			StartBehindTheCheck(restart: true);
			Assert.True(Manager.AuthenticationStatus());
			SceneManager.LoadScene(1);
			Run.Type("wait 0.1");
			// Signed in from the previous run, the menu does not fade the popup in again;
			// EnableGPGS(false) then makes the next start come up signed out.
			Assert.DoesNotContain("FadeIn", Run.Find<Animator>("GPGS Popup").Triggers);
			Manager.EnableGPGS(false);
			StartBehindTheCheck(restart: true);
			Assert.False(Manager.AuthenticationStatus());
		}

		[Fact]
		public void ColoursGoToMaterialsAndThemedObjects()
		{
			StartBehindTheCheck();
			TextMeshProUGUI text = Make.Text("Themed Text", null);
			text.color = new Color(1, 1, 1, 0.5f);
			text.gameObject.AddComponent<LocalColor>();
			ParticleSystem particles = Make.Object("Themed Effect", null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			particles.gameObject.AddComponent<PFXLocalColor>().Set("useFxColor", true);
			Assets.MarbleFadeA.color = new Color(1, 1, 1, 0.25f);
			Run.Type("wait 0.1");

			Color red = new Color(1, 0, 0, 1), green = new Color(0, 1, 0, 1), blue = new Color(0, 0, 1, 1);
			// As asserted below, slot 0 sets marble A and its materials, 5 the accent, 2 wall A
			// and 8 the background.
			Manager.ChangeColor(red, 0, true);
			Manager.ChangeColor(green, 5, true);
			Manager.ChangeColor(blue, 2, false);
			Manager.ChangeColor(green, 6, false);
			Manager.ChangeColor(blue, 7, false);
			Manager.ChangeColor(red, 8, false);
			Manager.ColorsReady = true;
			Assert.Equal(red, Manager.BallColorA);
			Assert.Equal(red, Assets.MarbleA.color);
			// The fade material keeps its own alpha of 0.25 and takes only red's RGB.
			Assert.Equal(new Color(1, 0, 0, 0.25f), Assets.MarbleFadeA.color);
			Assert.Equal(green, Assets.Accent.color);
			Assert.Equal(blue, Assets.WallA.color);
			Assert.Equal(red, Assets.Background.color);
			Run.Type("wait 0.1");
			// Themed text and particles are checked only after a further wait; the text keeps its
			// alpha of 0.5 while taking blue.
			Assert.Equal(new Color(0, 0, 1, 0.5f), text.color);
			Assert.Equal(green, particles.main.startColor.color);
		}

		[Fact]
		public void LoadSceneLoadsMenuOrChosenGameWithTheLoadingBar()
		{
			StartBehindTheCheck();
			GameObject bar = Make.Ui("Loading Bar", null);
			Slider slider = Make.Ui("Loading Slider", bar.transform).AddComponent<Slider>();
			// The slider is hidden at first, so the test can see LoadScene reveal it with progress
			// above zero partway through the load.
			bar.AddComponent<LoadingBar>().Set("sliderObject", slider.gameObject).Set("loadingSlider", slider);
			slider.gameObject.SetActive(false);
			Run.Type("wait 0.05");
			Manager.Gametype = GameManager.EnumGameType.Pursuit;
			Manager.LoadScene(false, false);
			Run.Type("wait 0.05");
			Assert.True(slider.gameObject.activeSelf);
			Assert.True(slider.value > 0f);
			Run.Type("wait 0.2");
			// Pursuit's scene is 5, and it gets the level rate of 50.
			Assert.Equal(5, SceneManager.LoadedScene);
			Assert.Equal(50, Application.targetFrameRate);
			Manager.LoadScene(true, true);
			Run.Type("wait 0.5");
			// With both arguments true, the call returns to the menu, scene 1.
			Assert.Equal(1, SceneManager.LoadedScene);
		}
	}
}
