/*
 * Generates a random walled tile grid as a level and then runs a hole that chases the ball across
 * it. Construct drives the build in a fixed order. PlanLevel fills the tileDetails grid with
 * random walls, MarkTiles flood-marks which tiles can be reached from tile (0,0), and FixLevel
 * opens walls toward tiles that were not reached. BuildLevel then creates floor, hole and wall
 * objects from the final grid before the pickup, trampolines and finish are placed. During play a
 * coroutine steps a pre-hole marker one tile toward the ball each interval, opens the tile it
 * leaves and closes the oldest open tile once the trail is longer than holesCount, using the
 * layers of the tileHoleArray objects as each tile's open or closed state. Start must run first
 * because it fixes the grid size that Construct, the floor collider and the pursuit bounds all
 * use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script is responsible for building the level as well as handling the pre/post hole and
/// adding more holes for this level. It also handles ball-hole collision and ball reset
/// after hole collision. Last it handles the trampoline spawning.
/// </summary>
/// 
public class LevelPursuit : MonoBehaviour
{
    //prefabs
    [SerializeField] private GameObject floorTile, floorHole, wallA0, wallA1, wallA2, wallA3,
        wallOuter, floor, wallsA, finish, throughHolePFX, scoreMulti2x,
        preHole, postHole, trampoline;
    [SerializeField] private Transform outerWallsParent, ballTransform, trampolineParent;

    //layers
    private const int holeLayer = 8, floorLayer = 10, openHoleLayer = 12;

    //level related
    private int[,,] tileDetails;
    //Integer legend in Constructor region
    private GameObject[,,] tileHoleArray;

    /// <summary>
    /// Setting this to false ends the loop in StartPursuitCR after its current wait, since the loop
    /// checks the flag only once per interval; there is no getter, so outside code can only write
    /// it.
    /// </summary>
    public bool GameRunning
    {
        set
        {
            gameRunning = value;
        }
    }

    private enum Tiles
    {
        NoHole, Hole
    }

    //internals
    private List<GameObject> levelGameobjectList = new List<GameObject>(), trampolineList = new List<GameObject>();

    //pickup related, score multi
    private GameObject scoreMulti;

    /// <summary>
    /// Cached so ThroughHoleCR can wait one second each time without creating a new wait object.
    /// </summary>
    private WaitForSeconds seconds1 = new WaitForSeconds(1f);

    public int HolesCount
    {
        get
        {
            return holesCount;
        }
    }

    private enum Walls
    {
        NoWall, Wall
    }

    /// <summary>
    /// wallFrequency is compared against Random.Range(0, 10), which returns 0 to 9, so it is a
    /// chance out of ten per wall side: 5 gives 50%. maxWallCount caps the walls a tile gets in its
    /// own random pass, and addBordersToWallcount decides whether border walls count toward that
    /// cap.
    /// </summary>
    [SerializeField] private int wallFrequency = 5, maxWallCount = 3;
    [SerializeField] private bool addBordersToWallcount = true;
    /// <summary>
    /// levelSize is the tile count per side and stays 0 unless Start matched a difficulty;
    /// levelCenter is the middle tile index, e.g. 15 gives (15 - 1) / 2 = 7.
    /// </summary>
    private int levelSize, levelCenter;

    //hole related, preHole used by level
    private GameObject throughHole;
    /// <summary>
    /// Number of tiles that may stay open behind the pre hole; it starts at holesMinMax[0] and
    /// grows by one per fall through a hole, up to holesMinMax[1].
    /// </summary>
    private int holesCount;
    private ParticleSystem preHolePFX, postHolePFX;
    private bool gameRunning;
    private Vector3 preHolePosition, postHolePosition;
    /// <summary>
    /// Handle to the running pursuit coroutine, kept so StartPursuit and ThroughHoleCR can stop it
    /// and only one pursuit loop runs at a time.
    /// </summary>
    private Coroutine moveHolesCR;
    //meant for internal use only
    private Vector3 holePosition = Vector3.zero;
    /// <summary>
    /// Trail of opened tile positions, oldest first; only x and z are set and y stays 0, and the
    /// same tile appears twice when the pre hole could not move.
    /// </summary>
    private List<Vector3> holePositionList = new List<Vector3>();
    /// <summary>
    /// Point on tile (0,0) just above the floor; both markers return here on every reset.
    /// </summary>
    private Vector3 startPosition = new Vector3(0, 0.06f, 0);
    private WaitForSeconds pursuitStartDelay, pursuitInterval;
    /// <summary>
    /// Both waits default to two seconds; pursuitIntervalSeconds only sets the starting interval,
    /// which ChangeSensitivity later replaces.
    /// </summary>
    private float pursuitStartDelaySeconds = 2f, pursuitIntervalSeconds = 2f;
    private GameObject postHolePickup;
    /// <summary>
    /// Index 0 is the starting and reset hole count, index 1 the cap reached by repeated falls;
    /// Start sets both per difficulty.
    /// </summary>
    private int[] holesMinMax = new int[2];
    /// <summary>
    /// Lets the pickup under the post hole appear only the first time the post hole is placed after
    /// each reset.
    /// </summary>
    private bool activatePostHolePickup = true;

    //trampoline related
    private int trampolineFrequency = 5;

    //sensitivity related
    private float sensitivity, baseLifetime;

    /// <summary>
    /// Setting this recomputes the pursuit interval and particle lifetimes at once, so it relies on
    /// the particle systems and baseLifetime that Start sets up.
    /// </summary>
    public float Sensitivity
    {
        set
        {
            sensitivity = value;
            ChangeSensitivity();
        }
    }
    #region Awake/Start
    // Start is called before the first frame update
    void Start()
    {
        // Gravity is set globally for the whole scene. The post hole's first child is treated as
        // its pickup from here on.
        Physics.gravity = new Vector3(0, -9.81f, 0);
        preHolePFX = preHole.GetComponent<ParticleSystem>();
        postHolePFX = postHole.GetComponent<ParticleSystem>();
        preHolePosition = startPosition;
        postHolePosition = startPosition;
        postHolePickup = postHole.transform.GetChild(0).gameObject;

        //currently constant levelsize per Level number, can change this to difficulty related level size changes
        if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
        {
            // Easy uses a 15 x 15 grid, starts with 3 open holes and caps at 6; the other
            // difficulties follow the same pattern with larger grids and hole counts and shorter
            // base lifetimes, while trampolineFrequency is 5 in every branch.
            levelSize = 15;
            trampolineFrequency = 5;
            holesMinMax[0] = 3;
            holesMinMax[1] = 6;
            baseLifetime = 1.5f;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium))
        {
            levelSize = 19;
            trampolineFrequency = 5;
            holesMinMax[0] = 5;
            holesMinMax[1] = 8;
            baseLifetime = 1.4f;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard))
        {
            levelSize = 23;
            trampolineFrequency = 5;
            holesMinMax[0] = 7;
            holesMinMax[1] = 10;
            baseLifetime = 1.3f;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane))
        {
            levelSize = 31;
            trampolineFrequency = 5;
            holesMinMax[0] = 10;
            holesMinMax[1] = 15;
            baseLifetime = 1.1f;
        }

        // The start delay never changes after this, while pursuitInterval is replaced whenever
        // Sensitivity is set.
        pursuitStartDelay = new WaitForSeconds(pursuitStartDelaySeconds);
        pursuitInterval = new WaitForSeconds(pursuitIntervalSeconds);

        levelCenter = (levelSize - 1) / 2;

        //adds box collider to floor to be used for position checks
        BoxCollider floorCollider = floor.AddComponent<BoxCollider>();
        // Tiles sit at integer coordinates 0 to levelSize - 1, so a collider levelSize wide
        // centred on levelCenter spans -0.5 to levelSize - 0.5 on both axes in floor-local space,
        // e.g. -0.5 to 14.5 for a 15-tile grid.
        floorCollider.size = new Vector3(levelSize, 0.1f, levelSize);
        floorCollider.center = new Vector3(levelCenter, 0, levelCenter);
        LevelManager.INSTANCE.PlayfieldCollider = floorCollider;
    }
    #endregion

    #region Constructor

    #region Plan/Build/Correct/Mark Level
    /// <summary>
    /// The arrays are allocated only when null, so a fresh zeroed plan needs DestroyLevel first,
    /// which nulls both. The order matters: MarkTiles needs the planned walls, FixLevel needs the
    /// reach marks in index 6, BuildLevel reads the walls after FixLevel has opened some, and
    /// PlaceTrampolines writes index 8 of the same grid.
    /// </summary>
    public void Construct()
    {
        LevelManager.INSTANCE.LevelSize = levelSize;
        LevelManager.INSTANCE.LevelCenter = levelCenter;

        // Each new level starts with the minimum trail length for the current difficulty.
        holesCount = holesMinMax[0];
        if (tileDetails == null)
        {
            tileDetails = new int[levelSize, levelSize, 9];
        }
        if (tileHoleArray == null)
        {
            tileHoleArray = new GameObject[levelSize, levelSize, 2];
        }
        PlanLevel();
        MarkTiles();
        FixLevel();
        BuildLevel();
        PlacePickup();
        PlaceTrampolines();
        PlaceFinish();
    }

    /// <summary>
    /// This method plans the level design.
    /// Stored in int array "tileDetails"
    /// index 0: isHole (1 = true, 0 = false)
    /// index 1 to 4: Walls A, B, C or D (1 = true, 0 = false)
    /// Legend: 1 = northeast, 2 = southetast, 3 = southwest, 4 = northwest, 5 = wallCount
    /// index 6: to check castability, 0 none, 1 in progress, 2 complete
    /// 7 and 8 are reserved for marking the level tiles with holes and their walls AND x and z positions
    /// </summary>
    private void PlanLevel()
    {
        // Wall slots map to grid directions as the neighbour updates below show: slot 1 faces z +
        // 1, slot 2 faces x + 1, slot 3 faces z - 1 and slot 4 faces x - 1, with x taken from j
        // and z from i.
        int[] tileDesign = new int[4] { 1, 2, 3, 4 };
        List<int> tileAllocator = new List<int>();

        // Tiles are visited row by row in z, then along x, so for tile (j, i) the tiles at i - 1
        // and j - 1 are already planned while those at i + 1 and j + 1 are not.
        for (int i = 0; i < levelSize; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                //sets boarder walls in array for calculations in later methods
                //every border tile SHOULD have a border wall
                //northwest and southeast have walls dependend on their row/tile on the border
                if (j == 0)
                {
                    // Border walls are set on the outer side even when not counted. Because a
                    // border tile already holds its outer wall, the "no wall yet" check below
                    // skips that slot, so the neighbour accesses at i - 1 and j - 1 stay inside
                    // the grid. FixTile never clears these flags, and MarkTile, which has no
                    // bounds checks, relies on them too.
                    tileDetails[j, i, 4] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                    {
                        tileDetails[j, i, 5] += 1;
                    }
                }
                else if (j == levelSize - 1)
                {
                    tileDetails[j, i, 2] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                    {
                        tileDetails[j, i, 5] += 1;
                    }
                }
                //southwest and northeast have walls dependend on their tile on the border
                if (i == 0)
                {
                    tileDetails[j, i, 3] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                    {
                        tileDetails[j, i, 5] += 1;
                    }
                }
                else if (i == levelSize - 1)
                {
                    tileDetails[j, i, 1] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                    {
                        tileDetails[j, i, 5] += 1;
                    }
                }

                //randomize order of allocation
                tileAllocator.Clear();
                // Drawing slots 1 to 4 without replacement tries each side once per tile in random
                // order, so which sides win before maxWallCount is hit varies. Example: with
                // maxWallCount 3 and a border tile already at 1, at most two more random walls
                // fit.
                tileAllocator.AddRange(tileDesign);
                for (int k = 1; k < 5; k++)
                {
                    int randomIndex = Random.Range(0, tileAllocator.Count);
                    int wallSlot = tileAllocator[randomIndex];
                    tileAllocator.RemoveAt(randomIndex);

                    // Index 5 is read again for every slot, so walls added by earlier slots, or
                    // mirrored in by neighbours that were already planned, count toward the cap at
                    // once.
                    if (tileDetails[j, i, wallSlot] == 0 //check for wall was already there
                        && Random.Range(0, 10) < wallFrequency //check for frequency for walls
                        && tileDetails[j, i, 5] < maxWallCount) //check for wallcount not over maxWallCount
                    {
                        //tile/wall allocation
                        switch (wallSlot)
                        {
                            // Each wall is stored on both tiles it separates, this tile's slot and
                            // the neighbour's opposite slot, and raises both counts. A forward
                            // neighbour's count is not checked, so a later tile can begin its own
                            // pass at or above maxWallCount and then gains no random walls.
                            case (int)LevelWall.NorthEast:
                                tileDetails[j, i, (int)LevelWall.NorthEast] = (int)Walls.Wall;
                                tileDetails[j, i, 5]++;

                                if (i < levelSize - 1)
                                {
                                    tileDetails[j, i + 1, (int)LevelWall.SouthWest] = (int)Walls.Wall;
                                    tileDetails[j, i + 1, 5]++;
                                }

                                break;
                            case (int)LevelWall.SouthEast:
                                tileDetails[j, i, (int)LevelWall.SouthEast] = (int)Walls.Wall;
                                tileDetails[j, i, 5]++;

                                if (j < levelSize - 1)
                                {
                                    tileDetails[j + 1, i, (int)LevelWall.NorthWest] = (int)Walls.Wall;
                                    tileDetails[j + 1, i, 5]++;
                                }

                                break;
                            case (int)LevelWall.SouthWest:
                                // Backward neighbours are already planned, so the wall is added
                                // only while that neighbour is under maxWallCount, which keeps it
                                // at most at the cap.
                                if (tileDetails[j, i - 1, 5] < maxWallCount)
                                {
                                    tileDetails[j, i, (int)LevelWall.SouthWest] = (int)Walls.Wall;
                                    tileDetails[j, i, 5]++;

                                    tileDetails[j, i - 1, (int)LevelWall.NorthEast] = (int)Walls.Wall;
                                    tileDetails[j, i - 1, 5]++;
                                }

                                break;
                            case (int)LevelWall.NorthWest:
                                if (tileDetails[j - 1, i, 5] < maxWallCount)
                                {
                                    tileDetails[j, i, (int)LevelWall.NorthWest] = (int)Walls.Wall;
                                    tileDetails[j, i, 5]++;

                                    tileDetails[j - 1, i, (int)LevelWall.SouthEast] = (int)Walls.Wall;
                                    tileDetails[j - 1, i, 5]++;
                                }

                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// This method builds the level in an Assets Unity Editor fitting order
    /// </summary>
    private void BuildLevel()
    {
        // Every tile gets two stacked objects at (j, 0, i): the floor piece in slot 0 and the hole
        // piece in slot 1. Their layers are the tile state used by the pursuit: closed is floor
        // piece on floorLayer and hole piece on holeLayer, open is holeLayer and openHoleLayer.
        GameObject instantiationHandler;

        //sets level tiles
        for (int i = 0; i < levelSize; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                //builds floor tiles
                instantiationHandler = Instantiate(floorTile, new Vector3(j, 0f, i), new Quaternion());
                tileHoleArray[j, i, 0] = instantiationHandler;
                instantiationHandler.transform.SetParent(floor.transform);
                instantiationHandler.layer = floorLayer;

                instantiationHandler = Instantiate(floorHole, new Vector3(j, 0f, i), new Quaternion());
                tileHoleArray[j, i, 1] = instantiationHandler;
                instantiationHandler.transform.SetParent(floor.transform);
                instantiationHandler.layer = holeLayer;

                //sets allocations of walls
                for (int k = 1; k < 5; k++)
                {
                    // Only slots 1 and 2 are built. Each inner wall is recorded on both tiles, so
                    // building slots 3 and 4 as well would place every wall twice. The range
                    // checks skip outer-edge walls, which the outer wall pieces below cover.
                    if (tileDetails[j, i, k] == (int)Walls.Wall)
                    {
                        switch (k)
                        {
                            case 1:
                                if (i < levelSize - 1)
                                {
                                    // wallA0 stands for slot 1 (the z + 1 side) and wallA1, turned
                                    // 90 degrees, for slot 2 (the x + 1 side). Walls go into
                                    // levelGameobjectList so DestroyLevel can remove them; floor
                                    // and hole pieces are tracked through tileHoleArray instead.
                                    instantiationHandler = Instantiate(wallA0, new Vector3(j, 0f, i), Quaternion.Euler(0f, 0f, 0f));
                                    instantiationHandler.transform.SetParent(wallsA.transform);
                                    instantiationHandler.layer = floorLayer;
                                    levelGameobjectList.Add(instantiationHandler);
                                }
                                break;
                            case 2:
                                if (j < levelSize - 1)
                                {
                                    instantiationHandler = Instantiate(wallA1, new Vector3(j, 0f, i), Quaternion.Euler(0f, 90, 0f));
                                    instantiationHandler.transform.SetParent(wallsA.transform);
                                    instantiationHandler.layer = floorLayer;
                                    levelGameobjectList.Add(instantiationHandler);
                                }
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                        }
                    }
                }
            }
        }

        //outer wall belonging, in middle + sides ("0" is south, "1" west, "2" east, "3" north)
        if (outerWallsParent.childCount == 0)
        {
            // The four outer walls are built once and kept, since DestroyLevel leaves them; later
            // calls skip this block while the parent has children. Their x scale works out to (5 *
            // levelSize + 1) / 6, about 12.67 for 15 tiles.
            for (int i = 0; i < 4; i++)
            {
                if (i == 0)
                {
                    instantiationHandler = Instantiate(wallOuter, new Vector3(levelCenter, 0, 0), Quaternion.Euler(0, 180, 0));
                }
                else if (i == 1)
                {
                    instantiationHandler = Instantiate(wallOuter, new Vector3(-1, 0, levelCenter), Quaternion.Euler(0, 90, 0));
                }
                else if (i == 2)
                {
                    instantiationHandler = Instantiate(wallOuter, new Vector3(levelSize, 0, levelCenter), Quaternion.Euler(0, 270, 0));
                }
                else
                {
                    instantiationHandler = Instantiate(wallOuter, new Vector3(levelCenter, 0, levelSize), Quaternion.Euler(0, 180, 0));
                }

                instantiationHandler.transform.localScale = new Vector3(0.83333f * levelSize + 0.16667f, 1f, 1f);
                instantiationHandler.transform.SetParent(outerWallsParent);

            }
        }
    }

    private void PlacePickup()
    {
        // The pickup is created once at the grid centre and afterwards only reactivated; neither
        // ResetLevel nor DestroyLevel destroys it.
        if (!scoreMulti)
        {
            scoreMulti = Instantiate(scoreMulti2x, new Vector3(levelCenter, 0.5f, levelCenter), new Quaternion());
            scoreMulti.GetComponent<ParticleSystem>().Play();
        }
        else if (!scoreMulti.activeSelf)
        {
            scoreMulti.SetActive(true);
            scoreMulti.GetComponent<ParticleSystem>().Play();
        }
    }

    private void PlaceTrampolines()
    {
        // Each tile gets a 5 in 100 roll (trampolineFrequency against Random.Range(0, 100)) unless
        // it is the centre tile, in the 2 x 2 block at (0,0) where the holes start, or in the 2 x
        // 2 block at the far corner where PlaceFinish puts the finish.
        for (int i = 0; i < levelSize; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                if (!(j == levelCenter && i == levelCenter))
                {
                    if (!(j <= 1 && i <= 1)) //check for first middle tile +1
                    {
                        if (!(j >= levelSize - 2 && i >= levelSize - 2)) //check for last middle tile -1
                        {
                            int roll = Random.Range(0, 100);

                            if (roll < trampolineFrequency)
                            {
                                // Only the z - 1 and x - 1 neighbours are checked because the
                                // sweep has already decided them; the z + 1 and x + 1 neighbours
                                // check this tile when their turn comes. So no two trampolines
                                // share an edge, though diagonal ones may. In the branches below,
                                // j == 0 implies i >= 2 and the last case implies i == 0 with j >=
                                // 2, so the single neighbour index stays in range.
                                if (j > 0 && i > 0) //check for first row/tile
                                {
                                    if (tileDetails[j, i - 1, 8] == 0 && tileDetails[j - 1, i, 8] == 0)
                                    {
                                        InstantiateTrampoline(j, i);
                                    }
                                }
                                else if (j == 0)
                                {
                                    if (tileDetails[j, i - 1, 8] == 0)
                                    {
                                        InstantiateTrampoline(j, i);
                                    }
                                }
                                else
                                {
                                    if (tileDetails[j - 1, i, 8] == 0)
                                    {
                                        InstantiateTrampoline(j, i);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private void InstantiateTrampoline(int x, int z)
    {
        GameObject trampolineGO = null;
        // Index 8 flags the trampoline for the neighbour checks; it is cleared only when
        // DestroyLevel discards tileDetails.
        tileDetails[x, z, 8] = 1;
        trampolineGO = Instantiate(trampoline, new Vector3(x, 0, z), new Quaternion());
        trampolineGO.transform.SetParent(trampolineParent);
        trampolineList.Add(trampolineGO);
    }

    /// <summary>
    /// prevents paths without walls for very long
    /// </summary>
    private void FixLevel()
    {
        // Runs two passes outward from (0,0), ring by ring, calling FixTile on every tile still in
        // reach state 0. Ring j holds the 2j + 1 tiles whose larger coordinate is j and is walked
        // as a snake: for j = 2 the order is (0,2), (1,2), (2,2), (2,1), (2,0). Pass 1 fixes only
        // tiles whose moving coordinate is at most j / 2; for j = 4 these are (0,4), (1,4), (2,4),
        // (4,2), (4,1), (4,0). Pass 2 fixes whatever is still unreached. Tile (0,0) is the seed
        // and is never visited.
        for (int i = 1; i < 3; i++)
        {
            int xPosition = 0, zPosition = 0;
            for (int j = 1; j < levelSize; j++)
            {
                if (zPosition == 0)
                {
                    xPosition++;
                    if (tileDetails[xPosition, zPosition, 6] == 0)
                    {
                        FixTile(xPosition, zPosition);
                    }
                    for (int l = j; l > 0; l--)
                    {
                        zPosition++;
                        if (zPosition <= j / 2 || i == 2)
                        {
                            if (tileDetails[xPosition, zPosition, 6] == 0)
                            {
                                FixTile(xPosition, zPosition);
                            }
                        }
                    }
                    for (int l = j; l > 0; l--)
                    {
                        xPosition--;
                        if (xPosition <= j / 2 || i == 2)
                        {
                            if (tileDetails[xPosition, zPosition, 6] == 0)
                            {
                                FixTile(xPosition, zPosition);
                            }
                        }
                    }
                }
                else if (xPosition == 0)
                {
                    zPosition++;
                    if (tileDetails[xPosition, zPosition, 6] == 0)
                    {
                        FixTile(xPosition, zPosition);
                    }
                    for (int l = j; l > 0; l--)
                    {
                        xPosition++;
                        if (xPosition <= j / 2 || i == 2)
                        {
                            if (tileDetails[xPosition, zPosition, 6] == 0)
                            {
                                FixTile(xPosition, zPosition);
                            }
                        }
                    }
                    for (int l = j; l > 0; l--)
                    {
                        zPosition--;
                        if (zPosition <= j / 2 || i == 2)
                        {
                            if (tileDetails[xPosition, zPosition, 6] == 0)
                            {
                                FixTile(xPosition, zPosition);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens one wall of this unreached tile, toward the first neighbour, in the order z + 1, x +
    /// 1, z - 1, x - 1, whose reach state is not 0, and marks this tile reached at once. Both sides
    /// of the wall are cleared so BuildLevel and MarkTile agree. Wall counts in index 5 are not
    /// lowered, since only PlanLevel reads them.
    /// </summary>
    private void FixTile(int x, int z)
    {
        if (z < levelSize - 1 && tileDetails[x, z + 1, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 1] = 0;
            tileDetails[x, z + 1, 3] = 0;
        }
        else if (x < levelSize - 1 && tileDetails[x + 1, z, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 2] = 0;
            tileDetails[x + 1, z, 4] = 0;
        }
        else if (z > 0 && tileDetails[x, z - 1, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 3] = 0;
            tileDetails[x, z - 1, 1] = 0;
        }
        else if (x > 0 && tileDetails[x - 1, z, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 4] = 0;
            tileDetails[x - 1, z, 2] = 0;
        }
        else
        {
            // With no reached neighbour, the wall toward z - 1 is opened, or toward x - 1 on row
            // 0; the tile stays in state 0 until the flood fill reaches it through that gap. On
            // row 0, x is at least 1 because (0,0) is never passed in, so x - 1 stays in range.
            if (z > 0)
            {
                tileDetails[x, z, 3] = 0;
                tileDetails[x, z - 1, 1] = 0;
            }
            else
            {
                tileDetails[x, z, 4] = 0;
                tileDetails[x - 1, z, 2] = 0;
            }
        }
        // Rerunning the whole flood fill after each opened wall spreads reach through the new gap,
        // so FixLevel then skips tiles it has just made reachable.
        MarkTiles();
    }

    /// <summary>
    /// Flood fill over index 6, where 0 is not reached, 1 is reached but not yet expanded and 2 is
    /// expanded. It seeds (0,0), sweeps the rings outward letting MarkTile advance each tile, and
    /// repeats full sweeps until one changes nothing. A path that bends back toward (0,0) is only
    /// picked up on a later sweep, so several sweeps may be needed.
    /// </summary>
    private void MarkTiles()
    {
        bool anyTileMarked = false;

        // Skipped once (0,0) is already expanded, as when FixTile calls this again.
        if (tileDetails[0, 0, 6] != 2)
        {
            tileDetails[0, 0, 6] = 1;

            if (MarkTile(0, 0))
            {
                anyTileMarked = true;
            }
        }
        do
        {
            // Same ring walk as FixLevel: ring i visits 2i + 1 tiles.
            int xPosition = 0, zPosition = 0, failedInRing = 0;
            anyTileMarked = false;

            for (int i = 1; i < levelSize; i++)
            {
                if (zPosition == 0)
                {
                    xPosition++;
                    failedInRing = 0;

                    if (tileDetails[xPosition, zPosition, 6] != 2)
                    {
                        if (MarkTile(xPosition, zPosition))
                        {
                            anyTileMarked = true;
                        }
                        else
                        {
                            failedInRing++;
                        }
                    }

                    for (int l = i; l > 0; l--)
                    {
                        zPosition++;

                        if (tileDetails[xPosition, zPosition, 6] != 2)
                        {
                            if (MarkTile(xPosition, zPosition))
                            {
                                anyTileMarked = true;
                            }
                            else
                            {
                                failedInRing++;
                            }
                        }
                    }

                    for (int l = i; l > 0; l--)
                    {
                        xPosition--;
                        if (tileDetails[xPosition, zPosition, 6] != 2)
                        {
                            if (MarkTile(xPosition, zPosition))
                            {
                                anyTileMarked = true;
                            }
                            else
                            {
                                failedInRing++;
                            }
                        }
                    }
                }
                else if (xPosition == 0)
                {
                    zPosition++;
                    failedInRing = 0;

                    if (tileDetails[xPosition, zPosition, 6] != 2)
                    {
                        if (MarkTile(xPosition, zPosition))
                        {
                            anyTileMarked = true;
                        }
                        else
                        {
                            failedInRing++;
                        }
                    }

                    for (int l = i; l > 0; l--)
                    {
                        xPosition++;

                        if (tileDetails[xPosition, zPosition, 6] != 2)
                        {
                            if (MarkTile(xPosition, zPosition))
                            {
                                anyTileMarked = true;
                            }
                            else
                            {
                                failedInRing++;
                            }
                        }
                    }
                    for (int l = i; l > 0; l--)
                    {
                        zPosition--;
                        if (tileDetails[xPosition, zPosition, 6] != 2)
                        {
                            if (MarkTile(xPosition, zPosition))
                            {
                                anyTileMarked = true;
                            }
                            else
                            {
                                failedInRing++;
                            }
                        }
                    }
                }
                // failedInRing counts tiles in this ring that were not yet expanded and produced
                // no change. When it equals the whole ring, e.g. 7 for ring 3, the sweep stops
                // early and the outer rings wait for the next sweep, which runs only if an inner
                // change happened.
                if (failedInRing == i * 2 + 1)
                {
                    break;
                }
            }
        } while (anyTileMarked);
    }

    /// <summary>
    /// A tile in state 1 is expanded to 2, and every neighbour in state 0 behind an open side moves
    /// to 1. A tile in state 0 moves to 1 if a neighbour is already reached and this tile's own
    /// wall toward it is open. The return value reports only neighbours or the tile newly reaching
    /// state 1, so expanding a tile whose neighbours are all reached returns false.
    /// </summary>
    private bool MarkTile(int x, int z)
    {
        bool changed = false;
        if (tileDetails[x, z, 6] == 1)
        {
            tileDetails[x, z, 6] = 2;

            if (tileDetails[x, z, 1] == 0 && tileDetails[x, z + 1, 6] == 0)
            {
                tileDetails[x, z + 1, 6] = 1;
                changed = true;
            }
            if (tileDetails[x, z, 2] == 0 && tileDetails[x + 1, z, 6] == 0)
            {
                tileDetails[x + 1, z, 6] = 1;
                changed = true;
            }
            if (tileDetails[x, z, 3] == 0 && tileDetails[x, z - 1, 6] == 0)
            {
                tileDetails[x, z - 1, 6] = 1;
                changed = true;
            }
            if (tileDetails[x, z, 4] == 0 && tileDetails[x - 1, z, 6] == 0)
            {
                tileDetails[x - 1, z, 6] = 1;
                changed = true;
            }
        }
        else if (tileDetails[x, z, 6] == 0)
        {
            // Only this tile's own slot is read, which relies on walls being kept as mirrored
            // pairs on both tiles.
            if (z < (levelSize - 1) && tileDetails[x, z + 1, 6] != 0 && tileDetails[x, z, 1] == 0)
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
            else if (x < (levelSize - 1) && tileDetails[x + 1, z, 6] != 0 && tileDetails[x, z, 2] == 0)
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
            else if (z > 0 && tileDetails[x, z - 1, 6] != 0 && tileDetails[x, z, 3] == 0)
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
            else if (x > 0 && tileDetails[x - 1, z, 6] != 0 && tileDetails[x, z, 4] == 0)
            {
                tileDetails[x, z, 6] = 1;
                changed = true;
            }
        }
        return changed;
    }
    #endregion

    private void PlaceFinish()
    {
        // The finish goes to the tile diagonally opposite the start tile (0,0) and keeps its
        // current height.
        finish.transform.position = new Vector3(levelSize - 1, finish.transform.position.y, levelSize - 1);
    }
    #endregion

    #region Pursuit Region
    /// <summary>
    /// First startup.
    /// </summary>
    /// <param name="startFromStart"></param>
    public void StartPursuit(bool startFromStart)
    {
        // Any running pursuit is stopped first so a restart never leaves two loops moving the
        // holes.
        gameRunning = true;

        if (moveHolesCR != null)
        {
            StopCoroutine(moveHolesCR);
        }

        moveHolesCR = StartCoroutine(StartPursuitCR(startFromStart));
    }

    IEnumerator StartPursuitCR(bool startFromStart)
    {
        // From the start, both markers go to tile (0,0). Otherwise they go to LevelManager's ball
        // reset point with the height forced to the start height; that point is not rounded to a
        // tile, and the later (int) casts truncate it toward zero.
        if (startFromStart)
        {
            preHolePosition = startPosition;
            postHolePosition = startPosition;
        }
        else
        {
            Vector3 ballPosition = LevelManager.INSTANCE.GetBallResetPosition();
            ballPosition.y = startPosition.y;

            preHolePosition = ballPosition;
            postHolePosition = ballPosition;
        }

        // Holes appear only after the two-second start delay, and each step then waits one
        // pursuitInterval. The field is read again on every loop, so a sensitivity change takes
        // effect on the next step.
        yield return pursuitStartDelay;
        preHole.transform.position = preHolePosition;
        preHolePFX.Play();

        while (gameRunning)
        {
            yield return pursuitInterval;

            MoveHoleSnake();
        }
    }

    private void MoveHoleSnake()
    {
        // One pursuit step: the pre hole moves one tile toward the ball along the axis with the
        // larger gap, falling back to the other axis, with ties going to z. Example: pre hole at
        // (3, 5), ball at (6.2, 4.9) gives dx = 3.2 and dz = -0.1, so x is tried first; if (4, 5)
        // is closed the pre hole moves there and tile (3, 5) opens. If neither axis works, the pre
        // hole's own tile opens and is added to the trail again.
        Vector3 holeWantedPosition = ballTransform.position;
        Vector3 movementDifference = holeWantedPosition - preHolePosition;

        bool moved = false;

        holePosition.x = preHolePosition.x;
        holePosition.z = preHolePosition.z;
        // Recorded before the move, so when the pre hole moves, the tile opened below is the one
        // it left, not its new position.
        holePositionList.Add(holePosition);

        if (Mathf.Abs(movementDifference.x) > Mathf.Abs(movementDifference.z))
        {
            moved = TryMovingOnX(movementDifference.x);
            if (!moved)
            {
                moved = TryMovingOnZ(movementDifference.z);
            }
        }
        else
        {
            moved = TryMovingOnZ(movementDifference.z);
            if (!moved)
            {
                moved = TryMovingOnX(movementDifference.x);
            }
        }

        if (moved)
        {
            PositionPreHole();
        }

        // Opening puts the floor piece on holeLayer and the hole piece on openHoleLayer and
        // enables its capsule collider; doing this again on an open tile changes nothing.
        tileHoleArray[(int)holePosition.x, (int)holePosition.z, 0].layer = holeLayer;
        tileHoleArray[(int)holePosition.x, (int)holePosition.z, 1].layer = openHoleLayer;
        tileHoleArray[(int)holePosition.x, (int)holePosition.z, 1].GetComponentInChildren<CapsuleCollider>().enabled = true;

        // Once the trail holds more than holesCount entries, the oldest is dropped, so holesCount
        // entries remain; with holesCount 3 the fourth step closes the first tile.
        if (holePositionList.Count > holesCount)
        {
            bool doublePlacementCheck = false;
            // If the oldest tile shows up again later in the trail it still belongs to the open
            // stretch, so it stays open and postHolePosition keeps its previous tile.
            for (int i = 1; i < holePositionList.Count; i++)
            {
                if (holePositionList[0] == holePositionList[i])
                {
                    doublePlacementCheck = true;
                    Debug.Log("double placement");
                    break;
                }
            }
            if (!doublePlacementCheck)
            {
                // Closing reverses the opening layers and turns off the hole's trigger through
                // HoleColliderTrigger.DisableTrigger; the closed tile becomes the post hole's
                // position.
                tileHoleArray[(int)holePositionList[0].x, (int)holePositionList[0].z, 0].layer = floorLayer;
                tileHoleArray[(int)holePositionList[0].x, (int)holePositionList[0].z, 1].layer = holeLayer;
                tileHoleArray[(int)holePositionList[0].x, (int)holePositionList[0].z, 1].GetComponentInChildren<HoleColliderTrigger>().DisableTrigger();

                postHolePosition.x = holePositionList[0].x;
                postHolePosition.z = holePositionList[0].z;
            }

            holePositionList.RemoveAt(0);

            // The post hole is moved and given floorLayer only when its tile is closed; if that
            // tile is open, the marker stays where it was and takes holeLayer.
            if (tileHoleArray[(int)postHolePosition.x, (int)postHolePosition.z, 0].layer == floorLayer)
            {
                PositionPostHole();
                postHole.layer = floorLayer;
            }
            else
            {
                postHole.layer = holeLayer;
            }


        }
    }

    /// <summary>
    /// Moves the pre hole one tile along x when the ball is more than half a tile away on that
    /// axis, the next tile is inside the grid and that tile is closed (floor piece on floorLayer).
    /// Walls in tileDetails are not consulted, while open tiles block the step. Returns whether it
    /// moved; TryMovingOnZ does the same along z.
    /// </summary>
    private bool TryMovingOnX(float difference)
    {
        bool moved = false;

        // A gap of 0.4, for example, returns false at once, so MoveHoleSnake tries the other axis.
        if (Mathf.Abs(difference) > 0.5f)
        {
            if ((difference) > 0.0f)
            {
                if (preHolePosition.x < levelSize - 1)
                {
                    if (tileHoleArray[(int)preHolePosition.x + 1, (int)preHolePosition.z, 0].layer == floorLayer)
                    {
                        preHolePosition.x++;
                        moved = true;
                    }
                }
            }
            else
            {
                if (preHolePosition.x > 0)
                {
                    if (tileHoleArray[(int)preHolePosition.x - 1, (int)preHolePosition.z, 0].layer == floorLayer)
                    {
                        preHolePosition.x--;
                        moved = true;
                    }
                }
            }
        }
        return moved;
    }

    private bool TryMovingOnZ(float difference)
    {
        bool moved = false;

        if (Mathf.Abs(difference) > 0.5f)
        {
            if ((difference) > 0.0f)
            {
                if (preHolePosition.z < levelSize - 1)
                {
                    if (tileHoleArray[(int)preHolePosition.x, (int)preHolePosition.z + 1, 0].layer == floorLayer)
                    {
                        preHolePosition.z++;
                        moved = true;
                    }
                }
            }
            else
            {
                if (preHolePosition.z > 0)
                {
                    if (tileHoleArray[(int)preHolePosition.x, (int)preHolePosition.z - 1, 0].layer == floorLayer)
                    {
                        preHolePosition.z--;
                        moved = true;
                    }
                }
            }
        }
        return moved;
    }

    /// <summary>
    /// Also called from MoveHoleSnake after each successful step; the particles mark the tile that
    /// will open on the next step.
    /// </summary>
    public void PositionPreHole()
    {
        preHole.transform.position = preHolePosition;
        preHolePFX.Play();
    }

    /// <summary>
    /// The particles play only when the tile is closed. The pickup child is shown on the first
    /// placement after a reset and then left alone until ResetPositionsAndPFX rearms it.
    /// </summary>
    public void PositionPostHole()
    {
        postHole.transform.position = postHolePosition;

        //for visualisation
        if (tileHoleArray[(int)postHolePosition.x, (int)postHolePosition.z, 0].layer == floorLayer)
        {
            postHolePFX.Play();
        }

        if (activatePostHolePickup)
        {
            postHolePickup.SetActive(true);
            activatePostHolePickup = false;
        }
    }

    /// <summary>
    /// Runs the fall-through sequence as a coroutine so it can wait between its steps.
    /// </summary>
    public void ThroughHole(Transform holeTransform)
    {
        StartCoroutine(ThroughHoleCR(holeTransform));
    }

    /// <summary>
    /// Stops the pursuit and shows the effect, parented to the hole, for one second. It then closes
    /// every open tile and returns the markers to the start while keeping holesCount, which grows
    /// by one up to holesMinMax[1]; on Easy it goes 3, 4, 5, 6. After another second the pursuit
    /// restarts from the start tile, or from the ball reset point when LevelManager reports the
    /// checkpoint moved.
    /// </summary>
    public IEnumerator ThroughHoleCR(Transform holeTransform)
    {
        gameRunning = false;
        StopCoroutine(moveHolesCR);

        throughHole = Instantiate(throughHolePFX, holeTransform);

        yield return seconds1;
        Destroy(throughHole);
        yield return new WaitForSeconds(.1f);

        postHolePickup.SetActive(false);
        CloseHoles();
        ResetPositionsAndPFX(true);

        if (holesCount < holesMinMax[1])
        {
            holesCount++;
        }
        yield return new WaitForSeconds(1f);
        StartPursuit(!LevelManager.INSTANCE.CheckpointMoved ? true : false);
    }

    /// <summary>
    /// stops all coroutines and resets parameters of the level to start point. Resets scripts prefabs.
    /// </summary>
    public void ResetLevel()
    {
        // Returns the level to its starting state: stops every coroutine, including a fall-through
        // sequence in progress, shows the score pickup again if it was hidden, clears any
        // fall-through effect, closes all holes and resets the markers with holesCount back to the
        // minimum.
        gameRunning = false;
        StopAllCoroutines();

        if (!scoreMulti.activeSelf)
        {
            PlacePickup();
        }
        if (throughHole)
        {
            throughHole.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        CloseHoles();
        ResetPositionsAndPFX(false);
    }

    /// <summary>
    /// stops all coroutines and destroys all level instantiated objects. 
    /// </summary>
    public void DestroyLevel()
    {
        // Nulling tileDetails and tileHoleArray makes the next Construct allocate fresh zeroed
        // arrays. Outer walls, the score pickup and the finish are not destroyed and are reused by
        // the next level.
        gameRunning = false;
        StopAllCoroutines();

        tileDetails = null;

        for (int i = 0; i < levelGameobjectList.Count; i++)
        {
            Destroy(levelGameobjectList[i]);
        }
        levelGameobjectList.Clear();

        for (int i = 0; i < tileHoleArray.GetLength(0); i++)
        {
            for (int j = 0; j < tileHoleArray.GetLength(1); j++)
            {
                Destroy(tileHoleArray[i, j, 0]);
                Destroy(tileHoleArray[i, j, 1]);
            }
        }
        tileHoleArray = null;

        ResetPositionsAndPFX(false);

        for (int i = 0; i < trampolineList.Count; i++)
        {
            Destroy(trampolineList[i]);
        }
        trampolineList.Clear();
    }

    /// <summary>
    /// Finds every open tile by its floor piece being on holeLayer, restores the closed layers and
    /// disables its capsule collider. tileHoleArray must be built, so this belongs between
    /// Construct and DestroyLevel.
    /// </summary>
    private void CloseHoles()
    {
        for (int i = 0; i < tileHoleArray.GetLength(0); i++)
        {
            for (int j = 0; j < tileHoleArray.GetLength(1); j++)
            {
                if (tileHoleArray[i, j, 0].layer == holeLayer)
                {
                    tileHoleArray[i, j, 0].layer = floorLayer;
                    tileHoleArray[i, j, 1].layer = holeLayer;
                    tileHoleArray[i, j, 1].GetComponentInChildren<CapsuleCollider>().enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Clears the trail and puts both markers on the start tile with their particles cleared.
    /// holesCount goes back to the minimum only when the reset did not come from a fall through a
    /// hole, which lets ThroughHoleCR keep growing it.
    /// </summary>
    public void ResetPositionsAndPFX(bool fellThroughHole)
    {
        holePosition = Vector3.zero;
        holePositionList.Clear();

        preHolePosition = startPosition;
        preHole.transform.position = preHolePosition;

        postHolePosition = startPosition;
        // preHolePosition equals startPosition at this point, so the post hole lands on the start
        // tile too.
        postHole.transform.position = preHolePosition;

        preHolePFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        postHolePFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        postHolePickup.SetActive(false);
        activatePostHolePickup = true;

        if (!fellThroughHole)
        {
            holesCount = holesMinMax[0];
        }
    }

    /// <summary>
    /// Shortens the step interval linearly with sensitivity; Easy's base of 1.5 s with sensitivity
    /// 5 gives 1.5 - 0.3 = 1.2 s. The marker particles get the same lifetime, so each burst lasts
    /// exactly one step.
    /// </summary>
    private void ChangeSensitivity()
    {
        //for pursuitInterval, note that the evaluation graph of float "Sensitivity" is linear
        float lifetime = baseLifetime - (sensitivity * 0.06f);
        pursuitInterval = new WaitForSeconds(lifetime);

        //for pre and post hole
        ParticleSystem.MainModule preHoleMainModule = preHolePFX.main;
        preHoleMainModule.startLifetime = lifetime;
        ParticleSystem.MainModule postHoleMainModule = postHolePFX.main;
        postHoleMainModule.startLifetime = lifetime;
    }
    #endregion
}
