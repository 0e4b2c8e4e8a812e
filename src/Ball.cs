/*
 * Runs a physics ball in a Unity level. Each FixedUpdate it raycasts along the current "down"
 * direction to decide whether the ball is grounded, swaps real gravity for a manual force while
 * airborne, keeps the ball inside the level square and blends rolling and wind audio from its
 * velocity. Trigger callbacks branch on the game type read from GameManager in Start and pass
 * hole, elevator, catwalk, bonus-level and pickup events to LevelManager. While grounded it
 * records fall positions and tiles, which ChangeCheckpoint or AdjustCheckpoint turn into
 * resetPosition, and ResetBall later moves the ball there.
 */
using System.Collections;
using UnityEngine;

public class Ball : MonoBehaviour {
	[Header("Materials")]
	[SerializeField] Material [] ballStartMaterials = new Material [2];
	/// <summary>
	/// The stripe materials are written into slot 1 of the renderer's material array, so the ball's
	/// renderer needs at least two materials.
	/// </summary>
	[SerializeField] Material ballStripeA;
	[SerializeField] Material ballStripeB;
	[SerializeField] Material [] ballFadeMaterials = new Material [2];

	[Space]
	[Header("PFX")]
	[SerializeField] ParticleSystem finishGlow;
	/// <summary>
	/// Moved every physics step to 0.23 below the ball's centre; it and its particle system are
	/// only touched when useFollowPFX is set.
	/// </summary>
	[SerializeField] GameObject followPFX;
	[SerializeField] bool useFollowPFX;
	/// <summary>
	/// Instantiated once by SetCheckpointParticle; later checkpoints move that same instance.
	/// </summary>
	[SerializeField] GameObject checkpointParticlePrefab;

	[Space]
	[Header("Audio")]
	[SerializeField] AudioSource audioSourceRolling;
	[SerializeField] AudioSource audioSourceImpactGround;
	[SerializeField] AudioSource audioSourceImpactWall;
	[SerializeField] AudioSource audioSourceImpactBalls;
	[SerializeField] AudioSource audioSourceHole;
	[SerializeField] AudioSource audioSourceWind;
	[SerializeField] AudioClip impactGround;
	[SerializeField] AudioClip impactWall;
	[SerializeField] AudioClip impactBalls;
	[SerializeField] AudioClip hole;
	[SerializeField] AudioClip hole2;

	Vector3 followPFXPosition;
	ParticleSystem followPFXParticle;

	[Space]
	[Header("Trampolin")]
	float trampolinForce = 8f;
	/// <summary>
	/// Base for sidewaysTrampolinForceMulti, which ChangeSensitivity lowers by 0.11 per sensitivity
	/// unit.
	/// </summary>
	[SerializeField] float baseSidewaysTrampolinForceMulti = 1.0f;

	private GameManager.EnumGameType gameType;

	Rigidbody rigidBody;
	Renderer myRenderer;
	/// <summary>
	/// Copy of the renderer's materials taken in Start. ChangeMaterial edits this array and assigns
	/// it back, because Renderer.materials hands out a copy.
	/// </summary>
	Material[] ballMaterials;

	/// <summary>
	/// True while the ground raycast hits. It gates the manual gravity, the audio blending and the
	/// writes made by TempDragCR.
	/// </summary>
	bool ballCanMove;
	/// <summary>
	/// Quarter turns 0 to 3 that select downDirection in CanBallMove; any other value leaves the
	/// previous direction in place.
	/// </summary>
	public int PlayfieldRotation {
		set {
			playfieldRotation = value;
		}
	}

	/// <summary>
	/// Drag that ReduceBallMovement(false) and TempDragCR restore. It starts as the Rigidbody's
	/// drag and is replaced whenever Sensitivity is set.
	/// </summary>
	float ballDrag;
	float ballAngularDrag;

	/// <summary>
	/// When true, FixedUpdate pins x and z to [clampMin, clampMax]. It is off in DoubleSidedPlus,
	/// TowerPlus and Treadmill, and while the ball is in bonus level B.
	/// </summary>
	bool clampBallMovement = true;
	/// <summary>
	/// True between entering and leaving an Elevator trigger.
	/// </summary>
	bool usingElevator;

	/// <summary>
	/// Spawn point captured in Start; manual resets return here.
	/// </summary>
	Vector3 startPosition;

	Vector3 clampPosition;
	/// <summary>
	/// Set to -0.2 and LevelSize-0.8, so a LevelSize of 10 gives the range [-0.2, 9.2]. The
	/// bonus-level triggers also use the range to test whether the ball is inside the main field.
	/// </summary>
	float clampMin;
	float clampMax;

	/// <summary>
	/// Set by GameFinished to stop the manual gravity in FixedUpdate; ResetBallCR clears it and
	/// undoes the finish effects.
	/// </summary>
	bool ballFinished;
	/// <summary>
	/// Read by other code; false after the finish and after a PathfinderPlus hole, true again after
	/// a reset.
	/// </summary>
	public bool KeepInFieldOfView {
		get {
			return keepInFieldOfView;
		}
	}

	public bool BallFinished {
		get {
			return ballFinished;
		}
	}

	SphereCollider sphereCollider;

	//Variables for fixing depth
	int layerMaskFloor = 1 << 10;
	/// <summary>
	/// The ground raycast tests the floor layer (bit 10) by default and the hole layer (bit 12)
	/// while ChangeLayermask(true) is in effect.
	/// </summary>
	int layerMaskHoles = 1 << 12;
	int activeLayermask;

	int playfieldRotation;
	Vector3 downDirection = Vector3.down;
	/// <summary>
	/// Ground-ray length. Start shortens rayLength to 0.37 for TowerPlus, and every reset sets it
	/// back to this 0.38, in TowerPlus too.
	/// </summary>
	float originalRayLength = 0.38f;
	float rayLength = 0.38f;

	/// <summary>
	/// Handle to the running reset, so a new ResetBall can stop it before starting another.
	/// </summary>
	Coroutine resetBallCR;

	//Variables for checkpoints and resets
	bool keepInFieldOfView = true;
	/// <summary>
	/// Scratch value for checkpoints taken from triggers before it is copied into resetPosition.
	/// </summary>
	Vector3 checkpointPosition = Vector3.zero;

	bool checkpointReached;
	public bool CheckpointReached {
		get {
			return checkpointReached;
		}
		set {
			checkpointReached = value;
		}
	}

	/// <summary>
	/// Mirrors the Rigidbody's collision mode, so the mode is only assigned when it changes.
	/// </summary>
	bool usingContinuousCollisionDetection;

	/// <summary>
	/// ResetBallCR turns collisions back on between the ball and this collider.
	/// </summary>
	BoxCollider playfieldCollider;

	/// <summary>
	/// Manual downward force while airborne over a hole; ChangeSensitivity sets it to 9.81 + 0.1 ×
	/// sensitivity.
	/// </summary>
	float holeForce = 9.81f;

