/*
 * Moves a camera rig each frame toward a target point taken from one ball, or from the bounding
 * box of several balls, with each axis clamped to a range set by game type and level size.
 * LateUpdate calls FindDesiredPosition to refresh desiredPosition and smooth-damps the rig toward
 * it. In multiple-ball mode it also smooth-damps the child camera's local depth to the value from
 * FindRequiredFieldOfView. The clamp fields are shared state that Start, RotateView, ResetCamera
 * and SetCameraMovementRestrictions rewrite, and smoothTime is shared with SwitchSides, SlowCamera
 * and ResetCamera.
 */
using System.Collections;
using UnityEngine;

public class CameraController : MonoBehaviour
{
  [SerializeField]
  private float originalSmoothTime = 0.2f;

  [SerializeField]
  private Transform ball;

  [SerializeField]
  private Transform[] balls;

  /// <summary>
  /// Filled only by the Balls setter, in step with balls. Balls must therefore be set before
  /// multiple-ball mode is turned on, since LateUpdate reads ballScripts[i] for every entry of
  /// balls.
  /// </summary>
  private Ball[] ballScripts;

  [SerializeField]
  private Animator fadePanelAnimator;

  [SerializeField]
  private Animator camDoubleSidedAnimator;

  [SerializeField]
  private Animator camRigAnimator;

  private Vector3 desiredPosition = Vector3.zero;
  /// <summary>
  /// These starting minimums match the x and z of the start position built in Start.
  /// DoubleSidedPlus moves the z minimum into y and then sets z to 0.
  /// </summary>
  private float originalClampMinX = 6;
  private float originalClampMinY;
  private float originalClampMaxX;
  private float originalClampMaxY;
  private float originalClampMinZ = 2;
  private float originalClampMaxZ;
  private float clampMinX;
  private float clampMinY;
  private float clampMinZ;
  private float clampMaxX;
  private float clampMaxY;
  private float clampMaxZ;
  private bool multipleBalls;
  private float smoothTime;
  private bool followBall = true;
  private bool clampCam = true;
  private int levelSize;

  [SerializeField]
  private GameObject cameraGameObject;
  [SerializeField]
  private Camera myCamera;

  private Vector3 originalStartPosition;
  private Vector3 startPosition;

  private Vector3 currentVelocityPos;
  private Vector3 currentVelocityZoom;
  private Vector3 currentVelocityRotation;

  /// <summary>
  /// Cached waits that the coroutines reuse instead of allocating a new WaitForSeconds on each
  /// call.
  /// </summary>
  private WaitForSeconds secondsDot1 = new WaitForSeconds(.1f);
  private WaitForSeconds secondsDot14 = new WaitForSeconds(.14f);
  private WaitForSeconds secondsDot2 = new WaitForSeconds(.2f);

  public bool MultipleBalls {
    set { multipleBalls = value; }
  }

  public Transform[] Balls {
    set {
      balls = value;
      ballScripts = new Ball[balls.Length];
      for (int i = 0; i < balls.Length; i++) {
        ballScripts[i] = balls[i].gameObject.GetComponent<Ball>();
      }
    }
  }

  public bool FollowBall {
    set { followBall = value; }
  }

  public Vector3 StartPosition {
    set { startPosition = value; }
  }

  void Start()
  {
    smoothTime = originalSmoothTime;
    levelSize = LevelManager.INSTANCE.LevelSize;
    if (GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.TowerPlus)) {
      // TowerPlus enlarges the level by TowerBonusTileScale, rounded up; for example, size 15 with
      // a scale of 1.5 gives 23.
      levelSize = Mathf.CeilToInt((float)levelSize * LevelManager.INSTANCE.TowerBonusTileScale);
    }

    originalStartPosition = new Vector3(6, 0, 2);

    // With levelSize 15 the defaults give x from 6 to 8, y fixed at 0 and z from 2 to 11.
    originalClampMaxX = levelSize - 7;
    originalClampMaxY = 0;
    originalClampMaxZ = levelSize - 4;

