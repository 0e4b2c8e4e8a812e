using UnityEngine;

namespace GameHost
{
	public static partial class GameScene
	{
		/// <summary>
		/// TowerPlus: LevelTowerBonus lays the floors of the ascent, the connector and the descent
		/// under the catwalk parent, its pickups under their own, makes the Ascent, Connector and
		/// Descent triggers itself and moves the finish to the ground landing. The lifts between the
		/// floors come from the shared ElevatorManager.
		/// </summary>
		private static void TowerPlus()
		{
			GameObject level = Make.Object("Level", null);
			GameObject finish = Finish();

			LevelTowerBonus generator = level.AddComponent<LevelTowerBonus>();
			generator.Set("catwalkTile", TowerPlusTile())
				.Set("catwalkParent", Make.Object("Catwalk", level.transform))
				.Set("catwalkPickupsParent", Make.Object("Catwalk Pickups", level.transform))
				.Set("finish", finish)
				.Set("points100", Pickup("Points100"))
				.Set("points500", Pickup("Points500"));

			managerFields["levelTowerBonus"] = generator;
			managerFields["finishParticle"] = finish.GetComponent<ParticleSystem>();
		}

		/// <summary>A catwalk tile, a ramp tile when pitched: one unit square, its top face on the pivot, which the ball's checkpoints stand on.</summary>
		private static GameObject TowerPlusTile()
		{
			GameObject tile = Make.Object("Catwalk Tile", null, typeof(MeshRenderer), typeof(BoxCollider));
			tile.GetComponent<MeshRenderer>().material = Assets.WallB;
			BoxCollider box = tile.GetComponent<BoxCollider>();
			box.center = new Vector3(0f, -0.05f, 0f);
			box.size = new Vector3(1f, 0.1f, 1f);
			return Engine.MakePrefab(tile);
		}
	}
}
