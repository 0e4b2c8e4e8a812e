using System.Linq;
using GameHost;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PlayerControllerTests
	{
		private static Rigidbody[] Balls() => Object.FindObjectsOfType<Ball>().Select(b => b.GetComponent<Rigidbody>()).ToArray();

		// What the velocity of the lowest ball (PathfinderPlus stacks its balls at the start) gains in
		// 0.1 s while the device is held tilted right and up from the level.
		private static Vector3 Push()
		{
			Rigidbody ball = Balls().OrderBy(b => b.position.y).First();
			Run.Type("tilt 0.2 -0.4", "wait 0.05");
			Vector3 before = ball.velocity;
			Run.Type("wait 0.1", "tilt 0 -0.5");
			return ball.velocity - before;
		}

		// The upside-down side, the turned board and the inversed controls of the double-sided types
		// are in DoubleSidedTests.
		[Theory]
		[InlineData(GameManager.EnumGameType.Pathfinder)]
		[InlineData(GameManager.EnumGameType.PathfinderPlus)]
		[InlineData(GameManager.EnumGameType.Tower)]
		[InlineData(GameManager.EnumGameType.TowerPlus)]
		public void HeldTiltIsLevelAndTiltRollsTheBallsItsWayFasterAtAHigherSensitivity(GameManager.EnumGameType type)
		{
			Run.Start();
			LocalizationManager.instance.LoadLocalizedText(0);
			GameManager.INSTANCE.Gametype = type;
			Player.Tilt(0f, -0.5f);
			GameManager.INSTANCE.LoadScene(false, false);
			Run.Type("wait 0.5");
			TextMeshProUGUI score = Run.Find<TextMeshProUGUI>("Score");
			Assert.Equal("Calibrating...", score.text);
			Run.Type("wait 1");
			Assert.Matches("^[0-9]+$", score.text);
			Assert.True((Physics.gravity - new Vector3(0f, -9.81f, 0f)).magnitude < 0.01f);
			Assert.All(Balls(), b => Assert.True(new Vector3(b.velocity.x, 0f, b.velocity.z).magnitude < 0.01f));

			Vector3 normal = Push();
			Assert.True(normal.x > 0.1f && Mathf.Abs(normal.x / normal.z - 2f) < 0.1f, normal.ToString());
			Assert.Equal("", Run.Type("tap Pause", "wait 0.6", "set Sensitivity 9", "tap Restart", "wait 1.5"));
			Assert.True(Push().x > 1.2f * normal.x);
			Assert.Empty(Engine.Errors);
		}
	}
}
