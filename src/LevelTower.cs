/*
 * Generates a tower of 15 x 15 tile floors, builds it from prefabs, and then manages floor
 * visibility, floor colliders and the height of the outer cover as the current floor changes.
 * After Start applies the difficulty, Construct does the rest of the level build. It plans holes
 * and walls for every tile in the shared tileDetails grid and carves fixed openings into higher
 * floors. It flood-fills reachability from the (0,0) corner, opens walls or fills holes to join
 * cut-off tiles, then instantiates tiles, walls, pickups and the finish. Built objects are filed
 * by floor and by ring max(x, z), so fades sweep outward from that corner. DestroyLevel removes
 * the per-level objects and nulls the grid so the next Construct starts from zeros.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelTower : MonoBehaviour
{
    /// <summary>
    /// BuildTile uses floorTile for tiles whose slot-8 code is 0, floorTileSpecial for codes 1 to 4
    /// and floorTileSpecialCorner for codes 5 to 8; floorHole is built wherever the tile state is
    /// 1.
    /// </summary>
    [SerializeField] private GameObject floorTile;
    [SerializeField] private GameObject floorTileSpecial;
    [SerializeField] private GameObject floorTileSpecialCorner;
    [SerializeField] private GameObject floorHole;
    /// <summary>
    /// wallA0 is placed for a tile's up wall at yaw 0 and wallA1 for its right wall at yaw 90;
    /// wallOuter makes the four tower sides that BuildLevel creates once.
    /// </summary>
    [SerializeField] private GameObject wallA0;
    [SerializeField] private GameObject wallA1;
    [SerializeField] private GameObject wallA2;
    [SerializeField] private GameObject wallA3;
    [SerializeField] private GameObject wallOuter;

    /// <summary>
    /// floorParent must carry a BoxCollider, which Start takes as the playfield collider, and it
    /// receives every tile and cutout collider object. outerWallsParent both holds the outer walls
    /// and is the transform that AdjustTowerCover scales and moves.
    /// </summary>
    [SerializeField] private GameObject floorParent;
    [SerializeField] private GameObject wallsParent;
    [SerializeField] private Transform outerWallsParent;
    [SerializeField] private GameObject pickupsParent;
    /// <summary>
    /// PlaceFinish moves the finish to the top floor's far corner; Start records its initial y as
    /// the base height for that move.
    /// </summary>
    [SerializeField] private GameObject finish;

    /// <summary>
    /// These pickup prefabs need a ParticleSystem on their root, because PlacePickUps and
    /// ShowHidePickups call GetComponent&lt;ParticleSystem&gt;() on every placed pickup.
    /// </summary>
    [SerializeField] private GameObject points100;
    [SerializeField] private GameObject points500;
    [SerializeField] private GameObject scoreMulti2x;

    /// <summary>
    /// BuildLevel adds one trigger BoxCollider per upper floor to colliderMoveTriggersParent.
    /// cutoutCollidersPrefab needs a BoxCollider on its root and at least one child, as
    /// PlaceCutoutColliders resizes the first and adds colliders to the second.
    /// </summary>
    [SerializeField] private GameObject colliderMoveTriggersParent;
    [SerializeField] private GameObject cutoutCollidersPrefab;

    /// <summary>
    /// floorHoleFrequency is a percent compared against Random.Range(0, 100);
    /// upperFloorsWallFrequency is out of 10, so 5 is a 50% roll. Start replaces both whenever the
    /// difficulty matches one of its four cases, and it always forces upperFloorMaxWallCount to 1
    /// and addBordersToWallcount to false, whatever the Inspector holds.
    /// </summary>
    [SerializeField] [Range(0, 100)] private int floorHoleFrequency = 40;
    [SerializeField] [Range(0, 10)] private int upperFloorsWallFrequency = 5;
    [SerializeField] [Range(0, 3)] private int upperFloorMaxWallCount = 1;
    [SerializeField] private bool addBordersToWallcount = true;

    /// <summary>
    /// Layout is [floor, x, z, slot] with 9 slots. Slot 0 is the tile state: 0 solid tile, 1 hole,
    /// 2 nothing built. Slots 1 to 4 are wall flags for up (+z), right (+x), down (-z) and left
    /// (-x). Slot 5 counts walls on the tile. Slot 6 is the reach mark: 0 unreached, 1 reached but
    /// not yet spread, 2 spread. Slot 7 is the pickup: 0 none, 2 worth 100, 3 worth 500. Slot 8 is
    /// the special-tile code 0 to 8 from MakeCutOuts.
    /// </summary>
    private int[,,,] tileDetails;

    /// <summary>
    /// levelSize 15 gives x and z from 0 to 14; floorDistance is the vertical spacing, so floor f
    /// sits at y = 8f. totalFloors stays 3 only if no difficulty case in Start matches.
    /// </summary>
    private int levelSize = 15;
    private int totalFloors = 3;
    private int floorDistance = 8;
    private int levelCenter;
    /// <summary>
    /// On floor 0 a wall roll passes when Random.Range(0, 10) &lt; 5, a 50% chance, and a tile
    /// takes no more random walls once its count reaches 2.
    /// </summary>
    private int bottomFloorWallFrequency = 5;
    private int bottomFloorMaxWallCount = 2;
    private float finishOriginalYPos;
    /// <summary>
    /// Tiles.NoHole is 0 and serves both as the index of slot 0 and as the solid value stored in
    /// it; Tiles.Hole is 1; the value 2 in slot 0 has no enum name. Walls.Wall (1) is the set state
    /// of slots 1 to 4.
    /// </summary>
    private enum Tiles {NoHole, Hole}
    private enum Walls {NoWall, Wall};
    GameObject elevatorTile;

    /// <summary>
    /// floorListArray[floor, ring] holds every tile, hole and wall object of that floor whose
    /// max(x, z) equals ring. Ring 0 is the single corner tile and ring 14 the outermost L-shaped
    /// band; fades walk these rings in order. pickupsListArray keeps each floor's pickups for
    /// showing, hiding and destroying.
    /// </summary>
    List<GameObject>[,] floorListArray;
    List<GameObject>[] pickupsListArray;
    /// <summary>
    /// One handle is shared by FadeFloor and ShowHideFloorInstantly, so starting a fade or an
    /// instant change stops whichever fade is running. waitTimeFade is the cached 0.02 s pause
    /// between rings.
    /// </summary>
    Coroutine coroutine;
    WaitForSeconds waitTimeFade = new WaitForSeconds(0.02f);
    /// <summary>
    /// The playfield collider's physic material is copied onto every cutout collider, so Start must
    /// have run before Construct.
    /// </summary>
    BoxCollider playfieldCollider;
    /// <summary>
    /// Set after the first MakeCutOuts. Cutout collider objects are therefore created during the
    /// first build only, and DestroyLevel does not remove them.
    /// </summary>
    bool cutoutCollidersSet = false;
    GameObject floorTrigger;
    Coroutine adjustTowerCoverCR;
    /// <summary>
    /// Seeded by the difficulty and spent as a budget by PlanPickups, then overwritten by
    /// PlacePickUps with the sum of the pickups actually built. The two agree, since planning
    /// places every counted pickup.
    /// </summary>
    int totalPickupValue;
    /// <summary>
    /// One flag per floor, true after a floor is shown or faded in and false after it is hidden or
    /// faded out; Construct allocates it all false and DestroyLevel nulls it.
    /// </summary>
    bool[] floorVisibilityArray;

    private void Start()
    {
        // Physics.gravity is global, so every Start of this component resets it to the standard
        // downward 9.81.
        Physics.gravity = new Vector3(0, -9.81f, 0);
        finishOriginalYPos = finish.transform.position.y;
        upperFloorMaxWallCount = 1;
        addBordersToWallcount = false;

        // Each harder case adds a floor, raises the hole chance, enlarges the pickup budget and
        // lowers the upper-floor wall roll. Easy's 10 passes every roll (Random.Range(0, 10) is
        // always below 10), while Insane's 4 passes 40%.
        if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
        {
            totalFloors = 2;
            floorHoleFrequency = 25;
            totalPickupValue = 5100;
            upperFloorsWallFrequency = 10;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium))
        {
            totalFloors = 3;
            floorHoleFrequency = 30;
            totalPickupValue = 7900;
            upperFloorsWallFrequency = 8;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard))
        {
            totalFloors = 4;
            floorHoleFrequency = 35;
            totalPickupValue = 10000;
            upperFloorsWallFrequency = 6;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane))
        {
            totalFloors = 5;
            floorHoleFrequency = 40;
            totalPickupValue = 13700;
            upperFloorsWallFrequency = 4;
        }

        // (15 - 1) / 2 = 7, the index of the middle tile.
        levelCenter = (levelSize - 1) / 2;

        playfieldCollider = floorParent.GetComponent<BoxCollider>();
        // The box is 15 by 15 and 0.1 thick, centred on tile 7, so it spans -0.5 to 14.5 in
        // floorParent's local x and z at floor 0's height.
        playfieldCollider.size = new Vector3(levelSize, 0.1f, levelSize);
        playfieldCollider.center = new Vector3(levelCenter, 0, levelCenter);

        LevelManager.INSTANCE.PlayfieldCollider = playfieldCollider;
    }

    /// <summary>
    /// Allocates the grid, object lists and visibility flags only when they are null. After
    /// DestroyLevel the grid and flags therefore come back zeroed, while the cleared lists are
    /// reused. The steps must stay in this order. Cutouts must exist before marking so their
    /// state-2 cells block the fill. Each floor is filled and repaired before anything is built.
    /// PlanPickups needs the final tile states to avoid holes and removed cells.
    /// </summary>
    public void Construct()
    {
        LevelManager.INSTANCE.LevelSize = levelSize;
        LevelManager.INSTANCE.LevelCenter = levelCenter;
        LevelManager.INSTANCE.FloorDistance = floorDistance;
        LevelManager.INSTANCE.TotalFloors = totalFloors;

        if (tileDetails == null)
        {
            tileDetails = new int[totalFloors, levelSize, levelSize, 9];
        }

        if (floorListArray == null)
        {
            floorListArray = new List<GameObject>[totalFloors, levelSize];
            for (int i = 0; i < totalFloors; i++)
            {
                for (int j = 0; j < levelSize; j++)
                {
                    floorListArray[i, j] = new List<GameObject>();
                }
            }
        }

        if (pickupsListArray == null)
        {
            pickupsListArray = new List<GameObject>[totalFloors];
            for (int i = 0; i < totalFloors; i++)
            {
                pickupsListArray[i] = new List<GameObject>();
            }
        }

        if (floorVisibilityArray == null)
        {
            floorVisibilityArray = new bool[totalFloors];
        }

        PlanLevel();
        // Easy is skipped here; with only 2 floors it would get no cutout anyway, since cutouts
        // begin at floor index 2.
        if (!GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
        {
            MakeCutOuts();
        }
        // MarkTiles first spreads reach from the start corner; FixLevel then hands every
        // still-unreached solid tile to FixTile, which reruns the fill after each change.
        for (int k = 0; k < totalFloors; k++)
        {
            MarkTiles(k, false);
            FixLevel(k);
        }
        BuildLevel();
        PlanPickups();
        PlacePickUps();
        PlaceFinish();
    }

    /// <summary>
    /// Fills slots 0 to 5 for every tile, row by row in increasing z and, within a row, increasing
    /// x. That way the tiles at x - 1 and z - 1 are final when a tile is decided. A tile becomes a
    /// hole only if neither of those earlier neighbours is one, so no two holes share an edge.
    /// Interior walls are stored on both tiles they separate, and each side's count is raised.
    /// </summary>
    private void PlanLevel()
    {
        int[] dirs = { 1, 2, 3, 4 };
        List<int> availableDirs = new List<int>();

        int wallFreq;
        int maxWallCount;
        for (int floor = 0; floor < totalFloors; floor++)
        {
            for (int z = 0; z < levelSize; z++)
            {
                for (int x = 0; x < levelSize; x++)
                {
                    // Floor 0 has no holes, and on every floor the 2x2 block at the start corner
                    // and the 2x2 block at (13 to 14, 13 to 14), where PlaceFinish puts the
                    // finish, stay solid.
                    if (floor == 0 || (x < 2 && z < 2) || (x > levelSize - 3 && z > levelSize - 3))
                    {
                        tileDetails[floor, x, z, (int)Tiles.NoHole] = 0;
                    }
                    else if (x == 0 || z == 0)
                    {
                        if (x == 0 && tileDetails[floor, x, z - 1, (int)Tiles.NoHole] != 1 && Random.Range(0, 100) < floorHoleFrequency)
                        {
                            tileDetails[floor, x, z, (int)Tiles.NoHole] = 1;
                        }
                        else if (z == 0 && tileDetails[floor, x - 1, z, (int)Tiles.NoHole] != 1 && Random.Range(0, 100) < floorHoleFrequency)
                        {
                            tileDetails[floor, x, z, (int)Tiles.NoHole] = 1;
                        }
                        else
                        {
                            tileDetails[floor, x, z, (int)Tiles.NoHole] = 0;
                        }
                    }
                    else if (tileDetails[floor, x, z - 1, (int)Tiles.NoHole] != 1 && tileDetails[floor, x - 1, z, (int)Tiles.NoHole] != 1 && Random.Range(0, 100) < floorHoleFrequency)
                    {
                        tileDetails[floor, x, z, (int)Tiles.NoHole] = 1;
                    }
                    else
                    {
                        tileDetails[floor, x, z, (int)Tiles.NoHole] = 0;
                    }

                    // Upper floors get state 2 at (0,0), so BuildTile places no tile there.
                    // MarkTile lets state-2 tiles on x == 0 or z == 0 through, so this corner
                    // still starts the fill.
                    if (floor > 0 && x == 0 && z == 0)
                    {
                        tileDetails[floor, x, z, (int)Tiles.NoHole] = 2;
                    }


                    //Check tile coords for border tiles. Set border to Wall.
                    if (x == 0)
                    {
                        // These flags do more than mark edges. The DOWN and LEFT cases below and
                        // MarkTile read neighbours at z - 1, x - 1, z + 1 or x + 1 without bounds
                        // checks, and a set border flag ends the && before that read. Border walls
                        // count toward the limit only on floor 0, because Start sets
                        // addBordersToWallcount false; floor 0's (14,14) therefore starts at 2 and
                        // takes no random wall.
                        tileDetails[floor, x, z, 4] = 1;
                        if (addBordersToWallcount || floor == 0)
                        {
                            tileDetails[floor, x, z, 5] += 1;
                        }
                    }
                    else if (x == levelSize - 1)
                    {
                        tileDetails[floor, x, z, 2] = 1;
                        if (addBordersToWallcount || floor == 0)
                        {
                            tileDetails[floor, x, z, 5] += 1;
                        }
                    }
                    if (z == 0)
                    {
                        tileDetails[floor, x, z, 3] = 1;
                        if (addBordersToWallcount || floor == 0)
                        {
                            tileDetails[floor, x, z, 5] += 1;
                        }
                    }
                    else if (z == levelSize - 1)
                    {
                        tileDetails[floor, x, z, 1] = 1;
                        if (addBordersToWallcount || floor == 0)
                        {
                            tileDetails[floor, x, z, 5] += 1;
                        }
                    }


                    // randDir is drawn once per tile, so every pass of the loop below tests that
                    // same direction with a fresh roll, and later passes change nothing once its
                    // flag is set. With a wall roll of 5 in 10, the chance that at least one of
                    // the four passes succeeds is 1 - 0.5^4, about 94%, when the counts allow it.
                    availableDirs.Clear();
                    availableDirs.AddRange(dirs);

                    if (floor == 0)
                    {
                        wallFreq = bottomFloorWallFrequency;
                        maxWallCount = bottomFloorMaxWallCount;
                    }
                    else
                    {
                        wallFreq = upperFloorsWallFrequency;
                        maxWallCount = upperFloorMaxWallCount;
                    }

                    int randDirIndex = Random.Range(0, availableDirs.Count);
                    int randDir = availableDirs[randDirIndex];
                    availableDirs.RemoveAt(randDirIndex);

                    for (int i = 1; i < 5; i++)
                    {
                        // Tiles inside the 2x2 start corner never draw walls of their own, though
                        // a neighbour can still place a shared wall on them.
                        if (x > 1 || z > 1)
                        {
                            // The tile's own count must be below the floor's maximum. UP and RIGHT
                            // do not check the neighbour's count, because that tile is decided
                            // later and will see its raised count. DOWN and LEFT do check, because
                            // that neighbour is already final.
                            if (tileDetails[floor, x, z, randDir] == 0 && Random.Range(0, 10) < wallFreq && tileDetails[floor, x, z, 5] < maxWallCount)
                            {
                                switch (randDir)
                                {
                                    //UP
                                    case 1:
                                        tileDetails[floor, x, z, 1] = 1;
                                        tileDetails[floor, x, z, 5] += 1;
                                        if (z < levelSize - 1)
                                        {
                                            tileDetails[floor, x, z + 1, 3] = 1;
                                            tileDetails[floor, x, z + 1, 5] += 1;
                                        }
                                        break;

                                    //RIGHT
                                    case 2:
                                        tileDetails[floor, x, z, 2] = 1;
                                        tileDetails[floor, x, z, 5] += 1;
                                        if (x < levelSize - 1)
                                        {
                                            tileDetails[floor, x + 1, z, 4] = 1;
                                            tileDetails[floor, x + 1, z, 5] += 1;
                                        }
                                        break;

                                    //DOWN
                                    case 3:
                                        // The wall is added only if the tile below still has room
                                        // under the same maximum, because placing it raises both
                                        // counts.
                                        if (tileDetails[floor, x, z - 1, 5] < maxWallCount)
                                        {
                                            tileDetails[floor, x, z, 3] = 1;
                                            tileDetails[floor, x, z, 5] += 1;
                                            tileDetails[floor, x, z - 1, 1] = 1;
                                            tileDetails[floor, x, z - 1, 5] += 1;
                                        }
                                        break;

                                    //LEFT
                                    case 4:
                                        if (tileDetails[floor, x - 1, z, 5] < maxWallCount)
                                        {
                                            tileDetails[floor, x, z, 4] = 1;
                                            tileDetails[floor, x, z, 5] += 1;
                                            tileDetails[floor, x - 1, z, 2] = 1;
                                            tileDetails[floor, x - 1, z, 5] += 1;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds each floor in rings. After (0,0), ring i covers the 2i + 1 tiles with max(x, z) == i,
    /// walked as an L whose direction alternates. Ring 1 runs (1,0), (1,1), (0,1), and ring 2 runs
    /// (0,2), (1,2), (2,2), (2,1), (2,0). Each ring ends on an axis, which the z == 0 / x == 0 test
    /// uses to pick the next direction. 1 + 3 + 5 + ... + 29 = 225 tiles per floor.
    /// </summary>
    private void BuildLevel()
    {
        for (int floor = 0; floor < totalFloors; floor++)
        {
            int x = 0;
            int z = 0;
            int i = 0;

            BuildTile(floor, x, z);

            for (i = 1; i < levelSize; i++)
            {
                if (z == 0)
                {
                    x++;
                    BuildTile(floor, x, z);

                    for (int j = i; j > 0; j--)
                    {
                        z++;
                        BuildTile(floor, x, z);
                    }
                    for (int k = i; k > 0; k--)
                    {
                        x--;
                        BuildTile(floor, x, z);
                    }
                }
                else if (x == 0)
                {
                    z++;
                    BuildTile(floor, x, z);

                    for (int j = i; j > 0; j--)
                    {
                        x++;
                        BuildTile(floor, x, z);
                    }
                    for (int k = i; k > 0; k--)
                    {
                        z--;
                        BuildTile(floor, x, z);
                    }
                }
            }
        }


        // Added only when the parent has no BoxCollider yet, so repeated builds don't stack them.
        // Each upper floor gets a 0.4 x 1 x 0.4 trigger at local height i * 8; with 3 floors that
        // is 8 and 16.
        if (!colliderMoveTriggersParent.GetComponent<BoxCollider>())
        {
            for (int i = 1; i < totalFloors; i++)
            {
                BoxCollider triggerCollider = colliderMoveTriggersParent.AddComponent<BoxCollider>();
                triggerCollider.center = new Vector3(0, i * floorDistance, 0);
                triggerCollider.size = new Vector3(0.4f, 1, 0.4f);
                triggerCollider.isTrigger = true;
            }
        }

        //Add floor trigger for player outside of playfield
        if (floorTrigger == null)
        {
            // Created once and later moved with the playfield collider. Vector3(0, -0.25f) leaves
            // z at 0, so the 0.48-tall box spans y -0.49 to -0.01 around the object's height and
            // covers the whole 15 by 15 grid.
            floorTrigger = new GameObject();
            floorTrigger.transform.position = new Vector3(levelCenter, 0, levelCenter);
            floorTrigger.name = "FloorTrigger";
            floorTrigger.tag = "Floor";
            floorTrigger.layer = 10;
            BoxCollider boxColFloorTrigger = floorTrigger.AddComponent<BoxCollider>();
            boxColFloorTrigger.center = new Vector3(0, -0.25f);
            boxColFloorTrigger.size = new Vector3(levelSize, 0.48f, levelSize);
            boxColFloorTrigger.isTrigger = true;
        }

        // Built only while outerWallsParent is empty, so the sides survive DestroyLevel and are
        // reused. Their centres are (7, 0, 0), (-1, 0, 7), (15, 0, 7) and (7, 0, 15).
        if (outerWallsParent.childCount == 0)
        {
            for (int i = 0; i < 4; i++)
            {
                GameObject outerWall;

                if (i == 0)
                {
                    outerWall = Instantiate(wallOuter, new Vector3(levelCenter, 0, 0), Quaternion.Euler(0, 180, 0));
                }
                else if (i == 1)
                {
                    outerWall = Instantiate(wallOuter, new Vector3(-1, 0, levelCenter), Quaternion.Euler(0, 90, 0));
                }
                else if (i == 2)
                {
                    outerWall = Instantiate(wallOuter, new Vector3(levelSize, 0, levelCenter), Quaternion.Euler(0, 270, 0));
                }
                else
                {
                    outerWall = Instantiate(wallOuter, new Vector3(levelCenter, 0, levelSize), Quaternion.Euler(0, 180, 0));
                }

                // For levelSize 15 the x scale is 0.83333 * 15 + 0.16667, about 12.67; the height
                // is then stretched through the parent by AdjustTowerCover.
                outerWall.transform.localScale = new Vector3((0.83333f * levelSize) + 0.16667f, 1, 1);
                outerWall.transform.SetParent(outerWallsParent);
            }
        }
    }

    /// <summary>
    /// Creates the objects for one cell: a solid tile for state 0, a hole piece for state 1 or
    /// nothing for state 2, then wall pieces. Floor 0 objects go on layer 10 and upper floors on
    /// layer 8, the layers FadeCoroutine sets for fade-in and fade-out, so only floor 0 starts
    /// faded in. Every object is filed under its floor and ring max(x, z) so fades and DestroyLevel
    /// can reach it.
    /// </summary>
    private void BuildTile(int floor, int x, int z)
    {
        GameObject obj;

        if (tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.NoHole)
        {
            // Codes 1 and 5 turn the piece 90 degrees, 2 and 6 turn it 180, 3 and 7 turn it 270,
            // and 4 and 8 keep no rotation. Code 6, for example, builds the corner piece turned
            // 180 degrees.
            int rotNum = tileDetails[floor, x, z, 8];
            if (rotNum == 0)
            {
                obj = Instantiate(floorTile, new Vector3(x, floor * floorDistance, z), new Quaternion());
            }
            else 
            {
                if(rotNum < 5)
                {
                    obj = Instantiate(floorTileSpecial, new Vector3(x, floor * floorDistance, z), new Quaternion());
                }
                else
                {
                    obj = Instantiate(floorTileSpecialCorner, new Vector3(x, floor * floorDistance, z), new Quaternion());
                }

                if (rotNum == 1 || rotNum == 5)
                {
                    obj.transform.rotation = Quaternion.Euler(0, 90, 0);
                }
                else if (rotNum == 2 || rotNum == 6)
                {
                    obj.transform.rotation = Quaternion.Euler(0, 180, 0);
                }
                else if (rotNum == 3 || rotNum == 7)
                {
                    obj.transform.rotation = Quaternion.Euler(0, 270, 0);
                }
            }
            obj.transform.SetParent(floorParent.transform);

            if (floor == 0)
            {
                obj.layer = 10;
            }
            else
            {
                obj.layer = 8;
                // Solid tiles in the upper floors' 2x2 start corner get an extra 1 x 0.1 x 1 box
                // collider at their centre.
                if (x < 2 && z < 2)
                {
                    BoxCollider col = obj.AddComponent<BoxCollider>();
                    col.size = new Vector3(1f, 0.1f, 1f);
                    col.center = Vector3.zero;
                }
            }

            floorListArray[floor, Mathf.Max(x, z)].Add(obj);
        }
        else if (tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.Hole)
        {
            obj = Instantiate(floorHole, new Vector3(x, floor * floorDistance, z), new Quaternion());
            obj.transform.SetParent(floorParent.transform);

            if (floor == 0)
            {
                obj.layer = 10;
            }
            else
            {
                obj.layer = 8;
            }

            floorListArray[floor, Mathf.Max(x, z)].Add(obj);
        }


        // Every interior wall is stored on both tiles, so drawing only the up and right flags
        // places each one once. Up flags on the top row and right flags on the right column are
        // border walls and are skipped, and down/left flags produce nothing, which leaves the
        // edges to the outer walls. The loop runs for every state, including state-2 cells.
        for (int i = 1; i < 5; i++)
        {
            if (tileDetails[floor, x, z, i] == (int)Walls.Wall)
            {
                switch (i)
                {
                    //up
                    case 1:
                        if (z < levelSize - 1)
                        {
                            obj = Instantiate(wallA0, new Vector3(x, floor * floorDistance, z), Quaternion.Euler(0, 0, 0));
                            obj.transform.SetParent(wallsParent.transform);

                            if (floor == 0)
                            {
                                obj.layer = 10;
                            }
                            else
                            {
                                obj.layer = 8;
                            }

                            floorListArray[floor, Mathf.Max(x, z)].Add(obj);
                        }
                        break;

                    //right
                    case 2:
                        if (x < levelSize - 1)
                        {
                            obj = Instantiate(wallA1, new Vector3(x, floor * floorDistance, z), Quaternion.Euler(0, 90, 0));
                            obj.transform.SetParent(wallsParent.transform);

                            if (floor == 0)
                            {
                                obj.layer = 10;
                            }
                            else
                            {
                                obj.layer = 8;
                            }

                            floorListArray[floor, Mathf.Max(x, z)].Add(obj);
                        }
                        break;

                    //down
                    case 3:
                        break;

                    //left
                    case 4:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Carves fixed openings into floor 2 and above. Every such floor gets a 5 x 5 gap in the
    /// centre. From floor 3, two 3-tile slots along z = 7 reach the left and right edges, and floor
    /// 4 adds two along x = 7 at the front and back. Removed cells get state 2 with walls and
    /// pickup cleared. The cells bordering each opening are forced solid and given a slot-8 code
    /// that selects a special or corner piece and its rotation.
    /// </summary>
    private void MakeCutOuts()
    {
        // min = 7 - 3 = 4 and max = 7 + 3 = 10, so the loops cover x and z 4 to 10, a 7 x 7 block
        // whose inner 5 x 5 (5 to 9) is removed and whose outer ring stays solid.
        int size = 5;
        int min = levelCenter - (((size - 1) / 2) + 1);
        int max = levelCenter + (((size - 1) / 2) + 1);
        for (int floor = 2; floor < totalFloors; floor++)
        {
            for (int i = min; i <= max; i++)
            {
                for (int j = min; j <= max; j++)
                {
                    // Here j is x and i is z. The sides get code 2 at x 4, 4 at x 10, 1 at z 4 and
                    // 3 at z 10. The corners get 7 at (4,4), 8 at (4,10), 6 at (10,4) and 5 at
                    // (10,10). Tile (4,7), for example, becomes floorTileSpecial turned 180
                    // degrees.
                    if (j == min || i == min || j == max || i == max)
                    {
                        tileDetails[floor, j, i, (int)Tiles.NoHole] = 0;

                        if (i != min && i != max)
                        {
                            if (j == min)
                            {
                                tileDetails[floor, j, i, 8] = 2;
                            }
                            else
                            {
                                tileDetails[floor, j, i, 8] = 4;
                            }
                        }
                        else if (j != min && j != max)
                        {
                            if (i == min)
                            {
                                tileDetails[floor, j, i, 8] = 1;
                            }
                            else
                            {
                                tileDetails[floor, j, i, 8] = 3;
                            }
                        }
                        else if (j == min)
                        {
                            if (i == min)
                            {
                                tileDetails[floor, j, i, 8] = 7;
                            }
                            else
                            {
                                tileDetails[floor, j, i, 8] = 8;
                            }
                        }
                        else
                        {
                            if (i == min)
                            {
                                tileDetails[floor, j, i, 8] = 6;
                            }
                            else
                            {
                                tileDetails[floor, j, i, 8] = 5;
                            }
                        }
                    }
                    else
                    {
                        tileDetails[floor, j, i, (int)Tiles.NoHole] = 2;
                        for (int k = 1; k < 5; k++)
                        {
                            tileDetails[floor, j, i, k] = 0;
                        }
                        tileDetails[floor, j, i, 7] = 0;
                    }
                }
            }

            if (!cutoutCollidersSet)
            {
                // The root box sits 0.5 above the gap, 4.8 x 1 x 4.8. Four 0.1-thick strips cover
                // the ring: the x strips at x 4 and 10 are 7 long in z (3.5 to 10.5, corners
                // included), and the z strips at z 4 and 10 are 5 long in x (4.5 to 9.5).
                Vector3[] colArrCenter = { new Vector3(min, floor * floorDistance, levelCenter), new Vector3(max, floor * floorDistance, levelCenter), new Vector3(levelCenter, floor * floorDistance, min), new Vector3(levelCenter, floor * floorDistance, max) };
                Vector3[] colArrSize = { new Vector3(1, 0.1f, size + 2), new Vector3(1, 0.1f, size + 2), new Vector3(size, 0.1f, 1), new Vector3(size, 0.1f, 1) };
                PlaceCutoutColliders(new Vector3(levelCenter, (floor * floorDistance) + 0.5f, levelCenter), new Vector3(size - 0.2f, 1, size - 0.2f), colArrCenter, colArrSize);
            }

            if (floor > 2)
            {
                // With hole = 3, j jumps from 4 to 11, so only x 0 to 3 and 11 to 14 are visited
                // on rows z 6 to 8. Rows 6 and 8 stay solid, while on row 7 the cells at x 3 and
                // 11 stay solid as ends and x 0 to 2 and 12 to 14 are removed.
                int hole = 3;
                for (int i = levelCenter - 1; i <= levelCenter + 1; i++)
                {
                    for (int j = 0; j <= levelSize - 1; j++)
                    {
                        if (j == hole + 1)
                        {
                            j = levelSize - 1 - hole;
                        }

                        if (j == hole || j == levelSize - 1 - hole || i != levelCenter)
                        {
                            tileDetails[floor, j, i, (int)Tiles.NoHole] = 0;
                            // The scheme mirrors the centre square, with x 3 acting as a right
                            // edge and x 11 as a left edge. The row-7 ends get code 4 at x 3 and 2
                            // at x 11. The side rows beside the slots get 1 on z 6 and 3 on z 8.
                            // The end cells of the side rows get 6 or 5 at x 3 and 7 or 8 at x 11,
                            // for z 6 or z 8.
                            if (i == levelCenter)
                            {
                                if (j != hole)
                                {
                                    tileDetails[floor, j, i, 8] = 2;
                                }
                                else
                                {
                                    tileDetails[floor, j, i, 8] = 4;
                                }
                            }
                            else if (j < hole || j > levelSize - 1 - hole)
                            {
                                if (i == levelCenter - 1)
                                {
                                    tileDetails[floor, j, i, 8] = 1;
                                }
                                else
                                {
                                    tileDetails[floor, j, i, 8] = 3;
                                }
                            }
                            else if (j != hole)
                            {
                                if (i == levelCenter - 1)
                                {
                                    tileDetails[floor, j, i, 8] = 7;
                                }
                                else
                                {
                                    tileDetails[floor, j, i, 8] = 8;
                                }
                            }
                            else
                            {
                                if (i == levelCenter - 1)
                                {
                                    tileDetails[floor, j, i, 8] = 6;
                                }
                                else
                                {
                                    tileDetails[floor, j, i, 8] = 5;
                                }
                            }
                        }
                        else
                        {
                            tileDetails[floor, j, i, (int)Tiles.NoHole] = 2;
                            for (int k = 1; k < 5; k++)
                            {
                                tileDetails[floor, j, i, k] = 0;
                            }
                            tileDetails[floor, j, i, 7] = 0;
                        }
                    }
                }

                if (!cutoutCollidersSet)
                {
                    // hole / 2 is the integer 1, so the 3-wide strips on rows 6 and 8 are centred
                    // at x 1 and cover x -0.5 to 2.5, with the end strip at x 3. The arrays are
                    // then rewritten for the mirrored side at x 11 and 13; this is fine because
                    // Vector3 is a struct and PlaceCutoutColliders copies each value as it assigns
                    // it.
                    Vector3[] colArrCenter = { new Vector3(hole, floor * floorDistance, levelCenter), new Vector3(hole / 2, floor * floorDistance, levelCenter - 1), new Vector3(hole / 2, floor * floorDistance, levelCenter + 1) };
                    Vector3[] colArrSize = { new Vector3(1, 0.1f, 3), new Vector3(hole, 0.1f, 1), new Vector3(hole, 0.1f, 1) };
                    PlaceCutoutColliders(new Vector3(hole / 2, (floor * floorDistance) + 0.5f, levelCenter), new Vector3(hole - 0.2f, 1, 0.8f), colArrCenter, colArrSize);

                    colArrCenter[0] = new Vector3(levelSize - 1 - hole, floor * floorDistance, levelCenter);
                    colArrCenter[1] = new Vector3(levelSize - 1 - hole / 2, floor * floorDistance, levelCenter - 1);
                    colArrCenter[2] = new Vector3(levelSize - 1 - hole / 2, floor * floorDistance, levelCenter + 1);
                    PlaceCutoutColliders(new Vector3(levelSize - 1 - hole / 2, (floor * floorDistance) + 0.5f, levelCenter), new Vector3(hole - 0.2f, 1, 0.8f), colArrCenter, colArrSize);
                }
            }

            if (floor > 3)
            {
                // The same pattern turned 90 degrees: i is now x (6 to 8) and j is z, with j
                // jumping from 4 to 11 inside the inner loop, and the cells are indexed [i, j].
                int hole = 3;
                for (int j = 0; j < levelSize; j++)
                {
                    for (int i = levelCenter - 1; i <= levelCenter + 1; i++)
                    {
                        if (j == hole + 1)
                        {
                            j = levelSize - 1 - hole;
                        }

                        if (j == hole || j == levelSize - 1 - hole || i != levelCenter)
                        {
                            tileDetails[floor, i, j, (int)Tiles.NoHole] = 0;
                            // Side rows get code 2 at x 6 and 4 at x 8. The centre column's ends
                            // get 1 at z 11 and 3 at z 3. The corner cells get 7 or 8 at x 6 and 6
                            // or 5 at x 8, for z 11 or z 3.
                            if (j < hole || j > levelSize - 1 - hole)
                            {
                                if (i == levelCenter - 1)
                                {
                                    tileDetails[floor, i, j, 8] = 2;
                                }
                                else
                                {
                                    tileDetails[floor, i, j, 8] = 4;
                                }
                            }
                            else if (i == levelCenter)
                            {
                                if (j == levelSize - 1 - hole)
                                {
                                    tileDetails[floor, i, j, 8] = 1;
                                }
                                else
                                {
                                    tileDetails[floor, i, j, 8] = 3;
                                }
                            }
                            else if (i == levelCenter - 1)
                            {
                                if (j == levelSize - 1 - hole)
                                {
                                    tileDetails[floor, i, j, 8] = 7;
                                }
                                else
                                {
                                    tileDetails[floor, i, j, 8] = 8;
                                }
                            }
                            else
                            {
                                if (j == levelSize - 1 - hole)
                                {
                                    tileDetails[floor, i, j, 8] = 6;
                                }
                                else
                                {
                                    tileDetails[floor, i, j, 8] = 5;
                                }
                            }
                        }
                        else
                        {
                            tileDetails[floor, i, j, (int)Tiles.NoHole] = 2;
                            for (int k = 1; k < 5; k++)
                            {
                                tileDetails[floor, i, j, k] = 0;
                            }
                            tileDetails[floor, i, j, 7] = 0;
                        }
                    }
                }

                if (!cutoutCollidersSet)
                {
                    Vector3[] colArrCenter = { new Vector3(levelCenter, floor * floorDistance, hole), new Vector3(levelCenter - 1, floor * floorDistance, hole / 2), new Vector3(levelCenter + 1, floor * floorDistance, hole / 2) };
                    Vector3[] colArrSize = { new Vector3(3, 0.1f, 1), new Vector3(1, 0.1f, hole), new Vector3(1, 0.1f, hole) };
                    PlaceCutoutColliders(new Vector3(levelCenter, (floor * floorDistance) + 0.5f, hole / 2), new Vector3(0.8f, 1, hole - 0.2f), colArrCenter, colArrSize);

                    colArrCenter[0] = new Vector3(levelCenter, floor * floorDistance, levelSize - 1 - hole);
                    colArrCenter[1] = new Vector3(levelCenter - 1, floor * floorDistance, levelSize - 1 - hole / 2);
                    colArrCenter[2] = new Vector3(levelCenter + 1, floor * floorDistance, levelSize - 1 - hole / 2);
                    PlaceCutoutColliders(new Vector3(levelCenter, (floor * floorDistance) + 0.5f, levelSize - 1 - hole / 2), new Vector3(0.8f, 1, hole - 0.2f), colArrCenter, colArrSize);
                }
            }
        }
        // Set after all floors are handled, so every floor of the first built level receives its
        // colliders and later calls add none.
        cutoutCollidersSet = true;
    }

    /// <summary>
    /// Instantiates one cutout collider object under floorParent and resizes its root BoxCollider
    /// to the given box. It then adds one BoxCollider per entry of colliderCenters to the first
    /// child, each taking the playfield collider's physic material. colliderSizes must have at
    /// least as many entries as colliderCenters.
    /// </summary>
    private void PlaceCutoutColliders(Vector3 triggerCenter, Vector3 triggerSize, Vector3[] colliderCenters, Vector3[] colliderSizes)
    {
        GameObject obj = Instantiate(cutoutCollidersPrefab);
        obj.transform.SetParent(floorParent.transform);

        BoxCollider trigger = obj.GetComponent<BoxCollider>();

        trigger.center = triggerCenter;
        trigger.size = triggerSize;

        for (int i = 0; i < colliderCenters.Length; i++)
        {
            trigger = obj.transform.GetChild(0).gameObject.AddComponent<BoxCollider>();
            trigger.material = playfieldCollider.material;
            trigger.center = colliderCenters[i];
            trigger.size = colliderSizes[i];
        }
    }

    private void PlanPickups()
    {
        int pickupCount_Points100 = 0;
        int pickupCount_Points500 = 0;

        // For Easy (5100), 5100 / 500 is the integer 10, and 10 / 1.15 truncates to 8 pickups of
        // 500; the remaining 1100 gives 11 of 100. Medium (7900) gives 13 and 14, Hard (10000) 17
        // and 15, and Insane (13700) 23 and 22, and each pair adds up exactly to its budget.
        pickupCount_Points500 = (int)(totalPickupValue / 500 / 1.15f);
        pickupCount_Points100 = (totalPickupValue - (pickupCount_Points500 * 500)) / 100;

        // The reciprocal form simplifies to p500 / (p500 + p100), the share of 500 pickups; Easy
        // gives 8 / 19, about 0.42.
        float pickupDistribution_Points500 = 1f / (((float)pickupCount_Points500 + (float)pickupCount_Points100) / (float)pickupCount_Points500);
        // The percent chance per eligible tile per sweep, in integer division: Easy gives 225 / 19
        // = 11 and then 11 / 3 = 3. Medium and Hard give 2, and Insane gives 1.
        int pickupFrequency = (levelSize * levelSize) / (pickupCount_Points100 + pickupCount_Points500) / 3;

        int x1 = 0;
        int z1 = 0;
        int floor1 = 0;
        int incrementor = 1;

        // Sweeps the whole tower forward (floor, z and x rising), then backward with incrementor
        // -1, and alternates until both counts reach zero. The counts are checked only after a
        // full sweep. A roll that picks a type whose count is already zero places nothing, so late
        // sweeps mostly place the remaining type.
        do
        {
            while (floor1 < totalFloors && floor1 > -1)
            {
                if (incrementor == 1)
                {
                    z1 = 0;
                }
                else
                {
                    z1 = levelSize - 1;
                }

                while (z1 < levelSize && z1 > -1)
                {
                    if (incrementor == 1)
                    {
                        x1 = 0;
                    }
                    else
                    {
                        x1 = levelSize - 1;
                    }

                    while (x1 < levelSize && x1 > -1)
                    {
                        // Eligible tiles are solid and hold no pickup yet, so a later sweep never
                        // stacks a second pickup on a tile.
                        if (tileDetails[floor1, x1, z1, (int)Tiles.NoHole] == (int)Tiles.NoHole && tileDetails[floor1, x1, z1, 7] == 0)
                        {
                            // Together these two tests leave out the 2x2 block at the start corner
                            // and the 2x2 block at x and z 13 to 14, where PlaceFinish puts the
                            // finish.
                            if (x1 >= 2 || z1 >= 2)
                            {
                                if (x1 <= levelSize - 3 || z1 <= levelSize - 3)
                                {
                                    if (UnityEngine.Random.Range(0, 100) < pickupFrequency)
                                    {
                                        if (UnityEngine.Random.Range(0f, 1f) < pickupDistribution_Points500)
                                        {
                                            if (pickupCount_Points500 > 0)
                                            {
                                                tileDetails[floor1, x1, z1, 7] = 3;
                                                pickupCount_Points500--;
                                            }
                                        }
                                        else
                                        {
                                            if (pickupCount_Points100 > 0)
                                            {
                                                tileDetails[floor1, x1, z1, 7] = 2;
                                                pickupCount_Points100--;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        x1 += incrementor;
                    }
                    z1 += incrementor;
                }
                floor1 += incrementor;
            }
            // A forward sweep leaves each index one past its end (15, 15, totalFloors), and a
            // backward one leaves each at -1. Stepping all three back by one puts them on the
            // matching edge before the direction flips.
            if (z1 == levelSize && x1 == levelSize && floor1 == totalFloors)
            {
                incrementor = -1;
                z1--;
                x1--;
                floor1--;
            }
            else if (z1 == -1 && x1 == -1 && floor1 == -1)
            {
                incrementor = 1;
                z1++;
                x1++;
                floor1++;
            }
        } while ((pickupCount_Points100 + pickupCount_Points500) > 0);
    }

    /// <summary>
    /// Turns slot 7 into pickup objects 0.5 above each tile and rebuilds totalPickupValue as the
    /// sum actually placed before passing it to LevelManager. Because it reads only slot 7,
    /// ResetLevel can call it again to respawn every pickup on the same tiles. Only floor 0's
    /// particle systems are started here; FadeCoroutine starts a floor's pickups when that floor
    /// fades in.
    /// </summary>
    private void PlacePickUps()
    {
        GameObject obj = null;
        int pickupValue = 0;
        totalPickupValue = 0;
        for (int floor = 0; floor < totalFloors; floor++)
        {
            pickupsListArray[floor].Clear();
            for (int z = 0; z < levelSize; z++)
            {
                for (int x = 0; x < levelSize; x++)
                {
                    if (tileDetails[floor, x, z, 7] != 0)
                    {
                        pickupValue = tileDetails[floor, x, z, 7];

                        if (pickupValue == 2)
                        {
                            obj = Instantiate(points100, new Vector3(x, floor * floorDistance + 0.5f, z), new Quaternion());
                            totalPickupValue = totalPickupValue + 100;
                        }
                        else if (pickupValue == 3)
                        {
                            obj = Instantiate(points500, new Vector3(x, floor * floorDistance + 0.5f, z), new Quaternion());
                            totalPickupValue = totalPickupValue + 500;
                        }

                        obj.transform.SetParent(pickupsParent.transform);
                        pickupsListArray[floor].Add(obj);
                    }
                }
            }
        }

        LevelManager.INSTANCE.TotalPickupValue = totalPickupValue;

        for (int i = 0; i < pickupsListArray[0].Count; i++)
        {
            pickupsListArray[0][i].GetComponent<ParticleSystem>().Play();
        }
    }

    /// <summary>
    /// Repairs one floor in two runs over the same ring walk as BuildLevel, skipping (0,0), and
    /// sends each unreached solid tile to FixTile. In run 1, each ring's first tile qualifies, and
    /// on each leg only tiles whose moving coordinate is at most i / 2 do. For ring 6 that means
    /// (0,6), x 1 to 3 on row z 6, and z 0 to 3 on column x 6. Run 2 takes every tile and also
    /// allows FixTile's fallback.
    /// </summary>
    private void FixLevel(int floor)
    {
        for (int fixRun = 1; fixRun < 3; fixRun++)
        {
            int x = 0;
            int z = 0;
            int i = 0;

            for (i = 1; i < levelSize; i++)
            {
                if (z == 0)
                {
                    x++;
                    if (tileDetails[floor, x, z, 6] == 0 && tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.NoHole)
                    {
                        FixTile(floor, x, z, false, fixRun);
                    }

                    for (int j = i; j > 0; j--)
                    {
                        z++;
                        if (z <= i / 2 || fixRun == 2)
                        {
                            if (tileDetails[floor, x, z, 6] == 0 && tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.NoHole)
                            {
                                FixTile(floor, x, z, false, fixRun);
                            }
                        }
                    }
                    for (int k = i; k > 0; k--)
                    {
                        x--;
                        if (x <= i / 2 || fixRun == 2)
                        {
                            if (tileDetails[floor, x, z, 6] == 0 && tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.NoHole)
                            {
                                FixTile(floor, x, z, false, fixRun);
                            }
                        }
                    }
                }
                else if (x == 0)
                {
                    z++;
                    if (tileDetails[floor, x, z, 6] == 0 && tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.NoHole)
                    {
                        FixTile(floor, x, z, false, fixRun);
                    }

                    for (int j = i; j > 0; j--)
                    {
                        x++;
                        if (x <= i / 2 || fixRun == 2)
                        {
                            if (tileDetails[floor, x, z, 6] == 0 && tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.NoHole)
                            {
                                FixTile(floor, x, z, false, fixRun);
                            }
                        }
                    }
                    for (int k = i; k > 0; k--)
                    {
                        z--;
                        if (z <= i / 2 || fixRun == 2)
                        {
                            if (tileDetails[floor, x, z, 6] == 0 && tileDetails[floor, x, z, (int)Tiles.NoHole] == (int)Tiles.NoHole)
                            {
                                FixTile(floor, x, z, false, fixRun);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Joins one tile to the reached area. Neighbours are checked up, right, down, left; the first
    /// with a nonzero reach mark makes this tile reached, and the wall between them is cleared on
    /// both sides. In run 2, with no reached neighbour, it clears the wall below and makes that
    /// tile solid (filling a hole) unless it is state 2. On row 0 it does the same with the wall
    /// and tile to the left.
    /// </summary>
    private void FixTile(int floor, int x, int z, bool fromMarking, int fixRun)
    {
        if (tileDetails[floor, x, z, (int)Tiles.NoHole] != 2)
        {
            if (z < levelSize - 1 && tileDetails[floor, x, z + 1, 6] != 0)
            {
                tileDetails[floor, x, z, 6] = 1;
                tileDetails[floor, x, z, 1] = 0;
                tileDetails[floor, x, z + 1, 3] = 0;
            }
            else if (x < levelSize - 1 && tileDetails[floor, x + 1, z, 6] != 0)
            {
                tileDetails[floor, x, z, 6] = 1;
                tileDetails[floor, x, z, 2] = 0;
                tileDetails[floor, x + 1, z, 4] = 0;
            }
            else if (z > 0 && tileDetails[floor, x, z - 1, 6] != 0)
            {
                tileDetails[floor, x, z, 6] = 1;
                tileDetails[floor, x, z, 3] = 0;
                tileDetails[floor, x, z - 1, 1] = 0;
            }
            else if (x > 0 && tileDetails[floor, x - 1, z, 6] != 0)
            {
                tileDetails[floor, x, z, 6] = 1;
                tileDetails[floor, x, z, 4] = 0;
                tileDetails[floor, x - 1, z, 2] = 0;
            }
            else if (fixRun == 2)
            {
                if (z > 0)
                {
                    //Added this bit to get rid of low walls
                    tileDetails[floor, x, z, 3] = 0;
                    tileDetails[floor, x, z - 1, 1] = 0;

                    if (tileDetails[floor, x, z - 1, (int)Tiles.NoHole] != 2)
                    {
                        tileDetails[floor, x, z - 1, (int)Tiles.NoHole] = 0;
                    }
                }
                else
                {
                    //Added this bit to get rid of low walls
                    tileDetails[floor, x, z, 4] = 0;
                    tileDetails[floor, x - 1, z, 2] = 0;

                    if (tileDetails[floor, x - 1, z, (int)Tiles.NoHole] != 2)
                    {
                        tileDetails[floor, x - 1, z, (int)Tiles.NoHole] = 0;
                    }
                }
            }
            // MarkTiles calls this with fromMarking true from inside its own loop and then
            // restarts that loop itself, so the flag keeps the fill from being entered a second
            // time.
            if (!fromMarking)
            {
                MarkTiles(floor, true);
            }
        }
    }

    /// <summary>
    /// Flood-fills slot 6 on one floor from (0,0). Each sweep walks the rings and calls MarkTile on
    /// every tile not yet at 2, and sweeps repeat while any call reports progress. When a round
    /// made progress, it opens one tile beyond the topmost and one beyond the rightmost tile that
    /// progressed, then starts a new round. It ends once a round's first sweep changes nothing.
    /// </summary>
    private void MarkTiles(int floor, bool fromFixing)
    {
        bool startOver;
        do
        {
            startOver = false;
            int times = 0;

            bool marked = false;
            int[] rightmostMarked = new int[2];
            int[] topmostMarked = new int[2];

            // The corner is re-seeded as reached at the start of every round unless it has already
            // been spread.
            if (tileDetails[floor, 0, 0, 6] != 2)
            {
                tileDetails[floor, 0, 0, 6] = 1;
                if (MarkTile(floor, 0, 0))
                {
                    marked = true;
                }
            }

            do
            {
                //Reset stuff for marking run
                int x = 0;
                int z = 0;
                int i = 0;

                int unmarkedTiles = 0;

                marked = false;

                for (i = 1; i < levelSize; i++)
                {
                    if (z == 0)
                    {
                        x++;
                        unmarkedTiles = 0;

                        if (tileDetails[floor, x, z, 6] != 2)
                        {
                            if (MarkTile(floor, x, z))
                            {
                                marked = true;
                                // rightmostMarked tracks the reached tile with the largest x
                                // (ties broken by larger z) on legs that run in z. topmostMarked
                                // tracks the largest z (ties broken by smaller x) on legs that run
                                // in x.
                                if (x > rightmostMarked[0] || (x == rightmostMarked[0] && z > rightmostMarked[1]))
                                {
                                    rightmostMarked[0] = x;
                                    rightmostMarked[1] = z;
                                }
                            }
                            else
                            {
                                unmarkedTiles++;
                            }
                        }

                        for (int j = i; j > 0; j--)
                        {
                            z++;

                            if (tileDetails[floor, x, z, 6] != 2)
                            {
                                if (MarkTile(floor, x, z))
                                {
                                    marked = true;
                                    if (x > rightmostMarked[0] || (x == rightmostMarked[0] && z > rightmostMarked[1]))
                                    {
                                        rightmostMarked[0] = x;
                                        rightmostMarked[1] = z;
                                    }
                                }
                                else
                                {
                                    unmarkedTiles++;
                                }
                            }
                        }

                        for (int k = i; k > 0; k--)
                        {
                            x--;

                            if (tileDetails[floor, x, z, 6] != 2)
                            {
                                if (MarkTile(floor, x, z))
                                {
                                    marked = true;
                                    if (z > topmostMarked[1] || (z == topmostMarked[1] && x < topmostMarked[0]))
                                    {
                                        topmostMarked[0] = x;
                                        topmostMarked[1] = z;
                                    }
                                }
                                else
                                {
                                    unmarkedTiles++;
                                }
                            }
                        }
                    }
                    else if (x == 0)
                    {
                        z++;
                        unmarkedTiles = 0;

                        if (tileDetails[floor, x, z, 6] != 2)
                        {
                            if (MarkTile(floor, x, z))
                            {
                                marked = true;
                                if (z > topmostMarked[1] || (z == topmostMarked[1] && x < topmostMarked[0]))
                                {
                                    topmostMarked[0] = x;
                                    topmostMarked[1] = z;
                                }
                            }
                            else
                            {
                                unmarkedTiles++;
                            }
                        }

                        for (int j = i; j > 0; j--)
                        {
                            x++;

                            if (tileDetails[floor, x, z, 6] != 2)
                            {
                                if (MarkTile(floor, x, z))
                                {
                                    marked = true;
                                    if (z > topmostMarked[1] || (z == topmostMarked[1] && x < topmostMarked[0]))
                                    {
                                        topmostMarked[0] = x;
                                        topmostMarked[1] = z;
                                    }
                                }
                                else
                                {
                                    unmarkedTiles++;
                                }
                            }
                        }

                        for (int k = i; k > 0; k--)
                        {
                            z--;

                            if (tileDetails[floor, x, z, 6] != 2)
                            {
                                if (MarkTile(floor, x, z))
                                {
                                    marked = true;
                                    if (x > rightmostMarked[0] || (x == rightmostMarked[0] && z > rightmostMarked[1]))
                                    {
                                        rightmostMarked[0] = x;
                                        rightmostMarked[1] = z;
                                    }
                                }
                                else
                                {
                                    unmarkedTiles++;
                                }
                            }
                        }
                    }
                    // If all 2i + 1 tiles of ring i were unspread and none progressed, the rest of
                    // this sweep is skipped, because outer rings can only be reached through this
                    // one.
                    if (unmarkedTiles == ((i * 2) + 1))
                    {
                        break;
                    }
                }
                times++;
            } while (marked);

            // times > 1 means some sweep of this round made progress. topmostMarked and
            // rightmostMarked start at (0,0) each round and record only tiles whose MarkTile call
            // returned true in this round.
            if (times > 1)
            {
                if (topmostMarked[1] < levelSize - 1)
                {
                    // Normally the tile directly above the topmost one is made solid (a hole
                    // becomes floor) and FixTile joins it to a reached neighbour.
                    if (tileDetails[floor, topmostMarked[0], topmostMarked[1] + 1, (int)Tiles.NoHole] != 2)
                    {
                        tileDetails[floor, topmostMarked[0], topmostMarked[1] + 1, (int)Tiles.NoHole] = 0;
                        FixTile(floor, topmostMarked[0], topmostMarked[1] + 1, true, 2);
                    }
                    else
                    {
                        // If the tile above is a removed cell, the code walks left along the
                        // topmost row while tiles are reached and x > 0, and opens the first
                        // unreached tile found, or the one at x 0.
                        while (tileDetails[floor, topmostMarked[0], topmostMarked[1], 6] != 0 && topmostMarked[0] > 0)
                        {
                            topmostMarked[0]--;
                        }
                        if (tileDetails[floor, topmostMarked[0], topmostMarked[1], (int)Tiles.NoHole] != 2)
                        {
                            tileDetails[floor, topmostMarked[0], topmostMarked[1], (int)Tiles.NoHole] = 0;
                            FixTile(floor, topmostMarked[0], topmostMarked[1], true, 2);
                        }
                    }
                }


                if (rightmostMarked[0] < levelSize - 1)
                {
                    // Same idea to the right: the tile beyond the rightmost one is opened. If that
                    // is a removed cell, the walk goes up the column while tiles are reached and z
                    // < 14.
                    if (tileDetails[floor, rightmostMarked[0] + 1, rightmostMarked[1], (int)Tiles.NoHole] != 2)
                    {
                        tileDetails[floor, rightmostMarked[0] + 1, rightmostMarked[1], (int)Tiles.NoHole] = 0;
                        FixTile(floor, rightmostMarked[0] + 1, rightmostMarked[1], true, 2);
                    }
                    else
                    {
                        while (tileDetails[floor, rightmostMarked[0], rightmostMarked[1], 6] != 0 && rightmostMarked[1] < levelSize - 1)
                        {
                            rightmostMarked[1]++;
                        }
                        if (tileDetails[floor, rightmostMarked[0], rightmostMarked[1], (int)Tiles.NoHole] != 2)
                        {
                            tileDetails[floor, rightmostMarked[0], rightmostMarked[1], (int)Tiles.NoHole] = 0;
                            FixTile(floor, rightmostMarked[0], rightmostMarked[1], true, 2);
                        }
                    }
                }
                startOver = true;
            }
        } while (startOver);
    }

    /// <summary>
    /// One step of the fill; returns true when it passed reach to a new tile or reached a new tile.
    /// A tile at 1 becomes 2 and marks with 1 each neighbour across an open wall that is solid and
    /// unreached. An unreached solid tile becomes 1 if a neighbour across an open wall already has
    /// a mark. State-2 cells are skipped except on x == 0 or z == 0, which lets the upper floors'
    /// (0,0) start the fill.
    /// </summary>
    private bool MarkTile(int floor, int x, int z)
    {
        bool stuffAdded = false;

        if (tileDetails[floor, x, z, (int)Tiles.NoHole] == 2 && x != 0 && z != 0)
        {
            return false;
        }
        else
        {
            if (tileDetails[floor, x, z, 6] == 1)
            {
                tileDetails[floor, x, z, 6] = 2;

                // These neighbour reads have no bounds checks. They rely on border tiles keeping
                // their outward wall flags set, which ends the && before an out-of-range index.
                if (tileDetails[floor, x, z, 1] == 0 && tileDetails[floor, x, z + 1, (int)Tiles.NoHole] == 0 && tileDetails[floor, x, z + 1, 6] == 0)
                {
                    tileDetails[floor, x, z + 1, 6] = 1;
                    stuffAdded = true;
                }
                if (tileDetails[floor, x, z, 2] == 0 && tileDetails[floor, x + 1, z, (int)Tiles.NoHole] == 0 && tileDetails[floor, x + 1, z, 6] == 0)
                {
                    tileDetails[floor, x + 1, z, 6] = 1;
                    stuffAdded = true;
                }
                if (tileDetails[floor, x, z, 3] == 0 && tileDetails[floor, x, z - 1, (int)Tiles.NoHole] == 0 && tileDetails[floor, x, z - 1, 6] == 0)
                {
                    tileDetails[floor, x, z - 1, 6] = 1;
                    stuffAdded = true;
                }
                if (tileDetails[floor, x, z, 4] == 0 && tileDetails[floor, x - 1, z, (int)Tiles.NoHole] == 0 && tileDetails[floor, x - 1, z, 6] == 0)
                {
                    tileDetails[floor, x - 1, z, 6] = 1;
                    stuffAdded = true;
                }
            }
            else if (tileDetails[floor, x, z, 6] == 0 && tileDetails[floor, x, z, (int)Tiles.NoHole] == 0)
            {
                if (z < levelSize - 1 && tileDetails[floor, x, z + 1, 6] != 0 && tileDetails[floor, x, z, 1] == 0)
                {
                    tileDetails[floor, x, z, 6] = 1;
                    stuffAdded = true;
                }
                else if (x < levelSize - 1 && tileDetails[floor, x + 1, z, 6] != 0 && tileDetails[floor, x, z, 2] == 0)
                {
                    tileDetails[floor, x, z, 6] = 1;
                    stuffAdded = true;
                }
                else if (z > 0 && tileDetails[floor, x, z - 1, 6] != 0 && tileDetails[floor, x, z, 3] == 0)
                {
                    tileDetails[floor, x, z, 6] = 1;
                    stuffAdded = true;
                }
                else if (x > 0 && tileDetails[floor, x - 1, z, 6] != 0 && tileDetails[floor, x, z, 4] == 0)
                {
                    tileDetails[floor, x, z, 6] = 1;
                    stuffAdded = true;
                }
            }
            return stuffAdded;
        }
    }

    private void PlaceFinish()
    {
        // Puts the finish over the top floor's corner (14, 14), raised by (totalFloors - 1) * 8
        // from its starting height; Hard's 4 floors lift it by 24.
        finish.transform.position = new Vector3(levelSize - 1, finishOriginalYPos + ((totalFloors - 1) * floorDistance), levelSize - 1);
    }

    /// <summary>
    /// Starts a ring-by-ring fade for one floor and replaces any fade still running through the
    /// shared handle. timeOut is the pause used between objects when fadeBatches is set.
    /// </summary>
    public void FadeFloor(int floor, float timeWait, bool fadeIn, float fadeTime, bool fadeBatches, WaitForSeconds timeOut)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }

        coroutine = StartCoroutine(FadeCoroutine(floorListArray, floor, timeWait, fadeIn, fadeTime, fadeBatches, timeOut));
    }

    /// <summary>
    /// A fade-in sets the visibility flag first, then moves objects to layer 10 ring by ring from
    /// the start corner outward. It waits 0.02 s after each ring (at least 0.3 s for 15 rings),
    /// then hides the floor two below and starts this floor's pickups. A fade-out first shows the
    /// floor two below and stops this floor's pickups. It then moves objects to layer 8 from the
    /// outer ring inward and clears the flag at the end.
    /// </summary>
    IEnumerator FadeCoroutine(List<GameObject>[,] listArray, int floor, float timeWait, bool fadeIn, float fadeTime, bool fadeBatches, WaitForSeconds timeOut)
    {
        if (timeWait > 0)
        {
            yield return new WaitForSeconds(timeWait);
        }

        if (fadeIn)
        {
            floorVisibilityArray[floor] = true;
            for (int i = 0; i < levelSize; i++)
            {
                for (int j = 0; j < listArray[floor, i].Count; j++)
                {
                    listArray[floor, i][j].layer = 10;

                    // The per-object pause applies only in rings whose index is a multiple of 10,
                    // which for 15 rings means rings 0 and 10.
                    if (fadeBatches && i % 10 == 0)
                    {
                        yield return timeOut;
                    }
                }
                yield return waitTimeFade;
            }

            if(floor > 1)
            {
                ShowHideFloorInstantly(floor - 2, false);
            }
            ShowHidePickups(floor, true);
        }
        else
        {
            if (floor > 1)
            {
                ShowHideFloorInstantly(floor - 2, true);
            }

            ShowHidePickups(floor, false);

            for (int i = levelSize - 1; i >= 0; i--)
            {
                for (int j = listArray[floor, i].Count - 1; j >= 0; j--)
                {
                    listArray[floor, i][j].layer = 8;

                    if (fadeBatches && i % 10 == 0)
                    {
                        yield return timeOut;
                    }
                }
                yield return waitTimeFade;
            }
            floorVisibilityArray[floor] = false;
        }
    }

    /// <summary>
    /// Sets every object on a floor to layer 10 or 8 at once, updates its visibility flag and
    /// starts or stops its pickups. It also stops the shared fade coroutine, so a fade in progress
    /// on any floor ends where it is.
    /// </summary>
    public void ShowHideFloorInstantly(int floor, bool visible)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }

        if (visible)
        {
            for (int i = 0; i < levelSize; i++)
            {
                for (int j = 0; j < floorListArray[floor, i].Count; j++)
                {
                    floorListArray[floor, i][j].layer = 10;
                }
            }
            floorVisibilityArray[floor] = true;
        }
        else
        {
            for (int i = 0; i < levelSize; i++)
            {
                for (int j = 0; j < floorListArray[floor, i].Count; j++)
                {
                    floorListArray[floor, i][j].layer = 8;
                }
            }
            floorVisibilityArray[floor] = false;
        }

        ShowHidePickups(floor, visible);
    }

    /// <summary>
    /// Moves both colliders to the given floor's height, y = floor * 8. The playfield value is a
    /// collider centre in floorParent's local space, and the trigger value is a world position.
    /// </summary>
    public void MoveFloorColliders(int playerOnFloor)
    {
        playfieldCollider.center = new Vector3(levelCenter, playerOnFloor * floorDistance, levelCenter);
        floorTrigger.transform.position = new Vector3(levelCenter, playerOnFloor * floorDistance, levelCenter);
    }

    /// <summary>
    /// The current floor is read back as center.y / 8. Without triggerEntered, the colliders move
    /// only upward, to a floor above the current one. With triggerEntered, they drop one floor only
    /// when the given floor equals the current one. For example, a collider at y 16 with floor 2
    /// and triggerEntered true moves both to y 8.
    /// </summary>
    public void MoveFloorColliders(int playerOnFloor, bool triggerEntered)
    {
        if (!triggerEntered && playerOnFloor > playfieldCollider.center.y / floorDistance)
        {
            playfieldCollider.center = new Vector3(levelCenter, playerOnFloor * floorDistance, levelCenter);
            floorTrigger.transform.position = new Vector3(levelCenter, playerOnFloor * floorDistance, levelCenter);
        }
        if (triggerEntered && playerOnFloor == playfieldCollider.center.y / floorDistance)
        {
            playfieldCollider.center = new Vector3(levelCenter, (playerOnFloor - 1) * floorDistance, levelCenter);
            floorTrigger.transform.position = new Vector3(levelCenter, (playerOnFloor - 1) * floorDistance, levelCenter);
        }
    }

    /// <summary>
    /// The parameter is a floor index. The if test uses UnityEngine.Object's bool conversion, which
    /// is false for destroyed pickups, so they are skipped. Stopping also clears particles already
    /// emitted, including those of child systems.
    /// </summary>
    void ShowHidePickups(int playerOnFloor, bool visible)
    {
        if (visible)
        {
            for (int i = 0; i < pickupsListArray[playerOnFloor].Count; i++)
            {
                if (pickupsListArray[playerOnFloor][i])
                {
                    pickupsListArray[playerOnFloor][i].GetComponent<ParticleSystem>().Play();
                }
            }
        }
        else
        {
            for (int i = 0; i < pickupsListArray[playerOnFloor].Count; i++)
            {
                if (pickupsListArray[playerOnFloor][i])
                {
                    pickupsListArray[playerOnFloor][i].GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }
    }

    public void CheckpointReset(int playerOnFloor, bool resetToFloor)
    {
        StartCoroutine(CheckpointResetCR(playerOnFloor, resetToFloor));
    }

    /// <summary>
    /// After 0.1 s, if the given floor is hidden, it is shown along with each hidden floor below
    /// it, stopping at the first visible one. The cover is snapped with resetToFloor only when that
    /// floor had been hidden, and always when resetToFloor is false. The floor colliders then move
    /// to that floor.
    /// </summary>
    IEnumerator CheckpointResetCR(int playerOnFloor, bool resetToFloor)
    {
        yield return new WaitForSeconds(0.1f);

        if (!floorVisibilityArray[playerOnFloor])
        {
            for (int i = playerOnFloor; i >= 0; i--)
            {
                if (!floorVisibilityArray[i])
                {
                    ShowHideFloorInstantly(i, true);
                    ShowHidePickups(i, true);
                }
                else
                {
                    break;
                }
            }

            if (resetToFloor)
            {
                AdjustTowerCover(playerOnFloor, resetToFloor);
            }
        }

        if (!resetToFloor)
        {
            AdjustTowerCover(playerOnFloor, resetToFloor);
        }
        MoveFloorColliders(playerOnFloor);
    }

    /// <summary>
    /// Snaps the cover with no animation and stops any running cover animation so it cannot
    /// overwrite the result. Scale y is 1 + 16f and position y is 0.8f + 0.0024f, so floor 2 gives
    /// 33 and 1.6048. Without resetToFloor, half a floor step is added: 8 to the scale and yOffset
    /// 0.4012 (half of 0.8024) to the position, giving 41 and 2.006. Position x and z are kept.
    /// </summary>
    public void AdjustTowerCover(int playerOnFloor, bool resetToFloor)
    {
        if (adjustTowerCoverCR != null)
        {
            StopCoroutine(adjustTowerCoverCR);
        }

        //Set Y scale of tower cover
        Vector3 wallScale = new Vector3(1, 1 + (playerOnFloor * 2) * floorDistance, 1);
        Vector3 towerCoverPosition = new Vector3(outerWallsParent.position.x, (playerOnFloor * 2) * floorDistance * 0.05f + (playerOnFloor * 0.0024f), outerWallsParent.position.z);
        float yOffset = ((floorDistance * 2) * 0.05f + 0.0024f) / 2;

        if (!resetToFloor)
        {
            wallScale.y = wallScale.y + floorDistance;
            towerCoverPosition.y = towerCoverPosition.y + yOffset;
        }

        outerWallsParent.localScale = wallScale;
        outerWallsParent.position = towerCoverPosition;
    }

    /// <summary>
    /// Starts an animated cover change and replaces any animation still running through the shared
    /// handle.
    /// </summary>
    public void AdjustTowerCover(int playerOnFloor, bool up, bool onFloor, bool falling)
    {
        if (adjustTowerCoverCR != null)
        {
            StopCoroutine(adjustTowerCoverCR);
        }

        adjustTowerCoverCR = StartCoroutine(AdjustTowerCoverCR(playerOnFloor, up, onFloor, falling));
    }

    /// <summary>
    /// Targets come from the same formulas as the snapping method. Falling doubles both speeds, to
    /// 6.6 scale and 3 position units per second. Going up grows the scale and then raises the
    /// position. Going down lowers the position and then shrinks the scale, after a 1.5 s wait
    /// unless falling. Each loop moves in one direction only, so a value already past its target
    /// stays as it is.
    /// </summary>
    IEnumerator AdjustTowerCoverCR(int playerOnFloor, bool up, bool onFloor, bool falling)
    {
        Vector3 targetScale = outerWallsParent.localScale;
        Vector3 targetPosition = outerWallsParent.position;

        float scaleSpeed = 3.3f;
        float positionSpeed = 1.5f;
        float yOffset = ((floorDistance * 2) * 0.05f + 0.0024f) / 2f;

        if (falling)
        {
            scaleSpeed = 6.6f;
            positionSpeed = 3f;
        }

        targetScale.y = 1 + (playerOnFloor * 2) * floorDistance;
        
        if (up)
        {
            // Going up targets one floor higher than the static formula in AdjustTowerCover.
            // Standing on a floor then takes back half a floor of scale and position offset
            // (yOffset).
            targetPosition.y = (playerOnFloor + 1) * floorDistance * 2 * 0.05f + (playerOnFloor * 0.0024f);
            // For floor 1 going up and not on a floor, the target is scale 17 + 16 = 33 and
            // position 1.6024; on a floor it is scale 25 and position 1.6024 - 0.4012 = 1.2012.
            if (onFloor)
            {
                targetScale.y += floorDistance;
                targetPosition.y -= yOffset;
            }
            else
            {
                targetScale.y += (floorDistance * 2);
            }
        }
        else
        {
            // For floor 1 going down on a floor, the target is scale 17 - 8 = 9 and position
            // 0.8024 - 0.4012 = 0.4012.
            targetPosition.y = (playerOnFloor * 2) * floorDistance * 0.05f + (playerOnFloor * 0.0024f);

            if (onFloor)
            {
                targetScale.y -= floorDistance;
                targetPosition.y -= yOffset;
            }
            if (!falling)
            {
                yield return new WaitForSeconds(1.5f);
            }
        }


        int whileCount = 0;
        if (up)
        {
            while (outerWallsParent.localScale.y < targetScale.y && whileCount < 1000)
            {
                // MoveTowards moves all three components, but the targets keep the x and z the
                // cover had when the coroutine started.
                outerWallsParent.localScale = Vector3.MoveTowards(outerWallsParent.localScale, targetScale, scaleSpeed * Time.deltaTime);
                yield return null;
            }

            while (outerWallsParent.position.y < targetPosition.y && whileCount < 1000)
            {
                outerWallsParent.position = Vector3.MoveTowards(outerWallsParent.position, targetPosition, positionSpeed * Time.deltaTime);
                yield return null;
            }
        }
        else
        {
            while (outerWallsParent.position.y > targetPosition.y && whileCount < 1000)
            {
                outerWallsParent.position = Vector3.MoveTowards(outerWallsParent.position, targetPosition, positionSpeed * Time.deltaTime);
                yield return null;
            }

            while (outerWallsParent.localScale.y > targetScale.y && whileCount < 1000)
            {
                outerWallsParent.localScale = Vector3.MoveTowards(outerWallsParent.localScale, targetScale, scaleSpeed * Time.deltaTime);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns to floor 0 without rebuilding the level. The colliders and cover go back to floor 0
    /// (scale 1, position y 0), and every visible floor from playerOnFloor down to 1 is hidden.
    /// Floor 0 is shown again when playerOnFloor is above 1, because fading in floor 2 or higher
    /// hides the floor two below. All pickups are destroyed and respawned from slot 7.
    /// </summary>
    public void ResetLevel(int playerOnFloor)
    {
        MoveFloorColliders(0);
        AdjustTowerCover(0, true);

        for (int i = playerOnFloor; i > 0; i--)
        {
            if (floorVisibilityArray[i])
            {
                ShowHideFloorInstantly(i, false);
            }
        }

        if (playerOnFloor > 1)
        {
            ShowHideFloorInstantly(0, true);
        }

        for (int i = 0; i < totalFloors; i++)
        {
            for (int j = 0; j < pickupsListArray[i].Count; j++)
            {
                // Unity destroys these objects at the end of the frame, and PlacePickUps clears
                // the lists before adding the new ones.
                Destroy(pickupsListArray[i][j]);
            }
        }
        PlacePickUps();
    }

    /// <summary>
    /// Destroys every tile, hole, wall and pickup and empties their lists for reuse. tileDetails
    /// and floorVisibilityArray are nulled so the next Construct allocates zeroed ones, which
    /// PlanLevel needs because it adds to slot 5. Outer walls, the floor trigger, the move triggers
    /// and the cutout colliders stay in place, and the guards in BuildLevel and MakeCutOuts then
    /// skip creating them again.
    /// </summary>
    public void DestroyLevel()
    {
        MoveFloorColliders(0);
        AdjustTowerCover(0, true);

        tileDetails = null;
        for (int i = 0; i < totalFloors; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                for (int k = 0; k < floorListArray[i, j].Count; k++)
                {
                    Destroy(floorListArray[i, j][k]);
                }
                floorListArray[i, j].Clear();
            }
            for (int j = 0; j < pickupsListArray[i].Count; j++)
            {
                Destroy(pickupsListArray[i][j]);
            }
            pickupsListArray[i].Clear();
        }

        floorVisibilityArray = null;
    }

    /// <summary>
    /// The cell comes from truncation: the floor is (int)y / 8 in integer division, and x and z are
    /// truncated. (3.7, 17.2, 5.9) reads floor 2, cell (3, 5). Returns true only for state 0, a
    /// solid tile; holes and removed cells give false. Positions outside the grid throw
    /// IndexOutOfRangeException, and the grid is null after DestroyLevel until the next Construct.
    /// </summary>
    public bool CheckForFloor(Vector3 position)
    {
        bool floorFound = false;
        if (tileDetails[(int)position.y / floorDistance, (int)position.x, (int)position.z, 0] == 0)
        {
            floorFound = true;
        }
        return floorFound;
    }
}
