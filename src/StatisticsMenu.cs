/*
 * Fills a statistics screen from GameManager.INSTANCE data and lets the player switch it between
 * normal and bonus figures. The choice is kept in PlayerPrefs under the key held in
 * statsNormalBonus. Start, UpdateStats, ChangeTitles and the leaderboard method all read that
 * saved string, so it is the only state they share. In bonus mode every row lookup into the
 * GameManager tables is offset by half of GametypeCount. The leaderboard and achievement methods
 * hand off to GameManager, and fall back to an in-game achievements menu when the player is not
 * authenticated.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StatisticsMenu : MonoBehaviour
{
    /// <summary>
    /// Both toggle animators always get the same trigger, so the highscore and games-played toggles
    /// stay in step.
    /// </summary>
    [SerializeField]
    private Animator hsNormalBonusButtonAnimator;
    [SerializeField]
    private Animator gpNormalBonusButtonAnimator;


    [SerializeField]
    private TextMeshProUGUI highscoreLabel;
    /// <summary>
    /// Row i of this jagged array shows row i + bonusIndex of HighscoreArray, and entry j shows
    /// column j.
    /// </summary>
    [SerializeField]
    private TextArray[] highscoreTextArray;
    
    [SerializeField]
    private TextMeshProUGUI treadmillHighscore;
    
    /// <summary>
    /// Runs parallel to highscoreTextArray: container [i][j] holds the star children for the same
    /// cell, and whether it is shown changes that text's margin.
    /// </summary>
    [SerializeField]
    private GameObjectArray[] starsContainerArray;
    
    [SerializeField]
    private TextMeshProUGUI overallScoreTxt;
    [SerializeField]
    private TextMeshProUGUI overallStarsTxt;
    [SerializeField]
    private TextMeshProUGUI overallTimeTxt;
    [SerializeField]
    private TextMeshProUGUI overallHolesTxt;
    [SerializeField]
    private TextMeshProUGUI overallGamesTxt;
    
    [SerializeField]
    private TextMeshProUGUI gamesPlayedLabel;
    [SerializeField]
    private TextArray[] gamesPlayedTextArray;

    /// <summary>
    /// These are all switched together by gpgsButtonsInteractibility, using the authentication
    /// status read in Start.
    /// </summary>
    [SerializeField]
    private Button[] gpgsButtons;

    [SerializeField]
    private Animator achievementsMenuAnimator;

    /// <summary>
    /// This is fetched in Start, so ShowAchievements must not run before Start.
    /// </summary>
    private Animator anim;

    /// <summary>
    /// Any stored value other than bonus, including a missing key, is treated as normal.
    /// </summary>
    private string statsNormalBonus = "statsNormalBonus";
    private string normal = "normal";
    private string bonus = "bonus";

    // Start is called before the first frame update
    void Start()
    {
        anim = gameObject.GetComponent<Animator>();

        // UpdateStats runs before the key is written below; that is harmless, because it also
        // reads a missing key as normal.
        UpdateStats();

        if (PlayerPrefs.GetString(statsNormalBonus).Equals(bonus))
        {
            hsNormalBonusButtonAnimator.SetTrigger("ShowBonus");
            gpNormalBonusButtonAnimator.SetTrigger("ShowBonus");
        }
        else
        {
            // Writes normal explicitly, so from here on the key always holds one of the two
            // values.
            PlayerPrefs.SetString(statsNormalBonus, normal);
            hsNormalBonusButtonAnimator.SetTrigger("ShowNormal");
            gpNormalBonusButtonAnimator.SetTrigger("ShowNormal");
        }

        gpgsButtonsInteractibility(GameManager.INSTANCE.AuthenticationStatus());
    }

    /// <summary>
    /// Flips the saved mode and plays the matching toggle animation; it does not refresh the
    /// numbers, which change only when UpdateStats next runs.
    /// </summary>
    public void ChangeNormalBonusStats()
    {
        if (PlayerPrefs.GetString(statsNormalBonus).Equals(bonus))
        {
            hsNormalBonusButtonAnimator.SetTrigger("ShowNormal");
            gpNormalBonusButtonAnimator.SetTrigger("ShowNormal");

            PlayerPrefs.SetString(statsNormalBonus, normal);
        }
        else
        {
            hsNormalBonusButtonAnimator.SetTrigger("ShowBonus");
            gpNormalBonusButtonAnimator.SetTrigger("ShowBonus");

            PlayerPrefs.SetString(statsNormalBonus, bonus);
        }
    }

    public void UpdateStats()
    {
        int[,] highscoreArray = GameManager.INSTANCE.HighscoreArray;
        int[,] starsHighscoreArray = GameManager.INSTANCE.StarHighscoreArray;
        int[,] gamesPlayedArray = GameManager.INSTANCE.GamesPlayedArray;
        int scoreOverallTime = Mathf.RoundToInt(GameManager.INSTANCE.OverallTime);

        // The labels are set first, from the same PlayerPrefs read used for the numbers below.
        ChangeTitles();

        // using this to see if highscore page is bonus or normal scores
        int bonusIndex = 0;
        // if PlayerPrefs is bonus
        if (PlayerPrefs.GetString(statsNormalBonus).Equals(bonus))
        {
            // is on bonus stats
            bonusIndex = GameManager.INSTANCE.GametypeCount / 2;
        }
        else
        {
            // is on normal stats
            bonusIndex = 0;
        }

        // go through highscore text array
        for (int i = 0; i < highscoreTextArray.Length; i++)
        {
            for (int j = 0; j < highscoreTextArray[i].GetData.Length; j++)
            {
                // For example, with GametypeCount 10 bonusIndex is 5, so text row 0 shows
                // HighscoreArray row 5; the GameManager tables need enough rows and columns for
                // every offset index.
                highscoreTextArray[i].GetData[j].text = highscoreArray[i + bonusIndex, j].ToString();
            }
        }

        treadmillHighscore.text = GameManager.INSTANCE.TreadmillHighscore.ToString();

        // go through stars container array
        for (int i = 0; i < starsContainerArray.Length; i++)
        {
            for (int j = 0; j < starsContainerArray[i].GetData.Length; j++)
            {
                // Child k is shown when k is below the stored star count, so a count of 2 with
                // three children shows 0 and 1 and hides 2. The container itself is decided at k
                // == 0, so a count of 0 hides it, and a container with no children is left as it
                // was.
                GameObject container = starsContainerArray[i].GetData[j];

                // go through stars themselves
                for (int k = 0; k < container.transform.childCount; k++)
                {
                    // if the star is supposed to be visible
                    if (k < starsHighscoreArray[i + bonusIndex, j])
                    {
                        // if the first star should be visible
                        if (k == 0)
                        {
                            // show container
                            container.SetActive(true);
                            // A visible star row gets a top margin of 5 on the matching score
                            // text.
                            highscoreTextArray[i].GetData[j].margin = new Vector4(0, 5, 0, 0);
                        }

                        container.transform.GetChild(k).gameObject.SetActive(true);

                    }
                    else // if star should be hidden
                    {
                        // if the first star should be hidden
                        if (k == 0)
                        {
                            // hide container
                            container.SetActive(false);
                            // A hidden star row resets the score text margin.
                            highscoreTextArray[i].GetData[j].margin = Vector4.zero;
                        }
                        container.transform.GetChild(k).gameObject.SetActive(false);
                    }
                }
                
            }
        }

        overallScoreTxt.text = GameManager.INSTANCE.OverallScore.ToString();
        overallStarsTxt.text = GameManager.INSTANCE.OverallStars.ToString();

        // Splits total seconds into hours, minutes and seconds, so 3725 gives 01:02:05; hours are
        // not capped, and 100 or more print with three digits.
        string time = string.Format("{0:00}:{1:00}:{2:00}",
            scoreOverallTime / 3600,
            (scoreOverallTime % 3600) / 60,
            (scoreOverallTime % 3600) % 60);

        overallTimeTxt.text = time;
        overallHolesTxt.text = GameManager.INSTANCE.OverallHoles.ToString();
        overallGamesTxt.text = GameManager.INSTANCE.OverallGames.ToString();

        for (int i = 0; i < gamesPlayedTextArray.Length; i++)
        {
            for (int j = 0; j < gamesPlayedTextArray[i].GetData.Length; j++)
            {
                // Uses the same row offset as the highscores.
                gamesPlayedTextArray[i].GetData[j].text = gamesPlayedArray[i + bonusIndex, j].ToString();
            }
        }
    }

    /// <summary>
    /// Swaps the localization key of both labels by mode and calls UpdateText, so the new key takes
    /// effect at once.
    /// </summary>
    public void ChangeTitles()
    {
        if (PlayerPrefs.GetString(statsNormalBonus).Equals(bonus))
        {
            LocalizedText highscoreLocalizedText = highscoreLabel.gameObject.GetComponent<LocalizedText>();
            highscoreLocalizedText.Key = "highscoreBonus";
            highscoreLocalizedText.UpdateText();
            
            LocalizedText gamesPlayedLocalizedText = gamesPlayedLabel.gameObject.GetComponent<LocalizedText>();
            gamesPlayedLocalizedText.Key = "gamesPlayedBonus";
            gamesPlayedLocalizedText.UpdateText();
        }
        else
        {
            LocalizedText highscoreLocalizedText = highscoreLabel.gameObject.GetComponent<LocalizedText>();
            highscoreLocalizedText.Key = "highscore";
            highscoreLocalizedText.UpdateText();

            LocalizedText gamesPlayedLocalizedText = gamesPlayedLabel.gameObject.GetComponent<LocalizedText>();
            gamesPlayedLocalizedText.Key = "gamesPlayed";
            gamesPlayedLocalizedText.UpdateText();
        }
        
    }

    /// <summary>
    /// Authenticated players get the GameManager achievements UI; others see this menu close to the
    /// left and the in-game achievements menu open.
    /// </summary>
    public void ShowAchievements()
    {
        if (GameManager.INSTANCE.AuthenticationStatus())
        {
            GameManager.INSTANCE.ShowAchievementsUi();
        }
        else
        {
            anim.SetTrigger("CloseLeft");
            achievementsMenuAnimator.SetTrigger("Open");
        }
    }

    public void ShowLeaderboards()
    {
            GameManager.INSTANCE.ShowLeaderboardUi();

    }

    /// <summary>
    /// On the bonus page the incoming index is shifted by a fixed 4 to reach the bonus entry;
    /// Treadmill keeps the same index in both modes.
    /// </summary>
    public void ShowSpecificHighscoreLeaderboard(int gametype)
    {
            // check if on bonus page
            if (PlayerPrefs.GetString(statsNormalBonus).Equals(bonus) && gametype != (int)GameManager.EnumGameType.Treadmill)
            {
                // add number of normal gametypes to bonus gametype to get right index
                gametype = gametype + 4;
            }
            GameManager.INSTANCE.ShowSpecificLeaderboard(GameManager.INSTANCE.GetHighscoreLeaderboardGPGSId(gametype));
    }

    public void ShowSpecificOverallStatsLeaderboard(int statsIndex)
    {
            // statsIndex 0 to 4 opens the overall score, stars, time, holes and games
            // leaderboards, in that order; any other value opens nothing.
            switch(statsIndex)
            {
                case 0:
                    GameManager.INSTANCE.ShowSpecificLeaderboard("LEADERBOARD_ID_OVERALL_SCORE");
                    break;
                case 1:
                    GameManager.INSTANCE.ShowSpecificLeaderboard("LEADERBOARD_ID_OVERALL_STARS");
                    break;
                case 2:
                    GameManager.INSTANCE.ShowSpecificLeaderboard("LEADERBOARD_ID_OVERALL_TIME");
                    break;
                case 3:
                    GameManager.INSTANCE.ShowSpecificLeaderboard("LEADERBOARD_ID_OVERALL_HOLES");
                    break;
                case 4:
                    GameManager.INSTANCE.ShowSpecificLeaderboard("LEADERBOARD_ID_OVERALL_GAMES");
                    break;
                default:
                    break;
            }
    }

    public void gpgsButtonsInteractibility(bool interactable)
    {
        for (int i = 0; i < gpgsButtons.Length; i++)
        {
            gpgsButtons[i].interactable = interactable;
        }
    }
}

/// <summary>
/// Serializable wrapper so the Inspector can edit a jagged array; GetData returns the stored inner
/// array itself.
/// </summary>
[System.Serializable]
public class GameObjectArray
{
    public GameObject[] gameObjectArray;

    public GameObject[] GetData { get { return gameObjectArray; } }
}
[System.Serializable]
public class TextArray
{
    public TextMeshProUGUI[] textArray;

    public TextMeshProUGUI[] GetData { get { return textArray; } }
}
