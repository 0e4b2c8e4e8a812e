/*
 * Forwards presses on a button inside a scroll view to the parent ScrollFPSHandler and delays each
 * release by 0.1 s. While a delayed release is pending, further releases are dropped.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollViewButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	private ScrollFPSHandler scrollFPSHandler;
	private WaitForSeconds secondsDot1 = new WaitForSeconds(.1f);
	private bool waiting;

	private void Start()
	{
		scrollFPSHandler = GetComponentInParent<ScrollFPSHandler>();
	}

	public void OnPointerDown(PointerEventData data)
	{
		scrollFPSHandler.OnPointerDown(data);
	}

	public void OnPointerUp(PointerEventData data)
	{
		if (!waiting)
		{
			StartCoroutine(DelayedPointerUpCR(data));
		}
	}

	private IEnumerator DelayedPointerUpCR(PointerEventData data)
	{
		waiting = true;
		yield return secondsDot1;
		scrollFPSHandler.OnPointerUp(data);
		waiting = false;
	}
}
