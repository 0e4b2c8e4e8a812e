using GameHost;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PlayerControllerTests
	{
		private static TextMeshProUGUI score;

		/// <summary>
		/// A controller as a game scene holds it, beside the level's manager; only the manager's
		/// HUD texts, which the calibration shows, are set, and the manager is kept inactive.
		/// </summary>
		private static PlayerController Controller(float sensitivity = 5f)
		{
			Run.Start(before: () => PlayerPrefs.SetFloat("Sensitivity", sensitivity));
			LocalizationManager.instance.LoadLocalizedText(0);
			GameObject level = Make.Object("Level Manager", null);
			level.SetActive(false);
			score = Make.Text("Score", null, "0");
			LevelManager.INSTANCE = level.AddComponent<LevelManager>()
				.Set("scoreTextHUD", score)
				.Set("scoreAdditionTextHUD", Make.Text("Score Addition", null))
				.Set("scoreSubtractionTextHUD", Make.Text("Score Subtraction", null));
			return Make.Object("Player Controller", null).AddComponent<PlayerController>();
		}

		private static Vector3 Gravity(float x, float y)
		{
			Player.Tilt(x, y);
			Run.Type("wait 0.1");
			return Physics.gravity;
		}

		private static void Near(Vector3 expected, Vector3 actual) =>
			Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);

		[Fact]
		public void CalibrationTakesTheHeldTiltAsLevel()
		{
			PlayerController controller = Controller();
			Player.Tilt(0f, -0.5f);
			Run.Type("wait 0.5");
			Near(new Vector3(0f, -9.81f, 0f), Physics.gravity);
			Assert.Equal("Calibrating...", score.text);
			Assert.True(Run.Find<AudioSource>("Music").isPaused);

			Run.Type("wait 0.6");
			Assert.Equal("0", score.text);
			Assert.True(Run.Find<AudioSource>("Music").isPlaying);
			Near(new Vector3(0f, -9.81f, 0f), Gravity(0f, -0.5f));
			Near(new Vector3(0.2f * 14.715f, -9.81f, 0.5f * 14.715f), Gravity(0.2f, 0f));
		}

		[Fact]
		public void TiltPullsAcrossEveryRotationSideAndInversion()
		{
			PlayerController controller = Controller(0f);
			Run.Type("wait 1.1");
			// Rotations 0 to 3 turn down from -y to -x, +y and +x; the right tilt turns with it.
			Near(new Vector3(4.905f, -9.81f, 1.962f), Gravity(0.5f, 0.2f));
			controller.PlayfieldRotation = 1;
			Near(new Vector3(-9.81f, -4.905f, 1.962f), Gravity(0.5f, 0.2f));
			controller.PlayfieldRotation = 2;
			controller.PlayerOnSideA = false;
			Near(new Vector3(-4.905f, 9.81f, 1.962f), Gravity(0.5f, 0.2f));
			controller.PlayfieldRotation = 3;
			Near(new Vector3(9.81f, 4.905f, 1.962f), Gravity(0.5f, 0.2f));
			controller.ControlsInversed = true;
			Near(new Vector3(9.81f, -4.905f, -1.962f), Gravity(0.5f, 0.2f));

			controller.Sensitivity = 9f;
			Near(new Vector3(9.81f, -0.5f * 18.639f, -0.2f * 18.639f), Gravity(0.5f, 0.2f));
		}
	}
}
