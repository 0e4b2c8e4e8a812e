/*
 * Drives startup through the Run helpers. Each test starts with fresh PlayerPrefs, optionally
 * seeded, then advances time with typed waits, taps panels and reads animator triggers,
 * CanvasGroup interactability, localization state and printed text. The timings are part of what
 * is checked: the splash triggers Show, and the language panel becomes tappable half a second
 * later. The imprint tests register an empty scene 1 and invoke StartupManager's private Imprint
 * method by reflection, so Accept and Decline can be tested on their own.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StartupTests
	{
		/// <summary>
		/// Find returns null for a missing panel, so this throws instead of returning false.
		/// </summary>
		private static bool Clickable(string panel) => Run.Find<CanvasGroup>(panel).interactable;

		[Fact]
		public void FirstStartShowsSplashThenLanguageChoice()
		{
			Run.Start();
			Run.Type("wait 2");
			Assert.Contains("Show", Run.Find<Animator>("Splash Screen").Triggers);
			Assert.False(Clickable("Language Selection"));
			Run.Type("wait 0.5");
			Assert.True(Clickable("Language Selection"));
			Assert.False(LocalizationManager.instance.IsReady);
		}

		[Fact]
		public void LaterStartLoadsSavedLanguageAndSplashCanBeSkipped()
		{
			Run.Start(before: () =>
			{
				PlayerPrefs.SetString("firstStartup", "false");
				PlayerPrefs.SetInt("selectedLanguage", 2);
			});
			// At 0.1 seconds the splash refuses taps and prints so. By 0.25 seconds the same tap
			// prints nothing and fires FadeOut.
			Assert.Contains("is not interactable", Run.Type("wait 0.1", "tap Splash"));
			Assert.Equal(2, LocalizationManager.instance.SelectedLanguage);
			Assert.Equal("", Run.Type("wait 0.15", "tap Splash"));
			Assert.Contains("FadeOut", Run.Find<Animator>("Splash Screen").Triggers);
			Run.Type("wait 0.6");
			Assert.False(Clickable("Language Selection"));
			// The saved language's text is shown without the language panel ever becoming
			// clickable.
			Assert.Contains("authentique", Run.Type("show"));
		}

		[Fact]
		public void ChosenLanguageIsSavedAndUsed()
		{
			Run.Start();
			Run.Type("wait 2.5", "tap German", "wait 0.5");
			Assert.Equal(1, LocalizationManager.instance.SelectedLanguage);
			// Restart keeps the same persistent data folder, so the saved language index survives.
			Run.Restart();
			Assert.Equal(1, PlayerPrefs.GetInt("selectedLanguage", 0));
			Assert.Contains("Non-Genuine Text: Diese Kopie", Run.Type("wait 2.5", "tap German", "wait 0.5", "show"));
		}

		[Fact]
		public void NonGenuineCopyStopsAtThePopupAndOffersTheStore()
		{
			Run.Start();
			string shown = Run.Type("wait 2.5", "tap Spanish", "wait 0.5", "show");
			Assert.Contains("Non-Genuine Text: Esta copia del juego no es original", shown);
			Assert.Contains("Download Text: Descargar", shown);
			// Download only opens the store page for this application's identifier. No scene
			// loads, even five seconds later.
			Assert.Contains("OpenURL market://details?id=" + Application.identifier, Run.Type("tap Download"));
			Run.Type("wait 5");
			Assert.Equal(0, SceneManager.LoadedScene);
			Assert.False(Clickable("Imprint Popup"));
		}

		private static void ImprintBehindTheCheck()
		{
			Run.Start();
			// The empty loader lets Accept load scene 1. Text 0 is loaded directly because no
			// language was tapped.
			SceneManager.Register(1, () => { });
			LocalizationManager.instance.LoadLocalizedText(0);
			StartupManager startup = Object.FindObjectOfType<StartupManager>();
			typeof(StartupManager).GetMethod("Imprint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(startup, null);
		}

		[Fact]
		public void ImprintShowsItsTextsAndAcceptLoadsTheMenu()
		{
			ImprintBehindTheCheck();
			Run.Type("wait 0.1");
			Assert.Equal("Accept", Run.Find<TextMeshProUGUI>("Accept Text").text);
			Assert.Equal("Decline", Run.Find<TextMeshProUGUI>("Decline Text").text);
			Assert.Equal("Imprint and terms", Run.Find<TextMeshProUGUI>("Imprint Title").text);
			// The body is empty at 0.1 seconds and filled by 0.6 seconds, with the colorTag
			// placeholder replaced.
			Assert.Equal("", Run.Find<TextMeshProUGUI>("Imprint Text").text);
			Run.Type("wait 0.5");
			string text = Run.Find<TextMeshProUGUI>("Imprint Text").text;
			Assert.StartsWith("<color=#ffed00>Publisher", text);
			Assert.DoesNotContain("<colorTag>", text);
			Run.Type("tap Accept", "wait 0.5");
			Assert.Equal(1, SceneManager.LoadedScene);
		}

		[Fact]
		public void DecliningTheImprintQuits()
		{
			ImprintBehindTheCheck();
			Run.Type("wait 0.6", "tap Decline", "wait 0.5");
			// Decline only requests a quit, and scene 0 stays loaded.
			Assert.True(Engine.QuitRequested);
			Assert.Equal(0, SceneManager.LoadedScene);
		}

		[Fact]
		public void VersionAndFrameRateAreShown()
		{
			Run.Start();
			string shown = Run.Type("wait 0.5", "show");
			Assert.Contains("Version Number: " + Application.version, shown);
			Assert.Contains("FPS: " + Application.targetFrameRate, shown);
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		public void BenchmarkSpawnsItsTexts(int spawnType)
		{
			Run.Start();
			Benchmark03 benchmark = new GameObject("Benchmark").AddComponent<Benchmark03>();
			benchmark.SpawnType = spawnType;
			benchmark.NumberOfNPC = 3;
			benchmark.TheFont = new Font();
			Run.Type("wait 0.1");
			// Spawn type 0 makes TextMeshPro objects showing @. Type 1 makes TextMesh objects
			// using the given font and its material. Either way there is one per NumberOfNPC.
			if (spawnType == 0)
				Assert.Equal(3, Engine.SceneObjects().Count(g => g.GetComponent<TextMeshPro>()?.text == "@"));
			else
				Assert.Equal(3, Engine.SceneObjects().Count(g => g.GetComponent<TextMesh>()?.font == benchmark.TheFont
					&& g.GetComponent<Renderer>().sharedMaterial == benchmark.TheFont.material));
		}
	}
}
