/*
 * Registers itself with GameManager at Start so a scene load can hand it its AsyncOperation.
 * StartLoadingBar resets and shows the slider, then a coroutine copies the load progress into it
 * every frame until the operation is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingBar : MonoBehaviour {

    [SerializeField]
    private GameObject sliderObject;

    [SerializeField]
    private Slider loadingSlider;


	private void Start ()
    {
        GameManager.INSTANCE.LoadingBar = this;
	}

    public void StartLoadingBar(AsyncOperation operation)
    {
        loadingSlider.value = 0;
        sliderObject.SetActive(true);
        
        StartCoroutine(ProgressLoadingBar(operation));
    }

    IEnumerator ProgressLoadingBar(AsyncOperation operation)
    {
        while (!operation.isDone)
        {
            // Unity load progress halts at 0.9 until activation, so dividing rescales it to a full
            // bar: 0.45 shows as 0.5, and 0.9 or more shows as 1.
            float progress = Mathf.Clamp01(operation.progress / 0.9f);
            loadingSlider.value = progress;
            yield return null;
        }
    }
}
