/*
 * Builds scene 0 in code. It first makes the managers that later scenes rely on, then a canvas
 * with the splash, the language buttons, the non-genuine popup, the imprint popup and the version
 * number. Buttons are wired straight to StartupManager methods through lambdas. Animator states
 * are declared with clips that change the UI when the state plays. The finished objects are handed
 * to StartupManager's serialized fields by name in one Set chain, so every string there has to
 * match a field name. Scenes.Register registers Build as scene 0, and Program starts the player at
 * that index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
	/// <summary>Scene 0: splash, language choice, genuine check, imprint, and the persistent managers.</summary>
	public static class StartupScene
	{
		public static void Build()
		{
			Managers();

			Transform canvas = Make.Ui("Startup Canvas", null).transform;
			Make.Object("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModuleCustom));
			StartupManager startup = Make.Object("Startup Manager", null).AddComponent<StartupManager>();

			GameObject splash = Make.Ui("Splash Screen", canvas, typeof(Animator), typeof(CanvasGroup));
			Animator splashAnimator = splash.GetComponent<Animator>();
			splashAnimator.Declare("Show", "Show");
			splashAnimator.Declare("FadeOut", "Hidden", clip: () => Make.Shown(splash.GetComponent<CanvasGroup>(), false));
			Button splashButton = Make.Button("Splash", splash.transform, startup.SkipSplashScreen);
			// The splash button starts non-interactable, so `tap Splash` reports that it is not
			// interactable until other code enables it.
			splashButton.interactable = false;

			GameObject language = Make.Panel("Language Selection", canvas);
			string[] languages = { "English", "German", "French", "Spanish" };
			for (int i = 0; i < languages.Length; i++)
			{
				// Each lambda needs its own copy of the index; capturing i directly would give
				// every button the value 4 once the loop ends.
				int index = i;
				// The label's object gets a Text suffix while the button keeps the bare language
				// name, so a tap names the button, as in `tap German`.
				Make.Text(languages[i] + " Text", Make.Button(languages[i], language.transform, () => startup.SelectLanguage(index)).transform, languages[i]);
			}

			GameObject nonGenuine = Make.Panel("Non-Genuine Popup", canvas);
			NonGenuineScript nonGenuineScript = nonGenuine.AddComponent<NonGenuineScript>();
			TextMeshProUGUI nonGenuineText = Make.Text("Non-Genuine Text", nonGenuine.transform);
			TextMeshProUGUI downloadText = Make.Text("Download Text", Make.Button("Download", nonGenuine.transform, nonGenuineScript.Download).transform);

			// The popup's FadeIn clip opens it until its top anchor reaches 1.
			GameObject imprint = Make.Panel("Imprint Popup", canvas);
			RectTransform imprintRect = imprint.GetComponent<RectTransform>();
			// With anchorMax at (1, 0) the top anchor sits on the bottom edge, so the popup has no
			// height until FadeIn runs.
			imprintRect.anchorMax = new Vector2(1f, 0f);
			CanvasGroup imprintGroup = imprint.GetComponent<CanvasGroup>();
			imprint.GetComponent<Animator>().Declare("FadeIn", "FadedIn", length: 0.5f, clip: () =>
			{
				Make.Shown(imprintGroup, true);
				imprintRect.anchorMax = new Vector2(1f, 1f);
			});
			TextMeshProUGUI imprintTitle = Make.Text("Imprint Title", imprint.transform);
			GameObject scroll = Make.Ui("Imprint Scroll", imprint.transform, typeof(ScrollRect));
			scroll.GetComponent<ScrollRect>().enabled = false;
			TextMeshProUGUI imprintText = Make.Text("Imprint Text", scroll.transform);
			TextMeshProUGUI acceptText = Make.Text("Accept Text", Make.Button("Accept", imprint.transform, () => startup.AcceptImprint(true)).transform);
			TextMeshProUGUI declineText = Make.Text("Decline Text", Make.Button("Decline", imprint.transform, () => startup.AcceptImprint(false)).transform);

			Make.Text("Version Number", canvas).gameObject.AddComponent<VersionNumber>();

			startup.Set("splashScreenAnim", splashAnimator)
				.Set("splashScreenBtn", splashButton)
				.Set("languageSelection", language)
				.Set("nonGenuinePopupAnimator", nonGenuine.GetComponent<Animator>())
				.Set("nonGenuineText", nonGenuineText)
				.Set("nonGenuineButton", downloadText)
				.Set("imprintPopupAnimator", imprint.GetComponent<Animator>())
				.Set("imprintTitle", imprintTitle)
				.Set("imprintText", imprintText)
				.Set("acceptText", acceptText)
				.Set("declineText", declineText);
		}

		/// <summary>The managers that live in scene 0 and are kept across scenes.</summary>
		private static void Managers()
		{
			// AudioManager and GameManager keep their first instance across scenes and destroy
			// later copies in Awake, so building scene 0 again leaves the first ones in place.
			Make.Object("Localization Manager", null).AddComponent<LocalizationManager>();
			Make.Object("FPS Manager", null).AddComponent<FPSManager>();
			GameObject audio = Make.Object("Audio Manager", null);
			// These Set names match AudioManager's serialized fields; the clips carry only a name.
			audio.AddComponent<AudioManager>()
				.Set("musicSource", Make.Object("Music", audio.transform).AddComponent<AudioSource>())
				.Set("sfxSource", Make.Object("Effects", audio.transform).AddComponent<AudioSource>())
				.Set("menuMusic", new AudioClip { name = "Menu Music" })
				.Set("gameMusic", new AudioClip { name = "Game Music" })
				.Set("gameSounds", new AudioClip { name = "Game Sounds" });
			GameObject meter = Make.Ui("FPS Meter", null, typeof(FPSMeter));
			Make.Ui("FPS", meter.transform).AddComponent<Text>();
			Make.Ui("Debug Text", null, typeof(Text), typeof(DebugText));

			// The achievement toast lives under the game manager, so it is kept with it.
			GameObject gameManager = Make.Object("Game Manager", null);
			GameObject toast = Make.Ui("Toast", gameManager.transform, typeof(Animator));
			Animator toastAnimator = toast.GetComponent<Animator>();
			toastAnimator.Declare("ShowSimple", "ShowSimple");
			toastAnimator.Declare("ShowDetailed", "ShowDetailed");
			ToastScript toastScript = toast.AddComponent<ToastScript>()
				.Set("animator", toastAnimator)
				.Set("stTitle", Make.Text("Toast Title", toast.transform))
				.Set("dtTitle", Make.Text("Toast Detailed Title", toast.transform))
				.Set("dtText", Make.Text("Toast Detailed Text", toast.transform));
			// GameManager's Awake takes element 0 of BallMeshes as the ball mesh, so the array
			// must not be empty; these materials are the ones ChangeColor recolours by slot.
			gameManager.AddComponent<GameManager>()
				.Set("toast", toastScript)
				.Set("marbleA", Assets.MarbleA)
				.Set("marbleB", Assets.MarbleB)
				.Set("marbleFadeA", Assets.MarbleFadeA)
				.Set("marbleFadeB", Assets.MarbleFadeB)
				.Set("wallA", Assets.WallA)
				.Set("wallB", Assets.WallB)
				.Set("hole", Assets.Hole)
				.Set("accent", Assets.Accent)
				.Set("background", Assets.Background)
				.Set("ballMeshes", Assets.BallMeshes);
		}
	}
}
