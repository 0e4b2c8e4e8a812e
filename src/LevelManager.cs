/*
 * Runs one play session for the game mode and difficulty that GameManager reports. It builds that
 * mode's level, sets a start score that drains over time, and loads star targets from
 * ScoresAndTimes. Other scripts reach it through the static instance and call its public handlers
 * as the ball passes holes, picks things up, changes sides, rides elevators or finishes; each
 * handler branches on the stored mode to update score, falls, floor counter, camera and level
 * pieces. Finishing runs a coroutine that stops the clock, saves statistics, awards stars and
 * plays the finish panel. RestartGame and StartNewGame reset timer and score, level, player and
 * camera, then game flags, in a fixed order before play resumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Advertisements;

public class LevelManager : MonoBehaviour {

	//PRIVATE MEMBER START
	[Header("Levels")]
	[SerializeField] private CameraController cameraController;
	[SerializeField] private LevelPathfinder levelPathfinder;
	[SerializeField] private LevelDoubleSided levelDoubleSided;
	[SerializeField] private LevelDoubleSidedBonus levelDoubleSidedBonus;
	[SerializeField] private LevelTower levelTower;
	[SerializeField] private LevelTowerBonus levelTowerBonus;
	[SerializeField] private LevelPursuit levelPursuit;
	[SerializeField] private LevelPursuitBonus levelPursuitBonus;
	[SerializeField] private LevelTreadmill levelTreadmill;

	[SerializeField] private BonusLevelA bonusLvlA;
	[SerializeField] private BonusLevelB bonusLvlB;
	[SerializeField] private CatwalkLevel catwalkLevel;

	[Header("Stuff")]
	[SerializeField] private PlayerController playerController;
	[SerializeField] private ElevatorManager elevatorManager;
	[SerializeField] private GameObject cameraYFixTrigger;
	[SerializeField] private AdManager adManager;

	[Header("Ball")]
	[SerializeField] private Ball ball;
	[SerializeField] private GameObject ballPrefab;

	[Header("UI")]
	[SerializeField] private TextMeshProUGUI scoreTextFinish;
	[SerializeField] private TextMeshProUGUI lastHighscoreLabelFinish;
	[SerializeField] private TextMeshProUGUI lastHighscoreTextFinish;
	[SerializeField] private TextMeshProUGUI holesTextFinish;
	[SerializeField] private TextMeshProUGUI timeTextFinish;
	[SerializeField] private TextMeshProUGUI scoreTextHUD;
	[SerializeField] private TextMeshProUGUI scoreAdditionTextHUD;
	[SerializeField] private TextMeshProUGUI scoreSubtractionTextHUD;
	[Space]
	[SerializeField] private Animator scoreAdditionTextAnimator;
	[SerializeField] private Animator scoreSubtractionTextAnimator;
	[SerializeField] private Animator finishPanelAnimator;
	[SerializeField] private Animator finishStarsAnimator;
	[SerializeField] private Animator hudAnimator;
	[SerializeField] private Animator fadeToBlackAnimator;
	[SerializeField] private Animator finishFadeToBlackAnimator;
	[SerializeField] private Animator rotateArrowCWAnimator;
	[SerializeField] private Animator rotateArrowCCWAnimator;

	[Header("Particles")]
	[SerializeField] private ParticleSystem finishParticle;
	[SerializeField] private GameObject particlePickedUp;
	[SerializeField] private GameObject particlePickedUp2;
	[SerializeField] private GameObject particlePickedUp3;
	[SerializeField] private GameObject highscoreCameraPrefab;

	[Header("Numbers")]
	[SerializeField] private int bonusLevelHeight;
	/// <summary>
	/// Vertical spacing between tower floors. The default of 8 holds unless the FloorDistance
	/// setter replaces it, and each floor index in this class is a height divided by it, so height
	/// 20 becomes floor 2.
	/// </summary>
	private int floorDistance = 8;

	/// <summary>
	/// Which face of a two-sided level the player is on. Hole handlers flip it, and it decides the
	/// gravity direction in RotateView and the particle orientation in PickUp.
	/// </summary>
	private bool playerOnSideA = true;

	public static LevelManager INSTANCE;
	/// <summary>
	/// Trigger sphere that starts a run. StartGame creates it once and then reuses it. BeginGame
	/// moves it to layer 8 and ResetGameState moves it back to layer 10.
	/// </summary>
	private GameObject start;
	private List<GameObject> bonusLevelAPickUpsList;      //container for particle effects located on bonus level A; these particles needs be deactivated when the other bonus level is active
	private List<GameObject> bonusLevelBPickUpsList;
	private GameObject[] exitWallsB;
	/// <summary>
	/// Copied once in Start; every mode branch in this class reads these copies instead of asking
	/// GameManager again.
	/// </summary>
	private GameManager.EnumGameType enumGameType;
	private GameManager.EnumDifficulty enumDifficulty;

	/// <summary>
	/// Stays 0 in every mode except PathfinderPlus, where StartGame sets 2, 3, 4 or 8 by
	/// difficulty. FinishGame and SensitivityChange read it to tell the multi-ball mode apart.
	/// </summary>
	private int ballsToInstantiate;
	/// <summary>
	/// Null in single-ball modes. RotateView and ResetPlayerAndCam use that null check to choose
	/// between the array and the single ball.
	/// </summary>
	private Ball[] instantiatedBalls;       //all balls instantiated in pathfinderPlus
	private int lostBalls;      //all balls that fell through holes
	private int finishedBalls;
	/// <summary>
	/// Counts finishes since the last lost ball. Each finish is worth 100 times this count, so
	/// three clean finishes give 100, 200 and 300, and PathfinderPlusThroughHole resets it to 0.
	/// </summary>
	private int finishedBallsInARow;

	private int levelSize;
	/// <summary>
	/// Middle tile index, computed in Start as (levelSize - 1) / 2 with integer division, so sizes
	/// 9 and 10 both give 4.
	/// </summary>
	private int levelCenter;
	private int totalFloors;    //total floors in tower and towerPlus
	private float towerBonusTileScale;

	//triggers and booleans
	private bool gameFinished = false;
	private bool playerSwitchedSides = false;
	private bool playerOnBonusLevelB = false;
	private int playerOnFloor;
	private bool gamePaused = false;

	//coroutine stuff
	private WaitForSeconds secondsDot01 = new WaitForSeconds(.01f);
	/// <summary>
	/// The WaitForSeconds objects here are built once and reused by every coroutine, so yielding
	/// does not allocate a new one each time. They run on scaled time, so they stall while
	/// PauseGame holds timeScale at 0.
	/// </summary>
	private WaitForSeconds secondsDot03 = new WaitForSeconds(.03f);
	private WaitForSeconds secondsDot06 = new WaitForSeconds(.06f);
	private WaitForSeconds secondsDot09 = new WaitForSeconds(.09f);
	private WaitForSeconds secondsDot15 = new WaitForSeconds(.15f);
	private WaitForSeconds secondsDot25 = new WaitForSeconds(.25f);
	private WaitForSeconds secondsDot5 = new WaitForSeconds(.5f);
	private WaitForSeconds seconds1 = new WaitForSeconds(1);
	private WaitForSeconds seconds3 = new WaitForSeconds(3);
	/// <summary>
	/// Set only for TowerPlus, from 0.05 s on Easy down to 0.02 s on Insane. DescentVisibility uses
	/// it as the fade step when the ball lands on a descent floor.
	/// </summary>
	private WaitForSeconds towerPlusDescentFadeOut;

	//state and score stuff
	private int falls;
	/// <summary>
	/// Seconds of play, advanced by Update only while gameRunning is true. FinishGameCR rounds it
	/// for display, and CalculateStars compares the rounded value.
	/// </summary>
	private float timer;
	private int roundedTimer;
	private float reduceScoreTimer;
	private int scoreReduction = 1;
	/// <summary>
	/// Interval between score drains. It starts at 1 second and each multiplier pickup halves it,
	/// so after two multipliers the score loses 1 point every 0.25 s.
	/// </summary>
	private float timeToNextScoreReduction = 1f;
	private bool gameRunning;
	/// <summary>
	/// Score at the start of a run for the current mode. Restarts restore it, and IncreaseScore
	/// derives its bonus from it. The Treadmill branch never assigns it, so it stays 0 there.
	/// </summary>
	private int startScore;
	private int score;
	private int stars;
	/// <summary>
	/// Kept so that ResetGameState can stop a finish sequence still in progress when the player
	/// restarts early.
	/// </summary>
	private Coroutine gameFinishedCR;
	/// <summary>
	/// Seconds of floor contact after which a tower fall counts as a real fall with a penalty
	/// rather than a drop off an elevator.
	/// </summary>
	private float groundContactTimeBeforeFall = 0.5f;
	/// <summary>
	/// Three tier thresholds each, filled by SetTargetScoreAndTime and scanned from index 2 down to
	/// 0 by CalculateStars.
	/// </summary>
	private int[] scoreToStars = new int[3];
	private int[] timeToStars = new int[3];

	//reset coming through holes
	private Coroutine throughHoleResetCamCR;
	/// <summary>
	/// Quarter-turn index of the DoubleSidedPlus playfield. ManagePlayfieldRotation keeps it in 0
	/// to 3 with wrap-around.
	/// </summary>
	private int playfieldRotation = 0;
	private bool playfieldRotationLocked = false;
	private BoxCollider playfieldCollider;
	private float sensitivity;
	private CheckpointButton checkpointButton;
	private bool checkpointMoved = false;
	/// <summary>
	/// Height below which a tower fall sends the ball back to its checkpoint. After a reset it is
	/// 0, so only a fall below the ground triggers that path.
	/// </summary>
	private int resetHeight = 0;
	private int resetPlayerOnFloor = 0;
	/// <summary>
	/// Whether the tower checkpoint lies on a floor (true) or on an elevator ramp (false). The
	/// value is passed to the level and elevator checkpoint resets.
	/// </summary>
	private bool resetToFloor = true;
	private ScoreIncreaseButton scoreIncreaseButton;
	private bool adsInitialized = false;
	private bool adWatched = false;
	/// <summary>
	/// Pending delayed activation of the checkpoint button. CheckpointButtonState stops it before
	/// scheduling another one, so only the latest request takes effect.
	/// </summary>
	private Coroutine checkpointButtonDelayedCR;

	//high score stuff
	private int totalPickupValue;
	/// <summary>
	/// Created only when a new highscore is shown in FinishGameCR; ResetGameState destroys it when
	/// a finished game is restarted.
	/// </summary>
	private GameObject highscoreCamera;

	//commitment challenge achievement
	private int finishRestart = 0;
	/// <summary>
	/// Pickups collected this run. It is reported to achievements and statistics and cleared by
	/// ResetTimerAndScore.
	/// </summary>
	private int pickupCount;

	//layered challenge achievements
	private bool sensitivityOn10 = false;
	//PRIVATE MEMBER END

	//PUBLIC GETTER & SETTER START
	public BackgroundImage BackgroundImage { get; set; }

	/// <summary>
	/// Same object as INSTANCE, which Awake sets on the first LevelManager to wake.
	/// </summary>
	public static LevelManager Instance { get { return INSTANCE; } }

	public int LevelSize {
		get { return levelSize; }
		set { levelSize = value; }
	}
	/// <summary>
	/// Any value set here before Start is overwritten, because Start recomputes levelCenter from
	/// levelSize.
	/// </summary>
	public int LevelCenter {
		set { levelCenter = value; }
	}
	public int FloorDistance {
		set { floorDistance = value; }
	}
	public int TotalFloors {
		set { totalFloors = value; }
	}
	public float TowerBonusTileScale {
		get { return towerBonusTileScale; }
		set { towerBonusTileScale = value; }
	}

	/// <summary>
	/// Also pushes the value to PlayerController so its input mapping matches the side. This setter
	/// does not start the camera switch itself.
	/// </summary>
	public bool PlayerOnSideA {
		get { return playerOnSideA; }
		set {
			playerOnSideA = value;
			playerController.PlayerOnSideA = value;
		}
	}
	/// <summary>
	/// Setting true starts SwitchSides, which clears the flag again at its first step, so the flag
	/// only stays true for an instant.
	/// </summary>
	public bool PlayerSwitchedSides {
		get { return playerSwitchedSides; }
		set {
			playerSwitchedSides = value;
			if(value) StartCoroutine(SwitchSides());
		}
	}
	/// <summary>
	/// Every assignment starts the camera's SlowCamera coroutine and sets movement restrictions.
	/// The two settings differ only in the fourth flag, which stays false while the ball is on
	/// bonus level B.
	/// </summary>
	public bool PlayerOnBonusLevelB {
		get { return playerOnBonusLevelB; }
		set {
			playerOnBonusLevelB = value;
			StartCoroutine(cameraController.SlowCamera());
			if(value)
				cameraController.SetCameraMovementRestrictions(true, false, true, false, false);
			else
				cameraController.SetCameraMovementRestrictions(true, false, true, true, false);
		}
	}
	public int BonusLevelHeight { get { return bonusLevelHeight; } }
	public List<GameObject> BonusLevelAPickUpsList { set { bonusLevelAPickUpsList = value; } }
	public List<GameObject> BonusLevelBPickUpsList { set { bonusLevelBPickUpsList = value; } }
	public GameObject[] ExitWallsB {
		get { return exitWallsB; }
		set { exitWallsB = value; }
	}

	public int Falls {
		get { return falls; }
		set { falls += value; }
	}
	public bool GameRunning {
		get { return gameRunning; }
		set { gameRunning = value; }
	}
	public bool PlayfieldRotationLocked {
		get { return playfieldRotationLocked; }
		set { playfieldRotationLocked = value; }
	}
	public BoxCollider PlayfieldCollider {
		get { return playfieldCollider; }
		set {
			playfieldCollider = value;
		}
	}
	/// <summary>
	/// Forwards the value right away to the controller, the balls and the mode's level through
	/// SensitivityChange.
	/// </summary>
	public float Sensitivity {
		set {
			sensitivity = value;
			SensitivityChange();
		}
	}
	public bool CheckpointMoved {
		get { return checkpointMoved; }
		set { checkpointMoved = value; }
	}
	public CheckpointButton CheckpointButton {
		set { checkpointButton = value; }
	}
	/// <summary>
	/// Derives the checkpoint floor from the height with integer division. With the default spacing
	/// of 8, a height of 23 gives floor 2.
	/// </summary>
	public int ResetHeight {
		set {
			resetHeight = value;
			resetPlayerOnFloor = resetHeight / floorDistance;
		}
	}
	/// <summary>
	/// Each assignment starts a coroutine that waits for a CheckpointButton to register before
	/// passing the flag on, so the order of registration does not matter.
	/// </summary>
	public bool AdsInitialized {
		set {
			adsInitialized = value;
			StartCoroutine(WaitForCheckpointBtn());
		}
	}
	public ScoreIncreaseButton ScoreIncreaseButton {
		set { scoreIncreaseButton = value; }
	}
	public bool AdWatched {
		set { adWatched = value; }
	}

	public int TotalPickupValue {
		set { totalPickupValue = value; }
	}

	/// <summary>
	/// True from the start of FinishGameCR until ResetGameState clears it. RestartGame,
	/// StartNewGame and OnDisable use it to skip saving statistics a second time.
	/// </summary>
	public bool GameFinished {
		get { return gameFinished; }
	}
	//PUBLIC GETTER & SETTER END

	//shameless head-on copy of a simple singleton design pattern
	private void Awake() {
		// The first instance becomes the shared one; a later duplicate destroys its GameObject.
		// The duplicate still runs the sleep-timeout line below.
		if(INSTANCE == null) {
			INSTANCE = this;
		} else if(INSTANCE != this) {
			Destroy(gameObject);
		}

		// Keeps the screen awake during play. FinishGameCR hands control back to the system
		// setting once the finish panel shows.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	/// <summary>
	/// Reads mode and difficulty before StartGame, because every branch there depends on them, and
	/// computes the level center from the level size.
	/// </summary>
	void Start() {
		enumGameType = GameManager.INSTANCE.Gametype;
		enumDifficulty = GameManager.INSTANCE.Difficulty;
		levelCenter = (levelSize - 1) / 2;

		AudioManager.instance.StartEndGame(true);

		StartGame();
	}

	/// <summary>
	/// The timer and the score drain advance only between BeginGame and a finish or reset, which
	/// clear gameRunning.
	/// </summary>
	void Update () {
		if(gameRunning) {
			Timer();
		}
	}

	/// <summary>
	/// Polls once per frame until a CheckpointButton has been assigned through its setter, then
	/// hands it the stored ads flag.
	/// </summary>
	IEnumerator WaitForCheckpointBtn() {
		while(checkpointButton == null) {
			yield return null;
		}

		checkpointButton.AdsInitialized = adsInitialized;
	}

	/// <summary>
	/// Builds the current mode's level and sets its start score, then loads star targets. Called at
	/// first load, by StartNewGame after the old level is destroyed, and by ResetLevels for
	/// Treadmill.
	/// </summary>
	private void StartGame() {
		// Stays null in Treadmill, which never uses a start trigger. The DoubleSidedPlus branch
		// below dereferences it, which is fine because that mode always takes the creation path.
		SphereCollider startCollider = null;

		if(!enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
			// Created only once per manager, so later calls reuse the same trigger and only read
			// its collider back.
			if(start == null) {
				start = new GameObject();
				start.name = "Start";
				start.layer = 10;
				start.tag = "Start";
				start.transform.position = Vector3.zero;

				startCollider = start.AddComponent<SphereCollider>();
				startCollider.radius = 0.05f;
				startCollider.center = new Vector3(0, 0.25f, 0);
				startCollider.isTrigger = true;
			} else {
				startCollider = start.GetComponent<SphereCollider>();
			}
		}

		// Cleared before the level is constructed and read after it, so any pickup total set
		// through TotalPickupValue during construction raises this run's score thresholds.
		totalPickupValue = 0;

		//Pathfinder mode
		if(enumGameType.Equals(GameManager.EnumGameType.Pathfinder)) {
			levelPathfinder.Construct();

			// For example, a level size of 9 gives a start score of 450.
			startScore = levelSize * 50;

			//DoubleSided mode
		} else if(enumGameType.Equals(GameManager.EnumGameType.DoubleSided)) {
			levelDoubleSided.Construct();
			elevatorManager.ConstructDoubleSided(levelCenter, bonusLevelHeight);
			bonusLvlA.Construct(levelSize, levelCenter);
			bonusLvlB.Construct(levelSize, levelCenter);

			startScore = levelSize * 10;

			// Sizes the camera Y fix trigger to cover the whole square level at its center tile,
			// as a thin slab 0.1 units high.
			cameraYFixTrigger.GetComponent<BoxCollider>().center = new Vector3(levelCenter, 0.1f, levelCenter);
			cameraYFixTrigger.GetComponent<BoxCollider>().size = new Vector3(levelSize, 0.1f, levelSize);

			//Tower mode
		} else if(enumGameType.Equals(GameManager.EnumGameType.Tower)) {
			levelTower.Construct();
			catwalkLevel.Construct(totalFloors, levelSize, floorDistance);
			elevatorManager.ConstructTower(totalFloors, floorDistance, levelSize);

			// Five floors, for example, start at 500 points.
			startScore = totalFloors * 100;

			//Pursuit mode
		} else if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
			levelPursuit.Construct();

			startScore = levelSize * 40;

			//PathfinderPlus mode
		} else if(enumGameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
			levelPathfinder.Construct();
			// Tells the camera to track several ball transforms instead of one.
			cameraController.MultipleBalls = true;

			// Balls are created only on the first build. StartNewGame keeps the array, and
			// ResetPlayerAndCam reactivates and resets the existing balls.
			if(ballsToInstantiate == 0) {
				if(enumDifficulty.Equals(GameManager.EnumDifficulty.Easy)) {
					ballsToInstantiate = 2;
				} else if(enumDifficulty.Equals(GameManager.EnumDifficulty.Medium)) {
					ballsToInstantiate = 3;
				} else if(enumDifficulty.Equals(GameManager.EnumDifficulty.Hard)) {
					ballsToInstantiate = 4;
				} else if(enumDifficulty.Equals(GameManager.EnumDifficulty.Insane)) {
					ballsToInstantiate = 8;
				}

				//store all balls, spawn at start, add transforms to CameraController
				GameObject newBall = null;
				instantiatedBalls = new Ball[ballsToInstantiate];
				Transform[] transformBalls = new Transform[ballsToInstantiate];
				for(int i = 0; i < ballsToInstantiate; i ++) {
					// Stacks the balls one unit apart above the origin, at y = 0.35, 1.35, 2.35
					// and so on, so they do not overlap when they spawn.
					newBall = Instantiate(ballPrefab, new Vector3(0, i + .35f, 0), new Quaternion());
					instantiatedBalls[i] = newBall.GetComponent<Ball>();
					transformBalls[i] = newBall.transform;
				}
				cameraController.Balls = transformBalls;
			}

			startScore = levelSize * 50;

			//DoubleSidedPlus mode
		} else if(enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			// Moves the start trigger below and in front of the origin for this mode's level.
			startCollider.center = new Vector3(0, -0.25f, -0.35f);

			levelDoubleSidedBonus.Construct();

			startScore = levelSize * 20;

			//TowerPlus mode
		} else if(enumGameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			levelTowerBonus.Construct();
			elevatorManager.ConstructTowerBonus(totalFloors, floorDistance, levelSize, towerBonusTileScale);

			// Five floors with a spacing of 8 give 500 + 160 = 660.
			startScore = totalFloors * 100 + floorDistance * 20;
			switch(enumDifficulty) {
				case GameManager.EnumDifficulty.Easy:
					towerPlusDescentFadeOut = new WaitForSeconds(.05f);
					break;
				case GameManager.EnumDifficulty.Medium:
					towerPlusDescentFadeOut = new WaitForSeconds(.04f);
					break;
				case GameManager.EnumDifficulty.Hard:
					towerPlusDescentFadeOut = new WaitForSeconds(.03f);
					break;
				case GameManager.EnumDifficulty.Insane:
					towerPlusDescentFadeOut = new WaitForSeconds(.02f);
					break;
			}

			//PursuitPlus mode
		} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			levelPursuitBonus.Construct();

			startScore = levelSize * 40;

		} else if(enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
			levelTreadmill.Construct();
		}

		// Treadmill leaves startScore unassigned, so its run starts at 0.
		score = startScore;
		scoreTextHUD.text = score.ToString();

		// Treadmill gets no star targets, so its score and time thresholds keep whatever values
		// they already hold.
		if(!enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
			SetTargetScoreAndTime();
		}

		// The event name joins mode and difficulty, for example Tower_Hard_Start.
		Analytics.CustomEvent(enumGameType.ToString() + "_" + enumDifficulty.ToString() + "_Start");
	}

	/// <summary>
	/// Takes six values from ScoresAndTimes: the first three are score thresholds, each raised by
	/// the level's pickup total, and the last three are time limits in seconds.
	/// </summary>
	private void SetTargetScoreAndTime() {
		int[] scoreAndTimes = ScoresAndTimes.GetScoresAndTimes();
		for(int i = 0; i < 3; i++) {
			scoreToStars[i] = scoreAndTimes[i] + totalPickupValue;
			timeToStars[i] = scoreAndTimes[i + 3];
		}
	}

	//is being invoked by start-ball
	public void BeginGame() {
		// Starts the clock that Update advances, and for Pursuit modes starts the chase. A
		// sensitivity above 8.5 at this moment arms the flag needed for the TowerPlus elite
		// achievement.
		gameRunning = true;
		start.layer = 8;    //adding layer 8 to start layermask

		if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
			levelPursuit.StartPursuit(true);
		} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			levelPursuitBonus.StartPursuit();
		}

		if(sensitivity > 8.5f) {
			sensitivityOn10 = true;
		}
	}

	/// <summary>
	/// Reports whether an ad was ready. If ads are ready and initialized, the ad is shown and the
	/// checkpoint is set after it; otherwise the checkpoint is set at once. The ready state is read
	/// before ShowAd runs, so the return value reflects the state when the button was clicked.
	/// </summary>
	public bool CheckpointButtonClicked() {
		Analytics.CustomEvent("Checkpoint_Button");
		bool adReady = adManager.IsReady;

		if(adReady && adsInitialized) {
			//checkpoint being set after ad, to make sure the checkpoint state is different from the setState. (after ad Checkpoint becomes false, since savestate was true at an earlier point);
			adManager.ShowAd(true, 0);
		} else {
			SetCheckpoint();
		}

		// Runs on both paths so that the next ad is loading before the player presses again.
		adManager.Initialize();
		return adReady;
	}

	/// <summary>
	/// Stores the ball's current state as the reset point for the current mode. Time is frozen for
	/// the whole change and resumed at the end, which also rechecks the sensitivity achievement
	/// flag.
	/// </summary>
	public void SetCheckpoint() {
		PauseGame(true);

		if(enumGameType.Equals(GameManager.EnumGameType.Pathfinder)) {
			// CheckForFloor on the fall position decides the first argument passed to
			// ChangeCheckpoint.
			ball.ChangeCheckpoint(levelPathfinder.CheckForFloor(ball.FallPosition), false);

		} else if(enumGameType.Equals(GameManager.EnumGameType.Tower)) {

			//last contact with floor
			if(ball.LastContactOnFloor) {
				// Floor checkpoint: later tower falls below this height reset to a floor instead
				// of a ramp.
				ball.ChangeCheckpoint(levelTower.CheckForFloor(ball.FallPosition), false);
				resetToFloor = true;

				//checks if the ball is on one of the right two edges, adjusts ResetPosition so that camera is square on this edge
				if((ball.ResetPosition.x >= (levelSize - 2)) && (ball.ResetPosition.z >= (levelSize - 2))) {
					// On the far corner, within two tiles of the maximum on both x and z, the
					// reset is snapped to the last tile and to the floor base. With spacing 8, y =
					// 19.5 gives (int)2.4375 × 8 = 16.
					ball.AdjustCheckpoint(levelSize - 1, (int)(ball.ResetPosition.y / floorDistance) * floorDistance, true, 1f);
				} else if(ball.ResetPosition.x + ball.ResetPosition.z == 0) {
					// A reset at the origin corner sits at the snapped floor height.
					ball.AdjustCheckpoint((int)(ball.ResetPosition.y / floorDistance) * floorDistance, false, 1f);
				}

			//falling from elevator, resetting to Pos still on ramp
			} else {
				// Ramp checkpoint: resetToFloor becomes false, so the tower pieces restore the
				// elevator state instead of a floor.
				ball.ChangeCheckpoint(true, true);
				resetToFloor = false;
				if(ball.ResetPosition.x + ball.ResetPosition.z == 0) {
					// At the origin the reset sits half a floor above the floor base. With spacing
					// 8, y = 19.5 gives 16 + 4 = 20.
					ball.AdjustCheckpoint((int)(ball.ResetPosition.y / floorDistance) * floorDistance + floorDistance / 2, false, 1f);
				} else if((ball.ResetPosition.x >= (levelSize - 2)) && (ball.ResetPosition.z >= (levelSize - 2))) {
					ball.AdjustCheckpoint(levelSize - 1, (int)(ball.ResetPosition.y / floorDistance) * floorDistance, true, 1f);
				}
			}

			// Shares the checkpoint height and floor with TowerThroughHole and TowerCatwalkFall,
			// which compare later ball heights against it.
			resetHeight = ((int)ball.ResetPosition.y);
			resetPlayerOnFloor = resetHeight / floorDistance;

		} else if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
			ball.ChangeCheckpoint(true, false);

		} else if(enumGameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
			// Only balls still active take a new checkpoint; balls that fell through a hole and
			// are hidden keep their old one.
			for(int i = 0; i < instantiatedBalls.Length; i++) {
				if(instantiatedBalls[i].gameObject.activeSelf) {
					instantiatedBalls[i].ChangeCheckpoint(levelPathfinder.CheckForFloor(instantiatedBalls[i].FallPosition), false);
				}
			}

		} else if(enumGameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			ball.ChangeCheckpoint(true, true);

			// Compares against scaled tile coordinates. The z check uses Mathf.Approximately
			// because the upscale factor can produce a non-integer position.
			if(ball.ResetPosition.x == ((levelCenter - 1) * levelTowerBonus.UpscaleFactor) && Mathf.Approximately(ball.ResetPosition.z, ((levelSize - 1) * levelTowerBonus.UpscaleFactor))) {
				ball.AdjustCheckpoint((int)(ball.ResetPosition.y / floorDistance) * floorDistance, true, levelTowerBonus.UpscaleFactor);
			} else if(ball.ResetPosition.x + ball.ResetPosition.z == 0) {
				ball.AdjustCheckpoint((int)(ball.ResetPosition.y / floorDistance) * floorDistance, false, levelTowerBonus.UpscaleFactor);
			}

			// Same floor derivation as Tower; TowerPlusFall reads these fields.
			resetHeight = ((int)ball.ResetPosition.y);
			resetPlayerOnFloor = resetHeight / floorDistance;

		} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			ball.ChangeCheckpoint(true, false);

		}

		// Marks that the player set a checkpoint; ResetGameState clears the mark.
		checkpointMoved = true;

		// Reports one checkpoint use toward the runtime achievement counters.
		GameManager.INSTANCE.RuntimeAchievementProgress(false, false, false, true, 1);

		PauseGame(false);
	}

	/// <summary>
	/// A Pathfinder fall costs 100 points and one fall. The ball resets to its checkpoint while the
	/// level animates the hole it passed.
	/// </summary>
	public void PathfinderThroughHole() {
		falls++;
		ChangeScore(false, -100);
		ball.ResetBall(true, false, false);
		StartCoroutine(levelPathfinder.ThroughHole(ball.PassedHole.transform));
		// The handle is kept so ResetPlayerAndCam can stop this camera reset if the player
		// restarts mid-animation.
		throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(true));

		GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);
	}

	/// <summary>
	/// Switches sides only when the ball has passed below the hole's center while on side A, or
	/// above it while on side B. Because the side flips after the first switch, further trigger
	/// calls from the same hole do nothing until the ball goes back.
	/// </summary>
	public void DoublesidedThroughHole(Collider holeCollider, Vector3 ballPosition) {
		if(ballPosition.y < holeCollider.bounds.center.y && playerOnSideA) {
			PlayerOnSideA = false;
			playerController.PlayfieldRotation = 2;
			ball.PlayfieldRotation = 2;
			StartCoroutine(SwitchSides());
			ball.ThroughHole();
			StartCoroutine(levelDoubleSided.CloseHole(holeCollider));
		} else if(ballPosition.y > holeCollider.bounds.center.y && !playerOnSideA) {
			PlayerOnSideA = true;
			playerController.PlayfieldRotation = 0;
			ball.PlayfieldRotation = 0;
			StartCoroutine(SwitchSides());
			ball.ThroughHole();
			StartCoroutine(levelDoubleSided.CloseHole(holeCollider));
		}
	}

	/// <summary>
	/// Handles a ball dropping through a tower floor. The drop is either a checkpoint reset, when
	/// the ball is below resetHeight, or a descent by one floor that rebuilds the visible floors
	/// and catwalks around the new floor index.
	/// </summary>
	public void TowerThroughHole() {
		cameraController.ThroughHoleFade();

		//checks if ball came from floor instead of elevator
		if(ball.GroundContactTime > groundContactTimeBeforeFall) {
			falls++;
			ball.GroundContactTime = 0f;
			ball.PlayThroughHoleSound(false);
			ChangeScore(false, -100);

			GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);
		}

		//if ball has to be reset to checkpoint pos
		if(ball.transform.position.y < resetHeight) {
			// Restores the floor recorded by the last checkpoint and lets the elevator, tower and
			// catwalk restore themselves to match.
			playerOnFloor = resetPlayerOnFloor;
			elevatorManager.CheckpointReset(playerOnFloor, resetToFloor);
			levelTower.CheckpointReset(playerOnFloor, resetToFloor);
			catwalkLevel.CheckpointReset(playerOnFloor, resetToFloor);

			ball.OnTowerFloor = resetToFloor;
			ball.ResetBall(false, false, false);
			throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(false));

			//ball falls without checkpoint
		} else {
			//only decrement floor if you are not on the first floor
			if(playerOnFloor < totalFloors - 1) {
				// The elevator display is hidden only when the floor being left is below the top
				// index, totalFloors - 1.
				elevatorManager.ShowHideElevator(false, ElevatorManager.EnumElevatorType.TowerFloor);
			}
			// The counter is decremented before the pieces below are updated, and those calls
			// index floors relative to the new value.
			playerOnFloor--;
			elevatorManager.PlayerOnFloor = playerOnFloor;

			// The catwalk above is hidden only when the new floor is at least three below the top.
			// With five floors that means floor 1 or lower.
			if(playerOnFloor < totalFloors - 3) {
				catwalkLevel.ShowHideCatwalkInstantly(playerOnFloor + 1, false);
			}
			if(playerOnFloor > 0) {
				levelTower.ShowHideFloorInstantly(playerOnFloor - 1, true);
			}

			// The floor just left is hidden and the one below shown, so the player sees the new
			// floor from above.
			levelTower.ShowHideFloorInstantly(playerOnFloor + 1, false);
			levelTower.MoveFloorColliders(playerOnFloor);
			// Tower floor elevators use odd ids (floor × 2 + 1), while TowerCatwalkFall uses the
			// even id floor × 2; from floor 2 that is 5 versus 4.
			EngageElevator(false, false, playerOnFloor * 2 + 1);

			if(playerOnFloor > 0) {
				catwalkLevel.ShowHideCatwalkInstantly(playerOnFloor - 1, true);
			}

			levelTower.AdjustTowerCover(playerOnFloor + 1, false, true, true);
			ball.OnTowerFloor = false;
		}
	}

	/// <summary>
	/// A fall off a tower catwalk either resets to the checkpoint or lets the ball land on the
	/// floor level below the catwalk, fading the catwalk out and engaging that floor's
	/// even-numbered elevator.
	/// </summary>
	public void TowerCatwalkFall() {
		// Only counts a fall if the ball stood on ground long enough. Unlike TowerThroughHole, no
		// score is deducted here.
		if(ball.GroundContactTime > groundContactTimeBeforeFall) {
			falls++;
			ball.GroundContactTime = 0f;

			GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);
		}

		//if ball falls below reset height
		if(ball.transform.position.y < (int)ball.ResetPosition.y) {
			// Compares against the truncated checkpoint height, which SetCheckpoint also stored in
			// resetHeight.
			playerOnFloor = resetPlayerOnFloor;

			cameraController.ThroughHoleFade();
			elevatorManager.CheckpointReset(playerOnFloor, resetToFloor);
			levelTower.CheckpointReset(playerOnFloor, resetToFloor);
			catwalkLevel.CheckpointReset(playerOnFloor, resetToFloor);

			ball.OnTowerFloor = resetToFloor;
			ball.ResetBall(false, false, false);

			throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(false));

			//if ball should not fall completely
		} else {
			//display elevator, hide catwalk fade to 0f, change playerOnFloor and gravity etc.
			elevatorManager.ShowHideElevator(false, ElevatorManager.EnumElevatorType.TowerCatwalk);
			// Fades the catwalk fully out with the shortest wait step, so it disappears almost at
			// once while the ball drops.
			catwalkLevel.FadeCatwalk(playerOnFloor, 0f, false, true, secondsDot01);

			EngageElevator(false, false, playerOnFloor * 2);
			ball.OnTowerFloor = true;

			levelTower.AdjustTowerCover(playerOnFloor, false, false, true);
		}
	}

	/// <summary>
	/// Pursuit deducts 100 points for every hole in the level, so with 3 holes a fall costs 300.
	/// </summary>
	public void PursuitThroughHole() {
		falls++;
		// The amount is negative, so ChangeScore does not multiply it by the hole count again.
		ChangeScore(false, -levelPursuit.HolesCount * 100);
		ball.ResetBall(true, false, false);
		levelPursuit.ThroughHole(ball.PassedHole.transform);
		throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(true));

		GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);
	}

	/// <summary>
	/// Loses one of several balls: the ball is hidden through ThroughHole and counted as lost.
	/// Fallen balls come back only once every ball has either finished or been lost.
	/// </summary>
	public void PathfinderPlusThroughHole(Ball specificBall) {
		ChangeScore(false, -100);
		specificBall.ThroughHole();
		falls++;
		StartCoroutine(levelPathfinder.ThroughHole(specificBall.PassedHole.transform));

		lostBalls++;
		finishedBallsInARow = 0;

		GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);

		//resetting fallen balls and camera after last ball has fallen, cam resets instantly
		if(lostBalls + finishedBalls == ballsToInstantiate) {
			// Example: with 3 balls, 1 finished and 2 lost, the two lost balls are reset together
			// and the camera snaps back.
			ResetPathfinderPlusFallenBalls();
		}
	}

	/// <summary>
	/// Reactivates and resets every ball that has not finished; finished balls stay where they are.
	/// The lost count then returns to 0.
	/// </summary>
	private void ResetPathfinderPlusFallenBalls() {
		for(int i = 0; i < instantiatedBalls.Length; i++) {
			if(!instantiatedBalls[i].BallFinished) {
				instantiatedBalls[i].gameObject.SetActive(true);
				instantiatedBalls[i].ResetBall(true, false, false);
			}
		}
		lostBalls = 0;

		throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(true));
	}

	/// <summary>
	/// DoublesidedPlus variant that decides the side by the ball's z relative to the hole's center.
	/// It inverts the controls on side B and locks rotation briefly so the switch cannot overlap a
	/// playfield turn.
	/// </summary>
	public void DoublesidedPlusThroughHole(Collider holeCollider, Vector3 ballPosition) {
		//compares which side of the collider the ball is on
		if(ballPosition.z > holeCollider.bounds.center.z && playerOnSideA) {         //camera switches to sideB
			PlayerOnSideA = false;

			// Controls are inverted on side B.
			playerController.ControlsInversed = true;
			LockPlayfieldRotation();

			StartCoroutine(SwitchSides());
			ball.ThroughHole();
			StartCoroutine(levelDoubleSidedBonus.CloseHole(holeCollider));

		} else if(ballPosition.z < holeCollider.bounds.center.z && !playerOnSideA) {  //camera switches to sideA
			PlayerOnSideA = true;

			playerController.ControlsInversed = false;
			LockPlayfieldRotation();

			StartCoroutine(SwitchSides());
			ball.ThroughHole();
			StartCoroutine(levelDoubleSidedBonus.CloseHole(holeCollider));

		} else {    //this should never be called, but just to make sure
			// Covers a trigger call that matches neither side and makes sure rotation is not left
			// locked.
			playfieldRotationLocked = false;
		}
	}

	/// <summary>
	/// TowerPlus fall with three outcomes: below the checkpoint height it resets to the checkpoint
	/// floor; above it on floors over 0 it only steps the ascent catwalk down; from floor 0 it
	/// restores a reached checkpoint and resets. Only the reset paths cost 100 points, through
	/// TowerBonusPlayerReset.
	/// </summary>
	public void TowerPlusFall() {
		//checks if ball came from Floor instead of elevator
		if(ball.GroundContactTime > groundContactTimeBeforeFall) {
			falls++;
			ball.GroundContactTime = 0f;

			GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);
		}

		//if ball has to be reset to checkpoint pos
		if(ball.transform.position.y < resetHeight) {
			// The hole sound plays only on reset paths; the catwalk step-down path stays silent.
			ball.PlayThroughHoleSound(false);
			playerOnFloor = resetPlayerOnFloor;
			elevatorManager.PlayerOnFloor = playerOnFloor;
			// The level reset is told whether the checkpoint lies on a ramp and whether one was
			// reached, so it can rebuild the matching catwalk state.
			levelTowerBonus.CheckpointReset(resetHeight, ball.CheckpointOnRamp, ball.CheckpointReached);
			elevatorManager.CheckpointReset(resetHeight);

			// Deducts 100 points and snaps the ball and camera back.
			TowerBonusPlayerReset();

		//if not fully through
		} else if(playerOnFloor > 0) {

			//no checkpoint display D.R elevator
			AccessTowerCatwalk(false, true);
		
		//if previously on first floor display the lowest floor of elevator, and prepare for reset
		} else {
			// Falling from the bottom floor always ends in a reset, with or without a checkpoint.
			ball.PlayThroughHoleSound(false);

			// With a reached checkpoint the floor counter moves to the top index, totalFloors - 1;
			// without one it keeps its current value.
			if(ball.CheckpointReached) {
				levelTowerBonus.CheckpointReset(resetHeight, ball.CheckpointOnRamp, true);
				elevatorManager.CheckpointReset(resetHeight);
				playerOnFloor = totalFloors - 1;
				elevatorManager.PlayerOnFloor = playerOnFloor;
			}

			TowerBonusPlayerReset();
		}
	}

	/// <summary>
	/// Shared by both TowerPlus reset paths: a 100-point penalty, a ball reset, and an instant
	/// camera reset whose handle ResetPlayerAndCam can stop.
	/// </summary>
	private void TowerBonusPlayerReset() {
		// The penalty is taken here, so it applies even when the fall counter above was not
		// increased.
		ChangeScore(false, -100);
		ball.ResetBall(false, false, false);
		throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(false));
	}

	/// <summary>
	/// Same scheme as Pursuit: a fall costs 100 points for each hole in the PursuitPlus level.
	/// </summary>
	public void PursuitPlusThroughHole() {
		falls++;
		ChangeScore(false, -100 * levelPursuitBonus.NumberOfHoles);
		ball.ResetBall(true, false, false);
		levelPursuitBonus.ThroughHole(ball.PassedHole.transform);
		throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(true));

		GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);
	}

	/// <summary>
	/// A Treadmill fall restarts the whole run after 0.14 s instead of resetting the ball.
	/// ResetGameState cancels this call if a restart happens first.
	/// </summary>
	public void TreadmillFall() {
		falls++;
		throughHoleResetCamCR = StartCoroutine(cameraController.ResetCameraInstantly(false));
		// Uses Invoke with the method name, so renaming RestartGame also needs this string
		// changed.
		Invoke("RestartGame", 0.14f);
	}

	//called by finishBall() in ball.cs
	public void FinishGame() {
		//PathfinderPlus mode is checked for all balls finished
		if(ballsToInstantiate > 0) {
			// Ignores extra finish calls once all balls have finished.
			if(finishedBalls < ballsToInstantiate) {
				finishedBalls++;
				finishedBallsInARow++;
				// The reward grows with consecutive finishes: a third finish in a row adds 300.
				ChangeScore(false, 100 * finishedBallsInARow);

				//check if there are balls lost and instantiate them again
				if(lostBalls > 0) {
					// If the finished and lost balls together now account for every ball, the lost
					// ones are reset and the game does not end yet.
					if(finishedBalls + lostBalls == ballsToInstantiate) {
						ResetPathfinderPlusFallenBalls();
						return;
					}
				}
			}
		}

		// Single-ball modes finish on the first call; PathfinderPlus only finishes once every ball
		// has finished.
		if(ballsToInstantiate == 0 || finishedBalls == ballsToInstantiate) {
			gameFinishedCR = StartCoroutine(FinishGameCR());
		}
	}

	/// <summary>
	/// Finish sequence: it stops play and the clock, fills the finish panel, computes stars,
	/// reports analytics and saves statistics, then after 3 s shows the background and panel. A new
	/// highscore adds a 2.5 s wait and a highscore camera before the stars play. ResetGameState can
	/// stop it partway through.
	/// </summary>
	IEnumerator FinishGameCR() {
		// Clearing gameRunning stops Update from advancing the timer and draining the score.
		gameFinished = true;
		gameRunning = false;
		if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
			levelPursuit.GameRunning = false;
		} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			levelPursuitBonus.GameRunning = false;
		} else if(enumGameType.Equals(GameManager.EnumGameType.TowerPlus) && falls == 0 && sensitivityOn10 && GameManager.INSTANCE.AchievementProgress("ACHIEVEMENT_ID_TOWER_ELITE_FEAT") != 100) {
			GameManager.INSTANCE.UnlockAchievement("ACHIEVEMENT_ID_TOWER_ELITE_FEAT", false);
		}

		cameraController.FollowBall = false;
		finishParticle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		hudAnimator.SetTrigger("FadeOut");

		// Returns the star animation to zero stars if it is not already idle, so the new count
		// animates from empty.
		if(!finishStarsAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
			finishStarsAnimator.SetInteger("Stars", 0);
		}
		scoreTextFinish.text = score.ToString();
		// The previous record is read before UpdateStatistics saves this run, so the panel shows
		// the old highscore.
		lastHighscoreTextFinish.text = GameManager.INSTANCE.HighscoreArray[(int)enumGameType, (int)enumDifficulty].ToString();
		if(!enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			holesTextFinish.text = falls.ToString();
		} else {
			holesTextFinish.text = "-";
		}
		// Rounded once and reused by CalculateStars and the analytics event. For example, 125 s
		// displays as 02:05.
		roundedTimer = Mathf.RoundToInt(timer);
		timeTextFinish.text =
			Mathf.Floor(roundedTimer / 60).ToString("00") + ":" +
			(roundedTimer % 60).ToString("00");

		//calculating awarded Stars and comparing with records
		int highscore = GameManager.INSTANCE.HighscoreArray[(int)enumGameType, (int)enumDifficulty];

		// Stars come from score and the rounded time against the loaded thresholds.
		stars = 0;
		stars = CalculateStars(score); 

		// finishRestart counts restarts made from a finished game, so the challenge unlocks on the
		// finish that follows the second such restart.
		if(finishRestart == 2 && GameManager.INSTANCE.AchievementProgress("ACHIEVEMENT_ID_COMMITMENT_CHALLENGE") != 100) {
			GameManager.INSTANCE.UnlockAchievement("ACHIEVEMENT_ID_COMMITMENT_CHALLENGE", false);
		}

		// The event name joins mode and difficulty with the Complete suffix, and the parameters
		// carry this run's results.
		Analytics.CustomEvent(enumGameType.ToString() + "_" + enumDifficulty.ToString() + "_Complete", new Dictionary<string, object> {
			{ "stars", stars },
			{ "score", score },
			{ "time", roundedTimer },
			{ "falls", falls }
		});

		//update secondary button to either score boost or nothing
		if(adsInitialized && adManager.IsReady) {
			// The finish menu offers the score boost only when ads are initialized and an ad is
			// ready.
			scoreIncreaseButton.ShowingFinishMenu(true);
		} else {
			scoreIncreaseButton.ShowingFinishMenu(false);
		}

		// Statistics are saved before the three second pause, which a restart may cut short.
		UpdateStatistics(true);

		//wait   fade to black
		yield return seconds3;

		// BackgroundImage is set through its public property, so it must be assigned before a game
		// can finish.
		BackgroundImage.Show();

		// Waits one frame after showing the background before triggering the fade-ins.
		yield return null;
		finishFadeToBlackAnimator.SetTrigger("FadeIn");
		finishPanelAnimator.SetTrigger("FadeIn");

		// Returns screen sleep to the system setting while the panel is open; StartNewGame sets
		// NeverSleep again.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		AudioManager.instance.PauseGame(true);

		//display new highscore, disable score increase button
		if(score > highscore) {
			// When this run beat the record, the label reads "last highscore" because the number
			// shown is the old record.
			lastHighscoreLabelFinish.text = LocalizationManager.instance.GetLocalizedValue("last") + " " + LocalizationManager.instance.GetLocalizedValue("highscore");

			finishPanelAnimator.SetTrigger("NewHighscore");
			yield return new WaitForSeconds(2.5f);

			// Spawned after the NewHighscore animation has had 2.5 s to play.
			highscoreCamera = Instantiate(highscoreCameraPrefab);

		} else {
			lastHighscoreLabelFinish.text = LocalizationManager.instance.GetLocalizedValue("highscore");
		}

		//wait   star sound wave
		if(stars > 0) {
			// Stars are animated half a second after the panel when at least one star was earned.
			yield return secondsDot5;
			// This integer drives the star animation.
			finishStarsAnimator.SetInteger("Stars", stars);
		}
	}

	/// <summary>
	/// Returns 0 to 3 stars. Pathfinder takes the highest tier met by either score or time. Other
	/// modes add the best score tier to the best time tier and cap the sum at 3, so score tier 2
	/// plus time tier 1 gives 3.
	/// </summary>
	int CalculateStars(int score) {
		int returnValue = 0;
		if(enumGameType.Equals(GameManager.EnumGameType.Pathfinder)) {
			// Scans from the top tier down and stops at the first tier met, so a higher index
			// means more stars.
			for(int i = 2; i >= 0; i--) {
				if(score >= scoreToStars[i] || roundedTimer <= timeToStars[i]) {
					returnValue = i + 1;
					break;
				}
			}
		} else {
			// Score tier index i is worth i + 1 stars.
			for(int i = 2; i >= 0; i--) {
				if(score >= scoreToStars[i]) {
					returnValue += i + 1;
					break;
				}
			}
			// Time tier index i is also worth i + 1 stars, reached when the rounded time is at or
			// under the limit.
			for(int i = 2; i >= 0; i--) {
				if(roundedTimer <= timeToStars[i]) {
					returnValue += i + 1;
					break;
				}
			}
		}
		// Caps the combined score and time stars at three.
		if(returnValue > 3) returnValue = 3;
		return returnValue;
	}

	/// <summary>
	/// Shows the score-boost ad and adds one step to the sponsor achievement while it is below its
	/// completion value. IncreaseScore grants the reward.
	/// </summary>
	public void ScoreIncreaseButtonClicked() {
		Analytics.CustomEvent("Score_Increase_Button");
		//activate ad
		adManager.ShowAd(true, 1);

		// The increment happens when the ad is requested, before any reward arrives.
		if(GameManager.INSTANCE.AchievementProgress("ACHIEVEMENT_ID_SPONSOR_OF_THE_MONTH") < GameManager.INSTANCE.AchievementCompletionValue("ACHIEVEMENT_ID_SPONSOR_OF_THE_MONTH")) {
			GameManager.INSTANCE.IncrementAchievement("ACHIEVEMENT_ID_SPONSOR_OF_THE_MONTH", 1, true);
		}   //adding 1 to the achievement, showing toast
	}

	//added to unity rewardHandler
	public void IncreaseScore() {
		// Reward for the score-boost ad: points equal to 5% of the score plus half the start
		// score, and up to three stars that never push the total above 3. It saves through
		// GameManager and then counts the panel up.
		int starsToAdd = 0;
		// With a score of 400 and a start score of 450: 20 + 225 = 245 points. The half uses
		// integer division.
		int scoreToAdd = (int)((score * .05f) + startScore / 2);

		// A run with three stars gets points but no extra stars.
		if(stars < 3) {
			// Range(0, 100) + 1 gives 1 to 100, and 10 of those are multiples of 10, so there is a
			// 10% chance of three stars.
			if((UnityEngine.Random.Range(0, 100) + 1) % 10 == 0) {
				starsToAdd = 3;
			} else if((UnityEngine.Random.Range(0, 100) + 1) % 3 == 0) {
				starsToAdd = 2;
			} else {
				starsToAdd = 1;
			}

			//adjust addition of stars to never exceed 3 stars -> 2 * 2 = 4
			if(stars + starsToAdd > 3) {
				starsToAdd = 3 - stars;
			}

			// stars now includes the added stars, which DisplayScore relies on when it works out
			// the earlier count.
			stars += starsToAdd;
			Debug.Log(starsToAdd);
		}

		// GameManager gets the bonus amounts; the local score field is not changed.
		GameManager.INSTANCE.IncreaseScore(starsToAdd, scoreToAdd);
		GameManager.INSTANCE.Save(true);
		StartCoroutine(DisplayScore(starsToAdd, scoreToAdd));
	}

	/// <summary>
	/// Counts the finish score up to the bonus in steps of 1000, 100, 10 and 1, 0.15 s per step. A
	/// bonus of 245 takes 2 + 4 + 5 = 11 steps, about 1.65 s after a 0.5 s delay. It then plays the
	/// matching star animation.
	/// </summary>
	IEnumerator DisplayScore(int additionalStars, int additionalScore) {
		// Starts from the unchanged score field, so the display ends at score plus bonus.
		int scoreToDisplay = score;

		yield return secondsDot5;

		while(additionalScore >= 1000) {
			scoreToDisplay += 1000;
			additionalScore -= 1000;
			scoreTextFinish.text = scoreToDisplay.ToString();
			yield return secondsDot15;
		}
		while(additionalScore >= 100) {
			scoreToDisplay += 100;
			additionalScore -= 100;
			scoreTextFinish.text = scoreToDisplay.ToString();
			yield return secondsDot15;
		}
		while(additionalScore >= 10) {
			scoreToDisplay += 10;
			additionalScore -= 10;
			scoreTextFinish.text = scoreToDisplay.ToString();
			yield return secondsDot15;
		}
		while(additionalScore >= 1) {
			scoreToDisplay += 1;
			additionalScore -= 1;
			scoreTextFinish.text = scoreToDisplay.ToString();
			yield return secondsDot15;
		}

		// If all stars came from the bonus, there were none before, so the full count is shown
		// directly.
		if(stars == additionalStars) {
			finishStarsAnimator.SetInteger("Stars", stars);
		} else if(additionalStars == 1) {
			// stars minus the bonus is the count before the reward. One earlier star means the
			// second star is added; two means the third.
			if(stars - additionalStars == 1) {
				finishStarsAnimator.SetTrigger("Add2ndStar");
			} else if(stars - additionalStars == 2) {
				finishStarsAnimator.SetTrigger("Add3rdStar");
			}
		} else if(additionalStars == 2) {
			// Two added stars can only follow one earlier star, because the bonus never pushes the
			// total over three, so the second and third stars are added.
			finishStarsAnimator.SetTrigger("Add2ndStar");
			finishStarsAnimator.SetTrigger("Add3rdStar");
		}
	}

	/// <summary>
	/// Runs the camera switch toward the current side and then flips the level geometry. The level
	/// waits are 0.3 s in DoubleSided and about 0.3 s in DoubleSidedPlus, so the flip lands after
	/// the camera has started turning.
	/// </summary>
	IEnumerator SwitchSides() {
		// Clears the flag that PlayerSwitchedSides set, so the public flag reads true for at most
		// a frame.
		playerSwitchedSides = false;
		StartCoroutine(cameraController.SwitchSides(playerOnSideA));
		if(enumGameType.Equals(GameManager.EnumGameType.DoubleSided)) {
			//wait so doesnt interfere with camera movement (enabling colliders in the double collider is faster than the unlocking of the rotation, which is delayer by waitforseconds)
			yield return new WaitForSeconds(0.3f);
			// The bonus level on the side just left is reset so it is fresh on the next visit.
			levelDoubleSided.FlipLevel(playerOnSideA);

			if(playerOnSideA) {
				bonusLvlB.ResetLevel(false);
			} else {
				bonusLvlA.ResetLevel(false);
			}

		} else if(enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			// Collisions between layers 8 and 9 are enabled only during the flip and ignored again
			// afterwards.
			Physics.IgnoreLayerCollision(8, 9, false);
			yield return new WaitForSeconds(.1f);

			//playing animation for rotation arrows on the platform
			if(playfieldRotation == 1 || playfieldRotation == 3) {
				// The arrow animation plays only at quarter turns 1 and 3.
				rotateArrowCWAnimator.SetTrigger("SwitchSides");
				rotateArrowCCWAnimator.SetTrigger("SwitchSides");
			}

			yield return new WaitForSeconds(.2f);
			// The level flips after the arrow animation has had 0.2 s, then layers 8 and 9 go back
			// to ignoring each other.
			levelDoubleSidedBonus.FlipLevel(playerOnSideA);
			Physics.IgnoreLayerCollision(8, 9, true);
		}
	}

	//called by throughHole.cs
	public void EngageElevator(bool triggerEngaged, bool triggerEntered, int elevatorId) {
		// Only DoubleSided, Tower and TowerPlus use elevators; every other mode returns without
		// action.
		if(enumGameType.Equals(GameManager.EnumGameType.DoubleSided)) {
			CamYMovementChanges(true);
			elevatorManager.EngageElevator(triggerEngaged, triggerEntered, elevatorId);
			// In DoubleSided the camera Y fix trigger is activated once the elevator is engaged
			// without the trigger being entered. CamYMovementChanges(false) deactivates it again.
			if(triggerEngaged && !triggerEntered) {
				cameraYFixTrigger.SetActive(true);
			}

		} else if(enumGameType.Equals(GameManager.EnumGameType.Tower)) {
			elevatorManager.EngageElevator(triggerEngaged, triggerEntered, elevatorId);

		} else if(enumGameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			//triggered by ThroughHole script or from ascent/desent via throughhole exit (triggerEntered = false) -> elevatorengage will handle descent/ascent
			elevatorManager.EngageElevator(triggerEngaged, triggerEntered, elevatorId);
		}
	}

	/// <summary>
	/// Entering bonus level A fades it in and starts its pickup particles. Leaving stops them and
	/// fades it back with a shorter step, and leaving on foot instead of by elevator also releases
	/// elevator 0.
	/// </summary>
	public void AccessBonusLevelA(bool triggerEntered, bool usingElevator) {
		if(triggerEntered) {
			bonusLvlA.Fade(0, true, 1f, false, secondsDot06);
			StartStopPFX(bonusLevelAPickUpsList, true);

		} else if(!triggerEntered) {
			StartStopPFX(bonusLevelAPickUpsList, false);
			bonusLvlA.Fade(0, false, 1f, false, secondsDot01);
			if(!usingElevator) {
				EngageElevator(false, false, 0);
			}
		}
	}

	/// <summary>
	/// Moves the tower floor counter one step up or down and updates, relative to the new index,
	/// which floor fades, which catwalk is hidden or shown, and the elevator display.
	/// </summary>
	public void AccessTowerFloor(bool triggerEntered) {
		//trigger colliders around floor to up/descent to next floor
		if(triggerEntered) {     //Ascent
			// The counter is incremented before the fade, so the floor just reached is faded and
			// the catwalk two below is hidden.
			playerOnFloor++;
			elevatorManager.PlayerOnFloor = playerOnFloor;
			levelTower.FadeFloor(playerOnFloor, 0f, true, 1f, false, secondsDot06);
			if(playerOnFloor > 1) {
				catwalkLevel.ShowHideCatwalkInstantly(playerOnFloor - 2, false);
			}

			//indicate elevator display for upcoming floor
			if(playerOnFloor < totalFloors - 1) {
				elevatorManager.ShowHideElevator(true, ElevatorManager.EnumElevatorType.TowerFloor);
			}

		} else {                //Decent
							//decrement floors if you are not on bottom floor (intentional)
			if(playerOnFloor < totalFloors - 1) {
				elevatorManager.ShowHideElevator(false, ElevatorManager.EnumElevatorType.TowerFloor);
			}

			// On descent the floor above the new index fades back. The elevator display for the
			// upcoming floor is hidden only when the floor being left is below the top index.
			playerOnFloor--;
			elevatorManager.PlayerOnFloor = playerOnFloor;

			if(playerOnFloor < totalFloors - 3) {
				catwalkLevel.ShowHideCatwalkInstantly(playerOnFloor + 1, false);
			}

			levelTower.FadeFloor(playerOnFloor + 1, 0f, false, 1f, false, secondsDot06);
			if(playerOnFloor > 0) {
				catwalkLevel.ShowHideCatwalkInstantly(playerOnFloor - 1, true);
			}
		}
	}

	//call via fadeTower
	public void MovePlayfieldCollider(bool triggerEntered) {
		// Moves the tower floor colliders to the current floor; whether the trigger was entered is
		// passed along.
		levelTower.MoveFloorColliders(playerOnFloor, triggerEntered);
	}

	/// <summary>
	/// Handles catwalk triggers. Tower only fades its catwalk and elevator display. TowerPlus also
	/// moves the floor counter: up on entry, down on exit while above floor 0, engaging that
	/// floor's elevator when the exit is a fall.
	/// </summary>
	public void AccessTowerCatwalk(bool triggerEntered, bool falling) {
		if(enumGameType.Equals(GameManager.EnumGameType.Tower)) {
			if(triggerEntered) {
				catwalkLevel.FadeCatwalk(playerOnFloor, 0f, true, false, secondsDot06);
				elevatorManager.ShowHideElevator(true, ElevatorManager.EnumElevatorType.TowerCatwalk);
			} else {
				elevatorManager.ShowHideElevator(false, ElevatorManager.EnumElevatorType.TowerCatwalk);
				catwalkLevel.FadeCatwalk(playerOnFloor, 0f, false, false, secondsDot03);
			}

		} else if(enumGameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			if(triggerEntered) {
				// The counter is incremented before the fade, so the catwalk of the floor just
				// reached is the one faded in.
				playerOnFloor++;
				elevatorManager.PlayerOnFloor = playerOnFloor;
				levelTowerBonus.FadeAscentCatwalk(playerOnFloor, 0f, true, false, secondsDot06);
				if(playerOnFloor < totalFloors - 1)
					elevatorManager.ShowHideElevator(true, ElevatorManager.EnumElevatorType.TowerBonus);
			} else if(playerOnFloor > 0) {
				// The elevator display is shown again on exit only when a checkpoint has been
				// reached, and never for the top index.
				if(playerOnFloor < totalFloors - 1) {
					if(!ball.CheckpointReached) {
						elevatorManager.ShowHideElevator(false, ElevatorManager.EnumElevatorType.TowerBonus);
					} else {
						elevatorManager.ShowHideElevator(true, ElevatorManager.EnumElevatorType.TowerBonus);
					}
				}
				// The fade uses the floor being left; the counter is decremented only afterwards.
				levelTowerBonus.FadeAscentCatwalk(playerOnFloor, 0f, false, falling, secondsDot01);
				playerOnFloor--;
				// The elevator id here is the new floor index itself, unlike Tower's doubled ids.
				if(falling) EngageElevator(false, false, playerOnFloor);
				elevatorManager.PlayerOnFloor = playerOnFloor;
			}
		}
	}

	//call via fadeCatwalk in descend function
	public void DescentVisibility(bool fadeFloor, bool makeVisible, bool ballGrounded, bool triggerEntered) {
		// trigger from above for camera position to be remembered
		if(makeVisible) {
			// Entering from above resets the descent floor to 0, fades the descent catwalk to
			// half, and stores the checkpoint camera position as the camera's start position.
			levelTowerBonus.PlayerOnDescentFloor = 0;
			levelTowerBonus.FadeDescentCatwalk(true, .5f, true, false, secondsDot15);
			cameraController.StartPosition = levelTowerBonus.CheckpointCamPosition;
			//trigger from level collider -> fadeFloor is determined by ball position
		} else {
			// A grounded ball gets the difficulty-based fade step when its floor fades, or a
			// slower 0.09 s fade to full when it does not. An airborne ball gets the quickest
			// step.
			if(ballGrounded) {
				if(fadeFloor) {
					levelTowerBonus.FadeDescentCatwalk(fadeFloor, 0f, false, true, towerPlusDescentFadeOut);
				//long fade, if ball has checkpoint from last floor -> reset to top floor
				} else {
					levelTowerBonus.FadeDescentCatwalk(fadeFloor, 1f, false, true, secondsDot09);
				}
			} else {
				levelTowerBonus.FadeDescentCatwalk(fadeFloor, 0f, false, false, secondsDot01);
			}
		}
	}

	//called from start of bonusLevelB within levelDoublesided
	public void AccessBonusLevelB(bool access, Transform player) {
		// Picks the side of the square level the player entered from: z near the far edge is 0, x
		// near the far edge is 1, z near 0 is 2, and x near 0 is 3. With a size of 9, z above 7
		// gives 0.
		int direction = 0;
		// The checks run in this order, so a corner position takes the first edge that matches; a
		// position on no edge keeps 0.
		if(player.position.z > levelSize - 2) {
			direction = 0;
		} else if(player.position.x > levelSize - 2) {
			direction = 1;
		} else if(player.position.z < 1) {
			direction = 2;
		} else if(player.position.x < 1) {
			direction = 3;
		}

		// The direction makes bonus level B fade from the entry edge; its particles follow the
		// access flag.
		bonusLvlB.Fade(0, access, 1f, false, secondsDot03, direction);
		StartStopPFX(bonusLevelBPickUpsList, access);
	}

	/// <summary>
	/// Only acts while the player is on bonus level B. Leaving it through the setter also restores
	/// the camera restrictions before the fall is counted and the ball reset.
	/// </summary>
	public void FellOffBonusLevelB() {
		//called by killBall() which is handle by the trigger, if player is on bonus
		//level b -> ball runs along edges because z.coordinate is same as
		//level a -> level a gets triggered et vice versa
		if(playerOnBonusLevelB) {
			PlayerOnBonusLevelB = false;

			falls++;

			StartCoroutine(cameraController.ResetCameraInstantly(false));
			ball.ResetBall(false, false, false);

			GameManager.Instance.RuntimeAchievementProgress(true, false, false, false, falls);
		}
	}

	/// <summary>
	/// Turns the DoubleSidedPlus playfield a quarter turn. Gravity is rotated by 9.81 within the
	/// x/y plane, while z is kept. The direction depends on the button and on the side, so the same
	/// button turns the opposite way on side B.
	/// </summary>
	public void RotateView(bool clockwise) {
		if(!playfieldRotationLocked) {
			// Locks further turns for 0.25 s so rapid presses cannot stack rotations.
			LockPlayfieldRotation();
			Vector3 gravity = Physics.gravity;

			//not sideA -> clockwise == right rotation; != sideA -> left
			bool cameraClockwise = false;

			//attention: right at this point, playerOnSideA indicates the twin down below
			if(clockwise) {
				rotateArrowCWAnimator.SetTrigger("RotateCCW");
				rotateArrowCCWAnimator.SetTrigger("RotateCCW");

				// From rotation 0 on side A with the clockwise button, gravity becomes (-9.81, 0)
				// and the rotation index moves to 1. The old index selects the gravity case.
				if(playerOnSideA) {
					//clockwise rotation of gravity
					if(playfieldRotation == 0) {
						gravity.x = -9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 2) {
						gravity.x = 9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 1) {
						gravity.x = 0f;
						gravity.y = 9.81f;
					} else if(playfieldRotation == 3) {
						gravity.x = 0f;
						gravity.y = -9.81f;
					}
					ManagePlayfieldRotation(true);
					cameraClockwise = false;

				} else {
					//counter clockwise rotation of gravity
					if(playfieldRotation == 0) {
						gravity.x = 9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 2) {
						gravity.x = -9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 1) {
						gravity.x = 0f;
						gravity.y = -9.81f;
					} else if(playfieldRotation == 3) {
						gravity.x = 0f;
						gravity.y = 9.81f;
					}
					ManagePlayfieldRotation(false);
					cameraClockwise = true;
				}
			} else {
				rotateArrowCWAnimator.SetTrigger("RotateCW");
				rotateArrowCCWAnimator.SetTrigger("RotateCW");

				//attention: right at this point, playerOnSideA indicates the twin down below
				if(playerOnSideA) {
					//counter clockwise rotation of gravity
					if(playfieldRotation == 0) {
						gravity.x = 9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 2) {
						gravity.x = -9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 1) {
						gravity.x = 0f;
						gravity.y = -9.81f;
					} else if(playfieldRotation == 3) {
						gravity.x = 0f;
						gravity.y = 9.81f;
					}
					ManagePlayfieldRotation(false);
					cameraClockwise = true;

				} else {
					//clockwise rotation of gravity
					if(playfieldRotation == 0) {
						gravity.x = -9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 2) {
						gravity.x = 9.81f;
						gravity.y = 0f;
					} else if(playfieldRotation == 1) {
						gravity.x = 0f;
						gravity.y = 9.81f;
					} else if(playfieldRotation == 3) {
						gravity.x = 0f;
						gravity.y = -9.81f;
					}
					ManagePlayfieldRotation(true);
					cameraClockwise = false;
				}
			}

			// The camera turns opposite to the index change and receives the index after it
			// changed.
			cameraController.RotateView(cameraClockwise, playfieldRotation);

			// Every ball gets the new index; the multi-ball array takes priority over the single
			// ball.
			playerController.PlayfieldRotation = playfieldRotation;
			if(instantiatedBalls != null) {
				for(int i = 0; i < instantiatedBalls.Length; i++) {
					instantiatedBalls[i].PlayfieldRotation = playfieldRotation;
				}
			} else {
				ball.PlayfieldRotation = playfieldRotation;
			}

			// Gravity is applied last, after controller, camera and balls already know the new
			// rotation.
			Physics.gravity = gravity;
		}
	}

	/// <summary>
	/// Steps the rotation index with wrap-around: 3 + 1 gives 0 and 0 - 1 gives 3.
	/// </summary>
	private void ManagePlayfieldRotation(bool increment) {
		if(increment) {
			playfieldRotation++;
		} else {
			playfieldRotation--;
		}

		if(playfieldRotation > 3) {
			playfieldRotation = 0;
		} else if(playfieldRotation < 0) {
			playfieldRotation = 3;
		}
	}

	/// <summary>
	/// Each call starts its own timer, and the first one to finish clears the lock.
	/// </summary>
	public void LockPlayfieldRotation() {
		StartCoroutine(LockPlayfieldRotationCR());
	}

	IEnumerator LockPlayfieldRotationCR() {
		playfieldRotationLocked = true;

		// Locked for 0.25 s of scaled time.
		yield return secondsDot25;

		playfieldRotationLocked = false;
	}

	/// <summary>
	/// Plays or stops every particle system in the given list. The list must be assigned through
	/// its setter before this runs.
	/// </summary>
	public void StartStopPFX(List<GameObject> list, bool start) {
		if(start) {
			for(int i = 0; i < list.Count; i++) {
				// Skips entries that have been destroyed, using Unity's null check on GameObject.
				if(list[i])
					list[i].GetComponent<ParticleSystem>().Play();
			}
		} else {
			for(int i = 0; i < list.Count; i++) {
				if(list[i])
					list[i].GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
		}
	}

	/// <summary>
	/// Freezes or resumes time through timeScale, which also stops Update's timer and every scaled
	/// wait in this class.
	/// </summary>
	public void PauseGame(bool pause) {
		if(pause) {
			gamePaused = true;
			Time.timeScale = 0f;
		} else {
			gamePaused = false;
			Time.timeScale = 1f;

			// Resuming with sensitivity below 8.5 clears the flag that the TowerPlus elite
			// achievement needs, so lowering sensitivity during a pause disqualifies the run.
			if(sensitivity < 8.5) {
				sensitivityOn10 = false;
			}
		}
	}

	/// <summary>
	/// Replays the current level without rebuilding it. An unfinished run's statistics are saved
	/// first, while a finished run was saved in FinishGameCR and instead counts toward the
	/// commitment challenge.
	/// </summary>
	public void RestartGame() {
		if (!gameFinished) {
			UpdateStatistics(false);
		} else {
			finishRestart++;
		}

		//also resets through resetLevels
		ResetTimerAndScore();
		// Runs after the timer and score reset; ResetLevels reads the current tower floor before
		// setting it back to 0.
		ResetLevels();
		ResetPlayerAndCam(false);
		ResetGameState();
		// Resumes time if a pause was active, for example a restart from the pause menu.
		if(gamePaused) PauseGame(false);
	}

	//called by restartLevel, by resetPlayerLevel and checkpointButton
	private void ResetTimerAndScore() {
		// Restores the start score and the one-second, one-point drain that multipliers had sped
		// up. Falls and pickups go back to 0.
		timer = 0f;
		reduceScoreTimer = 0f;
		score = startScore;
		scoreTextHUD.text = score.ToString();
		scoreReduction = 1;
		timeToNextScoreReduction = 1f;

		falls = 0;
		pickupCount = 0;
	}

	//called by restartlevel and again by startNewGame()
	private void ResetLevels() {
		// Puts the current mode's level back to its initial state. Tower and TowerPlus pass the
		// current floor so the level can undo what that floor changed, then set the counter to 0.
		if(enumGameType.Equals(GameManager.EnumGameType.Pathfinder)) {
			levelPathfinder.ResetLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.DoubleSided)) {
			levelDoubleSided.ResetLevel();
			bonusLvlA.ResetLevel(true);
			bonusLvlB.ResetLevel(true);
			elevatorManager.ResetElevator();
		} else if(enumGameType.Equals(GameManager.EnumGameType.Tower)) {
			elevatorManager.ResetElevator();   //bonusReset needs to go before, to stop potential checkpointreset for elevator
			// Receives the floor before the counter is set to 0 below.
			catwalkLevel.ResetLevel(playerOnFloor);
			levelTower.ResetLevel(playerOnFloor);

			playerOnFloor = 0;
			elevatorManager.PlayerOnFloor = playerOnFloor;
		} else if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
			levelPursuit.ResetLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
			levelPathfinder.ResetLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			levelDoubleSidedBonus.ResetLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			elevatorManager.ResetElevator();
			levelTowerBonus.ResetLevel(playerOnFloor);

			playerOnFloor = 0;
			elevatorManager.PlayerOnFloor = playerOnFloor;
		} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			levelPursuitBonus.ResetLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
			// Treadmill has no reset of its own here: the level restarts and StartGame runs again.
			levelTreadmill.RestartLevel();
			StartGame();
		}
	}

	private void ResetPlayerAndCam(bool newGame) {
		// A player on side B is moved back to side A with normal controls and rotation, and leaves
		// bonus level B if they were on it.
		if(!playerOnSideA) {
			playerController.ControlsInversed = false;
			playerController.PlayfieldRotation = 0;

			PlayerOnSideA = true;
			StartCoroutine(SwitchSides());

			if(playerOnBonusLevelB) {
				PlayerOnBonusLevelB = false;
			}
		}

		//resetting camera if it still tilts & making sure that Fix doesnt run afterwards & resetting azimut & bias from camera
		if(throughHoleResetCamCR != null) {
			// Stops a camera reset still running from a hole so it cannot move the camera after
			// the restart.
			StopCoroutine(throughHoleResetCamCR);
			cameraController.ResetCamera();
		}

		// DoubleSidedPlus also restores default downward gravity and rotation 0, undoing
		// RotateView.
		if(enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			cameraController.ResetCamera();
			Physics.gravity = new Vector3(0f, -9.81f, 0f);    //Physics needs to be set here, before the ball is being reset

			playfieldRotation = 0;
			playerController.PlayfieldRotation = 0;
		}

		//if ballsToInstantiate = 0 (pathfinderPlus)
		if(instantiatedBalls == null) {
			// Single-ball path: the ball is reactivated, loses its checkpoint, and resets to the
			// start.
			ball.gameObject.SetActive(true);
			ball.CheckpointReached = false;
			ball.ResetBall(false, true, newGame);
		} else {
			// Multi-ball path: every ball, finished or lost, is reactivated and reset, and all
			// counters return to 0.
			lostBalls = 0;
			finishedBalls = 0;
			finishedBallsInARow = 0;
			for(int i = 0; i < instantiatedBalls.Length; i++) {
				instantiatedBalls[i].gameObject.SetActive(true);
				instantiatedBalls[i].ResetBall(false, true, newGame);
			}
		}
		cameraController.ResetCameraPosition();

		// Camera following was switched off in FinishGameCR, so it is switched back on only after
		// a finish.
		if(gameFinished) {
			cameraController.FollowBall = true;
		}
	}

	/// <summary>
	/// Clears per-run flags and checkpoint state, restores the HUD, and tears down a finish screen
	/// if one is showing. Ads are re-initialized at the end.
	/// </summary>
	private void ResetGameState() {
		// Layer 10 makes the start trigger inactive again until BeginGame.
		if(start)
			start.layer = 10;    //ignoring collision between start and ball

		// The clock stays stopped until the ball touches the start trigger again.
		gameRunning = false;
		//also resets playerOnBonusA, because fadeIn functions only get called, when leaving the trigger = they will
		//be overwritten by construction anyways => wrong states are "corrected"

		if(enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			rotateArrowCWAnimator.SetTrigger("Reset");
			rotateArrowCCWAnimator.SetTrigger("Reset");
		} else if(enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
			// Cancels a pending Treadmill restart so a manual restart does not run twice.
			if(IsInvoking("RestartGame")) {
				CancelInvoke("RestartGame");
			}
		} else {
			// Modes other than DoubleSidedPlus and Treadmill re-enable the checkpoint button at
			// once.
			CheckpointButtonState(true, false);
		}

		// After this, tower falls are only treated as checkpoint resets below height 0.
		checkpointMoved = false;
		resetHeight = 0;    //if this is the case, its checkpoint reset or reset at start
		resetPlayerOnFloor = 0;
		resetToFloor = true;

		//only fadein if the Name is not the same, as the FadeOut State cant be exited from another state.
		if(!hudAnimator.GetCurrentAnimatorStateInfo(0).IsName("FadedIn")) {
			hudAnimator.SetTrigger("FadeIn");
		}

		// A restart during or after the finish sequence stops it, removes the highscore camera,
		// fades the finish overlay out, and brings back the HUD score and particles.
		if(gameFinished) {
			StopCoroutine(gameFinishedCR);
			Destroy(highscoreCamera);
			finishFadeToBlackAnimator.SetTrigger("FadeOut");
			gameFinished = false;
			scoreTextHUD.gameObject.SetActive(true);
			finishParticle.Play();
			scoreIncreaseButton.ShowingFinishMenu(false);
		}

		adManager.Initialize();
	}

	/// <summary>
	/// Destroys the current level and builds a fresh one with StartGame, then resets player,
	/// camera, score and game state. Unlike RestartGame, the level is rebuilt rather than reset.
	/// </summary>
	public void StartNewGame() {
		// Undoes the system sleep setting that FinishGameCR restored.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// An unfinished run is saved before its level is destroyed.
		if(!gameFinished) {
			UpdateStatistics(false);
		}

		if(enumGameType.Equals(GameManager.EnumGameType.Pathfinder)) {
			levelPathfinder.DestroyLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.DoubleSided)) {
			levelDoubleSided.DestroyLevel();
			bonusLvlA.DestroyLevel();
			bonusLvlB.DestroyLevel();
			elevatorManager.DestroyElevator();
		} else if(enumGameType.Equals(GameManager.EnumGameType.Tower)) {
			levelTower.DestroyLevel();       //bonusA gets destroyed via elevator
			catwalkLevel.DestroyLevel();
			elevatorManager.DestroyElevator();

			playerOnFloor = 0;
			elevatorManager.PlayerOnFloor = playerOnFloor;
		} else if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
			levelPursuit.DestroyLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.PathfinderPlus)) {
			levelPathfinder.DestroyLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
			levelDoubleSidedBonus.DestroyLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.TowerPlus)) {
			levelTowerBonus.DestroyLevel(true, true, true);
			elevatorManager.DestroyElevator();

			playerOnFloor = 0;
			elevatorManager.PlayerOnFloor = playerOnFloor;
		} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			levelPursuitBonus.DestroyLevel();
		} else if(enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
			//constructing inside
			levelTreadmill.RestartLevel();
		}

		// StartGame must run before ResetTimerAndScore so the score is reset to the newly computed
		// start score.
		StartGame();
		// Passing true tells the balls that this reset belongs to a new game.
		ResetPlayerAndCam(true);
		ResetTimerAndScore();

		// Fades out the black overlay that covers the rebuild.
		fadeToBlackAnimator.SetTrigger("FadeOut");
		ResetGameState();
		if(gamePaused) PauseGame(false);
		AudioManager.instance.PauseGame(false);
	}

	/// <summary>
	/// Advances the play clock and, at each interval, drains scoreReduction points, keeping the
	/// score at 0 or above.
	/// </summary>
	void Timer() {
		timer += Time.deltaTime;
		reduceScoreTimer += Time.deltaTime;
		// The drain timer goes back to 0 instead of subtracting the interval, so any overshoot
		// within a frame is dropped.
		if(reduceScoreTimer >= timeToNextScoreReduction) {
			reduceScoreTimer = 0;
			score -= scoreReduction;
			// Clamped at zero so the HUD never shows a negative score.
			if(score <= 0) {
				score = 0;
			}
			scoreTextHUD.text = score.ToString();
		}
	}

	/// <summary>
	/// Coroutine for a pickup, so it does nothing unless started with StartCoroutine. It optionally
	/// changes the score, spawns a particle burst turned to the current side, removes the pickup,
	/// and destroys the burst after 5 s before counting the pickup.
	/// </summary>
	public IEnumerator PickUp(GameObject obj, bool particle, bool raiseScore, bool multiplicator, int amount) {
		if(raiseScore) {
			ChangeScore(multiplicator, amount);
		}

		if(particle) {
			//spawn fancy explosion that floats above the platform.
			GameObject tempPFX;
			Quaternion rotation;

			// DoubleSidedPlus is tipped on its side, so bursts face ±90° about x; other modes use
			// 0° or 180° depending on the side.
			if(enumGameType.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
				if(playerOnSideA) {
					rotation = Quaternion.Euler(-90, 0, 0);
				} else {
					rotation = Quaternion.Euler(90, 0, 0);
				}
			} else {
				if(playerOnSideA) {
					rotation = Quaternion.Euler(0, 0, 0);
				} else {
					rotation = Quaternion.Euler(180, 0, 0);
				}
			}

			// The prefab depends on the amount: 100 gives the first, 500 the second, and any other
			// amount, multipliers included, the third.
			if(amount == 100) {
				tempPFX = Instantiate(particlePickedUp, new Vector3(obj.transform.position.x, obj.transform.position.y, obj.transform.position.z), rotation);
			} else if(amount == 500) {
				tempPFX = Instantiate(particlePickedUp2, new Vector3(obj.transform.position.x, obj.transform.position.y, obj.transform.position.z), rotation);
			} else {
				tempPFX = Instantiate(particlePickedUp3, new Vector3(obj.transform.position.x, obj.transform.position.y, obj.transform.position.z), rotation);
			}

			//destroying and disabling instead of pooling
			if(enumGameType.Equals(GameManager.EnumGameType.Pursuit) || enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {

				// In Pursuit modes the burst is lowered to y = 0.5 and the pickup is only hidden,
				// not destroyed.
				tempPFX.transform.position = new Vector3(tempPFX.transform.position.x, .5f, tempPFX.transform.position.z);
				obj.SetActive(false);
				// Only non-multiplier pickups in PursuitPlus are reported to the level.
				if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus) && !multiplicator) {
					levelPursuitBonus.PickUpPickup();
				}
			} else {
				Destroy(obj);
			}
			// With a particle the pickup count rises only after this 5-second wait; without one it
			// rises at once.
			yield return new WaitForSeconds(5);
			Destroy(tempPFX);
		}

		pickupCount++;
		GameManager.INSTANCE.RuntimeAchievementProgress(false, true, false, false, pickupCount);
	}

	/// <summary>
	/// Applies a score change and its HUD popup. A multiplier multiplies the score and halves the
	/// drain interval. A plain amount is added, scaled by the hole count for positive Pursuit
	/// amounts, and the result is kept at 0 or above.
	/// </summary>
	public void ChangeScore(bool multiplicator, int amount) {
		if(multiplicator) {
			scoreAdditionTextHUD.text = "x" + amount;
			scoreAdditionTextAnimator.SetTrigger("FadeInOut");
			// A x3 pickup on 200 points gives 600, and the drain then runs twice as often.
			score *= amount;
			timeToNextScoreReduction /= 2;
			scoreTextHUD.text = score.ToString();
		} else {
			//multiply by amount of pursuit holes
			if(amount > 0) {
				// Only positive amounts are scaled, so penalties already scaled by the caller are
				// not scaled twice.
				if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
					amount *= levelPursuit.HolesCount;
				} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
					amount *= levelPursuitBonus.NumberOfHoles;
				}

				// Treadmill adds points without the popup.
				if(!enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
					scoreAdditionTextHUD.text = "+" + amount;
					scoreAdditionTextAnimator.SetTrigger("FadeInOut");
				}
			} else if(score > 0) {
				// The popup never shows more than the score has left: with 60 points, a -100
				// penalty shows -60 and the score becomes 0.
				if(Mathf.Abs(amount) < score) {
					scoreSubtractionTextHUD.text = amount.ToString();
				} else {
					scoreSubtractionTextHUD.text = "-" + score;
				}

				scoreSubtractionTextAnimator.SetTrigger("FadeInOut");
			}

			// With a score already at 0, a penalty changes nothing and shows no popup.
			score += amount;
			if(score < 0)
				score = 0;
			scoreTextHUD.text = score.ToString();
		}
	}

	/// <summary>
	/// Sets the camera's movement restrictions for DoubleSided elevator rides. Disallowing also
	/// deactivates the Y fix trigger that EngageElevator activated.
	/// </summary>
	public void CamYMovementChanges(bool allow) {
		if(allow) {
			cameraController.SetCameraMovementRestrictions(false, true, false, false, false);
		} else {
			cameraController.SetCameraMovementRestrictions(false, true, false, true, true);
			cameraYFixTrigger.SetActive(false);
		}
	}

	public void CalibrationTextAndAudio(bool show) {
		if(show) {
			AudioManager.instance.PauseGame(true);
			scoreAdditionTextHUD.enabled = false;
			scoreSubtractionTextHUD.enabled = false;
			// The HUD score field shows a localized calibrating text at a smaller size. Both
			// popups are hidden and the audio paused until calibration ends and size 40 and the
			// score return.
			scoreTextHUD.fontSize = 30;
			scoreTextHUD.text = LocalizationManager.instance.GetLocalizedValue("calibrating");
		} else {
			AudioManager.instance.PauseGame(false);
			scoreTextHUD.fontSize = 40;
			scoreTextHUD.text = score.ToString();
			scoreAdditionTextHUD.enabled = true;
			scoreSubtractionTextHUD.enabled = true;
		}
	}

	private void UpdateStatistics(bool allowForHighScore) {
		// Passes this run's stars, score, time, falls, pickups and finish state to GameManager and
		// saves right away.
		GameManager.INSTANCE.AlterPlayerData(stars, score, timer, falls, pickupCount, gameFinished);
		GameManager.INSTANCE.Save(true);
	}

	/// <summary>
	/// Sends the current sensitivity to the controller, the balls and any mode level that steers
	/// with it.
	/// </summary>
	public void SensitivityChange() {
		playerController.Sensitivity = sensitivity;

		//is set after level size is iterated through
		if(ballsToInstantiate < 2) {
			// Fewer than two balls means the single ball. PathfinderPlus always has at least two,
			// so its whole array is used.
			ball.Sensitivity = sensitivity;
		} else {
			for(int i = 0; i < ballsToInstantiate; i++) {
				instantiatedBalls[i].Sensitivity = sensitivity;
			}
		}

		if(enumGameType.Equals(GameManager.EnumGameType.Pursuit)) {
			levelPursuit.Sensitivity = sensitivity;

		} else if(enumGameType.Equals(GameManager.EnumGameType.PursuitPlus)) {
			levelPursuitBonus.Sensitivity = sensitivity;

		} else if(enumGameType.Equals(GameManager.EnumGameType.Treadmill)) {
			levelTreadmill.Sensitivity(sensitivity);
		}
	}

	//called also from checkpointButtonClicked, restartlevel in UI Scene
	public void CheckpointButtonState(bool activate, bool delay) {
		// Does nothing until a CheckpointButton has registered.
		if(checkpointButton) {
			// Cancels a delayed activation still pending so it cannot override this newer request.
			if(checkpointButtonDelayedCR != null) {
				StopCoroutine(checkpointButtonDelayedCR);
			}
			if(!delay) {
				checkpointButton.Activate(activate);
			} else {
				checkpointButtonDelayedCR = StartCoroutine(CheckpointButtonDelayedCR(activate));
			}
		}
	}

	public IEnumerator CheckpointButtonDelayedCR(bool activate) {
		// Waits one second of scaled time, so a pause delays the change.
		yield return seconds1;
		checkpointButton.Activate(activate);
	}

	/// <summary>
	/// Exposes the ball's checkpoint position to other scripts.
	/// </summary>
	public Vector3 GetBallResetPosition() {
		return ball.ResetPosition;
	}

	//called by ascent/decentTower with OnTriggerStay
	public void AdjustTowerCover(bool up, bool onFloor, bool falling, bool fallingFromElevator) {
		// When the ball is on a floor but falling from an elevator, the cover of the floor above
		// is adjusted, at playerOnFloor + 1.
		levelTower.AdjustTowerCover(
			(onFloor && fallingFromElevator) ? playerOnFloor + 1 : playerOnFloor,
			up, onFloor, falling);
	}

	public void ShowInterstitialAd() {
		// An interstitial is shown only if none was watched, the device has a network connection,
		// and an ad is ready. Otherwise the scene loads straight away.
		if (!adWatched && Application.internetReachability != NetworkReachability.NotReachable && (adManager.IsReady)) {
			adManager.ShowAd(false, 2);
		} else {
			GameManager.INSTANCE.LoadScene(true, true);
		}
	}
	private void OnDisable() {
		// Saves an unfinished run when the manager is disabled, for example when the scene
		// unloads. A finished run was saved in FinishGameCR.
		if(!gameFinished){
			UpdateStatistics(false);
		}
		// Tells the audio manager the game has ended, mirroring the call in Start.
		AudioManager.instance.StartEndGame(false);
	}
}
