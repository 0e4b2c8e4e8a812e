/*
 * Generates, builds and tears down a grid level with two sides, A and B, each planned in its own
 * per-tile int array. Construct runs the pipeline in order: PlanLevel writes holes, walls and
 * trampoline flags; MarkTiles and FixLevel open walls until every tile can be reached from tile
 * (0,0); BuildLevel instantiates the floor, the walls and the outer walls; the pickup, trampoline
 * and finish steps then populate the level. The arrays and the lists of spawned objects are shared
 * state, and DestroyLevel nulls the arrays so the next Construct plans on zeroed ones. FlipLevel
 * swaps the collision layers of the two wall sets and turns the floor meshes, ResetLevel respawns
 * pickups from the stored plan, and CloseHole is a coroutine that makes a hole solid for a while.
 * Start reads the difficulty from GameManager and must run before Construct.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelDoubleSided : MonoBehaviour
{

    /// <summary>
    /// Middle segment of each outer side-B edge, filled only when BuildLevel first creates the
    /// outer walls: index 0 is the z = levelSize edge, 1 the x = levelSize edge, 2 the z = 0 edge
    /// and 3 the x = -1 edge. BuildLevel hands the array to LevelManager as ExitWallsB.
    /// </summary>
    private GameObject[] bonusLevelBExitWalls = new GameObject[4];

    /// <summary>
    /// Values stored in slot 0 of the tile arrays. BuildLevel picks the floor or the hole prefab
    /// from side A's value.
    /// </summary>
    private enum Tiles
    {
        NoHole = 0,
        Hole = 1,
    }

    /// <summary>
    /// Values stored in slots 1 to 4. Every interior wall is written on both tiles it separates, so
    /// a tile can test its own side without reading its neighbour's.
    /// </summary>
    private enum Walls
    {
        NoWall = 0,
        Wall = 1,
    }

    /// <summary>
    /// Percent chance that PlanLevel makes an eligible tile a hole. Start overwrites it for each of
    /// the four difficulties, as it also does for wallFrequency, trampolinFreuquency, levelSize and
    /// totalPickupValue.
    /// </summary>
    [SerializeField][Range(0, 100)] private int floorHoleFrequency = 10;
    [SerializeField] private GameObject floorTile;
    [SerializeField] private GameObject floorHole;

    /// <summary>
    /// BuildLevel instantiates wallA0 and wallB0, unrotated, for a wall on a tile's +z side. It
    /// instantiates wallA1 and wallB1, turned 90 degrees, for the +x side.
    /// </summary>
    [SerializeField] private GameObject wallA0;
    [SerializeField] private GameObject wallA1;
    [SerializeField] private GameObject wallA2;
    [SerializeField] private GameObject wallA3;
    [SerializeField] private GameObject wallB0;
    [SerializeField] private GameObject wallB1;
    [SerializeField] private GameObject wallB2;
    [SerializeField] private GameObject wallB3;
    [SerializeField] private GameObject wallAOuter;
    [SerializeField] private GameObject wallBOuter;
    /// <summary>
    /// Out of 10: a random wall is tried when Random.Range(0, 10) &lt; wallFrequency, so a value of
    /// 5 gives a 50% chance per side.
    /// </summary>
    [SerializeField][Range(0, 10)] private int wallFrequency = 5;
    /// <summary>
    /// Cap on slot 5 when a tile adds random walls; Start leaves it unchanged. With
    /// addBordersToWallcount set, border walls alone bring a corner tile to 2, so under the default
    /// cap of 2 a corner adds no walls of its own.
    /// </summary>
    [SerializeField][Range(0, 3)] private int maxWallCount = 2;
    [SerializeField] private bool addBordersToWallcount = true;

    [SerializeField] private GameObject levelPickupsA;
    [SerializeField] private GameObject levelPickupsB;

    [SerializeField] private GameObject trampolinParentA;
    [SerializeField] private GameObject trampolinParentB;
    /// <summary>
    /// Percent chance that PlanLevel tries to place a trampoline on an eligible tile.
    /// </summary>
    [SerializeField][Range(0, 100)] private int trampolinFreuquency = 20;

    /// <summary>
    /// Yield instructions that every CloseHole run reuses.
    /// </summary>
    WaitForSeconds secondsDot5 = new WaitForSeconds(0.5f);
    WaitForSeconds seconds3 = new WaitForSeconds(3);

    /// <summary>
    /// Indexed [x, z, slot], where x is j and z is i in the loops. Slots 1 to 4 are the +z, +x, -z
    /// and -x sides: side 1 is mirrored onto the +z neighbour's side 3, and side 2 onto the +x
    /// neighbour's side 4. Slot 6 holds 0 for unreached, 1 for reached but not yet expanded, and 2
    /// for expanded. Slot 7 holds 2 for a 100 pickup and 3 for a 500 pickup. The array must start
    /// zeroed, because PlanLevel increments counts and only ever sets flags.
    /// </summary>
    private int[,,] tileDetailsA;   //0 tile(0...) / hole(1...), 1 NO wall / wall, 2 NO wall / wall, 3 NO wall / wall, 4 NO wall / wall, 5 wall count, 6 marked?, 7 valuable thing, 8 Trampolin
    /// <summary>
    /// Same layout for side B. PlanLevel gives side B its own holes and trampoline flags, but
    /// writes only border walls into its slots 1 to 4.
    /// </summary>
    private int[,,] tileDetailsB;   //0 tile(0...) / hole(1...), 1 NO wall / wall, 2 NO wall / wall, 3 NO wall / wall, 4 NO wall / wall, 5 wall count, 6 marked?, 7 valuable thing, 8 Trampolin
    private int levelSize;
    private int levelCenter;
    private int totalPickupValue;

    [SerializeField] private GameObject floor;
    [SerializeField] private GameObject wallsA;
    [SerializeField] private GameObject wallsB;
    [SerializeField] private Transform outerWallsAParent;
    [SerializeField] private Transform outerWallsBParent;

    [SerializeField] private GameObject finish;

    [SerializeField] private ParticleSystem closeHole;

    [SerializeField] private GameObject points100;
    [SerializeField] private GameObject points500;

    [SerializeField] private GameObject trampolin;

    /// <summary>
    /// floorList and floorMeshList grow together, one entry per tile. The second list holds each
    /// tile's first child, which FlipLevel rotates.
    /// </summary>
    private List<GameObject> floorList = new List<GameObject>();
    private List<Transform> floorMeshList = new List<Transform>();
    /// <summary>
    /// Interior walls of each side, whose layers FlipLevel swaps. Outer walls are not in these
    /// lists and survive DestroyLevel.
    /// </summary>
    private List<GameObject> wallsAList = new List<GameObject>();
    private List<GameObject> wallsBList = new List<GameObject>();
    private List<GameObject> pickupsAList = new List<GameObject>();
    private List<GameObject> pickupsBList = new List<GameObject>();
    private List<GameObject> trampolinsList = new List<GameObject>();

    GameObject elevatorTile;

    /// <summary>
    /// Construct reads levelSize and levelCenter, so this must have run first.
    /// </summary>
    void Start()
    {
        Physics.gravity = new Vector3(0.0f, -9.81f, 0.0f);

        // Each difficulty overrides the inspector values. levelSize is 13 in all four, while
        // harder settings raise the hole, wall, trampoline and pickup figures.
        if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
        {
            levelSize = 13;
            wallFrequency = 4;          //Smaller
            totalPickupValue = 2100;
            floorHoleFrequency = 8;     //Smaller
            trampolinFreuquency = 40;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium))
        {
            levelSize = 13;
            wallFrequency = 5;
            totalPickupValue = 2600;
            floorHoleFrequency = 14;
            trampolinFreuquency = 56;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard))
        {
            levelSize = 13;
            wallFrequency = 6;          //Bigger
            totalPickupValue = 3600;
            floorHoleFrequency = 20;    //Bigger
            trampolinFreuquency = 72;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane))
        {
            levelSize = 13;
            wallFrequency = 7;          //Bigger
            totalPickupValue = 5400;
            floorHoleFrequency = 30;    //Bigger
            trampolinFreuquency = 96;
        }

        // Index of the middle tile: (13 - 1) / 2 = 6.
        levelCenter = (levelSize - 1) / 2;

        // In the floor's local space, a box of size 13 centred on 6 spans -0.5 to 12.5. That
        // covers the tile positions 0 to 12 and reaches half a unit past the outer ones.
        BoxCollider floorCollider = floor.GetComponent<BoxCollider>();
        floorCollider.size = new Vector3(levelSize, 0.1f, levelSize);
        floorCollider.center = new Vector3(levelCenter, 0, levelCenter);
        LevelManager.INSTANCE.PlayfieldCollider = floorCollider;
    }

    /// <summary>
    /// The order matters. The connectivity pass needs the walls PlanLevel wrote, BuildLevel needs
    /// the walls after they are opened, and PlanPickups reads the hole and trampoline slots that
    /// PlanLevel filled.
    /// </summary>
    public void Construct()
    {
        LevelManager.INSTANCE.LevelSize = levelSize;
        LevelManager.INSTANCE.LevelCenter = levelCenter;

        // The arrays are reused only while non-null. DestroyLevel nulls them, so the next build
        // starts from zeroed arrays, which PlanLevel relies on.
        if (tileDetailsA == null)
            tileDetailsA = new int[levelSize, levelSize, 9];

        if (tileDetailsB == null)
            tileDetailsB = new int[levelSize, levelSize, 9];

        PlanLevel();
        // Side A first: mark which tiles are reachable, then open walls until all of them are.
        MarkTiles(tileDetailsA);
        FixLevel(tileDetailsA);
        // Side B has only border walls, so its first MarkTiles reaches every tile and FixLevel
        // finds nothing to open.
        MarkTiles(tileDetailsB);
        FixLevel(tileDetailsB);
        BuildLevel();

        // PlanPickups skips tiles flagged with a side-A trampoline, so it must follow PlanLevel.
        PlanPickups();
        PlacePickUps();

        PlaceTrampolins();
        PlaceFinish();
    }

    /// <summary>
    /// Rows i (z) form the outer loop and columns j (x) the inner one. When tile (j, i) is planned,
    /// its -x and -z neighbours are already final, and the hole, wall and trampoline rules read
    /// them.
    /// </summary>
    void PlanLevel()
    {
        // Sides are drawn below in a fresh random order for each tile. Because maxWallCount can
        // stop later sides, the order decides which sides get walls.
        int[] wallSides = new int[4] { 1, 2, 3, 4 };
        List<int> wallDirection = new List<int>();
        for (int i = 0; i < levelSize; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                // Tiles kept solid on both sides: both corners, the three tiles beside each
                // corner, the centre, and the midpoint of every edge.
                if ((j == 0 && i == 0)
                    || (j == levelSize - 1 && i == levelSize - 1)
                    || (j == levelCenter && i == levelCenter)   //Center
                    || (j == 0 && i == 1)
                    || (j == 1 && i == 1)
                    || (j == 1 && i == 0)

                    || (j == levelSize - 2 && i == levelSize - 1)
                    || (j == levelSize - 2 && i == levelSize - 2)
                    || (j == levelSize - 1 && i == levelSize - 2)

                    || j == levelCenter && (i == 0 || i == levelSize - 1)   //PositionOnX
                    || i == levelCenter && (j == 0 || j == levelSize - 1))  //PositionOnY
                {
                    tileDetailsA[j, i, 0] = (int)Tiles.NoHole;
                    tileDetailsB[j, i, 0] = (int)Tiles.NoHole;
                }
                else if (j == 0 || i == 0)
                {
                    // Edge tiles on x = 0 or z = 0. A hole on the x = 0 column is made on both
                    // sides, while one on the z = 0 row is made only on side A. An edge tile that
                    // stays solid on A becomes a hole on B. Since (0,0) is excluded above, i - 1
                    // and j - 1 stay in range, and the neighbour test keeps two holes from
                    // touching along the edge.
                    if (j == 0 && tileDetailsA[j, i - 1, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
                    {
                        tileDetailsA[j, i, 0] = (int)Tiles.Hole;
                        tileDetailsB[j, i, 0] = (int)Tiles.Hole;
                    }
                    else if (i == 0 && tileDetailsA[j - 1, i, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
                    {
                        tileDetailsA[j, i, 0] = (int)Tiles.Hole;
                    }
                    else
                    {
                        tileDetailsA[j, i, 0] = (int)Tiles.NoHole;
                        tileDetailsB[j, i, 0] = (int)Tiles.Hole;
                    }
                }
                else if (tileDetailsA[j, i - 1, 0] != (int)Tiles.Hole && tileDetailsA[j - 1, i, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
                {
                    // An interior tile becomes a hole on both sides only when neither its -z nor
                    // its -x neighbour on A is a hole. Together with the edge rules, this means no
                    // two side-A holes ever share an edge.
                    tileDetailsA[j, i, 0] = (int)Tiles.Hole;
                    tileDetailsB[j, i, 0] = (int)Tiles.Hole;
                }
                else
                {
                    tileDetailsA[j, i, 0] = (int)Tiles.NoHole;
                    tileDetailsB[j, i, 0] = (int)Tiles.NoHole;
                }

                // Border walls are set on both sides. Edge sides are never opened later, which
                // keeps every neighbour read that sits behind an open-side test, here and in
                // MarkTiles, inside the array.
                if (j == 0)
                {
                    tileDetailsA[j, i, 4] = (int)Walls.Wall;
                    tileDetailsB[j, i, 4] = (int)Walls.Wall;
                    // Each border side counts toward maxWallCount only when this flag is set.
                    if (addBordersToWallcount)
                    {
                        tileDetailsA[j, i, 5]++;
                        tileDetailsB[j, i, 5]++;
                    }
                }
                else if (j == levelSize - 1)
                {
                    tileDetailsA[j, i, 2] = (int)Walls.Wall;
                    tileDetailsB[j, i, 2] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                    {
                        tileDetailsA[j, i, 5]++;
                        tileDetailsB[j, i, 5]++;
                    }
                }
                if (i == 0)
                {
                    tileDetailsA[j, i, 3] = (int)Walls.Wall;
                    tileDetailsB[j, i, 3] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                    {
                        tileDetailsA[j, i, 5]++;
                        tileDetailsB[j, i, 5]++;
                    }
                }
                else if (i == levelSize - 1)
                {
                    tileDetailsA[j, i, 1] = (int)Walls.Wall;
                    tileDetailsB[j, i, 1] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                    {
                        tileDetailsA[j, i, 5]++;
                        tileDetailsB[j, i, 5]++;
                    }
                }

                // Refill the list so each tile draws all four sides again.
                wallDirection.Clear();
                wallDirection.AddRange(wallSides);

                for (int k = 0; k < 4; k++)
                {
                    // Drawing without replacement: pick an index, take that side, then remove it.
                    int randomValue = Random.Range(0, wallDirection.Count);
                    int current = wallDirection[randomValue];
                    wallDirection.RemoveAt(randomValue);

                    // A side is tried only if it has no wall yet, the roll passes, and the tile is
                    // under the cap. On the low edges the -z and -x sides already hold border
                    // walls, so cases 3 and 4 never read outside the array.
                    if (tileDetailsA[j, i, current] == (int)Walls.NoWall && Random.Range(0, 10) < wallFrequency && tileDetailsA[j, i, 5] < maxWallCount)
                    {
                        switch (current)
                        {
                            // A +z or +x wall is mirrored onto a neighbour not yet planned,
                            // without checking that neighbour's count. The neighbour may therefore
                            // start its own turn with a count already at or above the cap.
                            case 1:
                                tileDetailsA[j, i, 1] = (int)Walls.Wall;
                                tileDetailsA[j, i, 5]++;
                                if (i < levelSize - 1)
                                {
                                    tileDetailsA[j, i + 1, 3] = (int)Walls.Wall;
                                    tileDetailsA[j, i + 1, 5]++;
                                }
                                break;
                            case 2:
                                tileDetailsA[j, i, 2] = (int)Walls.Wall;
                                tileDetailsA[j, i, 5]++;
                                if (j < levelSize - 1)
                                {
                                    tileDetailsA[j + 1, i, 4] = (int)Walls.Wall;
                                    tileDetailsA[j + 1, i, 5]++;
                                }
                                break;
                            // -z and -x neighbours were planned earlier, so the wall is added only
                            // if that neighbour is still under the cap as well.
                            case 3:
                                if (tileDetailsA[j, i - 1, 5] < maxWallCount)
                                {
                                    tileDetailsA[j, i, 3] = (int)Walls.Wall;
                                    tileDetailsA[j, i, 5]++;
                                    tileDetailsA[j, i - 1, 1] = (int)Walls.Wall;
                                    tileDetailsA[j, i - 1, 5]++;
                                }
                                break;
                            case 4:
                                if (tileDetailsA[j - 1, i, 5] < maxWallCount)
                                {
                                    tileDetailsA[j, i, 4] = (int)Walls.Wall;
                                    tileDetailsA[j, i, 5]++;
                                    tileDetailsA[j - 1, i, 2] = (int)Walls.Wall;
                                    tileDetailsA[j - 1, i, 5]++;
                                }
                                break;
                        }
                    }
                }

                //Place Trampolines
                if (tileDetailsA[j, i, 0] == (int)Tiles.NoHole && !(j == 0 || j == levelSize - 1 || i == 0 || i == levelSize - 1))
                {
                    // Only interior solid tiles qualify, excluding the centre and the two tiles
                    // diagonal to the corners. Staying off the edge keeps i - 1 and j - 1 in
                    // range.
                    if (!((j == levelCenter && i == levelCenter) || (j == 1 && i == 1) || (j == levelSize - 2 && i == levelSize - 2)))
                    {
                        // With Easy's 40, about 40% of eligible tiles try. One try in 10 goes on
                        // side A, provided A's -x and -z neighbours are solid and have no
                        // trampoline. Otherwise it goes on B if B's -x and -z neighbours have
                        // none, and a tile failing both checks gets no trampoline. A tile is never
                        // flagged on both sides.
                        if (Random.Range(0, 100) < trampolinFreuquency)
                        {
                            if (Random.Range(0, 10) == 0 && tileDetailsA[j, i - 1, 8] == 0 && tileDetailsA[j - 1, i, 8] == 0 && tileDetailsA[j - 1, i, 0] == 0 && tileDetailsA[j, i - 1, 0] == 0)
                            {
                                tileDetailsA[j, i, 8] = 1;
                            }
                            else if (tileDetailsB[j, i - 1, 8] == 0 && tileDetailsB[j - 1, i, 8] == 0)
                            {
                                tileDetailsB[j, i, 8] = 1;
                            }
                        }
                    }
                }
            }
        }

        // Open the walls inside the 2x2 block at the far corner, where PlaceFinish puts the
        // finish, clearing both copies of each wall.
        tileDetailsA[levelSize - 1, levelSize - 1, 3] = (int)Walls.NoWall;
        tileDetailsA[levelSize - 1, levelSize - 1, 4] = (int)Walls.NoWall;
        tileDetailsA[levelSize - 2, levelSize - 1, 2] = (int)Walls.NoWall;
        tileDetailsA[levelSize - 1, levelSize - 2, 1] = (int)Walls.NoWall;
        tileDetailsA[levelSize - 2, levelSize - 1, 3] = (int)Walls.NoWall;
        tileDetailsA[levelSize - 1, levelSize - 2, 4] = (int)Walls.NoWall;
        tileDetailsA[levelSize - 2, levelSize - 2, 1] = (int)Walls.NoWall;
        tileDetailsA[levelSize - 2, levelSize - 2, 2] = (int)Walls.NoWall;
    }

    /// <summary>
    /// Floor tiles follow side A's slot 0 only. Interior walls are built for both sides, and the
    /// outer walls are built once.
    /// </summary>
    void BuildLevel()
    {
        GameObject instantiatedObject;

        //Floor
        for (int i = 0; i < levelSize; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                if (tileDetailsA[j, i, 0] == (int)Tiles.NoHole)
                {
                    instantiatedObject = Instantiate(floorTile, new Vector3(j, 0, i), new Quaternion());
                    instantiatedObject.transform.SetParent(floor.transform);
                }
                else
                {
                    instantiatedObject = Instantiate(floorHole, new Vector3(j, 0, i), new Quaternion());
                    instantiatedObject.transform.SetParent(floor.transform);
                }

                floorList.Add(instantiatedObject);
                // GetChild(0) requires both the tile prefab and the hole prefab to have a child.
                // That child is what FlipLevel turns.
                floorMeshList.Add(instantiatedObject.transform.GetChild(0));

                //Walls
                for (int k = 1; k < 5; k++)
                {
                    // Only the +z (1) and +x (2) sides are instantiated. Every interior wall is
                    // also stored as its neighbour's -z or -x side, so building all four sides
                    // would duplicate it. The range checks skip the top and right borders, which
                    // are left to the outer walls.
                    if (tileDetailsA[j, i, k] == (int)Walls.Wall)
                    {
                        switch (k)
                        {
                            case 1: //Vorne
                                if (i < levelSize - 1)
                                {
                                    instantiatedObject = Instantiate(wallA0, new Vector3(j, 0, i), Quaternion.Euler(0, 0, 0));
                                    instantiatedObject.transform.SetParent(wallsA.transform);
                                    // Side-A walls start on layer 10 and side-B walls on layer 8;
                                    // FlipLevel swaps the two.
                                    instantiatedObject.layer = 10;
                                    wallsAList.Add(instantiatedObject);
                                }
                                break;
                            case 2: //Rechts

                                if (j < levelSize - 1)
                                {
                                    instantiatedObject = Instantiate(wallA1, new Vector3(j, 0, i), Quaternion.Euler(0, 90, 0));
                                    instantiatedObject.transform.SetParent(wallsA.transform);
                                    instantiatedObject.layer = 10;
                                    wallsAList.Add(instantiatedObject);
                                }
                                break;
                            case 3: //Hinten
                                break;
                            case 4: //Links
                                break;
                        }
                    }
                    if (tileDetailsB[j, i, k] == (int)Walls.Wall)
                    {
                        switch (k)
                        {
                            case 1: //Vorne
                                if (i < levelSize - 1)
                                {
                                    // Side-B walls sit half a unit below side A's.
                                    instantiatedObject = Instantiate(wallB0, new Vector3(j, -0.5f, i), Quaternion.Euler(0, 0, 0));
                                    instantiatedObject.transform.SetParent(wallsB.transform);
                                    instantiatedObject.layer = 8;
                                    wallsBList.Add(instantiatedObject);
                                }
                                break;
                            case 2: //Rechts

                                if (j < levelSize - 1)
                                {
                                    instantiatedObject = Instantiate(wallB1, new Vector3(j, -0.5f, i), Quaternion.Euler(0, 90, 0));
                                    instantiatedObject.transform.SetParent(wallsB.transform);
                                    instantiatedObject.layer = 8;
                                    wallsBList.Add(instantiatedObject);
                                }
                                break;
                            case 3: //Hinten
                                break;
                            case 4: //Links
                                break;
                        }
                    }
                }
            }
        }

        // Outer walls are created only when the parent is empty. DestroyLevel leaves them in
        // place, so later builds reuse them.
        if (outerWallsAParent.childCount == 0)
        {
            for (int outerWall = 0; outerWall < 4; outerWall++)
            {
                if (outerWall == 0)
                {
                    instantiatedObject = Instantiate(wallAOuter, new Vector3(levelCenter, 0, 0), Quaternion.Euler(0, 180, 0));
                }
                else if (outerWall == 1)
                {
                    instantiatedObject = Instantiate(wallAOuter, new Vector3(-1, 0, levelCenter), Quaternion.Euler(0, 90, 0));
                }
                else if (outerWall == 2)
                {
                    instantiatedObject = Instantiate(wallAOuter, new Vector3(levelSize, 0, levelCenter), Quaternion.Euler(0, 270, 0));
                }
                else
                {
                    instantiatedObject = Instantiate(wallAOuter, new Vector3(levelCenter, 0, levelSize), Quaternion.Euler(0, 180, 0));
                }
                // For levelSize 13 the x scale is 0.83333 * 13 + 0.16667, about 11.0.
                instantiatedObject.transform.localScale = new Vector3(0.83333f * levelSize + 0.16667f, 1, 1);
                instantiatedObject.transform.SetParent(outerWallsAParent);
            }
        }

        if (outerWallsBParent.childCount == 0)
        {
            // Each side-B edge is built from three segments. For 13, their centres are at 2.5, 6
            // and 9.5 and their wall counts are 6, 1 and 6.
            float[] gapPositions = new float[3];
            int[] wallCounts = new int[3];
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    gapPositions[i] = (levelCenter - 1) / 2.0f;
                    wallCounts[i] = (levelSize - 1) / 2;
                }
                else if (i == 1)
                {
                    gapPositions[i] = levelCenter;
                    wallCounts[i] = 1;
                }
                else
                {
                    gapPositions[i] = levelSize - 1 - (levelCenter - 1) / 2.0f;
                    wallCounts[i] = (levelSize - 1) / 2;
                }

                for (int j = 0; j < 4; j++)
                {
                    if (j == 0)
                    {
                        instantiatedObject = Instantiate(wallBOuter, new Vector3(gapPositions[i], -0.5f, 0), Quaternion.Euler(0, 180, 0));
                        if (i == 1)
                        {
                            // The middle segment of each edge sits at levelCenter, beside the
                            // edge-midpoint tile that PlanLevel keeps solid.
                            bonusLevelBExitWalls[2] = instantiatedObject;
                        }
                    }
                    else if (j == 1)
                    {
                        instantiatedObject = Instantiate(wallBOuter, new Vector3(-1, -0.5f, gapPositions[i]), Quaternion.Euler(0, 90, 0));
                        if (i == 1)
                        {
                            bonusLevelBExitWalls[3] = instantiatedObject;
                        }
                    }
                    else if (j == 2)
                    {
                        instantiatedObject = Instantiate(wallBOuter, new Vector3(levelSize, -0.5f, gapPositions[i]), Quaternion.Euler(0, 270, 0));
                        if (i == 1)
                        {
                            bonusLevelBExitWalls[1] = instantiatedObject;
                        }
                    }
                    else
                    {
                        instantiatedObject = Instantiate(wallBOuter, new Vector3(gapPositions[i], -0.5f, levelSize), Quaternion.Euler(0, 180, 0));
                        if (i == 1)
                        {
                            bonusLevelBExitWalls[0] = instantiatedObject;
                        }
                    }


                    // Same scale formula as side A: 0.83333 * 6 + 0.16667 is about 5.17 for the
                    // end segments, and 1.0 for the middle one.
                    instantiatedObject.transform.localScale = new Vector3(0.83333f * wallCounts[i] + 0.16667f, 1, 1);
                    instantiatedObject.transform.SetParent(outerWallsBParent);
                }
            }

            // 3 segments times 4 edges gives 12 children, all placed on layer 8 with side B's
            // interior walls.
            for (int i = 0; i < 12; i++)
            {
                outerWallsBParent.GetChild(i).gameObject.layer = 8;
            }
        }
        // Assigned on every build. After the first build, the array still refers to the segments
        // created then.
        LevelManager.INSTANCE.ExitWallsB = bonusLevelBExitWalls;
    }

    /// <summary>
    /// Chooses pickup tiles on side A only and writes 2 (100) or 3 (500) into slot 7. Nothing is
    /// instantiated here.
    /// </summary>
    void PlanPickups()
    {
        int smallPickups = 0; // 100/pickup
        int bigPickups = 0;  // 500/pickup
        // Easy, 2100: integer division gives 2100 / 500 = 4, and 4 / 1.1 = 3.6 truncates to 3 big
        // pickups. Then (2100 - 1500) / 100 = 6 small ones, totalling 2100.
        bigPickups = (int)(totalPickupValue / 500 / 1.1f);
        smallPickups = (totalPickupValue - bigPickups * 500) / 100;

        // This is big / (big + small); for Easy, 3 / 9 is about 0.33.
        float chanceBig = 1.0f / (((float)bigPickups + (float)smallPickups) / (float)bigPickups);

        // Percent chance per eligible tile per sweep. For Easy, 169 / 9 = 18, then / 3 = 6.
        int frequency = (levelSize * levelSize) / (smallPickups + bigPickups) / 3;

        int j = 0;
        int k = 0;
        // The scan sweeps forward over all rows, then backward, and repeats until every pickup is
        // placed. j and k carry their end values from one sweep to the next. The do-while ends
        // only when both counts reach zero, so there must be at least as many eligible tiles as
        // pickups.
        int direction = 1;

        do
        {
            // j restarts at the start of each row, at the end that matches the direction.
            for (; k < levelSize && k > -1; k += direction)
            {
                if (direction == 1)
                {
                    j = 0;
                }
                else
                {
                    j = levelSize - 1;
                }

                for (; j < levelSize && j > -1; j += direction)
                {
                    // Eligible tiles are solid on A, hold no pickup or side-A trampoline, and lie
                    // outside the centre and the 2x2 blocks at both corners.
                    if (tileDetailsA[j, k, 0] == 0 && tileDetailsA[j, k, 7] == 0 && tileDetailsA[j, k, 8] == 0)
                    {
                        if (!(j == levelCenter && k == levelCenter) && !(j < 2 && k < 2) &&
                            !(j > (levelSize - 3) && k > (levelSize - 3)))
                        {
                            if (Random.Range(0, 100) < frequency)
                            {
                                // A roll for a big pickup when none remain places nothing on this
                                // tile in this sweep.
                                if (Random.Range(0f, 1f) < chanceBig)
                                {
                                    if (bigPickups > 0)
                                    {
                                        tileDetailsA[j, k, 7] = 3;//500
                                        bigPickups--;
                                    }
                                }
                                else if (smallPickups > 0)
                                {
                                    tileDetailsA[j, k, 7] = 2;//100
                                    smallPickups--;
                                }
                            }
                        }
                    }
                }
            }

            // A forward sweep leaves k and j at levelSize, and a backward sweep leaves them at -1.
            // Step them back into range and reverse the direction.
            if (k == levelSize && j == levelSize)
            {
                direction = -1;
                k--;
                j--;
            }
            else if (k == -1 && j == -1)
            {
                direction = 1;
                k++;
                j++;
            }

        } while (bigPickups + smallPickups > 0);
    }

    /// <summary>
    /// Spawns a pickup for every nonzero slot 7 on side A. ResetLevel calls it again to respawn the
    /// same layout, which is why the lists are cleared first.
    /// </summary>
    void PlacePickUps()
    {
        GameObject instantiatedObject = null;

        pickupsAList.Clear();
        pickupsBList.Clear();

        for (int i = 0; i < levelSize; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                if (tileDetailsA[j, i, 7] != 0)
                {
                    if (tileDetailsA[j, i, 7] == 2)
                    {
                        instantiatedObject = Instantiate(points100, new Vector3(j, 0.5f, i), new Quaternion());
                    }
                    else if (tileDetailsA[j, i, 7] == 3)
                    {
                        instantiatedObject = Instantiate(points500, new Vector3(j, 0.5f, i), new Quaternion());
                    }

                    instantiatedObject.GetComponent<ParticleSystem>().Play();
                    instantiatedObject.transform.SetParent(levelPickupsA.transform);
                    pickupsAList.Add(instantiatedObject);
                }
            }
        }
        
        LevelManager.INSTANCE.TotalPickupValue = totalPickupValue * 2;
    }

    /// <summary>
    /// Side-A trampolines stand upright under trampolinParentA. Side-B ones are turned 180 degrees
    /// about z and placed under trampolinParentB.
    /// </summary>
    void PlaceTrampolins()
    {
        GameObject instantiatedObject = null;

        for (int i = 0; i < levelSize; i++)
        {
            for (int j = 0; j < levelSize; j++)
            {
                if (tileDetailsA[j, i, 8] == 1)
                {
                    instantiatedObject = Instantiate(trampolin, new Vector3(j, 0, i), new Quaternion());
                    instantiatedObject.transform.SetParent(trampolinParentA.transform);
                    trampolinsList.Add(instantiatedObject);
                }
                else if (tileDetailsB[j, i, 8] == 1)
                {
                    instantiatedObject = Instantiate(trampolin, new Vector3(j, 0, i), Quaternion.Euler(new Vector3(0, 0, 180)));
                    instantiatedObject.transform.SetParent(trampolinParentB.transform);
                    trampolinsList.Add(instantiatedObject);
                }
            }
        }
    }
    //First tiles, then walls
    void FixLevel(int[,,] tileDetailsArray)
    {
        // Expects MarkTiles to have run first, so that slot 6 shows what is connected to (0,0).
        // The scan order is the same as PlanLevel's, and each unreached tile is seeded and its
        // wall to the -x neighbour (or the -z neighbour on the x = 0 column) is cleared. That
        // neighbour was handled earlier in this scan and is already connected, so MarkTiles can
        // spread from the seed. For example, if (4, 2) is unreached, slot 4 of (4, 2) and slot 2
        // of (3, 2) are cleared. When the scan ends, every tile is reachable.
        for (int z = 0; z < levelSize; z++)
        {
            for (int i = 0; i < levelSize; i++)
            {
                if (tileDetailsArray[i, z, 6] == 0)
                {
                    tileDetailsArray[i, z, 6] = 1;
                    // Tile (0,0) is always marked first, so i == 0 here means z is at least 1
                    // and z - 1 stays in range.
                    if (i == 0)
                    {
                        tileDetailsArray[i, z, 3] = 0;
                        tileDetailsArray[i, z - 1, 1] = 0;
                    }
                    else
                    {
                        tileDetailsArray[i, z, 4] = 0;
                        tileDetailsArray[i - 1, z, 2] = 0;
                    }
                    MarkTiles(tileDetailsArray);
                }
            }
        }
    }

    /// <summary>
    /// Flood fill from tile (0,0) through open sides, recorded in slot 6. Only walls block it;
    /// holes in slot 0 are never read. It repeats full scans until one adds nothing. It can be
    /// called again to continue from tiles already set to 1, which is how FixLevel uses it.
    /// </summary>
    void MarkTiles(int[,,] tileDetailsArray)
    {
        int tilesInGroup = -1;
        int tileCounter = 0;
        int checkInterrupt = 0;
        // (0,0) is the root. It is marked only when unmarked, so calls from FixLevel don't reset
        // its state.
        if (tileDetailsArray[0, 0, 6] == 0)
        {
            tileDetailsArray[0, 0, 6] = 1;
        }

        // tilesInGroup holds the count at the start of a pass. The first test passes because it
        // starts at -1, and the loop stops once a pass adds no tile.
        while (tileCounter > tilesInGroup)
        {
            tilesInGroup = tileCounter;

            for (int z = 0; z < levelSize; z++)
            {
                checkInterrupt = 0;

                for (int i = 0; i < levelSize; i++)
                {
                    //Check for new tile
                    if (tileDetailsArray[i, z, 6] == 1)
                    {
                        // Expanding pushes the mark to each neighbour across an open side. The
                        // unchecked index stays inside the array because edge sides always hold
                        // border walls.
                        tileDetailsArray[i, z, 6] = 2;
                        checkInterrupt = 0;

                        if (tileDetailsArray[i, z, 1] == 0 && tileDetailsArray[i, z + 1, 6] == 0)
                        {
                            tileDetailsArray[i, z + 1, 6] = 1;
                            tileCounter++;
                        }

                        if (tileDetailsArray[i, z, 2] == 0 && tileDetailsArray[i + 1, z, 6] == 0)
                        {
                            tileDetailsArray[i + 1, z, 6] = 1;
                            tileCounter++;
                        }

                        if (tileDetailsArray[i, z, 3] == 0 && tileDetailsArray[i, z - 1, 6] == 0)
                        {
                            tileDetailsArray[i, z - 1, 6] = 1;
                            tileCounter++;
                        }

                        if (tileDetailsArray[i, z, 4] == 0 && tileDetailsArray[i - 1, z, 6] == 0)
                        {
                            tileDetailsArray[i - 1, z, 6] = 1;
                            tileCounter++;
                        }
                    }
                    else if (tileDetailsArray[i, z, 6] == 0)
                    {

                        // An unreached tile also pulls the mark from an already-marked neighbour
                        // across its own open side. This lets a region grow against the scan
                        // direction within one pass, and these reads carry bounds checks.
                        if (z < levelSize - 1 && tileDetailsArray[i, z + 1, 6] != 0 && tileDetailsArray[i, z, 1] == 0)
                        {
                            tileDetailsArray[i, z, 6] = 1;
                            tileCounter++;
                            checkInterrupt = 0;
                        }
                        else if (i < levelSize - 1 && tileDetailsArray[i + 1, z, 6] != 0 && tileDetailsArray[i, z, 2] == 0)
                        {
                            tileDetailsArray[i, z, 6] = 1;
                            tileCounter++;
                            checkInterrupt = 0;
                        }
                        else if (z > 0 && tileDetailsArray[i, z - 1, 6] != 0 && tileDetailsArray[i, z, 3] == 0)
                        {
                            tileDetailsArray[i, z, 6] = 1;
                            tileCounter++;
                            checkInterrupt = 0;
                        }
                        else if (i > 0 && tileDetailsArray[i - 1, z, 6] != 0 && tileDetailsArray[i, z, 4] == 0)
                        {
                            tileDetailsArray[i, z, 6] = 1;
                            tileCounter++;
                            checkInterrupt = 0;
                        }
                        else
                        {
                            // Counts unreached tiles with no way in. It resets at each row and on
                            // each new mark, and expanded tiles leave it unchanged.
                            checkInterrupt++;
                        }
                    }

                    // Reaching levelSize means a whole row of unreached tiles has no way in. If
                    // this pass has marked something, the scan restarts from (0,0) so the new
                    // marks can spread; i = -1 becomes 0 after the increment. Updating
                    // tilesInGroup means the while test counts only marks made after the restart.
                    if (checkInterrupt == levelSize && tileCounter > tilesInGroup)
                    {
                        z = 0;
                        i = -1;
                        checkInterrupt = 0;
                        tilesInGroup = tileCounter;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Puts the finish on the far corner tile, inside the 2x2 block that PlanLevel left solid and
    /// open, and keeps the finish's current height.
    /// </summary>
    void PlaceFinish()
    {
        finish.transform.position = new Vector3(levelSize - 1, finish.transform.position.y, levelSize - 1);
    }

    /// <summary>
    /// Puts the walls of the player's side, interior and outer, on layer 10 and the other side's
    /// walls on layer 8, then orients the floor meshes. The fixed counts of 12 and 4 match the
    /// outer-wall children BuildLevel creates, so BuildLevel must have run.
    /// </summary>
    public void FlipLevel(bool playerOnSideA)
    {
        
        if (playerOnSideA)
        {
            for (int i = 0; i < wallsBList.Count; i++)
            {
                wallsBList[i].layer = 8;
            }
            for (int i = 0; i < 12; i++)
            {
                outerWallsBParent.GetChild(i).gameObject.layer = 8;
            }
            for (int i = 0; i < wallsAList.Count; i++)
            {
                wallsAList[i].layer = 10;
            }
            for (int i = 0; i < 4; i++)
            {
                outerWallsAParent.GetChild(i).gameObject.layer = 10;
            }

            // This branch sets an absolute world rotation. The other branch rotates 180 degrees
            // about the mesh's own z axis, relative to its current rotation, so two calls with
            // false in a row bring the meshes back to where they were.
            for (int i = 0; i < floorMeshList.Count; i++)
            {
                floorMeshList[i].rotation = Quaternion.Euler(Vector3.zero);
            }
        }
        else
        {
            for (int i = 0; i < wallsAList.Count; i++)
            {
                wallsAList[i].layer = 8;
            }
            for (int i = 0; i < 4; i++)
            {
                outerWallsAParent.GetChild(i).gameObject.layer = 8;
            }

            for (int i = 0; i < wallsBList.Count; i++)
            {
                wallsBList[i].layer = 10;
            }
            for (int i = 0; i < 12; i++)
            {
                outerWallsBParent.GetChild(i).gameObject.layer = 10;
            }

            for (int i = 0; i < floorMeshList.Count; i++)
            {
                floorMeshList[i].Rotate(Vector3.forward, 180);
            }
        }
        
    }

    /// <summary>
    /// Coroutine, to be run with StartCoroutine. It plays the effect at the hole and makes the
    /// collider solid for 3 seconds, then restores the trigger. Half a second later it removes the
    /// effect.
    /// </summary>
    public IEnumerator CloseHole(Collider holeCollider)
    {
        ParticleSystem particle = Instantiate(closeHole, holeCollider.transform.position, Quaternion.Euler(90, 0, 0));
        holeCollider.isTrigger = false;

        yield return seconds3;

        // The collider or the effect may be destroyed during a wait. Unity's null test on
        // destroyed objects makes these checks skip them.
        if (holeCollider)
        {
            holeCollider.isTrigger = true;
        }

        yield return secondsDot5;

        if (particle)
        {
            Destroy(particle.gameObject);
        }
    }

    /// <summary>
    /// Slot 7 is unchanged, so the respawned pickups appear in the same places. Destroy takes
    /// effect at the end of the frame, and PlacePickUps clears the lists before refilling them.
    /// </summary>
    public void ResetLevel()
    {
        for (int i = 0; i < pickupsAList.Count; i++)
        {
            Destroy(pickupsAList[i]);
        }
        for (int i = 0; i < pickupsBList.Count; i++)
        {
            Destroy(pickupsBList[i]);
        }

        PlacePickUps();
    }

    /// <summary>
    /// Removes everything Construct spawned except the outer walls and the finish, which BuildLevel
    /// and PlaceFinish reuse. Nulling the arrays makes the next Construct plan on zeroed ones.
    /// </summary>
    public void DestroyLevel()
    {
        tileDetailsA = null;
        tileDetailsB = null;

        // floorList and floorMeshList always have the same length, so either count bounds this
        // loop.
        for (int i = 0; i < floorMeshList.Count; i++)
        {
            Destroy(floorList[i]);
        }
        floorList.Clear();
        floorMeshList.Clear();

        for (int i = 0; i < wallsAList.Count; i++)
        {
            Destroy(wallsAList[i]);
        }
        wallsAList.Clear();

        for (int i = 0; i < wallsBList.Count; i++)
        {
            Destroy(wallsBList[i]);
        }
        wallsBList.Clear();

        for (int i = 0; i < pickupsAList.Count; i++)
        {
            Destroy(pickupsAList[i]);
        }
        pickupsAList.Clear();

        for (int i = 0; i < pickupsBList.Count; i++)
        {
            Destroy(pickupsBList[i]);
        }
        pickupsBList.Clear();

        for (int i = 0; i < trampolinsList.Count; i++)
        {
            Destroy(trampolinsList[i]);
        }
        trampolinsList.Clear();
    }
}
