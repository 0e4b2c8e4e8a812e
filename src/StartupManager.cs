/*
 * Runs startup in order: the splash screen, a language picker on first run, the genuineness check,
 * an imprint popup on first run, and finally scene 1. Coroutines chain the steps, and the imprint
 * and scene load both wait for LocalizationManager to report ready.
 */
using System.Collections;

using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartupManager : MonoBehaviour
{
	[SerializeField] private Animator splashScreenAnim = null;

	[SerializeField] private Button splashScreenBtn = null;

	[SerializeField] private GameObject languageSelection = null;

	[SerializeField] private Animator nonGenuinePopupAnimator = null;

	[SerializeField] private TextMeshProUGUI nonGenuineText = null;

	[SerializeField] private TextMeshProUGUI nonGenuineButton = null;

	[SerializeField] private Animator imprintPopupAnimator = null;

	[SerializeField] private TextMeshProUGUI imprintTitle = null;

	[SerializeField] private TextMeshProUGUI imprintText = null;

	[SerializeField] private TextMeshProUGUI acceptText = null;

	[SerializeField] private TextMeshProUGUI declineText = null;

	/// <summary>
	/// Set only in Start, it chooses between the first-run path (language picker, imprint) and a
	/// direct scene load.
	/// </summary>
	private bool firstStartup = false;

	private Coroutine splashScreenCR;

	private void Start()
	{
		// Applies to the whole app: the frame rate is capped at 35 and only a single touch is
		// accepted.
		Application.targetFrameRate = 35;
		Input.multiTouchEnabled = false;

		// A missing or empty pref marks first run. Otherwise the saved language (default index 0)
		// loads now, while on first run it loads only in SelectLanguage.
		if (PlayerPrefs.GetString("firstStartup", string.Empty).Equals(string.Empty))
		{
			firstStartup = true;
		}
		else
		{
			LocalizationManager.instance.LoadLocalizedText(PlayerPrefs.GetInt("selectedLanguage", 0));
		}

		SplashScreen();
	}

	private void SplashScreen()
	{
		splashScreenCR = StartCoroutine(SplashScreenCR());
	}

	private IEnumerator SplashScreenCR()
	{
		splashScreenAnim.SetTrigger("Show");

		// Both paths wait 2.2 s in total, but only returning users get the skip button enabled
		// here.
		if (!firstStartup)
		{
			yield return new WaitForSeconds(0.2f);
			splashScreenBtn.interactable = true;
			yield return new WaitForSeconds(2f);
		}
		else
		{
			yield return new WaitForSeconds(2.2f);
		}

		SplashScreenOver();
	}

	public void SkipSplashScreen()
	{
		StartCoroutine(SkipSplashScreenCR());
	}

	public IEnumerator SkipSplashScreenCR()
	{
		splashScreenBtn.interactable = false;

		// Stopping the splash coroutine keeps SplashScreenOver from running a second time.
		StopCoroutine(splashScreenCR);

		splashScreenAnim.SetTrigger("FadeOut");
		yield return new WaitForSeconds(0.5f);

		SplashScreenOver();
	}

	private void SplashScreenOver()
	{
		if (firstStartup)
		{
			LanguageSelection();
		}
		else
		{
			splashScreenBtn.interactable = false;

			CheckApp();
		}
	}

	private void LanguageSelection()
	{
		languageSelection.GetComponent<Animator>().SetTrigger("FadeIn");
		languageSelection.GetComponent<CanvasGroup>().blocksRaycasts = true;
	}

	public void SelectLanguage(int languageIndex)
	{
		LocalizationManager.instance.LoadLocalizedText(languageIndex);

		languageSelection.GetComponent<Animator>().SetTrigger("FadeOut");

		CheckApp();
	}

	/// <summary>
	/// A non-genuine build only shows the download popup and goes no further. Otherwise, and also
	/// when the check is unavailable, returning users load the scene and first-run users see the
	/// imprint.
	/// </summary>
	private void CheckApp()
	{
		if (Application.genuineCheckAvailable)
		{
			if (!Application.genuine)
			{
				nonGenuineText.text = LocalizationManager.instance.GetLocalizedValue("nonGenuineText");
				nonGenuineButton.text = LocalizationManager.instance.GetLocalizedValue("download");

				nonGenuinePopupAnimator.SetTrigger("FadeIn");
			}
			else if (!firstStartup)
			{
				StartCoroutine(LoadScene());
			}
			else if (firstStartup)
			{
				Imprint();
			}
		}
		else
		{
			if (!firstStartup)
			{
				StartCoroutine(LoadScene());
			}
			else if (firstStartup)
			{
				Imprint();
			}
		}
	}

	private void Imprint()
	{
		StartCoroutine(ImprintCR());
	}

	private IEnumerator ImprintCR()
	{
		RectTransform imprintPopup = GameObject.Find("Imprint Popup").GetComponent<RectTransform>();

		while (!LocalizationManager.instance.IsReady)
		{
			yield return null;
		}

		imprintTitle.text = LocalizationManager.instance.GetLocalizedValue("imprintTitle");
		acceptText.text = LocalizationManager.instance.GetLocalizedValue("accept");
		declineText.text = LocalizationManager.instance.GetLocalizedValue("decline");
		imprintText.text = string.Empty;

		imprintPopupAnimator.SetTrigger("FadeIn");

		// Waits until the popup animation has stretched the top anchor to 1, then fills in the
		// long text and enables scrolling.
		while (imprintPopup.anchorMax.y < 1f)
		{
			yield return null;
		}

		// Each <colorTag> placeholder in the localized text becomes a TextMeshPro color tag.
		imprintText.text = LocalizationManager.instance.GetLocalizedValue("imprintText").Replace("<colorTag>", "<color=#ffed00>");
		imprintPopup.GetComponentInChildren<ScrollRect>().enabled = true;
	}

	public void AcceptImprint(bool accept)
	{
		StartCoroutine(AcceptImprintCR(accept));
	}

	private IEnumerator AcceptImprintCR(bool accept)
	{
		imprintPopupAnimator.SetTrigger("FadeOut");
		yield return new WaitForSeconds(0.25f);

		if (accept)
		{
			StartCoroutine(LoadScene());
		}
		else
		{
			Application.Quit();
		}
	}

	private IEnumerator LoadScene()
	{
		while (!LocalizationManager.instance.IsReady)
		{
			yield return null;
		}

		// Clearing the flag makes any later wait on IsReady last until something sets it again.
		LocalizationManager.instance.IsReady = false;

		SceneManager.LoadScene(1);
	}
}
