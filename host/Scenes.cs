using UnityEngine.SceneManagement;

namespace GameHost
{
	/// <summary>The build settings: scene 0 is the startup screen, 1 the main menu, 2 to 10 the game scene of game type index - 2.</summary>
	public static class Scenes
	{
		public static void Register()
		{
			SceneManager.Register(0, StartupScene.Build);
			SceneManager.Register(1, MenuScene.Build);
			for (int i = 2; i <= 10; i++)
			{
				GameManager.EnumGameType type = (GameManager.EnumGameType)(i - 2);
				SceneManager.Register(i, () => GameScene.Build(type));
			}
		}
	}
}