    if (GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.Tower) || GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.TowerPlus)) {
      originalStartPosition.y = .3f;
      originalClampMaxY = Mathf.Infinity;
    } else if (GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.DoubleSidedPlus)) {
      originalStartPosition.y = 2;
      originalStartPosition.z = 0;
      // DoubleSidedPlus moves the z range onto y and pins z to 0; with levelSize 15, y runs from 2
      // to 10.
      originalClampMinY = originalClampMinZ;
      originalClampMaxY = originalClampMaxZ - 1;
      originalClampMinZ = 0;
      originalClampMaxZ = 0;
    } else if (GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.Treadmill)) {
      originalStartPosition.x = .5f;
      originalStartPosition.z = .5f;
      // Treadmill turns clamping off entirely, so later changes to the clamp ranges have no effect
      // on the target.
      clampCam = false;
    }

    clampMaxX = originalClampMaxX;
    clampMinX = originalClampMinX;
    clampMaxY = originalClampMaxY;
    clampMinY = originalClampMinY;
    clampMaxZ = originalClampMaxZ;
    clampMinZ = originalClampMinZ;

    startPosition = originalStartPosition;
  }

  void LateUpdate()
  {
    FindDesiredPosition();
    // Running in LateUpdate means every Update of this frame has already moved the balls.
    transform.position = Vector3.SmoothDamp(transform.position, desiredPosition, ref currentVelocityPos, smoothTime);

    if (multipleBalls) {
      // Only the child camera's local z changes, because its current local x and y are fed back
      // unchanged.
      cameraGameObject.transform.localPosition = Vector3.SmoothDamp(cameraGameObject.transform.localPosition, FindRequiredFieldOfView(), ref currentVelocityZoom, smoothTime);
    }
  }

  private void FindDesiredPosition()
  {
    Vector3 averageBallPosition = Vector3.zero;
    // The sentinels start outside the expected range so the first kept ball replaces them. If no
    // ball has KeepInFieldOfView they remain, and the centre becomes (24.5, 0, 24.5).
    float highestX = -1;
    float lowestX = 50;
    float highestZ = -1;
    float lowestZ = 50;
    if (!multipleBalls) {
      averageBallPosition = ball.transform.position;
    } else {
      for (int i = 0; i < balls.Length; i++) {
        if(!ballScripts[i].KeepInFieldOfView) { continue; }
        highestX = Mathf.Max(highestX, balls[i].position.x);
        lowestX = Mathf.Min(lowestX, balls[i].position.x);
        highestZ = Mathf.Max(highestZ, balls[i].position.z);
        lowestZ = Mathf.Min(lowestZ, balls[i].position.z);
      }
      // This is the centre of the bounding box, not the mean: balls at x 3, 4 and 9 give 6. In
      // this mode y stays 0.
      averageBallPosition.x = (highestX + lowestX) / 2;
      averageBallPosition.z = (highestZ + lowestZ) / 2;
    }

    // While following is off, desiredPosition keeps its last value and the rig settles there.
    if (followBall) {
      if (clampCam) {
        desiredPosition.x = Mathf.Clamp(averageBallPosition.x, clampMinX, clampMaxX);
        desiredPosition.y = Mathf.Clamp(averageBallPosition.y, clampMinY, clampMaxY);
        desiredPosition.z = Mathf.Clamp(averageBallPosition.z, clampMinZ, clampMaxZ);
      } else {
        desiredPosition.x = averageBallPosition.x;
        desiredPosition.y = averageBallPosition.y;
        desiredPosition.z = averageBallPosition.z;
      }
    }
  }

  private Vector3 FindRequiredFieldOfView()
  {
    Vector3 requiredPosition = Vector3.zero;

    // Offsets are measured in the camera's own space from the point the rig is heading for, not
    // from where it is now.
    Vector3 desiredPositionLocal = cameraGameObject.transform.InverseTransformPoint(desiredPosition);
    float distance = 0;

    for (int i = 0; i < balls.Length; i++) {
      if(!ballScripts[i].KeepInFieldOfView) { continue; }
      Vector3 positionLocal = cameraGameObject.transform.InverseTransformPoint(balls[i].position);
      Vector3 positionMinusTarget = positionLocal - desiredPositionLocal;
      distance = Mathf.Max(distance, Mathf.Abs(positionMinusTarget.y));
      // Dividing by aspect puts the horizontal offset in vertical units, so at aspect 16:9 an x
      // offset of 8 counts as 4.5.
      distance = Mathf.Max(distance, Mathf.Abs(positionMinusTarget.x) / myCamera.aspect);
    }

    // Scales the largest offset into a pull-back distance with a floor of 9.5. An offset of 4.5
    // gives 11.7, while 3 gives 7.8 and is raised to 9.5.
    distance = Mathf.Max(distance * 2.6f, 9.5f);

    requiredPosition.x = cameraGameObject.transform.localPosition.x;
    requiredPosition.y = cameraGameObject.transform.localPosition.y;
    requiredPosition.z = -distance;

    return requiredPosition;
  }

  public IEnumerator SwitchSides(bool playerOnSideA)
  {
    // Restores the normal follow speed before the side-switch animation.
    smoothTime = originalSmoothTime;
    if (!playerOnSideA) {
      camDoubleSidedAnimator.SetTrigger("AtoB");
    } else {
      camDoubleSidedAnimator.SetTrigger("BtoA");
    }
    // The fade starts 0.2 s after the camera animation trigger.
    yield return secondsDot2;
    fadePanelAnimator.SetTrigger("FadeInOut");
  }

  public void RotateView(bool clockwise, int playfieldRotation)
  {
    if (clockwise) {
      camRigAnimator.SetTrigger("RotateCW");
    } else {
      camRigAnimator.SetTrigger("RotateCCW");
    }

    // Each rotation value sets only the x and y clamp ranges; z stays as it is, and values outside
    // 0 to 3 keep the current ranges. Case 1 swaps the x and y ranges. With levelSize 15, case 2
    // gives x 7 to 9 and y 4 to 12, and case 3 gives x 4 to 12 and y 7 to 9.
    switch (playfieldRotation) {
      case 0:
        clampMaxX = originalClampMaxX;
        clampMinX = originalClampMinX;
        clampMaxY = originalClampMaxY;
        clampMinY = originalClampMinY;
        break;
      case 1:
        clampMaxX = originalClampMaxY;
        clampMinX = originalClampMinY;
        clampMaxY = originalClampMaxX;
        clampMinY = originalClampMinX;
        break;
      case 2:
        clampMaxX = levelSize - 6;
        clampMinX = 7;
        clampMaxY = levelSize - 3;
        clampMinY = 4;
        break;
      case 3:
        clampMaxX = levelSize - 3;
        clampMinX = 4;
        clampMaxY = levelSize - 6;
        clampMinY = 7;
        break;
    }
  }

  public IEnumerator SlowCamera()
  {
    // Sets a slow smoothing time of 1 s and lowers it by 0.1 every 0.1 s, so the camera lags
    // heavily at first and is back to normal after about 0.8 s. The line after the loop sets the
    // exact value, removing any float drift from the steps.
    smoothTime = 1;
    while (smoothTime > originalSmoothTime) {
      smoothTime -= .1f;
      yield return secondsDot1;
    }
    smoothTime = originalSmoothTime;
  }

  public IEnumerator ResetCameraInstantly(bool delay)
  {
    // Turning following off freezes desiredPosition, so the rig stops chasing the ball during the
    // delay and the fade.
    followBall = false;
    if (delay) {
      yield return new WaitForSeconds(1);
    }
    fadePanelAnimator.SetTrigger("FadeInOut");
    yield return secondsDot14;
    followBall = true;
    // Waiting one frame after following resumes lets LateUpdate recompute desiredPosition before
    // the rig jumps straight to it.
    yield return null;
    transform.position = desiredPosition;
  }

  public void ThroughHoleFade()
  {
    fadePanelAnimator.SetTrigger("FadeInOut");
  }

  public void ResetCamera()
  {
    followBall = true;
    smoothTime = originalSmoothTime;
    // The rig animator may be unassigned. Only the x and y ranges, which RotateView changes, are
    // restored; z keeps its current range.
    if (camRigAnimator != null) {
      camRigAnimator.SetTrigger("Exit");
    }
    clampMaxX = originalClampMaxX;
    clampMinX = originalClampMinX;
    clampMaxY = originalClampMaxY;
    clampMinY = originalClampMinY;
  }

  public void ResetCameraPosition()
  {
    // Replaces any start position set through StartPosition with the game-type default and snaps
    // there without smoothing.
    startPosition = originalStartPosition;
    transform.position = startPosition;
  }

  public void ResetCameraPosition(Vector3 position)
  {
    transform.position = position;
  }

  /// <summary>
  /// With clamp and fix, each chosen axis is pinned to 0; with clamp and no fix, it gets its
  /// original range back; without clamp, it becomes unbounded. Axes passed as false keep their
  /// range, and none of this matters while clampCam is false.
  /// </summary>
  public void SetCameraMovementRestrictions(bool xAxis, bool yAxis, bool zAxis, bool clamp, bool fix)
  {
    if (clamp) {
      if (!fix) {
        if (xAxis) {
          clampMaxX = originalClampMaxX;
          clampMinX = originalClampMinX;
        }
        if (yAxis) {
          clampMaxY = originalClampMaxY;
          clampMinY = originalClampMinY;
        }
        if (zAxis) {
          clampMaxZ = originalClampMaxZ;
          clampMinZ = originalClampMinZ;
        }
      } else {
        if (xAxis) {
          clampMaxX = 0;
          clampMinX = 0;
        }
        if (yAxis) {
          clampMaxY = 0;
          clampMinY = 0;
        }
        if (zAxis) {
          clampMaxZ = 0;
          clampMinZ = 0;
        }
      }
    } else {
      if (xAxis) {
        clampMaxX = Mathf.Infinity;
        clampMinX = Mathf.NegativeInfinity;
      }
      if (yAxis) {
        clampMaxY = Mathf.Infinity;
        clampMinY = Mathf.NegativeInfinity;
      }
      if (zAxis) {
        clampMaxZ = Mathf.Infinity;
        clampMinZ = Mathf.NegativeInfinity;
      }
    }
  }
}
