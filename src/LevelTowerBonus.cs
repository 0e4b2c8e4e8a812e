using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the TowerPlus level: a tower of catwalk floors, floorDistance apart, joined by the lifts
/// of ElevatorManager, and a descent of ramps and landings from the top floor back to the ground.
/// The grid is levelSize by levelSize tiles of size upscaleFactor. The ascent uses the columns 0 to
/// levelCenter - 1, the descent the columns right of levelCenter. Tiles are shown or hidden by
/// moving them between layer 10 (shown) and layer 8 (hidden).
/// </summary>
public class LevelTowerBonus : MonoBehaviour
{
    [SerializeField] private GameObject catwalkTile;
    [SerializeField] private GameObject catwalkParent;
    [SerializeField] private GameObject catwalkPickupsParent;
    [SerializeField] private GameObject finish;

    [SerializeField] private GameObject points100;
    [SerializeField] private GameObject points500;

    private int levelSize = 15;
    private int levelCenter;
    private int totalFloors = 3;
    private int floorDistance = 8;
    private float upscaleFactor = 1f;
    private int randomDirectionNumber;
    private int totalPickupValue;
    private float finishOriginalYPos;

    /// <summary>
    /// Indexed [floor, u, v] in the floor's own frame, where the walk runs from the corner (0,0)
    /// to the corner (levelCenter - 1, levelSize - 1). Even floors use the grid as it is, odd
    /// floors turn it half round, so each floor starts where the lift from the floor below stops.
    /// A 1 marks a planned tile.
    /// </summary>
    private int[,,] ascentTileDetails;
    /// <summary>
    /// {floor, x, z, pickup} in grid coordinates and path order. Pickup is 0 for none, 2 for 100
    /// points and 3 for 500.
    /// </summary>
    private List<int[]> ascentPlannedTiles;
    private List<GameObject>[] ascentListArray;
    /// <summary>
    /// Indexed [descent floor, part]. Part 0 is the landing of that descent floor, part 1 the ramp
    /// down from it to the next landing. Descent floor 0 is the top, the last one the ground.
    /// </summary>
    private List<GameObject>[,] descentListArray;
    private List<GameObject>[] pickupsListArray;
    private Coroutine fadeInCoroutine;
    private Coroutine fadeOutCoroutine;
    private Coroutine descentFadeInCoroutine;
    private GameObject ascentTrigger;
    private GameObject connector;
    private BoxCollider[] descentTriggers;
    private Vector3 checkpointCamPosition;
    private int playerOnDescentFloor;

    public float UpscaleFactor
    {
        get { return upscaleFactor; }
    }
    public int PlayerOnDescentFloor
    {
        set { playerOnDescentFloor = value; }
    }
    public Vector3 CheckpointCamPosition
    {
        get { return checkpointCamPosition; }
    }

