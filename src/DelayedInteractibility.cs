/*
 * Stops the object's CanvasGroup from blocking raycasts for 0.3 seconds after Start, so its UI
 * ignores clicks until then, and then turns blocking back on.
 */
using System.Collections;
using UnityEngine;

public class DelayedInteractibility : MonoBehaviour
{
    private CanvasGroup canvasGroup;

    private void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.blocksRaycasts = false;
        StartCoroutine(DelayedInteractibilityCR());
    }

    private IEnumerator DelayedInteractibilityCR()
    {
        yield return new WaitForSeconds(0.3f);
        canvasGroup.blocksRaycasts = true;
    }
}
