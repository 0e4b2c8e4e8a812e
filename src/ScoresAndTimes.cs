/// <summary>
/// Star thresholds for each game type (0 to 7, the treadmill has no stars) and difficulty: the
/// scores for 1, 2 and 3 stars, before LevelManager adds the value of the level's pickups, then the
/// times in seconds for 1, 2 and 3 stars. A score threshold is about what a run without falls keeps
/// of its start score when it finishes in the matching time, one point draining each second, with
/// the x2 pickup taken in Pathfinder and DoubleSided and every ball's finish bonus in PathfinderPlus.
/// TowerPlus is reckoned with the 3, 3, 5 and 5 floors it builds.
/// </summary>
public static class ScoresAndTimes
{
    private static int[,,] scoresAndTimes = new int[,,] {
        // Pathfinder
        {{1365, 1410, 1440, 90, 60, 40}, {1875, 1950, 1995, 150, 100, 70}, {2740, 2860, 2935, 240, 160, 110}, {4070, 4280, 4415, 420, 280, 190}},
        // DoubleSided
        {{-220, -60, 60, 240, 160, 100}, {-280, -100, 20, 270, 180, 120}, {-340, -140, -20, 300, 200, 140}, {-460, -220, -60, 360, 240, 160}},
        // Tower
        {{20, 80, 120, 180, 120, 80}, {30, 120, 180, 270, 180, 120}, {40, 160, 240, 360, 240, 160}, {50, 200, 300, 450, 300, 200}},
        // Pursuit
        {{480, 520, 550, 120, 80, 50}, {600, 650, 690, 160, 110, 70}, {720, 780, 830, 200, 140, 90}, {960, 1050, 1120, 280, 190, 120}},
        // PathfinderPlus
        {{930, 970, 1000, 120, 80, 50}, {1200, 1250, 1280, 150, 100, 70}, {1570, 1630, 1660, 180, 120, 90}, {4050, 4150, 4200, 300, 200, 150}},
        // DoubleSidedPlus
        {{80, 140, 180, 180, 120, 80}, {60, 140, 200, 240, 160, 100}, {40, 140, 210, 300, 200, 130}, {0, 140, 240, 420, 280, 180}},
        // TowerPlus
        {{280, 340, 380, 180, 120, 80}, {190, 280, 340, 270, 180, 120}, {300, 420, 500, 360, 240, 160}, {210, 360, 460, 450, 300, 200}},
        // PursuitPlus
        {{480, 520, 550, 120, 80, 50}, {600, 650, 690, 160, 110, 70}, {720, 780, 830, 200, 140, 90}, {960, 1050, 1120, 280, 190, 120}}};

    /// <summary>
    /// The thresholds of the game type and difficulty chosen in the game manager.
    /// </summary>
    public static int[] GetScoresAndTimes()
    {
        int[] result = new int[6];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = scoresAndTimes[(int)GameManager.INSTANCE.Gametype, (int)GameManager.INSTANCE.Difficulty, i];
        }
        return result;
    }
}
