/*
 * Runs a cooldown for a checkpoint button, which is turned off in some game types. After each
 * click a coroutine fills a slider from 0 to 100 in small steps and re-enables the button only
 * once it is full. ReadyButton sets the step size, choosing the shorter or the longer refresh time
 * from whether ads are initialized and, after a click, from what LevelManager returns. Activate
 * dims or restores the button separately from the fill, and the end of the fill follows that
 * state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CheckpointButton : MonoBehaviour
{
    [Space]
    [SerializeField] private GameObject mask;
    [SerializeField] private Slider slider;
    [SerializeField] private Image buttonImage;
    [SerializeField] private Image fillImage;
    [SerializeField] private bool useFillTime = true;
    public float secondsToRefresh = 60f;
    public float secondsToRefreshNoAds = 120f;
    private float updateTime = 0.1f;
    private Button checkpointButton;
    private WaitForSeconds waitTime;
    /// <summary>
    /// The value -1 means no fill rate has been chosen yet; Start checks for it so that a rate
    /// already set through the AdsInitialized setter is kept.
    /// </summary>
    private float updateAmount = -1f;
    private bool adsInitialized;
    private bool adReady;
    private bool buttonActive = true;
    private float imageNormalA;
    private float fillNormalA;
    private float imageNormalADeactivated = 0.6f;
    private float imageDisabledADeactivated = 0.45f;
    private float fillNormalADeactivated = 0.13f;
    private Color color;

    public bool AdsInitialized
    {
        set
        {
            adsInitialized = value;
            ReadyButton(true);
        }
    }

    private void Awake()
    {
        if (GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.DoubleSided) || GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.DoubleSidedPlus) || GameManager.INSTANCE.Gametype.Equals(GameManager.EnumGameType.Treadmill))
        {
            gameObject.SetActive(false);
            return;
        }
        checkpointButton = GetComponent<Button>();
        // The alpha values are captured a second later. Until then color keeps its default alpha
        // of 0, so Activate skips its colour changes.
        Invoke("SetValues", 1f);
    }

    private void SetValues()
    {
        checkpointButton = GetComponent<Button>();
        color = buttonImage.color;
        imageNormalA = checkpointButton.colors.normalColor.a * color.a;
        fillNormalA = fillImage.color.a;
    }

    private void Start()
    {
        LevelManager.INSTANCE.CheckpointButton = this;
        waitTime = new WaitForSeconds(updateTime);
        if (updateAmount == -1f)
        {
            ReadyButton(true);
        }
        if (useFillTime)
        {
            StartCoroutine(FillButton(true));
        }
        else
        {
            checkpointButton.interactable = true;
        }
    }

    public void Activate(bool activate)
    {
        if (activate && !buttonActive)
        {
            buttonActive = true;
            if (slider.value >= 100f)
            {
                checkpointButton.interactable = true;
            }
            if (color.a != 0f)
            {
                color.a = imageNormalA;
                buttonImage.color = color;
                color.a = fillNormalA;
                fillImage.color = color;
            }
			return;
        }
        if (activate || !buttonActive)
        {
            return;
        }
        buttonActive = false;
        if (color.a != 0f)
        {
            // A button that was not interactable because it was still filling is dimmed further
            // than one that was ready.
            color.a = ((!checkpointButton.interactable) ? imageDisabledADeactivated : imageNormalADeactivated);
            checkpointButton.interactable = false;
            buttonImage.color = color;
            color.a = fillNormalADeactivated;
            fillImage.color = color;
        }
    }

    private void ReadyButton(bool startUp)
    {
        // At startup only initialized ads are needed for the faster rate; after a click adReady
        // must also be true.
        if ((adsInitialized && (startUp || adReady)))
        {
            // This is the slider gain per tick of updateTime. With 60 seconds it is 100 / 60 * 0.1
            // ≈ 0.167, so about 600 ticks or 60 seconds to fill; with 120 seconds it is about
            // 0.083 per tick.
            updateAmount = 100f / secondsToRefresh * updateTime;
            return;
        }
        updateAmount = 100f / secondsToRefreshNoAds * updateTime;
    }

    private IEnumerator FillButton(bool reset)
    {
        // Clicks are blocked at once, and again when the mask shows after this pause.
        checkpointButton.interactable = false;
        yield return new WaitForSeconds(1.1f);
        mask.SetActive(true);
        checkpointButton.interactable = false;
        if (reset)
        {
            slider.value = 0f;
        }
        while (slider.value < 100f)
        {
            slider.value += updateAmount;
            yield return waitTime;
        }
        // A button deactivated during the fill stays non-interactable but gets the deactivated
        // alpha used for a ready button.
        if (buttonActive)
        {
            checkpointButton.interactable = true;
        }
        else
        {
            color.a = imageNormalADeactivated;
            buttonImage.color = color;
        }
        mask.SetActive(false);
    }

	public void ButtonClick()
	{
		// The level manager's return value decides whether the next cooldown uses the shorter
		// time.
		adReady = LevelManager.INSTANCE.CheckpointButtonClicked();
		ReadyButton(false);
		if (useFillTime)
		{
			StartCoroutine(FillButton(true));
		}
	}
}
