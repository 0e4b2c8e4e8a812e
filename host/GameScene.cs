using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
	/// <summary>
	/// Scenes 2 to 10: the game scene, one per game type (build index - 2). The objects all types share
	/// are built here; each type's generator, its level objects and prefabs are in GameScene.TYPE.cs.
	/// </summary>
	public static partial class GameScene
	{
		// Serialized LevelManager fields a type's builder fills in; applied once LevelManager exists.
		private static readonly Dictionary<string, object> managerFields = new Dictionary<string, object>();

		public static void Build(GameManager.EnumGameType type)
		{
			managerFields.Clear();
			MonoBehaviour chaser = null;

			// The generator comes first: it sizes the level in Start, before LevelManager builds it.
			// Each type's builder gives LevelManager its generator fields (levelPathfinder ...
			// levelTreadmill, bonusLvlA/B, catwalkLevel, bonusLevelHeight) and finishParticle.
			switch (type)
			{
				case GameManager.EnumGameType.Pathfinder:
				case GameManager.EnumGameType.PathfinderPlus:
					Pathfinder();
					break;
				case GameManager.EnumGameType.DoubleSided:
					DoubleSided();
					break;
				case GameManager.EnumGameType.DoubleSidedPlus:
					DoubleSidedPlus();
					break;
				case GameManager.EnumGameType.Tower:
					Tower();
					break;
				case GameManager.EnumGameType.TowerPlus:
					TowerPlus();
					break;
				case GameManager.EnumGameType.Pursuit:
				case GameManager.EnumGameType.PursuitPlus:
					chaser = Pursuit(type == GameManager.EnumGameType.PursuitPlus);
					break;
				case GameManager.EnumGameType.Treadmill:
					Treadmill();
					break;
			}

			LevelManager levelManager = Make.Object("Level Manager", null).AddComponent<LevelManager>();
			foreach (KeyValuePair<string, object> field in managerFields)
				levelManager.Set(field.Key, field.Value);
			Shared(levelManager, type);
			// The pursuit levels chase the ball, which the shared objects hold.
			chaser?.Set("ballTransform", GameObject.Find("Ball").transform);
		}

		private static void Shared(LevelManager levelManager, GameManager.EnumGameType type)
		{
			PlayerController playerController = Make.Object("Player Controller", null).AddComponent<PlayerController>();
			AdManager adManager = Make.Object("Ad Manager", null).AddComponent<AdManager>();

			// PathfinderPlus rolls copies of the ball prefab; every other type has the ball in the scene.
			GameObject ballObject = Ball(type != GameManager.EnumGameType.PathfinderPlus);
			Ball ball = null;
			if (type == GameManager.EnumGameType.PathfinderPlus)
				levelManager.Set("ballPrefab", Engine.MakePrefab(ballObject));
			else
				ball = ballObject.GetComponent<Ball>();
			// On the upright board the ball starts in front of face A, on the bottom wall.
			if (type == GameManager.EnumGameType.DoubleSidedPlus)
				ballObject.transform.position = new Vector3(0, -0.15f, -0.35f);

			ElevatorManager elevatorManager = Make.Object("Elevator Manager", null).AddComponent<ElevatorManager>();
			GameObject locator = Particle("Elevator Location PFX", null);
			Particle("Locator", locator.transform);
			elevatorManager.Set("ball", ball).Set("elevatorPrefab", Elevator())
				.Set("elevatorLocationPFXPrefab", Engine.MakePrefab(locator).GetComponent<ParticleSystem>());

			GameObject cameraYFixTrigger = Make.Object("CameraYFixTrigger", null, typeof(BoxCollider));
			cameraYFixTrigger.GetComponent<BoxCollider>().isTrigger = true;

			// The camera rig: the controller moves the rig, the side animator turns it over for the
			// double-sided types, the camera sits behind and above it and zooms out for several balls.
			Transform canvas = Make.Ui("Game Canvas", null).transform;
			Animator fadePanel = Make.Ui("Fade Panel", canvas, typeof(Image), typeof(Animator)).GetComponent<Animator>();
			fadePanel.Declare("FadeInOut", "FadeInOut");
			GameObject rig = Make.Object("Camera Rig", null, typeof(Animator));
			rig.transform.position = new Vector3(6, 0, 2);
			GameObject sides = Make.Object("Camera Sides", rig.transform, typeof(Animator));
			// The upright board is seen straight on. Side B is seen from the other side of the
			// board: the flat board's camera turns about z (the board's rotation 2), the upright
			// board's about y.
			bool upright = type == GameManager.EnumGameType.DoubleSidedPlus;
			Quaternion sideA = upright ? Quaternion.identity : Quaternion.Euler(55, 0, 0);
			Quaternion sideB = Quaternion.Euler(0, upright ? 180 : 0, upright ? 0 : 180) * sideA;
			sides.transform.localRotation = sideA;
			Animator sidesAnimator = sides.GetComponent<Animator>();
			sidesAnimator.Declare("AtoB", "SideB", clip: () => sides.transform.localRotation = sideB);
			sidesAnimator.Declare("BtoA", "SideA", clip: () => sides.transform.localRotation = sideA);
			// Turning the upright board's gravity turns the rig a quarter about z, so that screen
			// down is the new down.
			Animator rigAnimator = rig.GetComponent<Animator>();
			rigAnimator.Declare("RotateCW", "Rotated", clip: () => rig.transform.rotation = Quaternion.Euler(0, 0, 90) * rig.transform.rotation);
			rigAnimator.Declare("RotateCCW", "Rotated", clip: () => rig.transform.rotation = Quaternion.Euler(0, 0, -90) * rig.transform.rotation);
			rigAnimator.Declare("Exit", "Idle", clip: () => rig.transform.rotation = Quaternion.identity);
			GameObject cameraObject = Make.Object("Main Camera", sides.transform, typeof(Camera));
			cameraObject.transform.localPosition = new Vector3(0, 0, -9.5f);
			cameraObject.AddComponent<CaptureImage>().Set("inGame", true);
			CameraController cameraController = rig.AddComponent<CameraController>();
			cameraController.Set("ball", ball?.transform)
				.Set("fadePanelAnimator", fadePanel)
				.Set("camDoubleSidedAnimator", sides.GetComponent<Animator>())
				.Set("camRigAnimator", rig.GetComponent<Animator>())
				.Set("cameraGameObject", cameraObject)
				.Set("myCamera", cameraObject.GetComponent<Camera>());

			// The rotate arrows of the upright double-sided board.
			Animator rotateCW = Make.Object("Rotate Arrow CW", null, typeof(Animator)).GetComponent<Animator>();
			Animator rotateCCW = Make.Object("Rotate Arrow CCW", null, typeof(Animator)).GetComponent<Animator>();

			Make.Object("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModuleCustom));
			ButtonScript buttons = Make.Object("Buttons", null).AddComponent<ButtonScript>();

			// The screenshot the in-game camera takes shows behind the menus.
			GameObject background = Make.Ui("Background Image", canvas, typeof(Image), typeof(CanvasGroup));
			background.GetComponent<CanvasGroup>().alpha = 0f;
			BackgroundImage backgroundImage = background.AddComponent<BackgroundImage>();

			// HUD: score, its +n / -n / xn popups, pause and checkpoint.
			GameObject hud = Make.Panel("HUD", canvas, true);
			Animator hudAnimator = hud.GetComponent<Animator>();
			hudAnimator.Enter("FadedIn");
			TextMeshProUGUI scoreHUD = Make.Text("Score", hud.transform, "0");
			scoreHUD.fontSize = 40;
			TextMeshProUGUI scoreAddition = Make.Text("Score Addition", hud.transform);
			scoreAddition.gameObject.AddComponent<Animator>();
			TextMeshProUGUI scoreSubtraction = Make.Text("Score Subtraction", hud.transform);
			scoreSubtraction.gameObject.AddComponent<Animator>();
			Button pause = Make.Button("Pause", hud.transform, null);
			if (type == GameManager.EnumGameType.DoubleSidedPlus)
			{
				Make.Button("Rotate CW", hud.transform, () => levelManager.RotateView(true));
				Make.Button("Rotate CCW", hud.transform, () => levelManager.RotateView(false));
			}
			CheckpointButton(hud.transform);

			// A fade over the level before the menus; at its end the screenshot is read and the menu
			// made clickable (animation events).
			GameObject menuFade = Make.Panel("Menu Fade", canvas);
			menuFade.AddComponent<AnimationFPSHandler>().Set("inGame", true);
			Animator menuFadeAnimator = menuFade.GetComponent<Animator>();
			AnimationFinishedListener fadeListener = menuFade.AddComponent<AnimationFinishedListener>();
			MakeMenuVisible makeMenuVisible = menuFade.AddComponent<MakeMenuVisible>();
			Make.Fade(menuFadeAnimator, "FadeIn", "FadedIn", 0.3f, () =>
			{
				Make.Shown(menuFade.GetComponent<CanvasGroup>(), true);
				fadeListener.FadeInFinished();
				makeMenuVisible.MakeVisible();
			});
			Make.Fade(menuFadeAnimator, "FadeOut", "FadedOut", 0f, () => Make.Shown(menuFade.GetComponent<CanvasGroup>(), false));

			GameObject pauseMenu = Menu("Pause Menu", canvas, "Paused", "paused");
			GameObject finishMenu = Menu("Finish Menu", canvas, "Finished", "finished");
			Animator finishAnimator = finishMenu.GetComponent<Animator>();
			finishAnimator.Declare("NewHighscore", "NewHighscore");
			Animator stars = Make.Ui("Finish Stars", finishMenu.transform, typeof(Animator)).GetComponent<Animator>();
			stars.Enter("Idle");
			// Stars once shown stay shown, out of Idle, until the next finish clears them.
			Make.Fade(finishAnimator, "FadeOut", "FadedOut", 0f, () =>
			{
				Make.Shown(finishMenu.GetComponent<CanvasGroup>(), false);
				if (stars.GetInteger("Stars") > 0)
					stars.Enter("Stars");
			});
			Make.Localized("Finish Score Label", finishMenu.transform, "Score", "score");
			TextMeshProUGUI scoreFinish = Make.Text("Finish Score", finishMenu.transform);
			TextMeshProUGUI highscoreLabel = Make.Text("Last Highscore Label", finishMenu.transform, "Highscore");
			TextMeshProUGUI highscoreFinish = Make.Text("Last Highscore", finishMenu.transform);
			Make.Localized("Finish Holes Label", finishMenu.transform, "Holes", "holes");
			TextMeshProUGUI holesFinish = Make.Text("Finish Holes", finishMenu.transform);
			Make.Localized("Finish Time Label", finishMenu.transform, "Time", "time");
			TextMeshProUGUI timeFinish = Make.Text("Finish Time", finishMenu.transform);

			// The fade to black before a new level: its state tagged NewGame builds the new level,
			// which fades back out.
			GameObject fadeToBlack = Make.Panel("Fade To Black", canvas);
			Animator fadeToBlackAnimator = fadeToBlack.GetComponent<Animator>();
			fadeToBlackAnimator.Declare("FadeIn", "NewGame", "NewGame", behaviour: new LoadScreen());

			Action hideMenus = () =>
			{
				backgroundImage.Hide();
				pauseMenu.GetComponent<Animator>().SetTrigger("FadeOut");
				finishAnimator.SetTrigger("FadeOut");
				menuFadeAnimator.SetTrigger("FadeOut");
			};
			pause.onClick.AddListener(() =>
			{
				buttons.PauseGame();
				hudAnimator.SetTrigger("FadeOut");
				backgroundImage.Show();
				menuFadeAnimator.SetTrigger("FadeIn");
			});
			MenuButton("Resume", pauseMenu, "resume", () =>
			{
				buttons.ResumeGame();
				hudAnimator.SetTrigger("FadeIn");
				hideMenus();
			});
			MenuButton("Restart", pauseMenu, "restart", () =>
			{
				buttons.RestartGame();
				hideMenus();
			});
			MenuButton("New Level", pauseMenu, "newLevel", () =>
			{
				buttons.StartNewGame();
				hideMenus();
			});
			MenuButton("Menu", pauseMenu, "menu", buttons.BackToMenu);
			Make.OptionSliders(pauseMenu.transform, (name, key) => Make.Localized(name + " Label", pauseMenu.transform, name, key));

			MenuButton("Replay", finishMenu, "replay", () =>
			{
				buttons.RestartGame();
				hideMenus();
			});
			MenuButton("Next Level", finishMenu, "nextLevel", () =>
			{
				fadeToBlackAnimator.SetTrigger("FadeIn");
				hideMenus();
			});
			MenuButton("To Menu", finishMenu, "menu", levelManager.ShowInterstitialAd);
			Button scoreIncrease = MenuButton("Score Increase", finishMenu, "scoreIncrease", null);
			scoreIncrease.onClick.AddListener(scoreIncrease.gameObject.AddComponent<ScoreIncreaseButton>().ButtonClick);

			backgroundImage.Set("inGame", true).Set("captureCamera", cameraObject.GetComponent<Camera>()).Set("fadeToBlack", fadeToBlackAnimator);

			levelManager.Set("cameraController", cameraController)
				.Set("playerController", playerController)
				.Set("elevatorManager", elevatorManager)
				.Set("cameraYFixTrigger", cameraYFixTrigger)
				.Set("adManager", adManager)
				.Set("ball", ball)
				.Set("scoreTextFinish", scoreFinish)
				.Set("lastHighscoreLabelFinish", highscoreLabel)
				.Set("lastHighscoreTextFinish", highscoreFinish)
				.Set("holesTextFinish", holesFinish)
				.Set("timeTextFinish", timeFinish)
				.Set("scoreTextHUD", scoreHUD)
				.Set("scoreAdditionTextHUD", scoreAddition)
				.Set("scoreSubtractionTextHUD", scoreSubtraction)
				.Set("scoreAdditionTextAnimator", scoreAddition.GetComponent<Animator>())
				.Set("scoreSubtractionTextAnimator", scoreSubtraction.GetComponent<Animator>())
				.Set("finishPanelAnimator", finishAnimator)
				.Set("finishStarsAnimator", stars)
				.Set("hudAnimator", hudAnimator)
				.Set("fadeToBlackAnimator", fadeToBlackAnimator)
				.Set("finishFadeToBlackAnimator", menuFadeAnimator)
				.Set("rotateArrowCWAnimator", rotateCW)
				.Set("rotateArrowCCWAnimator", rotateCCW)
				.Set("particlePickedUp", Engine.MakePrefab(Particle("Picked Up 100 PFX", null)))
				.Set("particlePickedUp2", Engine.MakePrefab(Particle("Picked Up 500 PFX", null)))
				.Set("particlePickedUp3", Engine.MakePrefab(Particle("Picked Up Multi PFX", null)))
				.Set("highscoreCameraPrefab", Engine.MakePrefab(Make.Object("Highscore Camera", null, typeof(Camera))));
		}

		/// <summary>The ball: mesh, the marble materials GameManager recolours, rigidbody, collider and sounds.</summary>
		private static GameObject Ball(bool followPFX)
		{
			GameObject go = Make.Object("Ball", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody), typeof(SphereCollider));
			go.tag = "Player";
			go.layer = 9;
			go.transform.position = new Vector3(0, 0.35f, 0);
			go.transform.localScale = Vector3.one * 0.5f;
			go.GetComponent<MeshRenderer>().materials = new[] { Assets.MarbleA, Assets.MarbleB };
			AudioSource[] sources = new AudioSource[6];
			for (int i = 0; i < sources.Length; i++)
				sources[i] = go.AddComponent<AudioSource>();
			sources[0].loop = true;
			Ball ball = go.AddComponent<Ball>();
			ball.Set("ballStartMaterials", new[] { Assets.MarbleA, Assets.MarbleB })
				.Set("ballStripeA", Assets.MarbleB)
				.Set("ballStripeB", Assets.MarbleA)
				.Set("ballFadeMaterials", new[] { Assets.MarbleFadeA, Assets.MarbleFadeB })
				.Set("finishGlow", Engine.MakePrefab(Particle("Finish Glow", null)).GetComponent<ParticleSystem>())
				.Set("checkpointParticlePrefab", Engine.MakePrefab(Particle("Checkpoint Particle", null)))
				.Set("audioSourceRolling", sources[0])
				.Set("audioSourceImpactGround", sources[1])
				.Set("audioSourceImpactWall", sources[2])
				.Set("audioSourceImpactBalls", sources[3])
				.Set("audioSourceHole", sources[4])
				.Set("audioSourceWind", sources[5])
				.Set("impactGround", new AudioClip { name = "Impact Ground" })
				.Set("impactWall", new AudioClip { name = "Impact Wall" })
				.Set("impactBalls", new AudioClip { name = "Impact Balls" })
				.Set("hole", new AudioClip { name = "Hole" })
				.Set("hole2", new AudioClip { name = "Hole 2" });
			// The trail under the ball is a scene object of its own, so the finish glow stays the
			// ball's only child.
			if (followPFX)
			{
				GameObject trail = Particle("Follow PFX", null);
				trail.AddComponent<FollowPFXController>();
				ball.Set("followPFX", trail).Set("useFollowPFX", true);
			}
			return go;
		}

		/// <summary>The elevator prefab: a solid platform collider, its trigger, a sound and the locator particles.</summary>
		private static GameObject Elevator()
		{
			GameObject go = Make.Object("Elevator", null, typeof(AudioSource), typeof(MeshRenderer));
			go.layer = 10;
			go.GetComponent<MeshRenderer>().material = Assets.Accent;
			BoxCollider platform = go.AddComponent<BoxCollider>();
			platform.center = new Vector3(0, -0.05f, 0);
			platform.size = new Vector3(1, 0.1f, 1);
			// The trigger takes the ball once it is on the platform; ElevatorController widens it
			// to 0.8 for the ride.
			BoxCollider trigger = go.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.center = new Vector3(0, 0.25f, 0);
			trigger.size = new Vector3(0.4f, 0.4f, 0.4f);
			go.AddComponent<ElevatorController>();
			Particle("Elevator PFX", go.transform);
			// The tower types: leaving the lift's area, the ball may take a checkpoint again.
			GameObject area = Make.Object("Checkpoint Button Trigger", go.transform, typeof(BoxCollider));
			area.tag = "CheckpointButtonTrigger";
			BoxCollider areaTrigger = area.GetComponent<BoxCollider>();
			areaTrigger.isTrigger = true;
			areaTrigger.center = new Vector3(0, 0.25f, 0);
			areaTrigger.size = new Vector3(1f, 0.5f, 1f);
			return Engine.MakePrefab(go);
		}

		private static void CheckpointButton(Transform hud)
		{
			Button button = Make.Button("Checkpoint", hud, null);
			GameObject slider = Make.Ui("Checkpoint Slider", button.transform);
			Slider fill = slider.AddComponent<Slider>();
			fill.maxValue = 100f;
			Image fillImage = Make.Ui("Checkpoint Fill", slider.transform).AddComponent<Image>();
			GameObject mask = Make.Ui("Checkpoint Mask", button.transform, typeof(Image));
			CheckpointButton checkpoint = button.gameObject.AddComponent<CheckpointButton>();
			checkpoint.Set("mask", mask).Set("slider", fill).Set("buttonImage", button.GetComponent<Image>()).Set("fillImage", fillImage);
			button.onClick.AddListener(checkpoint.ButtonClick);
		}

		/// <summary>
		/// A menu: hidden until MakeVisible makes it visible and clickable; the finish menu's FadeIn
		/// shows it before it takes taps. Its fades in and out tell the in-game frame-rate handler.
		/// </summary>
		private static GameObject Menu(string name, Transform canvas, string title, string key)
		{
			GameObject menu = Make.Panel(name, canvas);
			menu.AddComponent<AnimationFPSHandler>().Set("inGame", true);
			CanvasGroup group = menu.GetComponent<CanvasGroup>();
			Animator animator = menu.GetComponent<Animator>();
			Make.Fade(animator, "FadeIn", "FadedIn", 0.25f, () => group.alpha = 1f);
			Make.Fade(animator, "FadeOut", "FadedOut", 0f, () => Make.Shown(group, false));
			animator.Declare("MakeVisible", "Visible", length: 0.2f, clip: () => Make.Shown(group, true));
			Make.Localized(name + " Title", menu.transform, title, key);
			return menu;
		}

		private static Button MenuButton(string name, GameObject menu, string key, Action onClick)
		{
			Button button = Make.Button(name, menu.transform, onClick);
			Make.Localized(name + " Text", button.transform, name, key);
			return button;
		}

		/// <summary>A particle effect object (placeholder art).</summary>
		private static GameObject Particle(string name, Transform parent) => Make.Object(name, parent, typeof(ParticleSystem));
	}
}
