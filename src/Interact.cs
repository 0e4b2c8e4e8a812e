/*
 * Button handlers that play a click sound and open an outside page: this app's store rating page
 * or a fixed website. Start fills both store addresses from the app identifier, so RateApp needs
 * Start to have run first.
 */
using UnityEngine;

public class Interact : MonoBehaviour
{
    private const string AndroidBrowserRatingURI = "http://play.google.com/store/apps/details?id={0}";
    private const string AndroidMarketRatingURI = "market://details?id={0}";
    private const string DorveraURI = "https://dorvera.example";

    [SerializeField]
    private AudioSource buttonClick;

    private string marketUrl;
    private string browserUrl;

    private Animator fadeToBlackAnimator;

    void Start()
    {
        browserUrl = AndroidBrowserRatingURI.Replace("{0}", Application.identifier);
        marketUrl = AndroidMarketRatingURI.Replace("{0}", Application.identifier);
    }

    public void RateApp()
    {
        buttonClick.Play();

        // Both addresses stay null until Start runs; in that case only a warning is logged.
        if (string.IsNullOrEmpty(marketUrl) == false && string.IsNullOrEmpty(browserUrl) == false)
        {
            try
            {
                Application.OpenURL(marketUrl);
            }
            catch (System.Exception)
            {
                Debug.Log("catch");
                
                Application.OpenURL(browserUrl);
                // The rethrow skips the saved flag below, so a failed first open never marks the
                // app as rated.
                throw;
            }
        }
        else
        {
            Debug.LogWarning("Unable to open URL, invalid OS");
        }

        PlayerPrefs.SetString("appRated", "true");
    }

    public void VisitDorvera()
    {
        buttonClick.Play();
        Application.OpenURL(DorveraURI);
    }

}
