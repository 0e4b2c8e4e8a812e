/*
 * Builds a random maze-like floor grid and then runs a timed hazard in which lines of holes sweep
 * across it. Construct fills the tileDetails grid with walls, floods reachability from corner 0,0,
 * opens walls until every tile is connected, then spawns tiles, walls, the score pickup and the
 * finish. After StartPursuit a coroutine waits for the flee delay, then every interval moves
 * pooled HoleLine objects one tile. Each move edits per-tile hole counts in holePlacements, and
 * SetPlayfield turns those counts into layer and collider changes. Falling through a hole,
 * resetting or destroying the level stops the coroutines, closes holes and returns every line to
 * the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelPursuitBonus : MonoBehaviour
{
    [SerializeField]
    private GameObject floorTile; // Prefab: Floor Tile A
    [SerializeField]
    private GameObject floorHole; // Prefab: Floor Hole A
    [SerializeField]
    private GameObject wallA0; // Prefab: Level Wall A_0
    [SerializeField]
    private GameObject wallA1; // Prefab: Level Wall A_1
    [SerializeField]
    private GameObject wallA2; // Prefab: Level Wall A_2
    [SerializeField]
    private GameObject wallA3; // Prefab: Level Wall A_3
    [SerializeField]
    private GameObject wallOuter; // Prefab: Level Wall Outer A
    [SerializeField]
    private GameObject floor; // Gameobject to hold levels floor holes
    [SerializeField]
    private GameObject wallsA; // Gameobject to hold levels inner walls
    [SerializeField]
    private Transform outerWallsParent; // Transform holding outer walls
    [SerializeField]
    private GameObject finish; // Gameobject and script for the finish
    [SerializeField]
    private GameObject throughHolePFX; // GameObject for the ball falling through a hole
    [SerializeField]
    private GameObject scoreMulti2x; // Score multiplier pickup
    [SerializeField]
    private Transform ballTransform; // Ball Transform
    [SerializeField]
    private GameObject preHole; // A prehole to spawn
    [SerializeField]
    private GameObject postHole; // A posthole to spawn
    [SerializeField]
    private GameObject preHoleParent; // Gameobject to hold preholes
    [SerializeField]
    private GameObject postHoleParent; // Gameobject to hold postholes

    [SerializeField]
    private int wallFrequency = 5; // How likely a wall exists, value between 0 and 10, 0 = no walls, 10 = always walls
    [SerializeField]
    private int maxWallCount = 3; // Maximum number of walls per square
    [SerializeField]
    private bool addBordersToWallcount = true; // Should the outer walls count towards maxWallCount
    [SerializeField]
    private int numberOfHoles = 1; // Number of holes per line

    /// <summary>
    /// Per tile: indexes 1 to 4 are walls north, east, south and west (1 = wall), 5 counts the
    /// walls on the tile, and 6 is the reachability state used by MarkTiles and FixLevel.
    /// </summary>
    private int[,,] tileDetails; // Save for level details; [x, z, i]
    /// <summary>
    /// Both objects exist for every tile at all times; SetPlayfield only swaps their layers and
    /// colliders to show a hole.
    /// </summary>
    private GameObject[,,] tileHoleArray; // Save for level holes;  [x, z, 0:tiles, 1:holes]
    private enum Tiles
    {
        NoHole,
        Hole
    }
    private enum Walls
    {
        NoWall,
        Wall
    }
    private bool[,,] nextMoveSnapshotArray;
    /// <summary>
    /// Count of hole lines currently holding each tile open; a value above 0 makes that tile a
    /// hole. Overlapping lines add up, so a tile closes only when every line covering it has
    /// passed.
    /// </summary>
    private int[,] holePlacements; // Stores where lines are and how many of them
    private List<GameObject> levelGameobjectList = new List<GameObject>(); // Stores walls for destruction
    /// <summary>
    /// Number of tiles along each edge; the grid is levelSize by levelSize.
    /// </summary>
    private int levelSize; // Size of level * level size
    private int levelCenter; // Level center point
    private GameObject scoreMulti; // Score multi pickup GameObject
    private GameObject throughHole; // Throuh hole FX
    private bool gameRunning = false; // Is pursuit/fleeing going on
    private WaitForSeconds seconds1 = new WaitForSeconds(1);
    private WaitForSeconds pursuitStartDelay; // Delay before any pursuit moves begin
    private WaitForSeconds holeInterval; // Delay between holelines moves
    private float sensitivity;
    private float baseLifetime;
    private float pursuitStartDelaySeconds = 3.0f; // Pursuit start delay, i.e. fleeing time
    private float holeIntervalSeconds = 2.0f; // Time in seconds between hole line steps
    private int pickedupPickups = 0; // How many pickups have been picked up, for pickup score calc
    private int maxPickups = 8; // Max 8 pickups per holeline but only within level borders, i.e. size 15: 15 - 3 - 3 - 1 = 8
    private int activePickups = 0; // Current number of active pickups
    private int travelLength; // levelSize + numberOfHoles
    private int snakeLength; // numberOfHoles + 2(preHole+postHole)
    private int distanceBetweenLines; // Double the distance between 2 holelines for sequential start and end
    /// <summary>
    /// Example: on Easy, snakeLength 4 plus distanceBetweenLines 8 gives 12 moves between each new
    /// set of four lines.
    /// </summary>
    private int pauseForMoves; // Move movesCount before break and replanning

    /// <summary>
    /// Pool of retired lines; a line is popped when planned and pushed back after a full sweep or
    /// on reset, so its hole objects are reused rather than destroyed.
    /// </summary>
    private Stack<HoleLine> inactiveHoleLines = new Stack<HoleLine>();
    private List<HoleLine> activeHoleLines = new List<HoleLine>();

    /// <summary>
    /// One moving snake of holes: a pre hole marks the tile about to open, the tiles behind it are
    /// holes, and a post hole sits at the tail snakeLength - 1 tiles behind Position. Parked
    /// objects sit at Vector3.left, one tile off the grid.
    /// </summary>
    class HoleLine
    {
        public Vector3 StartPosition { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Step { get; set; }
        public Vector3 PostHolePos { get; set; }
        public Vector3 PreHolePos { get; set; }
        public bool ShowPostHole { get; set; }
        public bool ShowPreHole { get; set; }
        public bool PickupActive { get; set; }
        public int LengthTravelled { get; private set; }
        public GameObject PostHole { get; private set; }
        public GameObject PostHolePickup { get; private set; }
        public ParticleSystem PostHoleParticle { get; private set; }
        public GameObject PreHole { get; private set; }
        public ParticleSystem PreHoleParticle { get; private set; }

        /// <summary>
        /// The pickup must be child 0 of the post hole prefab, and both prefabs must carry a
        /// ParticleSystem.
        /// </summary>
        public HoleLine(GameObject postHole, GameObject preHole)
        {
            PostHole = postHole;
            PreHole = preHole;
            PostHolePickup = postHole.transform.GetChild(0).gameObject;
            PostHolePos = Vector3.left;
            PostHole.layer = 8;
            PostHoleParticle = PostHole.GetComponent<ParticleSystem>();
            PreHoleParticle = PreHole.GetComponent<ParticleSystem>();
            LengthTravelled = 0;
            ShowPostHole = false;
            ShowPreHole = false;
            PickupActive = false;
        }

        /// <summary>
        /// Called once per move after the line's holePlacements edits, so LengthTravelled is the
        /// number of moves already made.
        /// </summary>
        public void FieldTravelled()
        {
            LengthTravelled++;
            Position += Step;
        }

        /// <summary>
        /// Returns the line to its parked state, with particles cleared and the pickup hidden, so
        /// it can be pushed to the pool and planned again from scratch.
        /// </summary>
        public void Reset()
        {
            PostHolePos = Vector3.left;
            PostHole.transform.position = PostHolePos;
            PreHolePos = Vector3.left;
            PreHole.transform.position = PreHolePos;
            LengthTravelled = 0;
            PostHolePickup.SetActive(false);
            ShowPostHole = false;
            ShowPreHole = false;
            PickupActive = false;
            PreHoleParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            PostHoleParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// Picks grid size, holes per line, base particle lifetime and line spacing from the
    /// difficulty, then derives every value that depends on them. Construct must run after this,
    /// because the arrays are sized from levelSize.
    /// </summary>
    void Start()
    {
        Physics.gravity = new Vector3(0.0f, -9.81f, 0.0f);
        if(GameManager.INSTANCE.Difficulty == GameManager.EnumDifficulty.Easy)
        {
            levelSize = 15;
            numberOfHoles = 2;
            baseLifetime = 1.6f;
            distanceBetweenLines = 8;
        }
        else if(GameManager.INSTANCE.Difficulty == GameManager.EnumDifficulty.Medium)
        {
            levelSize = 19;
            numberOfHoles = 3;
            baseLifetime = 1.5f;
            distanceBetweenLines = 7;
        }
        else if(GameManager.INSTANCE.Difficulty == GameManager.EnumDifficulty.Hard)
        {
            levelSize = 23;
            numberOfHoles = 4;
            baseLifetime = 1.4f;
            distanceBetweenLines = 6;
        }
        else if(GameManager.INSTANCE.Difficulty == GameManager.EnumDifficulty.Insane)
        {
            levelSize = 31;
            numberOfHoles = 6;
            baseLifetime = 1.2f;
            distanceBetweenLines = 6;
        }
        // Example on Easy: travelLength 15 + 2 = 17, snakeLength 2 + 2 = 4, pauseForMoves 4 + 8 =
        // 12.
        travelLength = levelSize + numberOfHoles;
        snakeLength = numberOfHoles + 2;
        pauseForMoves = snakeLength + distanceBetweenLines;
        pursuitStartDelay = new WaitForSeconds(pursuitStartDelaySeconds);
        holeInterval = new WaitForSeconds(holeIntervalSeconds);
        // Tiles sit at integer coordinates 0 to levelSize - 1, so the center is the middle index,
        // e.g. (15 - 1) / 2 = 7.
        levelCenter = (levelSize - 1) / 2;
        // The collider spans the whole grid. Tiles are centred on their coordinates, so a box of
        // size levelSize centred on levelCenter covers from -0.5 to levelSize - 0.5.
        BoxCollider playfieldC = floor.AddComponent<BoxCollider>();
        playfieldC.size = new Vector3(levelSize, 0.1f, levelSize);
        playfieldC.center = new Vector3(levelCenter, 0.0f, levelCenter);
        LevelManager.INSTANCE.PlayfieldCollider = playfieldC;
    }

    // Create tile and hole array and plan level
    public void Construct()
    {
        LevelManager.INSTANCE.LevelSize = levelSize;
        LevelManager.INSTANCE.LevelCenter = levelCenter;
        // Example on Easy: 8 pickups × 2 holes × 100 = 1600.
        LevelManager.INSTANCE.TotalPickupValue = maxPickups * numberOfHoles * 100;
        // Arrays are only made when missing. DestroyLevel, which runs before every rebuild, clears
        // tileDetails and tileHoleArray so they are made again.
        if (tileDetails == null)
            tileDetails = new int[levelSize, levelSize, 8];
        if (tileHoleArray == null)
            tileHoleArray = new GameObject[levelSize, levelSize, 2];
        if (holePlacements == null) // For holes currently active
            holePlacements = new int[levelSize, levelSize];
        if (nextMoveSnapshotArray == null) // Enough to accomodate constant travels in all axis
            nextMoveSnapshotArray = new bool[levelSize, levelSize, 4];
        if (inactiveHoleLines.Count == 0)
        {
            // Enough lines for four per planned set over one sweep. Example on Easy: ceil(15 / 12)
            // = 2 sets × 4 = 8 lines. The pool is only filled when empty, so rebuilds reuse lines
            // made earlier.
            for (int i = 0; i < Mathf.CeilToInt((float)levelSize / pauseForMoves) * 4; i++)
            {
                inactiveHoleLines.Push(new HoleLine(Instantiate(postHole), Instantiate(preHole)));
            }
        }
        // Order matters: walls are planned, MarkTiles floods reachability from 0,0, FixLevel opens
        // walls until every tile is reached, and only then are objects spawned from the final
        // tileDetails.
        PlanLevel();
        MarkTiles();
        FixLevel();
        BuildLevel();
        PlacePickup();
        PlaceFinish();
    }

    // Detail wall and floor placements in tileDetails array
    private void PlanLevel()
    {
        // Wall direction codes match the tileDetails indexes: 1 N, 2 E, 3 S, 4 W.
        int[] directions = new int[] { 1, 2, 3, 4 };
        List<int> dirList = new List<int>();
        for (int z = 0; z < levelSize; z++)
        {
            for (int x = 0; x < levelSize; x++)
            {
                // Edge tiles get their border wall first, optionally counted toward maxWallCount,
                // so the random walls below can never exceed the cap on edge tiles. These border
                // walls are never cleared later, which keeps the unchecked neighbour reads in
                // MarkTile inside the grid.
                if (x == 0)
                {
                    tileDetails[x, z, 4] = 1;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }
                else if (x == levelSize - 1)
                {
                    tileDetails[x, z, 2] = 1;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }
                if (z == 0)
                {
                    tileDetails[x, z, 3] = 1;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }
                else if (z == levelSize - 1)
                {
                    tileDetails[x, z, 1] = 1;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }

                // The four directions are drawn in random order without repeats, so the wall cap
                // does not always favour the same sides.
                dirList.Clear();
                dirList.AddRange(directions);
                for (int i = 1; i < 5; i++)
                {
                    int dirItem = Random.Range(0, dirList.Count);
                    int dir = dirList[dirItem];
                    dirList.RemoveAt(dirItem);
                    // Random.Range(0, 10) returns 0 to 9, so wallFrequency 5 gives a 5 in 10
                    // chance per side. An existing wall, including a border wall, is skipped, and
                    // this keeps cases 3 and 4 from reading index -1 on the z = 0 and x = 0 edges.
                    if (tileDetails[x, z, dir] == (int)Walls.NoWall && Random.Range(0, 10) < wallFrequency && tileDetails[x, z, 5] < maxWallCount)
                    {
                        switch (dir)
                        {
                            // Every wall is written on both tiles that share it, with both counts
                            // raised. Here the neighbour at z + 1 or x + 1 has not been visited
                            // yet, so its own cap is not checked.
                            case 1: // Wall N
                                tileDetails[x, z, 1] = 1;
                                tileDetails[x, z, 5]++;
                                if (z < levelSize - 1)
                                {
                                    tileDetails[x, z + 1, 3] = 1;
                                    tileDetails[x, z + 1, 5]++;
                                }
                                break;
                            case 2: // Wall E
                                tileDetails[x, z, 2] = 1;
                                tileDetails[x, z, 5]++;
                                if (x < levelSize - 1)
                                {
                                    tileDetails[x + 1, z, 4] = 1;
                                    tileDetails[x + 1, z, 5]++;
                                }
                                break;
                            // The south and west neighbours were visited earlier and may already
                            // be full, so their cap is checked before the shared wall is added.
                            case 3: // Wall S
                                if (tileDetails[x, z - 1, 5] < maxWallCount)
                                {
                                    tileDetails[x, z, 3] = 1;
                                    tileDetails[x, z, 5]++;
                                    tileDetails[x, z - 1, 1] = 1;
                                    tileDetails[x, z - 1, 5]++;
                                }
                                break;
                            case 4: // Wall W
                                if (tileDetails[x - 1, z, 5] < maxWallCount)
                                {
                                    tileDetails[x, z, 4] = 1;
                                    tileDetails[x, z, 5]++;
                                    tileDetails[x - 1, z, 2] = 1;
                                    tileDetails[x - 1, z, 5]++;
                                }
                                break;
                        } // switch
                    }
                } // directions
            } // x
        } // z
    }

    // Spawn floor and wall gameobjects
    private void BuildLevel()
    {
        GameObject go;
        for (int z = 0; z < levelSize; z++)
        {
            for (int x = 0; x < levelSize; x++)
            {
                // Both a floor tile and a hole object are spawned at every tile. The tile starts
                // on layer 10 and the hole on layer 8, which is the closed state that CloseHoles
                // and SetPlayfield restore.
                go = Instantiate(floorTile, new Vector3(x, 0, z), new Quaternion()); // Floor tile
                tileHoleArray[x, z, (int)Tiles.NoHole] = go;
                go.transform.SetParent(floor.transform);
                go.layer = 10;
                go = Instantiate(floorHole, new Vector3(x, 0, z), new Quaternion()); // Floor hole
                tileHoleArray[x, z, (int)Tiles.Hole] = go;
                go.transform.SetParent(floor.transform);
                go.layer = 8;

                // Only north and east walls are spawned. Each inner wall is also stored as the
                // neighbour's south or west wall, so spawning those too would place every wall
                // twice. Border sides are skipped because the outer walls cover them.
                for (int d = 1; d < 5; d++)
                {
                    if (tileDetails[x, z, d] == (int)Walls.Wall)
                    {
                        switch (d)
                        {
                            case 1: // Wall N
                                if (z < levelSize - 1)
                                {
                                    go = Instantiate(wallA0, new Vector3(x, 0, z), Quaternion.Euler(0, 0, 0));
                                    go.transform.SetParent(wallsA.transform);
                                    go.layer = 10;
                                    levelGameobjectList.Add(go);
                                }
                                break;
                            case 2: // Wall E
                                if (x < levelSize - 1)
                                {
                                    go = Instantiate(wallA1, new Vector3(x, 0, z), Quaternion.Euler(0, 90, 0));
                                    go.transform.SetParent(wallsA.transform);
                                    go.layer = 10;
                                    levelGameobjectList.Add(go);
                                }
                                break;
                            case 3: // Wall S
                                break;
                            case 4: // Wall W
                                break;
                        } // switch
                    } // if
                } // directions
            } // x
        } // z

        // Outer walls
        if (outerWallsParent.childCount == 0)
        {
            // Outer walls are only made when the parent is empty, so they survive DestroyLevel and
            // rebuilds and are never resized after the first build.
            for (int i = 0; i < 4; i++)
            {
                if (i == 0) // North wall
                {
                    go = Instantiate(wallOuter, new Vector3(levelCenter, 0, 0), Quaternion.Euler(0, 180, 0));
                }
                else if (i == 1) // West wall
                {
                    go = Instantiate(wallOuter, new Vector3(-1, 0, levelCenter), Quaternion.Euler(0, 90, 0));
                }
                else if (i == 2) // East wall
                {
                    go = Instantiate(wallOuter, new Vector3(levelSize, 0, levelCenter), Quaternion.Euler(0, 270, 0));
                }
                else // South wall
                {
                    go = Instantiate(wallOuter, new Vector3(levelCenter, 0, levelSize), Quaternion.Euler(0, 180, 0));
                }
                // Stretched to the grid width. Example: levelSize 15 gives 0.83333 × 15 + 0.16667
                // ≈ 12.67.
                go.transform.localScale = new Vector3(0.83333f * levelSize + 0.16667f, 1, 1);
                go.transform.SetParent(outerWallsParent);
            }
        }
    }

    // Place scoremulti2x pickup randomly
    private void PlacePickup()
    {
        // A destroyed or never-made pickup tests false here, so it is spawned once at the center.
        // Later calls only reactivate it, and an active pickup is left as it is.
        if (!scoreMulti) // First time spawn
        {
            scoreMulti = Instantiate(scoreMulti2x, new Vector3(levelCenter, 0.5f, levelCenter), new Quaternion());
            scoreMulti.GetComponent<ParticleSystem>().Play();
        } // If already spawned
        else if (!scoreMulti.activeSelf)
        {
            scoreMulti.SetActive(true);
            scoreMulti.GetComponent<ParticleSystem>().Play();
        }
    }

    // Inefficient way to confirm level validity
    // Spirals outwards from 0,0 and connects unmarked tiles, the first pass only handles the lower half of each ring
    private void FixLevel()
    {
        // Each pass repeats the same walk. Pass 1 fixes only tiles on the half of each leg nearest
        // the axes, and pass 2 fixes every tile still unreached.
        for (int pass = 1; pass < 3; pass++)
        {
            // The walk covers L-shaped shells of growing squares from the corner, alternating
            // direction. Ring 1 visits (1,0),(1,1),(0,1); ring 2 visits
            // (0,2),(1,2),(2,2),(2,1),(2,0). After ring levelSize - 1, every tile but 0,0 has been
            // visited.
            int x = 0, z = 0;
            for (int ring = 1; ring < levelSize; ring++)
            {
                if (z == 0)
                {
                    x++;
                    if (tileDetails[x, z, 6] == 0)
                        FixTile(x, z);
                    for (int i = ring; i > 0; i--) // Travel north
                    {
                        z++;
                        // Example: ring 4 travelling north fixes z = 1 and 2 in pass 1, since 4 /
                        // 2 = 2, and leaves z = 3 and 4 to pass 2.
                        if ((z <= ring / 2 || pass == 2) && tileDetails[x, z, 6] == 0)
                            FixTile(x, z);
                    }
                    for (int i = ring; i > 0; i--) // Travel west
                    {
                        x--;
                        if ((x <= ring / 2 || pass == 2) && tileDetails[x, z, 6] == 0)
                            FixTile(x, z);
                    }
                }
                else if (x == 0)
                {
                    z++;
                    if (tileDetails[x, z, 6] == 0)
                        FixTile(x, z);
                    for (int i = ring; i > 0; i--) // Travel east
                    {
                        x++;
                        if ((x <= ring / 2 || pass == 2) && tileDetails[x, z, 6] == 0)
                            FixTile(x, z);
                    }
                    for (int i = ring; i > 0; i--) // Travel south
                    {
                        z--;
                        if ((z <= ring / 2 || pass == 2) && tileDetails[x, z, 6] == 0)
                            FixTile(x, z);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Connects one unreached tile. If any neighbour is already reached or pending, the shared wall
    /// is opened, checking in the order N, E, S, W, and the tile becomes pending. The wall is
    /// cleared whether or not one stood there.
    /// </summary>
    private void FixTile(int x, int z)
    {
        // Find walls, drop walls where there isn't a valid tile
        if (z < levelSize - 1 && tileDetails[x, z + 1, 6] != 0) // North
        {
            // Index (int)Walls.Wall is 1, which is the north wall slot.
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, (int)Walls.Wall] = 0;
            tileDetails[x, z + 1, 3] = 0;
        }
        else if (x < levelSize - 1 && tileDetails[x + 1, z, 6] != 0) // East
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 2] = 0;
            tileDetails[x + 1, z, 4] = 0;
        }
        else if (z > 0 && tileDetails[x, z - 1, 6] != 0) // South
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 3] = 0;
            tileDetails[x, z - 1, 1] = 0;
        }
        else if (x > 0 && tileDetails[x - 1, z, 6] != 0) // West
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 4] = 0;
            tileDetails[x - 1, z, 2] = 0;
        }
        else // Not connected at all, open the wall towards the last travel direction
        {
            // With no reached neighbour, a wall is opened toward the tile visited just before on
            // the walk, without marking this tile; the MarkTiles rerun below decides whether that
            // connects it. On z = 0 the walk always has x ≥ 1, so x - 1 stays in range.
            if (z > 0)
            {
                // Still fixing center and ways up
                tileDetails[x, z, 3] = 0;
                tileDetails[x, z - 1, 1] = 0;
            }
            else
            {
                // Fixing way from center to west
                tileDetails[x, z, 4] = 0;
                tileDetails[x - 1, z, 2] = 0;
            }
        }
        // Travel the level again
        MarkTiles();
    }

    // Mark all the usable tiles
    private void MarkTiles()
    {
        // Flood fill over the state in index 6. A pending tile becomes done and marks its open
        // neighbours pending, and an untouched tile becomes pending if an open side faces a
        // reached one. Sweeps repeat until one sweep changes nothing.
        bool anyTileMarked = false;
        /* tileDetails[x, z, 6] usage
         * 0 = not done
         * 1 = needs analyzing
         * 2 = done
         */
        if (tileDetails[0, 0, 6] != 2) // Mystery levels sometime(?) start with a finished level side 0,0
        {
            // Seeds the flood at the corner. If 0,0 is already done from an earlier call, the
            // sweeps continue from the existing marks.
            tileDetails[0, 0, 6] = 1;
            if (MarkTile(0, 0))
                anyTileMarked = true;
        }
        // The do-while runs at least one full sweep even when seeding changed nothing, because
        // tiles opened by FixTile may now connect to tiles marked before.
        do
        {
            int x = 0, z = 0;
            // bail counts tiles in the current shell that were not done and did not change; it is
            // reset at the first tile of each shell.
            int bail = 0;
            int ring = 0;
            anyTileMarked = false;
            ring = 1;
            while (ring < levelSize)
            {
                if (z == 0) // Currently travelling west
                {
                    x++;
                    bail = 0;
                    if (tileDetails[x, z, 6] != 2) // If tile is accessible
                    {
                        if (MarkTile(x, z))
                            anyTileMarked = true;
                        else
                            bail++; // There's another accessible tile
                    }
                    for (int i = ring; i > 0; i--) // Travel north
                    {
                        z++;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                anyTileMarked = true;
                            else
                                bail++;
                        }
                    }
                    for (int i = ring; i > 0; i--) // Travel west
                    {
                        x--;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                anyTileMarked = true;
                            else
                                bail++;
                        }
                    }
                }
                else if (x == 0) // Currently travelling north
                {
                    z++;
                    bail = 0;
                    if (tileDetails[x, z, 6] != 2)
                    {
                        if (MarkTile(x, z))
                            anyTileMarked = true;
                        else
                            bail++;
                    }
                    for (int i = ring; i > 0; i--) // Travel east
                    {
                        x++;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                anyTileMarked = true;
                            else
                                bail++;
                        }
                    }
                    for (int i = ring; i > 0; i--) // Travel south
                    {
                        z--;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                anyTileMarked = true;
                            else
                                bail++;
                        }
                    }

                }
                // A shell has 2 × ring + 1 tiles, e.g. 5 for ring 2. When all of them are not done
                // and none changed, the sweep stops early instead of walking the outer shells.
                if (bail == ring * 2 + 1) // No more accessible tiles in this range
                    break;
                ring++;
            }
        } while (anyTileMarked);
    }

    // Mark single tile and surrounding tiles
    private bool MarkTile(int x, int z)
    {
        // Returns true when any tile state changed, which keeps MarkTiles sweeping.
        bool changed = false;
        if (tileDetails[x, z, 6] == 1) // If travel called this for the tile
        {
            tileDetails[x, z, 6] = 2;
            // Neighbour indexes are not bounds checked here. A border wall stops each such check
            // before the out-of-range read, and a tile only becomes pending from inside the grid.
            if (tileDetails[x, z, (int)Walls.Wall] == 0 && tileDetails[x, z + 1, 6] == 0) // North
            {
                tileDetails[x, z + 1, 6] = 1;
                changed = true;
            }
            if (tileDetails[x, z, 2] == 0 && tileDetails[x + 1, z, 6] == 0) // East
            {
                tileDetails[x + 1, z, 6] = 1;
                changed = true;
            }
            if (tileDetails[x, z, 3] == 0 && tileDetails[x, z - 1, 6] == 0) // South
            {
                tileDetails[x, z - 1, 6] = 1;
                changed = true;
            }
            if (tileDetails[x, z, 4] == 0 && tileDetails[x - 1, z, 6] == 0) // West
            {
                tileDetails[x - 1, z, 6] = 1;
                changed = true;
            }
        }
        else if (tileDetails[x, z, 6] == 0) // If travel called this for a surrounding tile
        {
            // A tile is not promoted to done here; it only becomes pending, and a later visit in
            // the same or next sweep spreads from it.
            if (z < levelSize - 1 && tileDetails[x, z + 1, 6] != 0 && tileDetails[x, z, (int)Walls.Wall] == 0) // North
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
            else if (x < levelSize - 1 && tileDetails[x + 1, z, 6] != 0 && tileDetails[x, z, 2] == 0) // East
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
            else if (z > 0 && tileDetails[x, z - 1, 6] != 0 && tileDetails[x, z, 3] == 0) // South
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
            else if (x > 0 && tileDetails[x - 1, z, 6] != 0 && tileDetails[x, z, 4] == 0) // West
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
        }
        return changed;
    }
    
    // Position the finish
    private void PlaceFinish()
    {
        // The finish goes to the corner diagonally opposite 0,0, where the flood fill starts, and
        // keeps its current height.
        finish.transform.position = new Vector3(levelSize - 1, finish.transform.position.y, levelSize - 1);
    }

    // Level running toggle and start the coroutines
    public void StartPursuit()
    {
        // Also used by ThroughHoleCR to restart the chase, so the flee delay applies again after
        // each fall.
        gameRunning = true;
        StartCoroutine(PursuitCR());
    }

    // Level running toggle
    public bool GameRunning
    {
        // Setting false also stops ThroughHoleCR if it is running, so its restart of the chase
        // does not happen.
        set
        {
            gameRunning = value;
            if (!value)
                StopAllCoroutines();
        }
    }

    // Number of holes per line
    public int NumberOfHoles
    {
        get { return numberOfHoles; }
    }

    // Fleeing then pursuit
    private IEnumerator PursuitCR()
    {
        // moveCount decides when a new set of four lines starts. Older lines keep moving while
        // newer ones start behind them.
        int moveCount = 0;
        yield return pursuitStartDelay; // Delay time for fleeing
        PlanNewHoleLines();
        while (gameRunning)
        {
            MoveHoleLines();
            moveCount++;
            SetPlayfield();

            yield return holeInterval;
            // Example on Easy: after 12 moves a new set is planned from the ball's current tile
            // while the previous lines are still crossing the grid.
            if (moveCount >= pauseForMoves)
            {
                moveCount = 0;
                PlanNewHoleLines();
            }
        }
    }

    // Plan movements for holes from 4 directions
    private void PlanNewHoleLines()
    {
        HoleLine holeLine;
        Vector3 ballPos = ballTransform.position;
        // Rounding gives the ball's tile. Example: ball at (5.4, 0, 9.6) gives column 5 and row
        // 10.
        int ballPosX = Mathf.RoundToInt(ballPos.x);
        int ballPosZ = Mathf.RoundToInt(ballPos.z);

        // Makes four lines per call, one starting from each grid edge and stepping inward along
        // the ball's row or column. Example on Easy with the ball at tile 5,10: starts at (5,0,0)
        // step +z, (0,0,10) step +x, (5,0,14) step -z and (14,0,10) step -x.
        for (int direction = 0; direction < 2; direction++)
        {
            for (int axis = 0; axis < 2; axis++)
            {
                if (inactiveHoleLines.Count > 0) // Reuse old holelines
                {
                    holeLine = inactiveHoleLines.Pop();
                }
                else // Make new holelines
                {
                    holeLine = new HoleLine(Instantiate(postHole), Instantiate(preHole));
                }
                activeHoleLines.Add(holeLine);

                if (direction == 0)
                {
                    if (axis == 0)
                    {
                        holeLine.StartPosition = new Vector3(ballPosX, 0, 0); // North
                        holeLine.Step = Vector3.forward;
                    }
                    else
                    {
                        holeLine.StartPosition = new Vector3(0, 0, ballPosZ); // West
                        holeLine.Step = Vector3.right;
                    }
                }
                else
                {
                    if (axis == 0)
                    {
                        holeLine.StartPosition = new Vector3(ballPosX, 0, levelSize - 1); // South
                        holeLine.Step = Vector3.back;
                    }
                    else
                    {
                        holeLine.StartPosition = new Vector3(levelSize - 1, 0, ballPosZ); // East
                        holeLine.Step = Vector3.left;
                    }
                }
                holeLine.Position = holeLine.StartPosition;

                // Pickups offered plus pickups taken are capped at maxPickups for the whole level,
                // and lines planned after the cap carry no pickup.
                if (activePickups + pickedupPickups < maxPickups)
                {
                    activePickups += 1;
                    holeLine.PickupActive = true;
                }
            }
        }
    }

    // Move holelines
    private void MoveHoleLines()
    {
        // With L as LengthTravelled before this move, the head at Position is tile L of the line.
        // Tile k opens at move k + 1 and closes at move k + snakeLength - 1, so numberOfHoles
        // tiles are open behind the pre hole.
        for (int i = 0; i < activeHoleLines.Count; i++)
        {
            // travelLength equals levelSize + snakeLength - 2, the move that closes the last tile,
            // so the line retires on the following call.
            if (activeHoleLines[i].LengthTravelled <= travelLength)
            {
                // The pre hole shows while the head is still on the grid, L from 0 to levelSize -
                // 1.
                if (activeHoleLines[i].LengthTravelled < levelSize && activeHoleLines[i].LengthTravelled > -1) // Prehole
                {
                    activeHoleLines[i].PreHolePos = activeHoleLines[i].Position;
                    activeHoleLines[i].ShowPreHole = true;
                }
                else
                {
                    activeHoleLines[i].ShowPreHole = false;
                }

                // Opens the tile the head left, which is where the pre hole sat on the previous
                // move. Example: at L = 1 this is the start tile.
                if (activeHoleLines[i].LengthTravelled - 1 < levelSize && activeHoleLines[i].LengthTravelled > 0) // Not first loop for new stuff
                {
                    holePlacements[Mathf.RoundToInt(activeHoleLines[i].Position.x - activeHoleLines[i].Step.x),
                        Mathf.RoundToInt(activeHoleLines[i].Position.z - activeHoleLines[i].Step.z)] += 1;
                }

                // The tail runs snakeLength - 1 tiles behind the head, for L from snakeLength - 1
                // up to travelLength. Example on Easy: at L = 3 the head is on tile 3, tiles 1 and
                // 2 are holes, and tile 0 is closed under the post hole.
                if (activeHoleLines[i].LengthTravelled + 1 - snakeLength < levelSize && activeHoleLines[i].LengthTravelled + 1 - snakeLength > -1) // Posthole
                {
                    activeHoleLines[i].PostHolePos = activeHoleLines[i].Position - activeHoleLines[i].Step * (snakeLength - 1) + Vector3.up * 0.06f;
                    holePlacements[Mathf.RoundToInt(activeHoleLines[i].PostHolePos.x),
                        Mathf.RoundToInt(activeHoleLines[i].PostHolePos.z)] -= 1;
                    if (!activeHoleLines[i].ShowPostHole)
                    {
                        activeHoleLines[i].ShowPostHole = true;
                        // Enable pickup when posthole is visible
                        if (activeHoleLines[i].PickupActive)
                            activeHoleLines[i].PostHolePickup.SetActive(true);
                    }
                }

                activeHoleLines[i].FieldTravelled();
            }
            else
            {
                // A pickup still showing when its line retires was never collected, so it is
                // removed from the active count and can be offered again.
                if (activeHoleLines[i].PostHolePickup.activeSelf)
                    activePickups -= 1;
                activeHoleLines[i].Reset();
                inactiveHoleLines.Push(activeHoleLines[i]);
                activeHoleLines.RemoveAt(i);
                // Steps back because RemoveAt shifts the next line into index i.
                i -= 1;
            }
        }
    }

    // Place holes per holePlacements
    private void SetPlayfield()
    {
        // Applies the hole counts to every tile. Open tiles get the tile on layer 8, the hole on
        // layer 12 and its capsule collider on; closed tiles return to layers 10 and 8 with the
        // hole trigger off.
        for (int x = 0; x < holePlacements.GetLength(0); x++)
        {
            for (int z = 0; z < holePlacements.GetLength(1); z++)
            {
                if (holePlacements[x, z] > 0)
                {
                    tileHoleArray[x, z, (int)Tiles.NoHole].layer = 8; // Floor
                    tileHoleArray[x, z, (int)Tiles.Hole].layer = 12; // FloorHole
                    tileHoleArray[x, z, (int)Tiles.Hole].GetComponentInChildren<CapsuleCollider>().enabled = true; // Collider
                }
                else
                {
                    tileHoleArray[x, z, (int)Tiles.NoHole].layer = 10; // Floor
                    tileHoleArray[x, z, (int)Tiles.Hole].layer = 8; // FloorHole
                    tileHoleArray[x, z, (int)Tiles.Hole].GetComponentInChildren<HoleColliderTrigger>().DisableTrigger(); // Trigger
                }
            }
        }

        // Each marker's particles are stopped and cleared before it is moved, so the effect
        // restarts at the new tile rather than carrying over.
        for (int i = 0; i < activeHoleLines.Count; i++) // Move and enable/disable holes from holelines
        {
            activeHoleLines[i].PreHoleParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            activeHoleLines[i].PreHole.transform.position = activeHoleLines[i].PreHolePos + Vector3.up * 0.06f;
            if (activeHoleLines[i].ShowPreHole)
            {
                // The marker effect plays only on a tile that is not a hole, including when
                // another line's holes overlap it.
                if (holePlacements[Mathf.RoundToInt(activeHoleLines[i].PreHolePos.x), Mathf.RoundToInt(activeHoleLines[i].PreHolePos.z)] == 0)
                    activeHoleLines[i].PreHoleParticle.Play();
            }

            // LengthTravelled has already been advanced, so this becomes true on the move that
            // first places the post hole, e.g. L = 4 on Easy.
            if (activeHoleLines[i].LengthTravelled >= snakeLength)
            {
                activeHoleLines[i].PostHoleParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                activeHoleLines[i].PostHole.transform.position = activeHoleLines[i].PostHolePos + Vector3.up * 0.06f;
                if (activeHoleLines[i].ShowPostHole)
                {
                    // On a solid tile the post hole takes layer 11 and plays its effect; over
                    // another line's open hole it stays on layer 8.
                    if (holePlacements[Mathf.RoundToInt(activeHoleLines[i].PostHolePos.x), Mathf.RoundToInt(activeHoleLines[i].PostHolePos.z)] == 0)
                    {
                        activeHoleLines[i].PostHole.layer = 11;
                        activeHoleLines[i].PostHoleParticle.Play();
                    }
                    else
                        activeHoleLines[i].PostHole.layer = 8;
                }
                else
                    activeHoleLines[i].PostHole.layer = 8;
            }
        }
    }

    // Collided with pickup
    public void PickUpPickup()
    {
        // Both counters feed the cap in PlanNewHoleLines, so a collected pickup still counts
        // toward maxPickups.
        activePickups -= 1;
        pickedupPickups += 1;
    }

    public void ThroughHole(Transform holeTransform)
    {
        // Stops the pursuit coroutine at once so no line moves while the fall plays out.
        StopAllCoroutines();
        StartCoroutine(ThroughHoleCR(holeTransform));
    }

    public IEnumerator ThroughHoleCR(Transform holeTransform)
    {
        // The effect is parented to the hole, so it is placed at the hole and destroyed again
        // after one second.
        gameRunning = false;
        throughHole = Instantiate(throughHolePFX, holeTransform);
        yield return seconds1;
        Destroy(throughHole);
        yield return new WaitForSeconds(0.1f);
        // Holes and lines are cleared before the chase restarts. pickedupPickups is kept, so
        // pickups taken before the fall still count toward the cap.
        CloseHoles();
        ResetData();
        StartPursuit();
    }

    // Reset holes and layers
    public void ResetLevel()
    {
        // Needs Construct to have run, because scoreMulti and the arrays it uses are made there.
        gameRunning = false;
        StopAllCoroutines();
        // Brings back a collected pickup. An active one is left in place.
        if (!scoreMulti.activeSelf) // Reactivate pickup
            PlacePickup();
        if (throughHole)
        {
            throughHole.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
        CloseHoles();
        ResetData();
        pickedupPickups = 0;
    }

    // Destroy the level, maybe not so often useful in the end
    public void DestroyLevel()
    {
        // Tiles and inner walls are destroyed, while outer walls, the pickup and the hole line
        // pool are kept for the next Construct. tileHoleArray must still exist when this is
        // called.
        gameRunning = false;
        StopAllCoroutines();

        tileDetails = null;

        // Only the inner walls are stored in this list.
        for (int i = 0; i < levelGameobjectList.Count; i++)
        {
            Destroy(levelGameobjectList[i]);
        }
        levelGameobjectList.Clear();

        for (int x = 0; x < tileHoleArray.GetLength(0); x++)
        {
            for (int z = 0; z < tileHoleArray.GetLength(1); z++)
            {
                Destroy(tileHoleArray[x, z, (int)Tiles.NoHole]);
                Destroy(tileHoleArray[x, z, (int)Tiles.Hole]);
            }
        }
        tileHoleArray = null;
        ResetData();
        pickedupPickups = 0;
    }

    // Close all holes
    private void CloseHoles()
    {
        // A floor tile on layer 8 marks an open hole, and that tile is put back to the closed
        // layers with its hole collider off.
        for (int x = 0; x < tileHoleArray.GetLength(0); x++)
        {
            for (int z = 0; z < tileHoleArray.GetLength(1); z++)
            {
                if (tileHoleArray[x, z, (int)Tiles.NoHole].layer == 8)
                {
                    tileHoleArray[x, z, (int)Tiles.NoHole].layer = 10;
                    tileHoleArray[x, z, (int)Tiles.Hole].layer = 8;
                    tileHoleArray[x, z, (int)Tiles.Hole].GetComponentInChildren<CapsuleCollider>().enabled = false;
                }
            }
        }
    }

    // Reset holes and pickups
    private void ResetData()
    {
        // Recreated at the current size, so it always matches levelSize after a reset.
        nextMoveSnapshotArray = new bool[levelSize, levelSize, 4];
        // i++ and i-- cancel out, so index 0 is taken and removed each time until the list is
        // empty.
        for (int i = 0; i < activeHoleLines.Count; i++, i--)
        {
            activeHoleLines[i].Reset();
            inactiveHoleLines.Push(activeHoleLines[i]);
            activeHoleLines.RemoveAt(i);
        }
        for (int x = 0; x < holePlacements.GetLength(0); x++)
        {
            for (int z = 0; z < holePlacements.GetLength(1); z++)
            {
                holePlacements[x, z] = 0;
            }
        }
        activePickups = 0;
    }

    // Called when sensitivity changes
    // Increases total game time and prehole visibility
    public float Sensitivity
    {
        set
        {
            sensitivity = value;
            ChangeSensitivity();
        }
    }

    // Setting prehole visibility time for active and future holes & delay
    private void ChangeSensitivity()
    {
        // Higher sensitivity shortens the step time. Example on Easy: 1.6 - 5 × 0.06 = 1.3
        // seconds, which becomes both the hole interval and the particle start lifetime.
        float time = baseLifetime - sensitivity * 0.06f;
        holeInterval = new WaitForSeconds(time);

        // PursuitCR reads holeInterval on each step, so the new delay takes effect from the next
        // move. Lines in both the active list and the pool get the new lifetime.
        for (int i = 0; i < activeHoleLines.Count; i++)
        {
            var main = activeHoleLines[i].PreHoleParticle.main;
            main.startLifetime = time;
            var main2 = activeHoleLines[i].PostHoleParticle.main;
            main2.startLifetime = time;
        }

        foreach (HoleLine holeline in inactiveHoleLines)
        {
            var main = holeline.PreHoleParticle.main;
            main.startLifetime = time;
            var main2 = holeline.PostHoleParticle.main;
            main2.startLifetime = time;
        }
    }
}
