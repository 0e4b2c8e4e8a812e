using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent singleton created in the startup scene. Holds the chosen game type and difficulty, the
/// statistics, unlocks and achievements saved in PlayerPrefs, the theme colours and ball mesh, and
/// Play Games, and loads the menu and game scenes.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager INSTANCE;
    public static GameManager Instance { get { return INSTANCE; } }

    /// <summary>
    /// Game type i is scene i + 2, and every table indexed by game type follows this order. The
    /// names are used in analytics events.
    /// </summary>
    public enum EnumGameType { Pathfinder, DoubleSided, Tower, Pursuit, PathfinderPlus, DoubleSidedPlus, TowerPlus, PursuitPlus, Treadmill }
    public enum EnumDifficulty { Easy, Medium, Hard, Insane }

    [SerializeField]
    private ToastScript toast;

    [Header("Theme")]
    [SerializeField]
    private Material marbleA, marbleB, marbleFadeA, marbleFadeB, wallA, wallB, hole, accent, background;
    [SerializeField]
    private Mesh[] ballMeshes;

    private EnumGameType gametype;
    private EnumDifficulty difficulty;
    // The treadmill is not counted: only the first 8 game types have difficulties, highscores and
    // unlocks.
    private int gametypeCount = 8, difficultyCount = 4;

    private int[,] highscoreArray, starHighscoreArray, gamesPlayedArray;
    private int[] totalScoreArray;
    private int treadmillHighscore, overallScore, overallStars, overallHoles, overallGames;
    private float overallTime;
    private bool[,] difficultyButtonsUnlocked, newDifficultyUnlock;
    // Nothing unlocks the whole game.
    private bool gameUnlocked;
    // The last finished run, to which the score increase after an ad is added.
    private int lastGametype, lastDifficulty, lastScore, lastStars;

    /// <summary>
    /// The achievements in the order of the achievements menu. The first 8 have rules in the game:
    /// ads watched, the named feats, the treadmill unlock, holes and pickups in one game, and
    /// checkpoints used. The others have none yet.
    /// </summary>
    private string[] achievementIds = { "CgkIr9K-0tYNEAIQLA", "ACHIEVEMENT_ID_SPONSOR_OF_THE_MONTH", "ACHIEVEMENT_ID_TOWER_ELITE_FEAT", "ACHIEVEMENT_ID_COMMITMENT_CHALLENGE",
        "ACHIEVEMENT_ID_PLACEHOLDER", "ACHIEVEMENT_ID_HOLES_IN_ONE_GAME", "ACHIEVEMENT_ID_PICKUPS_IN_ONE_GAME", "ACHIEVEMENT_ID_CHECKPOINTS",
        "ACHIEVEMENT_ID_8", "ACHIEVEMENT_ID_9", "ACHIEVEMENT_ID_10", "ACHIEVEMENT_ID_11", "ACHIEVEMENT_ID_12", "ACHIEVEMENT_ID_13", "ACHIEVEMENT_ID_14",
        "ACHIEVEMENT_ID_15", "ACHIEVEMENT_ID_16", "ACHIEVEMENT_ID_17", "ACHIEVEMENT_ID_18", "ACHIEVEMENT_ID_19", "ACHIEVEMENT_ID_20", "ACHIEVEMENT_ID_21",
        "ACHIEVEMENT_ID_22", "ACHIEVEMENT_ID_23", "ACHIEVEMENT_ID_24", "ACHIEVEMENT_ID_25", "ACHIEVEMENT_ID_26", "ACHIEVEMENT_ID_27", "ACHIEVEMENT_ID_28",
        "ACHIEVEMENT_ID_29", "ACHIEVEMENT_ID_30", "ACHIEVEMENT_ID_31", "ACHIEVEMENT_ID_32", "ACHIEVEMENT_ID_33" };
    /// <summary>
    /// Steps to complete each achievement; 100 marks a one-shot achievement, which reads 100 once
    /// unlocked.
    /// </summary>
    private int[] achievementCompletion = { 10, 5, 100, 100, 100, 100, 100, 10, 100, 100, 100, 100, 100, 100, 100, 100, 100,
        100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100 };
    private int[] achievementProgress;
    private int unlockedAchievements;
    private int holesForAchievement = 10, pickupsForAchievement = 25, achievementsForTreadmill = 5;

    private string[] leaderboardIds = { "LEADERBOARD_ID_PATHFINDER", "LEADERBOARD_ID_DOUBLE_SIDED", "LEADERBOARD_ID_TOWER", "LEADERBOARD_ID_PURSUIT",
        "LEADERBOARD_ID_PATHFINDER_PLUS", "LEADERBOARD_ID_DOUBLE_SIDED_PLUS", "LEADERBOARD_ID_TOWER_PLUS", "LEADERBOARD_ID_PURSUIT_PLUS", "LEADERBOARD_ID_TREADMILL" };

    private LoadingBar loadingBar;

    private Color ballColorA, ballColorB, holeColor, accentColor, fxColor, textColor;
    private bool colorsReady, colorsChanged;
    private Mesh ballMesh;

    public EnumGameType Gametype { get { return gametype; } set { gametype = value; } }
    public EnumDifficulty Difficulty { get { return difficulty; } set { difficulty = value; } }
    public int GametypeCount { get { return gametypeCount; } }
    public int DifficultyCount { get { return difficultyCount; } }

    public int[,] HighscoreArray { get { return highscoreArray; } }
    public int[,] StarHighscoreArray { get { return starHighscoreArray; } }
    public int[,] GamesPlayedArray { get { return gamesPlayedArray; } }
    public int[] TotalScoreArray { get { return totalScoreArray; } }
    public int TreadmillHighscore { get { return treadmillHighscore; } }
    public float OverallTime { get { return overallTime; } }
    public int OverallScore { get { return overallScore; } }
    public int OverallStars { get { return overallStars; } }
    public int OverallHoles { get { return overallHoles; } }
    public int OverallGames { get { return overallGames; } }

    /// <summary>
    /// The menu stores the unlocks it has shown and the new ones still to be marked; both are kept
    /// between starts.
    /// </summary>
    public bool[,] DifficultyButtonsUnlocked { get { return difficultyButtonsUnlocked; } set { difficultyButtonsUnlocked = value; Save(false); } }
    public bool[,] NewDifficultyUnlock { get { return newDifficultyUnlock; } set { newDifficultyUnlock = value; Save(false); } }
    public bool GameUnlocked { get { return gameUnlocked; } }

    public int UnlockedAchievements { get { return unlockedAchievements; } }

    public LoadingBar LoadingBar { set { loadingBar = value; } }

    public bool ColorsReady { get { return colorsReady; } set { colorsReady = value; } }
    public Color BallColorA { get { return ballColorA; } }
    public Color BallColorB { get { return ballColorB; } }
    public Color HoleColor { get { return holeColor; } }
    public Color AccentColor { get { return accentColor; } }
    public Color FxColor { get { return fxColor; } }
    public Color TextColor { get { return textColor; } }
    public Mesh BallMesh { get { return ballMesh; } }

    /// <summary>
    /// Loads the saved data at once, since scripts read it in their own Awake.
    /// </summary>
    private void Awake()
    {
        if (INSTANCE == null)
        {
            INSTANCE = this;
            DontDestroyOnLoad(gameObject);
            Load();
            ballMesh = ballMeshes[0];
            PlayGamesPlatform.Activate();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else if (INSTANCE != this)
            Destroy(gameObject);
    }

    /// <summary>
    /// A player who chose Play Games is signed in again at each start.
    /// </summary>
    private void Start()
    {
        if (PlayerPrefs.GetInt("gpgsEnabled", -1) == 1)
        {
            SignIn();
        }
    }

    /// <summary>
    /// Colours change while a scene may still be starting, so the coloured texts, images and effects
    /// are updated in the next Update, once every script of the scene has started.
    /// </summary>
    private void Update()
    {
        if (colorsChanged)
        {
            colorsChanged = false;
            foreach (LocalColor localColor in FindObjectsOfType<LocalColor>())
                localColor.SetColor();
            foreach (PFXLocalColor pfxLocalColor in FindObjectsOfType<PFXLocalColor>())
                pfxLocalColor.SetColor();
            foreach (LocalInlineTextColor inlineTextColor in FindObjectsOfType<LocalInlineTextColor>())
                inlineTextColor.SetColor();
        }
    }

    /// <summary>
    /// Each load of the menu or a game scene, whichever way it came, sets the frame rate for it.
    /// Reaching the menu ends the first start, so later starts skip the language choice and the
    /// imprint. Until the player has answered, the menu asks about Play Games.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex > 0)
            FPSManager.INSTANCE.SceneChange(scene.buildIndex == 1);
        if (scene.buildIndex != 1)
            return;

        if (PlayerPrefs.GetString("firstStartup", string.Empty).Equals(string.Empty))
        {
            PlayerPrefs.SetString("firstStartup", "false");
            PlayerPrefs.Save();
        }
        if (PlayerPrefs.GetInt("gpgsEnabled", -1) == -1)
        {
            gpgsPopupScript gpgsPopup = FindObjectOfType<gpgsPopupScript>();
            if (gpgsPopup != null)
                gpgsPopup.GetComponent<Animator>().SetTrigger("FadeIn");
        }
    }

    /// <summary>
    /// The menu is scene 1 and game type i is scene i + 2. The second flag is set when the finish
    /// screen returns to the menu by way of an interstitial ad; the load is the same.
    /// </summary>
    public void LoadScene(bool toMenu, bool afterInterstitial)
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync(toMenu ? 1 : (int)gametype + 2, LoadSceneMode.Single);
        // The bar registered last may belong to a scene already left.
        if (loadingBar != null)
        {
            loadingBar.StartLoadingBar(operation);
        }
    }

    /// <summary>
    /// Records a run: every run counts as a game with its time and holes, only a finished one adds
    /// its score and stars. The treadmill never finishes; its runs end with a fall or by leaving and
    /// keep their best score as the treadmill highscore.
    /// </summary>
    public void AlterPlayerData(int stars, int score, float timer, int falls, int pickupCount, bool gameFinished)
    {
        overallTime += timer;
        overallHoles += falls;
        overallGames++;

        if (gametype == EnumGameType.Treadmill)
        {
            treadmillHighscore = Mathf.Max(treadmillHighscore, score);
            return;
        }

        int g = (int)gametype, d = (int)difficulty;
        gamesPlayedArray[g, d]++;
        // A played difficulty is no longer marked as new.
        newDifficultyUnlock[g, d] = false;

        if (gameFinished)
        {
            highscoreArray[g, d] = Mathf.Max(highscoreArray[g, d], score);
            starHighscoreArray[g, d] = Mathf.Max(starHighscoreArray[g, d], stars);
            totalScoreArray[g] += score;
            overallScore += score;
            overallStars += stars;

            lastGametype = g;
            lastDifficulty = d;
            lastScore = score;
            lastStars = stars;
        }
    }

    public void IncreaseScore(int starsToAdd, int scoreToAdd)
    {
        lastScore += scoreToAdd;
        lastStars += starsToAdd;
        highscoreArray[lastGametype, lastDifficulty] = Mathf.Max(highscoreArray[lastGametype, lastDifficulty], lastScore);
        starHighscoreArray[lastGametype, lastDifficulty] = Mathf.Max(starHighscoreArray[lastGametype, lastDifficulty], lastStars);
        totalScoreArray[lastGametype] += scoreToAdd;
        overallScore += scoreToAdd;
        overallStars += starsToAdd;
    }

    private void Load()
    {
        highscoreArray = new int[gametypeCount, difficultyCount];
        starHighscoreArray = new int[gametypeCount, difficultyCount];
        gamesPlayedArray = new int[gametypeCount, difficultyCount];
        difficultyButtonsUnlocked = new bool[gametypeCount, difficultyCount];
        newDifficultyUnlock = new bool[gametypeCount, difficultyCount];
        totalScoreArray = new int[gametypeCount];
        for (int i = 0; i < gametypeCount; i++)
        {
            for (int j = 0; j < difficultyCount; j++)
            {
                highscoreArray[i, j] = PlayerPrefs.GetInt("HighscoreArray" + i + j, 0);
                starHighscoreArray[i, j] = PlayerPrefs.GetInt("StarHighscoreArray" + i + j, 0);
                gamesPlayedArray[i, j] = PlayerPrefs.GetInt("GamesPlayedArray" + i + j, 0);
                difficultyButtonsUnlocked[i, j] = PlayerPrefs.GetInt("DifficultyButtonsUnlocked" + i + j, 0) == 1;
                newDifficultyUnlock[i, j] = PlayerPrefs.GetInt("NewDifficultyUnlock" + i + j, 0) == 1;
            }
            totalScoreArray[i] = PlayerPrefs.GetInt("TotalScoreArray" + i, 0);
        }
        treadmillHighscore = PlayerPrefs.GetInt("TreadmillHighscore", 0);
        overallTime = PlayerPrefs.GetFloat("OverallTime", 0f);
        overallScore = PlayerPrefs.GetInt("OverallScore", 0);
        overallStars = PlayerPrefs.GetInt("OverallStars", 0);
        overallHoles = PlayerPrefs.GetInt("OverallHoles", 0);
        overallGames = PlayerPrefs.GetInt("OverallGames", 0);

        achievementProgress = new int[achievementIds.Length];
        for (int i = 0; i < achievementIds.Length; i++)
        {
            achievementProgress[i] = PlayerPrefs.GetInt("AchievementProgress" + i, 0);
        }
    }

    /// <summary>
    /// Writes the statistics and unlocks to PlayerPrefs; with the flag set, a signed-in player's
    /// highscores and totals also go to the leaderboards.
    /// </summary>
    public void Save(bool reportScores)
    {
        for (int i = 0; i < gametypeCount; i++)
        {
            for (int j = 0; j < difficultyCount; j++)
            {
                PlayerPrefs.SetInt("HighscoreArray" + i + j, highscoreArray[i, j]);
                PlayerPrefs.SetInt("StarHighscoreArray" + i + j, starHighscoreArray[i, j]);
                PlayerPrefs.SetInt("GamesPlayedArray" + i + j, gamesPlayedArray[i, j]);
                PlayerPrefs.SetInt("DifficultyButtonsUnlocked" + i + j, difficultyButtonsUnlocked[i, j] ? 1 : 0);
                PlayerPrefs.SetInt("NewDifficultyUnlock" + i + j, newDifficultyUnlock[i, j] ? 1 : 0);
            }
            PlayerPrefs.SetInt("TotalScoreArray" + i, totalScoreArray[i]);
        }
        PlayerPrefs.SetInt("TreadmillHighscore", treadmillHighscore);
        PlayerPrefs.SetFloat("OverallTime", overallTime);
        PlayerPrefs.SetInt("OverallScore", overallScore);
        PlayerPrefs.SetInt("OverallStars", overallStars);
        PlayerPrefs.SetInt("OverallHoles", overallHoles);
        PlayerPrefs.SetInt("OverallGames", overallGames);
        PlayerPrefs.Save();

        if (reportScores && AuthenticationStatus())
        {
            // A game type's leaderboard takes its best highscore over all difficulties.
            for (int i = 0; i < gametypeCount; i++)
            {
                int highscore = 0;
                for (int j = 0; j < difficultyCount; j++)
                {
                    highscore = Mathf.Max(highscore, highscoreArray[i, j]);
                }
                ReportScore(highscore, GetHighscoreLeaderboardGPGSId(i));
            }
            ReportScore(treadmillHighscore, GetHighscoreLeaderboardGPGSId((int)EnumGameType.Treadmill));
            ReportScore(overallScore, "LEADERBOARD_ID_OVERALL_SCORE");
            ReportScore(overallStars, "LEADERBOARD_ID_OVERALL_STARS");
            // Time leaderboards take milliseconds.
            ReportScore((long)(overallTime * 1000), "LEADERBOARD_ID_OVERALL_TIME");
            ReportScore(overallHoles, "LEADERBOARD_ID_OVERALL_HOLES");
            ReportScore(overallGames, "LEADERBOARD_ID_OVERALL_GAMES");
        }
    }

    private void ReportScore(long score, string leaderboardId)
    {
        PlayGamesPlatform.Instance.ReportScore(score, leaderboardId, (bool success) => { });
    }

    public string AchievementGPGSId(int index)
    {
        return achievementIds[index];
    }

    public int AchievementProgress(string id)
    {
        return achievementProgress[System.Array.IndexOf(achievementIds, id)];
    }

    public int AchievementCompletionValue(string id)
    {
        return achievementCompletion[System.Array.IndexOf(achievementIds, id)];
    }

    public void UnlockAchievement(string id, bool showToast)
    {
        int index = System.Array.IndexOf(achievementIds, id);
        achievementProgress[index] = 100;
        if (AuthenticationStatus())
        {
            PlayGamesPlatform.Instance.ReportProgress(id, 100.0, (bool success) => { });
        }
        AchievementChanged(index, showToast);
    }

    public void IncrementAchievement(string id, int steps, bool showToast)
    {
        int index = System.Array.IndexOf(achievementIds, id);
        achievementProgress[index] += steps;
        if (AuthenticationStatus())
        {
            PlayGamesPlatform.Instance.IncrementAchievement(id, steps, (bool success) => { });
        }
        AchievementChanged(index, showToast);
    }

    /// <summary>
    /// Saves the progress and shows the toast: the achievement's name, with the steps reached while
    /// it is not complete.
    /// </summary>
    private void AchievementChanged(int index, bool showToast)
    {
        PlayerPrefs.SetInt("AchievementProgress" + index, achievementProgress[index]);
        PlayerPrefs.Save();

        bool unlocked = achievementProgress[index] >= achievementCompletion[index];
        if (showToast)
        {
            string title = LocalizationManager.instance.GetLocalizedValue("achievement" + index);
            if (unlocked)
                toast.Show(title);
            else
                toast.Show(title, achievementProgress[index] + " / " + achievementCompletion[index]);
        }
        if (unlocked)
        {
            CountUnlockedAchievements();
        }
    }

    /// <summary>
    /// Called during a run: falls and pickups pass the run's count so far, a checkpoint passes 1. The
    /// third flag is false in every call; no achievement uses it.
    /// </summary>
    public void RuntimeAchievementProgress(bool falls, bool pickups, bool unusedFlag, bool checkpoint, int value)
    {
        if (falls && value >= holesForAchievement && AchievementProgress("ACHIEVEMENT_ID_HOLES_IN_ONE_GAME") != 100)
        {
            UnlockAchievement("ACHIEVEMENT_ID_HOLES_IN_ONE_GAME", true);
        }
        if (pickups && value >= pickupsForAchievement && AchievementProgress("ACHIEVEMENT_ID_PICKUPS_IN_ONE_GAME") != 100)
        {
            UnlockAchievement("ACHIEVEMENT_ID_PICKUPS_IN_ONE_GAME", true);
        }
        if (checkpoint && AchievementProgress("ACHIEVEMENT_ID_CHECKPOINTS") < AchievementCompletionValue("ACHIEVEMENT_ID_CHECKPOINTS"))
        {
            IncrementAchievement("ACHIEVEMENT_ID_CHECKPOINTS", value, true);
        }
    }

    /// <summary>
    /// The treadmill opens with its own achievement, unlocked once enough others are.
    /// </summary>
    public void CountUnlockedAchievements()
    {
        unlockedAchievements = 0;
        for (int i = 0; i < achievementIds.Length; i++)
        {
            if (achievementProgress[i] >= achievementCompletion[i])
                unlockedAchievements++;
        }
        if (unlockedAchievements >= achievementsForTreadmill && AchievementProgress("ACHIEVEMENT_ID_PLACEHOLDER") != 100)
        {
            UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER", true);
        }
    }

    /// <summary>
    /// The player's answer to the Play Games popup is kept: yes signs in, now and at later starts,
    /// no signs out.
    /// </summary>
    public void EnableGPGS(bool enable)
    {
        PlayerPrefs.SetInt("gpgsEnabled", enable ? 1 : 0);
        PlayerPrefs.Save();
        if (enable)
        {
            SignIn();
        }
        else
        {
            PlayGamesPlatform.Instance.SignOut();
            UpdateStatisticsButtons();
        }
    }

    private void SignIn()
    {
        PlayGamesPlatform.Instance.Authenticate((bool success) => { UpdateStatisticsButtons(); });
    }

    /// <summary>
    /// The statistics page's online buttons can be pressed only while signed in.
    /// </summary>
    private void UpdateStatisticsButtons()
    {
        StatisticsMenu statisticsMenu = FindObjectOfType<StatisticsMenu>();
        if (statisticsMenu != null)
        {
            statisticsMenu.gpgsButtonsInteractibility(AuthenticationStatus());
        }
    }

    public bool AuthenticationStatus()
    {
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }

    public void ShowAchievementsUi()
    {
        PlayGamesPlatform.Instance.ShowAchievementsUI();
    }

    public void ShowLeaderboardUi()
    {
        PlayGamesPlatform.Instance.ShowLeaderboardUI();
    }

    public void ShowSpecificLeaderboard(string id)
    {
        PlayGamesPlatform.Instance.ShowLeaderboardUI(id);
    }

    /// <summary>
    /// One leaderboard per game type, the treadmill (8) included.
    /// </summary>
    public string GetHighscoreLeaderboardGPGSId(int gametype)
    {
        return leaderboardIds[gametype];
    }

    /// <summary>
    /// Slots in the customization menu's order: 0 marble A, 1 marble B, 2 wall A, 3 wall B, 4 hole,
    /// 5 accent, 6 effects, 7 text, 8 background. The fade materials keep their own alpha. With the
    /// flag set, a marble colour also goes to the ball mesh buttons, which show the marble colour
    /// being edited.
    /// </summary>
    public void ChangeColor(Color color, int slot, bool ballMeshButtons)
    {
        Color fadeColor = color;
        switch (slot)
        {
            case 0:
                ballColorA = color;
                marbleA.color = color;
                fadeColor.a = marbleFadeA.color.a;
                marbleFadeA.color = fadeColor;
                break;
            case 1:
                ballColorB = color;
                marbleB.color = color;
                fadeColor.a = marbleFadeB.color.a;
                marbleFadeB.color = fadeColor;
                break;
            case 2:
                wallA.color = color;
                break;
            case 3:
                wallB.color = color;
                break;
            case 4:
                holeColor = color;
                hole.color = color;
                break;
            case 5:
                accentColor = color;
                accent.color = color;
                break;
            case 6:
                fxColor = color;
                break;
            case 7:
                textColor = color;
                break;
            default:
                background.color = color;
                break;
        }
        if (ballMeshButtons && slot < 2)
        {
            ChangeBallMeshButtonColor(color);
        }
        colorsChanged = true;
    }

    public void ChangeBallMeshButtonColor(Color color)
    {
        foreach (BallMeshSelectionLocalColor button in FindObjectsOfType<BallMeshSelectionLocalColor>())
            button.SetColor(color);
    }

    /// <summary>
    /// The index is the mesh button's place in the customization menu.
    /// </summary>
    public void ChangeBallMesh(int index)
    {
        ballMesh = ballMeshes[index];
    }
}
