/*
 * Creates and tracks the lift objects of a level and the particle locator that marks each one, for
 * three layouts: a single central lift for the double-sided type, or one lift per floor gap for
 * the two tower types, kept in parallel arrays indexed by floor. A Construct method must run
 * first; it records the layout, instantiates every lift under this object and plays only the
 * bottom locator. EngageElevator then routes a trigger report by lift id to one
 * ElevatorController. ShowHideElevator, StartStopLocationPFX and the checkpoint resets act on the
 * floor held in playerOnFloor. ResetElevator and DestroyElevator act on whatever the last
 * Construct call built, chosen by gameType.
 */
using UnityEngine;

public class ElevatorManager : MonoBehaviour
{
    /// <summary>
    /// Its movement is restored through ReduceBallMovement(false) whenever ElevatorAtTop or
    /// ElevatorAtBottom is set to true.
    /// </summary>
    [SerializeField] private Ball ball;
    [SerializeField] private GameObject elevatorPrefab = default;
    [SerializeField] private ParticleSystem elevatorLocationPFXPrefab = default;
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject, so
    /// callers reach the manager only through this field.
    /// </summary>
    public static ElevatorManager INSTANCE = default;
    /// <summary>
    /// gameType picks the branch in EngageElevator, ResetElevator and DestroyElevator; elevatorType
    /// separately picks which locator StartStopLocationPFX starts or stops.
    /// </summary>
    private GameManager.EnumGameType gameType = default;
    private EnumElevatorType elevatorType = default;
    /// <summary>
    /// For the double-sided layout these hold the one lift and its locator; tower setups reuse them
    /// for the latest instance, and the arrays below keep each one.
    /// </summary>
    GameObject elevator = default;
    ParticleSystem elevatorLocationPFX = default;
    /// <summary>
    /// The lift that EngageElevator last forwarded to; for the double-sided layout it is set once
    /// during setup and EngageElevator never reassigns it there.
    /// </summary>
    private ElevatorController selectedElevator = default;
    private int floorSizeTower = default;
    private int floorSizeTowerBonus = default;
    private int levelCenter = default;
    /// <summary>
    /// Distance handed to every ElevatorController.Construct: bonusLvlHeight for double-sided, half
    /// of floorDistance for tower, the full floorDistance for the tower bonus.
    /// </summary>
    private int elevatorTravel = default;
    private int floorDistance = default;    
    #region Tower TOP
    private int totalFloors = default;
    private float towerBonusTileScale = default;
    private Vector3 originalPosition = default;
    private Vector3 currentPosition = default;
    private Vector3 originalPositionLocatorPFX = default;
    private bool elevatorAtTop = default;
    /// <summary>
    /// Only a true value touches the ball; setting false just stores the flag.
    /// </summary>
    public bool ElevatorAtTop
    {
        get { return elevatorAtTop; }
        set 
        { 
            elevatorAtTop = value;
            if (value)
                ball.ReduceBallMovement(false);
        }
    }
    /// <summary>
    /// Starts true, unlike elevatorAtTop, so the manager begins in the bottom state.
    /// </summary>
    private bool elevatorAtBottom = true;
    public bool ElevatorAtBottom
    {
        get { return elevatorAtBottom; }
        set 
        { 
            elevatorAtBottom = value; 
            if(value)
                ball.ReduceBallMovement(false);
        }
    }
    private int playerOnFloor = default;
    /// <summary>
    /// Write-only; it indexes the lift arrays in ShowHideElevator and StartStopLocationPFX, so it
    /// must lie between 0 and totalFloors - 2 when those run for a tower layout.
    /// </summary>
    public int PlayerOnFloor { set { playerOnFloor = value; } }
    /// <summary>
    /// Index i is the lift leaving floor i, so each array has totalFloors - 1 slots: a tower of 4
    /// floors has lifts 0, 1 and 2 and none above the top floor.
    /// </summary>
    private ElevatorController[] levelElevatorArray = default, catwalkElevatorArray = default, towerBonusElevatorArray = default;
    private ParticleSystem[] levelElevatorLocationPFXArray = default, catwalkElevatorLocationPFXArray = default, towerBonusElevatorLocationPFXArray = default;
    #endregion
    /// <summary>
    /// DoubleSided applies only to the single lift; the three tower values pick the array used by
    /// ShowHideElevator and StartStopLocationPFX.
    /// </summary>
    public enum EnumElevatorType
    {
        DoubleSided,
        TowerFloor,
        TowerCatwalk,
        TowerBonus
    }
    private void Awake()
    {
        if (INSTANCE == null)
        {
            INSTANCE = this;
        }
        else if (INSTANCE != this)
        {
            Destroy(gameObject);
        }
    }    

