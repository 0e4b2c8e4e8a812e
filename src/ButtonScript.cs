/*
 * Button handlers that forward menu and pause actions to the game's manager singletons, keep the
 * screen awake during play and pick the scene to load from the chosen game type.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ButtonScript : MonoBehaviour
{
	private int sceneIndex = 1;

	// Use this for initialization
	void Start ()
	{
	}

	public void LoadLevel ()
	{
		SceneManager.LoadSceneAsync (sceneIndex, LoadSceneMode.Single);
	}

	public void PauseGame ()
	{
		LevelManager.INSTANCE.PauseGame (true);
		// Pausing returns screen sleep to the system setting; resume and restart keep the screen
		// on.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	public void ResumeGame ()
	{
		LevelManager.INSTANCE.PauseGame (false);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void RestartGame ()
	{
		LevelManager.INSTANCE.RestartGame ();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void StartNewGame ()
	{
		LevelManager.INSTANCE.StartNewGame ();
	}

	public void BackToMenu ()
	{
		LevelManager.INSTANCE.PauseGame (false);
		LoadLevel ();
	}

	public void SetGameType (int i)
	{
		GameManager.INSTANCE.Gametype = (GameManager.EnumGameType)i;
		// Scenes follow the game type enum offset by two, so type 0 loads scene 2; until this is
		// called, sceneIndex stays 1.
		sceneIndex = i + 2;		
	}

	public void SetPlayFieldSize (int i)
	{
		GameManager.INSTANCE.Difficulty = (GameManager.EnumDifficulty)i;
		AudioManager.instance.SilentTransition ();
	}

	public void Quit ()
	{
		Application.Quit ();
	}
		
}
