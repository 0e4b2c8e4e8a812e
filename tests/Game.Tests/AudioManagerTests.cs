using GameHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class AudioManagerTests
	{
		private static AudioSource Source(string name) => Run.Find<AudioSource>(name);

		/// <summary>A volume slider as the options menus hold it, named after the key it saves.</summary>
		private static void Slider(string name, string flag)
		{
			GameObject go = Make.Ui(name, null);
			Slider slider = go.AddComponent<Slider>();
			slider.maxValue = 10f;
			Make.Text(name + " Text", go.transform);
			VolumeSlider volume = go.AddComponent<VolumeSlider>().Set(flag, true);
			slider.onValueChanged.AddListener(volume.VolumeChange);
		}

		[Fact]
		public void SliderChangesVolumeAtOnceAndAfterRestart()
		{
			Run.Start(before: () => PlayerPrefs.SetFloat("Effects Volume", 8f));
			Run.Type("wait 0.1");
			Assert.Equal(0.5f, Source("Music").volume);
			Assert.Equal(0.8f, Source("Effects").volume);

			Slider("Music Volume", "musicVolume");
			Slider("Effects Volume", "sfxVolume");
			Assert.Equal("", Run.Type("wait 0.1", "set Music Volume 2", "set Effects Volume 10"));
			Assert.Equal(0.2f, Source("Music").volume);
			Assert.Equal(1f, Source("Effects").volume);

			Run.Restart();
			Run.Type("wait 0.1");
			Assert.Equal(0.2f, Source("Music").volume);
			Assert.Equal(1f, Source("Effects").volume);
		}

		[Fact]
		public void MusicFollowsMenuLevelFinishAndBack()
		{
			Run.Start();
			Run.Type("wait 0.1");
			AudioSource music = Source("Music"), effects = Source("Effects");
			Assert.True(music.isPlaying);
			Assert.Equal("Menu Music", music.clip.name);

			AudioManager.instance.SilentTransition();
			Assert.False(music.isPlaying);
			AudioManager.instance.StartEndGame(true);
			Assert.Equal("Game Music", music.clip.name);
			Assert.True(music.isPlaying && effects.isPlaying);

			AudioManager.instance.PauseGame(true);
			Assert.True(music.isPaused && effects.isPaused);
			AudioManager.instance.PauseGame(false);
			Assert.True(music.isPlaying && effects.isPlaying);

			AudioManager.instance.StartEndGame(false);
			Assert.Equal("Menu Music", music.clip.name);
			Assert.True(music.isPlaying);
			Assert.False(effects.isPlaying || effects.isPaused);
		}
	}
}
