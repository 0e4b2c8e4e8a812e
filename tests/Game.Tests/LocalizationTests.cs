/*
 * Checks the four localization JSON files against each other, against the keys the game reads, and
 * against what the screens show. Table parses one file into a key-to-text dictionary, and Field
 * reads private fields by reflection. Shown compares every LocalizedText in the current scene with
 * its key's entry, ignoring rich-text tags. The theory walks from the language choice through the
 * menus into a level for each language. The other tests switch language in the options, or scan
 * the source files and all scenes for used keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GameHost;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

using static Game.Tests.Run;

namespace Game.Tests
{
	public class LocalizationTests
	{
		/// <summary>
		/// The position is the language index used by LoadLocalizedText and "set Language": 1 is
		/// German, 2 French, 3 Spanish.
		/// </summary>
		private static readonly string[] languages = { "English", "German", "French", "Spanish" };

		// ToDictionary throws on a key twice, as LocalizationManager does.
		private static Dictionary<string, string> Table(int language) =>
			JsonUtility.FromJson<LocalizationData>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "localization_" + languages[language] + ".json")))
				.items.ToDictionary(i => i.key, i => i.value);

		/// <summary>
		/// A missing or renamed field makes GetField return null, so the test fails with a
		/// NullReferenceException rather than an assertion message.
		/// </summary>
		private static T Field<T>(object target, string name) =>
			(T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

		private static IEnumerable<LocalizedText> Texts() => Engine.SceneObjects().SelectMany(g => g.GetComponents<LocalizedText>());
		/// <summary>
		/// Removes anything between angle brackets, so "&lt;b&gt;Play&lt;/b&gt;" becomes "Play".
		/// </summary>
		private static string Plain(string s) => Regex.Replace(s, "<[^>]*>", "");
		/// <summary>
		/// Collects only bare opening tags such as &lt;b&gt;; "&lt;/b&gt;" and "&lt;color=#fff&gt;"
		/// do not match \w+. The tags are sorted, so "&lt;i&gt;a&lt;/i&gt; &lt;b&gt;b&lt;/b&gt;"
		/// gives "&lt;b&gt; &lt;i&gt;" whatever their order.
		/// </summary>
		private static string Tags(string s) => string.Join(" ", Regex.Matches(s, "<\\w+>").Select(m => m.Value).OrderBy(t => t));
		/// <summary>
		/// CallerFilePath supplies this file's path; two levels up from its folder,
		/// tests/Game.Tests, is the root that holds src.
		/// </summary>
		private static string Src([CallerFilePath] string file = "") => Path.Combine(Path.GetDirectoryName(file), "..", "..", "src");

		/// <summary>Every localized text in the scene shows its key's text in that language (tags aside), none empty.</summary>
		private static void Shown(int language)
		{
			Dictionary<string, string> table = Table(language);
			foreach (LocalizedText text in Texts())
			{
				string key = Field<string>(text, "key"), shown = Plain(text.GetComponent<TextMeshProUGUI>().text);
				Assert.True(table.ContainsKey(key) && shown != "" && shown == Plain(table[key]), text.name + " (" + key + ") shows: " + shown);
			}
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		public void LanguageChosenAtTheStartShowsEveryScreenInIt(int language)
		{
			Dictionary<string, string> table = Table(language);
			Run.Start();
			// Run.Type returns what the run printed, and an empty string means every tap went
			// through.
			Assert.Equal("", Run.Type("wait 2.5", "tap " + languages[language], "wait 0.5"));
			Assert.Equal(table["nonGenuineText"], Text("Non-Genuine Text"));
			Assert.Equal(table["download"], Text("Download Text"));

			// Behind the check: the imprint, the menu it opens and a game.
			typeof(StartupManager).GetMethod("Imprint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(UnityEngine.Object.FindObjectOfType<StartupManager>(), null);
			Run.Type("wait 0.6");
			foreach (var (name, key) in new[] { ("Imprint Title", "imprintTitle"), ("Accept Text", "accept"), ("Decline Text", "decline"), ("Imprint Text", "imprintText") })
				Assert.Equal(Plain(table[key]), Plain(Text(name)));
			Assert.Equal("", Run.Type("tap Accept", "wait 1"));
			Assert.Equal(1, SceneManager.LoadedScene);
			Shown(language);
			Assert.Equal("", Run.Type("tap Statistics", "wait 0.3", "tap Highscore Switch", "wait 0.3"));
			Assert.Equal(table["highscoreBonus"], Text("Highscore Title"));
			Shown(language);
			Assert.Equal("", Run.Type("tap Statistics Back", "wait 0.3", "tap Customization", "wait 0.3"));
			// Nine right taps step through the carousel slots, and each slot's texts are checked.
			for (int slot = 0; slot < 9; slot++)
			{
				Assert.Equal("", Run.Type("tap Caroussel Right", "wait 0.4"));
				Shown(language);
			}
			Assert.Equal("", Run.Type("tap Customization Back", "wait 0.3", "tap Play", "wait 0.3", "tap Tower", "wait 0.3"));
			Assert.Equal(table["tower"], Text("Difficulty Title"));
			Assert.Equal("", Run.Type("tap Difficulty Back", "wait 0.3", "tap Pathfinder", "wait 0.3", "tap Easy", "wait 3"));
			Assert.Equal(2, SceneManager.LoadedScene);
			Shown(language);
			LevelManager.INSTANCE.CalibrationTextAndAudio(true);
			Assert.Equal(table["calibrating"], Text("Score"));
			LevelManager.INSTANCE.CalibrationTextAndAudio(false);
			LevelManager.INSTANCE.FinishGame();
			Run.Type("wait 4");
			// The label is built from two entries joined by one space.
			Assert.Equal(table["last"] + " " + table["highscore"], Text("Last Highscore Label"));
			Shown(language);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void LanguageChangedInTheOptionsShowsEveryTextInIt()
		{
			Run.Start();
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			Assert.Equal("", Run.Type("wait 0.5", "tap Options", "wait 0.3"));
			// The languages come out of order, so each switch starts from a different language;
			// the last one, 2, is the one the level must show.
			foreach (int language in new[] { 1, 3, 0, 2 })
			{
				Assert.Equal("", Run.Type("set Language " + language, "wait 0.1"));
				Shown(language);
			}
			Assert.Equal("", Run.Type("tap Options Back", "wait 0.3", "tap Play", "wait 0.3", "tap Pathfinder", "wait 0.3", "tap Easy", "wait 3"));
			Assert.Equal(2, SceneManager.LoadedScene);
			Shown(2);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void LanguageBeyondTheOptionsLeavesOneThatTheNextStartUses()
		{
			Run.Start();
			LocalizationManager.instance.LoadLocalizedText(0);
			SceneManager.LoadNow(1);
			// Index 7 lies beyond the options, yet the screens show language 3, and the next
			// start's check text is Spanish too.
			Assert.Equal("", Run.Type("wait 0.5", "tap Options", "wait 0.3", "set Language 7", "wait 0.1"));
			Shown(3);
			Run.Restart();
			Assert.Contains("Non-Genuine Text: Esta copia", Run.Type("wait 3", "show"));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void FilesHoldTheSameKeysAndEveryKeyTheGameReads()
		{
			HashSet<string> used = new HashSet<string>();
			List<string> achievements = new List<string>();
			foreach (string file in Directory.GetFiles(Src(), "*.cs"))
			{
				string code = File.ReadAllText(file);
				// Captures literal keys passed to GetLocalizedValue or assigned as Key = "…",
				// skipping those followed by " +", whose full key is built at runtime.
				used.UnionWith(Regex.Matches(code, "(?:GetLocalizedValue\\(|Key = )\"(\\w+)\"(?! \\+)").Select(m => m.Groups[1].Value));
				achievements.AddRange(Regex.Matches(code, "(?:Unlock|Increment)Achievement\\(\"([^\"]+)\"").Select(m => m.Groups[1].Value));
			}
			Run.Start();
			LocalizationManager.instance.LoadLocalizedText(0);
			string[] ids = Field<string[]>(GameManager.INSTANCE, "achievementIds");
			// Each achievement id maps to the key "achievement" plus its index in achievementIds;
			// an unknown id gives "achievement-1", which the English check then rejects.
			used.UnionWith(achievements.Select(id => "achievement" + Array.IndexOf(ids, id)));
			for (int scene = 0; scene <= 10; scene++)
			{
				// Scene 0 is already loaded by Run.Start.
				if (scene > 0)
					SceneManager.LoadNow(scene);
				if (scene == 1)
				{
					// The carousel's slot names and the difficulty titles the game type buttons set.
					Run.Type("wait 0.5");
					used.UnionWith(Field<string[]>(UnityEngine.Object.FindObjectOfType<CustomizationMenu>(), "carousselTextKeys"));
					LocalizedText title = Run.Find<LocalizedText>("Difficulty Title");
					// Clicking each of the first eight game type buttons sets the difficulty
					// title's key, which is collected after each click.
					foreach (string type in MenuScene.GameTypes.Take(8))
					{
						Run.Find<Button>(type).onClick.Invoke();
						used.Add(Field<string>(title, "key"));
					}
				}
				used.UnionWith(Texts().Select(t => Field<string>(t, "key")));
			}

			Dictionary<string, string> english = Table(0);
			Assert.Empty(used.Where(k => !english.ContainsKey(k)));
			for (int language = 0; language < 4; language++)
			{
				Dictionary<string, string> table = Table(language);
				// All four files must hold exactly the English key set, and no value may be empty
				// or differ from the English bare opening tags.
				Assert.Equal(english.Keys.OrderBy(k => k), table.Keys.OrderBy(k => k));
				Assert.DoesNotContain(table, item => item.Value == "" || Tags(item.Value) != Tags(english[item.Key]));
			}
		}
	}
}
