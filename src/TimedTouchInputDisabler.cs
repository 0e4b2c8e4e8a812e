using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

//Important! Make sure the script execution order is set this way: Canvas group blocker -> Anything that puts and takes away prompts -> Standalone input module custom
//You can do this in the Project Settings -> Script Execution Order
public class TimedTouchInputDisabler : MonoBehaviour
{
    
    private CanvasGroup canvasGroup;
    private PointerEventData touch;

    private void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Only the first touch is tracked. When a tap that pressed a button ends, raycasts are paused
    /// for 0.2 s so that repeated taps are ignored.
    /// </summary>
    private void Update()
    {
        if(Input.touchCount > 0) //If the user has at least one finger on the screen
        {
            if (Input.GetTouch(0).phase.Equals(TouchPhase.Began)) //And that finger has just pressed the screen
            {
                // The pointer data is captured when the touch begins, because its lastPress is
                // read when the touch ends. The EventSystem object must carry
                // StandaloneInputModuleCustom.
                touch = EventSystem.current.gameObject.GetComponent<StandaloneInputModuleCustom>().GetLastPointerEventDataPublic(Input.GetTouch(0).fingerId); //We save the pointer data containing the current touch

            }
            else if(touch != null) //If we've already saved the pointer data and it's not just been initialized
            {
                if (Input.GetTouch(0).phase.Equals(TouchPhase.Ended)) //If the finger has stopped touching the screen
                {
                    if (touch.lastPress != null && touch.lastPress.GetComponent<Button>()) //And the touch's last pressed element was a button
                        TemporarilyBlockRaycasts(); //Temporarily block raycasts for 0.2 seconds

                    // Cleared so that one ended touch triggers at most one block.
                    touch = null;
                }
            }
        }
    }
    

    #region TemporarilyBlockRaycasts
    private void TemporarilyBlockRaycasts()
    {
        StartCoroutine(TemporarilyBlockRaycastsCR());
    }

    private IEnumerator TemporarilyBlockRaycastsCR()
    {
        canvasGroup.blocksRaycasts = false;

        // Realtime wait, so the block still ends while timeScale is 0.
        yield return new WaitForSecondsRealtime(0.2f);

        canvasGroup.blocksRaycasts = true;
    }
    #endregion
}
