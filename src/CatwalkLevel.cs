/*
 * Builds, for each catwalk floor, a random winding path of tiles from a block in the low corner of
 * a square grid to a block in the high corner. Construct sizes the shared arrays, PlanCatwalk
 * fills catwalkTileDetails and catwalkPlannedTiles, and BuildCatwalk turns that list into tiles
 * grouped per floor, plus one trigger collider per floor. The fade, checkpoint and reset methods
 * then switch tile layers and keep catwalkVisibilityArray in step. DestroyLevel clears this state
 * so Construct can run again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CatwalkLevel : MonoBehaviour {
  [SerializeField]
  private GameObject catwalkTile;
  [SerializeField]
  private GameObject catwalkParent;
  [SerializeField]
  private GameObject catwalkPickupsParent;
  [SerializeField]
  private GameObject points100;
  [SerializeField]
  private GameObject points500;
  [SerializeField]
  private GameObject scoreMulti2x;

  private int levelSize = 15;
  /// <summary>
  /// Indexed as [floor, x, z, slot], where a 1 in slot 0 marks a planned tile.
  /// </summary>
  private int[,,,] catwalkTileDetails;
  /// <summary>
  /// Each entry is {floor, x, z, 0}, in the order the tiles were planned, and BuildCatwalk places
  /// them in that order.
  /// </summary>
  private List<int[]> catwalkPlannedTiles;
  private int totalFloors;
  private int floorDistance = 4;
  private int levelCenter;
  /// <summary>
  /// Holds each floor's tiles in build order; the fade coroutines walk these lists.
  /// </summary>
  private List<GameObject>[] catwalkListArray;
  private Coroutine fadeInCoroutine;
  private Coroutine fadeOutCoroutine;
  private bool[] catwalkVisibilityArray;
  private List<BoxCollider> boxColliders = new List<BoxCollider>();
  private Vector3 tileScale;
  private int randomDirectionNumber;

  /// <summary>
  /// Difficulty sets the tile size and how many of the four step directions the walk may draw, and
  /// Construct uses both, so it must run after Start. Easy allows only +z and +x, Medium adds -z,
  /// and Hard and Insane add -x.
  /// </summary>
  void Start() {
    if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy)) {
      tileScale = new Vector3(1.3f, 1, 1.3f);
      randomDirectionNumber = 2;
    } else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium)) {
      tileScale = new Vector3(1.2f, 1, 1.2f);
      randomDirectionNumber = 3;
    } else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard)) {
      tileScale = new Vector3(1.1f, 1, 1.1f);
      randomDirectionNumber = 4;
    } else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane)) {
      tileScale = new Vector3(1f, 1, 1f);
      randomDirectionNumber = 4;
    }
  }

  public void Construct(int totalFloors, int floorSizeTower, int floorDistance)
  {
    this.totalFloors = totalFloors;
    levelSize = floorSizeTower;
    // This is the integer centre of the grid: 15 gives 7 and 14 gives 6.
    levelCenter = ((floorSizeTower - 1) / 2);
    this.floorDistance = floorDistance;
    // The arrays are created only when null, which means on the first call or after DestroyLevel.
    // There is one catwalk floor per index below totalFloors - 1, so 5 floors give 4.
    if(catwalkTileDetails == null) {
      catwalkTileDetails = new int[totalFloors - 1, levelSize, levelSize, 2];
    }
    if(catwalkPlannedTiles == null) {
      catwalkPlannedTiles = new List<int[]>();
    }
    if(catwalkListArray == null) {
      catwalkListArray = new List<GameObject>[totalFloors - 1];
      for (int i = 0; i < totalFloors - 1; i++) {
        catwalkListArray[i] = new List<GameObject>();
      }
    }
    if(catwalkVisibilityArray == null) {
      catwalkVisibilityArray = new bool[totalFloors - 1];
    }
    PlanCatwalk();
    BuildCatwalk();
  }

  private void PlanCatwalk()
  {
    bool walkFinished = false;
    int rand = 0;
    int lastDirection = 0;
    int attempts = 0;
    bool tileChosen = false;
    int[] tilePosition = new int[2];
    int[] tilePositionTemp = new int[2];
    // Each catwalk floor gets its own walk, and attempts is a per-floor budget shared by every
    // step of that walk.
    for (int i = 0; i < totalFloors - 1; i++) {
      walkFinished = false;
      attempts = 0;
      // Marks the 2x2 start block at x and z 0 to 1.
      for (int j = 0; j < 2; j++) {
        for (int k = 0; k < 2; k++) {
          catwalkTileDetails[i, k, j, 0] = 1;
          catwalkPlannedTiles.Add(new int[] { i, k, j, 0 });
        }
      }
      // The first walk tile goes at (1, 2) or (2, 1), next to the start block, and lastDirection
      // is set as if the walk had just stepped +z or +x.
      if (Random.Range(0, 2) == 0) {
        tilePosition[0] = 1;
        tilePosition[1] = 2;
        // lastDirection holds the last direction taken, so the walk cannot turn straight back.
        lastDirection = 0;
        catwalkTileDetails[i, 1, 2, 0] = 1;
        catwalkPlannedTiles.Add(new int[] { i, 1, 2, 0 });
      } else {
        tilePosition[0] = 2;
        tilePosition[1] = 1;
        lastDirection = 1;
        catwalkTileDetails[i, 2, 1, 0] = 1;
        catwalkPlannedTiles.Add(new int[] { i, 2, 1, 0 });
      }
      while (!walkFinished) {
        tileChosen = false;
        do {
          attempts++;
          // Direction 0 is +z, 1 is +x, 2 is -z and 3 is -x; randomDirectionNumber limits which of
          // them can be drawn.
          rand = Random.Range(0, randomDirectionNumber);
          // Counts the empty cells among the candidate's four side neighbours and the two
          // diagonals ahead of it. The side neighbour behind is the current tile, so a count of 5
          // means that among these six only the current tile is planned.
          int emptyNeighbours = 0;
          tilePositionTemp[0] = tilePosition[0];
          tilePositionTemp[1] = tilePosition[1];
          switch (rand) {
            case 0:
              tilePositionTemp[1] = tilePositionTemp[1] + 1;
              // The bound tests keep every candidate between 1 and levelSize - 2 on both axes, so
              // the ±1 lookups stay inside the grid. A +z step is refused right after a -z step.
              if (tilePositionTemp[1] < levelSize - 1 && lastDirection != 2) {
                if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] + 1, 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] - 1, 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1], 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1], 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1] + 1, 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1] + 1, 0] == 0) {
                  emptyNeighbours++;
                }
              }
              break;
            case 1:
              tilePositionTemp[0] = tilePositionTemp[0] + 1;
              if (tilePositionTemp[0] < levelSize - 1 && lastDirection != 3) {
                if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] + 1, 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] - 1, 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1], 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1], 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1] - 1, 0] == 0) {
                  emptyNeighbours++;
                }
                if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1] + 1, 0] == 0) {
                  emptyNeighbours++;
                }
              }
              break;
            case 2:
              tilePositionTemp[1] = tilePositionTemp[1] - 1;
              // A -z step needs x below levelSize - 3 and may follow only a +x step or another -z
              // step, so the walk never reverses straight back.
              if (tilePositionTemp[1] > 0 && tilePositionTemp[0] < levelSize - 3) {
                if (lastDirection == 1 || lastDirection == 2) {
                  if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] + 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] - 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1], 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1], 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1] - 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1] - 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                }
              }
              break;
            case 3:
              tilePositionTemp[0] = tilePositionTemp[0] - 1;
              // A -x step needs z below levelSize - 3 and may follow only a +z step or another -x
              // step, so -x and -z steps never sit next to each other.
              if (tilePositionTemp[0] > 0 && tilePositionTemp[1] < levelSize - 3) {
                if (lastDirection == 0 || lastDirection == 3) {
                  if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] + 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1] - 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] + 1, tilePositionTemp[1], 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1], 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1] - 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                  if (catwalkTileDetails[i, tilePositionTemp[0] - 1, tilePositionTemp[1] + 1, 0] == 0) {
                    emptyNeighbours++;
                  }
                }
              }
              break;
          }
          // A failed bound or direction test leaves the count at 0, so the cell test on the right
          // is never reached for it.
          if (emptyNeighbours == 5 && catwalkTileDetails[i, tilePositionTemp[0], tilePositionTemp[1], 0] == 0) {
            lastDirection = rand;
            tileChosen = true;
            tilePosition[0] = tilePositionTemp[0];
            tilePosition[1] = tilePositionTemp[1];
            catwalkTileDetails[i, tilePosition[0], tilePosition[1], 0] = 1;
            catwalkPlannedTiles.Add(new int[] { i, tilePosition[0], tilePosition[1], 0 });
          } else if (attempts > 500) {
            tileChosen = true;
          }
        } while (!tileChosen);
        // The walk ends once it reaches a cell beside the end block, such as (13, 12) or (12, 13)
        // for levelSize 15, or when the attempt budget runs out.
        if (catwalkTileDetails[i, levelSize - 2, levelSize - 3, 0] == 1 || catwalkTileDetails[i, levelSize - 3, levelSize - 2, 0] == 1 || attempts > 500) {
          walkFinished = true;
        }
      }
      // Adds the end block's three tiles at x and z from levelSize - 2 to levelSize - 1, leaving
      // out the far corner. The block is added whether or not the walk reached it.
      for (int j = levelSize - 2; j < levelSize; j++) {
        for (int k = levelSize - 2; k < levelSize; k++) {
          if (k == levelSize - 1 && j == levelSize - 1) {
            continue;
          }
          catwalkTileDetails[i, k, j, 0] = 1;
          catwalkPlannedTiles.Add(new int[] { i, k, j, 0 });
        }
      }
    }
  }

  private void BuildCatwalk()
  {
    GameObject tileCurrent;
    // Corner pads are shrunk by half of the extra scale and pushed inward by halfOffset, so
    // enlarged tiles do not stick out past the edge; e.g. scale 1.3 gives offset 0.15, small size
    // 1.15 and a shift of 0.075.
    float offset = (tileScale.x - 1) / 2;
    Vector3 tileScaleSmall = new Vector3(tileScale.x - offset, tileScale.y, tileScale.z - offset);
    float halfOffset = offset / 2;
    for (int i = 0; i < catwalkPlannedTiles.Count; i++) {
      // Tile height is floor * floorDistance + floorDistance / 2 in integer maths. With
      // floorDistance 4, floor 1 sits at y 6, and an odd distance of 5 adds 2, not 2.5.
      tileCurrent = Instantiate(catwalkTile, new Vector3(catwalkPlannedTiles[i][1], catwalkPlannedTiles[i][0] * floorDistance + floorDistance / 2, catwalkPlannedTiles[i][2]), new Quaternion());
      tileCurrent.transform.SetParent(catwalkParent.transform);
      // Tiles start on layer 8, the layer that fade-out uses, which matches catwalkVisibilityArray
      // starting as false.
      tileCurrent.layer = 8;
      catwalkListArray[catwalkPlannedTiles[i][0]].Add(tileCurrent);
      // In the end block, the tile on the far x edge keeps width 1 in x and is shrunk and shifted
      // only along z. The tile on the far z edge is shrunk and shifted only along x, and the inner
      // corner tile along both.
      if (catwalkPlannedTiles[i][1] > levelSize - 3 && catwalkPlannedTiles[i][2] > levelSize - 3) {
        if (catwalkPlannedTiles[i][1] == levelSize - 1) {
          tileCurrent.transform.localScale = new Vector3(1, 1, tileScaleSmall.z);
          tileCurrent.transform.position = new Vector3(tileCurrent.transform.position.x, tileCurrent.transform.position.y, tileCurrent.transform.position.z - halfOffset);
        } else if (catwalkPlannedTiles[i][2] == levelSize - 1) {
          tileCurrent.transform.localScale = new Vector3(tileScaleSmall.x, 1, 1);
          tileCurrent.transform.position = new Vector3(tileCurrent.transform.position.x - halfOffset, tileCurrent.transform.position.y, tileCurrent.transform.position.z);
        } else if (catwalkPlannedTiles[i][1] == levelSize - 2 && catwalkPlannedTiles[i][2] == levelSize - 2) {
          tileCurrent.transform.localScale = new Vector3(tileScaleSmall.x, 1, tileScaleSmall.z);
          tileCurrent.transform.position = new Vector3(tileCurrent.transform.position.x - halfOffset, tileCurrent.transform.position.y, tileCurrent.transform.position.z - halfOffset);
        }
      } else if (catwalkPlannedTiles[i][1] < 2 && catwalkPlannedTiles[i][2] < 2) {
        tileCurrent.transform.localScale = new Vector3(tileScaleSmall.x, 1, tileScaleSmall.z);
        tileCurrent.transform.position = new Vector3(tileCurrent.transform.position.x + halfOffset, tileCurrent.transform.position.y, tileCurrent.transform.position.z + halfOffset);
      } else {
        // Walk tiles take the full difficulty scale, so on Insane (scale 1) no tile changes size
        // at all.
        tileCurrent.transform.localScale = tileScale;
      }
    }
    // Colliders are only added when none exist yet; DestroyLevel removes them, so a rebuild fits
    // them to its floors.
    if (boxColliders.Count == 0) {
      for (int i = 0; i < totalFloors - 1; i++) {
        BoxCollider boxColliderCurrent = (BoxCollider)gameObject.AddComponent(typeof(BoxCollider));
        // Each trigger sits just below its floor's tile origins. With floorDistance 4, floor 0 has
        // centre y 1.75 and spans 1.51 to 1.99, under tiles at y 2, and covers levelSize by
        // levelSize around levelCenter.
        boxColliderCurrent.center = new Vector3(levelCenter, i * floorDistance + floorDistance / 2 - 0.25f, levelCenter);
        boxColliderCurrent.size = new Vector3(levelSize, 0.48f, levelSize);
        boxColliderCurrent.isTrigger = true;
        boxColliders.Add(boxColliderCurrent);
      }
    }
  }

  public void FadeCatwalk(int floor, float timeWait, bool fadeIn, bool falling, WaitForSeconds timeOut)
  {
    // Starting a fade stops the running fade of the opposite direction, whatever floor it is on. A
    // fade in the same direction keeps running, and only the newest handle is kept.
    if (fadeIn) {
      if (fadeOutCoroutine != null) {
        StopCoroutine(fadeOutCoroutine);
      }
      fadeInCoroutine = StartCoroutine(FadeInCoroutine(catwalkListArray, floor, timeWait, timeOut));
    } else {
      if (fadeInCoroutine != null) {
        StopCoroutine(fadeInCoroutine);
      }
      fadeOutCoroutine = StartCoroutine(FadeOutCoroutine(catwalkListArray, floor, timeWait, falling, timeOut));
    }
  }

  private IEnumerator FadeInCoroutine(List<GameObject>[] listArray, int floor, float timeWait, WaitForSeconds timeOut)
  {
    if (timeWait > 0) {
      yield return new WaitForSeconds(timeWait);
    }
    // The floor counts as visible as soon as fade-in starts, before any of its tiles has changed.
    catwalkVisibilityArray[floor] = true;
    // Tiles switch to layer 10 one at a time, one timeOut apart, from the last planned to the
    // first, so the reveal runs from the end block back to the start.
    int i = listArray[floor].Count - 1;
    while (i >= 0) {
      listArray[floor][i].layer = 10;
      yield return timeOut;
      i--;
    }
  }

  private IEnumerator FadeOutCoroutine(List<GameObject>[] listArray, int floor, float timeWait, bool falling, WaitForSeconds timeOut)
  {
    if (timeWait > 0) {
      yield return new WaitForSeconds(timeWait);
    }
    for (int i = 0; i < listArray[floor].Count; i++) {
      listArray[floor][i].layer = 8;
      // A falling fade-out switches one tile per frame instead of waiting timeOut between tiles.
      if (!falling) {
        yield return timeOut;
      } else {
        yield return null;
      }
    }
    // Unlike fade-in, the floor is marked hidden only after its last tile has switched.
    catwalkVisibilityArray[floor] = false;
  }

  public void ShowHideCatwalkInstantly(int floor, bool visible)
  {
    // Stops any running fade, on any floor, so it cannot later overwrite the layers set here.
    if (fadeInCoroutine != null) {
      StopCoroutine(fadeInCoroutine);
    }
    if (fadeOutCoroutine != null) {
      StopCoroutine(fadeOutCoroutine);
    }
    if (visible) {
      for (int i = 0; i < catwalkListArray[floor].Count; i++) {
        catwalkListArray[floor][i].layer = 10;
      }
      catwalkVisibilityArray[floor] = true;
    } else {
      for (int i = 0; i < catwalkListArray[floor].Count; i++) {
        catwalkListArray[floor][i].layer = 8;
      }
      catwalkVisibilityArray[floor] = false;
    }
  }

  public void CheckpointReset(int playerOnFloor, bool resetToFloor)
  {
    StartCoroutine(CheckpointResetCR(playerOnFloor, resetToFloor));
  }

  private IEnumerator CheckpointResetCR(int playerOnFloor, bool resetToFloor)
  {
    // With resetToFloor, the check starts on the floor below the player. For a player on 3 it
    // starts at 2, and if floors 2 and 1 are hidden while 0 is shown, 2 and 1 are shown instantly.
    int startFloor = resetToFloor ? playerOnFloor - 1 : playerOnFloor;
    yield return new WaitForSeconds(0.1f);
    if (!catwalkVisibilityArray[startFloor]) {
      // Walks downward and stops at the first floor that is already visible, leaving every floor
      // below it untouched.
      for (int i = startFloor; i >= 0; i--) {
        if (!catwalkVisibilityArray[i]) {
          ShowHideCatwalkInstantly(i, true);
        } else {
          break;
        }
      }
    }
  }

  public void ResetLevel(int playerOnFloor)
  {
    // Stops fades and pending checkpoint coroutines so none of them can show tiles again after
    // this.
    StopAllCoroutines();
    // The top floor index has no catwalk entry, because the arrays hold totalFloors - 1 floors.
    // With 5 floors, a player on 4 starts from 3.
    if (playerOnFloor == totalFloors - 1) {
      playerOnFloor--;
    }
    // Hides every shown floor from there down to 0 at once.
    for (int i = playerOnFloor; i >= 0; i--) {
      if (catwalkVisibilityArray[i]) {
        ShowHideCatwalkInstantly(i, false);
      }
    }
  }

  public void DestroyLevel()
  {
    StopAllCoroutines();
    // The tile-detail, list and visibility arrays are set to null so Construct makes them again
    // with a new floor count.
    catwalkTileDetails = null;
    // The planned list is cleared rather than set to null, because Construct creates it only when
    // it is null.
    catwalkPlannedTiles.Clear();
    for (int i = 0; i < catwalkListArray.Length; i++) {
      for (int j = 0; j < catwalkListArray[i].Count; j++) {
        // Destroys every built tile before the per-floor lists are dropped.
        Destroy(catwalkListArray[i][j]);
      }
      catwalkListArray[i].Clear();
    }
    catwalkListArray = null;
    catwalkVisibilityArray = null;
    for (int i = 0; i < boxColliders.Count; i++) {
      Destroy(boxColliders[i]);
    }
    boxColliders.Clear();
  }
}
