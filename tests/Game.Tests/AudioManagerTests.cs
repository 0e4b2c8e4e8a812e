using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AudioManagerTests
	{
		private static AudioSource Source(string name) => Run.Find<AudioSource>(name);

		// The music's way from the menu into a level, to its finish and back is in PathfinderTests.
		[Fact]
		public void SliderChangesVolumeAtOnceAndAfterRestart()
		{
			Run.Start(before: () => PlayerPrefs.SetFloat("Effects Volume", 8f));
			Run.Type("wait 0.1");
			Assert.Equal(0.5f, Source("Music").volume);
			Assert.Equal(0.8f, Source("Effects").volume);

			// The sliders of a level's pause menu.
			LocalizationManager.instance.LoadLocalizedText(0);
			GameManager.INSTANCE.LoadScene(false, false);
			Assert.Equal("", Run.Type("wait 1.3", "tap Pause", "wait 0.6", "set Music Volume 2", "set Effects Volume 10"));
			Assert.Equal(0.2f, Source("Music").volume);
			Assert.Equal(1f, Source("Effects").volume);
			Assert.Equal("2", Run.Find<TMPro.TextMeshProUGUI>("Music Volume Value").text);

			Run.Restart();
			Run.Type("wait 0.1");
			Assert.Equal(0.2f, Source("Music").volume);
			Assert.Equal(1f, Source("Effects").volume);
		}
	}
}
