/*
 * Builds two store page addresses for this app by putting its identifier into the templates.
 * Download opens the store-app link and falls back to the browser link when opening throws. The
 * exception is then rethrown.
 */
using UnityEngine;

public class NonGenuineScript : MonoBehaviour {

    const string AndroidBrowserURI = "http://play.google.com/store/apps/details?id={0}";
    const string AndroidMarketURI = "market://details?id={0}";

    string marketUrl;
    string browserUrl;

    void Start ()
    {
        browserUrl = AndroidBrowserURI.Replace("{0}", Application.identifier);
        marketUrl = AndroidMarketURI.Replace("{0}", Application.identifier);
    }

    public void Download ()
    {

        if(!string.IsNullOrEmpty(marketUrl) && !string.IsNullOrEmpty(browserUrl))
        {
            try
            {
                Application.OpenURL(marketUrl);
            }catch(System.Exception)
            {
                Application.OpenURL(browserUrl);
                throw;
            }
        }
    }
}
