/*
 * Builds and animates a bonus level: a square ring of floor tiles around the play field, joined to
 * the middle of each edge by a five-tile stub, with an exit effect on each edge and point pickups
 * on the ring's corners. Construct must run first. It sizes the coordinate arrays, Plan fills
 * them, Build spawns the tiles and exits, and InstantiatePickUps reads the pickup column. Fade
 * then moves the tiles between layers 8 and 10, one side at a time starting from the player's
 * side, and opens or closes the access walls and exit effects to match. ResetLevel snaps
 * everything back to layer 8, and DestroyLevel removes every spawned object so Construct can run
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class BonusLevelB : MonoBehaviour
{
	//////////////////////
	// Private Variables//
	//////////////////////
	// Level Objects //
	[SerializeField]
	private GameObject bonusLevelB;
	[SerializeField]
	private GameObject floorTileBonusB;
	[SerializeField]
	private GameObject bonusLevelBExit;
	[SerializeField]
	private GameObject bonusLevelBPickUps;
    [SerializeField]
    private GameObject points500;
    [SerializeField]
    private GameObject scoreMulti2x;
    /// <summary>
    /// Playfield width in tiles, and the middle row and column; both are set by Construct and used
    /// directly as world x and z.
    /// </summary>
    private int levelSize;
	private int levelCenter;
	/// <summary>
	/// The four exit objects in spawn order (bottom, top, left, right), kept only so DestroyLevel
	/// can destroy them.
	/// </summary>
	private List<GameObject> exits = new List<GameObject>();
	/// <summary>
	/// The running FadeCoroutine; Fade and ResetLevel stop it so a new fade takes over the layers.
	/// </summary>
	private Coroutine coroutine;
	private Coroutine slowDownCoroutine;
	/// <summary>
	/// Fetched from LevelManager on the first Fade and paired by index with exitPFXMain.
	/// </summary>
	private GameObject[] accessWalls;
	/// <summary>
	/// Set when a fade-in starts and cleared only when a fade-out completes; ResetLevel touches
	/// layers and walls only while it is set.
	/// </summary>
	private bool lvlVisible;
	/// <summary>
	/// Exit effect modules indexed by edge as Build fills them: 0 top, 1 right, 2 bottom, 3 left;
	/// setting a stored module's properties changes the live particle system.
	/// </summary>
	private ParticleSystem.MainModule[] exitPFXMain = new ParticleSystem.MainModule[4];
	private ParticleSystemRenderer[] exitPFXRenderer = new ParticleSystemRenderer[4];
	private Vector3 tileScale;

	// FloorTiles //
	private int[,] tilesBottom;
	/// <summary>
	/// Top and bottom hold levelSize + 14 rows (five stub tiles plus a ring row of levelSize + 10);
	/// left and right hold levelSize + 12 because the ring's corner tiles belong to the top and
	/// bottom rows.
	/// </summary>
	private int[,] tilesTop;
	private int[,] tilesRight;
	private int[,] tilesLeft;
	/// <summary>
	/// Spawned tiles, index for index with the plan arrays, so the walk order of a fade follows the
	/// plan order.
	/// </summary>
	private GameObject[] instantiatedTilesBottom;
	private GameObject[] instantiatedTilesTop;
	private GameObject[] instantiatedTilesRight;
	private GameObject[] instantiatedTilesLeft;

	// PickUps //
	private List<GameObject> pickupsList = new List<GameObject>();

	// Use this for initialization
	void Start ()
	{
		// Tiles are scaled on x and z only, from 1.3 on Easy down to 1 on Insane; Build applies
		// this to every tile.
		if (GameManager.INSTANCE.Difficulty.Equals (GameManager.EnumDifficulty.Easy)) {
			tileScale = new Vector3 (1.3f, 1, 1.3f);
		} else if (GameManager.INSTANCE.Difficulty.Equals (GameManager.EnumDifficulty.Medium)) {
			tileScale = new Vector3 (1.2f, 1, 1.2f);
		} else if (GameManager.INSTANCE.Difficulty.Equals (GameManager.EnumDifficulty.Hard)) {
			tileScale = new Vector3 (1.1f, 1, 1.1f);
		} else if (GameManager.INSTANCE.Difficulty.Equals (GameManager.EnumDifficulty.Insane)) {
			tileScale = new Vector3 (1, 1, 1);
		}
	}

	/// <summary>
	/// Arrays are allocated only while null, so calling this again without DestroyLevel reuses the
	/// old sizes. Plan, Build and InstantiatePickUps must run in this order, because each one reads
	/// what the step before it wrote.
	/// </summary>
	public void Construct (int size, int center)
	{
		levelSize = size;
		levelCenter = center;

		if (tilesBottom == null) {
			tilesBottom = new int[levelSize + 14, 3];
		}
		if (tilesTop == null) {
			tilesTop = new int[levelSize + 14, 3];
		}
		if (tilesLeft == null) {
			tilesLeft = new int[levelSize + 12, 3];
		}
		if (tilesRight == null) {
			tilesRight = new int[levelSize + 12, 3];
		}
		if (instantiatedTilesBottom == null) {
			instantiatedTilesBottom = new GameObject[levelSize + 14];
		}
		if (instantiatedTilesTop == null) {
			instantiatedTilesTop = new GameObject[levelSize + 14];
		}
		if (instantiatedTilesLeft == null) {
			instantiatedTilesLeft = new GameObject[levelSize + 12];
		}
		if (instantiatedTilesRight == null) {
			instantiatedTilesRight = new GameObject[levelSize + 12];
		}

		Plan ();
		Build ();
		InstantiatePickUps ();
	}

	/////////////////////////////
	// Private Level Functions //
	/////////////////////////////
	// Arrays wie folgt: x, y, Pickup-Typ
	private void Plan ()
	{
		int addToCP = 1;
		// Stubs lead straight out from each edge middle, e.g. with levelSize 5 and levelCenter 2
		// the bottom stub runs (2,-1) to (2,-5) and the right stub (5,2) to (9,2).
		for (int i = 0; i < 5; i++) {
			tilesBottom [i, 0] = levelCenter; //[x]
			tilesBottom [i, 1] = 0 - 1 - i; //[y]
			tilesTop [i, 0] = levelCenter; //[x]
			tilesTop [i, 1] = levelSize + i; //[y]
			tilesLeft [i, 0] = 0 - 1 - i; //[x]
			tilesLeft [i, 1] = levelCenter; //[y]
			tilesRight [i, 0] = levelSize + i; //[x]
			tilesRight [i, 1] = levelCenter; //[y]
		}
		// Far rows at y = -5 and y = levelSize + 4, filled two rows per pass by the extra i++,
		// alternating right and left of the centre. With levelSize 5, i runs 1, 3, ... 13, filling
		// rows 5 to 18 with x = 3, 1, 4, 0, ... 9, -5.
		for (int i = 1; i < levelSize + 10; i++) {
			tilesBottom [i + 4, 0] = levelCenter + addToCP; //[x]
			tilesBottom [i + 4, 1] = -5; //[y]
			tilesTop [i + 4, 0] = levelCenter + addToCP; //[x]
			tilesTop [i + 4, 1] = levelSize + 4; //[y]
			i++;
			tilesBottom [i + 4, 0] = levelCenter - addToCP; //[x]
			tilesBottom [i + 4, 1] = -5; //[y]
			tilesTop [i + 4, 0] = levelCenter - addToCP; //[x]
			tilesTop [i + 4, 1] = levelSize + 4; //[y]
			addToCP++;
		}
		addToCP = 1;
		// Side columns at x = -5 and x = levelSize + 4 are built the same way but one pair
		// shorter; with levelSize 5, rows 5 to 16 get y = 3, 1, 4, 0, ... 8, -4.
		for (int i = 1; i < levelSize + 7; i++) {
			tilesLeft [i + 4, 0] = -5; //[x]
			tilesLeft [i + 4, 1] = levelCenter + addToCP; //[y]
			tilesRight [i + 4, 0] = levelSize + 4; //[x]
			tilesRight [i + 4, 1] = levelCenter + addToCP; //[y]
			i++;
			tilesLeft [i + 4, 0] = -5; //[x]
			tilesLeft [i + 4, 1] = levelCenter - addToCP; //[y]
			tilesRight [i + 4, 0] = levelSize + 4; //[x]
			tilesRight [i + 4, 1] = levelCenter - addToCP; //[y]
			addToCP++;
		}

		// Length of a 2D array counts every element, so dividing by three gives the row count. The
		// last two rows are the ring's outermost pair, its corners, e.g. (9,-5) and (-5,-5) for
		// levelSize 5.
		int lastIndex = tilesBottom.Length / 3 - 1;
		for (int i = 0; i < 2; i++) {
			tilesBottom [lastIndex - i, 2] = 3;
			tilesTop [lastIndex - i, 2] = 3;
		}
	}

	private void Build ()
	{
        ParticleSystem particle = bonusLevelBExit.GetComponent<ParticleSystem>();
        ParticleSystem.MainModule particleMain = particle.main;


        // Exits sit on the edge midpoints, and each effect's startRotation matches its object's y
        // rotation in radians (180° = π, 270° = 1.5π, 90° = 0.5π); exitPFXMain is filled by edge,
        // not in spawn order.
        GameObject exit = Instantiate (bonusLevelBExit, new Vector3 (levelCenter, -0.1f, 0.0f), Quaternion.Euler(0.0f, 180.0f, 0.0f));
		exits.Add(exit);
		particleMain = exit.GetComponent<ParticleSystem> ().main;
		particleMain.startRotation = Mathf.PI;
		exitPFXMain [2] = particleMain;
		exitPFXRenderer [2] = exit.GetComponent<ParticleSystemRenderer> ();

        exit = Instantiate (bonusLevelBExit, new Vector3 (levelCenter, -0.1f, levelSize - 1), new Quaternion ());
		exits.Add(exit);
		particleMain = exit.GetComponent<ParticleSystem> ().main;
		exitPFXMain [0] = particleMain;
		exitPFXRenderer [0] = exit.GetComponent<ParticleSystemRenderer> ();

        exit = Instantiate(bonusLevelBExit, new Vector3(0.0f, -0.1f, levelCenter), Quaternion.Euler(0.0f, 270.0f, 0.0f));
		exits.Add(exit);
		particleMain = exit.GetComponent<ParticleSystem> ().main;
		particleMain.startRotation = Mathf.PI * 1.5f;
		exitPFXMain [3] = particleMain;
		exitPFXRenderer [3] = exit.GetComponent<ParticleSystemRenderer> ();

        exit = Instantiate (bonusLevelBExit, new Vector3 (levelSize - 1, -0.1f, levelCenter), Quaternion.Euler(0.0f, 90.0f, 0.0f));
		exits.Add(exit);
		particleMain = exit.GetComponent<ParticleSystem> ().main;
		particleMain.startRotation = Mathf.PI * 0.5f;
		exitPFXMain [1] = particleMain;
		exitPFXRenderer [1] = exit.GetComponent<ParticleSystemRenderer> ();

        // Plan's y becomes world z. Every tile starts on layer 8 under bonusLevelB. Top and bottom
        // share one loop, as do left and right, because each pair has equal length.
        for (int i = 0; i < tilesBottom.Length / 3; i++) {
			exit = Instantiate (floorTileBonusB, new Vector3 (tilesBottom [i, 0], 0.0f, tilesBottom [i, 1]), new Quaternion ());
			exit.transform.SetParent (bonusLevelB.transform);
			exit.transform.localScale = tileScale;
			exit.layer = 8;
			instantiatedTilesBottom [i] = exit;
			exit = Instantiate (floorTileBonusB, new Vector3 (tilesTop [i, 0], 0.0f, tilesTop [i, 1]), new Quaternion ());
			exit.transform.SetParent (bonusLevelB.transform);
			exit.transform.localScale = tileScale;
			exit.layer = 8;
			instantiatedTilesTop [i] = exit;
		}
		for (int i = 0; i < tilesLeft.Length / 3; i++) {
			exit = Instantiate (floorTileBonusB, new Vector3 (tilesLeft [i, 0], 0.0f, tilesLeft [i, 1]), new Quaternion ());
			exit.transform.SetParent (bonusLevelB.transform);
			exit.transform.localScale = tileScale;
			exit.layer = 8;
			instantiatedTilesLeft [i] = exit;
			exit = Instantiate (floorTileBonusB, new Vector3 (tilesRight [i, 0], 0.0f, tilesRight [i, 1]), new Quaternion ());
			exit.transform.SetParent (bonusLevelB.transform);
			exit.transform.localScale = tileScale;
			exit.layer = 8;
			instantiatedTilesRight [i] = exit;
		}

		// A flat collider at height 2.8 spans the ring. With levelSize 5 and centre 2 it is 19
		// units wide, from -7.5 to 11.5, around tiles at -5 to 9.
		BoxCollider collider = bonusLevelB.GetComponent<BoxCollider> ();
		collider.center = new Vector3 (levelCenter, 2.8f, levelCenter);
		collider.size = new Vector3 (levelSize + 14, 0, levelSize + 14);
	}

	private void InstantiatePickUps ()
	{
		GameObject pickup;

		for (int i = 0; i < tilesBottom.Length / 3; i++) {
			// Both spawns test the bottom entry's type. Plan marks the same rows in both arrays,
			// so each marked row gives one 500-point pickup on the bottom ring and one on the top.
			// Each sits half a unit below its tile with a 180° x rotation.
			if (tilesBottom [i, 2] != 0 || tilesTop [i, 2] != 0) {
				if (tilesBottom [i, 2] == 3) {
					pickup = Instantiate (points500, new Vector3 (tilesBottom [i, 0], -0.5f, tilesBottom [i, 1]), Quaternion.Euler (180, 0, 0));
                    PlacePickups (pickup);
				}
				if (tilesBottom [i, 2] == 3) {
					pickup = Instantiate (points500, new Vector3 (tilesTop [i, 0], -0.5f, tilesTop [i, 1]), Quaternion.Euler (180, 0, 0));
                    PlacePickups (pickup);
                }
			}
		}

		// ResetLevel refills the list through this method and hands it over again.
		LevelManager.INSTANCE.BonusLevelBPickUpsList = pickupsList;
	}

	/// <summary>
	/// Sets the pickup's particle start rotation to π on x and π/4 on y, parents it under the
	/// pickups object and records it for ResetLevel and DestroyLevel.
	/// </summary>
	private void PlacePickups (GameObject obj)
	{
		ParticleSystem.MainModule main = obj.GetComponent<ParticleSystem>().main;
		main.startRotationX = Mathf.PI;
		main.startRotationY = Mathf.PI / 4;
		obj.transform.SetParent (bonusLevelBPickUps.transform);
		pickupsList.Add (obj);
	}

	public void Fade (float timeWait, bool fadeIn, float fadeTime, bool fadeBatches, WaitForSeconds timeOut, int playerPosition)
	{
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}

		// Cached on first use, so LevelManager must have its walls ready before the first fade.
		if (accessWalls == null) {
			accessWalls = LevelManager.INSTANCE.ExitWallsB;
		}

		// playerPosition uses the edge numbering of exitPFXMain. The player's side comes first,
		// then its two neighbours, then the opposite side, each with its own wall and effect. Any
		// other value starts nothing, though the old fade has already been stopped.
		if (playerPosition == 0) {
			coroutine = StartCoroutine (FadeCoroutine (timeWait, fadeIn, fadeTime, fadeBatches, timeOut, instantiatedTilesTop, instantiatedTilesBottom, instantiatedTilesLeft, instantiatedTilesRight, accessWalls [0], accessWalls [2], accessWalls [1], accessWalls [3], exitPFXMain [0], exitPFXMain [2], exitPFXMain [1], exitPFXMain [3]));
		} else if (playerPosition == 1) {
			coroutine = StartCoroutine (FadeCoroutine (timeWait, fadeIn, fadeTime, fadeBatches, timeOut, instantiatedTilesRight, instantiatedTilesLeft, instantiatedTilesTop, instantiatedTilesBottom, accessWalls [1], accessWalls [3], accessWalls [0], accessWalls [2], exitPFXMain [1], exitPFXMain [3], exitPFXMain [0], exitPFXMain [2]));
		} else if (playerPosition == 2) {
			coroutine = StartCoroutine (FadeCoroutine (timeWait, fadeIn, fadeTime, fadeBatches, timeOut, instantiatedTilesBottom, instantiatedTilesTop, instantiatedTilesLeft, instantiatedTilesRight, accessWalls [2], accessWalls [0], accessWalls [1], accessWalls [3], exitPFXMain [2], exitPFXMain [0], exitPFXMain [1], exitPFXMain [3]));
		} else if (playerPosition == 3) {
			coroutine = StartCoroutine (FadeCoroutine (timeWait, fadeIn, fadeTime, fadeBatches, timeOut, instantiatedTilesLeft, instantiatedTilesRight, instantiatedTilesTop, instantiatedTilesBottom, accessWalls [3], accessWalls [1], accessWalls [0], accessWalls [2], exitPFXMain [3], exitPFXMain [1], exitPFXMain [0], exitPFXMain [2]));
		}
	}

	/// <summary>
	/// On fade-in, the player's wall opens and its tiles go to layer 10 from index 0 (the stub at
	/// the edge, then outward along the far row). Next come both side arrays from their corner ends
	/// down to their stubs, then the side walls open. The opposite array follows from its corners
	/// back to its stub, and its wall opens last. Fade-out runs the stages in reverse.
	/// </summary>
	private IEnumerator FadeCoroutine (float timeWait, bool fadeIn, float fadeTime, bool fadeBatches, WaitForSeconds timeOut, GameObject[] tileArray, GameObject[] oppositeTileArray, GameObject[] otherTileArray1, GameObject[] otherTileArray2, GameObject accessWall, GameObject oppositeAccessWall, GameObject otherAccessWall1, GameObject otherAccessWall2, ParticleSystem.MainModule pfxMain, ParticleSystem.MainModule oppositePFXMain, ParticleSystem.MainModule otherPFXMain1, ParticleSystem.MainModule otherPFXMain2)
	{
		if (timeWait > 0) {
			yield return new WaitForSeconds (timeWait);
		}

		if (fadeIn) {
			lvlVisible = true;
			FadeAccessWalls (accessWall, pfxMain, fadeIn, fadeTime);

			// With batching, the wait comes only after indices divisible by 5, e.g. after tiles 0,
			// 5, 10 and 15 of a 19-tile array; without it, every tile waits timeOut.
			for (int i = 0; i < tileArray.Length; i++) {
				tileArray [i].layer = 10;
				if (fadeBatches) {
					if (i % 5 == 0) {
						yield return timeOut;
					}
				} else {
					yield return timeOut;
				}
			}
			// One counter walks both side arrays, which works because they are always the
			// left/right or top/bottom pair of equal length.
			for (int i = otherTileArray1.Length - 1; i >= 0; i--) {
				otherTileArray1 [i].layer = 10;
				otherTileArray2 [i].layer = 10;
				if (fadeBatches) {
					if (i % 5 == 0) {
						yield return timeOut;
					}
				} else {
					yield return timeOut;
				}
			}

			FadeAccessWalls (otherAccessWall1, otherPFXMain1, fadeIn, fadeTime);
			FadeAccessWalls (otherAccessWall2, otherPFXMain2, fadeIn, fadeTime);

			for (int i = oppositeTileArray.Length - 1; i >= 0; i--) {
				oppositeTileArray [i].layer = 10;
				if (fadeBatches) {
					if (i % 5 == 0) {
						yield return timeOut;
					}
				} else {
					yield return timeOut;
				}
			}

			FadeAccessWalls (oppositeAccessWall, oppositePFXMain, fadeIn, fadeTime);
		} else if (!fadeIn) {
			FadeAccessWalls (oppositeAccessWall, oppositePFXMain, fadeIn, fadeTime);
			for (int i = 0; i < oppositeTileArray.Length; i++) {
				oppositeTileArray [i].layer = 8;
				if (fadeBatches) {
					if (i % 5 == 0) {
						yield return timeOut;
					}
				} else {
					yield return timeOut;
				}
			}
			FadeAccessWalls (otherAccessWall1, otherPFXMain1, fadeIn, fadeTime);
			FadeAccessWalls (otherAccessWall2, otherPFXMain2, fadeIn, fadeTime);

			for (int i = 0; i < otherTileArray1.Length; i++) {
				otherTileArray1 [i].layer = 8;
				otherTileArray2 [i].layer = 8;
				if (fadeBatches) {
					if (i % 5 == 0) {
						yield return timeOut;
					}
				} else {
					yield return timeOut;
				}
			}
			// The player's exit effect slows after a delay that depends on difficulty, starting
			// before its tiles fade out. Any earlier slow-down is stopped so only one is waiting.
			if (slowDownCoroutine != null) {
				StopCoroutine (slowDownCoroutine);
			}
			slowDownCoroutine = StartCoroutine (SlowDownExitPFX (pfxMain));

			for (int i = tileArray.Length-1; i >= 0; i--) {
				tileArray [i].layer = 8;
				if (fadeBatches) {
					if (i % 5 == 0) {
						yield return timeOut;
					}
				} else {
					yield return timeOut;
				}
			}
			FadeAccessWalls (accessWall, pfxMain, fadeIn, fadeTime);
			lvlVisible = false;
		}
	}

	/// <summary>
	/// Opening a side hides its wall and runs its effect at speed 1; closing restores the wall at
	/// speed 0.3.
	/// </summary>
	private void FadeAccessWalls (GameObject wall, ParticleSystem.MainModule main, bool fadeIn, float fadeTime)
	{
		if (fadeIn) {
			main.startSpeed = 1;
			wall.SetActive (false);
		} else {
			main.startSpeed = 0.3f;
			wall.SetActive (true);
		}
	}

	/// <summary>
	/// Medium waits 0.7 s and Hard 1.2 s before the effect drops to speed 0.3; every other
	/// difficulty drops it at once.
	/// </summary>
	private IEnumerator SlowDownExitPFX (ParticleSystem.MainModule main)
	{
		if (GameManager.INSTANCE.Difficulty.Equals (GameManager.EnumDifficulty.Easy)) {
		} else if (GameManager.INSTANCE.Difficulty.Equals (GameManager.EnumDifficulty.Medium)) {
			yield return new WaitForSeconds (0.7f);
		} else if (GameManager.INSTANCE.Difficulty.Equals (GameManager.EnumDifficulty.Hard)) {
			yield return new WaitForSeconds (1.2f);
		}
		main.startSpeed = 0.3f;
	}

	/// <summary>
	/// Shuts the level at once instead of fading. A null accessWalls means no fade has run. Restart
	/// rebuilds the pickups from the plan arrays, which DestroyLevel clears.
	/// </summary>
	public void ResetLevel (bool restart)
	{
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		if (accessWalls != null && lvlVisible) {
			for (int i = 0; i < instantiatedTilesBottom.Length; i++) {
				instantiatedTilesBottom [i].layer = 8;
				instantiatedTilesTop [i].layer = 8;
			}
			for (int i = 0; i < instantiatedTilesLeft.Length; i++) {
				instantiatedTilesLeft [i].layer = 8;
				instantiatedTilesRight [i].layer = 8;
			}
			for (int i = 0; i < 4; i++) {
				accessWalls [i].SetActive (true);
				exitPFXMain [i].startSpeed = 0.3f;
			}
		}
		if (restart) {
			for (int i = 0; i < pickupsList.Count; i++) {
				Destroy (pickupsList [i]);
			}
			pickupsList.Clear ();
			InstantiatePickUps ();
		}
	}

	/// <summary>
	/// Nulling the plan and tile arrays makes the next Construct allocate fresh ones for its size.
	/// The tile loops read those arrays, so this must follow a Construct. StopAllCoroutines ends
	/// any fade or slow-down before its tiles are destroyed.
	/// </summary>
	public void DestroyLevel ()
	{
		tilesBottom = null;
		tilesTop = null;
		tilesRight = null;
		tilesLeft = null;

		StopAllCoroutines ();

		for (int i = 0; i < instantiatedTilesBottom.Length; i++) {
			Destroy (instantiatedTilesBottom [i]);
			Destroy (instantiatedTilesTop [i]);
		}
		instantiatedTilesBottom = null;
		instantiatedTilesTop = null;
		for (int i = 0; i < instantiatedTilesRight.Length; i++) {
			Destroy (instantiatedTilesRight [i]);
			Destroy (instantiatedTilesLeft [i]);
		}
		instantiatedTilesRight = null;
		instantiatedTilesLeft = null;

		for (int i = 0; i < exits.Count; i++) {
			Destroy (exits [i]);
		}
		exits.Clear ();

		for (int i = 0; i < pickupsList.Count; i++) {
			Destroy (pickupsList [i]);
		}
		pickupsList.Clear ();
	}

}
