/*
 * Drives the main menu, scene 1, through taps and checks what it shows and stores. Menu starts a
 * run, optionally seeding PlayerPrefs through the before action. Enter then loads a language and
 * the menu, and waits past the short spell after a panel opens in which taps are refused. Tap,
 * Obj, Get and Text find scene objects by name. Several tests restart and call Enter again to see
 * a choice read back on the next start.
 */
using System;
using System.Linq;
using GameHost;
using GooglePlayGames;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// Starts behind the genuine check: scene 0's persistent objects, the language loaded as the
		/// startup does, then the menu.
		/// </summary>
		private static void Menu(Action before = null)
		{
			// The tests seed PlayerPrefs in before, so the values are in place when the run
			// starts.
			Run.Start(0, before);
			Enter();
		}

		private static void Enter(int language = 0)
		{
			LocalizationManager.instance.LoadLocalizedText(language);
			SceneManager.LoadNow(1);
			// Half a second exceeds the spell after loading in which the menu refuses taps; the
			// last test shows one tap refused at 0.1 seconds and the next accepted after a further
			// 0.25.
			Run.Type("wait 0.5");
		}

		/// <summary>Taps each button in turn, letting its panel open; returns what they print.</summary>
		private static string Tap(params string[] names) => string.Concat(names.Select(n => Run.Type("tap " + n, "wait 0.3")));

		/// <summary>
		/// First throws if no scene object has that name, and takes the first one if several do.
		/// </summary>
		private static GameObject Obj(string name) => Engine.SceneObjects().First(g => g.name == name);
		private static T Get<T>(string name) => Obj(name).GetComponent<T>();
		private static string Text(string name) => Get<TextMeshProUGUI>(name).text;
		private static bool Clickable(string panel) => Get<CanvasGroup>(panel).interactable;
		/// <summary>
		/// Lowercase RGB without alpha, two digits each, so (255, 128, 0) gives "ff8000".
		/// </summary>
		private static string Hex(Color32 c) => c.r.ToString("x2") + c.g.ToString("x2") + c.b.ToString("x2");

		[Fact]
		public void BonusModesUnlockByStarsAndDifficultiesByTotalScore()
		{
			Menu(() =>
			{
				// The suffix digits are game type then difficulty; three stars on each of
				// Pathfinder Easy and Medium make 6 in total, the value the Gold Stars slider
				// shows.
				PlayerPrefs.SetInt("StarHighscoreArray00", 3);
				PlayerPrefs.SetInt("StarHighscoreArray01", 3);
				PlayerPrefs.SetInt("TotalScoreArray0", 10000);
			});
			Assert.True(Obj("Play Marker").activeSelf);
			Tap("Play");
			Assert.True(Get<Button>("PathfinderPlus").interactable);
			Assert.False(Get<Button>("DoubleSidedPlus").interactable);
			Assert.True(Obj("DoubleSidedPlus Slider").activeSelf);
			Assert.True(Obj("Pathfinder Marker").activeInHierarchy);
			Assert.True(Obj("PathfinderPlus Marker").activeInHierarchy);
			Run.Type("tap Pathfinder", "wait 2");
			Assert.True(Get<Button>("Medium").interactable);
			Assert.False(Get<Button>("Hard").interactable);
			// Hard stays locked; its label shows the total score against the score needed,
			// separated by "  /  ".
			Assert.Equal("10000  /  21600", Text("Hard Score"));
			Assert.True(Obj("Medium Marker").activeInHierarchy);
			Assert.False(Obj("Easy Marker").activeSelf);
			Assert.InRange(Get<Slider>("Gold Stars Slider").value, 5.9f, 6f);
			Assert.True(GameManager.INSTANCE.NewDifficultyUnlock[0, 1]);
		}

		[Fact]
		public void AnotherGameTypesLockedDifficultyShowsNoStaleMarker()
		{
			Menu(() =>
			{
				PlayerPrefs.SetInt("StarHighscoreArray00", 3);
				PlayerPrefs.SetInt("StarHighscoreArray01", 3);
				PlayerPrefs.SetInt("TotalScoreArray0", 10000);
				PlayerPrefs.SetInt("TotalScoreArray1", 40000);
			});
			Tap("Play", "DoubleSided");
			// With DoubleSided's total of 40000, both its Medium and Hard short markers show. Back
			// on Pathfinder, whose Hard is locked, no Hard short marker is left over, and Medium
			// has its full marker.
			Assert.True(Obj("Medium Short Marker").activeSelf);
			Assert.True(Obj("Hard Short Marker").activeSelf);
			Tap("Difficulty Back", "Pathfinder");
			Assert.False(Get<Button>("Hard").interactable);
			Assert.False(Obj("Hard Short Marker").activeSelf);
			Assert.True(Obj("Medium Marker").activeSelf);
			Assert.False(Obj("Medium Short Marker").activeSelf);
		}

		[Fact]
		public void TreadmillOpensWithItsAchievementElseShowsTheCount()
		{
			Menu(() =>
			{
				PlayerPrefs.SetInt("AchievementProgress2", 100);
				PlayerPrefs.SetInt("AchievementProgress3", 100);
			});
			Tap("Play");
			Assert.False(Get<Button>("Treadmill").interactable);
			// With two entries complete, the treadmill stays locked and its slider shows the
			// count, 2.
			Assert.Equal(2f, Get<Slider>("Treadmill Slider").value);
			PlayerPrefs.SetInt("AchievementProgress4", 100);
			// Saved before the restart, so the new run reads entry 4 as complete.
			PlayerPrefs.Save();
			Run.Restart();
			Enter();
			Tap("Play");
			Assert.True(Get<Button>("Treadmill").interactable);
			Assert.False(Obj("Treadmill Slider").activeSelf);
			Assert.True(Obj("Treadmill Marker").activeInHierarchy);
		}

		[Fact]
		public void ChosenLevelLoadsWithTheLoadingBar()
		{
			Menu();
			SceneManager.Register(4, () => { });
			Tap("Play", "Tower");
			Slider bar = Get<Slider>("Loading Bar");
			Assert.True(Get<AudioSource>("Music").isPlaying);
			Run.Type("tap Easy", "wait 0.02");
			Assert.False(Get<AudioSource>("Music").isPlaying);
			Assert.True(bar.gameObject.activeSelf);
			// 0.02 seconds after Easy, the music has stopped and the bar is partway, between 0.3
			// and 0.9, behind a fully opaque load screen.
			Assert.InRange(bar.value, 0.3f, 0.9f);
			Assert.Equal(1f, Get<CanvasGroup>("Load Screen").alpha);
			Run.Type("wait 0.5");
			Assert.Equal(4, SceneManager.LoadedScene);
			Assert.Equal(GameManager.EnumGameType.Tower, GameManager.INSTANCE.Gametype);
			Assert.Equal(GameManager.EnumDifficulty.Easy, GameManager.INSTANCE.Difficulty);
		}

		[Fact]
		public void StatisticsShowNormalOrBonusPageAndKeepTheChoice()
		{
			Menu(() =>
			{
				// Suffix 40 is game type 4 on Easy, which the bonus page shows in the same "A
				// Easy" slot.
				PlayerPrefs.SetInt("HighscoreArray00", 5000);
				PlayerPrefs.SetInt("StarHighscoreArray00", 2);
				PlayerPrefs.SetInt("GamesPlayedArray00", 3);
				PlayerPrefs.SetInt("HighscoreArray40", 7000);
				PlayerPrefs.SetInt("TreadmillHighscore", 900);
				PlayerPrefs.SetFloat("OverallTime", 3725.4f);
				PlayerPrefs.SetInt("OverallGames", 12);
			});
			Tap("Statistics");
			Assert.Equal("Highscore", Text("Highscore Title"));
			Assert.Equal("5000", Text("Highscore A Easy"));
			Assert.Equal("3", Text("Games Played A Easy"));
			Assert.Equal("900", Text("Treadmill Highscore"));
			// 3725.4 seconds are 1 hour, 2 minutes and 5 seconds, with the fraction dropped.
			Assert.Equal("01:02:05", Text("Overall Time"));
			Assert.Equal("12", Text("Overall Games"));
			Transform stars = Obj("Stars A Easy").transform;
			// Two stars activate the first two of the three star children; Medium, never played,
			// is hidden.
			Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(k => stars.GetChild(k).gameObject.activeSelf));
			Assert.False(Obj("Stars A Medium").activeSelf);
			Tap("Highscore Switch");
			Assert.Equal("7000", Text("Highscore A Easy"));
			Assert.Equal("Bonus highscores", Text("Highscore Title"));
			Assert.Equal("Bonus games played", Text("Games Played Title"));
			Run.Restart();
			Enter();
			Assert.Equal("7000", Text("Highscore A Easy"));
			// After the restart the bonus page is still chosen, and the switch's animator got
			// exactly one ShowBonus trigger.
			Assert.Equal("ShowBonus", Get<Animator>("Games Played Switch").Triggers.Single());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AchievementsShowInTheMenuOrInPlayGamesWhenSignedIn(bool signIn)
		{
			Menu();
			Tap(signIn ? "Sign In" : "No Thanks", "Statistics");
			Assert.Equal(signIn, Get<Button>("Leaderboards").interactable);
			Tap("Achievements");
			// Signed out, Achievements opens the in-menu panel; signed in, it shows the Play Games
			// screen, and the statistics panel stays interactable.
			Assert.Equal(!signIn, Clickable("Achievements Menu"));
			Assert.Equal(signIn, Clickable("Statistics Menu"));
			if (signIn)
				Tap("Highscore Switch", "Highscore Leaderboard A", "Time Leaderboard", "Leaderboards");
			Assert.Equal(signIn ? new[] { "achievements", "LEADERBOARD_ID_PATHFINDER_PLUS", "LEADERBOARD_ID_OVERALL_TIME", "leaderboards" } : new string[0],
				PlayGamesPlatform.Instance.Shown);
		}

		[Fact]
		public void PlayGamesPopupAsksOnceAndSignsIn()
		{
			Menu();
			Assert.True(Clickable("GPGS Popup"));
			Tap("Sign In");
			Assert.False(Clickable("GPGS Popup"));
			Assert.True(GameManager.INSTANCE.AuthenticationStatus());
			Run.Restart();
			Enter();
			Assert.False(Clickable("GPGS Popup"));
		}

		[Fact]
		public void CustomizationChoosesResetsAndRandomizesColoursAndMeshForTheMenuAndTheLevels()
		{
			string[] keys = { "marbleColorA", "marbleColorB", "wallColorA", "wallColorB", "holeColor", "accentColor", "fxColor", "textColor", "backgroundColor" };
			int[] standard = { 23, 5, 6, 24, 22, 22, 11, 12, 19 };
			Menu();
			Tap("Customization");
			Assert.Equal(MenuScene.Palette(23), Get<Image>("Logo").color);
			Run.Type("tap Randomize 1", "wait 0.3");
			// Randomize sets the first eight keys to values other than -1 (unset) and 9, 19 and
			// 29; the background key is not checked here.
			Assert.All(keys.Take(8), k => Assert.DoesNotContain(PlayerPrefs.GetInt(k, -1), new[] { -1, 9, 19, 29 }));
			Run.Type("tap Reset 1", "wait 0.3");
			Assert.Equal(standard, keys.Select(k => PlayerPrefs.GetInt(k)));
			// Pressed for a few frames, as a finger does: a one-frame press right after a long one counts as long.
			Assert.Equal("", Tap("Color A2") + Run.Type("tap Reset 0.1", "wait 0.3"));
			Assert.Equal(MenuScene.Palette(23), GameManager.INSTANCE.BallColorA);
			// Marble A tints the logo, the background particles and the mesh buttons; the text colour the titles.
			Tap("Color A4", "Caroussel Right", "Color A10", "Caroussel Right", "Color B2", "Caroussel Left", "Caroussel Left");
			// Button numbers are one above the stored index: Color A4 stores 3 and Color A10
			// stores 9.
			Assert.Equal(3, PlayerPrefs.GetInt("marbleColorA"));
			Assert.Equal(9, PlayerPrefs.GetInt("backgroundColor"));
			// The chosen colour button is scaled to 1.4, the chosen mesh button to 1.2.
			Assert.Equal(1.4f, Obj("Color A4").transform.localScale.x);
			Assert.False(Obj("Color A10").activeSelf);
			Assert.Equal(MenuScene.Palette(3), Get<Image>("Logo").color);
			Assert.Equal(MenuScene.Palette(3), Get<Image>("Ball Mesh A").color);
			Assert.Equal(MenuScene.Palette(3), Get<ParticleSystem>("Background PFX").main.startColor.gradient.colorKeys.First().color);
			Assert.Equal(MenuScene.Palette(11), Get<TextMeshProUGUI>("Highscore Title").color);
			Tap("Ball Mesh C", "Customization Back");
			Assert.Equal(1.2f, Obj("Ball Mesh C").transform.localScale.x);
			Assert.Equal(1, PlayerPrefs.GetInt("customized"));

			// The next start and its levels use them.
			Run.Restart();
			Enter();
			Assert.Equal(MenuScene.Palette(3), Get<Image>("Logo").color);
			Assert.Equal(MenuScene.Palette(11), Get<TextMeshProUGUI>("Highscore Title").color);
			Tap("Play", "Pathfinder", "Easy");
			Run.Type("wait 2");
			// Mesh C is index 2 of Assets.BallMeshes, and the level's ball material takes marble
			// colour 3.
			Assert.Same(Assets.BallMeshes[2], Get<MeshFilter>("Ball").mesh);
			Assert.Equal(MenuScene.Palette(3), Get<Renderer>("Ball").materials[0].color);
		}

		[Fact]
		public void OptionsChangeLanguageVolumesAndSensitivity()
		{
			Menu(() => PlayerPrefs.SetInt("textColor", 3));
			Tap("Options");
			Run.Type("set Language 1", "wait 0.1");
			Assert.Equal(1, PlayerPrefs.GetInt("selectedLanguage"));
			Assert.Equal("Spielen", Text("Play Text"));
			Assert.StartsWith("<color=#" + Hex(MenuScene.Palette(3)) + ">Pathfinder</color>\nNeige", Text("Pathfinder Help"));
			Run.Type("set Music Volume 8", "set Effects Volume 2", "set Sensitivity 3");
			Assert.Equal("8", Text("Music Volume Value"));
			Assert.Equal(8f, PlayerPrefs.GetFloat("Music Volume"));
			// Volume sliders run 0 to 10: 8 is stored and shown as 8 but sets the music source to
			// 0.8, and effects 2 give 0.2.
			Assert.Equal(0.8f, Get<AudioSource>("Music").volume);
			Assert.Equal(0.2f, Get<AudioSource>("Effects").volume);
			// Sensitivity is stored as 3 but displayed one higher.
			Assert.Equal("4", Text("Sensitivity Value"));
			Assert.Equal(3f, PlayerPrefs.GetFloat("Sensitivity"));
			Assert.Equal(Application.version, Text("Version Number"));
		}

		[Fact]
		public void LinksOpenTheStoreTheDeveloperAndTheTutorials()
		{
			Menu();
			string opened = Tap("Options", "Rate", "Developer", "Options Back", "Help", "Tower Video");
			// Each link tap prints an OpenURL line; Rate also stores appRated as "true".
			Assert.Equal("OpenURL market://details?id=" + Application.identifier + "\nOpenURL https://dorvera.example\nOpenURL " + Data.GetURL(2) + "\n", opened);
			Assert.Equal("true", PlayerPrefs.GetString("appRated"));
			Tap("Help Back", "Quit");
			Assert.True(Engine.QuitRequested);
		}

		[Fact]
		public void ThemeColoursTintTextsImagesParticlesAndHelpSprites()
		{
			Menu(() =>
			{
				PlayerPrefs.SetInt("textColor", 3);
				PlayerPrefs.SetInt("marbleColorA", 5);
				PlayerPrefs.SetInt("holeColor", 7);
			});
			Assert.Equal(MenuScene.Palette(3), Get<TextMeshProUGUI>("Highscore Title").color);
			Assert.Equal(MenuScene.Palette(5), Get<Image>("Logo").color);
			Color fade = MenuScene.Palette(7);
			fade.a = 0.5f;
			// The hole colour tints Fade To Black at half alpha.
			Assert.Equal(fade, Get<Image>("Fade To Black").color);
			GradientColorKey[] keys = Get<ParticleSystem>("Background PFX").main.startColor.gradient.colorKeys;
			Assert.Equal(MenuScene.Palette(5), keys.First().color);
			Assert.Equal(MenuScene.Palette(7), keys.Last().color);
			Tap("Help");
			string help = Text("Pathfinder Help");
			// The help text's icon sprite takes marble A's colour as hex, and no <finish> marker
			// is left in it.
			Assert.Contains("<sprite=\"Icons\" index=10 color=#" + Hex(MenuScene.Palette(5)) + ">", help);
			Assert.DoesNotContain("<finish>", help);
		}

		[Fact]
		public void PanelsOpenOverTheCapturedMenuAndToastsShow()
		{
			Menu(() =>
			{
				foreach (int i in new[] { 0, 1, 2, 3, 5 })
					PlayerPrefs.SetInt("AchievementProgress" + i, 100);
			});
			Assert.Contains("ShowSimple", Get<Animator>("Toast").Triggers);
			CanvasGroup background = Get<CanvasGroup>("Background Image");
			Run.Type("tap Options");
			// Right after the tap the captured background is still transparent; half a second
			// later it is opaque with a sprite, the main canvas is hidden and the menu particles
			// are paused.
			Assert.Equal(0f, background.alpha);
			Run.Type("wait 0.5");
			Assert.Equal(1f, background.alpha);
			Assert.NotNull(Get<Image>("Background Image").sprite);
			Assert.Equal(0f, Get<CanvasGroup>("Main Canvas").alpha);
			Assert.True(Get<ParticleSystem>("Background PFX").isPaused);
			Tap("Options Back");
			Assert.Equal(0f, background.alpha);
			Assert.Equal(1f, Get<CanvasGroup>("Main Canvas").alpha);
			Assert.Equal(new[] { "InstantFadeOut", "InstantFadeInHalf" }, Get<Animator>("Fade To Black").Triggers);
		}

		[Fact]
		public void FrameRateRisesForAnimationsScrollingAndEffects()
		{
			Menu();
			Run.Type("tap Options");
			// A panel opening runs at 60 and then drops to the idle 15; Rate raises the rate to 40
			// and the carousel to 35, each briefly.
			Assert.Equal(60, Application.targetFrameRate);
			Run.Type("wait 0.3");
			Assert.Equal(15, Application.targetFrameRate);
			Run.Type("tap Rate");
			Assert.Equal(40, Application.targetFrameRate);
			Run.Type("wait 0.2");
			Assert.Equal(15, Application.targetFrameRate);
			Tap("Options Back", "Customization");
			Run.Type("tap Caroussel Right");
			Assert.Equal(35, Application.targetFrameRate);
			Run.Type("wait 0.4");
			Assert.Equal(15, Application.targetFrameRate);

			// A list still gliding as its panel closes stops after the next panel has opened; a
			// tap in that panel's list still ends with the menu rate.
			Tap("Customization Back", "Options");
			// The list is set gliding and then stopped after the Help panel has opened; the later
			// tap in Help still has to leave the menu rate of 15.
			Run.Find<ScrollRect>("Options Scroll").velocity = new Vector2(0f, 500f);
			Tap("Rate", "Options Back", "Help");
			Run.Find<ScrollRect>("Options Scroll").velocity = Vector2.zero;
			Run.Type("wait 0.5", "tap Pathfinder Video", "wait 0.3");
			Assert.Equal(15, Application.targetFrameRate);
		}

		[Fact]
		public void TapsAreIgnoredOnANewPanelAndRightAfterATap()
		{
			Run.Start();
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			// A tap 0.1 seconds after a panel opens is refused with a message naming the covering
			// canvas; a second tap 0.1 seconds after an accepted one is refused as well, and a
			// further 0.1 seconds later it goes through.
			Assert.Contains("Play is covered: Main Menu takes no taps", Run.Type("wait 0.1", "tap Play"));
			Assert.Equal("", Run.Type("wait 0.25", "tap Statistics"));
			Assert.Contains("Options is covered: Main Canvas takes no taps", Run.Type("wait 0.1", "tap Options"));
			Assert.Equal("", Run.Type("wait 0.1", "tap Options"));
		}
	}
}
