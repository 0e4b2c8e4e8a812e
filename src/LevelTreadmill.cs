/*
 * Builds an endless path of unit tiles one step at a time ahead of the player and deletes it from
 * behind, so only a short moving strip exists at any moment. Construct lays a 2x2 start platform
 * and schedules StartGame, which opens an exit from the platform and starts the LevelRunning
 * coroutine. Each pass of that loop picks a clear direction with NextTilePosition, reshapes the
 * current end tile with ChangeSecondTile, appends a new end with PlaceNewTile and trims the tail
 * with RemoveLastTile. Obstacle runs reuse the same calls but hold one direction via
 * ProgressTilePosition and add pooled trampolines and walls. tileList, nextTilePos, oldDirection
 * and newDirection are the state those calls pass between them, and RestartLevel tears all of it
 * down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Directions are encoded as 0 = +z (forward), 1 = +x (right), 2 = -z (back) and 3 = -x (left)
/// throughout, matching the offsets in NextTilePosition and ProgressTilePosition.
/// </summary>
public class LevelTreadmill : MonoBehaviour
{
    /// <summary>
    /// Path pieces: a straight, an angle for turns, and a U piece used as the closed end at both
    /// the head and the tail of the path. The edge variants are used only for the start platform.
    /// </summary>
    [SerializeField]
    private GameObject tileStraight, tileStraightEdge1, tileStraightEdge2, tileAngle, tileAngleEdge, tileUPiece;  

    /// <summary>
    /// Prefabs for obstacle props; instances are pooled in the trampolines and hurdles stacks
    /// instead of being destroyed.
    /// </summary>
    [SerializeField]
    private GameObject trampolinePrefab, wallNarrowPrefab;          

    /// <summary>
    /// Handle of the running LevelRunning coroutine, null when none runs; StartGame checks it and
    /// RestartLevel stops and clears it.
    /// </summary>
    private Coroutine levelRunning;

    /// <summary>
    /// startTile picks which of the four platform corners gets the exit (0-3), and startSide picks
    /// which of its two outward edges (0-1); both are rolled in Construct and read by StartGame and
    /// PrepareStartPlatformRemoval.
    /// </summary>
    private int startTile, startSide;                               
    /// <summary>
    /// pauseTime is the default wait between tiles in seconds; startDelay is how long Construct
    /// waits before StartGame opens the exit.
    /// </summary>
    private float pauseTime = 0.75f, startDelay = 3f;               
    private bool run = true;                                        

    /// <summary>
    /// Corner cells of the 2x2 start platform at y 0; index i here matches startPlatformRot[i] and
    /// startPlatform[i].
    /// </summary>
    private Vector3[] startPlatformPos = { new Vector3(0, 0, 1),
                                           new Vector3(1, 0, 1),
                                           new Vector3(1, 0, 0),
                                           new Vector3(0, 0, 0) };
    /// <summary>
    /// Rotations of the four corner pieces in Construct; StartGame also reuses them to orient the
    /// straight edge piece that replaces the exit corner.
    /// </summary>
    private Vector3[] startPlatformRot = { new Vector3(0,   0,  0),
                                           new Vector3(0,  90,  0),
                                           new Vector3(0, 180,  0),
                                           new Vector3(0, 270,  0) };
    /// <summary>
    /// Rotation of a U piece, indexed by direction; adding 180 degrees about y turns it into the
    /// cap used at the tail (see RemoveLastTile and RemoveStartPlatformTile).
    /// </summary>
    private Vector3[] uPieceRotations  = { new Vector3(0, 180,  0),
                                           new Vector3(0, 270,  0),
                                           new Vector3(0,   0,  0),
                                           new Vector3(0,  90,  0) };

    /// <summary>
    /// Live platform pieces; entries are replaced in place while the platform is converted and then
    /// destroyed one by one.
    /// </summary>
    private GameObject[] startPlatform = new GameObject[4];

    /// <summary>
    /// The path from tail (index 0) to head (last index). In steady state it holds maxTiles
    /// entries, because PlaceNewTile appends one and RemoveLastTile then drops the oldest.
    /// </summary>
    private List<TileAndDirection> tileList = new List<TileAndDirection>();

    /// <summary>
    /// maxTiles is the path length kept after trimming. The other lengths are the tile counts an
    /// obstacle occupies; NextTilePosition uses them as the clear distance to check ahead, and
    /// several LevelRunning branches loop length + 2 times. obstacleFrequency is the chance out of
    /// 10 that an obstacle is scheduled after each pass.
    /// </summary>
    private int maxTiles = 7,
                obstacleFrequency = 1,
                simpleTrampolineLength = 5,
                trampolineGapLength = 7,
                dropLength = 3,
                hurdleLength = 4,
                stepLength = 3,
                rampUpLength = 3,
                rampDownLength = 1;

    private enum Obstacle {
        None,
        SimpleTrampoline,       
        TrampolineGap,         
        Drop,
        Hurdle,
        Step,
        RampUp,
        RampDown
    }
    /// <summary>
    /// Kinds of pooled prop; SetGameObject handles Trampoline and Hurdle.
    /// </summary>
    private enum ObstacleComponent
    {
        Trampoline,
        Hurdle,
        Ramp
    }

    /// <summary>
    /// Set at the end of each LevelRunning pass and read by the next pass and by NextTilePosition;
    /// each obstacle branch resets it to None when it finishes.
    /// </summary>
    private Obstacle obstacle;

    /// <summary>
    /// Cached wait reused by every yield in LevelRunning. PauseBetweenTiles replaces it, and the
    /// next yield picks up the new instance.
    /// </summary>
    WaitForSeconds pauseBetweenTiles;

    /// <summary>
    /// Where the next tile goes. NextTilePosition sets it one step from the head; obstacle branches
    /// then move it with ProgressTilePosition and change y for height changes.
    /// </summary>
    private Vector3 nextTilePos;
    /// <summary>
    /// newDirection is the direction of the step being built. oldDirection is the direction of the
    /// current head tile, so ChangeSecondTile can tell a straight step from a turn.
    /// </summary>
    private int newDirection;
    private int oldDirection;

    /// <summary>
    /// Tiles built since the last restart, including the first exit tile; it drives obstacle choice
    /// and the rise in obstacleFrequency.
    /// </summary>
    private int tileCount;

    /// <summary>
    /// Inactive props returned by ReturnGameObject; SetGameObject reuses them before it
    /// instantiates new ones.
    /// </summary>
    private Stack<GameObject> trampolines = new Stack<GameObject>();
    private Stack<GameObject> hurdles = new Stack<GameObject>();

    /// <summary>
    /// Set by PrepareStartPlatformRemoval. indexSequence is the order in which startPlatform
    /// entries are removed, ending with the exit corner. uPieceRotationSequence gives the
    /// uPieceRotations index for the cap placed at each step, and startPlatRemovalDirection decides
    /// whether the straight piece is turned 90 degrees.
    /// </summary>
    private int[] indexSequence;
    private int[] uPieceRotationSequence;
    private int startPlatRemovalDirection;

    /// <summary>
    /// True once NextTilePosition has found a direction clear for the whole obstacle; while it is
    /// set, obstacle branches skip NextTilePosition and keep going straight.
    /// </summary>
    private bool obstaclePlanned;

    /// <summary>
    /// One path cell: its current GameObject (swapped as the cell changes shape), the direction the
    /// path leaves it, whether it is tilted as a ramp, and the props that stand on it so they can
    /// be pooled when the cell is trimmed.
    /// </summary>
    class TileAndDirection
    {
        public TileAndDirection(GameObject tile, int direction)
        {
            Tile = tile;
            Direction = direction;
            // Only the ramp branches of LevelRunning set this; RemoveLastTile reads it to tilt the
            // tail cap the same way.
            Ramp = false;
        }
        public GameObject Tile { get; set; }
        public int Direction { get; set; }
        public bool Ramp { get; set; }

        /// <summary>
        /// Created on the first add, so a cell without props returns null from ObstacleComponents
        /// and callers check for that.
        /// </summary>
        private List<GameObject> obstacleComponents;

        public void AddObstacleComponent(GameObject go)
        {
            if (obstacleComponents == null)
            {
                obstacleComponents = new List<GameObject>();
            }
            obstacleComponents.Add(go);
        }
        public List<GameObject> ObstacleComponents()
        {
            return obstacleComponents;
        }
    }

    /// <summary>
    /// Caches the default 0.75 s wait; a later Sensitivity call replaces it.
    /// </summary>
    void Start()
    {
        PauseBetweenTiles(pauseTime);
    }

    /// <summary>
    /// Entry point: lays four corner pieces as a 2x2 platform, rolls the exit corner and side, and
    /// schedules StartGame after startDelay seconds. RestartLevel cancels that pending call if it
    /// has not fired yet.
    /// </summary>
    public void Construct()
    {
        for (int i = 0; i < startPlatform.Length; i++)
        {
            startPlatform[i] = Instantiate(tileAngleEdge, startPlatformPos[i], Quaternion.Euler(startPlatformRot[i]));
        }
        // Integer Random.Range excludes its upper bound, so startTile is 0-3 and startSide is 0-1.
        startTile = Random.Range(0, 4);
        startSide = Random.Range(0, 2);

        // Done here because RemoveLastTile needs the sequences as soon as the path reaches four
        // tiles.
        PrepareStartPlatformRemoval();

        Invoke("StartGame", startDelay);
    }

    /// <summary>
    /// Turns the chosen corner into a straight edge piece open on the exit side and puts the first
    /// U piece just outside it. For example, startTile 0 at (0,0,1) with startSide 0 opens to the
    /// left, so the first tile goes to (-1,0,1) with direction 3; with startSide 1 it goes forward
    /// to (0,0,2) with direction 0.
    /// </summary>
    private void StartGame()
    {
        GameObject tile = null;
        int direction = 0;
        switch (startTile) {
            case 0:
                if (startSide == 0)
                {
                    Destroy(startPlatform[0]);
                    startPlatform[0] = Instantiate(tileStraightEdge1, startPlatformPos[0], Quaternion.Euler(startPlatformRot[1]));
                    tile = Instantiate(tileUPiece, startPlatformPos[0] + Vector3.left, Quaternion.Euler(uPieceRotations[3]));
                    direction = 3;
                } else {
                    Destroy(startPlatform[0]);
                    startPlatform[0] = Instantiate(tileStraightEdge2, startPlatformPos[0], Quaternion.Euler(startPlatformRot[0]));
                    tile = Instantiate(tileUPiece, startPlatformPos[0] + Vector3.forward, Quaternion.Euler(uPieceRotations[0]));
                    direction = 0;
                }
                break;
            case 1:
                if (startSide == 0)
                {
                    Destroy(startPlatform[1]);
                    startPlatform[1] = Instantiate(tileStraightEdge1, startPlatformPos[1], Quaternion.Euler(startPlatformRot[2]));
                    tile = Instantiate(tileUPiece, startPlatformPos[1] + Vector3.forward, Quaternion.Euler(uPieceRotations[0]));
                    direction = 0;
                } else {
                    Destroy(startPlatform[1]);
                    startPlatform[1] = Instantiate(tileStraightEdge2, startPlatformPos[1], Quaternion.Euler(startPlatformRot[1]));
                    tile = Instantiate(tileUPiece, startPlatformPos[1] + Vector3.right, Quaternion.Euler(uPieceRotations[1]));
                    direction = 1;
                }
                break;
            case 2:
                if (startSide == 0)
                {
                    Destroy(startPlatform[2]);
                    startPlatform[2] = Instantiate(tileStraightEdge1, startPlatformPos[2], Quaternion.Euler(startPlatformRot[3]));
                    tile = Instantiate(tileUPiece, startPlatformPos[2] + Vector3.right, Quaternion.Euler(uPieceRotations[1]));
                    direction = 1;
                } else {
                    Destroy(startPlatform[2]);
                    startPlatform[2] = Instantiate(tileStraightEdge2, startPlatformPos[2], Quaternion.Euler(startPlatformRot[2]));
                    tile = Instantiate(tileUPiece, startPlatformPos[2] + Vector3.back, Quaternion.Euler(uPieceRotations[2]));
                    direction = 2;
                }
                break;
            case 3:
                if (startSide == 0)
                {
                    Destroy(startPlatform[3]);
                    startPlatform[3] = Instantiate(tileStraightEdge1, startPlatformPos[3], Quaternion.Euler(startPlatformRot[0]));
                    tile = Instantiate(tileUPiece, startPlatformPos[3] + Vector3.back, Quaternion.Euler(uPieceRotations[2]));
                    direction = 2;
                }
                else
                {
                    Destroy(startPlatform[3]);
                    startPlatform[3] = Instantiate(tileStraightEdge2, startPlatformPos[3], Quaternion.Euler(startPlatformRot[3]));
                    tile = Instantiate(tileUPiece, startPlatformPos[3] + Vector3.left, Quaternion.Euler(uPieceRotations[3]));
                    direction = 3;
                }
                break;
        }
        // This U piece is the head of the path and the cell NextTilePosition measures from.
        tileList.Add(new TileAndDirection(tile, direction));
        AnotherTileBuilt();

        // ChangeSecondTile compares against this on the first pass to decide whether the first
        // tile becomes straight or a turn.
        oldDirection = direction;

        // Guards against starting a second loop if StartGame runs again while one is active.
        if (levelRunning == null)
        {
            levelRunning = StartCoroutine(LevelRunning());
        }
    }

    /// <summary>
    /// Main generation loop, with one pass per plain tile or per whole obstacle run. Each tile step
    /// follows the order ChangeSecondTile, PlaceNewTile, RemoveLastTile. The head must be reshaped
    /// using oldDirection before PlaceNewTile overwrites it, and trimming comes after the append so
    /// the count test sees the new length. After each pass the loop may schedule the next obstacle.
    /// </summary>
    private IEnumerator LevelRunning()
    {
        while (run)
        {
            if (obstacle.Equals(Obstacle.None))
            {
                // With no obstacle, each pass is one wait and one tile in a freshly chosen
                // direction.
                yield return pauseBetweenTiles;

                NextTilePosition();

                ChangeSecondTile();
                PlaceNewTile();
                RemoveLastTile();
            }
            else if (obstacle.Equals(Obstacle.SimpleTrampoline))
            {
                for (int i = 0; i < simpleTrampolineLength; i++)
                {
                    yield return pauseBetweenTiles;

                    // Only the first step searches for a direction, using the obstacle length.
                    // Once obstaclePlanned is set, later steps reuse newDirection and the position
                    // advanced by ProgressTilePosition, so the run is straight.
                    if (!obstaclePlanned)
                    {
                        NextTilePosition();
                    }

                    ChangeSecondTile();
                    PlaceNewTile();
                    RemoveLastTile();

                    // The trampoline goes on the second tile of the run; nextTilePos still equals
                    // the tile just placed because ProgressTilePosition has not run yet.
                    if (i == 1)
                    {
                        SetGameObject(ObstacleComponent.Trampoline);
                    }

                    // Advances to the cell after the one just placed, for the next step of the
                    // run.
                    ProgressTilePosition();
                }
                obstacle = Obstacle.None;
                obstaclePlanned = false;
            }
            else if (obstacle.Equals(Obstacle.TrampolineGap))
            {
                for (int i = 0; i < trampolineGapLength; i++)
                {
                    yield return pauseBetweenTiles;

                    if (!obstaclePlanned)
                    {
                        NextTilePosition();
                    }

                    ChangeSecondTile();
                    PlaceNewTile();
                    RemoveLastTile();

                    // On the fourth tile a trampoline is placed and the position advances two
                    // cells instead of one. If that tile sits at cell k, the next one lands at k +
                    // 2, leaving one empty cell.
                    if (i != 3)
                    {
                        ProgressTilePosition();
                    } else
                    {
                        SetGameObject(ObstacleComponent.Trampoline);

                        for (int j = 0; j < 2 /*JUMP LENGTH*/; j++)
                        {
                            ProgressTilePosition();
                        }
                    }
                }
                obstacle = Obstacle.None;
                obstaclePlanned = false;
            }
            else if (obstacle.Equals(Obstacle.Drop))
            {
                // dropLength + 2 = 5 tiles. The drop is applied after the second tile, so the
                // first two stay at the old height and the remaining three sit lower.
                for (int i = 0; i < dropLength+2; i++)
                {
                    yield return pauseBetweenTiles;

                    if (!obstaclePlanned)
                    {
                        NextTilePosition();
                    }

                    ChangeSecondTile();
                    PlaceNewTile();
                    RemoveLastTile();

                    if (i == 1)
                    {
                        // Integer Random.Range(1,4) gives 1, 2 or 3, so the rest of the run sits 1
                        // to 3 units lower. Later plain tiles keep the new height because
                        // NextTilePosition measures from the head's position.
                        nextTilePos.y += Random.Range(1,4)*-1;
                    }

                    ProgressTilePosition();
                }
                obstacle = Obstacle.None;
                obstaclePlanned = false;
            }
            else if (obstacle.Equals(Obstacle.Hurdle))
            {
                // One to three hurdles. The run is one lead-in tile, hurdleLength - 2 = 2 tiles
                // per hurdle, and one closing tile; for example, 3 hurdles give 1 + 6 + 1 = 8
                // tiles.
                int hurdleCount = Random.Range(1, 4);

                yield return pauseBetweenTiles;

                // Only this first tile searches for a direction; the rest continue straight.
                NextTilePosition();

                ChangeSecondTile();
                PlaceNewTile();
                RemoveLastTile();

                ProgressTilePosition();

                for (int i = 0; i < hurdleCount; i++)
                {
                    for (int j = 0; j < (hurdleLength - 2); j++)
                    {
                        yield return pauseBetweenTiles;

                        ChangeSecondTile();
                        PlaceNewTile();
                        RemoveLastTile();

                        // Each hurdle pair starts with a trampoline and a wall on the same cell.
                        if (j == 0)
                        {
                            SetGameObject(ObstacleComponent.Trampoline);
                            SetGameObject(ObstacleComponent.Hurdle);
                        }

                        ProgressTilePosition();
                    }
                }

                // Closing tile. No ProgressTilePosition follows it because the next pass starts
                // with NextTilePosition, which reads the head's position.
                yield return pauseBetweenTiles;

                ChangeSecondTile();
                PlaceNewTile();
                RemoveLastTile();

                obstacle = Obstacle.None;
                obstaclePlanned = false;
            }
            else if (obstacle.Equals(Obstacle.Step))
            {
                for (int i = 0; i < stepLength + 2; i++)
                {
                    yield return pauseBetweenTiles;

                    if (!obstaclePlanned)
                    {
                        NextTilePosition();
                    }

                    ChangeSecondTile();
                    PlaceNewTile();
                    RemoveLastTile();

                    // The trampoline sits on the second tile, and every later tile of the run is
                    // one unit higher.
                    if (i == 1)
                    {
                        SetGameObject(ObstacleComponent.Trampoline);
                        nextTilePos.y += 1;
                    }

                    ProgressTilePosition();
                }
                obstacle = Obstacle.None;
                obstaclePlanned = false;
            }
            else if (obstacle.Equals(Obstacle.RampUp))
            {
                for (int i = 0; i < rampUpLength + 2; i++)
                {
                    yield return pauseBetweenTiles;

                    if (!obstaclePlanned)
                    {
                        NextTilePosition();
                    }

                    ChangeSecondTile();
                    PlaceNewTile();
                    RemoveLastTile();

                    // Climbs one unit in two parts: 0.48245 after the trampoline tile and 0.51755
                    // after the ramp tile, which add up to exactly 1.0.
                    if (i == 1)
                    {
                        SetGameObject(ObstacleComponent.Trampoline);
                        nextTilePos.y += 0.48245f;                        
                    }
                    else if (i == 2)
                    {
                        // The third tile, already placed at the partial height, is tilted 45
                        // degrees about x and stretched along z into a ramp. ChangeSecondTile
                        // keeps this tilt when the next tile continues straight, since it copies
                        // rotation and scale for straight pieces.
                        Vector3 newRot = tileList[tileList.Count - 1].Tile.transform.rotation.eulerAngles;
                        newRot += (Vector3.right * 45);
                        tileList[tileList.Count - 1].Tile.transform.rotation = Quaternion.Euler(newRot);
                        tileList[tileList.Count - 1].Tile.transform.localScale = new Vector3(1, 1, 1.514214f);
                        tileList[tileList.Count - 1].Ramp = true;
                        nextTilePos.y += 0.51755f;
                    }                    

                    ProgressTilePosition();
                }
                obstacle = Obstacle.None;
                obstaclePlanned = false;
            }
            else if (obstacle.Equals(Obstacle.RampDown))
            {
                // The run length is rolled here as 1 to 3 ramp tiles plus two flat ones;
                // rampDownLength only sets the distance NextTilePosition checks.
                int rampLength = Random.Range(1,4);

                for (int i = 0; i < rampLength + 2; i++)
                {
                    yield return pauseBetweenTiles;

                    if (!obstaclePlanned)
                    {
                        NextTilePosition();
                    }

                    ChangeSecondTile();
                    PlaceNewTile();
                    RemoveLastTile();

                    // Each of the first rampLength tiles is lowered by 0.51755, tilted -45 degrees
                    // about x and stretched, and the next cell drops a full unit. For example,
                    // rampLength 2 gives two ramps, then two flat tiles 2 units below the start.
                    if (i < rampLength)
                    {
                        tileList[tileList.Count - 1].Tile.transform.position = tileList[tileList.Count - 1].Tile.transform.position - new Vector3(0, 0.51755f, 0);
                        Vector3 newRot = tileList[tileList.Count - 1].Tile.transform.rotation.eulerAngles;
                        newRot += (Vector3.left * 45);
                        tileList[tileList.Count - 1].Tile.transform.rotation = Quaternion.Euler(newRot);
                        tileList[tileList.Count - 1].Tile.transform.localScale = new Vector3(1, 1, 1.514214f);
                        tileList[tileList.Count - 1].Ramp = true;
                        nextTilePos.y -= 1;
                    }

                    ProgressTilePosition();
                }
                obstacle = Obstacle.None;
                obstaclePlanned = false;
            }            

            // After 20 tiles, each pass has an obstacleFrequency in 10 chance of scheduling an
            // obstacle for the next pass. Below 60 tiles only simple trampolines are chosen; after
            // that, one of six kinds is chosen with equal odds.
            if (tileCount > 20 && Random.Range(0, 10) < obstacleFrequency)
            {
                if (tileCount < 60)
                {
                    obstacle = Obstacle.SimpleTrampoline;
                } else
                {
                    switch (Random.Range(0, 6))
                    {
                        case 0:
                            obstacle = Obstacle.TrampolineGap;
                            break;
                        case 1:
                            obstacle = Obstacle.Drop;
                            break;
                        case 2:
                            obstacle = Obstacle.Hurdle;
                            break;
                        case 3:
                            obstacle = Obstacle.Step;
                            break;
                        case 4:
                            obstacle = Obstacle.RampUp;
                            break;
                        case 5:
                            obstacle = Obstacle.RampDown;
                            break;
                        default:
                            break;
                    }
                }
            }

            // Raises the obstacle chance by one tenth at every 100 tiles, up to 10 in 10. The test
            // runs once per pass, after a whole obstacle run.
            if (tileCount % 100 == 0 && obstacleFrequency < 10)
            {
                obstacleFrequency++;
            }
        }
    }

    /// <summary>
    /// Reshapes the current head, which was placed as a U piece, now that the next step's direction
    /// is known. The same direction gives a straight piece with the old rotation and scale, keeping
    /// any ramp tilt; a turn gives an angle piece rotated for that pair of directions. Only
    /// straight-on and the two perpendicular turns have cases. Finally it records newDirection as
    /// the direction leaving this cell.
    /// </summary>
    private void ChangeSecondTile()
    {
        if (tileList.Count > 0)
        {
            // Destroy only takes effect at the end of the frame, so this transform stays readable
            // for the copies below.
            Transform oldTile = tileList[tileList.Count - 1].Tile.transform;
            Destroy(tileList[tileList.Count - 1].Tile);

            switch (oldDirection)
            {
                case 0:
                    switch (newDirection)
                    {
                        case 0:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileStraight, oldTile.position, oldTile.rotation);
                            tileList[tileList.Count - 1].Tile.transform.localScale = oldTile.localScale;
                            break;
                        case 1:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.zero));
                            break;
                        case 3:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.up * 90));
                            break;
                        default:
                            break;
                    }
                    break;
                case 1:
                    switch (newDirection)
                    {
                        case 0:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.up * 180));
                            break;
                        case 1:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileStraight, oldTile.position, oldTile.rotation);
                            tileList[tileList.Count - 1].Tile.transform.localScale = oldTile.localScale;
                            break;
                        case 2:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.up * 90));
                            break;
                        default:
                            break;
                    }
                    break;
                case 2:
                    switch (newDirection)
                    {
                        case 1:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.down * 90));
                            break;
                        case 2:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileStraight, oldTile.position, oldTile.rotation);
                            tileList[tileList.Count - 1].Tile.transform.localScale = oldTile.localScale;
                            break;
                        case 3:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.up * 180));
                            break;
                        default:
                            break;
                    }
                    break;
                case 3:
                    switch (newDirection)
                    {
                        case 0:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.down * 90));
                            break;
                        case 2:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileAngle, oldTile.position, Quaternion.Euler(Vector3.zero));
                            break;
                        case 3:
                            tileList[tileList.Count - 1].Tile = Instantiate(tileStraight, oldTile.position, oldTile.rotation);
                            tileList[tileList.Count - 1].Tile.transform.localScale = oldTile.localScale;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        tileList[tileList.Count - 1].Direction = newDirection;
    }

    /// <summary>
    /// Appends a U piece at nextTilePos facing newDirection as the new head, counts it, and makes
    /// newDirection the old direction for the next ChangeSecondTile.
    /// </summary>
    private void PlaceNewTile()
    {        
        tileList.Add(new TileAndDirection(Instantiate(tileUPiece, nextTilePos, Quaternion.Euler(uPieceRotations[newDirection])), newDirection));
        AnotherTileBuilt();

        oldDirection = newDirection;
    }

    /// <summary>
    /// Keeps the path at maxTiles. Over the limit, the tail cell is destroyed, its props are
    /// returned to the pools, and the new tail is rebuilt as a U piece turned 180 degrees so it
    /// closes the back end. While the path is 4 to 7 tiles long, it instead removes one start
    /// platform piece per tile, with count - 4 giving steps 0 to 3.
    /// </summary>
    private void RemoveLastTile()
    {
        if (tileList.Count > maxTiles)
        {
            Destroy(tileList[0].Tile);
            if(tileList[0].ObstacleComponents() != null && tileList[0].ObstacleComponents().Count > 0)
            {
                // Each prop goes back to its pool and its slot is cleared before the cell is
                // removed.
                for (int i = 0; i < tileList[0].ObstacleComponents().Count; i++)
                {
                    ReturnGameObject(tileList[0].ObstacleComponents()[i]);
                    tileList[0].ObstacleComponents()[i] = null;
                }                
            }            
            tileList[0] = null;
            tileList.RemoveAt(0);

            Transform oldTile = tileList[0].Tile.transform;
            Destroy(tileList[0].Tile);
            // The rotation is the cell's direction plus 180 degrees about y, so the closed side
            // faces back along the path.
            tileList[0].Tile = Instantiate(tileUPiece, oldTile.position, Quaternion.Euler(uPieceRotations[tileList[0].Direction] + (Vector3.up * 180)));

            // A ramp tail keeps its tilt: the copied x angle is negated because the cap is turned
            // 180 degrees, and the stretched scale is kept.
            if (tileList[0].Ramp)
            {
                Vector3 newRot = oldTile.rotation.eulerAngles;
                newRot.x = -newRot.x;
                newRot.y += 180;
                tileList[0].Tile.transform.rotation = Quaternion.Euler(newRot);
                tileList[0].Tile.transform.localScale = oldTile.localScale;
            }
        } else if (tileList.Count > (maxTiles-4))
        {
            RemoveStartPlatformTile(tileList.Count - (maxTiles - 3));
        }
    }

    /// <summary>
    /// Chooses the direction of the next tile. Directions are tried in random order, each at most
    /// once, and for a candidate one step from the head it casts five rays: ahead for obstacleSize
    /// units, and sideways and diagonally ahead for one unit. A candidate is taken only if all five
    /// rays are clear of colliders (score 5); it then sets nextTilePos and newDirection, plus
    /// obstaclePlanned when an obstacle is pending. If all four directions fail, the loop ends with
    /// those values left as they were.
    /// </summary>
    private void NextTilePosition()
    {
        int direction = 0;
        Vector3 currentPos = tileList[tileList.Count - 1].Tile.transform.position;
        Vector3 nextPos = Vector3.zero;
        bool[] directionUsed = { false, false, false, false };
        int dirUsedCount = 0;

        // How far ahead the path must be clear: 1 for a plain tile, otherwise the obstacle's
        // length.
        int obstacleSize = 1;
        switch (obstacle)
        {
            case Obstacle.None:
                obstacleSize = 1;
                break;
            case Obstacle.SimpleTrampoline:
                obstacleSize = simpleTrampolineLength;
                break;
            case Obstacle.TrampolineGap:
                obstacleSize = trampolineGapLength;
                break;
            case Obstacle.Drop:
                obstacleSize = dropLength;
                break;
            case Obstacle.Hurdle:
                obstacleSize = hurdleLength;
                break;
            case Obstacle.Step:
                obstacleSize = stepLength;
                break;
            case Obstacle.RampUp:
                obstacleSize = rampUpLength;
                break;
            case Obstacle.RampDown:
                obstacleSize = rampDownLength;
                break;
            default:
                break;
        }

        while (true)
        {
            // A repeat of an already tried direction scores 0 and leaves dirUsedCount unchanged,
            // so the loop simply rolls again.
            direction = Random.Range(0, 4);

            int tileEnvironmentScore = 0;

            switch (direction)
            {
                case 0:
                    if (!directionUsed[0])
                    {
                        nextPos = currentPos + Vector3.forward;

                        if (!Physics.Raycast(new Ray(nextPos, Vector3.forward), obstacleSize))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.right), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.left), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        // Ray normalizes its direction, so the diagonal rays reach one unit along
                        // the diagonal, about 0.71 on each axis.
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(1, 0, 1)), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(-1, 0, 1)), 1))
                        {
                            tileEnvironmentScore++;
                        }

                        directionUsed[0] = true;
                        dirUsedCount++;
                    }
                    break;
                case 1:
                    if (!directionUsed[1])
                    {
                        nextPos = currentPos + Vector3.right;

                        if (!Physics.Raycast(new Ray(nextPos, Vector3.forward), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.right), obstacleSize))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.back), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(1, 0, 1)), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(1, 0, -1)), 1))
                        {
                            tileEnvironmentScore++;
                        }

                        directionUsed[1] = true;
                        dirUsedCount++;
                    }
                    break;
                case 2:
                    if (!directionUsed[2])
                    {
                        nextPos = currentPos + Vector3.back;

                        if (!Physics.Raycast(new Ray(nextPos, Vector3.back), obstacleSize))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.right), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.left), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(1, 0, -1)), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(-1, 0, -1)), 1))
                        {
                            tileEnvironmentScore++;
                        }

                        directionUsed[2] = true;
                        dirUsedCount++;
                    }
                    break;
                case 3:
                    if (!directionUsed[3])
                    {
                        nextPos = currentPos + Vector3.left;

                        if (!Physics.Raycast(new Ray(nextPos, Vector3.forward), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.back), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, Vector3.left), obstacleSize))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(-1, 0, 1)), 1))
                        {
                            tileEnvironmentScore++;
                        }
                        if (!Physics.Raycast(new Ray(nextPos, new Vector3(-1, 0, -1)), 1))
                        {
                            tileEnvironmentScore++;
                        }

                        directionUsed[3] = true;
                        dirUsedCount++;
                    }
                    break;
                default:
                    break;
            }                        

            if (tileEnvironmentScore == 5)
            {
                nextTilePos = nextPos;
                newDirection = direction;
                if (!obstacle.Equals(Obstacle.None))
                {
                    obstaclePlanned = true;
                }
                break;
            }
            // All four directions were tried without finding a clear one.
            if(dirUsedCount == 4)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Moves nextTilePos one cell along newDirection and keeps y, so obstacle runs continue in a
    /// straight line at whatever height the branch set.
    /// </summary>
    private void ProgressTilePosition()
    {
        switch (newDirection)
        {
            case 0:
                nextTilePos += Vector3.forward;
                break;
            case 1:
                nextTilePos += Vector3.right;
                break;
            case 2:
                nextTilePos += Vector3.back;
                break;
            case 3:
                nextTilePos += Vector3.left;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Called once per tile placed, including the first exit tile.
    /// </summary>
    private void AnotherTileBuilt()
    {
        tileCount++;
        LevelManager.INSTANCE.ChangeScore(false, 1);
    }

    /// <summary>
    /// Allocates one WaitForSeconds that every yield reuses until it is replaced.
    /// </summary>
    private void PauseBetweenTiles(float seconds)
    {        
        pauseBetweenTiles = new WaitForSeconds(seconds);
    }

    /// <summary>
    /// Fills the removal sequences for the chosen exit. Each indexSequence walks the other three
    /// corners and ends at the exit corner, and startPlatRemovalDirection equals the exit direction
    /// StartGame uses. For startTile 0 and startSide 0, the corners go 3, 2, 1, then 0, with the
    /// exit to the left.
    /// </summary>
    private void PrepareStartPlatformRemoval()
    {
        switch (startTile)
        {
            case 0:
                if (startSide == 0)
                {
                    indexSequence = new int[] {3, 2, 1, 0};
                    uPieceRotationSequence = new int[] { 2, 1, 1 };
                    startPlatRemovalDirection = 3;
                } else {
                    indexSequence = new int[] { 1, 2, 3, 0 };
                    uPieceRotationSequence = new int[] { 1, 2, 2 };
                    startPlatRemovalDirection = 0;
                }
                break;
            case 1:
                if (startSide == 0)
                {
                    indexSequence = new int[] { 0, 3, 2, 1 };
                    uPieceRotationSequence = new int[] { 3, 2, 2 };
                    startPlatRemovalDirection = 0;
                }
                else
                {
                    indexSequence = new int[] { 2, 3, 0, 1 };
                    uPieceRotationSequence = new int[] { 2, 3, 3 };
                    startPlatRemovalDirection = 1;
                }
                break;
            case 2:
                if (startSide == 0)
                {
                    indexSequence = new int[] { 1, 0, 3, 2 };
                    uPieceRotationSequence = new int[] { 0, 3, 3 };
                    startPlatRemovalDirection = 1;
                }
                else
                {
                    indexSequence = new int[] { 3, 0, 1, 2 };
                    uPieceRotationSequence = new int[] { 3, 0, 0 };
                    startPlatRemovalDirection = 2;
                }
                break;
            case 3:
                if (startSide == 0)
                {
                    indexSequence = new int[] { 2, 1, 0, 3 };
                    uPieceRotationSequence = new int[] { 1, 0, 0 };
                    startPlatRemovalDirection = 2;
                }
                else
                {
                    indexSequence = new int[] { 0, 1, 2, 3 };
                    uPieceRotationSequence = new int[] { 0, 1, 1 };
                    startPlatRemovalDirection = 3;
                }
                break;
            default:
                indexSequence = new int[] { 0, 1, 2, 3 };
                uPieceRotationSequence = new int[] { 0, 1, 1 };
                break;
        }
    }

    /// <summary>
    /// Step i (0-3) of dismantling the platform as the path grows, called from RemoveLastTile. It
    /// destroys corner indexSequence[i] and caps the next corner in the sequence with a U piece, so
    /// the platform shrinks toward the exit. Step 3 removes the exit corner itself and caps the
    /// path's tail instead.
    /// </summary>
    private void RemoveStartPlatformTile(int i)
    {
        Destroy(startPlatform[indexSequence[i]]);

        // The first step also rebuilds the rest. The exit corner becomes a plain straight piece,
        // turned 90 degrees when the exit runs along x (directions 1 and 3); the next corner
        // becomes the U cap; and the one after becomes an angle piece with the rotation of the
        // corner piece it replaces.
        if (i == 0)
        {
            Destroy(startPlatform[indexSequence[indexSequence.Length - 1]]);
            startPlatform[indexSequence[indexSequence.Length - 1]] = Instantiate(tileStraight, startPlatformPos[indexSequence[indexSequence.Length - 1]], new Quaternion());
            if (startPlatRemovalDirection == 1 || startPlatRemovalDirection == 3)
            {
                startPlatform[indexSequence[indexSequence.Length - 1]].transform.rotation = Quaternion.Euler(Vector3.up * 90);
            }
            Destroy(startPlatform[indexSequence[i + 1]]);
            startPlatform[indexSequence[i + 1]] = Instantiate(tileUPiece, startPlatformPos[indexSequence[i + 1]], Quaternion.Euler(uPieceRotations[uPieceRotationSequence[i]]));
            Vector3 lastRot = startPlatform[indexSequence[i + 2]].transform.rotation.eulerAngles;
            Destroy(startPlatform[indexSequence[i + 2]]);
            startPlatform[indexSequence[i + 2]] = Instantiate(tileAngle, startPlatformPos[indexSequence[i + 2]], Quaternion.Euler(lastRot));
        } else if(i < indexSequence.Length - 1)
        {
            Destroy(startPlatform[indexSequence[i + 1]]);
            startPlatform[indexSequence[i + 1]] = Instantiate(tileUPiece, startPlatformPos[indexSequence[i + 1]], Quaternion.Euler(uPieceRotations[uPieceRotationSequence[i]]));
        } else
        {
            // Last step: with the exit corner gone, the first path tile becomes the tail, so it is
            // rebuilt as a U piece turned 180 degrees, as in RemoveLastTile.
            Transform oldTile = tileList[0].Tile.transform;
            Destroy(tileList[0].Tile);            
            tileList[0].Tile = Instantiate(tileUPiece, oldTile.position, Quaternion.Euler(uPieceRotations[tileList[0].Direction] + (Vector3.up * 180)));
        }
    }

    /// <summary>
    /// Stops generation and deletes everything built, returning props to the pools so they remain
    /// for the next run. Counters and obstacle state go back to their starting values, and
    /// Construct is the call that builds a new platform. The pooled props, the current wait time
    /// and run are kept.
    /// </summary>
    public void RestartLevel()
    {
        // Cancels a StartGame still pending from Construct, which would otherwise open an exit on
        // the destroyed platform.
        if (IsInvoking("StartGame")) {
            CancelInvoke("StartGame");
        }

        if (levelRunning != null)
        {
            StopCoroutine(levelRunning);
            levelRunning = null;
        }

        for (int i = 0; i < startPlatform.Length; i++)
        {
            if(startPlatform[i] != null)
            {
                Destroy(startPlatform[i]);
            }
        }
        for (int i = 0; i < tileList.Count; i++)
        {
            Destroy(tileList[i].Tile);
            if (tileList[i].ObstacleComponents() != null && tileList[i].ObstacleComponents().Count > 0)
            {
                for (int j = 0; j < tileList[i].ObstacleComponents().Count; j++)
                {
                    ReturnGameObject(tileList[i].ObstacleComponents()[j]);
                    tileList[i].ObstacleComponents()[j] = null;
                }
            }
            tileList[i] = null;
        }
        tileList.Clear();
        obstacleFrequency = 1;
        tileCount = 0;
        obstacle = Obstacle.None;
        obstaclePlanned = false;
    }

    /// <summary>
    /// Places a pooled or new prop at nextTilePos and attaches it to the head cell so
    /// RemoveLastTile or RestartLevel can return it. LevelRunning calls this before
    /// ProgressTilePosition, so nextTilePos is still the tile just placed.
    /// </summary>
    private void SetGameObject(ObstacleComponent id)
    {
        GameObject go = null;
        if (id.Equals(ObstacleComponent.Trampoline))
        {
            if (trampolines.Count > 0) {
                go = trampolines.Pop();
            }
            else
            {
                go = Instantiate(trampolinePrefab);
            }
            go.transform.position = nextTilePos;
            // Trampolines need only two orientations, 90 degrees for paths along x and 0 for paths
            // along z; walls turn 90 degrees per direction index.
            if (newDirection == 1 || newDirection == 3)
            {
                go.transform.rotation = Quaternion.Euler(Vector3.up * 90);
            } else
            {
                go.transform.rotation = Quaternion.Euler(Vector3.zero);
            }
            go.SetActive(true);
        } else if (id.Equals(ObstacleComponent.Hurdle))
        {
            if (hurdles.Count > 0)
            {
                go = hurdles.Pop();
            } else
            {
                go = Instantiate(wallNarrowPrefab);
            }
            go.transform.position = nextTilePos;
            go.transform.rotation = Quaternion.Euler(Vector3.up * 90 * newDirection);
            go.SetActive(true);
        }
        tileList[tileList.Count - 1].AddObstacleComponent(go);
    }

    /// <summary>
    /// Deactivates and pools a prop by its tag; an object with neither tag is left as it is.
    /// </summary>
    private void ReturnGameObject(GameObject go)
    {
        if (go.tag.Equals("Trampolin")) {
            go.SetActive(false);
            trampolines.Push(go);
        } else if (go.tag.Equals("Wall"))
        {
            go.SetActive(false);
            hurdles.Push(go);
        }
        
    }

    /// <summary>
    /// Maps a sensitivity value s to the wait between tiles as 1 - (s + 1) * 0.05 seconds, so 0
    /// gives 0.95 s and 9 gives 0.5 s; higher values build the path faster.
    /// </summary>
    public void Sensitivity(float sensitivity)
    {
        PauseBetweenTiles(1f-((sensitivity+1f)*0.05f));
    }
}
