using UnityEngine.SceneManagement;

namespace GameHost
{
	/// <summary>The build settings: scene 0 is the startup screen.</summary>
	public static class Scenes
	{
		public static void Register()
		{
			SceneManager.Register(0, StartupScene.Build);
		}
	}
}
