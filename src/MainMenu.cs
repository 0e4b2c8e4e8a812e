/*
 * Drives the main menu's unlock state. Difficulties unlock per gametype once that gametype's total
 * score reaches a threshold, and bonus gametypes unlock through star values from Helper.
 * UpdateMainMenu pulls counts, scores and the previous unlock grid from GameManager. MarkButtons
 * computes the new grids and writes them back, then any newly unlocked difficulty gets markers.
 * Button handlers later apply the grids to widgets: PlayButtonPressed updates the bonus buttons
 * and UnlockDifficulties updates the difficulty row of the chosen gametype, with locked buttons
 * showing progress sliders.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainMenu : MonoBehaviour
{

    [SerializeField]
    LocalizedText difficultyTitle;

    [SerializeField]
    private Button difficultyEasyButton, difficultyMediumButton, difficultyHardButton, difficultyInsaneButton;

    [SerializeField]
    private Slider difficultyEasySlider, difficultyMediumSlider, difficultyHardSlider, difficultyInsaneSlider, goldStarsSlider;

    [SerializeField]
    private RectTransform difficultyButtonRectTrans;

    [SerializeField]
    private TextMeshProUGUI difficultyEasyText, difficultyMediumText, difficultyHardText, difficultyInsaneText, difficultyMediumScoreText, difficultyHardScoreText, difficultyInsaneScoreText;

    [SerializeField]
    private Button treadmillButton, pathfinderBonusButton, doublesidedBonusButton, towerBonusButton, pursuitBonusButton;

    [SerializeField]
    private Slider treadmillSlider, pathfinderBonusSlider, doublesidedBonusSlider, towerBonusSlider, pursuitBonusSlider;

    [SerializeField]
    private UnlockMarkers unlockMarkers;


    /// <summary>
    /// Indexed [gametype, difficulty]; the first half of the gametypes are originals and the second
    /// half are bonus gametypes.
    /// </summary>
    private bool[,] difficultyBtnsUnlockedArray;
    /// <summary>
    /// The grid stored in GameManager by the last update, used to spot difficulties that have just
    /// unlocked.
    /// </summary>
    private bool[,] difficultyBtnsUnlockedArrayPrevious;
    /// <summary>
    /// One entry per original gametype; entry k gates gametype k + gametypeCount/2.
    /// </summary>
    private bool[] bonusGametypeBtnsUnlockedArray;
    /// <summary>
    /// Held in GameManager; this class only ever sets cells to true, so a new-unlock flag stays set
    /// across updates.
    /// </summary>
    private bool[,] newDifficultyUnlock;
    private int[] totalScoreArray;
    /// <summary>
    /// Set by UnlockDifficulties and read by DifficultyButtonController, so it must be set before
    /// the buttons are updated.
    /// </summary>
    private int indexSelectedGameType;
    private int gametypeCount;
    private int difficultyCount;
    /// <summary>
    /// Score a gametype's total must reach for each difficulty, one row per gametype and one column
    /// per difficulty; easy needs 0, so it is always reached.
    /// </summary>
    private int[,] unlockScoreNeededArray = new int[,] {{0, 9200, 21600, 39000},
                                                        {0, 14700, 38400, 67500},
                                                        {0, 26500, 67500, 97200},
                                                        {0, 11400, 28300, 48600},
                                                        {0, 12300, 28000, 45000},
                                                        {0, 14000, 32000, 54000},
                                                        {0, 7000, 15200, 22500},
                                                        {0, 14700, 32000, 67500}};


    void Awake ()
    {
        // Restores the device's normal screen sleep behaviour.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    void Start ()
    {
        UpdateMainMenu();
    }

    public void UpdateMainMenu()
    {
        gametypeCount = GameManager.INSTANCE.GametypeCount;
        difficultyCount = GameManager.INSTANCE.DifficultyCount;
        totalScoreArray = GameManager.INSTANCE.TotalScoreArray;
        difficultyBtnsUnlockedArrayPrevious = GameManager.INSTANCE.DifficultyButtonsUnlocked;
        newDifficultyUnlock = GameManager.INSTANCE.NewDifficultyUnlock;
        difficultyBtnsUnlockedArray = new bool[gametypeCount, difficultyCount];
        // Integer division: for example, 8 gametypes give 4 bonus entries.
        bonusGametypeBtnsUnlockedArray = new bool[gametypeCount/2];
        
        MarkButtons();

        if(newDifficultyUnlock != null)
        {
            MarkNewUnlocks();
        }
    }

    private void MarkButtons()
    {
        bool gameUnlocked = GameManager.INSTANCE.GameUnlocked;
    
        TreadmillButtonController();

        for (int i = 0; i < gametypeCount/2; i++)
        {
            if(gameUnlocked)
            {
                bonusGametypeBtnsUnlockedArray[i] = true;
                continue;
            }

            // Without the global unlock, bonus k opens once gametype k's star value reaches its
            // star requirement.
            if (Helper.GetUnlockStarsValue(i) >= Helper.GetUnlockStarsNeeded(i))
            {
                bonusGametypeBtnsUnlockedArray[i] = true;
            }
        }

        for (int i = 0; i < gametypeCount; i++)
        {
            for (int j = 0; j < difficultyCount; j++)
            {
                if (gameUnlocked)
                {
                    difficultyBtnsUnlockedArray[i, j] = true;
                    continue;
                }

                // Example: gametype 0 with a total of 10000 passes 0 and 9200, unlocking easy and
                // medium, but not hard at 21600.
                if(totalScoreArray[i] >= unlockScoreNeededArray[i, j])
                {
                    // A bonus gametype's difficulties stay locked, whatever the score, until its
                    // bonus entry is unlocked.
                    if(i >= gametypeCount/2 && !bonusGametypeBtnsUnlockedArray[i - gametypeCount/2])
                    {
                        continue;
                    }

                    difficultyBtnsUnlockedArray[i, j] = true;
                    // Only a change from locked to unlocked since the last stored grid counts as
                    // new.
                    if(!difficultyBtnsUnlockedArrayPrevious[i, j])
                    {
                        if(i < gametypeCount/2 && j == 0)     // the easy difficulty of original games does not need a marker
                        {
                            continue;
                        }
                        
                        newDifficultyUnlock[i, j] = true;
                    }
                }
            }
        }
        // Writing the grid back makes it the previous grid for the next update, so a difficulty is
        // detected as new only on the update where it unlocks.
        GameManager.INSTANCE.DifficultyButtonsUnlocked = difficultyBtnsUnlockedArray;
        GameManager.INSTANCE.NewDifficultyUnlock = newDifficultyUnlock;
    }

    private void MarkNewUnlocks()
    {
        for (int g = 0; g < newDifficultyUnlock.GetLength(0); g++)
        {
            for (int d = 0; d < newDifficultyUnlock.GetLength(1); d++)
            {
                // Every flagged cell marks the play button and gametype g, so a gametype with
                // several new difficulties is marked once per difficulty.
                if(newDifficultyUnlock[g, d])
                {
                    unlockMarkers.MarkPlayButton();
                    unlockMarkers.MarkGametypes(g);
                }
            }
        }
    }

    public void PlayButtonPressed()
    {
        UnlockBonusGametypes();
    }

    public void UnlockBonusGametypes()
    {
        for (int i = 0; i < bonusGametypeBtnsUnlockedArray.Length; i++)
        {
            BonusGametypeButtonsController(i);
        }
    }

    public void SetTitle(string key)
    {
        difficultyTitle.Key = key;
    }

    public void UnlockDifficulties(int gametypeIndex)
    {
        indexSelectedGameType = gametypeIndex;

        for (int i = 0; i < difficultyCount; i++)
        {
            if(difficultyBtnsUnlockedArray[gametypeIndex, i])
            {
                DifficultyButtonController(true, i);
            }
            else
            {
                DifficultyButtonController(false, i);
            }
        }

        ProgressGoldStarSlider(gametypeIndex);
    }

    public void TreadmillButtonController()
    {
        // Treadmill opens when the achievement progress reaches 100 or the whole game is unlocked.
        if(GameManager.INSTANCE.AchievementProgress("ACHIEVEMENT_ID_PLACEHOLDER") >= 100 || GameManager.INSTANCE.GameUnlocked)
        {
            if(GameManager.INSTANCE.TreadmillHighscore == 0)    // mark only when the rule was never played
            {
                unlockMarkers.MarkPlayButton();
                unlockMarkers.MarkTreadmillButton();
            }
            treadmillButton.interactable = true;
            treadmillButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
            treadmillSlider.gameObject.SetActive(false);
        }
        else
        {
            // The achievement count is computed lazily, only while it reads 0.
            if(GameManager.INSTANCE.UnlockedAchievements == 0)
            {
                GameManager.INSTANCE.CountUnlockedAchievements();
            }

            // While locked, the slider shows the number of unlocked achievements.
            treadmillSlider.value = GameManager.INSTANCE.UnlockedAchievements;
        }
    }

    private void DifficultyButtonController(bool activate, int difficultyIndex)
    {
        Button button;
        Slider slider;
        TextMeshProUGUI buttonText, scoreText;
        // Index 3 and anything larger fall through to the insane widgets.
        switch (difficultyIndex)
        {
            case 0:
                button = difficultyEasyButton;
                slider = difficultyEasySlider;
                buttonText = difficultyEasyText;
                scoreText = difficultyMediumScoreText;
                break;
            case 1:
                button = difficultyMediumButton;
                slider = difficultyMediumSlider;
                buttonText = difficultyMediumText;
                scoreText = difficultyMediumScoreText;
                break;
            case 2:
                button = difficultyHardButton;
                slider = difficultyHardSlider;
                buttonText = difficultyHardText;
                scoreText = difficultyHardScoreText;
                break;
            default:
                button = difficultyInsaneButton;
                slider = difficultyInsaneSlider;
                buttonText = difficultyInsaneText;
                scoreText = difficultyInsaneScoreText;
                break;
        }

        // True only for an original gametype whose bonus is still locked. For example, with 8
        // gametypes, index 2 with bonus entry 2 locked gives true, and index 5 always gives false.
        bool markProgressSlider = (indexSelectedGameType >= gametypeCount/2 || indexSelectedGameType < gametypeCount/2 && bonusGametypeBtnsUnlockedArray[indexSelectedGameType]) ? false : true;

        if (activate)
        {
            button.interactable = true;
            slider.gameObject.SetActive(false);
            buttonText.color = Color.white;
            scoreText.text = "";

            // The new-unlock flag only decides whether this difficulty gets its new marker.
            if(newDifficultyUnlock[indexSelectedGameType, difficultyIndex])
            {
                unlockMarkers.MarkDifficulties(difficultyIndex, true, markProgressSlider);
            }
            else
            {
                unlockMarkers.MarkDifficulties(difficultyIndex, false, markProgressSlider);
            }
        }
        else
        {
            button.interactable = false;
            slider.gameObject.SetActive(true);
            // The locked slider shows progress toward the threshold, for example 10000 of 21600
            // with the text "10000  /  21600".
            slider.maxValue = unlockScoreNeededArray[indexSelectedGameType, difficultyIndex];
            slider.value = totalScoreArray[indexSelectedGameType];
            scoreText.text = totalScoreArray[indexSelectedGameType] + "  /  " + unlockScoreNeededArray[indexSelectedGameType, difficultyIndex];
            // The label gets half alpha to show the button is locked.
            buttonText.color = new Color(255, 255, 255, 0.5f);
            unlockMarkers.MarkDifficulties(difficultyIndex, false, markProgressSlider);
        }
    }


    private void BonusGametypeButtonsController(int bonusButtonIndex)
    {
        Button button;
        Slider slider;

        // Bonus indices 0 to 2 map to their own buttons; 3 and up fall through to the last one.
        switch(bonusButtonIndex)
        {
            case 0:
                button = pathfinderBonusButton;
                slider = pathfinderBonusSlider;
                break;
            case 1:
                button = doublesidedBonusButton;
                slider = doublesidedBonusSlider;
                break;
            case 2:
                button = towerBonusButton;
                slider = towerBonusSlider;
                break;
            default:
                button = pursuitBonusButton;
                slider = pursuitBonusSlider;
                break;
        }

        if (bonusGametypeBtnsUnlockedArray[bonusButtonIndex])
        {
            button.interactable = true;
            slider.gameObject.SetActive(false);
            // The button's child at index 1 must exist and carry an Image, or this throws.
            button.transform.GetChild(1).GetComponent<Image>().color = Color.white;
        }
        else
        {
            button.interactable = false;
            slider.gameObject.SetActive(true);
            button.transform.GetChild(1).GetComponent<Image>().color = new Color(255, 255, 255, 0.5f);
            
            int maxValue = Helper.GetUnlockStarsNeeded(bonusButtonIndex);
            float value = Helper.GetUnlockStarsValue(bonusButtonIndex);
            
            // Caps the star value at the requirement before it reaches the slider.
            if (value > maxValue)
            {
                value = (float)maxValue;
            }
            
            slider.maxValue = maxValue;
            slider.value = value;
        }
    }

    private void ProgressGoldStarSlider(int gametypeIndex)
    {
        // Only gametype indices below 4 get a gold star slider; any other index hides it and
        // restores full button width.
        if (gametypeIndex < 4)
        {
            float maxValue = Helper.GetUnlockStarsNeeded(gametypeIndex);
            float currentValue = Helper.GetUnlockStarsValue(gametypeIndex);

            // While stars are at or below the requirement, the slider is shown and the difficulty
            // buttons' right anchor moves to 95%; above it, the slider is hidden.
            if (currentValue <= Helper.GetUnlockStarsNeeded(gametypeIndex))
            {
                // animated slider raise
                goldStarsSlider.maxValue = maxValue;
                goldStarsSlider.value = 0;
                goldStarsSlider.gameObject.SetActive(true);
                difficultyButtonRectTrans.anchorMax = new Vector2(0.95f, difficultyButtonRectTrans.anchorMax.y);
                // Stops an earlier raise so two coroutines never drive the slider at once.
                StopAllCoroutines();
                StartCoroutine(ProgressStarsSliderCR(currentValue));
            }
            else
            {
                goldStarsSlider.gameObject.SetActive(false);
                difficultyButtonRectTrans.anchorMax = new Vector2(1f, difficultyButtonRectTrans.anchorMax.y);
            }
        }
        else
        {
            goldStarsSlider.gameObject.SetActive(false);
            difficultyButtonRectTrans.anchorMax = new Vector2(1f, difficultyButtonRectTrans.anchorMax.y);
        }
    }

    IEnumerator ProgressStarsSliderCR(float value)
    {
        yield return new WaitForSeconds(0.3f);
        // After a 0.3 s pause, the slider closes 3 × deltaTime of the remaining gap each frame,
        // about 5% at 60 fps. For example, 0 toward 10 gives 0.5, then about 0.98. It stops within
        // 0.1 of the target, and a target of 0 never starts.
        while (goldStarsSlider.value < value - 0.1f)
        {
            goldStarsSlider.value = Mathf.Lerp(goldStarsSlider.value, value, Time.deltaTime * 3);
            yield return null;
        }
    }
}
