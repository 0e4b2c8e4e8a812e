using UnityEngine;

namespace GameHost
{
	public static partial class GameScene
	{
		/// <summary>
		/// Pathfinder and PathfinderPlus: LevelPathfinder lays tiles and holes under the floor, whose
		/// collider is the playfield, walls under their parents, the x2 pickup and the finish.
		/// </summary>
		private static void Pathfinder()
		{
			GameObject level = Make.Object("Level", null);
			GameObject floor = Make.Object("Floor", level.transform, typeof(BoxCollider));
			floor.layer = 10;

			LevelPathfinder generator = level.AddComponent<LevelPathfinder>();
			Maze(generator, floor, FloorTile(), FloorHole());
			managerFields["levelPathfinder"] = generator;
		}

		/// <summary>
		/// What the maze levels (LevelPathfinder, LevelPursuit, LevelPursuitBonus) name alike: the
		/// tile and hole, the walls under their parents, the x2 pickup and the finish.
		/// </summary>
		private static void Maze(MonoBehaviour generator, GameObject floor, GameObject floorTile, GameObject floorHole)
		{
			Transform level = generator.transform;
			GameObject finish = Finish();
			generator.Set("floorTile", floorTile)
				.Set("floorHole", floorHole)
				.Set("wallA0", Wall("Level Wall A_0", 1f, 0.5f))
				.Set("wallA1", Wall("Level Wall A_1", 1f, 0.5f))
				.Set("wallA2", Wall("Level Wall A_2", 1f, 0.5f))
				.Set("wallA3", Wall("Level Wall A_3", 1f, 0.5f))
				.Set("wallOuter", Wall("Level Wall Outer A", 1.2f, 0.55f))
				.Set("floor", floor)
				.Set("wallsA", Make.Object("Walls A", level))
				.Set("outerWallsParent", Make.Object("Outer Walls", level).transform)
				.Set("finish", finish)
				.Set("throughHolePFX", Engine.MakePrefab(Particle("Through Hole PFX", null)))
				.Set("scoreMulti2x", Pickup("ScoreMulti2x"));
			managerFields["finishParticle"] = finish.GetComponent<ParticleSystem>();
		}

		/// <summary>
		/// A floor tile: art only where the floor's collider carries the ball, solid where the level
		/// opens holes by taking single tiles off the floor layer (Pursuit).
		/// </summary>
		private static GameObject FloorTile(string name = "Floor Tile A", bool solid = false)
		{
			GameObject tile = Make.Object(name, null, typeof(MeshRenderer));
			tile.layer = 10;
			tile.GetComponent<MeshRenderer>().material = Assets.WallB;
			if (solid)
				tile.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 1f);
			return Engine.MakePrefab(tile);
		}

		/// <summary>
		/// A hole: its trigger lets the ball through the floor's collider and onto the rim (child 0,
		/// layer 12 while the ball is inside); leaving it downward is a fall. The hole of a two-sided
		/// board is passed both ways: its trigger lies across the board, its rim is narrow enough for
		/// a ball resting against a wall of the tile to pass, and closed it carries the ball (layer 10).
		/// </summary>
		private static GameObject FloorHole(bool twoSided = false)
		{
			GameObject hole = Make.Object("Floor Hole A", null, typeof(MeshRenderer), typeof(BoxCollider));
			hole.tag = "FloorHole";
			hole.GetComponent<MeshRenderer>().material = Assets.Hole;
			BoxCollider trigger = hole.GetComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.center = twoSided ? Vector3.zero : new Vector3(0, -0.25f, 0);
			trigger.size = new Vector3(0.7f, twoSided ? 0.2f : 0.7f, 0.7f);
			if (twoSided)
				hole.layer = 10;
			GameObject rim = Make.Object("Cutout Colliders", hole.transform);
			rim.layer = 8;
			Rim(rim, twoSided ? 0.05f : 0.15f);
			hole.AddComponent<CutoutColliderTrigger>();
			return Engine.MakePrefab(hole);
		}

		/// <summary>The rim of a tile with a hole: four edges of the given width around the opening.</summary>
		private static void Rim(GameObject rim, float width)
		{
			foreach (Vector3 side in new[] { Vector3.forward, Vector3.back, Vector3.right, Vector3.left })
			{
				BoxCollider edge = rim.AddComponent<BoxCollider>();
				edge.center = side * (0.5f - width / 2f);
				edge.size = side.x == 0f ? new Vector3(1f, 0.1f, width) : new Vector3(width, 0.1f, 1f - 2f * width);
			}
		}

		/// <summary>A wall along a tile's top side (local +z); the generator turns it for the other sides.</summary>
		private static GameObject Wall(string name, float length, float offset, float thickness = 0.1f)
		{
			GameObject wall = Make.Object(name, null, typeof(MeshRenderer), typeof(BoxCollider));
			wall.tag = "Wall";
			wall.GetComponent<MeshRenderer>().material = Assets.WallA;
			BoxCollider box = wall.GetComponent<BoxCollider>();
			box.center = new Vector3(0, 0.25f, offset);
			box.size = new Vector3(length, 0.5f, thickness);
			return Engine.MakePrefab(wall);
		}

		/// <summary>A pickup prefab; the ball knows it by name.</summary>
		private static GameObject Pickup(string name)
		{
			GameObject pickup = Make.Object(name, null, typeof(ParticleSystem), typeof(SphereCollider));
			SphereCollider trigger = pickup.GetComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 0.3f;
			return Engine.MakePrefab(pickup);
		}

		/// <summary>The finish: the ball knows it by name; its particles stop when the level is finished.</summary>
		private static GameObject Finish(float height = 0.25f)
		{
			GameObject finish = Make.Object("Finish", null, typeof(ParticleSystem), typeof(MeshRenderer), typeof(SphereCollider));
			finish.GetComponent<MeshRenderer>().material = Assets.Accent;
			SphereCollider trigger = finish.GetComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 0.3f;
			trigger.center = new Vector3(0, height, 0);
			return finish;
		}
	}
}
