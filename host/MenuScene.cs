using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
	/// <summary>
	/// Scene 1: the main menu. The live menu sits on the main canvas; the panels that open over it
	/// (statistics, achievements, customization, options, help, the Play Games popup, the load
	/// screen) sit on the overlay canvas, in front of the captured screen that stands in for the
	/// live menu while they are open.
	/// </summary>
	public static class MenuScene
	{
		/// <summary>
		/// The index of each entry is the game type number handed to SetGameType,
		/// UnlockDifficulties and the help videos. 0-3 are the originals, 4-7 their bonus modes and
		/// 8 the treadmill. The arrays of nine, the loops of eight and the indices in the Set
		/// chains below all rely on these positions.
		/// </summary>
		public static readonly string[] GameTypes = { "Pathfinder", "DoubleSided", "Tower", "Pursuit", "PathfinderPlus", "DoubleSidedPlus", "TowerPlus", "PursuitPlus", "Treadmill" };
		/// <summary>
		/// The index is the value the difficulty buttons pass to SetPlayFieldSize, and i % 4 picks
		/// the name of both the long and the short unlock markers.
		/// </summary>
		public static readonly string[] Difficulties = { "Easy", "Medium", "Hard", "Insane" };
		/// <summary>
		/// The order is the stat index passed to ShowSpecificOverallStatsLeaderboard and fixes
		/// which text goes to overallScoreTxt through overallGamesTxt. Each name also forms a key:
		/// "overall" + "Holes" is "overallHoles".
		/// </summary>
		private static readonly string[] overallStats = { "Score", "Stars", "Time", "Holes", "Games" };

		public static void Build()
		{
			GameObject cameraObject = Make.Object("Main Camera", null, typeof(Camera), typeof(CaptureImage));
			ParticleSystem backgroundPFX = Make.Object("Background PFX", null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			backgroundPFX.gameObject.AddComponent<PFXLocalColor>().Set("useBallColorA", true).Set("useBallColorB", true).Set("useHoleColor", true);
			backgroundPFX.Play();
			Make.Object("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModuleCustom));
			ButtonScript buttons = Make.Object("Button Script", null).AddComponent<ButtonScript>();

			// Back to front: the particles, their dimmer, the live menu, the captured screen and the
			// panels over it.
			GameObject fade = Make.Ui("Fade To Black", null, typeof(Image), typeof(Animator), typeof(LocalColor));
			fade.GetComponent<LocalColor>().Set("fadePanel", true);
			// Starts at half-opaque black, the same alpha InstantFadeInHalf sets.
			fade.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
			Animator fadeAnimator = fade.GetComponent<Animator>();
			// Both instant clips change only the alpha of the current colour, so the tint
			// LocalColor gives the fade panel is kept. 0 hides the dimmer and 0.5 brings it back.
			fadeAnimator.Declare("InstantFadeOut", "FadedOut", clip: () => fade.GetComponent<Image>().color = Alpha(fade, 0f));
			fadeAnimator.Declare("InstantFadeInHalf", "FadedInHalf", clip: () => fade.GetComponent<Image>().color = Alpha(fade, 0.5f));
			GameObject main = Canvas("Main Canvas");
			GameObject overlay = Canvas("Overlay Canvas");
			LocalAudio click = main.GetComponent<LocalAudio>();
			GameObject background = Make.Ui("Background Image", overlay.transform, typeof(Image), typeof(CanvasGroup));
			background.GetComponent<CanvasGroup>().alpha = 0f;
			BackgroundImage backgroundImage = background.AddComponent<BackgroundImage>();
			backgroundImage.Set("captureCamera", cameraObject.GetComponent<Camera>())
				.Set("fadeToBlack", fadeAnimator)
				.Set("mainCanvas", main.GetComponent<CanvasGroup>())
				.Set("backgroundPFX", backgroundPFX);

			// Main menu.
			GameObject menu = Panel("Main Menu", main.transform, "FadeIn", "FadeOut", true);
			menu.AddComponent<DelayedInteractibility>();
			MainMenu mainMenu = menu.AddComponent<MainMenu>();
			UnlockMarkers markers = menu.AddComponent<UnlockMarkers>();
			Make.Ui("Logo", menu.transform, typeof(Image), typeof(LocalColor)).GetComponent<LocalColor>().Set("useBallColorA", true);
			// These two start hidden on the main canvas and swap with the main menu through FadeIn
			// and FadeOut alone, with no captured background behind them.
			GameObject gameTypeMenu = Panel("Game Type Menu", main.transform, "FadeIn", "FadeOut");
			GameObject difficultyMenu = Panel("Difficulty Menu", main.transform, "FadeIn", "FadeOut");
			GameObject statistics = Panel("Statistics Menu", overlay.transform, "Open", "Close", capture: true);
			// Statistics gets a second pair of clips, and OpenLeft is what the achievements back
			// button plays on it. OpenLeft is declared without capture, so its end never calls
			// FadeInFinished, even though this panel has the listener.
			Fade(statistics, "CloseLeft", false);
			Fade(statistics, "OpenLeft", true);
			// Without capture this panel gets no AnimationFinishedListener.
			GameObject achievements = Panel("Achievements Menu", overlay.transform, "Open", "Close");
			GameObject customization = Panel("Customization Menu", overlay.transform, "Open", "Close", capture: true);
			GameObject options = Panel("Options Menu", overlay.transform, "Open", "Close", capture: true);
			GameObject help = Panel("Help Menu", overlay.transform, "Open", "Close", capture: true);
			// Filled by the help loop near the end of Build. The Help listener reads it only when
			// clicked, by which time all eight slots are set; a slot left null would throw there.
			InlineSprites[] helpTexts = new InlineSprites[8];

			Button play = Label(Make.Button("Play", menu.transform, null), "play");
			play.onClick.AddListener(() =>
			{
				click.PlayAudio();
				mainMenu.PlayButtonPressed();
				Trigger(menu, "FadeOut");
				Trigger(gameTypeMenu, "FadeIn");
			});
			Open("Statistics", menu, statistics, backgroundImage, click);
			Open("Customization", menu, customization, backgroundImage, click);
			Open("Options", menu, options, backgroundImage, click);
			// This listener is added after the one Open installs, so the sprites go in after the
			// panel's Open trigger is set and the background shown.
			Open("Help", menu, help, backgroundImage, click).onClick.AddListener(() =>
			{
				foreach (InlineSprites text in helpTexts)
					text.InsertSprites();
			});
			Label(Make.Button("Quit", menu.transform, buttons.Quit), "quit");

			// Markers of new unlocks: the play button's, one per game type button (8 = treadmill),
			// and one per difficulty button, long and (4..7) short beside the gold star slider.
			GameObject playMarker = Make.Ui("Play Marker", play.transform, typeof(Image));
			Make.Ui("Play Marker Glow", playMarker.transform, typeof(Image)).SetActive(false);
			playMarker.SetActive(false);
			GameObject gametypeMarkers = Make.Ui("Game Type Markers", gameTypeMenu.transform);
			foreach (string type in GameTypes)
				Make.Ui(type + " Marker", gametypeMarkers.transform, typeof(Image)).SetActive(false);
			// Each marker and its container start inactive, so a marker is seen only once both are
			// active.
			gametypeMarkers.SetActive(false);
			GameObject difficultyMarkers = Make.Ui("Difficulty Markers", difficultyMenu.transform);
			// Eight markers for four difficulties: i = 1 gives "Medium Marker" and i = 5 gives
			// "Medium Short Marker".
			for (int i = 0; i < 8; i++)
				Make.Ui(Difficulties[i % 4] + (i < 4 ? " Marker" : " Short Marker"), difficultyMarkers.transform, typeof(Image)).SetActive(false);
			difficultyMarkers.SetActive(false);
			markers.Set("playBtnMarker", playMarker).Set("GametypeMarkers", gametypeMarkers).Set("DifficultyMarkers", difficultyMarkers);

			// The load screen: its fade shows it from the first frame, while its state tagged LoadLevel loads the chosen level.
			GameObject loadScreen = Make.Panel("Load Screen", overlay.transform);
			Animator loadAnimator = loadScreen.GetComponent<Animator>();
			loadAnimator.Declare("FadeIn", "LoadLevel", "LoadLevel", behaviour: new LoadScreen(),
				clip: () => Make.Shown(loadScreen.GetComponent<CanvasGroup>(), true));

			// Game types: the originals, their bonus modes (label, icon, star slider) and the
			// treadmill (label, achievement slider).
			Button[] typeButtons = new Button[9];
			// Both arrays are sized for the nine game types. typeSliders stays null at 0-3, the
			// originals, which get no slider.
			Slider[] typeSliders = new Slider[9];
			for (int i = 0; i < GameTypes.Length; i++)
			{
				// A copy per pass: the click lambdas would otherwise share the loop variable and
				// all read 9 when clicked. The same holds for difficulty, row and stat below.
				int type = i;
				// "PathfinderPlus" gives "pathfinderPlus", used both as the button's label key and
				// as the difficulty menu's title.
				string key = Key(GameTypes[i]);
				Button button = Label(Make.Button(GameTypes[i], gameTypeMenu.transform, () => buttons.SetGameType(type)), key);
				// Types 0-7 lead on to the difficulty menu. The treadmill has no difficulties and
				// goes straight to the load screen.
				if (i < 8)
				{
					button.onClick.AddListener(() =>
					{
						mainMenu.SetTitle(key);
						mainMenu.UnlockDifficulties(type);
						Trigger(gameTypeMenu, "FadeOut");
						Trigger(difficultyMenu, "FadeIn");
					});
				}
				else
				{
					button.onClick.AddListener(() =>
					{
						// 0 is the same value the Easy button passes.
						buttons.SetPlayFieldSize(0);
						loadAnimator.SetTrigger("FadeIn");
					});
					button.GetComponentInChildren<TextMeshProUGUI>().color = new Color(1f, 1f, 1f, 0.5f);
				}
				// The bonus modes and the treadmill start disabled. Their buttons and sliders are
				// handed to MainMenu in the Set chain below.
				if (i >= 4)
				{
					// Only the bonus modes get an icon. The treadmill gets just its slider, with a
					// maximum of 5 against their 12.
					if (i < 8)
						Make.Ui(GameTypes[i] + " Icon", button.transform, typeof(Image));
					typeSliders[i] = Slider(GameTypes[i] + " Slider", button.transform, i < 8 ? 12f : 5f);
					button.interactable = false;
				}
				typeButtons[i] = button;
			}
			Back("Game Type Back", gameTypeMenu, menu, "FadeOut", "FadeIn").onClick.AddListener(mainMenu.UpdateMainMenu);

			// Difficulties: label, progress slider and "score / needed" text, and the gold star
			// slider that narrows the button column.
			LocalizedText difficultyTitle = Title("Difficulty Title", difficultyMenu.transform, "pathfinder");
			GameObject column = Make.Ui("Difficulty Buttons", difficultyMenu.transform);
			Slider goldStars = Slider("Gold Stars Slider", difficultyMenu.transform, 12f);
			Button[] difficultyButtons = new Button[4];
			Slider[] difficultySliders = new Slider[4];
			TextMeshProUGUI[] difficultyTexts = new TextMeshProUGUI[4], scoreTexts = new TextMeshProUGUI[4];
			for (int i = 0; i < 4; i++)
			{
				int difficulty = i;
				difficultyButtons[i] = Make.Button(Difficulties[i], column.transform, () =>
				{
					buttons.SetPlayFieldSize(difficulty);
					loadAnimator.SetTrigger("FadeIn");
				});
				Label(difficultyButtons[i], Key(Difficulties[i]));
				difficultyTexts[i] = difficultyButtons[i].GetComponentInChildren<TextMeshProUGUI>();
				difficultySliders[i] = Slider(Difficulties[i] + " Slider", difficultyButtons[i].transform, 1f);
				// Easy gets no score text, so scoreTexts[0] stays null and is never handed to
				// MainMenu.
				if (i > 0)
					scoreTexts[i] = Make.Text(Difficulties[i] + " Score", difficultyButtons[i].transform);
			}
			Back("Difficulty Back", difficultyMenu, gameTypeMenu, "FadeOut", "FadeIn");

			// The button and slider indices follow GameTypes. 4-7 are the bonus modes in the order
			// pathfinder, doublesided, tower, pursuit, and 8 is the treadmill.
			mainMenu.Set("difficultyTitle", difficultyTitle)
				.Set("difficultyEasyButton", difficultyButtons[0]).Set("difficultyMediumButton", difficultyButtons[1])
				.Set("difficultyHardButton", difficultyButtons[2]).Set("difficultyInsaneButton", difficultyButtons[3])
				.Set("difficultyEasySlider", difficultySliders[0]).Set("difficultyMediumSlider", difficultySliders[1])
				.Set("difficultyHardSlider", difficultySliders[2]).Set("difficultyInsaneSlider", difficultySliders[3])
				.Set("goldStarsSlider", goldStars)
				.Set("difficultyButtonRectTrans", column.GetComponent<RectTransform>())
				.Set("difficultyEasyText", difficultyTexts[0]).Set("difficultyMediumText", difficultyTexts[1])
				.Set("difficultyHardText", difficultyTexts[2]).Set("difficultyInsaneText", difficultyTexts[3])
				.Set("difficultyMediumScoreText", scoreTexts[1]).Set("difficultyHardScoreText", scoreTexts[2])
				.Set("difficultyInsaneScoreText", scoreTexts[3])
				.Set("treadmillButton", typeButtons[8]).Set("pathfinderBonusButton", typeButtons[4])
				.Set("doublesidedBonusButton", typeButtons[5]).Set("towerBonusButton", typeButtons[6])
				.Set("pursuitBonusButton", typeButtons[7])
				.Set("treadmillSlider", typeSliders[8]).Set("pathfinderBonusSlider", typeSliders[4])
				.Set("doublesidedBonusSlider", typeSliders[5]).Set("towerBonusSlider", typeSliders[6])
				.Set("pursuitBonusSlider", typeSliders[7])
				.Set("unlockMarkers", markers);

			// BuildAchievements must run first, because BuildStatistics wires its Achievements
			// button and achievementsMenuAnimator to the AchievementsMenu it returns.
			BuildStatistics(statistics, BuildAchievements(achievements, statistics), backgroundImage);
			BuildCustomization(customization, backgroundImage);
			BuildOptions(options, backgroundImage, new[] { main, overlay });

			// Help: a text per game type with its inline sprites, and its tutorial video.
			GameObject helpScroll = Make.Ui("Help Scroll", help.transform, typeof(ScrollRect), typeof(ScrollFPSHandler));
			// Eight passes only: the treadmill gets no help text and no video.
			for (int i = 0; i < 8; i++)
			{
				TextMeshProUGUI text = Make.Text(GameTypes[i] + " Help", helpScroll.transform);
				// The key is built without Key, so the capital stays: "help" + "Tower" is
				// "helpTower".
				text.gameObject.AddComponent<LocalizedText>().Set("key", "help" + GameTypes[i]);
				text.gameObject.AddComponent<LocalInlineTextColor>();
				helpTexts[i] = text.gameObject.AddComponent<InlineSprites>();
				Button video = Label(Make.Button(GameTypes[i] + " Video", helpScroll.transform, null), "video");
				video.gameObject.AddComponent<ScrollViewButton>();
				// Data.GetURL takes the game type index, 0-7 here.
				video.onClick.AddListener(video.gameObject.AddComponent<LinkButton>().Set("link", Data.GetURL(i)).OpenLink);
			}
			// With no previous panel this back button only closes Help; the added listener then
			// hides the captured background.
			Back("Help Back", help, null, "Close", null).onClick.AddListener(backgroundImage.Hide);

			// The Play Games opt-in popup, shown by the game manager.
			GameObject gpgs = Make.Panel("GPGS Popup", overlay.transform);
			gpgsPopupScript popup = gpgs.AddComponent<gpgsPopupScript>();
			Make.Text("GPGS Popup Text", gpgs.transform).gameObject.AddComponent<LocalizedText>().Set("key", "gpgsPopupText");
			Label(Make.Button("Sign In", gpgs.transform, () => popup.EnableGPGS(true)), "signIn");
			Label(Make.Button("No Thanks", gpgs.transform, () => popup.EnableGPGS(false)), "noThanks");

			GameObject bar = Make.Ui("Loading Bar", loadScreen.transform, typeof(Slider));
			// The bar starts inactive. LoadingBar receives both its object and its Slider.
			bar.SetActive(false);
			loadScreen.AddComponent<LoadingBar>().Set("sliderObject", bar).Set("loadingSlider", bar.GetComponent<Slider>());
		}

		private static void BuildStatistics(GameObject statistics, AchievementsMenu achievements, BackgroundImage backgroundImage)
		{
			StatisticsMenu menu = statistics.AddComponent<StatisticsMenu>();
			Transform t = statistics.transform;
			List<Button> gpgsButtons = new List<Button>();
			TextMeshProUGUI highscoreLabel = Title("Highscore Title", t, "highscore").GetComponent<TextMeshProUGUI>();
			Animator highscoreSwitch = Switch("Highscore Switch", t, menu);
			// These arrays are indexed [row][difficulty], with rows lettered by Row, so
			// highscores[2].textArray[3] is "Highscore C Insane".
			TextArray[] highscores = new TextArray[4], gamesPlayed = new TextArray[4];
			GameObjectArray[] stars = new GameObjectArray[4];
			for (int i = 0; i < 4; i++)
			{
				int row = i;
				highscores[i] = new TextArray { textArray = new TextMeshProUGUI[4] };
				stars[i] = new GameObjectArray { gameObjectArray = new GameObject[4] };
				for (int j = 0; j < 4; j++)
				{
					highscores[i].textArray[j] = Make.Text("Highscore " + Row(i) + " " + Difficulties[j], t, "0");
					stars[i].gameObjectArray[j] = Make.Ui("Stars " + Row(i) + " " + Difficulties[j], t);
					for (int k = 0; k < 3; k++)
						Make.Ui("Star " + (k + 1), stars[i].gameObjectArray[j].transform, typeof(Image), typeof(LocalColor)).GetComponent<LocalColor>().Set("useParticleColor", true);
				}
				// The row number 0-3 is the leaderboard index. The treadmill's is 8, its GameTypes
				// index.
				gpgsButtons.Add(Make.Button("Highscore Leaderboard " + Row(i), t, () => menu.ShowSpecificHighscoreLeaderboard(row)));
			}
			TextMeshProUGUI treadmill = Make.Text("Treadmill Highscore", t, "0");
			gpgsButtons.Add(Make.Button("Treadmill Leaderboard", t, () => menu.ShowSpecificHighscoreLeaderboard(8)));
			TextMeshProUGUI[] overall = new TextMeshProUGUI[5];
			for (int i = 0; i < 5; i++)
			{
				int stat = i;
				Title("Overall " + overallStats[i] + " Title", t, "overall" + overallStats[i]);
				overall[i] = Make.Text("Overall " + overallStats[i], t, "0");
				gpgsButtons.Add(Make.Button(overallStats[i] + " Leaderboard", t, () => menu.ShowSpecificOverallStatsLeaderboard(stat)));
			}
			TextMeshProUGUI gamesPlayedLabel = Title("Games Played Title", t, "gamesPlayed").GetComponent<TextMeshProUGUI>();
			Animator gamesPlayedSwitch = Switch("Games Played Switch", t, menu);
			for (int i = 0; i < 4; i++)
			{
				gamesPlayed[i] = new TextArray { textArray = new TextMeshProUGUI[4] };
				for (int j = 0; j < 4; j++)
					gamesPlayed[i].textArray[j] = Make.Text("Games Played " + Row(i) + " " + Difficulties[j], t, "0");
			}
			// The list ends with eleven buttons: four row leaderboards, the treadmill's, the five
			// overall stats and this one. The Achievements button is not among them.
			gpgsButtons.Add(Label(Make.Button("Leaderboards", t, menu.ShowLeaderboards), "leaderboards"));
			Button achievementsButton = Label(Make.Button("Achievements", t, menu.ShowAchievements), "achievements");
			achievementsButton.onClick.AddListener(achievements.UpdateAchievements);
			Back("Statistics Back", statistics, null, "Close", null).onClick.AddListener(backgroundImage.Hide);

			// overall[0] to overall[4] follow overallStats: Score, Stars, Time, Holes, Games.
			menu.Set("hsNormalBonusButtonAnimator", highscoreSwitch)
				.Set("gpNormalBonusButtonAnimator", gamesPlayedSwitch)
				.Set("highscoreLabel", highscoreLabel)
				.Set("highscoreTextArray", highscores)
				.Set("treadmillHighscore", treadmill)
				.Set("starsContainerArray", stars)
				.Set("overallScoreTxt", overall[0]).Set("overallStarsTxt", overall[1]).Set("overallTimeTxt", overall[2])
				.Set("overallHolesTxt", overall[3]).Set("overallGamesTxt", overall[4])
				.Set("gamesPlayedLabel", gamesPlayedLabel)
				.Set("gamesPlayedTextArray", gamesPlayed)
				.Set("gpgsButtons", gpgsButtons.ToArray())
				.Set("achievementsMenuAnimator", achievements.GetComponent<Animator>());
		}

		/// <summary>The normal/bonus switch of a statistics page: its animator shows the page chosen.</summary>
		private static Animator Switch(string name, Transform parent, StatisticsMenu menu)
		{
			Button button = Make.Button(name, parent, () =>
			{
				menu.ChangeNormalBonusStats();
				menu.UpdateStats();
			});
			Animator animator = button.gameObject.AddComponent<Animator>();
			animator.Declare("ShowNormal", "Normal");
			animator.Declare("ShowBonus", "Bonus");
			return animator;
		}

		private static AchievementsMenu BuildAchievements(GameObject achievements, GameObject statistics)
		{
			AchievementsMenu menu = achievements.AddComponent<AchievementsMenu>();
			GameObject scroll = Make.Ui("Achievements Scroll", achievements.transform, typeof(ScrollRect), typeof(ScrollFPSHandler));
			// Sprites 0-33 are named "Achievement 1" to "Achievement 34", like the images. The
			// extra sprite at index 34 is "Achievement Locked", so this array is one longer than
			// the other two.
			Sprite[] sprites = new Sprite[35];
			Image[] images = new Image[34], progress = new Image[34];
			for (int i = 0; i < 35; i++)
				sprites[i] = new Sprite { name = i < 34 ? "Achievement " + (i + 1) : "Achievement Locked" };
			for (int i = 0; i < 34; i++)
			{
				images[i] = Make.Ui("Achievement " + (i + 1), scroll.transform, typeof(Image)).GetComponent<Image>();
				progress[i] = Make.Ui("Achievement " + (i + 1) + " Progress", images[i].transform, typeof(Image), typeof(LocalColor)).GetComponent<Image>();
				progress[i].GetComponent<LocalColor>().Set("useParticleColor", true);
			}
			menu.Set("achievementSprites", sprites).Set("achievementImgs", images).Set("progressImgs", progress);
			Back("Achievements Back", achievements, statistics, "Close", "OpenLeft");
			return menu;
		}

		private static void BuildCustomization(GameObject customization, BackgroundImage backgroundImage)
		{
			CustomizationMenu menu = customization.AddComponent<CustomizationMenu>();
			Transform t = customization.transform;
			GameObject caroussel = Make.Ui("Caroussel", t, typeof(Animator), typeof(EffectsFPSHandler));
			Animator carousselAnimator = caroussel.GetComponent<Animator>();
			EffectsFPSHandler effects = caroussel.GetComponent<EffectsFPSHandler>();
			// Each rotation clip starts the effects and ends them 0.3 s later through
			// Engine.After.
			foreach (string rotation in new[] { "RotateRight", "RotateLeft" })
				carousselAnimator.Declare(rotation, rotation, clip: () =>
				{
					effects.EffectStart();
					Engine.After(0.3f, effects.EffectFinish);
				});
			LocalizedText text0 = Title("Caroussel Text 0", caroussel.transform, "marbleColorA");
			LocalizedText text1 = Title("Caroussel Text 1", caroussel.transform, "marbleColorB");
			Button right = Make.Button("Caroussel Right", t, () => menu.RotateCaroussel(true));
			Button left = Make.Button("Caroussel Left", t, () => menu.RotateCaroussel(false));

			// The palette: three rows of nine hues and one background-only shade (9, 19, 29),
			// shown only on the background slot.
			GameObject colorField = Make.Ui("Color Field", t);
			GameObject[] backgroundButtons = new GameObject[3];
			// Thirty buttons in three rows of ten. For example, i = 19 is "Color B10", the
			// background shade of row B.
			for (int i = 0; i < 30; i++)
			{
				Button color = Make.Button("Color " + Row(i / 10) + (i % 10 + 1), colorField.transform, menu.SetColor);
				color.GetComponent<Image>().color = Palette(i);
				// The column 9 button of each row is kept in backgroundButtons and starts
				// inactive.
				if (i % 10 == 9)
				{
					backgroundButtons[i / 10] = color.gameObject;
					color.gameObject.SetActive(false);
				}
			}
			GameObject ballMeshPanel = Make.Ui("Ball Mesh Panel", t);
			for (int i = 0; i < Assets.BallMeshes.Length; i++)
				Make.Button("Ball Mesh " + Row(i), ballMeshPanel.transform, menu.SetBallMesh).gameObject.AddComponent<BallMeshSelectionLocalColor>();
			foreach (string name in new[] { "reset", "randomize" })
			{
				// The object is named in capitals, while the lowercase word serves as both the
				// label key and the SetDelegate argument. Pressing calls TakeTime(true) and
				// releasing calls TakeTime(false).
				EventTrigger press = Label(Make.Button(name == "reset" ? "Reset" : "Randomize", t, null), name).gameObject.AddComponent<EventTrigger>();
				press.pointerDown.AddListener(() =>
				{
					menu.SetDelegate(name);
					menu.TakeTime(true);
				});
				press.pointerUp.AddListener(() => menu.TakeTime(false));
			}
			Back("Customization Back", customization, null, "Close", null).onClick.AddListener(() =>
			{
				menu.CloseCustomizationMenu();
				backgroundImage.Hide();
			});

			menu.Set("ballMeshPanel", ballMeshPanel)
				.Set("carousselAnimator", carousselAnimator)
				.Set("carousselRight", right).Set("carousselLeft", left)
				.Set("carousselText0", text0).Set("carousselText1", text1)
				.Set("colorField", colorField)
				.Set("backgroundColorBtns", backgroundButtons);
		}

		private static void BuildOptions(GameObject options, BackgroundImage backgroundImage, GameObject[] canvases)
		{
			OptionsMenu menu = options.AddComponent<OptionsMenu>();
			GameObject scroll = Make.Ui("Options Scroll", options.transform, typeof(ScrollRect), typeof(ScrollFPSHandler));
			Transform t = scroll.transform;

			Title("Language Title", t, "language");
			GameObject language = Make.Ui("Language", t, typeof(Dropdown), typeof(DropDownSizer));
			Dropdown dropdown = language.GetComponent<Dropdown>();
			// Same order as the startup screen's languages: English, German, French, Spanish.
			dropdown.options.AddRange(new[] { "English", "Deutsch", "Français", "Español" });
			// The chosen index is dropped here; the menu holds the dropdown itself as
			// languageDropdown.
			dropdown.onValueChanged.AddListener(value => menu.LanguageChanged());
			GameObject template = Make.Ui("Language Template", language.transform);
			RectTransform templateRect = template.GetComponent<RectTransform>();
			templateRect.sizeDelta = new Vector2(0f, 800f);
			templateRect.anchoredPosition = new Vector2(0f, -400f);
			template.SetActive(false);
			language.GetComponent<DropDownSizer>().Set("templateRect", templateRect);

			Make.OptionSliders(t, (name, key) => Title(name + " Title", t, key));

			// GetComponentInParent reaches the overlay canvas's AudioSource, which Canvas adds;
			// the options panel is built without one.
			Interact interact = options.AddComponent<Interact>().Set("buttonClick", options.GetComponentInParent<AudioSource>());
			Label(Make.Button("Rate", t, interact.RateApp), "rateApp").gameObject.AddComponent<ScrollViewButton>();
			Label(Make.Button("Developer", t, interact.VisitDorvera), "developer").gameObject.AddComponent<ScrollViewButton>();
			Make.Text("Version Number", t).gameObject.AddComponent<VersionNumber>();
			Back("Options Back", options, null, "Close", null).onClick.AddListener(backgroundImage.Hide);

			menu.Set("textContainingCanvases", canvases).Set("languageDropdown", dropdown);
		}

		// ------------------------------------------------------------ parts

		/// <summary>A canvas: its group is blocked for 0.2 s after each tap on a button; it plays the click sound.</summary>
		private static GameObject Canvas(string name)
		{
			GameObject canvas = Make.Ui(name, null, typeof(CanvasGroup), typeof(TimedTouchInputDisabler), typeof(AudioSource));
			canvas.AddComponent<LocalAudio>().Set("audioClip", new AudioClip { name = "Button Click" });
			return canvas;
		}

		/// <summary>
		/// A menu panel that `open` makes visible and clickable and `close` hides. Both clips tell
		/// the frame-rate handler when they start and end; with `capture`, the end of the opening
		/// fade also lets the background capture go on.
		/// </summary>
		private static GameObject Panel(string name, Transform parent, string open, string close, bool visible = false, bool capture = false)
		{
			GameObject panel = Make.Ui(name, parent, typeof(Animator), typeof(CanvasGroup), typeof(AnimationFPSHandler));
			CanvasGroup group = panel.GetComponent<CanvasGroup>();
			Make.Shown(group, visible);
			// This listener is added before the fades are declared. Fade looks it up once, when it
			// builds the clip, so adding it later would leave the opening clip holding null.
			if (capture)
				panel.AddComponent<AnimationFinishedListener>();
			// Only the opening clip gets capture, so closing never calls FadeInFinished.
			Fade(panel, open, true, capture);
			Fade(panel, close, false);
			return panel;
		}

		/// <summary>A panel's clip of 0.25 s, with its animation events at the start and the end.</summary>
		private static void Fade(GameObject panel, string trigger, bool opening, bool capture = false)
		{
			// This is null for panels built without capture; the clip touches it only when capture
			// is true.
			AnimationFinishedListener listener = panel.GetComponent<AnimationFinishedListener>();
			Make.Fade(panel.GetComponent<Animator>(), trigger, opening ? "Opened" : "Closed", 0.25f, () =>
			{
				Make.Shown(panel.GetComponent<CanvasGroup>(), opening);
				if (capture)
					listener.FadeInFinished();
			});
		}

		private static void Trigger(GameObject panel, string trigger) => panel.GetComponent<Animator>().SetTrigger(trigger);

		/// <summary>A main menu button that opens an overlay panel over the captured background.</summary>
		private static Button Open(string name, GameObject menu, GameObject panel, BackgroundImage background, LocalAudio click)
		{
			return Label(Make.Button(name, menu.transform, () =>
			{
				click.PlayAudio();
				Trigger(panel, "Open");
				background.Show();
			}), Key(name));
		}

		/// <summary>A back button: closes its panel and opens the one before, if any.</summary>
		private static Button Back(string name, GameObject panel, GameObject previous, string close, string open)
		{
			return Label(Make.Button(name, panel.transform, () =>
			{
				Trigger(panel, close);
				if (previous != null)
					Trigger(previous, open);
			}), "back");
		}

		/// <summary>Gives a button its localized label, named after it.</summary>
		private static Button Label(Button button, string key)
		{
			Make.Localized(button.name + " Text", button.transform, button.name, key);
			return button;
		}

		/// <summary>A localized heading in the theme's text colour.</summary>
		private static LocalizedText Title(string name, Transform parent, string key)
		{
			LocalizedText title = Make.Localized(name, parent, "", key);
			title.gameObject.AddComponent<LocalColor>();
			return title;
		}

		private static Slider Slider(string name, Transform parent, float max, bool wholeNumbers = false)
		{
			Slider slider = Make.Ui(name, parent, typeof(Slider)).GetComponent<Slider>();
			slider.maxValue = max;
			slider.wholeNumbers = wholeNumbers;
			return slider;
		}

		/// <summary>A name as a localization key: "Music Volume" -> "musicVolume", "DoubleSided" -> "doubleSided".</summary>
		private static string Key(string name)
		{
			// A name that is empty or all spaces leaves no first character and throws.
			string key = name.Replace(" ", "");
			return char.ToLowerInvariant(key[0]) + key.Substring(1);
		}

		/// <summary>Rows and columns of a grid are lettered, so no name a player taps ends in a number.</summary>
		private static char Row(int i) => (char)('A' + i);

		private static Color Alpha(GameObject go, float alpha)
		{
			Color color = go.GetComponent<Image>().color;
			color.a = alpha;
			return color;
		}

		/// <summary>Palette entry i: rows of bright, pale and deep hues; the tenth of each row is a dark background shade.</summary>
		public static Color Palette(int i)
		{
			int row = i / 10, column = i % 10;
			// Column 9 is the background shade: row 0 gives (0.05, 0.05, 0.1) and row 2 gives
			// (0.15, 0.15, 0.3).
			if (column == 9)
				return new Color(0.05f * (row + 1), 0.05f * (row + 1), 0.1f * (row + 1));
			// Over columns 0-8, h runs from 0 to 5.33 in steps of 2/3, so no hue repeats. Column 0
			// is red (1, 0, 0), column 3 (h 2) is green (0, 1, 0) and column 6 (h 4) is blue (0,
			// 0, 1).
			float h = column / 9f * 6f, x = 1f - Math.Abs(h % 2f - 1f);
			float[] rgb = h < 1 ? new[] { 1f, x, 0f } : h < 2 ? new[] { x, 1f, 0f } : h < 3 ? new[] { 0f, 1f, x }
				: h < 4 ? new[] { 0f, x, 1f } : h < 5 ? new[] { x, 0f, 1f } : new[] { 1f, 0f, x };
			// Row 1 lifts every channel toward white, so red becomes (1, 0.6, 0.6). Row 2 darkens
			// it, so red becomes (0.55, 0, 0).
			float low = row == 1 ? 0.6f : 0f, scale = row == 2 ? 0.55f : 1f;
			return new Color((low + (1f - low) * rgb[0]) * scale, (low + (1f - low) * rgb[1]) * scale, (low + (1f - low) * rgb[2]) * scale);
		}
	}
}
