using UnityEngine;

/// <summary>
/// Sits with the trigger of a Pursuit hole, which the level enables when the hole opens. While the
/// ball is inside, it is over an open hole: it is pulled in and its ground probe looks at the hole
/// layer.
/// </summary>
public class HoleColliderTrigger : MonoBehaviour
{
	private CapsuleCollider holeTrigger;
	private Ball ball;

	private void Awake()
	{
		holeTrigger = GetComponent<CapsuleCollider>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.tag.Equals("Player"))
		{
			ball = other.GetComponent<Ball>();
			ball.OverHole = true;
			ball.ChangeLayermask(true);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.tag.Equals("Player"))
		{
			LeaveHole();
		}
	}

	/// <summary>
	/// Closes the hole. A disabled trigger sends no exit, so a ball still inside is let go here.
	/// </summary>
	public void DisableTrigger()
	{
		holeTrigger.enabled = false;
		if (ball != null)
		{
			LeaveHole();
		}
	}

	private void LeaveHole()
	{
		ball.OverHole = false;
		ball.ChangeLayermask(false);
		ball = null;
	}
}
