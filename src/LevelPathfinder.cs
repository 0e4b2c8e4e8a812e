using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelPathfinder : MonoBehaviour
{
    /// <summary>
    /// contains 0: no hole, 1: hole
    /// </summary>
    private enum Tiles
    {
        NoHole,
        Hole
    }

    /// <summary>
    /// contains 0: no wall, 1: wall
    /// </summary>
    private enum Walls
    {
        NoWall,
        Wall
    }

    // array to store all information for each tile:
    // 0. 1 if there is a hole 1. top wall (z + 1) 2. right wall (x + 1) 3. bottom wall (z - 1) 4. left wall (x - 1) 5. Wall count
    // 6. connection state: 0 unchecked, 1 connected to the rest of the level, 2 connected and its neighbours checked
    private int[,,] tileDetails = null;

    // GameObject references
    // tiles and holes
    [SerializeField]
    private GameObject floorTile;
    [SerializeField]
    private GameObject floorHole;

    // walls
    [SerializeField]
    private GameObject wallA0;
    [SerializeField]
    private GameObject wallA1;
    [SerializeField]
    private GameObject wallA2;
    [SerializeField]
    private GameObject wallA3;
    [SerializeField]
    private GameObject wallOuter;

    // parents for tiles and walls
    [SerializeField]
    private GameObject floor;
    [SerializeField]
    private GameObject wallsA;
    [SerializeField]
    private Transform outerWallsParent;

    // level UI
    [SerializeField]
    private GameObject finish;

    //pickups / specials
    [SerializeField]
    private GameObject throughHolePFX;
    [SerializeField]
    private GameObject scoreMulti2x;
    private GameObject scoreMulti;
    private GameObject throughHole;

    [SerializeField]
    [Range(0, 100)]
    private int floorHoleFrequency = 12;

    [SerializeField]
    [Range(0, 10)]
    private int wallFrequency = 5;
    [SerializeField]
    [Range(0, 3)]
    private int maxWallCount = 2;
    [SerializeField]
    private bool addBordersToWallcount = true;

    private int levelSize;
    private int levelCenter;
    private List<GameObject> levelGameobjectList = new List<GameObject>();
    private WaitForSeconds seconds1 = new WaitForSeconds(1f);

    // start
    void Start()
    {
        Physics.gravity = new Vector3(0, -9.81f, 0);

        if (GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.Pathfinder))
        {
            if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
            {
                levelSize = 15;
                floorHoleFrequency = 12;
            }
            else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium))
            {
                levelSize = 21;
                floorHoleFrequency = 14;
            }
            else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard))
            {
                levelSize = 31;
                floorHoleFrequency = 16;
            }
            else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane))
            {
                levelSize = 47;
                floorHoleFrequency = 18;
            }
        }
        else
        {
            levelSize = 15;
            floorHoleFrequency = 12;
            wallFrequency = 4;
            maxWallCount = 3;
        }

        // Integer center of the odd sizes used here, e.g. 21 gives 10; the playfield collider and
        // the pickup use it.
        levelCenter = (levelSize - 1) / 2;

        BoxCollider playfield = floor.GetComponent<BoxCollider>();
        playfield.size = new Vector3(levelSize, 0.1f, levelSize);
        // Tiles sit at integer positions 0..levelSize-1, so the collider is centred on levelCenter
        // rather than the origin.
        playfield.center = new Vector3(levelCenter, 0f, levelCenter);

        LevelManager.INSTANCE.PlayfieldCollider = playfield;

    }

    /// <summary>
    /// Construct the level
    /// </summary>
    public void Construct()
    {
        LevelManager.INSTANCE.LevelSize = levelSize;
        LevelManager.INSTANCE.LevelCenter = levelCenter;

        if (tileDetails == null)
        {
            // Index 7 of the third dimension is allocated but not written here. The array is kept
            // between levels until DestroyLevel sets it to null.
            tileDetails = new int[levelSize, levelSize, 8];
        }

        PlanLevel();

        MarkTiles();

        FixLevel();

        BuildLevel();

        PlacePickup();

        PlaceFinish();
    }

    /// <summary>
    /// generate level array from the randomness
    /// </summary>
    private void PlanLevel()
    {
        // fill the arrays

        // array containing the walls to populate in any order
        int[] aWalls = { 1, 2, 3, 4 };
        // working list in which we can remove
        List<int> lWalls = new List<int>();

        // array loop: interate the x and z of the tile
        for (var z = 0; z < levelSize; z++)
        {
            for (var x = 0; x < levelSize; x++)
            {

                // ## special cases ##
                // keep the start corner, the center and the finish corner free of holes
                if ((x < 2 && z < 2) || (x == levelCenter && z == levelCenter) || (x > levelSize-3 && z > levelSize-3))
                {
                    tileDetails[x, z, 0] = (int)Tiles.NoHole;

                }
                // check 2 edges top / left when they're not the building place
                else if (x == 0 || z == 0)
                {
                    if (x == 0 && tileDetails[x, z - 1, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
                    {
                        tileDetails[x, z, 0] = (int)Tiles.Hole;
                    }
                    else if (z == 0 && tileDetails[x - 1, z, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
                    {
                        tileDetails[x, z, 0] = (int)Tiles.Hole;
                    }
                    else
                    {
                        tileDetails[x, z, 0] = (int)Tiles.NoHole;
                    }
                }
                // regular case
                else if (tileDetails[x, z - 1, 0] != (int)Tiles.Hole && tileDetails[x - 1, z, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
                {
                    tileDetails[x, z, 0] = (int)Tiles.Hole;
                }
                else
                {
                    tileDetails[x, z, 0] = (int)Tiles.NoHole;
                }


                // ## level borders ##
                // left border
                if (x == 0)
                {
                    tileDetails[x, z, 4] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }
                // right border
                else if (x == levelSize - 1)
                {
                    tileDetails[x, z, 2] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }


                if (z == 0)
                {
                    tileDetails[x, z, 3] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }
                else if (z == levelSize - 1)
                {
                    tileDetails[x, z, 1] = (int)Walls.Wall;
                    if (addBordersToWallcount)
                        tileDetails[x, z, 5]++;
                }


                // ##### walls #####
                lWalls.Clear();
                lWalls.AddRange(aWalls);

                for (var i = 1; i < 5; i++)
                {
                    // get a random number to choose which walls to use and remove from our working list
                    int idx = Random.Range(0, lWalls.Count);

                    int idxWall = lWalls[idx];
                    lWalls.RemoveAt(idx);

                    // check wallfrequency
                    if (tileDetails[x, z, idxWall] == 0 &&
                        Random.Range(0, 10) < wallFrequency &&
                        tileDetails[x, z, 5] < maxWallCount)
                    {

                        // set the walls from their appropriate direction
                        switch (idxWall)
                        {

                            case 1:

                                tileDetails[x, z, 1] = (int)Walls.Wall;
                                tileDetails[x, z, 5]++;
                                // Each inner wall is stored on both adjacent tiles so MarkTile and
                                // FixTile see it from either side.
                                if (z < levelSize - 1)
                                {
                                    tileDetails[x, z + 1, 3] = (int)Walls.Wall;
                                    tileDetails[x, z + 1, 5]++;
                                }

                                break;

                            case 2:

                                tileDetails[x, z, 2] = (int)Walls.Wall;
                                tileDetails[x, z, 5]++;
                                if (x < levelSize - 1)
                                {
                                    tileDetails[x + 1, z, 4] = (int)Walls.Wall;
                                    tileDetails[x + 1, z, 5]++;
                                }
                                break;

                            case 3:

                                // The bottom and left neighbours are already generated, so their
                                // wall count is checked too; the top and right neighbours are not,
                                // and can exceed maxWallCount.
                                if (tileDetails[x, z - 1, 5] < maxWallCount)
                                {
                                    tileDetails[x, z, 3] = (int)Walls.Wall;
                                    tileDetails[x, z, 5]++;
                                    tileDetails[x, z - 1, 1] = (int)Walls.Wall;
                                    tileDetails[x, z - 1, 5]++;
                                }
                                break;

                            case 4:

                                if (tileDetails[x - 1, z, 5] < maxWallCount)
                                {
                                    tileDetails[x, z, 4] = (int)Walls.Wall;
                                    tileDetails[x, z, 5]++;
                                    tileDetails[x - 1, z, 2] = (int)Walls.Wall;
                                    tileDetails[x - 1, z, 5]++;
                                }
                                break;

                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Build the level tiles, holes, walls
    /// </summary>
    private void BuildLevel()
    {
        GameObject tile;

        // tiles and holes
        for (var z = 0; z < levelSize; z++)
        {
            for (var x = 0; x < levelSize; x++)
            {
                // instantiate a tile, parent it under the floor
                if (tileDetails[x, z, 0] == (int)Tiles.NoHole)
                {
                    tile = Instantiate(floorTile, new Vector3(x, 0, z), new Quaternion());
                    tile.transform.SetParent(floor.transform);
                }
                // or create a hole instead
                else
                {
                    tile = Instantiate(floorHole, new Vector3(x, 0, z), new Quaternion());
                    tile.transform.SetParent(floor.transform);
                }
                levelGameobjectList.Add(tile);

                // instantiate all the walls
                for (var wall = 1; wall < 5; wall++)
                {
                    // place a wall if given walltype >0 and check for out of level bounds
                    if (tileDetails[x, z, wall] == (int)Walls.Wall)
                    {
                        // Each inner wall is stored on both tiles, so only top and right sides are
                        // instantiated to avoid double walls; the bounds checks skip border sides,
                        // which the outer walls cover.
                        switch (wall)
                        {

                            case 1:
                                if (z < levelSize - 1)
                                {
                                    tile = Instantiate(wallA0, new Vector3(x, 0, z), Quaternion.Euler(0, 0, 0));
                                    tile.transform.SetParent(wallsA.transform);
                                    tile.layer = 10; // special
                                    levelGameobjectList.Add(tile);
                                }
                                break;

                            case 2:
                                if (x < levelSize - 1)
                                {
                                    tile = Instantiate(wallA1, new Vector3(x, 0, z), Quaternion.Euler(0, 90, 0));
                                    tile.transform.SetParent(wallsA.transform);
                                    tile.layer = 10; // special
                                    levelGameobjectList.Add(tile);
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

        // walls
        if (outerWallsParent.childCount == 0)
        {
            for (int i = 0; i < 4; i++)
            {
                // indicate some id for the wall, set its direction and starting position from the id, set scale in array loop
                if (i == 0)
                {
                    tile = Instantiate(wallOuter, new Vector3(levelCenter, 0, 0), Quaternion.Euler(0, 180, 0));
                }
                else if (i == 1)
                {
                    tile = Instantiate(wallOuter, new Vector3(-1, 0, levelCenter), Quaternion.Euler(0, 90, 0));
                }
                else if (i == 2)
                {
                    tile = Instantiate(wallOuter, new Vector3(levelSize, 0, levelCenter), Quaternion.Euler(0, 270, 0));
                }
                else
                {
                    tile = Instantiate(wallOuter, new Vector3(levelCenter, 0, levelSize), Quaternion.Euler(0, 180, 0));
                }
                // Scale grows with the level, e.g. levelSize 15 gives 0.83333 * 15 + 0.16667 =
                // 12.67.
                tile.transform.localScale = new Vector3(0.83333f * levelSize + 0.16667f, 1, 1);
                tile.transform.SetParent(outerWallsParent);
            }
        }

    }

    /// <summary>
    /// Spawn a pickup
    /// </summary>
    private void PlacePickup()
    {

        // The pickup is created only when none exists, so Construct and ResetLevel never stack
        // two.
        if (!scoreMulti)
        {
            scoreMulti = Instantiate(scoreMulti2x, new Vector3(levelCenter, 0.5f, levelCenter), new Quaternion());
            scoreMulti.GetComponent<ParticleSystem>().Play();
        }

    }

    /// <summary>
    /// expand the approved tiles by removing holes and walls
    /// </summary>
    private void FixLevel()
    {

        // repeat the process twice:
        for (var j = 1; j < 3; j++)
        {
            // check for the pattern 1234321
            var x = 0;
            var z = 0;

            // Each i visits a square shell growing from the start corner: on the row z == 0 it
            // steps x to i, climbs to z == i, then walks back to x == 0; the next i starts from x
            // == 0 instead. Shell i holds 2 * i + 1 tiles, so i = 1..levelSize-1 covers the whole
            // grid.
            for (var i = 1; i < levelSize; i++)
            {
                if (z == 0)
                {
                    x++;
                    // Only unconnected floor tiles are fixed; holes and tiles already marked 1 or
                    // 2 are left alone.
                    if (tileDetails[x, z, 6] == 0 && tileDetails[x, z, 0] == (int)Tiles.NoHole)
                        FixTile(x, z);

                    // Walking up the column: on pass j == 1 only the lower half of each column (z
                    // <= i / 2) is fixed, so the first pass opens paths nearer the start corner
                    // and the second pass (j == 2) covers every tile.
                    for (var j2 = i; j2 > 0; j2--)
                    {
                        z++;
                        if (z <= i / 2 || j == 2)
                        {
                            if (tileDetails[x, z, 6] == 0 && tileDetails[x, z, 0] == (int)Tiles.NoHole)
                                FixTile(x, z);
                        }
                    }

                    for (var j2 = i; j2 > 0; j2--)
                    {
                        x--;
                        if (x <= i / 2 || j == 2)
                        {
                            if (tileDetails[x, z, 6] == 0 && tileDetails[x, z, 0] == (int)Tiles.NoHole)
                                FixTile(x, z);
                        }
                    }


                }
                // check for the reverse pattern 1212123. breaking the sequence indicates the end of our work
                else if (x == 0)
                {
                    z++;
                    if (tileDetails[x, z, 6] == 0 && tileDetails[x, z, 0] == (int)Tiles.NoHole)
                        FixTile(x, z);

                    for (var j2 = i; j2 > 0; j2--)
                    {
                        x++;
                        if (x <= i / 2 || j == 2)
                        {
                            if (tileDetails[x, z, 6] == 0 && tileDetails[x, z, 0] == (int)Tiles.NoHole)
                                FixTile(x, z);
                        }
                    }

                    for (var j2 = i; j2 > 0; j2--)
                    {
                        z--;
                        if (z <= i / 2 || j == 2)
                        {
                            if (tileDetails[x, z, 6] == 0 && tileDetails[x, z, 0] == (int)Tiles.NoHole)
                                FixTile(x, z);
                        }
                    }



                }
            }
        }

    }

    private void FixTile(int x, int z)
    {
        // ## level edges ##
        // try to remove an outer wall by opening it a tile further, overriding the change in case the tile yet and the tile where the new open tile is were not marked as fixed yet
        // top wall
        if (z < levelSize - 1 && tileDetails[x, z + 1, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 1] = (int)Walls.NoWall;
            tileDetails[x, z + 1, 3] = (int)Walls.NoWall;
        }
        // right wall
        else if (x < levelSize - 1 && tileDetails[x + 1, z, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 2] = (int)Walls.NoWall;
            tileDetails[x + 1, z, 4] = (int)Walls.NoWall;
        }
        // bottom wall
        else if (z > 0 && tileDetails[x, z - 1, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 3] = (int)Walls.NoWall;
            tileDetails[x, z - 1, 1] = (int)Walls.NoWall;
        }
        // left wall
        else if (x > 0 && tileDetails[x - 1, z, 6] != 0)
        {
            tileDetails[x, z, 6] = 1;
            tileDetails[x, z, 4] = (int)Walls.NoWall;
            tileDetails[x - 1, z, 2] = (int)Walls.NoWall;
        }
        // at this point we're stuck with a seperate segment thats surrounded by walls, so open up some wall and hole combo as we cant just open something next to an existing hole
        // bottom wall
        else if (z > 0)
        {
            tileDetails[x, z, 3] = (int)Walls.NoWall;
            tileDetails[x, z - 1, 1] = (int)Walls.NoWall;
            tileDetails[x, z - 1, 0] = (int)Tiles.NoHole;
        }
        // left wall
        else
        {
            tileDetails[x, z, 4] = (int)Walls.NoWall;
            tileDetails[x - 1, z, 2] = (int)Walls.NoWall;
            tileDetails[x - 1, z, 0] = (int)Tiles.NoHole;
        }

        // Re-run the flood fill so the newly opened passage spreads connection state 1 to every
        // tile it now reaches before the next tile is checked.
        MarkTiles();
    }

    private void MarkTiles()
    {
        // start at 0,0 as player will most likely start here
        var marked = false;
        // Seed the flood fill from the start corner, which PlanLevel always keeps free of holes.
        if (tileDetails[0, 0, 6] != 2)
        {
            tileDetails[0, 0, 6] = 1;
            if (MarkTile(0, 0))
            {
                marked = true; // set a flag to mark if this was repeated or level is finished
            }
        }

        // Repeats full sweeps while any tile changed state, because one sweep can newly connect
        // tiles behind the sweep order that need another visit.
        do
        {

            // check for the pattern 1234321
            var x = 0;
            var z = 0;
            var mismatch = 0;

            // start at 1 index as we already covered a single tile to start with
            marked = false; // reset flag
            // Same shell order as FixLevel, so a tile closer to the start corner is usually
            // visited before its outer neighbours.
            for (var i = 1; i < levelSize; i++)
            {
                // only tiles with value 0 or 1 still need to be checked
                if (z == 0)
                {

                    x++;
                    mismatch = 0;
                    if (tileDetails[x, z, 6] != 2)
                    {
                        if (MarkTile(x, z))
                            marked = true;
                        else
                            mismatch++;
                    }


                    for (var j = i; j > 0; j--)
                    {
                        z++;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                marked = true;
                            else
                                mismatch++;
                        }
                    }

                    for (var j = i; j > 0; j--)
                    {
                        x--;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                marked = true;
                            else
                                mismatch++;
                        }
                    }


                }
                // check for the reverse pattern 1212123. breaking the sequence indicates the end of our work
                else if (x == 0)
                {
                    z++;
                    mismatch = 0;
                    if (tileDetails[x, z, 6] != 2)
                    {
                        if (MarkTile(x, z))
                            marked = true;
                        else
                            mismatch++;
                    }

                    for (var j = i; j > 0; j--)
                    {
                        x++;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                marked = true;
                            else
                                mismatch++;
                        }
                    }

                    for (var j = i; j > 0; j--)
                    {
                        z--;
                        if (tileDetails[x, z, 6] != 2)
                        {
                            if (MarkTile(x, z))
                                marked = true;
                            else
                                mismatch++;
                        }
                    }


                }

                // stop looping in case pattern does not match (we're at the last iteration)
                if (mismatch == (i * 2) + 1)
                {
                    break;
                }
            }

        } while (marked); // if we keep marking any tiles in the looping pattern we repeat until done

    }


    /// <summary>
    /// Returns true when this call set any tile's state from 0 to 1. A tile in state 1 spreads to
    /// its open, hole-free neighbours and becomes 2; an unchecked floor tile joins if a connected
    /// neighbour lies behind an open side.
    /// </summary>
    private bool MarkTile(int x, int z)
    {
        bool foundNew = false;

        // check the tile we're on
        if (tileDetails[x, z, 6] == 1)
        {
            // set it as done
            tileDetails[x, z, 6] = 2;

            // check the 4 tiles around
            if (tileDetails[x, z, 1] == (int)Walls.NoWall && tileDetails[x, z + 1, 0] == (int)Tiles.NoHole)
            {
                if (tileDetails[x, z + 1, 6] == 0)
                {
                    tileDetails[x, z + 1, 6] = 1;
                    foundNew = true;
                }
            }
            if (tileDetails[x, z, 2] == (int)Walls.NoWall && tileDetails[x + 1, z, 0] == (int)Tiles.NoHole)
            {
                if (tileDetails[x + 1, z, 6] == 0)
                {
                    tileDetails[x + 1, z, 6] = 1;
                    foundNew = true;
                }
            }
            if (tileDetails[x, z, 3] == (int)Walls.NoWall && tileDetails[x, z - 1, 0] == (int)Tiles.NoHole)
            {
                if (tileDetails[x, z - 1, 6] == 0)
                {
                    tileDetails[x, z - 1, 6] = 1;
                    foundNew = true;
                }
            }
            if (tileDetails[x, z, 4] == (int)Walls.NoWall && tileDetails[x - 1, z, 0] == (int)Tiles.NoHole)
            {
                if (tileDetails[x - 1, z, 6] == 0)
                {
                    tileDetails[x - 1, z, 6] = 1;
                    foundNew = true;
                }
            }

            // check if the approved tile sits next to a tile we allready approved (imagine a level like a funnel, one way, a tile which connects the rest and another way. it would get missed in the loop as its not direct approved)
        }
        else if (tileDetails[x, z, 6] == 0 && tileDetails[x, z, 0] == (int)Tiles.NoHole)
        {
            // check the 4 tiles around
            if (z < levelSize - 1 && tileDetails[x, z + 1, 6] != 0 && tileDetails[x, z, 1] == (int)Walls.NoWall)
            {
                tileDetails[x, z, 6] = 1;
                foundNew = true;
            }
            else if (x < levelSize - 1 && tileDetails[x + 1, z, 6] != 0 && tileDetails[x, z, 2] == (int)Walls.NoWall)
            {
                tileDetails[x, z, 6] = 1;
                foundNew = true;
            }
            else if (z > 0 && tileDetails[x, z - 1, 6] != 0 && tileDetails[x, z, 3] == (int)Walls.NoWall)
            {
                tileDetails[x, z, 6] = 1;
                foundNew = true;
            }
            else if (x > 0 && tileDetails[x - 1, z, 6] != 0 && tileDetails[x, z, 4] == (int)Walls.NoWall)
            {
                tileDetails[x, z, 6] = 1;
                foundNew = true;
            }
        }
        return foundNew;
    }

    /// <summary>
    /// Places the finish GameObject in the correct location
    /// </summary>
    private void PlaceFinish()
    {
        // The finish sits on the far corner tile, which PlanLevel always keeps free of holes.
        finish.transform.position = new Vector3((levelSize - 1), finish.transform.position.y, (levelSize - 1));
    }

    /// <summary>
    /// Start the through hole routine
    /// </summary>
    /// <returns></returns>
    public IEnumerator ThroughHole(Transform holeTransform)
    {
        // The effect is parented to the hole and removed after one second; only the latest effect
        // stays referenced in throughHole.
        throughHole = Instantiate(throughHolePFX, holeTransform);
        yield return seconds1;
        Destroy(throughHole);
    }


    /// <summary>
    /// Reset the level pattern and pickup
    /// </summary>
    public void ResetLevel()
    {
        if (!scoreMulti)
            PlacePickup();
        if (throughHole)
            throughHole.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); // just in case its still running
    }

    /// <summary>
    /// destroy level
    /// </summary>
    public void DestroyLevel()
    {
        tileDetails = null;

        for (var i = 0; i < levelGameobjectList.Count; i++)
        {
            Destroy(levelGameobjectList[i]);
        }
        levelGameobjectList.Clear();

    }

    public bool CheckForFloor(Vector3 position)
    {
        bool found = false;
        // Returns true when the tile is floor. The position is truncated to
        // an index and not range checked, so it must lie inside the grid.
        if (tileDetails[(int)position.x, (int)position.z, 0] == (int)Tiles.NoHole)
        {
            found = true;
        }
        return found;
    }
}