	float sensitivity;
	/// <summary>
	/// Setting this recomputes drag, hole force and trampoline spread at once. It can run before
	/// Start, because ChangeSensitivity fetches the Rigidbody itself.
	/// </summary>
	public float Sensitivity {
		set {
			sensitivity = value;
			ChangeSensitivity();
		}
	}
	bool overHole;
	/// <summary>
	/// Ignored in DoubleSidedPlus, so holeForce never applies there.
	/// </summary>
	public bool OverHole {
		set {
			if(!gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
				overHole = value;
			}
		}
	}

	/// <summary>
	/// Stays 0 until Sensitivity is assigned, and until then Trampolin adds no sideways push.
	/// </summary>
	float sidewaysTrampolinForceMulti;

	/// <summary>
	/// Accumulates while grounded; the fall-position recording in CanBallMove starts once it passes
	/// 0.5 s.
	/// </summary>
	float groundContactTime;
	public float GroundContactTime {
		get {
			return groundContactTime;
		}
		set {
			groundContactTime = value;
		}
	}
	/// <summary>
	/// Set on every airborne step; the next collision uses it to play a single landing sound and
	/// then clears it.
	/// </summary>
	bool playGroundImpact;

	/// <summary>
	/// Flipped by AllowImpactSound. A hole trigger's enter and exit each schedule one flip, so a
	/// full pass returns it to its earlier value. ResetBallCR forces it back to true.
	/// </summary>
	bool allowImpactSound = true;
	/// <summary>
	/// Random pitch spread of ±7.5% for the impact and hole sounds.
	/// </summary>
	float pitchLow = 0.925f;
	float pitchHigh = 1.075f;

	/// <summary>
	/// Ball speed in the playfield plane; its x takes world x or world y depending on
	/// playfieldRotation.
	/// </summary>
	Vector2 horizontalMovementSpeed;
	bool useWindAudio;

	/// <summary>
	/// Ground point rounded to whole units and recorded while on the floor. An axis only updates
	/// after the ball has moved at least 1 unit from the stored value.
	/// </summary>
	Vector3 fallPosition = new Vector3(0, 0, 0);
	public Vector3 FallPosition {
		get {
			return fallPosition;
		}
	}
	/// <summary>
	/// The fallPosition held before its latest x or z update; ChangeCheckpoint(false, …) and the
	/// elevator overload of AdjustCheckpoint fall back to it.
	/// </summary>
	Vector3 fallPosition2 = new Vector3(0, 0, 0);
	Vector3 resetPosition;
	public Vector3 ResetPosition {
		get {
			return resetPosition;
		}
	}
	/// <summary>
	/// Tile under the ball, recorded when it is grounded but not on the floor; ChangeCheckpoint
	/// uses it for catwalk checkpoints.
	/// </summary>
	Transform lastTouchedTileTransform;
	bool checkpointOnRamp;
	public bool CheckpointOnRamp {
		get {
			return checkpointOnRamp;
		}
	}
	/// <summary>
	/// Latest ground raycast hit; SetCheckpointParticle reads its collider to tilt the marker on
	/// ramps.
	/// </summary>
	RaycastHit rayHit;
	GameObject checkpointParticle;

	/// <summary>
	/// Remember whether a Catwalk or Ascent trigger was entered from above while riding an
	/// elevator, or from below. The exit handlers use them to tell a normal exit from a fall.
	/// </summary>
	bool enteredCatwalkTriggerByElevatorFromTop;
	bool enteredCatwalkTriggerByElevatorFromBelow;

	Coroutine tempDragCR;

	bool treadmillFall;
	/// <summary>
	/// Treadmill fall timer in physics steps. The reset fires when airTime reaches 60, which is 1.2
	/// s at Unity's default 0.02 s fixed step.
	/// </summary>
	int airTimeBeforeReset = 60;
	int airTime = 0;

  // cached vars
	WaitForSeconds secondsDot1 = new WaitForSeconds(0.1f);
	WaitForSeconds secondsDot2 = new WaitForSeconds(0.2f);
	WaitForSeconds secondsDot5 = new WaitForSeconds(0.5f);
	WaitForSeconds seconds1 = new WaitForSeconds(1f);
	WaitForSeconds seconds1Dot3 = new WaitForSeconds(1.3f);

	bool onFloor = true;
	/// <summary>
	/// Setting this updates both flags. onFloorAlt chooses between recording fall positions and
	/// recording tiles, and the trigger handlers change it on their own.
	/// </summary>
	public bool OnTowerFloor {
		get {
			return onFloor;
		}
		set {
			onFloor = value;
			onFloorAlt = value;
		}
	}

	bool onFloorAlt = true;

	bool lastContactOnFloor = true;
	public bool LastContactOnFloor {
		get {
			return lastContactOnFloor;
		}
	}

	public float LastTouchedTileY {
		get {
			// Returns -1 when no tile has been recorded yet, for example right after a manual
			// reset.
			return (lastTouchedTileTransform != null) ? lastTouchedTileTransform.position.y : -1.0f;
		}
	}

	Collider passedHole;
	/// <summary>
	/// Hole collider the ball last dropped through, set by the Pathfinder and Pursuit exit
	/// handlers.
	/// </summary>
	public Collider PassedHole {
		get {
			return passedHole;
		}
	}

	void Start() {
		// Every other method branches on gameType, so Start must run before FixedUpdate or any
		// trigger callback.
		gameType = GameManager.INSTANCE.Gametype;

		// Wind audio only plays in these four game types.
		if(gameType.Equals(GameManager.EnumGameType.Tower) ||
			gameType.Equals(GameManager.EnumGameType.TowerPlus) ||
			gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus) ||
				gameType.Equals(GameManager.EnumGameType.Treadmill)) {
			useWindAudio = true;
		}

		GetComponent<MeshFilter>().mesh = GameManager.INSTANCE.BallMesh;

		// May already be set if Sensitivity was assigned before Start.
		if (rigidBody == null) {
			rigidBody = GetComponent<Rigidbody> ();
		}

		sphereCollider = GetComponent<SphereCollider>();
		myRenderer = GetComponent<Renderer>();
		ballMaterials = myRenderer.materials;

		startPosition = transform.position;

		resetPosition = startPosition;

		// Cached so that ReduceBallMovement(false) and TempDragCR can restore drag after damping,
		// until ChangeSensitivity replaces ballDrag.
		ballDrag = rigidBody.drag;
		ballAngularDrag = rigidBody.angularDrag;

		clampMin = -0.2f;
		clampMax = LevelManager.INSTANCE.LevelSize-0.8f;

		if(useFollowPFX) {
			followPFXParticle = followPFX.GetComponent<ParticleSystem>();
		}

		// These game types move the ball out of the level square, so clamping is off. TowerPlus
		// also starts off the floor and uses a slightly shorter ground ray.
		if(gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			clampBallMovement = false;
		} else if(gameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			clampBallMovement = false;
			rayLength = 0.37f;

			onFloor = false;
			onFloorAlt = false;
		} else if(gameType.Equals(GameManager.EnumGameType.Treadmill)) {
			clampBallMovement = false;
		}

		activeLayermask = layerMaskFloor;

