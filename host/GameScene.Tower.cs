using UnityEngine;

namespace GameHost
{
	public static partial class GameScene
	{
		/// <summary>
		/// Tower: LevelTower stacks the floors under the floor object, whose collider is the playfield
		/// of the ball's floor, with walls, pickups, the cut-outs and the finish on the top floor; the
		/// outer walls are the tower cover. CatwalkLevel lays a catwalk halfway up each gap; its
		/// triggers, those of the floor changes and the floor trigger tell the ball's floor.
		/// </summary>
		private static void Tower()
		{
			GameObject level = Make.Object("Level", null);
			GameObject floor = Make.Object("Floor", level.transform, typeof(BoxCollider));
			floor.layer = 10;
			GameObject wallsA = Make.Object("Walls A", level.transform);
			GameObject cover = Make.Object("Tower Cover", level.transform);
			GameObject pickups = Make.Object("Pickups", level.transform);
			GameObject floorChanges = Make.Object("Collider Move Triggers", level.transform);
			floorChanges.tag = "ColliderMoveTrigger";
			GameObject finish = Finish();

			LevelTower generator = level.AddComponent<LevelTower>();
			generator.Set("floorTile", FloorTile())
				.Set("floorTileSpecial", FloorTile("Floor Tile Edge"))
				.Set("floorTileSpecialCorner", FloorTile("Floor Tile Corner"))
				.Set("floorHole", FloorHole())
				.Set("wallA0", Wall("Level Wall A_0", 1f, 0.5f))
				.Set("wallA1", Wall("Level Wall A_1", 1f, 0.5f))
				.Set("wallOuter", Wall("Level Wall Outer A", 1.2f, 0.55f))
				.Set("floorParent", floor)
				.Set("wallsParent", wallsA)
				.Set("outerWallsParent", cover.transform)
				.Set("pickupsParent", pickups)
				.Set("finish", finish)
				.Set("points100", Pickup("Points100"))
				.Set("points500", Pickup("Points500"))
				.Set("colliderMoveTriggersParent", floorChanges)
				.Set("cutoutCollidersPrefab", Cutout());

			GameObject catwalk = Make.Object("Catwalk", null);
			catwalk.tag = "Catwalk";
			GameObject catwalkTiles = Make.Object("Catwalk Tiles", catwalk.transform);
			CatwalkLevel catwalkLevel = catwalk.AddComponent<CatwalkLevel>();
			catwalkLevel.Set("catwalkTile", TowerPlusTile()).Set("catwalkParent", catwalkTiles);

			managerFields["levelTower"] = generator;
			managerFields["catwalkLevel"] = catwalkLevel;
			managerFields["finishParticle"] = finish.GetComponent<ParticleSystem>();
		}

		/// <summary>
		/// A cut-out: the level sizes its trigger over the opening and adds the rim's colliders to
		/// child 0, which is solid (layer 12) only while the ball is inside.
		/// </summary>
		private static GameObject Cutout()
		{
			GameObject cutout = Make.Object("Cutout", null, typeof(BoxCollider));
			cutout.GetComponent<BoxCollider>().isTrigger = true;
			Make.Object("Cutout Colliders", cutout.transform).layer = 8;
			cutout.AddComponent<CutoutColliderTrigger>();
			return Engine.MakePrefab(cutout);
		}
	}
}
