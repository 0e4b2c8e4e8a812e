/*
 * Grows a random path of floor tiles on a square grid, builds the tiles and places a 2x score
 * pickup on the path's final cell. Construct must run Plan, Build and PlacePickUps in that order.
 * Plan fills tileDetails and tilesList. Build creates one tile per tilesList entry, and
 * PlacePickUps reads the flag stored in each entry. Fade moves the built tiles between layers 8
 * and 10 one by one over time. ResetLevel hides the tiles and can respawn the pickups from the
 * same plan, and DestroyLevel clears all state so Construct can run again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BonusLevelA : MonoBehaviour {
    [SerializeField] GameObject
        bonusLevelA,
        floorTileBonusA,
        bonusLevelAPickUps,
        points500,
        scoreMulti2x;
    /// <summary>
    /// sizeMultiplicator times levelSize is the number of growth steps Plan takes, and every
    /// pickUpFrequency-th step flags the current path end.
    /// </summary>
    [SerializeField] int
        sizeMultiplicator = 1,
        pickUpFrequency = 10;

    int
        levelSize,
        levelCenter,
        bonusLevelAHeight;
    /// <summary>
    /// finishedPlanning ends Plan's loop and is cleared only by DestroyLevel. lvlVisible is true
    /// from the start of a fade-in until a fade-out completes.
    /// </summary>
    bool
        finishedPlanning,
        lvlVisible;
    Coroutine
        coroutine;
    List<GameObject>
        pickupsList = new List<GameObject>();
    /// <summary>
    /// Path cells in placement order, stored as {x, z, flag}: 0 is plain, 3 is set every
    /// pickUpFrequency-th step, and 1 marks the final cell, which is the only flag PlacePickUps
    /// acts on.
    /// </summary>
    List<int[]>
        tilesList = new List<int[]>();
    List<GameObject>
        instantiatedTilesList = new List<GameObject>();
    Vector3
        tileScale;

    /// <summary>
    /// Occupancy grid indexed [x, z, 0], where 1 means used; it is null before Construct and again
    /// after DestroyLevel.
    /// </summary>
    int[,,] tileDetails = null;


    /// <summary>
    /// Tile footprint shrinks with difficulty, from 1.3 on Easy to 1.0 on Insane, with height kept
    /// at 1; a difficulty matching none of these leaves tileScale at zero.
    /// </summary>
    private void Start() {
        if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy)) {
            tileScale = new Vector3(1.3f, 1, 1.3f);
        } else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium)) {
            tileScale = new Vector3(1.2f, 1, 1.2f);
        } else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard)) {
            tileScale = new Vector3(1.1f, 1, 1.1f);
        } else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane)) {
            tileScale = new Vector3(1.0f, 1, 1.0f);
        }
    }

    /// <summary>
    /// Call this only on a fresh instance or after DestroyLevel, since finishedPlanning, tilesList
    /// and the grid otherwise keep the previous path. The centre needs at least two cells of room
    /// on every side, because the first two tiles skip bounds checks.
    /// </summary>
    public void Construct(int size, int center) {
        levelSize = size;
        levelCenter = center;

        if (tileDetails == null) {
            tileDetails = new int[levelSize, levelSize, 1];
        }

        bonusLevelAHeight = LevelManager.INSTANCE.BonusLevelHeight;
        Plan();
        Build();
        PlacePickUps();
    }

    private void Plan() {
        int indexChange, loopCounter = 0, mainCounter = 0;
        bool placed = false;
        int[] curPos = new int[2], newPos = new int[2];

        tileDetails[levelCenter, levelCenter, 0] = 1; //The first attempted character
        //The following add the initial shape to work from
        indexChange = UnityEngine.Random.Range(0, 4);
        // Marks the cells at distances 1 and 2 in the chosen direction; for example, direction 0
        // from centre 10 adds (10,11) and (10,12) and leaves curPos at (10,12). The centre is
        // marked in the grid but never added to tilesList, so no tile is built there.
        for (int i = 1; i < 3; i++) {
            switch (indexChange) {
                case 0:
                    curPos[0] = levelCenter;
                    curPos[1] = levelCenter + i;
                    break;
                case 1:
                    curPos[0] = levelCenter + i;
                    curPos[1] = levelCenter;
                    break;
                case 2:
                    curPos[0] = levelCenter;
                    curPos[1] = levelCenter - i;
                    break;
                default:
                    curPos[0] = levelCenter - i;
                    curPos[1] = levelCenter;
                    break;
            }

            tileDetails[curPos[0], curPos[1], 0] = 1;
            tilesList.Add(new int[] { curPos[0], curPos[1], 0 });
        }

        // Each pass is one growth step that tries random moves from curPos until one is accepted
        // or the budget runs out. loopCounter is shared across all steps, so once it passes 500,
        // any rejected attempt ends its step without adding a cell.
        while (!finishedPlanning) {
            placed = false;

            do {
                loopCounter++;
                indexChange = UnityEngine.Random.Range(0, 4);
                int emptyNeighbours = 0;
                newPos[0] = curPos[0];
                newPos[1] = curPos[1];
                // Each case moves one cell along one axis and bounds-checks only that axis to
                // 2..levelSize-3, which keeps every neighbour index inside the grid. It then
                // counts the empty cells among the four orthogonal neighbours and the two
                // diagonals ahead. A move that fails the bounds check keeps the count at 0 and is
                // rejected.
                switch (indexChange) {
                    case 0:
                        newPos[1] = newPos[1] + 1;
                        if (newPos[1] > 1 && newPos[1] < levelSize - 2) {
                            if (tileDetails[newPos[0], newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0], newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] + 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] - 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }

                            if (tileDetails[newPos[0] - 1, newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] + 1, newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                        }
                        break;
                    case 1:
                        newPos[0] = newPos[0] + 1;
                        if (newPos[0] > 1 && newPos[0] < levelSize - 2) {
                            if (tileDetails[newPos[0], newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0], newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] + 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] - 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }

                            if (tileDetails[newPos[0] + 1, newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] + 1, newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                        }
                        break;
                    case 2:
                        newPos[1] = newPos[1] - 1;
                        if (newPos[1] > 1 && newPos[1] < levelSize - 2) {
                            if (tileDetails[newPos[0], newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0], newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] + 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] - 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }

                            if (tileDetails[newPos[0] - 1, newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] + 1, newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                        }
                        break;
                    case 3:
                        newPos[0] = newPos[0] - 1;
                        if (newPos[0] > 1 && newPos[0] < levelSize - 2) {
                            if (tileDetails[newPos[0], newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0], newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] + 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] - 1, newPos[1], 0] == 0) {
                                emptyNeighbours++;
                            }

                            if (tileDetails[newPos[0] - 1, newPos[1] - 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                            if (tileDetails[newPos[0] - 1, newPos[1] + 1, 0] == 0) {
                                emptyNeighbours++;
                            }
                        }
                        break;
                }

                // The cell behind the move is curPos and is always occupied, so a count of 5 means
                // the other five checked cells are all empty. This stops the path from touching
                // itself sideways, so it stays one tile wide.
                if (emptyNeighbours == 5 && tileDetails[newPos[0], newPos[1], 0] == 0) {
                    placed = true;
                    curPos[0] = newPos[0];
                    curPos[1] = newPos[1];
                    tileDetails[curPos[0], curPos[1], 0] = 1;
                    tilesList.Add(new int[] { curPos[0], curPos[1], 0 });
                } else if (loopCounter > 500) { //Out of tries
                    placed = true;
                }
            } while (!placed);

            // Steps that ended without placing still count, so the same last cell can be flagged
            // more than once.
            mainCounter++;

            if (mainCounter % pickUpFrequency == 0) {
                tilesList[tilesList.Count - 1][2] = 3;
            }

            // For example, levelSize 20 with sizeMultiplicator 1 stops after 20 steps with at most
            // 22 cells, and at step 20 with pickUpFrequency 10 the flag 1 overwrites the 3 set
            // just above.
            if (mainCounter == sizeMultiplicator * levelSize) {
                finishedPlanning = true;

                tilesList[tilesList.Count - 1][2] = 1;
            }
        }
    }

    private void Build() {
        GameObject instantiatedTile;
        // For scale 1.3: firstTileTrim 0.15, firstTileScale 1.15, moveAmount 0.075.
        float firstTileTrim = ((tileScale.x - 1) / 2);
        // Only one component of firstTileScale is used, depending on the axis of the first tile.
        Vector3 firstTileScale = new Vector3(tileScale.x - firstTileTrim, 1, tileScale.z - firstTileTrim);
        float moveAmount = firstTileTrim / 2;

        // Each tile goes at (x, BonusLevelHeight, z) from tilesList and starts on layer 8, hidden
        // until a fade-in.
        for (int i = 0; i < tilesList.Count; i++) {
            instantiatedTile = Instantiate(floorTileBonusA,
                new Vector3(tilesList[i][0], bonusLevelAHeight, tilesList[i][1]),
                new Quaternion());
            instantiatedTile.transform.SetParent(bonusLevelA.transform);
            instantiatedTile.layer = 8; //IgnoreRaycast

            if (i > 0) {
                instantiatedTile.transform.localScale = tileScale;
            } else {
                // The first tile sits next to the unbuilt centre. It is shortened along the path
                // axis and shifted outward, so its outer edge stays at 1 + scale/2 from the centre
                // while its inner edge lands on 0.5, the centre cell's border. With scale 1.3, a
                // tile 1.15 long at 1.075 spans 0.5 to 1.65.
                Vector3 position = instantiatedTile.transform.position;
                if (position.x != levelCenter) { //The is the 2nd tile attempted and is to the left or right
                    instantiatedTile.transform.localScale = new Vector3(firstTileScale.x, 1, tileScale.z);

                    if (position.x < levelCenter) {
                        position.x -= moveAmount;
                    } else {
                        position.x += moveAmount;
                    }
                } else { //The is the 2nd tile attempted and is above or below
                    instantiatedTile.transform.localScale = new Vector3(tileScale.x, 1, firstTileScale.z);

                    if (position.z < levelCenter) {
                        position.z -= moveAmount;
                    } else {
                        position.z += moveAmount;
                    }
                }

                instantiatedTile.transform.position = position;
            }

            instantiatedTilesList.Add(instantiatedTile);
        }

        // The parent's box collider becomes a flat levelSize by levelSize square centred on the
        // grid centre, 0.3 above tile height.
        bonusLevelA.GetComponent<BoxCollider>().center = new Vector3(levelCenter, (bonusLevelAHeight + 0.3f), levelCenter);
        bonusLevelA.GetComponent<BoxCollider>().size = new Vector3(levelSize, 0, levelSize);
    }

    /// <summary>
    /// Spawns the multiplier 0.3 above each flag-1 cell and parents it under bonusLevelAPickUps.
    /// Resetting instantiatedPickup to null after each spawn stops later iterations from
    /// reparenting it and adding it to the list again.
    /// </summary>
    private void PlacePickUps() {
        GameObject instantiatedPickup = null;

        for (int i = 0; i < tilesList.Count; i++) {
            int[] tile = tilesList[i];
            if (tile[2] == 1) {
                instantiatedPickup = Instantiate(scoreMulti2x,
                    new Vector3(tilesList[i][0], (bonusLevelAHeight + 0.3f), tilesList[i][1]),
                    new Quaternion());
            }
            if (instantiatedPickup) {
                instantiatedPickup.transform.SetParent(bonusLevelAPickUps.transform);
                pickupsList.Add(instantiatedPickup);
                instantiatedPickup = null;
            }
        }

        LevelManager.INSTANCE.BonusLevelAPickUpsList = pickupsList;
    }

    /// <summary>
    /// Stops any running fade first, so only one coroutine changes tile layers at a time.
    /// </summary>
    public void Fade(float timeWait, bool fadeIn, float fadeTime, bool fadeBatches, WaitForSeconds timeOut) {
        if (coroutine != null) {
            StopCoroutine(coroutine);
        }

        coroutine = StartCoroutine(FadeCoroutine(timeWait, fadeIn, fadeTime, fadeBatches, timeOut));
    }

    private IEnumerator FadeCoroutine(float timeWait, bool fadeIn, float fadeTime, bool fadeBatches, WaitForSeconds timeOut) {
        if (timeWait > 0) {
            yield return new WaitForSeconds(timeWait);
        }

        // Fade-in moves tiles to layer 10 in path order, and fade-out returns them to layer 8 in
        // reverse order. Each waits on timeOut after every tile or, with fadeBatches, only when i
        // is a multiple of 5; for example, 12 tiles pause at i = 0, 5 and 10 in either direction.
        if (fadeIn) {
            lvlVisible = true;
            for (int i = 0; i < instantiatedTilesList.Count; i++) {
                instantiatedTilesList[i].layer = 10; //Floor_Bonus

                if (fadeBatches) {
                    if (i % 5 == 0) {
                        yield return timeOut;
                    }
                } else {
                    yield return timeOut;
                }
            }
        } else {
            for (int i = instantiatedTilesList.Count - 1; i >= 0; i--) {
                instantiatedTilesList[i].layer = 8; //IgnoreRaycast

                if (fadeBatches) {
                    if (i % 5 == 0) {
                        yield return timeOut;
                    }
                } else {
                    yield return timeOut;
                }
            }

            // This is set only after the last tile is hidden, so a fade-out that was stopped early
            // leaves lvlVisible true.
            lvlVisible = false;
        }
    }

    /// <summary>
    /// When tiles may be showing, this stops the fade and hides every tile at once. With restart,
    /// pickups are destroyed and respawned from the unchanged tilesList, so they return to the same
    /// cell.
    /// </summary>
    public void ResetLevel(bool restart) {
        if (lvlVisible) {
            if (coroutine != null) { //Stop a Fade out/in coroutine
                StopCoroutine(coroutine);
            }

            for (int i = 0; i < instantiatedTilesList.Count; i++) {
                instantiatedTilesList[i].layer = 8; //IgnoreRaycast
            }
        }

        if (restart) {
            for (int i = 0; i < pickupsList.Count; i++) {
                Destroy(pickupsList[i]);
            }
            pickupsList.Clear();

            PlacePickUps();
        }
    }

    /// <summary>
    /// Nulling the grid makes the next Construct allocate one at its own size. Clearing tilesList
    /// and finishedPlanning lets Plan start a fresh path instead of skipping or appending to the
    /// old one.
    /// </summary>
    public void DestroyLevel() {
        if (coroutine != null) { //Stop a Fade out/in coroutine
            StopCoroutine(coroutine);
        }

        tileDetails = null;

        for (int i = 0; i < instantiatedTilesList.Count; i++) {
            Destroy(instantiatedTilesList[i]);
        }
        instantiatedTilesList.Clear();
        tilesList.Clear();

        for (int i = 0; i < pickupsList.Count; i++) {
            Destroy(pickupsList[i]);
        }
        pickupsList.Clear();

        finishedPlanning = false;
    }
}
