/// <summary>
/// The wall slots of a Pursuit tile, numbered as its legend: slot 0 is the hole flag.
/// </summary>
public enum LevelWall { NorthEast = 1, SouthEast = 2, SouthWest = 3, NorthWest = 4 }
