using UnityEngine.SceneManagement;

namespace GameHost
{
	/// <summary>The build settings: scene 0 is the startup screen, 1 the main menu.</summary>
	public static class Scenes
	{
		public static void Register()
		{
			SceneManager.Register(0, StartupScene.Build);
			SceneManager.Register(1, MenuScene.Build);
		}
	}
}