    /// <summary>
    /// Must run before Construct. totalFloors stays odd, so the top floor runs like floor 0 from
    /// the origin to the corner next to the connector.
    /// </summary>
    private void Start()
    {
        Physics.gravity = new Vector3(0, -9.81f, 0);
        finishOriginalYPos = finish.transform.position.y;

        if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
        {
            totalFloors = 3;
            upscaleFactor = 1.3f;
            randomDirectionNumber = 2;
            totalPickupValue = 2100;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium))
        {
            totalFloors = 3;
            upscaleFactor = 1.2f;
            randomDirectionNumber = 3;
            totalPickupValue = 2600;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard))
        {
            totalFloors = 5;
            upscaleFactor = 1.1f;
            randomDirectionNumber = 4;
            totalPickupValue = 4100;
        }
        else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane))
        {
            totalFloors = 5;
            upscaleFactor = 1f;
            randomDirectionNumber = 4;
            totalPickupValue = 5100;
        }

        levelCenter = (levelSize - 1) / 2;
    }

    /// <summary>
    /// Builds one level. LevelManager reads the values set here right after this returns, to
    /// build the lifts and the score targets.
    /// </summary>
    public void Construct()
    {
        LevelManager.INSTANCE.LevelSize = levelSize;
        LevelManager.INSTANCE.LevelCenter = levelCenter;
        LevelManager.INSTANCE.FloorDistance = floorDistance;
        LevelManager.INSTANCE.TotalFloors = totalFloors;
        LevelManager.INSTANCE.TowerBonusTileScale = upscaleFactor;

        if (ascentTileDetails == null)
        {
            ascentTileDetails = new int[totalFloors, levelCenter, levelSize];
        }
        if (ascentPlannedTiles == null)
        {
            ascentPlannedTiles = new List<int[]>();
        }
        if (ascentListArray == null)
        {
            ascentListArray = new List<GameObject>[totalFloors];
            descentListArray = new List<GameObject>[totalFloors, 2];
            pickupsListArray = new List<GameObject>[totalFloors];
            for (int i = 0; i < totalFloors; i++)
            {
                ascentListArray[i] = new List<GameObject>();
                descentListArray[i, 0] = new List<GameObject>();
                descentListArray[i, 1] = new List<GameObject>();
                pickupsListArray[i] = new List<GameObject>();
            }
        }

        PlanAscent();
        BuildAscent();
        BuildDescent();
        BuildTriggers();
        PlanPickups();
        PlacePickUps();
        PlaceFinish();
    }

    /// <summary>
    /// Plans each floor as CatwalkLevel does: a 2x2 pad at the start corner, a random walk that
    /// never touches itself, and a 2x2 pad at the goal corner. The corner cells where a lift stops
    /// stay empty. A walk that runs into a dead end is planned again, so every floor joins its two
    /// corners. The top floor ends with the connector tile, right of its goal corner.
    /// </summary>
    private void PlanAscent()
    {
        int width = levelCenter;
        int rand;
        int lastDirection;
        int attempts;
        bool goalReached;
        bool allowed;
        int[] tilePosition = new int[2];
        int[] tilePositionTemp = new int[2];
        // Directions 0 to 3 are +v, +u, -v and -u, as in CatwalkLevel.
        int[] stepU = { 0, 1, 0, -1 };
        int[] stepV = { 1, 0, -1, 0 };
        for (int floor = 0; floor < totalFloors; floor++)
        {
            do
            {
                ascentPlannedTiles.RemoveAll(tile => tile[0] == floor);
                for (int u = 0; u < width; u++)
                {
                    for (int v = 0; v < levelSize; v++)
                    {
                        ascentTileDetails[floor, u, v] = 0;
                    }
                }

                for (int v = 0; v < 2; v++)
                {
                    for (int u = 0; u < 2; u++)
                    {
                        if (floor == 0 || u + v > 0)
                        {
                            PlanAscentTile(floor, u, v);
                        }
                    }
                }

                if (Random.Range(0, 2) == 0)
                {
                    tilePosition[0] = 1;
                    tilePosition[1] = 2;
                    lastDirection = 0;
                }
                else
                {
                    tilePosition[0] = 2;
                    tilePosition[1] = 1;
                    lastDirection = 1;
                }
                PlanAscentTile(floor, tilePosition[0], tilePosition[1]);

                attempts = 0;
                goalReached = false;
                while (!goalReached && attempts <= 500)
                {
                    attempts++;
                    rand = Random.Range(0, randomDirectionNumber);
                    tilePositionTemp[0] = tilePosition[0] + stepU[rand];
                    tilePositionTemp[1] = tilePosition[1] + stepV[rand];
                    switch (rand)
                    {
                        case 0:
                            allowed = tilePositionTemp[1] < levelSize - 1 && lastDirection != 2;
                            break;
                        case 1:
                            allowed = tilePositionTemp[0] < width - 1 && lastDirection != 3;
                            break;
                        case 2:
                            allowed = tilePositionTemp[1] > 0 && tilePositionTemp[0] < width - 3 && (lastDirection == 1 || lastDirection == 2);
                            break;
                        default:
                            allowed = tilePositionTemp[0] > 0 && tilePositionTemp[1] < levelSize - 3 && (lastDirection == 0 || lastDirection == 3);
                            break;
                    }

                    // The new cell, the cell beyond it and the four beside those two must be
                    // empty. Only the cell stepped from is taken.
                    if (allowed &&
                        AscentCellEmpty(floor, tilePositionTemp[0], tilePositionTemp[1]) &&
                        AscentCellEmpty(floor, tilePositionTemp[0] + stepU[rand], tilePositionTemp[1] + stepV[rand]) &&
                        AscentCellEmpty(floor, tilePositionTemp[0] + stepV[rand], tilePositionTemp[1] + stepU[rand]) &&
                        AscentCellEmpty(floor, tilePositionTemp[0] - stepV[rand], tilePositionTemp[1] - stepU[rand]) &&
                        AscentCellEmpty(floor, tilePositionTemp[0] + stepU[rand] + stepV[rand], tilePositionTemp[1] + stepV[rand] + stepU[rand]) &&
                        AscentCellEmpty(floor, tilePositionTemp[0] + stepU[rand] - stepV[rand], tilePositionTemp[1] + stepV[rand] - stepU[rand]))
                    {
                        lastDirection = rand;
                        tilePosition[0] = tilePositionTemp[0];
                        tilePosition[1] = tilePositionTemp[1];
                        PlanAscentTile(floor, tilePosition[0], tilePosition[1]);
                    }

                    // The walk ends next to the inner cell of the goal pad.
                    if (ascentTileDetails[floor, width - 2, levelSize - 3] == 1 || ascentTileDetails[floor, width - 3, levelSize - 2] == 1)
                    {
                        goalReached = true;
                    }
                }
            } while (!goalReached);

            for (int v = levelSize - 2; v < levelSize; v++)
            {
                for (int u = width - 2; u < width; u++)
                {
                    if (floor == totalFloors - 1 || u != width - 1 || v != levelSize - 1)
                    {
                        PlanAscentTile(floor, u, v);
                    }
                }
            }
        }
        ascentPlannedTiles.Add(new int[] { totalFloors - 1, levelCenter, levelSize - 1, 0 });
    }

    private void PlanAscentTile(int floor, int u, int v)
    {
        ascentTileDetails[floor, u, v] = 1;
        if (floor % 2 == 0)
        {
            ascentPlannedTiles.Add(new int[] { floor, u, v, 0 });
        }
        else
        {
            ascentPlannedTiles.Add(new int[] { floor, levelCenter - 1 - u, levelSize - 1 - v, 0 });
        }
    }

    private bool AscentCellEmpty(int floor, int u, int v)
    {
        return ascentTileDetails[floor, u, v] == 0;
    }

    private void BuildAscent()
    {
        GameObject tileCurrent;
        for (int i = 0; i < ascentPlannedTiles.Count; i++)
        {
            tileCurrent = Instantiate(catwalkTile, new Vector3(ascentPlannedTiles[i][1] * upscaleFactor, ascentPlannedTiles[i][0] * floorDistance, ascentPlannedTiles[i][2] * upscaleFactor), new Quaternion());
            tileCurrent.transform.SetParent(catwalkParent.transform);
            tileCurrent.transform.localScale = new Vector3(upscaleFactor, 1, upscaleFactor);
            tileCurrent.layer = (ascentPlannedTiles[i][0] == 0) ? 10 : 8;
            ascentListArray[ascentPlannedTiles[i][0]].Add(tileCurrent);
        }
    }

    /// <summary>
    /// The descent starts right of the connector at the top and zigzags down in every second
    /// column: one ramp of levelSize - 2 tiles per floor, alternately toward -z and +z, each
    /// followed by a three tile landing that turns into the next column. The last landing is on
    /// the ground and holds the finish. A ramp drops floorDistance over its length, which gives a
    /// pitch such as 27.15 degrees; Ball tells ramps from floors by the fraction of that angle.
    /// </summary>
    private void BuildDescent()
    {
        float rampStep = (float)floorDistance / (levelSize - 2);
        float rampAngle = Mathf.Atan2(rampStep, upscaleFactor) * Mathf.Rad2Deg;
        Vector3 tileScale = new Vector3(upscaleFactor, 1, upscaleFactor);
        Vector3 rampScale = new Vector3(upscaleFactor, 1, upscaleFactor / Mathf.Cos(rampAngle * Mathf.Deg2Rad));
        int height;
        int lane;
        int row;
        for (int i = 0; i < totalFloors; i++)
        {
            height = (totalFloors - 1 - i) * floorDistance;
            if (i == 0)
            {
                BuildDescentTile(i, 0, new Vector3((levelCenter + 1) * upscaleFactor, height, (levelSize - 1) * upscaleFactor), new Quaternion(), tileScale);
            }
            else
            {
                lane = levelCenter - 1 + 2 * i;
                row = (i % 2 == 1) ? 0 : levelSize - 1;
                for (int x = lane; x <= Mathf.Min(lane + 2, levelSize - 1); x++)
                {
                    BuildDescentTile(i, 0, new Vector3(x * upscaleFactor, height, row * upscaleFactor), new Quaternion(), tileScale);
                }
            }

            if (i < totalFloors - 1)
            {
                lane = levelCenter + 1 + 2 * i;
                for (int j = 0; j < levelSize - 2; j++)
                {
                    // Tile pivots are on their top face, so each ramp tile sits half a step below
                    // the edge it shares with the tile before it.
                    row = (i % 2 == 0) ? levelSize - 2 - j : 1 + j;
                    BuildDescentTile(i, 1, new Vector3(lane * upscaleFactor, height - (j + 0.5f) * rampStep, row * upscaleFactor), Quaternion.Euler(rampAngle, (i % 2 == 0) ? 180 : 0, 0), rampScale);
                }
            }
        }
    }

    private void BuildDescentTile(int descentFloor, int part, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        GameObject tileCurrent = Instantiate(catwalkTile, position, rotation);
        tileCurrent.transform.SetParent(catwalkParent.transform);
        tileCurrent.transform.localScale = scale;
        tileCurrent.layer = 8;
        descentListArray[descentFloor, part].Add(tileCurrent);
    }

    /// <summary>
    /// The triggers Ball reacts to are made once and survive DestroyLevel, as the level's size
    /// never changes in a scene.
    /// </summary>
    private void BuildTriggers()
    {
        int topHeight = (totalFloors - 1) * floorDistance;
        if (ascentTrigger == null)
        {
            ascentTrigger = new GameObject();
            ascentTrigger.name = "AscentTrigger";
            ascentTrigger.tag = "Ascent";
            for (int i = 0; i < totalFloors; i++)
            {
                // One slab just under each floor, as in CatwalkLevel. It reaches a whole level
                // past each edge, since nothing holds the ball on the grid and every fall has to
                // pass it.
                BoxCollider boxColliderCurrent = ascentTrigger.AddComponent<BoxCollider>();
                boxColliderCurrent.center = new Vector3(levelCenter * upscaleFactor, i * floorDistance - 0.25f, levelCenter * upscaleFactor);
                boxColliderCurrent.size = new Vector3(2 * levelSize * upscaleFactor, 0.48f, 2 * levelSize * upscaleFactor);
                boxColliderCurrent.isTrigger = true;
            }

            // Ball reads the centre as a world position and puts the checkpoint 1.5 left of it,
            // which is the goal corner of the top floor. The connector therefore stays at the
            // origin, unscaled.
            connector = new GameObject();
            connector.name = "Connector";
            connector.tag = "Connector";
            BoxCollider connectorCollider = connector.AddComponent<BoxCollider>();
            connectorCollider.center = new Vector3((levelCenter - 1) * upscaleFactor + 1.5f, topHeight + 0.5f, (levelSize - 1) * upscaleFactor);
            connectorCollider.size = new Vector3(3, 1, upscaleFactor);
            connectorCollider.isTrigger = true;

            // One trigger over the last two tiles of each ramp. Ball compares its height with the
            // trigger's, so the trigger sits one unit above the landing below: rolling on onto the
            // landing leaves it downward, rolling back up the ramp does not.
            descentTriggers = new BoxCollider[totalFloors - 1];
            for (int i = 0; i < totalFloors - 1; i++)
            {
                GameObject descentTrigger = new GameObject();
                descentTrigger.name = "DescentTrigger";
                descentTrigger.tag = "Descent";
                descentTrigger.transform.position = new Vector3((levelCenter + 1 + 2 * i) * upscaleFactor, topHeight - (i + 1) * floorDistance + 1, ((i % 2 == 0) ? 1.5f : levelSize - 2.5f) * upscaleFactor);
                descentTriggers[i] = descentTrigger.AddComponent<BoxCollider>();
                descentTriggers[i].size = new Vector3(upscaleFactor, 3, 2 * upscaleFactor);
                descentTriggers[i].isTrigger = true;
            }
        }
        checkpointCamPosition = new Vector3((levelCenter - 1) * upscaleFactor, topHeight + 0.3f, (levelSize - 1) * upscaleFactor);
    }

    /// <summary>
    /// Pickups go on the walks only, never on the pads, where the lifts stop and checkpoints on a
    /// lift are moved to, nor on the connector tile. Counts follow LevelTower: 500s for about 87
    /// percent of the value, the rest in 100s.
    /// </summary>
    private void PlanPickups()
    {
        int pickupCount_Points500 = (int)(totalPickupValue / 500 / 1.15f);
        int pickupCount_Points100 = (totalPickupValue - (pickupCount_Points500 * 500)) / 100;
        int[] tile;
        while (pickupCount_Points500 + pickupCount_Points100 > 0)
        {
            tile = ascentPlannedTiles[Random.Range(0, ascentPlannedTiles.Count)];
            if (tile[3] == 0 && tile[1] < levelCenter && (tile[1] > 1 || tile[2] > 1) && (tile[1] < levelCenter - 2 || tile[2] < levelSize - 2))
            {
                if (pickupCount_Points500 > 0)
                {
                    tile[3] = 3;
                    pickupCount_Points500--;
                }
                else
                {
                    tile[3] = 2;
                    pickupCount_Points100--;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the planned pickups and hands LevelManager the total actually placed. ResetLevel
    /// calls this again after destroying the old pickups.
    /// </summary>
    private void PlacePickUps()
    {
        GameObject obj;
        int floor;
        totalPickupValue = 0;
        for (int i = 0; i < totalFloors; i++)
        {
            pickupsListArray[i].Clear();
        }
        for (int i = 0; i < ascentPlannedTiles.Count; i++)
        {
            if (ascentPlannedTiles[i][3] != 0)
            {
                floor = ascentPlannedTiles[i][0];
                if (ascentPlannedTiles[i][3] == 2)
                {
                    obj = Instantiate(points100, new Vector3(ascentPlannedTiles[i][1] * upscaleFactor, floor * floorDistance + 0.5f, ascentPlannedTiles[i][2] * upscaleFactor), new Quaternion());
                    totalPickupValue = totalPickupValue + 100;
                }
                else
                {
                    obj = Instantiate(points500, new Vector3(ascentPlannedTiles[i][1] * upscaleFactor, floor * floorDistance + 0.5f, ascentPlannedTiles[i][2] * upscaleFactor), new Quaternion());
                    totalPickupValue = totalPickupValue + 500;
                }
                obj.transform.SetParent(catwalkPickupsParent.transform);
                pickupsListArray[floor].Add(obj);
            }
        }

        LevelManager.INSTANCE.TotalPickupValue = totalPickupValue;

        for (int i = 0; i < pickupsListArray[0].Count; i++)
        {
            pickupsListArray[0][i].GetComponent<ParticleSystem>().Play();
        }
    }

    private void PlaceFinish()
    {
        // The finish goes on the last tile of the ground landing, keeping its scene height.
        Vector3 lastTile = descentListArray[totalFloors - 1, 0][descentListArray[totalFloors - 1, 0].Count - 1].transform.position;
        finish.transform.position = new Vector3(lastTile.x, finishOriginalYPos, lastTile.z);
    }

    public void FadeAscentCatwalk(int floor, float timeWait, bool fadeIn, bool falling, WaitForSeconds timeOut)
    {
        if (fadeIn)
        {
            if (fadeOutCoroutine != null)
            {
                StopCoroutine(fadeOutCoroutine);
            }
            fadeInCoroutine = StartCoroutine(FadeInCoroutine(floor, timeWait, timeOut));
        }
        else
        {
            if (fadeInCoroutine != null)
            {
                StopCoroutine(fadeInCoroutine);
            }
            fadeOutCoroutine = StartCoroutine(FadeOutCoroutine(floor, timeWait, falling, timeOut));
        }
    }

    /// <summary>
    /// Tiles show in path order, from the corner where the lift arrives, so the ball has ground
    /// around it first.
    /// </summary>
    private IEnumerator FadeInCoroutine(int floor, float timeWait, WaitForSeconds timeOut)
    {
        if (timeWait > 0)
        {
            yield return new WaitForSeconds(timeWait);
        }
        for (int i = 0; i < ascentListArray[floor].Count; i++)
        {
            ascentListArray[floor][i].layer = 10;
            yield return timeOut;
        }
        ShowHidePickups(floor, true);
    }

    private IEnumerator FadeOutCoroutine(int floor, float timeWait, bool falling, WaitForSeconds timeOut)
    {
        if (timeWait > 0)
        {
            yield return new WaitForSeconds(timeWait);
        }
        ShowHidePickups(floor, false);
        for (int i = 0; i < ascentListArray[floor].Count; i++)
        {
            ascentListArray[floor][i].layer = 8;
            if (!falling)
            {
                yield return timeOut;
            }
            else
            {
                yield return null;
            }
        }
    }

    private void ShowHideAscentInstantly(int floor, bool visible)
    {
        for (int i = 0; i < ascentListArray[floor].Count; i++)
        {
            ascentListArray[floor][i].layer = visible ? 10 : 8;
        }
        ShowHidePickups(floor, visible);
    }

    /// <summary>
    /// LevelManager fades the descent in at the connector and out behind the ball at each
    /// descent trigger: on entering it the landing above (fadeFloor), on leaving it downward the
    /// ramp just come down, after which the ball is on the next descent floor. Fading out waits
    /// timeOut per tile while the ball is grounded and one frame per tile while it is not.
    /// </summary>
    public void FadeDescentCatwalk(bool fadeFloor, float timeWait, bool fadeIn, bool ballGrounded, WaitForSeconds timeOut)
    {
        if (fadeIn)
        {
            if (descentFadeInCoroutine != null)
            {
                StopCoroutine(descentFadeInCoroutine);
            }
            descentFadeInCoroutine = StartCoroutine(DescentFadeInCoroutine(timeWait, timeOut));
        }
        else if (fadeFloor)
        {
            StartCoroutine(DescentFadeOutCoroutine(descentListArray[playerOnDescentFloor, 0], timeWait, ballGrounded, timeOut));
        }
        else if (playerOnDescentFloor < totalFloors - 1)
        {
            StartCoroutine(DescentFadeOutCoroutine(descentListArray[playerOnDescentFloor, 1], timeWait, ballGrounded, timeOut));
            playerOnDescentFloor++;
        }
    }

    /// <summary>
    /// Shows the descent from the ball's descent floor down, in the order it is rolled along.
    /// </summary>
    private IEnumerator DescentFadeInCoroutine(float timeWait, WaitForSeconds timeOut)
    {
        if (timeWait > 0)
        {
            yield return new WaitForSeconds(timeWait);
        }
        for (int i = playerOnDescentFloor; i < totalFloors; i++)
        {
            for (int part = 0; part < 2; part++)
            {
                for (int j = 0; j < descentListArray[i, part].Count; j++)
                {
                    descentListArray[i, part][j].layer = 10;
                    yield return timeOut;
                }
            }
        }
    }

    private IEnumerator DescentFadeOutCoroutine(List<GameObject> list, float timeWait, bool ballGrounded, WaitForSeconds timeOut)
    {
        if (timeWait > 0)
        {
            yield return new WaitForSeconds(timeWait);
        }
        for (int i = 0; i < list.Count; i++)
        {
            list[i].layer = 8;
            if (ballGrounded)
            {
                yield return timeOut;
            }
            else
            {
                yield return null;
            }
        }
    }

    private void ShowHideDescentInstantly(bool visible)
    {
        for (int i = 0; i < totalFloors; i++)
        {
            for (int part = 0; part < 2; part++)
            {
                for (int j = 0; j < descentListArray[i, part].Count; j++)
                {
                    descentListArray[i, part][j].layer = visible ? 10 : 8;
                }
            }
        }
    }

    /// <summary>
    /// Entries are checked before use because pickups may already be destroyed after being
    /// collected.
    /// </summary>
    private void ShowHidePickups(int floor, bool visible)
    {
        for (int i = 0; i < pickupsListArray[floor].Count; i++)
        {
            if (pickupsListArray[floor][i])
            {
                if (visible)
                {
                    pickupsListArray[floor][i].GetComponent<ParticleSystem>().Play();
                }
                else
                {
                    pickupsListArray[floor][i].GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }
    }

    /// <summary>
    /// Stops every fade first: they belong to the fall that led here and would undo the reset.
    /// </summary>
    public void CheckpointReset(int resetHeight, bool checkpointOnRamp, bool checkpointReached)
    {
        StopAllCoroutines();
        StartCoroutine(CheckpointResetCR(resetHeight, checkpointOnRamp, checkpointReached));
    }

    /// <summary>
    /// Waits for the ball to be reset, then shows the floors up to the checkpoint's and hides
    /// those above it. Once the connector was reached the whole descent comes back with its
    /// triggers, and the descent floor is worked out from the checkpoint height: a landing sits at
    /// a whole floor height, a ramp checkpoint lies below the landing it leaves.
    /// </summary>
    private IEnumerator CheckpointResetCR(int resetHeight, bool checkpointOnRamp, bool checkpointReached)
    {
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < totalFloors; i++)
        {
            ShowHideAscentInstantly(i, i <= resetHeight / floorDistance);
        }
        if (checkpointReached)
        {
            ShowHideDescentInstantly(true);
            for (int i = 0; i < descentTriggers.Length; i++)
            {
                descentTriggers[i].enabled = true;
            }
            playerOnDescentFloor = ((totalFloors - 1) * floorDistance - resetHeight - (checkpointOnRamp ? 1 : 0)) / floorDistance;
        }
    }

    /// <summary>
    /// Returns to the floor-0 state without rebuilding: every floor above 0 and the descent are
    /// hidden, the descent triggers are enabled again and all pickups are recreated from the plan.
    /// All floors are checked, since a fade cut short may have left any of them partly shown.
    /// </summary>
    public void ResetLevel(int playerOnFloor)
    {
        StopAllCoroutines();
        for (int i = 1; i < totalFloors; i++)
        {
            ShowHideAscentInstantly(i, false);
        }
        ShowHideDescentInstantly(false);
        for (int i = 0; i < descentTriggers.Length; i++)
        {
            descentTriggers[i].enabled = true;
        }
        playerOnDescentFloor = 0;
        for (int i = 0; i < totalFloors; i++)
        {
            for (int j = 0; j < pickupsListArray[i].Count; j++)
            {
                Destroy(pickupsListArray[i][j]);
            }
        }
        PlacePickUps();
    }

    /// <summary>
    /// Removes the built ascent, descent and pickups as asked, keeping the lists and the triggers
    /// for the next Construct. Nulling the plan makes Construct make it anew.
    /// </summary>
    public void DestroyLevel(bool ascent, bool descent, bool pickups)
    {
        StopAllCoroutines();
        for (int i = 0; i < totalFloors; i++)
        {
            if (ascent)
            {
                for (int j = 0; j < ascentListArray[i].Count; j++)
                {
                    Destroy(ascentListArray[i][j]);
                }
                ascentListArray[i].Clear();
            }
            if (descent)
            {
                for (int part = 0; part < 2; part++)
                {
                    for (int j = 0; j < descentListArray[i, part].Count; j++)
                    {
                        Destroy(descentListArray[i, part][j]);
                    }
                    descentListArray[i, part].Clear();
                }
            }
            if (pickups)
            {
                for (int j = 0; j < pickupsListArray[i].Count; j++)
                {
                    Destroy(pickupsListArray[i][j]);
                }
                pickupsListArray[i].Clear();
            }
        }
        if (ascent)
        {
            ascentTileDetails = null;
            ascentPlannedTiles.Clear();
        }
        if (descent)
        {
            for (int i = 0; i < descentTriggers.Length; i++)
            {
                descentTriggers[i].enabled = true;
            }
            playerOnDescentFloor = 0;
        }
    }
}
