/// <summary>
/// The bonus mode of an original game type (0 to 3) unlocks once the stars gathered in that game
/// type reach the stars it needs.
/// </summary>
public static class Helper
{
    /// <summary>
    /// Half of the 12 stars an original game type offers, 3 for each of its 4 difficulties.
    /// </summary>
    private const int unlockStarsNeeded = 6;

    /// <summary>
    /// The best stars of each difficulty of the game type, added up.
    /// </summary>
    public static int GetUnlockStarsValue(int gametypeIndex)
    {
        int stars = 0;
        for (int i = 0; i < GameManager.INSTANCE.DifficultyCount; i++)
        {
            stars += GameManager.INSTANCE.StarHighscoreArray[gametypeIndex, i];
        }
        return stars;
    }

    public static int GetUnlockStarsNeeded(int gametypeIndex)
    {
        return unlockStarsNeeded;
    }
}
