/*
 * Uses a captured frame as a static background. Show asks CaptureImage for a frame and waits until
 * it is ready. It then displays the frame and narrows the capture camera's culling mask. In the
 * menu it also fades, hides the main canvas and pauses the particles. Hide restores the saved mask
 * and the menu state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundImage : MonoBehaviour
{
    [SerializeField]
    bool inGame;
    [SerializeField]
    Camera captureCamera;
    [SerializeField]
    Animator fadeToBlack;
    [Header("Only used in menu")]
    [SerializeField]
    CanvasGroup mainCanvas;
    [SerializeField]
    ParticleSystem backgroundPFX;

    Image image;
    CanvasGroup canvasGroup;

    CaptureImage cachingImage;

    /// <summary>
    /// The camera's original mask is saved at Start so Hide can restore it.
    /// </summary>
    int cullingMask;

    bool hide;
    bool show;

    void Start()
    {
        image = GetComponent<Image>();
        canvasGroup = GetComponent<CanvasGroup>();
        cachingImage = captureCamera.gameObject.GetComponent<CaptureImage>();
        cullingMask = captureCamera.cullingMask;

        if (inGame)
        {
            LevelManager.INSTANCE.BackgroundImage = this;
        }
    }

    public void Show()
    {
        hide = false;
        cachingImage.CaptureFrame();
        StartCoroutine(ShowCR());        
    }

    IEnumerator ShowCR()
    {
        while (!cachingImage.ImgReady)
        {
            yield return null;
        }

        // A Hide call made while the capture was pending sets hide, so the frame is never applied.
        if (!hide)
        {
            show = true;

            image.sprite = cachingImage.ScreenShot;
            canvasGroup.alpha = 1f;
            if (inGame)
            {
                // In game the camera keeps drawing only this fixed mask; in the menu a mask of 0
                // makes it draw nothing.
                captureCamera.cullingMask = 16384;
            }
            else
            {
                fadeToBlack.SetTrigger("InstantFadeOut");
                captureCamera.cullingMask = 0;
                mainCanvas.alpha = 0f;
                backgroundPFX.Pause(true);
            }
        }      
    }

    public void Hide()
    {
        hide = true;

        // Changes are undone only if ShowCR actually applied them.
        if (show)
        {
            if (!inGame)
            {
                mainCanvas.alpha = 1f;
                backgroundPFX.Play(true);
                fadeToBlack.SetTrigger("InstantFadeInHalf");
            }

            captureCamera.cullingMask = cullingMask;
            canvasGroup.alpha = 0f;

            show = false;
        }
    }
}
