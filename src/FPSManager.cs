/*
 * Sets Application.targetFrameRate as the app moves between idle menus, UI animations, scrolling,
 * effects and gameplay, and persists across scene loads as a singleton. Callers report each start
 * and end. tempAnimFPS, tempScrollFPS and tempEffectsFPS count what is running, so a rate is
 * restored only when the last of a kind ends, and SceneChange clears them all. While controlFPS is
 * on, Update measures the real rate once a second and lifts or restores the gameplay cap.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPSManager : MonoBehaviour
{
    public static FPSManager INSTANCE = default;
    private List<int> runningAnimators = new List<int>();
    int tempAnimFPS = 0, tempScrollFPS = 0, tempEffectsFPS = 0;
    bool inGameMenuActive = false, controlFPS = false;
    /// <summary>
    /// Target rates: 15 for idle menus, 60 during UI animations, 50 in game, 40 while scrolling, 35
    /// during effects.
    /// </summary>
    int menuBaseFPS = 15, menuAnimateFPS = 60, inGameFPS = 50, scrollFPS = 40, effectsFPS = 35;

    int frameCounter = 0, fps = 0;
    float time = 0.0f;
    private Coroutine maintainFPSCR = default;
    private void Awake()
    {
        if (INSTANCE == null)
        {
            INSTANCE = this;
            DontDestroyOnLoad(gameObject);
        }
        else if(INSTANCE != this)
            Destroy(this);
    }
    private void Start()
    {
        Application.targetFrameRate = menuBaseFPS;
    }
    private void Update()
    {
        if (controlFPS)
        {
            ++frameCounter;
            time += Time.unscaledDeltaTime;
            // Example: 40 frames in 1.02 s gives 39, below 45, so the cap is lifted with -1, the
            // platform default; above 52 the cap of 50 returns, and 45 to 52 leaves it unchanged.
            if (time > 1.0f)
            {
                fps = (int)(frameCounter / time);
                if (fps < inGameFPS - 5)
                {
                    Application.targetFrameRate = -1;
                }
                else if (fps > inGameFPS + 2)
                {
                    Application.targetFrameRate = inGameFPS;
                }
                time = 0.0f;
                frameCounter = 0;
            }
        }
    }

    /// <summary>
    /// Animator ids are kept in a list so repeated starts of one id count once; any start also
    /// zeroes the scroll count.
    /// </summary>
    public void UiAnimation(bool start, int animatorId, bool inGame)
    {
        if (start)
        {
            Application.targetFrameRate = menuAnimateFPS;
            tempScrollFPS = 0;
            if (!runningAnimators.Contains(animatorId))
            {
                runningAnimators.Add(animatorId);
                ++tempAnimFPS;
            }
        }
        else
        {
            // Runs only when the ending animation is the last one counted. In game, each such end
            // flips inGameMenuActive: when it was set, the gameplay rate and measurement resume
            // and the effects count is zeroed; otherwise measurement stops and the menu rate
            // applies unless effects are running.
            if (tempAnimFPS == 1)
            {
                if (!inGame)
                {
                    Application.targetFrameRate = menuBaseFPS;
                }
                else
                {
                    if (inGameMenuActive)
                    {
                        Application.targetFrameRate = inGameFPS;
                        controlFPS = true;
                        tempEffectsFPS = 0;
                    }
                    else
                    {
                        controlFPS = false;
                        if(tempEffectsFPS < 1)
                            Application.targetFrameRate = menuBaseFPS;
                    }
                    inGameMenuActive = !inGameMenuActive;
                }
            }
            if (runningAnimators.Contains(animatorId))
            {
                runningAnimators.Remove(animatorId);
                --tempAnimFPS;
            }
        }
    }
    public void Scrolling(bool start)
    {
        if (start)
        {
            Application.targetFrameRate = scrollFPS;
            ++tempScrollFPS;
        }
        else
        {
            // Only the last scroll to end restores the menu rate.
            if (tempScrollFPS == 1)
            {
                Application.targetFrameRate = menuBaseFPS;
            }
            --tempScrollFPS;
            // Clamped so a scroll ending after an animation reset the counter cannot leave it
            // negative.
            if (tempScrollFPS < 0)
                tempScrollFPS = 0;
        }
    }

    /// <summary>
    /// Clears all counters, the animator list and the in-game menu flag, then picks either the menu
    /// rate or the gameplay rate with measurement.
    /// </summary>
    public void SceneChange(bool toMenu)
    {
        tempAnimFPS = 0;
        tempScrollFPS = 0;
        tempEffectsFPS = 0;
        inGameMenuActive = false;
        if (toMenu)
        {
            Application.targetFrameRate = menuBaseFPS;
            controlFPS = false;
        }
        else
        {
            Application.targetFrameRate = inGameFPS;
            controlFPS = true;
        }
        runningAnimators.Clear();
    }

    /// <summary>
    /// Same counting as Scrolling: the last end sets menuBaseFPS whatever the scene, and the count
    /// is clamped at 0.
    /// </summary>
    public void Effects(bool start)
    {
        if (start)
        {
            Application.targetFrameRate = effectsFPS;
            ++tempEffectsFPS;
        }
        else
        {
            if (tempEffectsFPS == 1)
            {
                Application.targetFrameRate = menuBaseFPS;
            }
            --tempEffectsFPS;
            if (tempEffectsFPS < 0)
                tempEffectsFPS = 0;
        }
    }
}
