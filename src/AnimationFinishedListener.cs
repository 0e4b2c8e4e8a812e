/*
 * Sets AnimationFinished on a scene CaptureImage when FadeInFinished is called. The image is
 * looked up at Start only if deactivate is false.
 */
using UnityEngine;

public class AnimationFinishedListener : MonoBehaviour
{
    [SerializeField]
    bool deactivate;
    
    CaptureImage captureImg;

    void Start()
    {
        if (!deactivate)
        {
            captureImg = FindObjectOfType<CaptureImage>();
        }                
    }

    public void FadeInFinished()
    {
        if (captureImg)
        {
            captureImg.AnimationFinished = true;
        }
    }
}