    //SETUP-------------------------------------------------------------------------------------------------------------------------
    public void ConstructDoubleSided(int center, int bonusLvlHeight) //LEVELTYPE: DOUBLESIDED
    {
        gameType = GameManager.EnumGameType.DoubleSided;
        elevatorType = EnumElevatorType.DoubleSided;
        levelCenter = center;
        elevatorTravel = bonusLvlHeight;
        originalPosition = new Vector3(center, 0.0f, center);
        SetupElevatorDoubleSided();
    }
    /// <summary>
    /// totalFloors must be at least 2: with 1 the arrays are empty and setup fails on index 0.
    /// Example: 4 floors 10 apart give three level lifts and three catwalk lifts, each travelling
    /// 5.
    /// </summary>
    public void ConstructTower(int totalFloors, int floorDistance, int floorSizeTower) //LEVELTYPE: TOWER
    {
        gameType = GameManager.EnumGameType.Tower;
        elevatorType = EnumElevatorType.TowerFloor;
        this.floorSizeTower = floorSizeTower;
        this.totalFloors = totalFloors;
        this.floorDistance = floorDistance;
        // Integer division: a floorDistance of 9 gives a travel of 4.
        elevatorTravel = floorDistance / 2;
        // Arrays are allocated again only when missing or of another floor count.
        if (levelElevatorArray == null || levelElevatorArray.Length != totalFloors - 1)
            levelElevatorArray = new ElevatorController[totalFloors - 1];
        if (catwalkElevatorArray == null || catwalkElevatorArray.Length != totalFloors - 1)
            catwalkElevatorArray = new ElevatorController[totalFloors - 1];
        if (levelElevatorLocationPFXArray == null || levelElevatorLocationPFXArray.Length != totalFloors - 1)
            levelElevatorLocationPFXArray = new ParticleSystem[totalFloors - 1];
        if (catwalkElevatorLocationPFXArray == null || catwalkElevatorLocationPFXArray.Length != totalFloors - 1)
            catwalkElevatorLocationPFXArray = new ParticleSystem[totalFloors - 1];
        SetupElevatorTower();
    }
    /// <summary>
    /// One lift per floor gap and no catwalks; gameType TowerPlus routes EngageElevator,
    /// ResetElevator and DestroyElevator to the bonus arrays.
    /// </summary>
    public void ConstructTowerBonus(int totalFloors, int floorDistance, int floorSizeTowerBonus, float tileScale) //LEVELTYPE: TOWERBONUS
    {
        gameType = GameManager.EnumGameType.TowerPlus;
        elevatorType = EnumElevatorType.TowerFloor;
        this.floorSizeTowerBonus = floorSizeTowerBonus;
        this.totalFloors = totalFloors;
        this.floorDistance = floorDistance;
        // Full floor travel, since each lift spans a whole floor rather than half of one.
        elevatorTravel = floorDistance;
        towerBonusTileScale = tileScale;
        if (towerBonusElevatorArray == null || towerBonusElevatorArray.Length != totalFloors - 1)
            towerBonusElevatorArray = new ElevatorController[totalFloors - 1];
        if (towerBonusElevatorLocationPFXArray == null || towerBonusElevatorLocationPFXArray.Length != totalFloors - 1)
            towerBonusElevatorLocationPFXArray = new ParticleSystem[totalFloors - 1];
        SetupElevatorTowerBonus();
    }
    /// <summary>
    /// Uses id 0; the locator sits 0.06 above the floor and plays at once.
    /// </summary>
    private void SetupElevatorDoubleSided()
    {
        elevatorType = EnumElevatorType.DoubleSided;
        elevator = Instantiate(elevatorPrefab, originalPosition, new Quaternion());
        elevator.GetComponent<ElevatorController>().Construct(0, originalPosition, elevatorTravel);
        elevatorLocationPFX = Instantiate(elevatorLocationPFXPrefab, new Vector3(levelCenter, 0.06f, levelCenter), new Quaternion());
        elevator.tag = "Elevator";
        elevator.transform.SetParent(transform);
        elevatorLocationPFX.transform.SetParent(transform);
        elevatorLocationPFX.Play();
        // EngageElevator does not reassign selectedElevator for this layout, so this is the lift
        // it forwards to.
        selectedElevator = elevator.GetComponent<ElevatorController>();
    }
    /// <summary>
    /// Level lifts stand at the far corner (floorSizeTower - 1, y, floorSizeTower - 1) and catwalk
    /// lifts at the origin corner half a floor higher. Level lifts get even ids 2i and catwalk
    /// lifts odd ids 2i + 1, the scheme EngageElevator decodes. Example: floorDistance 10 and i = 1
    /// give a level lift at height 10 with id 2 and a catwalk lift at height 15 with id 3.
    /// </summary>
    private void SetupElevatorTower()
    {
        Vector3 posL = new Vector3(floorSizeTower - 1, 0.0f, floorSizeTower - 1);
        Vector3 posC = new Vector3(0.0f, 0.0f, 0.0f);
        for (int i = 0; i < totalFloors - 1; i++)
        {
            for (int j = 0; j < 2; j++) //j = 0 is LEVEL, j = 1 is CATWALK
            {
                if (j == 0)
                {
                    // Only y changes per pass; x and z of posL and posC stay as set above.
                    posL.y = i * floorDistance;
                    elevator = Instantiate(elevatorPrefab, posL, new Quaternion());
                    levelElevatorArray[i] = elevator.GetComponent<ElevatorController>();
                    elevator.GetComponent<ElevatorController>().Construct(i * 2, posL, elevatorTravel);
                    elevatorLocationPFX = Instantiate(elevatorLocationPFXPrefab, new Vector3(posL.x, posL.y + 0.06f, posL.z), new Quaternion());
                    levelElevatorLocationPFXArray[i] = elevatorLocationPFX;
                }
                else
                {
                    posC.y = (i * floorDistance) + (floorDistance / 2);
                    elevator = Instantiate(elevatorPrefab, posC, new Quaternion());
                    catwalkElevatorArray[i] = elevator.GetComponent<ElevatorController>();
                    elevator.GetComponent<ElevatorController>().Construct((i * 2) + 1, posC, elevatorTravel);
                    elevatorLocationPFX = Instantiate(elevatorLocationPFXPrefab, new Vector3(posC.x, posC.y + 0.06f, posC.z), new Quaternion());
                    catwalkElevatorLocationPFXArray[i] = elevatorLocationPFX;
                }
                elevator.tag = "Elevator";
                elevator.transform.SetParent(transform);
                elevatorLocationPFX.transform.SetParent(transform);
                // Every lift starts on layer 8; the bottom level lift is switched after the loop.
                elevator.layer = 8; //BallCatch
            }
        }
        levelElevatorArray[0].gameObject.layer = 10; //UpDown: if it's a normal tower, only the bottom level elevator is visible
        // Only the bottom locator is started here; the others are started later through
        // ShowHideElevator or StartStopLocationPFX.
        levelElevatorLocationPFXArray[0].Play();
    }
    /// <summary>
    /// Even floors use posL, centred on x and at the far edge on z, scaled by the tile size; odd
    /// floors use the origin corner. Ids equal the floor index, so EngageElevator uses them
    /// directly. Example: floorSizeTowerBonus 10 and tileScale 2 give posL = (8, y, 18).
    /// </summary>
    private void SetupElevatorTowerBonus()
    {
        Vector3 posL = new Vector3(((floorSizeTowerBonus / 2) - 1) * towerBonusTileScale, 0.0f, (floorSizeTowerBonus - 1) * towerBonusTileScale);
        Vector3 posC = new Vector3(0.0f, 0.0f, 0.0f);        
        // The lift's first child, the locator and the locator's first child all get this scale, so
        // both prefabs need at least one child or GetChild(0) throws.
        Vector3 pfxLocatorScale = new Vector3(towerBonusTileScale + 0.1f, towerBonusTileScale + 0.1f, 1);
        Vector3 pos;
        for (int i = 0; i < totalFloors - 1; i++)
        {
            if (i%2 == 0)
                pos = posL;
            else
                pos = posC;
            // pos is a copy of posL or posC, so setting y leaves those untouched.
            pos.y = i * floorDistance;
            elevator = Instantiate(elevatorPrefab, pos, new Quaternion());
            towerBonusElevatorArray[i] = elevator.GetComponent<ElevatorController>();
            elevator.GetComponent<ElevatorController>().Construct(i, pos, elevatorTravel);
            // Widens the lift on x and z to the tile size plus 0.1 while keeping its own y scale.
            elevator.transform.localScale = new Vector3(towerBonusTileScale + 0.1f, elevator.transform.localScale.y, towerBonusTileScale + 0.1f);
            elevator.transform.GetChild(0).localScale = pfxLocatorScale;

            elevatorLocationPFX = Instantiate(elevatorLocationPFXPrefab, new Vector3(pos.x, pos.y + 0.06f, pos.z), new Quaternion());
            elevatorLocationPFX.gameObject.transform.localScale = pfxLocatorScale;
            elevatorLocationPFX.gameObject.transform.GetChild(0).localScale = pfxLocatorScale;
            towerBonusElevatorLocationPFXArray[i] = elevatorLocationPFX;

            elevator.tag = "Elevator";
            elevator.transform.SetParent(transform);
            elevatorLocationPFX.transform.SetParent(transform);
            elevator.layer = 8; //BallCatch
        }
        towerBonusElevatorArray[0].gameObject.layer = 10; //UpDown: only the bottom level elevator is visible
        towerBonusElevatorLocationPFXArray[0].Play();
    }
    //--------------------------------
    public void EngageElevator(bool triggerEngaged, bool triggerEntered, int elevatorId)
    {
        if (gameType.Equals(GameManager.EnumGameType.Tower))
        {
            if (elevatorId % 2 == 0)
            {
                elevatorType = EnumElevatorType.TowerFloor;
                selectedElevator = levelElevatorArray[elevatorId / 2];
            }
            else
            {
                elevatorType = EnumElevatorType.TowerCatwalk;
                selectedElevator = catwalkElevatorArray[(elevatorId - 1) / 2];
            }
        }
        else if (gameType.Equals(GameManager.EnumGameType.TowerPlus))
        {
            elevatorType = EnumElevatorType.TowerBonus;
            selectedElevator = towerBonusElevatorArray[elevatorId];
        }
        // The locator is stopped only when the player enters a lift that reports itself at the
        // bottom; StartStopLocationPFX picks it from elevatorType and playerOnFloor, not from
        // elevatorId, so the locator at playerOnFloor is the one that stops.
        if (triggerEntered && selectedElevator.ElevatorAtBottom)
        {
            StartStopLocationPFX(false);
        }
        selectedElevator.EngageElevator(triggerEngaged, triggerEntered);
    }
    /// <summary>
    /// Acts on the lift at playerOnFloor of the given type: showing moves it to layer 10 and plays
    /// its locator, while hiding moves it back to layer 8 and stops emission, letting live
    /// particles finish. The DoubleSided type matches no branch and does nothing.
    /// </summary>
    public void ShowHideElevator(bool visible, EnumElevatorType type)
    {
        if (visible)
        {
            if (type == EnumElevatorType.TowerFloor) //Level
            {
                levelElevatorArray[playerOnFloor].gameObject.layer = 10; //UpDown
                levelElevatorLocationPFXArray[playerOnFloor].Play();
            }
            else if (type == EnumElevatorType.TowerCatwalk) //Catwalk
            {
                catwalkElevatorArray[playerOnFloor].gameObject.layer = 10; //UpDown
                catwalkElevatorLocationPFXArray[playerOnFloor].Play();
            }
            else if (type == EnumElevatorType.TowerBonus) //Bonus level
            {
                towerBonusElevatorArray[playerOnFloor].gameObject.layer = 10; //UpDown
                towerBonusElevatorLocationPFXArray[playerOnFloor].Play();
            }
        }
        else
        {
            // Hiding a floor lift is skipped on floor 0, so the bottom lift stays on layer 10;
            // catwalk and bonus lifts have no such guard.
            if (type == EnumElevatorType.TowerFloor && playerOnFloor > 0) //Level
            {
                levelElevatorArray[playerOnFloor].gameObject.layer = 8; //BallCatch
                levelElevatorLocationPFXArray[playerOnFloor].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (type == EnumElevatorType.TowerCatwalk) //Catwalk
            {
                catwalkElevatorArray[playerOnFloor].gameObject.layer = 8; //BallCatch
                catwalkElevatorLocationPFXArray[playerOnFloor].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (type == EnumElevatorType.TowerBonus) //Bonus
            {
                towerBonusElevatorArray[playerOnFloor].gameObject.layer = 8; //BallCatch
                towerBonusElevatorLocationPFXArray[playerOnFloor].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
    /// <summary>
    /// For tower types the locator comes from playerOnFloor, so an elevatorType of TowerCatwalk
    /// with the player on floor 1 acts on catwalk locator 1.
    /// </summary>
    public void StartStopLocationPFX(bool start)
    {
        if (start)
        {
            if (elevatorType == EnumElevatorType.DoubleSided)
            {
                elevatorLocationPFX.Play();
            }
            else if (elevatorType == EnumElevatorType.TowerFloor)
            {
                levelElevatorLocationPFXArray[playerOnFloor].Play();
            }
            else if (elevatorType == EnumElevatorType.TowerCatwalk)
            {
                catwalkElevatorLocationPFXArray[playerOnFloor].Play();
            }
            else if (elevatorType == EnumElevatorType.TowerBonus)
            {
                towerBonusElevatorLocationPFXArray[playerOnFloor].Play();
            }
        }
        else
        {
            if (elevatorType == EnumElevatorType.DoubleSided)
            {
                elevatorLocationPFX.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (elevatorType == EnumElevatorType.TowerFloor)
            {
                levelElevatorLocationPFXArray[playerOnFloor].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (elevatorType == EnumElevatorType.TowerCatwalk)
            {
                catwalkElevatorLocationPFXArray[playerOnFloor].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (elevatorType == EnumElevatorType.TowerBonus)
            {
                towerBonusElevatorLocationPFXArray[playerOnFloor].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
    /// <summary>
    /// Restores a tower after a checkpoint: every lift below the player's floor is sent up and left
    /// visible but its locator stopped. resetToFloor tells whether the checkpoint is on a floor or
    /// on the catwalk above it.
    /// </summary>
    public void CheckpointReset(int playerOnFloor, bool resetToFloor)
    {
        // Stored first because the ShowHideElevator calls below index the arrays with it.
        this.playerOnFloor = playerOnFloor;
        // Example: playerOnFloor 2 visits floors 0 and 1; any level or catwalk lift there not
        // already at the top is put on layer 10, engaged with both flags false, and has its
        // locator stopped.
        for (int i = 0; i < playerOnFloor; i++)
        {
            if (levelElevatorArray[i].ElevatorAtTop == false)
            {
                levelElevatorArray[i].gameObject.layer = 10; //UpDown
                levelElevatorArray[i].EngageElevator(false, false);
                levelElevatorLocationPFXArray[i].Stop();
            }

            if (catwalkElevatorArray[i].ElevatorAtTop == false)
            {
                catwalkElevatorArray[i].gameObject.layer = 10; //UpDown
                catwalkElevatorArray[i].EngageElevator(false, false);
                catwalkElevatorLocationPFXArray[i].Stop();
            }
        }
        // With totalFloors 4 the last lift index is 2, so a player on floor 3 gets no up lift
        // shown.
        if (resetToFloor)
        {
            if(playerOnFloor< totalFloors - 1) //if it's the end of the tower then no up elevator is rendered
                ShowHideElevator(true, EnumElevatorType.TowerFloor);
        }
        else
        {
            // On a catwalk checkpoint the level lift of the same floor lies below the player, so
            // it is treated like those below before the catwalk lift at that index is shown; this
            // path has no bound check, so playerOnFloor must be below totalFloors - 1.
            if (levelElevatorArray[playerOnFloor].ElevatorAtTop == false)
            {
                levelElevatorArray[playerOnFloor].gameObject.layer = 10; //UpDown
                levelElevatorArray[playerOnFloor].EngageElevator(false, false);
                levelElevatorLocationPFXArray[playerOnFloor].Stop();
            }
            ShowHideElevator(true, EnumElevatorType.TowerCatwalk);
        }
    }
    /// <summary>
    /// The floor comes from truncating height over floorDistance: resetHeight 25 with floorDistance
    /// 10 gives 2.5, so floor 2, and bonus lifts 0 and 1 are sent up.
    /// </summary>
    public void CheckpointReset(float resetHeight)
    {
        playerOnFloor = (int)(resetHeight / floorDistance);
        for (int i = 0; i < playerOnFloor; i++)
        {
            if (towerBonusElevatorArray[i].ElevatorAtTop == false)
            {
                towerBonusElevatorArray[i].gameObject.layer = 10; //UpDown
                towerBonusElevatorArray[i].EngageElevator(false, false);
                towerBonusElevatorLocationPFXArray[i].Stop();
            }
        }
        if (playerOnFloor < totalFloors - 1) //if it's the end of the tower then no up elevator is rendered
            ShowHideElevator(true, EnumElevatorType.TowerBonus);
    }

    /// <summary>
    /// Returns the lifts built by the last Construct call to their starting state: towers are
    /// walked from the top down, every locator is stopped and cleared at once, then only the bottom
    /// lift is put on layer 10 and its locator played, as after setup.
    /// </summary>
    public void ResetElevator()
    {
        if (gameType.Equals(GameManager.EnumGameType.DoubleSided))
        {
            elevator.GetComponent<ElevatorController>().ResetElevator();
            elevator.layer = 10; //UpDown
            // StartStopLocationPFX goes by elevatorType, which stays DoubleSided for this layout,
            // so it plays the single locator.
            StartStopLocationPFX(true);
        }
        else if (gameType.Equals(GameManager.EnumGameType.Tower))
        {
            for (int i = levelElevatorArray.Length - 1; i >= 0; i--)
            {
                levelElevatorArray[i].ResetElevator();
                catwalkElevatorArray[i].ResetElevator();
                levelElevatorLocationPFXArray[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                catwalkElevatorLocationPFXArray[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            levelElevatorArray[0].gameObject.layer = 10; //UpDown
            levelElevatorLocationPFXArray[0].Play();
        }
        else if (gameType.Equals(GameManager.EnumGameType.TowerPlus))
        {
            for (int i = towerBonusElevatorArray.Length - 1; i >= 0; i--)
            {
                towerBonusElevatorArray[i].ResetElevator();
                towerBonusElevatorLocationPFXArray[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            towerBonusElevatorArray[0].gameObject.layer = 10; //UpDown
            towerBonusElevatorLocationPFXArray[0].Play();
        }
    }
    /// <summary>
    /// Destroys only the objects of the current gameType; the arrays keep their destroyed entries,
    /// and a later ConstructTower or ConstructTowerBonus with the same floor count reuses them and
    /// overwrites every slot.
    /// </summary>
    public void DestroyElevator()
    {
        if (gameType.Equals(GameManager.EnumGameType.DoubleSided))
        {
            Destroy(elevator);
            Destroy(elevatorLocationPFX.gameObject);
        }
        else if (gameType.Equals(GameManager.EnumGameType.Tower))
        {
            for (int i = 0; i < levelElevatorArray.Length; i++)
            {
                Destroy(levelElevatorArray[i].gameObject);
                Destroy(catwalkElevatorArray[i].gameObject);
                Destroy(levelElevatorLocationPFXArray[i].gameObject);
                Destroy(catwalkElevatorLocationPFXArray[i].gameObject);
            }
        }
        else if (gameType.Equals(GameManager.EnumGameType.TowerPlus))
        {
            for (int i = 0; i < towerBonusElevatorArray.Length; i++)
            {
                Destroy(towerBonusElevatorArray[i].gameObject);
                Destroy(towerBonusElevatorLocationPFXArray[i].gameObject);
            }
        }
    }
}