		playfieldCollider = LevelManager.INSTANCE.PlayfieldCollider;
	}

	/// <summary>
	/// First refreshes the grounded state. While airborne, gravity is replaced by a force along
	/// downDirection, so "down" follows the playfield rotation. Then it clamps the position, moves
	/// the follow effect and blends the audio.
	/// </summary>
	void FixedUpdate() {
		CanBallMove();

		if(!ballFinished) {
			if(!ballCanMove) {
				rigidBody.useGravity = false;

				// Over a hole the pull is holeForce, which grows with sensitivity; elsewhere it is
				// standard gravity.
				if(overHole) {
					rigidBody.AddForce(downDirection * holeForce, ForceMode.Force);
				} else {
					rigidBody.AddForce(downDirection * 9.81f, ForceMode.Force);
				}

				playGroundImpact = true;
			}
		}

		//Clamp ball position to stay in the field
		if(clampBallMovement) {
			// Only x and z are clamped, and y passes through unchanged, so falling through holes
			// still works.
			clampPosition.x = Mathf.Clamp(rigidBody.position.x, clampMin, clampMax);
			clampPosition.y = rigidBody.position.y;
			clampPosition.z = Mathf.Clamp(rigidBody.position.z, clampMin, clampMax);
			transform.position = clampPosition;
		}

		if(useFollowPFX) {
			followPFXPosition.x = transform.position.x;
			followPFXPosition.y = transform.position.y-0.23f;
			followPFXPosition.z = transform.position.z;
			followPFX.transform.position = followPFXPosition;
		}

		if(ballCanMove) {
			// For rotations 1 and 3 the playfield's horizontal axis lies along world y, so
			// velocity.y stands in for x.
			horizontalMovementSpeed.x = (playfieldRotation == 0 || playfieldRotation == 2) ? rigidBody.velocity.x : rigidBody.velocity.y;
			horizontalMovementSpeed.y = rigidBody.velocity.z;

			// The volume target is 0.1 × speed², so a speed of 2 aims at 0.4. The pitch target is
			// 0.5 + 0.06 × speed, giving 0.62. The lerp factor 15 × deltaTime covers 30% of the
			// gap per step at 0.02 s.
			audioSourceRolling.volume = Mathf.Lerp(audioSourceRolling.volume, 0.1f * horizontalMovementSpeed.sqrMagnitude, 15f * Time.deltaTime);
			audioSourceRolling.pitch = Mathf.Lerp(audioSourceRolling.pitch, 0.5f + 0.06f * horizontalMovementSpeed.magnitude, 15f * Time.deltaTime);

			if(useWindAudio) {
				// Landing cuts the wind at once and resets it, so the next fall fades in from
				// silence.
				if(audioSourceWind.isPlaying) {
					audioSourceWind.Stop();
					audioSourceWind.volume = 0f;
					audioSourceWind.pitch = 0.5f;
				}
			}

			// Landing clears a pending Treadmill fall, so the air-time count starts again.
			if(treadmillFall) {
				airTime = 0;
				treadmillFall = false;
			}
		} else {
			audioSourceRolling.volume = Mathf.Lerp(audioSourceRolling.volume, 0.0f, 15f * Time.deltaTime);
			audioSourceRolling.pitch = Mathf.Lerp(audioSourceRolling.pitch, 0.5f, 15f * Time.deltaTime);

			if(useWindAudio) {
				if(!audioSourceWind.isPlaying) {
					audioSourceWind.Play();
				} else {
					// Targets grow with speed squared: a speed of 5 gives a wind volume target of
					// 0.25 and a pitch target of 0.75.
					audioSourceWind.volume = Mathf.Lerp(audioSourceWind.volume, 0.01f * Mathf.Abs(rigidBody.velocity.sqrMagnitude), 15f * Time.deltaTime);
					audioSourceWind.pitch =  Mathf.Lerp(audioSourceWind.pitch, 0.5f + 0.01f * Mathf.Abs(rigidBody.velocity.sqrMagnitude), 15f * Time.deltaTime);
				}
			}

			//Reset level in Treadmill when falling
			if(treadmillFall || (gameType.Equals(GameManager.EnumGameType.Treadmill) && !Physics.Raycast(new Ray(transform.position, Vector3.down)))) {
				treadmillFall = true;

				// Only steps falling faster than 1 unit/s count, so a slow or upward drift does
				// not advance the timer.
				if(rigidBody.velocity.y < -1f) {
					++airTime;
				}

				// The equality test fires LevelManager.TreadmillFall once per fall, even though
				// airTime keeps counting past 60.
				if(airTime == airTimeBeforeReset) {
					LevelManager.INSTANCE.TreadmillFall();
				}
			}
		}
	}

	/// <summary>
	/// Maps the rotation to downDirection and raycasts rayLength along it against the active layer
	/// mask, ignoring triggers. A hit means the ball is grounded. Both directions of change update
	/// physics settings and the checkpoint button.
	/// </summary>
	void CanBallMove() {
		//Determine the direction down
		if(playfieldRotation == 0) {
			downDirection = Vector3.down;
		} else if(playfieldRotation == 1) {
			downDirection = Vector3.left;
		} else if(playfieldRotation == 2) {
			downDirection = Vector3.up;
		} else if(playfieldRotation == 3) {
			downDirection = Vector3.right;
		}

		if(Physics.Raycast(transform.position, downDirection, out rayHit, rayLength, activeLayermask, QueryTriggerInteraction.Ignore)) {
			//Allow gravity if ball cannot move down
			rigidBody.useGravity = true;

			//Switch off continuous collision detection when standing on the ground (better for performance)
			if(usingContinuousCollisionDetection) {
				usingContinuousCollisionDetection = false;
				rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
			}

			groundContactTime += Time.deltaTime;

			// LevelManager is only notified on the change itself, and never in PathfinderPlus.
			if(!ballCanMove) {
				ballCanMove = true;

				if(!gameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
					LevelManager.INSTANCE.CheckpointButtonState(true, false);
				}
			}

			// After 0.5 s of contact the ball counts as settled. On the floor it records rounded
			// fall positions; elsewhere it records the tile it is on.
			if(groundContactTime > 0.5f) {
				if(onFloorAlt) {
					// Example: stored x is 3 and the hit is at 4.2. The gap of 1.2 is at least 1,
					// so fallPosition2 takes the old vector and x becomes 4. If x and z both
					// change in one step, fallPosition2 ends up holding the vector with the new x.
					if(Mathf.Abs(fallPosition.x - rayHit.point.x) >= 1) {
						fallPosition2 = fallPosition;
						fallPosition.x = Mathf.Round(rayHit.point.x);
					}
					// A change in y alone does not move fallPosition2.
					if(Mathf.Abs(fallPosition.y - rayHit.point.y) >= 1) {
						fallPosition.y = Mathf.Round(rayHit.point.y);
					}
					if(Mathf.Abs(fallPosition.z - rayHit.point.z) >= 1) {
						fallPosition2 = fallPosition;
						fallPosition.z = Mathf.Round(rayHit.point.z);
					}
					lastContactOnFloor = true;
				} else {
					lastTouchedTileTransform = rayHit.collider.gameObject.transform;
					lastContactOnFloor = false;
				}
			}
		} else {
			//Add continuous collision detection when falling so the ball does not goes through the ground
			if(!usingContinuousCollisionDetection) {
				usingContinuousCollisionDetection = true;
				rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
			}

			if(ballCanMove) {
				ballCanMove = false;

				if(!gameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
					LevelManager.INSTANCE.CheckpointButtonState(false, false);
				}
			}
		}
	}

	/// <summary>
	/// Lets hole triggers point the ground ray at the hole layer; it has no effect in
	/// DoubleSidedPlus.
	/// </summary>
	public void ChangeLayermask(bool holeColliderTriggerEntered) {
		if(!gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			if(holeColliderTriggerEntered) {
				activeLayermask = layerMaskHoles;
			} else {
				activeLayermask = layerMaskFloor;
			}
		}
	}

	void OnCollisionEnter(Collision collision) {
		// The angle, in radians between 0 and π, lies between the first contact offset and the
		// reversed relative velocity. Sound volumes are a velocity component minus a penalty for
		// that angle: a y speed of 3 with an angle of 0.2 gives 3 − 0.3 = 2.7.
		Vector3 collisionDirection = collision.relativeVelocity*-1f;
		Vector3 contactDirection = collision.contacts[0].point - transform.position;
		float angle = Mathf.Acos((contactDirection.x*collisionDirection.x + contactDirection.y*collisionDirection.y + contactDirection.z*collisionDirection.z) / (contactDirection.magnitude*collisionDirection.magnitude));

		if(!gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			// The first contact after being airborne plays a landing sound on the ground source,
			// and a wall landing uses the wall clip there. Later wall and ball contacts use the
			// dominant horizontal axis and a smaller angle penalty of angle/2.
			if(playGroundImpact && allowImpactSound) {
				audioSourceImpactGround.pitch = Random.Range(pitchLow, pitchHigh);
				if(collision.gameObject.tag.Equals("Wall")) {
					audioSourceImpactGround.PlayOneShot(impactWall, Mathf.Abs(collisionDirection.y)-angle*1.5f);
				} else if(collision.gameObject.tag.Equals("Player")) {
					audioSourceImpactBalls.PlayOneShot(impactBalls, Mathf.Abs(collisionDirection.y)-angle*1.5f);
				} else {
					audioSourceImpactGround.PlayOneShot(impactGround, Mathf.Abs(collisionDirection.y)-angle*1.5f);
					playGroundImpact = false;
				}
				playGroundImpact = false;
			} else if(collision.gameObject.tag.Equals("Wall")) {
				audioSourceImpactWall.pitch = Random.Range(pitchLow, pitchHigh);
				if(Mathf.Abs(contactDirection.x) > Mathf.Abs(contactDirection.z)) {
					audioSourceImpactWall.PlayOneShot(impactWall, Mathf.Abs(collisionDirection.x)-angle/2f);
				} else {
					audioSourceImpactWall.PlayOneShot(impactWall, Mathf.Abs(collisionDirection.z)-angle/2f);
				}
			} else if(collision.gameObject.tag.Equals("Player")) {
				audioSourceImpactBalls.pitch = Random.Range(pitchLow, pitchHigh);
				if(Mathf.Abs(contactDirection.x) > Mathf.Abs(contactDirection.z)) {
					audioSourceImpactBalls.PlayOneShot(impactBalls, Mathf.Abs(collisionDirection.x)-angle/2f);
				} else {
					audioSourceImpactBalls.PlayOneShot(impactBalls, Mathf.Abs(collisionDirection.z)-angle/2f);
				}
			}
		} else {
			audioSourceImpactWall.pitch = Random.Range(pitchLow, pitchHigh);
			if(playGroundImpact) { //When the ball hits the ground after passing a hole
				if(allowImpactSound) {
					if(playfieldRotation == 0 || playfieldRotation == 2) {
						if(Mathf.Abs(contactDirection.y) > 0.05f) {
							audioSourceImpactWall.PlayOneShot(impactWall, Mathf.Abs(collisionDirection.y)-angle*1.5f);
						}
					} else {
						if(Mathf.Abs(contactDirection.x) > 0.05f) {
							audioSourceImpactWall.PlayOneShot(impactWall, Mathf.Abs(collisionDirection.x)-angle*1.5f);
						}
					}
					// Here playGroundImpact is only cleared when a sound was allowed, so a landing
					// inside the muted window is still waiting for the next contact.
					playGroundImpact = false;
				}
			} else {
				if(playfieldRotation == 0 || playfieldRotation == 2) {
					if(collision.gameObject.tag.Equals("Wall")) {
						if(Mathf.Abs(contactDirection.x) > 0.2f) {
							audioSourceImpactWall.PlayOneShot(impactWall, Mathf.Abs(collisionDirection.x)-angle/2f);
						}
					}
				} else {
					if(collision.gameObject.tag.Equals("Wall")) {
						if(Mathf.Abs(contactDirection.y) > 0.2f) {
							audioSourceImpactWall.PlayOneShot(impactWall, Mathf.Abs(collisionDirection.y)-angle/2f);
						}
					}
				}
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		string tag = other.tag;
		string nameString = other.name;

		// Pickups are matched by instance name, and Unity appends "(Clone)" to instantiated
		// copies. Renaming the prefabs stops these matches.
		if(nameString.Equals("Points100(Clone)")) {
			StartCoroutine(LevelManager.INSTANCE.PickUp(other.gameObject, true, true, false, 100));
		} else if(nameString.Equals("Points500(Clone)")) {
			StartCoroutine(LevelManager.INSTANCE.PickUp(other.gameObject, true, true, false, 500));
		} else if(nameString.Equals("ScoreMulti2x(Clone)")) {
			StartCoroutine(LevelManager.INSTANCE.PickUp(other.gameObject, true, true, true, 2));
		} else if (nameString.Equals("Finish")) {
			StartCoroutine (GameFinished ());
		} else if(tag.Equals("Trampolin")) {
			// A trampoline only fires when its z rotation matches the side being played: exactly 0
			// on side A, exactly 180 on side B.
			if(LevelManager.INSTANCE.PlayerOnSideA) {
				if(other.gameObject.transform.rotation.eulerAngles.z == 0f) {
					Trampolin();
				}
			} else {
				if(other.gameObject.transform.rotation.eulerAngles.z == 180f) {
					Trampolin();
				}
			}
		}

		// The game-type branches below run after the generic checks, so a pickup or finish trigger
		// can also match one of them.
		if(gameType.Equals(GameManager.EnumGameType.Pathfinder)) {
			if(tag.Equals("FloorHole")) {
				Invoke("AllowImpactSound", 0.2f);
			}
		} else if(gameType.Equals(GameManager.EnumGameType.DoubleSided)) {
			if(tag.Equals("FloorHole")) {
				Invoke("AllowImpactSound", 0.2f);
			} else if(tag.Equals("Elevator")) {
				usingElevator = true;

				// Damps the ball and zeroes its velocity while it rides the elevator; the Elevator
				// exit undoes this.
				ReduceBallMovement(true);

				LevelManager.INSTANCE.EngageElevator(true, true, other.gameObject.GetComponent<ElevatorController>().ElevatorId);
			} else if(tag.Equals("BonusLvlA")) {
				// Only entering from below the trigger's centre opens bonus level A.
				if(transform.position.y < other.bounds.center.y) {
					LevelManager.INSTANCE.AccessBonusLevelA(true, usingElevator);
				}
			} else if(nameString.Equals("CameraYFixTrigger")) {
				LevelManager.INSTANCE.CamYMovementChanges(false);
			} else if(tag.Equals("BonusLvlBExit")) {
				// Inside the main square the ball is unclamped so it can leave for bonus level B.
				// Either way a checkpoint is set 0.3 below the trigger.
				if(transform.position.x > clampMin && transform.position.x < clampMax &&
					transform.position.z > clampMin && transform.position.z < clampMax) {
					clampBallMovement = false;

					LevelManager.INSTANCE.AccessBonusLevelB(true, transform);
				}

				checkpointReached = true;
				checkpointPosition = other.transform.position;
				checkpointPosition.y -= 0.3f;
				resetPosition = checkpointPosition;
			} else if(tag.Equals("BonusLvlB")) {
				LevelManager.INSTANCE.FellOffBonusLevelB();
			}
		} else if(gameType.Equals(GameManager.EnumGameType.Tower)) {
			if(tag.Equals("Elevator")) {
				usingElevator = true;

				LevelManager.INSTANCE.CheckpointButtonState(false, false);

				ReduceBallMovement(true);

				// The tower cover is adjusted depending on whether the elevator is at the top or
				// the bottom.
				if(other.gameObject.GetComponent<ElevatorController>().ElevatorAtTop) {
					LevelManager.INSTANCE.AdjustTowerCover(false, onFloorAlt, false, false);
				} else if(other.gameObject.GetComponent<ElevatorController>().ElevatorAtBottom) {
					LevelManager.INSTANCE.AdjustTowerCover(true, onFloorAlt, false, false);
				}

				LevelManager.INSTANCE.EngageElevator(true, true, other.gameObject.GetComponent<ElevatorController>().ElevatorId);
			} else if(tag.Equals("ColliderMoveTrigger")) {
				// Coming from below gives access to the tower floor; coming from above moves the
				// playfield collider instead.
				if(transform.position.y < other.bounds.center.y) {
					LevelManager.INSTANCE.AccessTowerFloor(true);
				} else {
					LevelManager.INSTANCE.MovePlayfieldCollider(true);
				}

				Invoke("AllowImpactSound", 0.2f);
			} else if(tag.Equals("Catwalk")) {
				if(transform.position.y < other.bounds.center.y) {
					enteredCatwalkTriggerByElevatorFromBelow = true;

					LevelManager.INSTANCE.AccessTowerCatwalk(true, false);
				} else {
					if(usingElevator) {
						enteredCatwalkTriggerByElevatorFromTop = true;
					}
				}
			}
		} else if(gameType.Equals(GameManager.EnumGameType.Pursuit)) {
			if(tag.Equals("FloorHole")) {
				Invoke("AllowImpactSound", 0.2f);
			}
			if(tag.Equals("PostHolePickup")) {
				StartCoroutine(LevelManager.INSTANCE.PickUp(other.gameObject, true, true, false, 100));
			}
		} else if(gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			if(tag.Equals("FloorHole")) {
				// Locks playfield rotation while the ball is in a hole in DoubleSidedPlus.
				LevelManager.INSTANCE.PlayfieldRotationLocked = true;

				Invoke("AllowImpactSound", 0.2f);
			}
		} else if(gameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			if(tag.Equals("Elevator")) {
				usingElevator = true;

				LevelManager.INSTANCE.CheckpointButtonState(false, false);

				ReduceBallMovement(true);

				LevelManager.INSTANCE.EngageElevator(true, true, other.gameObject.GetComponent<ElevatorController>().ElevatorId);
			} else if(tag.Equals("Ascent")) {
				// Only counts as entering from below while riding an elevator.
				if(transform.position.y < other.bounds.center.y && usingElevator) {
					enteredCatwalkTriggerByElevatorFromBelow = true;

					LevelManager.INSTANCE.AccessTowerCatwalk(true, false);
				} else {
					if(usingElevator) {
						enteredCatwalkTriggerByElevatorFromTop = true;
					}
				}
			} else if(tag.Equals("Connector")) {
				LevelManager.INSTANCE.DescentVisibility(true, true, true, true);

				// Only the first Connector sets a checkpoint. It uses the BoxCollider's
				// local-space center shifted by -1.5 in x and -0.2 in y, and ResetHeight takes the
				// y truncated toward zero (4.7 gives 4).
				if(!checkpointReached) {
					checkpointReached = true;

					LevelManager.INSTANCE.CheckpointMoved = false;

					checkpointPosition = other.GetComponent<BoxCollider>().center;
					checkpointPosition.x -= 1.5f;
					checkpointPosition.y -= 0.2f;
					resetPosition = checkpointPosition;

					SetCheckpointParticle();

					LevelManager.INSTANCE.ResetHeight = (int)resetPosition.y;
				}
			} else if(tag.Equals("Descent")) {
				// Passes whether gravity is currently on, which shows whether the ball is
				// grounded.
				LevelManager.INSTANCE.DescentVisibility(true, false, rigidBody.useGravity, true);
			}
		} else if(gameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			if(tag.Equals("FloorHole")) {
				Invoke("AllowImpactSound", 0.2f);
			}
			if(tag.Equals("PostHolePickup")) {
				StartCoroutine(LevelManager.INSTANCE.PickUp(other.gameObject, true, true, false, 100));
			}
		}
	}

	void OnTriggerExit(Collider other) {
		string tag = other.tag;
		string nameString = other.name;

		// Leaving the Start trigger begins the game in every game type.
		if(tag.Equals("Start")) {
			LevelManager.INSTANCE.BeginGame();
		}

		if(gameType.Equals(GameManager.EnumGameType.Pathfinder)) {
			if(tag.Equals("FloorHole")) {
				// Leaving below the hole's centre means the ball fell through; leaving upward only
				// undoes the sound toggle.
				if(transform.position.y < other.bounds.center.y) {
					passedHole = other;
					LevelManager.INSTANCE.PathfinderThroughHole();
				}
				// Leaving upward undoes the entry's toggle as well.
				Invoke("AllowImpactSound", 0.2f);
			}
		} else if(gameType.Equals(GameManager.EnumGameType.DoubleSided)) {
			if(tag.Equals("FloorHole")) {
				LevelManager.INSTANCE.DoublesidedThroughHole(other, transform.position);
				// Stops the ball dead after the side switch so it does not carry momentum onto the
				// other side.
				rigidBody.velocity = Vector3.zero;

				Invoke("AllowImpactSound", 0.2f);
			} else if(tag.Equals("Elevator")) {
				usingElevator = false;
				ReduceBallMovement(false);

				LevelManager.INSTANCE.EngageElevator(true, false, other.gameObject.GetComponent<ElevatorController>().ElevatorId);
			} else if(tag.Equals("BonusLvlA")) {
				if(transform.position.y < other.bounds.center.y) {
					LevelManager.INSTANCE.AccessBonusLevelA(false, usingElevator);
				}
			} else if(tag.Equals("BonusLvlBExit")) {
				// Coming back inside the main square turns clamping on again and leaves bonus
				// level B.
				if(transform.position.x > clampMin && transform.position.x < clampMax &&
					transform.position.z > clampMin && transform.position.z < clampMax) {
					clampBallMovement = true;

					LevelManager.INSTANCE.AccessBonusLevelB(false, transform);
				}
			} else if(nameString.Equals("CameraClampTrigger")) {
				// Exiting this trigger outside the main square marks the player as on bonus level
				// B.
				if(transform.position.x > clampMin && transform.position.x < clampMax &&
					transform.position.z > clampMin && transform.position.z < clampMax) {
					LevelManager.INSTANCE.PlayerOnBonusLevelB = false;
				} else {
					LevelManager.INSTANCE.PlayerOnBonusLevelB = true;
				}
			}
		} else if(gameType.Equals(GameManager.EnumGameType.Tower)) {
			if(tag.Equals("Elevator")) {
				usingElevator = false;
				ReduceBallMovement(false);

				// The cover is only adjusted if the elevator is still moving. The floor flag is
				// passed as is or inverted, depending on whether the catwalk was entered from the
				// top.
				if(other.gameObject.GetComponent<ElevatorController>().ElevatorMoving) {
					LevelManager.INSTANCE.AdjustTowerCover(false, (enteredCatwalkTriggerByElevatorFromTop) ? onFloorAlt : !onFloorAlt, true, true);
				}

				LevelManager.INSTANCE.EngageElevator(true, false, other.gameObject.GetComponent<ElevatorController>().ElevatorId);
			} else if(tag.Equals("CheckpointButtonTrigger")) {
				LevelManager.INSTANCE.CheckpointButtonState(true, false);
			} else if(tag.Equals("ColliderMoveTrigger")) {
				// Leaving above the trigger puts the ball back on the floor; leaving below leaves
				// the tower floor, and only onFloorAlt changes.
				if(transform.position.y > other.bounds.center.y) {
					LevelManager.INSTANCE.MovePlayfieldCollider(false);
					onFloor = true;
					onFloorAlt = true;
				} else {
					LevelManager.INSTANCE.AccessTowerFloor(false);
					onFloorAlt = false;
				}

				Invoke("AllowImpactSound", 0.2f);
			} else if(tag.Equals("Catwalk")) {
				// Leaving a Catwalk downward counts as a normal exit when an elevator was
				// involved, and as a fall otherwise.
				if(transform.position.y < other.bounds.center.y) {
					if(usingElevator || enteredCatwalkTriggerByElevatorFromTop || enteredCatwalkTriggerByElevatorFromBelow) {
						LevelManager.INSTANCE.AccessTowerCatwalk(false, false);
					} else {
						if(!enteredCatwalkTriggerByElevatorFromTop && !enteredCatwalkTriggerByElevatorFromBelow) {
							LevelManager.INSTANCE.TowerCatwalkFall();
						}
					}

					onFloorAlt = true;
					enteredCatwalkTriggerByElevatorFromTop = false;
				} else {
					onFloor = false;
					onFloorAlt = false;
					enteredCatwalkTriggerByElevatorFromBelow = false;
				}
			} else if(tag.Equals("Floor")) {
				// Dropping below a Floor trigger counts as passing through a tower hole.
				if(transform.position.y < other.bounds.center.y) {
					LevelManager.INSTANCE.TowerThroughHole();
					onFloorAlt = false;
				}
			}
		} else if(gameType.Equals(GameManager.EnumGameType.Pursuit)) {
			if(tag.Equals("FloorHole")) {
				if(transform.position.y < other.bounds.center.y) {
					passedHole = other;
					LevelManager.INSTANCE.PursuitThroughHole();
				}
				// Leaving upward undoes the entry's toggle as well.
				Invoke("AllowImpactSound", 0.2f);
			}
		} else if(gameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
			if(tag.Equals("FloorHole")) {
				if(transform.position.y < other.bounds.center.y) {
					passedHole = other;
					LevelManager.INSTANCE.PathfinderPlusThroughHole(this);

					// Here the sound toggle is only scheduled for a real drop, unlike the entry,
					// which schedules nothing in PathfinderPlus.
					Invoke("AllowImpactSound", 0.2f);
				}
			}
		} else if(gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			if(tag.Equals("FloorHole")) {
				LevelManager.INSTANCE.DoublesidedPlusThroughHole(other, transform.position);

				Invoke("AllowImpactSound", 0.2f);
			}
		} else if(gameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			if(tag.Equals("Elevator")) {
				usingElevator = false;
				ReduceBallMovement(false);

				LevelManager.INSTANCE.EngageElevator(true, false, other.gameObject.GetComponent<ElevatorController>().ElevatorId);
			} else if(tag.Equals("CheckpointButtonTrigger")) {
				LevelManager.INSTANCE.CheckpointButtonState(true, false);
			} else if(tag.Equals("Ascent")) {
				// Dropping out of an Ascent without an elevator is a fall unless a checkpoint
				// exists. With a checkpoint, a ball above y 0 leaves the catwalk with the second
				// flag set instead.
				if(transform.position.y < other.bounds.center.y) {
					if(usingElevator || enteredCatwalkTriggerByElevatorFromTop || enteredCatwalkTriggerByElevatorFromBelow) {
						LevelManager.INSTANCE.AccessTowerCatwalk(false, false);
					} else {
						if(!enteredCatwalkTriggerByElevatorFromTop && !enteredCatwalkTriggerByElevatorFromBelow) {
							if(!checkpointReached) {
								LevelManager.INSTANCE.TowerPlusFall();
							} else {
								if(transform.position.y > 0f) {
									LevelManager.INSTANCE.AccessTowerCatwalk(false, true);
								} else {
									LevelManager.INSTANCE.TowerPlusFall();
								}
							}
						}
					}

					enteredCatwalkTriggerByElevatorFromTop = false;
				} else {
					enteredCatwalkTriggerByElevatorFromBelow = false;
				}
			} else if(tag.Equals("Descent")) {
				if(transform.position.y < other.transform.position.y) {
					LevelManager.INSTANCE.DescentVisibility(false, false, rigidBody.useGravity, false);
					// Disabling the Descent collider keeps this exit from firing twice.
					other.GetComponent<BoxCollider>().enabled = false;
				}
			}
		} else if(gameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			if(tag.Equals("FloorHole")) {
				// Unlike the other hole checks, this one compares against the trigger's transform
				// position rather than its bounds centre.
				if(transform.position.y < other.transform.position.y) {
					passedHole = other;
					LevelManager.INSTANCE.PursuitPlusThroughHole();
				}
				// Leaving upward undoes the entry's toggle as well.
				Invoke("AllowImpactSound", 0.2f);
			}
		}
	}

	/// <summary>
	/// The alternate clip plays when the pass switches sides.
	/// </summary>
	public void PlayThroughHoleSound(bool sideSwitch) {
		audioSourceHole.pitch = Random.Range(pitchLow, pitchHigh);
		if(sideSwitch) {
			audioSourceHole.PlayOneShot(hole2);
		} else {
			audioSourceHole.PlayOneShot(hole);
		}
	}

	/// <summary>
	/// Flips rather than sets the flag. It is called by name through Invoke, so renaming it breaks
	/// those calls without any compile error.
	/// </summary>
	public void AllowImpactSound() {
		allowImpactSound = !allowImpactSound;
	}

	/// <summary>
	/// What passing a hole means depends on the game type: a stripe that matches the side, an
	/// immediate reset in the Pursuit types, or hiding the ball in PathfinderPlus.
	/// </summary>
	public void ThroughHole() {
		if(gameType.Equals(GameManager.EnumGameType.DoubleSided) || gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			if(!LevelManager.INSTANCE.PlayerOnSideA) {
				ChangeMaterial(1, ballStripeB);
			} else {
				ChangeMaterial(1, ballStripeA);
			}
		} else if(gameType.Equals(GameManager.EnumGameType.Pursuit) || gameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			ResetBall(true, false, false);
		} else if(gameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
			gameObject.layer = 8;	//Ignore Raycast
			keepInFieldOfView = false;

			// Deactivating the GameObject also stops every coroutine on this component.
			gameObject.SetActive(false);
		}
	}

	public void Trampolin() {
		// For nonzero gravity y the ratio is 1, so the value equals trampolinForce. It is then
		// signed against gravity: with gravity (0, -9.81, 0) the ball gets +8 upward.
		float trampolinForceCorrected = (Physics.gravity.y/Physics.gravity.y)*trampolinForce;
		trampolinForceCorrected = (Physics.gravity.y < 0) ? trampolinForceCorrected : -trampolinForceCorrected;
		// The sideways part scales gravity's x and z, so with vertical gravity there is no
		// sideways push. VelocityChange ignores the ball's mass.
		Vector3 trampolinForcesCorrectedVector = new Vector3(sidewaysTrampolinForceMulti*Physics.gravity.x, trampolinForceCorrected, sidewaysTrampolinForceMulti*Physics.gravity.z);
		rigidBody.AddForce(trampolinForcesCorrectedVector, ForceMode.VelocityChange);
	}

	void ChangeMaterial(int index, Material material) {
		ballMaterials[index] = material;
		// The whole array has to be assigned back for the renderer to take the change.
		myRenderer.materials = ballMaterials;
	}

	/// <summary>
	/// Damping sets drag to 2 and angular drag to 14 and zeroes velocity; undamping restores the
	/// cached drags.
	/// </summary>
	public void ReduceBallMovement(bool reduceMovement) {
		if(reduceMovement) {
			rigidBody.drag = 2;
			rigidBody.angularDrag = 14;
			rigidBody.velocity = Vector3.zero;
		} else {
			rigidBody.drag = ballDrag;
			rigidBody.angularDrag = ballAngularDrag;
		}
	}

	/// <summary>
	/// Non-catwalk checkpoints take the latest or the earlier fall position. Catwalk checkpoints
	/// take the last touched tile, which must have been recorded, and treat a fractional x rotation
	/// above 0.1 as a ramp (12.6° gives 0.6).
	/// </summary>
	public void ChangeCheckpoint(bool useFirstFallPos, bool catwalk) {
		if(!catwalk) {
			if(useFirstFallPos) {
				resetPosition = fallPosition;
			} else {
				resetPosition = fallPosition2;
			}
		} else {
			resetPosition = lastTouchedTileTransform.position;
			if(lastTouchedTileTransform.eulerAngles.x-(int)lastTouchedTileTransform.eulerAngles.x > 0.1f) {
				checkpointOnRamp = true;
			} else {
				checkpointOnRamp = false;
			}
		}

		// The marker is placed before the 0.3 lift, so it sits on the ground while the reset point
		// floats above it.
		SetCheckpointParticle();

		resetPosition.y += 0.3f;
	}

	void SetCheckpointParticle() {
		if(checkpointParticle == null) {
			// The marker's y is the truncated reset height plus 0.06, so a resetPosition.y of 3.3
			// puts it at 3.06, flat and facing up.
			checkpointParticle = GameObject.Instantiate(checkpointParticlePrefab, new Vector3(resetPosition.x, (int)resetPosition.y+0.06f, resetPosition.z), Quaternion.Euler(new Vector3(90f, 0, 0)));
		} else {
			checkpointParticle.transform.position = new Vector3(resetPosition.x, (int)resetPosition.y+0.06f, resetPosition.z);
			checkpointParticle.transform.eulerAngles = (Vector3.right * 90f);
		}

		// On a ramp the marker is tilted to the ground collider's x angle, turned to face back
		// along its y rotation, and raised a further 0.04.
		if(checkpointOnRamp) {
			Vector3 euler = Vector3.zero;
			euler.x = 90f-rayHit.collider.gameObject.transform.eulerAngles.x;
			euler.y = rayHit.collider.gameObject.transform.eulerAngles.y + 180;

			checkpointParticle.transform.eulerAngles = euler;
			checkpointParticle.transform.position = new Vector3(checkpointParticle.transform.position.x, checkpointParticle.transform.position.y+0.04f, checkpointParticle.transform.position.z);
		}
	}

	/// <summary>
	/// Moves the checkpoint diagonally by moveDistance on both x and z: (4, _, 4) moved left-down
	/// by 1 at height 2 becomes (3, 2.3, 3).
	/// </summary>
	public void AdjustCheckpoint(int height, bool directionLeftDown, float moveDistance) {
		resetPosition.x = (directionLeftDown) ? resetPosition.x-moveDistance : resetPosition.x+moveDistance;
		resetPosition.y = height + 0.3f;
		resetPosition.z = (directionLeftDown) ? resetPosition.z-moveDistance : resetPosition.z+moveDistance;
		SetCheckpointParticle();
	}

	public void AdjustCheckpoint(int elevatorPos, int height, bool directionLeftDown, float moveDistance) {
		// If the checkpoint sits exactly on the elevator's column it falls back to fallPosition2;
		// in every case only the height is reset.
		if(resetPosition.x == elevatorPos && resetPosition.z == elevatorPos) {
			resetPosition = fallPosition2;
		}
		resetPosition.y = height + 0.3f;
		SetCheckpointParticle();
	}

	/// <summary>
	/// Finish sequence: flag at once; after 0.2 s damp the ball and turn off gravity; after 0.5 s
	/// more fade it, make it kinematic, drop the collider and spawn the glow; after 0.5 s parent
	/// the glow; after 1.3 s hide the ball. That is 2.5 s in total.
	/// </summary>
	IEnumerator GameFinished() {
		ballFinished = true;

		keepInFieldOfView = false;

		if(checkpointParticle) {
			Destroy(checkpointParticle);
		}

		LevelManager.INSTANCE.FinishGame();

		yield return secondsDot2;

		ReduceBallMovement(true);
		rigidBody.useGravity = false;

		yield return secondsDot5;

		myRenderer.materials = ballFadeMaterials;
		rigidBody.isKinematic = true;
		sphereCollider.enabled = false;

		var pfxRotation = -90f;
		// The glow is rotated -90° about x in every game type except DoubleSidedPlus, where it
		// keeps 0°.
		if(gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			pfxRotation = 0f;
		}

		ParticleSystem particle = Instantiate(finishGlow, transform.position, Quaternion.Euler(new Vector3(pfxRotation, 0, 0)));

		yield return secondsDot5;

		particle.transform.SetParent(transform);

		yield return seconds1Dot3;

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Stops any reset still in progress, so two resets never interleave.
	/// </summary>
	public void ResetBall(bool delay, bool manualReset, bool newGame) {
		if(resetBallCR != null) {
			StopCoroutine(resetBallCR);
		}

		resetBallCR = StartCoroutine(ResetBallCR(delay, manualReset, newGame));
	}

	IEnumerator ResetBallCR(bool delay, bool manualReset, bool newGame) {
		// The side is captured before any wait, so a side change during the delay does not change
		// the rotation or stripe reset.
		bool playerOnSideA = LevelManager.Instance.PlayerOnSideA;

		// With the collider off, the ball cannot hit or trigger anything while it is being moved.
		sphereCollider.enabled = false;

		//Delay coroutine to reset the ball just before the colour change
		if(!manualReset) {
			yield return secondsDot1;
		}

		//Set ball layer to Ignore Raycast
		gameObject.layer = 8;

		//Reset of important values and colliders
		rigidBody.useGravity = false;

		if(playfieldCollider != null) {
			Physics.IgnoreCollision(sphereCollider, playfieldCollider, false);
		}

		// Undoes ChangeLayermask(true), in case the ball was reset while inside a hole.
		if(activeLayermask != layerMaskFloor) {
			activeLayermask = layerMaskFloor;
		}

		if(!gameType.Equals(GameManager.EnumGameType.DoubleSidedPlus) &&
			!gameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			clampBallMovement = true;
		}

		if(gameType.Equals(GameManager.EnumGameType.Treadmill)) {
			clampBallMovement = false;

			airTime = 0;
			treadmillFall = false;
		}

		if(useFollowPFX) {
			followPFXParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}

		if(ballFinished) {
			ballFinished = false;
			myRenderer.materials = ballStartMaterials;
			// Removes the glow that GameFinished parented as the first child.
			Destroy(transform.GetChild(0).gameObject);
			rigidBody.isKinematic = false;
		}

		//Reset rotation so the player always starts at Side A
		if(playerOnSideA) {
			playfieldRotation = 0;
		}

		//Delay coroutine for double sided games to reset only when the camera has stopped moving
		if(delay) {
			yield return seconds1;
		}

		//Reset position
		if(manualReset) {
			// Manual resets return to the spawn point and clear all checkpoint history and floor
			// and catwalk state.
			resetPosition = startPosition;

			if(checkpointParticle) {
				Destroy(checkpointParticle);
			}

			onFloor = (gameType.Equals(GameManager.EnumGameType.TowerPlus)) ? false : true;
			onFloorAlt = onFloor;
			lastContactOnFloor = true;

			enteredCatwalkTriggerByElevatorFromTop = false;
			enteredCatwalkTriggerByElevatorFromBelow = false;

			fallPosition = Vector3.zero;
			fallPosition2 = Vector3.zero;

			lastTouchedTileTransform = null;
		} else {
			// Checkpoint resets keep resetPosition, and only bring onFloorAlt back in line with
			// onFloor before waiting a frame.
			onFloorAlt = onFloor;

			LevelManager.INSTANCE.CheckpointButtonState(false, false);

			yield return null;
		}

		transform.position = resetPosition;
		rigidBody.velocity = Vector3.zero;
		rigidBody.angularVelocity = Vector3.zero;

		//Allow ball to move
		sphereCollider.enabled = true;
		rigidBody.useGravity = true;

		//Various variables default value
		rayLength = originalRayLength;
		allowImpactSound = true;

		//Reset to default ball material
		if(playerOnSideA) {
			ChangeMaterial(1, ballStripeA);
		}

		keepInFieldOfView = true;

		//Set ball layer to Default
		gameObject.layer = 9;

		//Will only be called by the New Game button
		if(newGame) {
			// A new game holds the ball still for 1 s before physics resumes.
			rigidBody.isKinematic = true;

			yield return seconds1;

			rigidBody.isKinematic = false;
		}

		ReduceBallMovement(false);

		//Will only called if the ball gets reset to keep the dragged applied after a hole has been passed
		if(manualReset) {
			if(tempDragCR != null) {
				StopCoroutine(tempDragCR);
			}

			rigidBody.drag = ballDrag;
		} else if(gameType.Equals(GameManager.EnumGameType.Tower) ||
			gameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			// Tower types fade in a temporary high drag after a checkpoint reset.
			TempDrag();
		} else {
			if(tempDragCR != null) {
				StopCoroutine(tempDragCR);
			}

			rigidBody.drag = ballDrag;
		}

		//Restart follow PFX -> Would not start by the trail if not made with delay
		if(useFollowPFX) {
			// The delay lets the follow effect start again behind the ball.
			yield return secondsDot2;
			followPFXParticle.Play();
		}

		// Starting at the 0.5 s threshold lets the first grounded step resume fall-position
		// recording.
		groundContactTime = 0.5f;
		LevelManager.INSTANCE.CheckpointButtonState(true, true);
	}

	void ChangeSensitivity() {
		if(tempDragCR != null) {
			StopCoroutine(tempDragCR);
		}

		// Example with sensitivity 5 and base 1: drag 1.5 − 0.65 = 0.85, holeForce 10.31, sideways
		// multiplier 0.45. Any running drag fade is stopped first, so it cannot overwrite the new
		// drag.
		ballDrag = 1.5f-sensitivity*0.13f;

		if(rigidBody == null) {
			rigidBody = GetComponent<Rigidbody> ();
		}

		rigidBody.drag = ballDrag;

		holeForce = 9.81f + sensitivity*0.1f;

		sidewaysTrampolinForceMulti = baseSidewaysTrampolinForceMulti - sensitivity*0.11f;

		if(useFollowPFX) {
			followPFX.GetComponent<FollowPFXController>().Sensitivity = sensitivity;
		}
	}

	/// <summary>
	/// Restarts the drag fade, so only one runs at a time.
	/// </summary>
	void TempDrag() {
		if(tempDragCR != null) {
			StopCoroutine(tempDragCR);
		}

		tempDragCR = StartCoroutine(TempDragCR());
	}

	IEnumerator TempDragCR() {
		// Fades drag from 10 to the current drag in 20 steps of 0.1 s. Called after undamping with
		// a drag of 1, the step is 0.45, the last written value is 1.45, and then ballDrag is set.
		// Steps taken while airborne are not written.
		float dragStep = ((10-rigidBody.drag) / 20f);

		float drag = 10;
		for(int i = 0; i < 20; ++i) {
			if(ballCanMove) {
				rigidBody.drag = drag;
			}

			drag -= dragStep;

			yield return secondsDot1;
		}

		rigidBody.drag = ballDrag;
	}
}
