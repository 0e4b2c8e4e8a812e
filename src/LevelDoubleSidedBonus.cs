	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	public class LevelDoubleSidedBonus : MonoBehaviour
	{
	//VARIABLES
	[SerializeField]
	private GameObject floorTile, floorHoleBonus, wallA, wallB, levelPickupsA, levelPickupsB, floor, wallsA, wallsB, finish;
	[SerializeField]
	private Transform outerWallsAParent, outerWallsBParent;
	[SerializeField]
	private ParticleSystem closeHole;
	[SerializeField]
	[Range(0,100)]
	private int floorHoleFrequency = 10;
	[SerializeField]
	[Range(0,10)]
	private int wallFrequency = 5;
	[SerializeField]
	[Range(0,3)]
	private int maxWallCount = 2;
	[SerializeField]
	private bool addBordersToWallcount = true;
	private int[,,] tileDetailsA;															//[x,y,0-Tile & 1-North & 2-East & 3-South & 4-West & 5-WallCount, 6-PathMark, 7-Pickup]
	private int[,,] tileDetailsB;															//[x,y,0-Tile & 1-North & 2-East & 3-South & 4-West & 5-WallCount, 6-PathMark, 7-Pickup]
	private enum Tiles { NoHole, Hole};															//Tile
	private enum Walls { NoWall, Wall };														//Wall
	private WaitForSeconds secondsDot5 = new WaitForSeconds(.5f), seconds3 = new WaitForSeconds(3f);
	private List<GameObject> floorList = new List<GameObject>(), wallsAList = new List<GameObject>(), wallsBList = new List<GameObject>(), pickupsAList = new List<GameObject>(), pickupsBList = new List<GameObject>();
	private List<Transform> floorMeshList = new List<Transform>();
	[SerializeField]
	private GameObject points100, points500;
	[SerializeField]
	private PhysicMaterial allZero;
	private int levelSize = 0, levelCenter, totalPickupValue; //pickups to be distributed
	private BoxCollider[] playfieldBounds = new BoxCollider[2];
	private bool madeContact = false;	//found floor on both sides
	//FUNCTIONS
	protected void Start()
	{//Set global gravity
	Physics.gravity = new Vector3(0, -9.81f, 0);
	// This overrides the inspector value, so border walls never count toward maxWallCount. Only
	// inner walls are limited.
	addBordersToWallcount = false;

	if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
	{
	levelSize = 13;
	totalPickupValue = 4100;
	floorHoleFrequency = 12;
	}
	else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium))
	{
	levelSize = 15;
	totalPickupValue = 5100;
	floorHoleFrequency = 10;
	}
	else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard))
	{
	levelSize = 17;
	totalPickupValue = 7100;
	floorHoleFrequency = 8;
	}
	else if (GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Insane))
	{
	levelSize = 21;
	totalPickupValue = 11900;
	floorHoleFrequency = 6;
	}

	// Integer midpoint of the odd grid sizes, e.g. 13 gives 6, 21 gives 10. Odd sizes leave an
	// equal number of columns on each side of the centre column.
	levelCenter = (levelSize - 1) / 2;
	
	//Send relevant data to Level Manager
	BoxCollider floorCollider = floor.GetComponent<BoxCollider>();
	floorCollider.size = new Vector3(levelSize, 0.1f, levelSize);
	floorCollider.center = new Vector3(levelCenter, 0, levelCenter);
	LevelManager.INSTANCE.PlayfieldCollider = floorCollider;
	}
	public void Construct()
	{
		LevelManager.INSTANCE.LevelSize = levelSize;
		LevelManager.INSTANCE.LevelCenter = levelCenter;
		// Arrays are kept between constructs and are only recreated after DestroyLevel sets them
		// to null. New arrays start all zero, which the path marks rely on.
		if (tileDetailsA == null)
		{
			tileDetailsA = new int[levelSize, levelSize, 9];
		}
		if (tileDetailsB == null)
		{
			tileDetailsB = new int[levelSize, levelSize, 9];
		}
		PlaceStraightWalls();
		PlanLevel();
		MarkTilesA();
		MarkTilesB();
		FixLevel();
		BuildLevel();
		SetLevelUpright();
		PlanPickups();
		PlacePickUps();
		PlaceFinish();
	}
	private void PlaceStraightWalls()
	{//To make sure there are straight walls across from each other in Medium or higher difficulty
		if (!GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Easy))
		{
		//paralell walls in the center
		for (int y = 0; y < levelSize; y++)
		{
		// Two parallel walls on adjacent columns, recorded from both tiles. levelCenter + 1 stays
		// in range because levelSize is odd and at least 13.
		tileDetailsB[levelCenter, y, 2] = (int)Walls.Wall;
		tileDetailsB[levelCenter, y, 5]++;
		tileDetailsB[levelCenter+1, y, 4] = (int)Walls.Wall;
		tileDetailsB[levelCenter+1, y, 5]++;
		}
		if (!GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Medium))
		{
		for (int x = 0; x < levelSize; x++)
		{
		tileDetailsA[x, levelCenter, 1] = (int)Walls.Wall;
		tileDetailsA[x, levelCenter, 5]++;
		tileDetailsA[x, levelCenter+1, 3] = (int)Walls.Wall;
		tileDetailsA[x, levelCenter+1, 5]++;
		}
		if (!GameManager.INSTANCE.Difficulty.Equals(GameManager.EnumDifficulty.Hard))
		{
		//Same, but off center
		for (int i = 0; i < levelSize; i++)
		{
		// Insane only, with levelSize 21 and levelCenter 10. Side A gets walls at columns 13 and
		// 14, and side B at rows 7 and 8.
		tileDetailsA[levelCenter+3, i, 2] = (int)Walls.Wall;
		tileDetailsA[levelCenter+3, i, 5]++;
		tileDetailsA[levelCenter+4, i, 4] = (int)Walls.Wall;
		tileDetailsA[levelCenter+4, i, 5]++;
		tileDetailsB[i, levelCenter-3, 1] = (int)Walls.Wall;
		tileDetailsB[i, levelCenter-3, 5]++;
		tileDetailsB[i, levelCenter-2, 3] = (int)Walls.Wall;
		tileDetailsB[i, levelCenter-2, 5]++;
		}
		}
		}
		}
	
	}
	private void PlanLevel()
	{	//[x,y,0-tile & 1-North & 2-East & 3-South & 4-West & 5-WallCount, 6-PathMark, 7-Pickup]
	int[] wallEdges = {1,2,3,4};	//North, East, South, West
		List<int> randomEdges = new List<int>();
		
		for (int y = 0; y < levelSize; y++)
		{
		for (int x = 0; x < levelSize; x++)
		{
		if (((x < 2 && y < 2) || (x > levelSize - 3  && y > levelSize - 3)))
		{
		//don't put holes or walls at the bottomleft start and finish area
		tileDetailsA[x, y, 0] = (int)Tiles.NoHole;
		tileDetailsB[x, y, 0] = (int)Tiles.NoHole;
		}
		else if (x == 0 || y == 0)
		{
		//put a border tile close to every border, unless there is a bordertile below or to the left 
			if (x == 0 && tileDetailsA[x, y-1, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
			{
			tileDetailsA[x, y, 0] = (int)Tiles.Hole;
			tileDetailsB[x, y, 0] = (int)Tiles.Hole;
			}
			else if (y == 0 && tileDetailsA[x-1, y, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
			{
			tileDetailsA[x, y, 0] = (int)Tiles.Hole;
			}
			else
			{
			tileDetailsA[x, y, 0] = (int)Tiles.NoHole;
			tileDetailsB[x, y, 0] = (int)Tiles.Hole;
			}
		}
		else if (tileDetailsA[x, y - 1, 0] != (int)Tiles.Hole && tileDetailsA[x - 1, y, 0] != (int)Tiles.Hole && Random.Range(0, 100) < floorHoleFrequency)
		{
		tileDetailsA[x, y, 0] = (int)Tiles.Hole;
		tileDetailsB[x, y, 0] = (int)Tiles.Hole;
		}
		else
		{
		tileDetailsA[x, y, 0] = (int)Tiles.NoHole;
		tileDetailsB[x, y, 0] = (int)Tiles.NoHole;
		}
		
		//always make border walls
		if (x == 0)
		{
		tileDetailsA[x, y, 4] = (int)Walls.Wall;
		tileDetailsB[x, y, 4] = (int)Walls.Wall;
		if (addBordersToWallcount) {tileDetailsA[x, y, 5] += 1; tileDetailsB[x, y, 5] += 1;}
		}
		else if (x == levelSize-1)
		{
		tileDetailsA[x, y, 2] = (int)Walls.Wall;
		tileDetailsB[x, y, 2] = (int)Walls.Wall;
		if (addBordersToWallcount) {tileDetailsA[x, y, 5] += 1; tileDetailsB[x, y, 5] += 1;}
		}
		if (y == 0)
		{
		tileDetailsA[x, y, 3] = (int)Walls.Wall;
		tileDetailsB[x, y, 3] = (int)Walls.Wall;
		if (addBordersToWallcount) {tileDetailsA[x, y, 5] += 1; tileDetailsB[x, y, 5] += 1;}
		}
		else if (y == levelSize-1)
		{
		tileDetailsA[x, y, 1] = (int)Walls.Wall;
		tileDetailsB[x, y, 1] = (int)Walls.Wall;
		if (addBordersToWallcount) {tileDetailsA[x, y, 5] += 1; tileDetailsB[x, y, 5] += 1;}
		}
		
		//try to add some random walls
		randomEdges.Clear();
		randomEdges.AddRange(wallEdges);
		// The four edges are tried in random order and each at most once per tile. Once a tile
		// reaches maxWallCount, the edges still left are skipped.
		for (int j = 1; j < 5; j++)
		{
			int randomIndex = Random.Range(0, randomEdges.Count);
			int edge = randomEdges[randomIndex];
			randomEdges.RemoveAt(randomIndex);

			if (tileDetailsA[x, y, edge] == (int)Walls.NoWall)
			{
			if (Random.Range(0, 10) < wallFrequency && tileDetailsA[x, y, 5] < maxWallCount)
			{
			switch(edge)
				{
				case 1://North wall
					tileDetailsA[x, y, 1] = (int)Walls.Wall;
					tileDetailsA[x, y, 5]++; //Wallcount+1
					// The top row has no tile above it to mirror the wall into. Its North edge is
					// the border.
					if (y < levelSize - 1)
					{
					tileDetailsA[x, y + 1, 3] = (int)Walls.Wall;
					tileDetailsA[x, y + 1, 5]++; //Wallcount+1
					}
				break;
				case 2://East wall
					tileDetailsA[x, y, 2] = (int)Walls.Wall;
					tileDetailsA[x, y, 5]++; //Wallcount+1
					if (x < levelSize - 1)
					{
					tileDetailsA[x + 1, y, 4] = (int)Walls.Wall;
					tileDetailsA[x + 1, y, 5]++; //Wallcount+1
					}
				break;
				case 3://South wall
					// South is only tried when it is still open. Row 0 already has its border
					// South wall, so y - 1 is never negative. The neighbour's wall count is
					// checked because the neighbour gains a wall too.
					if (tileDetailsA[x, y-1, 5] < maxWallCount)
					{
					tileDetailsA[x, y, 3] = (int)Walls.Wall;
					tileDetailsA[x, y, 5]++; //Wallcount+1
					tileDetailsA[x, y-1, 1] = (int)Walls.Wall;
					tileDetailsA[x, y-1, 5]++; //Wallcount+1
					}
				break;
				case 4://West wall
					// Same rule as South: column 0 already carries its West border wall, so x - 1
					// stays in range.
					if (tileDetailsA[x-1, y, 5] < maxWallCount)
					{
					tileDetailsA[x, y, 4] = (int)Walls.Wall;
					tileDetailsA[x, y, 5]++; //Wallcount+1
					tileDetailsA[x-1, y, 2] = (int)Walls.Wall;
					tileDetailsA[x-1, y, 5]++; //Wallcount+1
					}
				break;
				}//switch

			}//Random.Range < wallFrequency
			}//no Walls A present
						
			if (tileDetailsB[x, y, edge] == (int)Walls.NoWall)
			{
			if (Random.Range(0, 10) < wallFrequency && tileDetailsB[x, y, 5] < maxWallCount)
			{
			switch(edge)
				{
				case 1://North wall
					tileDetailsB[x, y, 1] = (int)Walls.Wall;
					tileDetailsB[x, y, 5]++; //Wallcount+1
					if (y < levelSize - 1)
					{
					tileDetailsB[x, y + 1, 3] = (int)Walls.Wall;
					tileDetailsB[x, y + 1, 5]++; //Wallcount+1
					}
				break;
				case 2://East wall
					tileDetailsB[x, y, 2] = (int)Walls.Wall;
					tileDetailsB[x, y, 5]++; //Wallcount+1
					if (x < levelSize - 1)
					{	
					tileDetailsB[x+1, y, 4] = (int)Walls.Wall;
					tileDetailsB[x+1, y, 5]++; //Wallcount+1
					}
				break;
				case 3://South wall
					if (tileDetailsB[x, y-1, 5] < maxWallCount)
					{
					tileDetailsB[x, y, 3] = (int)Walls.Wall;
					tileDetailsB[x, y, 5]++; //Wallcount+1
					tileDetailsB[x, y-1, 1] = (int)Walls.Wall;
					tileDetailsB[x, y-1, 5]++; //Wallcount+1
					}
				break;
				case 4://West wall
					if (tileDetailsB[x-1, y, 5] < maxWallCount)
					{
					tileDetailsB[x, y, 4] = (int)Walls.Wall;
					tileDetailsB[x, y, 5]++; //Wallcount+1
					tileDetailsB[x-1, y, 2] = (int)Walls.Wall;
					tileDetailsB[x-1, y, 5]++; //Wallcount+1
					}
				break;
				}//switch

			}//Random.Range < wallFrequency
			}//no Walls B present
			
		}//for (int j = 1; j < 5; j++)

		}//for (int x = 0; x < levelSize; x++)
		}//for (int y = 0; y < levelSize; y++)
		
		//Make sure there are no walls around the end area
		tileDetailsB[levelSize-1, levelSize-1, 3] = (int)Walls.NoWall;	//South
		tileDetailsB[levelSize-1, levelSize-1, 4] = (int)Walls.NoWall;	//West
		tileDetailsB[levelSize-2, levelSize-1, 2] = (int)Walls.NoWall;	//East
		tileDetailsB[levelSize-1, levelSize-2, 1] = (int)Walls.NoWall;	//North
		tileDetailsB[levelSize-2, levelSize-1, 3] = (int)Walls.NoWall;	//South
		tileDetailsB[levelSize-1, levelSize-2, 4] = (int)Walls.NoWall;	//West
		tileDetailsB[levelSize-2, levelSize-2, 1] = (int)Walls.NoWall;	//North
		tileDetailsB[levelSize-2, levelSize-2, 2] = (int)Walls.NoWall;	//East
	}//void PlanLevel()

	private void BuildLevel()	//Build The Level upside down
		{
		//[x,y,1-North & 2-East & 3-South & 4-West & 5-WallCount, 6-PathMark]
		GameObject obj;
		Vector3 outerWallScale = new Vector3(1,1.5f,1);
		//reset level rotation and place child prefabs
		floor.transform.rotation = Quaternion.Euler(0,0,0);
		wallsA.transform.rotation = Quaternion.Euler(0,0,0);
		wallsB.transform.rotation = Quaternion.Euler(0,0,0);

		for (int y = 0; y < levelSize; y++)
		{
		for (int x = 0; x < levelSize; x++)
		{			
		// Index (int)Tiles.NoHole is 0, the tile slot.
		if (tileDetailsA[x, y, (int)Tiles.NoHole] == (int)Tiles.NoHole)
		{//place floor tile
		obj = Instantiate(floorTile, new Vector3(x, 0, y), Quaternion.Euler(0,0,0));
		obj.transform.SetParent(floor.transform);
		}
		else
		{//place hole tile
		obj = Instantiate(floorHoleBonus, new Vector3(x, 0, y), Quaternion.Euler(0,0,0));
		obj.transform.SetParent(floor.transform);		
		}
		
		floorList.Add(obj);
		floorMeshList.Add(obj.transform.GetChild(0));
		
		for (int i = 1; i < 5; i++)
		{
		if (tileDetailsA[x, y, i] == (int)Walls.Wall)
		{
		switch(i)
			{
			case 1://North wall
			// Only North and East walls are built. The South and West edges are the same walls
			// stored on the neighbouring tile. Border edges are skipped because the outer wall
			// pieces cover them.
			if (y < levelSize - 1)
			{
			obj = Instantiate(wallA, new Vector3(x, 0, y), Quaternion.Euler(0,0,0));
			obj.transform.SetParent(wallsA.transform);
			// Layer 10 is used for the active side and 8 for the other side. FlipLevel swaps these
			// when the player changes side.
			obj.layer = 10;
			obj.transform.localScale = outerWallScale;
			wallsAList.Add(obj);
			}
			break;
			case 2://East wall
			if (x < levelSize - 1)
			{
			obj = Instantiate(wallA, new Vector3(x, 0, y), Quaternion.Euler(0,90,0));
			obj.transform.SetParent(wallsA.transform);
			obj.layer = 10;
			obj.transform.localScale = outerWallScale;
			wallsAList.Add(obj);
			}
			break;
			case 3://South wall
			
			break;
			case 4://West wall
			
			break;
			}//switch

		}//is Wall A
		if (tileDetailsB[x, y, i] == (int)Walls.Wall)
		{
		switch(i)
			{
			case 1://North wall
			if (y < levelSize - 1)
			{
			// Side B walls sit lower so that, after SetLevelUpright, they stand on the opposite
			// face of the floor.
			obj = Instantiate(wallB, new Vector3(x, -0.625f, y), Quaternion.Euler(0,0,0));
			obj.transform.SetParent(wallsB.transform);
			obj.layer = 8;
			obj.transform.localScale = outerWallScale;
			wallsBList.Add(obj);
			}
			break;
			case 2://East wall
			if (x < levelSize - 1)
			{
			obj = Instantiate(wallB, new Vector3(x, -0.625f, y), Quaternion.Euler(0,90,0));
			obj.transform.SetParent(wallsB.transform);
			obj.layer = 8;
			obj.transform.localScale = outerWallScale;
			wallsBList.Add(obj);
			}
			break;
			case 3://South wall

			break;
			case 4://West wall

			break;
			}//switch

		}//is Wall B

		}//for (int i = 1; i < 5; i++)

		}//for (int x = 0; x < levelSize; x++)
		}//for (int y = 0; y < levelSize; y++)

		// Outer walls are built only once and reused on later constructs.
		if (outerWallsAParent.childCount == 0)
		{
		for (int i = 0; i < 4; i++)
		{
		if (i == 0)
		{
		obj = Instantiate(wallA, new Vector3(levelCenter, 0, 0), Quaternion.Euler(0, 180, 0));	//part of walls
		}
		else if (i == 1)
		{
		obj = Instantiate(wallA, new Vector3(-1, 0, levelCenter), Quaternion.Euler(0, 90, 0));	//part of walls
		}
		else if (i == 2)
		{
		obj = Instantiate(wallA, new Vector3(levelSize, 0, levelCenter), Quaternion.Euler(0, 270, 0));	//part of walls
		}
		else
		{
		obj = Instantiate(wallA, new Vector3(levelCenter, 0, levelSize), Quaternion.Euler(0, 180, 0));	//part of walls
		}
		// This stretches one wall piece across the full edge. Size 13 gives 0.83333 * 13 + 0.16667
		// ≈ 11 units in local scale.
		obj.transform.localScale = new Vector3(0.83333f * levelSize + 0.16667f, 1, 1);
		obj.transform.SetParent(outerWallsAParent.transform);
		}		
		outerWallsAParent.transform.localScale = outerWallScale;
		}
		if (outerWallsBParent.childCount == 0)
		{
		for (int i = 0; i < 4; i++)
		{
		if (i == 0)
		{
		obj = Instantiate(wallB, new Vector3(levelCenter, -0.4166f, 0), Quaternion.Euler(0, 180, 0));	//part of walls
		}
		else if (i == 1)
		{
		obj = Instantiate(wallB, new Vector3(-1, -0.4166f, levelCenter), Quaternion.Euler(0, 90, 0));	//part of walls
		}
		else if (i == 2)
		{
		obj = Instantiate(wallB, new Vector3(levelSize, -0.4166f, levelCenter), Quaternion.Euler(0, 270, 0));	//part of walls
		}
		else
		{
		obj = Instantiate(wallB, new Vector3(levelCenter, -0.4166f, levelSize), Quaternion.Euler(0, 180, 0));	//part of walls
		}
		obj.transform.localScale = new Vector3(0.83333f * levelSize + 0.16667f, 1, 1);
		obj.transform.SetParent(outerWallsBParent.transform);
		}
		outerWallsBParent.transform.localScale = outerWallScale;		
		for (int i = 0; i < 4; i++)
		{
		outerWallsBParent.transform.GetChild(i).gameObject.layer = 8;
		}
		}
		// The bounding colliders are added to this object once and kept across rebuilds. Adding
		// them again would stack extra BoxComponents. They are zero-thick planes at z = -0.75 and
		// z = 0.75, one in front of each side.
		if (playfieldBounds[0] == null)
		{
		for (int i = 0; i < 2; i++)
		{//set the bounding box playing field so the ball doesnt get launched away
		playfieldBounds[i] = gameObject.AddComponent<BoxCollider>();
		playfieldBounds[i].size = new Vector3(levelSize, levelSize, 0);
		playfieldBounds[i].material = allZero;
		}
		
		playfieldBounds[0].center = new Vector3(levelCenter, levelCenter, -.75f);
		playfieldBounds[1].center = new Vector3(levelCenter, levelCenter, 0.75f);
		}
		}//void BuildLevel()	
		
	private void SetLevelUpright()
		{
		//Flip level upright
		floor.transform.rotation = Quaternion.Euler(-90, 0, 0);
		wallsA.transform.rotation = Quaternion.Euler(-90, 0, 0);
		wallsB.transform.rotation = Quaternion.Euler(-90, 0, 0);
		outerWallsAParent.transform.rotation = Quaternion.Euler(-90, 0, 0);
		outerWallsBParent.transform.rotation = Quaternion.Euler(-90, 0, 0);
		}
	private void FixLevel()
	{//[x,y,1-North & 2-East & 3-South & 4-West & 5-WallCount, 6-PathMark]
	//open up tiles that can't be reached
	int x, y, mirrorX, mirrorY;
	for (y = 0; y < levelSize; y++)
		{
		for (x = 0; x < levelSize; x++)
		{
		// In tileDetails index 6, 0 means unreached, 1 means reached but not yet expanded, and 2
		// means expanded. A tile still at 0 after marking has no open path from the start, so one
		// of its walls is removed.
		if (tileDetailsA[x, y, 6] == 0)
			{//open tile A
			tileDetailsA[x, y, 6] = 1;
			//switch off the wall near the path
			if (x == 0)
			{
			// Column 0 has no West neighbour, so the tile is opened to the South. Tiles (0,0) and
			// (0,1) are marked reached first, so y - 1 is never negative here.
			tileDetailsA[x, y, 3] = (int)Walls.NoWall;	//South
			tileDetailsA[x, y - 1, 1] = (int)Walls.NoWall;	//North
			}
			else
			{
			tileDetailsA[x, y, 4] = (int)Walls.NoWall;	//West
			tileDetailsA[x - 1, y, 2] = (int)Walls.NoWall;	//East
			}
		// Reachability is recomputed after every opened wall. A single opening can connect many
		// unreached tiles, and those must not be opened again.
		MarkTilesA();
		}
		//Coordinates of exact opposite side
		mirrorX = levelSize - 1 - x; //tile line x
		mirrorY = levelSize - 1 - y; //tile line y			
		 //do the same for the other side of the level
		if (tileDetailsB[mirrorX, mirrorY, 6] == 0)
			{//open tile B
			tileDetailsB[mirrorX, mirrorY, 6] = 1;
			//switch off the wall near the path
			if (mirrorX == levelSize - 1)
			{//Doesnt have anything to do with levelcenter, but mirroring tiles from one side to the other
				if (mirrorY == levelSize - 1)
				{
				tileDetailsB[mirrorX, mirrorY, 3] = (int)Walls.NoWall;	//South
				tileDetailsB[mirrorX, mirrorY - 1, 1] = (int)Walls.NoWall;	//North
				}
				else
				{
				tileDetailsB[mirrorX, mirrorY, 1] = (int)Walls.NoWall;	//North
				tileDetailsB[mirrorX, mirrorY + 1, 3] = (int)Walls.NoWall;	//South
				}
			}
			else
			{
				tileDetailsB[mirrorX, mirrorY, 2] = (int)Walls.NoWall;	//East
				tileDetailsB[mirrorX + 1, mirrorY, 4] = (int)Walls.NoWall;	//West
			}
			MarkTilesB();
		}
		}//for (int x = 0; x < levelSize; x++)
		}//for (int y = 0; y < levelSize; y++)		
	}//void FixLevel()
	
	private void MarkTilesA()
	{
	//repeated passes to mark all tiles that can be reached from bottomleft.
	//6-PATH is actually used
	int oldPathCount = -1, pathCount = 0;

	//Initial
	if (tileDetailsA[0, 0, 6] == 0)
	{
	tileDetailsA[0, 0, 6] = 1;
	}

	int passCount = 0;
	// The loop repeats passes until a pass adds no new tile. Tiles found early in a pass are
	// expanded in that same pass, so most grids settle in a few passes.
	while (pathCount > oldPathCount)
	{
	passCount++;
	oldPathCount = pathCount;
	for (int y = 0; y < levelSize; y++)
	{
	for (int x = 0; x < levelSize; x++)
	{
	if (tileDetailsA[x, y, 6] == 1)
	{			
		tileDetailsA[x, y, 6] = 2;
		if (tileDetailsA[x, y, 1] == (int)Walls.NoWall && tileDetailsA[x, y + 1, 6] == 0)
		{//high  or higher
		tileDetailsA[x, y + 1, 6] =1;
		pathCount++;
		}
		if (tileDetailsA[x, y, 2] == (int)Walls.NoWall && tileDetailsA[x + 1, y, 6] == 0)
		{//to the right
		tileDetailsA[x + 1, y, 6] =1;
		pathCount++;
		}
		if (tileDetailsA[x, y, 3] == (int)Walls.NoWall && tileDetailsA[x, y - 1, 6] == 0)
		{//low or lower
		tileDetailsA[x, y - 1, 6] =1;
		pathCount++;
		}
		if (tileDetailsA[x, y, 4] == (int)Walls.NoWall && tileDetailsA[x - 1, y, 6] == 0)
		{//to the left
		tileDetailsA[x - 1, y, 6] =1;
		pathCount++;
		}
		//if this tile has a hole to B, mark it
		if (tileDetailsA[x, y, (int)Tiles.NoHole] == 1)
		{
		if (tileDetailsA[x, y, 1] == 1 || tileDetailsA[x, y, 2] == 1 || tileDetailsA[x, y, 3] == 1 || tileDetailsA[x, y, 4] == 1)
		{
		if (!madeContact && tileDetailsB[x, y, 6] != 0)
		{//Includes B marked 2
		madeContact = true;
		}
		else if (madeContact && tileDetailsB[x, y, 6] == 0)
		{
		tileDetailsB[x, y, 6] = 1;
		}
		}
		}
	}
	else if (tileDetailsA[x, y, 6] == 0)
	{
	if (y < levelSize - 1 && tileDetailsA[x, y + 1, 6] != 0 && tileDetailsA[x, y, 1] == 0)
	{//high  or higher
	tileDetailsA[x, y, 6] =1;
	pathCount++;
	}
	else if (x < levelSize - 1 && tileDetailsA[x + 1, y, 6] != 0 && tileDetailsA[x, y, 2] == 0)
	{//to the right
	tileDetailsA[x, y, 6] =1;
	pathCount++;
	}
	else if (y > 0 && tileDetailsA[x, y - 1, 6] != 0 && tileDetailsA[x, y, 3] == 0)
	{//low or lower
	tileDetailsA[x, y, 6] =1;
	pathCount++;
	}
	else if (x > 0 && tileDetailsA[x - 1, y, 6] != 0 && tileDetailsA[x, y, 4] == 0)
	{//to the left
	tileDetailsA[x, y, 6] =1;
	pathCount++;
	}
	}
	}//for x
	}//for y
	// This caps the loop at 100 passes so marking always ends. Tiles still at 0 after this are
	// handled by FixLevel opening more walls.
	if (passCount == 100)
	{break;}	
	}//while pathCount > oldPathCount
	}//void MarkTilesA()
	
	//Copied from A, starting at the top right and going down
	private void MarkTilesB()
	{	
	int oldPathCount = -1, pathCount = 0;

	//Initial 1
	if (tileDetailsB[levelSize-1, levelSize-1, 6] == 0)
	{
	tileDetailsB[levelSize-1, levelSize-1, 6] = 1;
	}
	int passCount = 0;
	while (pathCount > oldPathCount)
	{
	passCount++;
	oldPathCount = pathCount;
	for (int y = levelSize - 1; y >= 0; y--)
	{
	for (int x = levelSize - 1; x >= 0; x--)
	{
	if (tileDetailsB[x, y, 6] == 1)
	{			
		tileDetailsB[x, y, 6] = 2;
		if (tileDetailsB[x, y, 1] == (int)Walls.NoWall && tileDetailsB[x, y + 1, 6] == 0)
		{//high  or higher
		tileDetailsB[x, y + 1, 6] =1;
		pathCount++;
		}
		if (tileDetailsB[x, y, 2] == (int)Walls.NoWall && tileDetailsB[x + 1, y, 6] == 0)
		{//to the right
		tileDetailsB[x + 1, y, 6] =1;
		pathCount++;
		}
		if (tileDetailsB[x, y, 3] == (int)Walls.NoWall && tileDetailsB[x, y - 1, 6] == 0)
		{//low or lower
		tileDetailsB[x, y - 1, 6] =1;
		pathCount++;
		}
		if (tileDetailsB[x, y, 4] == (int)Walls.NoWall && tileDetailsB[x - 1, y, 6] == 0)
		{//to the left
		tileDetailsB[x - 1, y, 6] =1;
		pathCount++;
		}
		//if this tile has a hole to A, mark it
		if (tileDetailsA[x, y, (int)Tiles.NoHole] == 1)
		{
		if (tileDetailsB[x, y, 1] == 1 || tileDetailsB[x, y, 2] == 1 || tileDetailsB[x, y, 3] == 1 || tileDetailsB[x, y, 4] == 1)
		{
		if (!madeContact && tileDetailsA[x, y, 6] != 0)
		{//Includes A marked 2
		madeContact = true;
		}
		else if (madeContact && tileDetailsA[x, y, 6] == 0)
		{
		tileDetailsA[x, y, 6] = 1;
		}
		}
		}
	}


	else if (tileDetailsB[x, y, 6] == 0)
	{
	if (y > 0 && tileDetailsB[x, y - 1, 6] != 0 && tileDetailsB[x, y, 3] == 0)
	{//low or lower
	tileDetailsB[x, y, 6] =1;
	pathCount++;
	}
	else if (x < levelSize - 1 && tileDetailsB[x + 1, y, 6] != 0 && tileDetailsB[x, y, 2] == 0)
	{//to the right
	tileDetailsB[x, y, 6] =1;
	pathCount++;
	}
	else if (x > 0 && tileDetailsB[x - 1, y, 6] != 0 && tileDetailsB[x, y, 4] == 0)
	{//to the left
	tileDetailsB[x, y, 6] =1;
	pathCount++;
	}					
	else if (y < levelSize - 1 && tileDetailsB[x, y + 1, 6] != 0 && tileDetailsB[x, y, 1] == 0)
	{//high  or higher
	tileDetailsB[x, y, 6] =1;
	pathCount++;
	}

	}
	}//for x
	}//for y
	if (passCount == 100)
	{
	Debug.Log("whileloop b break");
	break;}	
	}//while pathCount > oldPathCount
	}//void MarkTilesB()

	private void PlanPickups()
		{
		int pickups_100, pickups_500;
		float chance;
		int frequency;//after x tiles a pickup
				
		// Integer division runs before the float division. Easy gives 4100 / 500 = 8, then 8 /
		// 1.15 ≈ 6.96, so 6 pickups of 500. The remaining 1100 becomes 11 pickups of 100.
		pickups_500 = (int)(totalPickupValue / 500 / 1.15f);
		pickups_100 = (totalPickupValue - (pickups_500 * 500)) / 100; //points needed (times 100)
		// Simplifies to pickups_500 / (pickups_500 + pickups_100), so the 500 share is 6 / 17 ≈
		// 0.35 on Easy. It divides by zero if pickups_500 is 0, which none of the difficulty
		// settings produce.
		chance = 1 / (((float)pickups_500 + (float)pickups_100) / (float)pickups_500); //formula to determine chance for x to be a 500
		// Percent chance that a free tile gets a pickup on one sweep. On Easy, 169 / 17 = 9, then
		// 9 / 2 = 4 with integer math. Sweeps repeat until every pickup is placed, so this only
		// sets how spread out they are.
		frequency = (levelSize * levelSize) / (pickups_100 + pickups_500) / 2;

		int i, j, dir;
		dir = 1;
		j = 0;
		i = 0;
		do
		{
		for (i = (dir == 1 ? 0 : levelSize - 1); i < levelSize && i > -1; i += dir)
		{
		for (j = (dir == 1 ? 0 : levelSize - 1); j < levelSize && j > -1; j += dir)
		{				
		if (tileDetailsA[j, i, 0] == (int)Tiles.NoHole)
		{//Tile A has no hole
		//skip the start and end area
		if (j < 2 && i < 2 || i > levelSize - 3  && j > levelSize - 3)
		{}
		else if (Random.Range(0,100) < frequency)
		{//add a pickup to the tile
		if (Random.Range(0f, 1f) < chance)
		{//add 500 pickup
		if (pickups_500 > 0)
		{
		if (Random.Range(0,2) == 0 && tileDetailsA[j, i, 7] == 0)
		{
		tileDetailsA[j, i, 7] = 3;
		pickups_500--;
		}
		else if (tileDetailsB[j, i, 7] == 0)
		{
		tileDetailsB[j, i, 7] = 3;
		pickups_500--;
		}
		}
		}
		else
		{//add 100 pickup
		if (pickups_100 > 0)
		{
		if (Random.Range(0,2) == 0 && tileDetailsA[j, i, 7] == 0)
		{
		tileDetailsA[j, i, 7] = 2;
		pickups_100--;
		}
		else if (tileDetailsB[j, i, 7] == 0)
		{
		tileDetailsB[j, i, 7] = 2;
		pickups_100--;
		}
		}
		}//add 100 or 500 pickup
		}		
		}//if pos present, check where to put it
		}//for j
		}//for i
		// After a forward sweep both loop indices end at levelSize, and after a backward sweep
		// both end at -1. The next sweep runs the other way and starts from the last valid index,
		// so early rows are not always filled first.
		if (i == levelSize && j == levelSize)
		{
		dir = -1;
		i--;
		j--;	
		}
		else if (i == -1 && j == -1)
		{
		dir = 1;
		i++;
		j++;
		}
		}
		while(pickups_500 + pickups_100 > 0);
		}
	private void PlacePickUps()
		{
		//Use tiledetail to place pickups
		//tileDetails 7 100:2 500:3
		GameObject obj = null;
		pickupsAList.Clear();
		pickupsBList.Clear();
		// The total is recomputed from what was actually placed and reported to LevelManager.
		// ResetLevel relies on this after destroying the old pickups.
		totalPickupValue = 0;
		for (int y = 0; y < levelSize; y++)
		{
		for (int x = 0; x < levelSize; x++)
		{
		
		if(tileDetailsA[x, y, 7] != 0)
		{
		int id = tileDetailsA[x, y, 7];
		switch (id)
			{
			case 2:
			// Side A pickups sit at z = -0.6 and side B pickups at z = +0.6, one on each face of
			// the floor.
			obj = Instantiate(points100, new Vector3(x, y, -.6f), new Quaternion());
			totalPickupValue+=100;
			break;
			case 3:
			obj = Instantiate(points500, new Vector3(x, y, -.6f), new Quaternion());
			totalPickupValue+=500;
			break;
			}
		obj.GetComponent<ParticleSystem>().Play();
		obj.transform.SetParent(levelPickupsA.transform);
		pickupsAList.Add(obj);
		}
		if(tileDetailsB[x, y, 7] != 0)
		{
		int id = tileDetailsB[x, y, 7];
		switch (id)
			{
			case 2:
			obj = Instantiate(points100, new Vector3(x, y, .6f), new Quaternion());
			totalPickupValue+=100;
			break;
			case 3:
			obj = Instantiate(points500, new Vector3(x, y, .6f), new Quaternion());
			totalPickupValue+=500;
			break;
			}
		var main = obj.GetComponent<ParticleSystem>().main;
		main.startRotationX = Mathf.PI; //this is such a weird issue!
		main.startRotationY = Mathf.PI/4;
		obj.GetComponent<ParticleSystem>().Play();
		obj.transform.SetParent(levelPickupsB.transform);
		pickupsBList.Add(obj);
		}

		}
		}
		LevelManager.INSTANCE.TotalPickupValue = totalPickupValue;
		}
	private void PlaceFinish()
		{
		finish.transform.position = new Vector3(levelSize - 1,levelSize - 1, 0);
		finish.transform.position += new Vector3(0, 0, 0.115f);
		finish.transform.rotation = Quaternion.Euler(0, 0, 0);
		}
	public void FlipLevel(bool playerOnSideA)
	{
	if (playerOnSideA)
	{
	//set wallB layer so player only collides with wallA
	for (int i = 0; i < wallsBList.Count; i++)
	{
	wallsBList[i].layer = 8;
	}
	for (int i = 0; i < 4; i++)
	{//outerwalls 
	outerWallsBParent.transform.GetChild(i).gameObject.layer = 8;
	}
	for (int i = 0; i < wallsAList.Count; i++)
	{
	wallsAList[i].layer = 10;
	}
	for (int i = 0; i < 4; i++)
	{//outerwalls 
	outerWallsAParent.transform.GetChild(i).gameObject.layer = 10;
	}
	
	
	//bonus floor tiles, set the floormesh rotation to -90 on x
	for (int i = 0; i < floorMeshList.Count; i++)
	{
	// Side A sets an absolute rotation. Side B below rotates relative to the current rotation, so
	// repeated flips to B add up.
	floorMeshList[i].rotation = Quaternion.Euler(-90, 0, 0);
	}
	}
	else
	{
	for (int i = 0; i < wallsAList.Count; i++)
	{
	wallsAList[i].layer = 8;
	}
	for (int i = 0; i < 4; i++)
	{//outerwalls 
	outerWallsAParent.transform.GetChild(i).gameObject.layer = 8;
	}
	for (int i = 0; i < wallsBList.Count; i++)
	{
	wallsBList[i].layer = 10;
	}
	for (int i = 0; i < 4; i++)
	{//outerwalls 
	outerWallsBParent.transform.GetChild(i).gameObject.layer = 10;
	}
	
	//bonus floor tiles, flip them upside down by rotating the floormesh 180 on z
	for (int i = 0; i < floorMeshList.Count; i++)
	{
	floorMeshList[i].Rotate(Vector3.forward, 180);
	}
	}
	}//FlipLevel
	public IEnumerator CloseHole(Collider holeCollider)
	{
		// The hole is made solid for 3 seconds, then it becomes a trigger again. The effect is
		// removed 0.5 seconds later. Both are checked first because the level may have been
		// destroyed in the meantime.
		ParticleSystem particle = Instantiate(closeHole, holeCollider.transform.position, new Quaternion());
		holeCollider.isTrigger = false;
		yield return seconds3;
		if (holeCollider)
		{
			holeCollider.isTrigger = true;
		}
		yield return secondsDot5;
		if (particle)
		{
			Destroy(particle.gameObject);
		}
	}
	public void ResetLevel()
	{
		for (int i = 0; i < pickupsAList.Count; i++)
		{
		Destroy(pickupsAList[i]);
		}
		for (int i = 0; i < pickupsBList.Count; i++)
		{
		Destroy(pickupsBList[i]);
		}	
		PlacePickUps();	
	}
	public void DestroyLevel()
	{
		tileDetailsA = null;
		tileDetailsB = null;
		madeContact = false;
		
		// floorList and floorMeshList are always filled together, so their counts match.
		for (int i = 0; i < floorMeshList.Count; i++)
		{
		Destroy(floorList[i]);
		}
		floorList.Clear();
		floorMeshList.Clear();

		for (int i = 0; i < wallsAList.Count; i++)
		{
		Destroy(wallsAList[i]);
		}
		wallsAList.Clear();
		for (int i = 0; i < wallsBList.Count; i++)
		{
		Destroy(wallsBList[i]);
		}
		wallsBList.Clear();
		for (int i = 0; i < pickupsAList.Count; i++)
		{
		Destroy(pickupsAList[i]);
		}
		pickupsAList.Clear();
		for (int i = 0; i < pickupsBList.Count; i++)
		{
		Destroy(pickupsBList[i]);
		}
		pickupsBList.Clear();
	}
	}
