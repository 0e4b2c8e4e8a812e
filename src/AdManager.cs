/*
 * Starts Unity Ads when the device has network access and reports the result through
 * LevelManager.AdsInitialized. It also shows rewarded or plain video ads. ShowAd stores a caller
 * id that the result callback reads later. On a finished ad, id 0 sets a checkpoint and id 1
 * raises the score. Every finished ad also sets AdWatched and adds one step to a fixed achievement
 * until that achievement is complete. Id 2 reloads the scene whatever the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour
{
    int callerId;

    /// <summary>
    /// Stays true while WaitForInitialization polls, so repeated Initialize calls start only one
    /// coroutine.
    /// </summary>
    bool initializeCRRunning = false;

    [SerializeField]
    string gameID = "YOUR_UNITY_ADS_GAME_ID";
    [SerializeField]
    string rewardedVideoZone = "rewardedVideo";
    [SerializeField]
    string videoZone = "video";

    public bool IsReady
    {
        get { return Advertisement.IsReady(); }
    }

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (!Advertisement.isInitialized)
        {            
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (!initializeCRRunning)
                {
                    StartCoroutine(WaitForInitialization());
                }
            }
            else
            {
                // With no network, initialization is not attempted and ads are marked unavailable.
                LevelManager.INSTANCE.AdsInitialized = false;
            }
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                LevelManager.INSTANCE.AdsInitialized = false;
            }
            else
            {
                LevelManager.INSTANCE.AdsInitialized = true;
            }
        }
    }

    IEnumerator WaitForInitialization()
    {
        initializeCRRunning = true;
        Advertisement.Initialize(gameID, false);

        // Polls once per frame until the SDK reports it is initialized.
        while (!Advertisement.isInitialized)
        {
            yield return null;
        }

        LevelManager.INSTANCE.AdsInitialized = true;

        initializeCRRunning = false;
    }    

    public void ShowAd(bool rewardedVideo, int callerId)
    {
        string zone = rewardedVideo ? rewardedVideoZone : videoZone;

        // The callback gets no caller id of its own, so the id is kept in a field. A second ShowAd
        // call before the first ad ends overwrites it.
        this.callerId = callerId;

        ShowOptions options = new ShowOptions();
        options.resultCallback = AdCallbackhandler;

        // If the zone is not ready, nothing is shown and the callback never runs, so a caller with
        // id 2 gets no scene reload.
        if (Advertisement.IsReady(zone))
        {
            Advertisement.Show(zone, options);
        }

    }

    void AdCallbackhandler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                if (callerId == 0)
                {
                    LevelManager.INSTANCE.SetCheckpoint();
                } else if (callerId == 1)
                {
                    LevelManager.INSTANCE.IncreaseScore();
                }

                LevelManager.INSTANCE.AdWatched = true;

                // The achievement grows by one per finished ad only while it is below its
                // completion value.
                if (GameManager.INSTANCE.AchievementProgress("CgkIr9K-0tYNEAIQLA") < GameManager.INSTANCE.AchievementCompletionValue("CgkIr9K-0tYNEAIQLA"))
                {
                    GameManager.INSTANCE.IncrementAchievement("CgkIr9K-0tYNEAIQLA", 1, true);
                }

                break;
            case ShowResult.Skipped:
                Debug.Log("Ad skipped. Son, I am dissapointed in you");
                break;
            case ShowResult.Failed:
                Debug.Log("I swear this has never happened to me before");
                break;
        }

        // This runs after the switch for finished, skipped and failed results alike.
        if (callerId == 2)
        {
            GameManager.INSTANCE.LoadScene(true, true);
        }
    }

    /// <summary>
    /// Freezes game time while an ad shows, then restores the saved time scale. The first yield
    /// gives isShowing a frame to become true before the loop checks it.
    /// </summary>
    IEnumerator WaitForAd()
    {
        float currentTimeScale = Time.timeScale;
        Time.timeScale = 0f;

        yield return null;

        while (Advertisement.isShowing)
        {
            yield return null;
        }

        Time.timeScale = currentTimeScale;
    }

}
