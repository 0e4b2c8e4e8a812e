/*
 * Grabs the screen into a Sprite once an outside caller signals that an animation has finished.
 * CaptureFrame clears ImgReady and starts CaptureFrameCR. Callers set AnimationFinished to release
 * the wait and poll ImgReady before reading ScreenShot.
 */
using UnityEngine;
using System.Collections;

public class CaptureImage : MonoBehaviour {

  [SerializeField]
  private bool inGame;

  private Camera myCamera;

  private int screenWidth;
  private int screenHeight;

  private Texture2D texture;

  public Sprite ScreenShot { get; private set; }
  public bool ImgReady { get; private set; }
  public bool AnimationFinished { get; set; }

	void Start () {
    myCamera = GetComponent<Camera>();
    // Screen size is read once here, so later resolution changes are not picked up.
    screenWidth = Screen.width;
    screenHeight = Screen.height;
  }

  public void CaptureFrame()
  {
    ImgReady = false;
    StartCoroutine(CaptureFrameCR());
  }

  public IEnumerator CaptureFrameCR()
  {
    if(inGame) {
      texture = new Texture2D(screenWidth, screenHeight, TextureFormat.RGBA32, false);
      RenderTexture renderTexture = new RenderTexture(screenWidth, screenHeight, 32);
      // Rendering happens now, so in-game captures show the scene as it was when the capture
      // began, not when the signal arrives.
      myCamera.targetTexture = renderTexture;
      myCamera.Render();
      myCamera.targetTexture = null;

      while (!AnimationFinished) {
        yield return null;
      }
      // Resetting the flag consumes the signal, so every capture needs its own.
      AnimationFinished = false;

      RenderTexture.active = renderTexture;

      //Transfer our target RT to our texture
      texture.ReadPixels(new Rect(0, 0, screenWidth, screenHeight), 0, 0);
      texture.Apply();

      RenderTexture.active = null;
      Destroy(renderTexture);
    } else {
      while (!AnimationFinished) {
        yield return null;
      }
      AnimationFinished = false;

      // ReadPixels from the screen has to wait until the frame has finished rendering.
      yield return new WaitForEndOfFrame();

      texture = new Texture2D(screenWidth, screenHeight, TextureFormat.RGB24, false);

      texture.ReadPixels(new Rect(0, 0, screenWidth, screenHeight), 0, 0);
      texture.Apply();
    }

    ScreenShot = Sprite.Create(texture, new Rect(0, 0, screenWidth, screenHeight), new Vector2(0, 0));
    ImgReady = true;
  }
}
