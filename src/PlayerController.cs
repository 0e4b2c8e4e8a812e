using System.Collections;
using UnityEngine;

/// <summary>
/// Turns the device tilt into gravity. Gravity keeps its full pull along the playfield's down
/// axis, as Ball and LevelManager.RotateView use it; the tilt to the right of the screen pulls
/// along the axis a quarter turn from down (x when the playfield is not turned) and the tilt to
/// the top of the screen along z.
/// </summary>
public class PlayerController : MonoBehaviour {

	[SerializeField] float calibrationTime = 1f;

	// Down for playfield rotations 0 to 3.
	Vector3[] downDirections = { Vector3.down, Vector3.left, Vector3.up, Vector3.right };

	// Side B is told by the rotation (DoubleSided) or by the inversed controls (DoubleSidedPlus).
	bool playerOnSideA = true;
	public bool PlayerOnSideA {
		set {
			playerOnSideA = value;
		}
	}

	int playfieldRotation;
	public int PlayfieldRotation {
		set {
			playfieldRotation = value;
		}
	}

	// Side B of DoubleSidedPlus is seen from behind, so both tilt directions turn around.
	bool controlsInversed;
	public bool ControlsInversed {
		set {
			controlsInversed = value;
		}
	}

	float tiltForce;
	public float Sensitivity {
		set {
			// Sensitivity 0 gives the plain pull of the tilt, 9.81 per g; 5 gives 14.7 and 9
			// gives 18.6.
			tiltForce = 9.81f * (1f + value * 0.1f);
		}
	}

	bool calibrated;
	Vector3 neutralTilt;

	void Awake() {
		// The sensitivity slider sits on the pause options, so the saved value is used until it
		// sets one.
		Sensitivity = PlayerPrefs.GetFloat("Sensitivity", 5);
	}

	/// <summary>
	/// The tilt held at the end of the calibration counts as level. Until then gravity stays as
	/// the level set it.
	/// </summary>
	IEnumerator Start() {
		// Waits a frame so the calibration text replaces the score the level has just shown.
		yield return null;
		LevelManager.INSTANCE.CalibrationTextAndAudio(true);
		yield return new WaitForSecondsRealtime(calibrationTime);
		neutralTilt = Input.acceleration;
		calibrated = true;
		LevelManager.INSTANCE.CalibrationTextAndAudio(false);
	}

	void Update() {
		if(!calibrated) {
			return;
		}

		Vector3 tilt = (Input.acceleration - neutralTilt) * tiltForce;
		if(controlsInversed) {
			tilt = -tilt;
		}

		Vector3 down = downDirections[playfieldRotation];
		Vector3 right = new Vector3(-down.y, down.x, 0f);
		Physics.gravity = down * 9.81f + right * tilt.x + Vector3.forward * tilt.y;
	}
}
