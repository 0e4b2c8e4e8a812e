/*
 * Reports to FPSManager whether the parent ScrollRect is being scrolled. A press starts a
 * coroutine that reports scrolling at once and waits for vertical velocity. It reports the end
 * only after velocity truncates to zero, 0.2 s pass and the pointer is up. A release with no
 * movement counts as a click and reports the end straight away.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollFPSHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	private ScrollRect scrollRect;
	private Coroutine waitForStandstillCR;
	private bool scrolling, moved, pointerDown;

	private void Start()
	{
		scrollRect = GetComponent<ScrollRect>();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		pointerDown = true;

		if (!scrolling)
		{
			if (waitForStandstillCR != null)
			{
				StopCoroutine(waitForStandstillCR);
			}

			waitForStandstillCR = StartCoroutine(WaitForStandstillCR());
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		pointerDown = false;

		// handles a click
		if (!moved)
		{
			if (waitForStandstillCR != null)
			{
				StopCoroutine(waitForStandstillCR);
			}

			FPSManager.INSTANCE.Scrolling(false);
		}
	}

	private IEnumerator WaitForStandstillCR()
	{
		FPSManager.INSTANCE.Scrolling(true);
		moved = false;

		while (scrollRect.velocity.y == 0)
		{
			yield return null;
		}

		moved = true;
		scrolling = true;

		do
		{
			// The int cast treats any speed under 1 unit per second as still, so a slow tail of
			// inertia does not hold the loop open.
			while ((int)scrollRect.velocity.y != 0)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);

			while (pointerDown)
			{
				yield return null;
			}
		}
		while ((int)scrollRect.velocity.y != 0);

		scrolling = false;
		FPSManager.INSTANCE.Scrolling(false);
	}
}
