using UnityEngine;

namespace GameHost
{
	public static partial class GameScene
	{
		/// <summary>
		/// Treadmill: LevelTreadmill lays the 2x2 start platform of edged corners, then the path of
		/// single tiles with trampolines and narrow walls as hurdles.
		/// </summary>
		private static void Treadmill()
		{
			GameObject level = Make.Object("Level", null);
			LevelTreadmill generator = level.AddComponent<LevelTreadmill>();
			generator.Set("tileStraight", TrackTile("Tile Straight"))
				.Set("tileStraightEdge1", TrackTile("Tile Straight Edge 1", Vector3.left))
				.Set("tileStraightEdge2", TrackTile("Tile Straight Edge 2", Vector3.left))
				.Set("tileAngle", TrackTile("Tile Angle"))
				.Set("tileAngleEdge", TrackTile("Tile Angle Edge", Vector3.left, Vector3.forward))
				.Set("tileUPiece", TrackTile("Tile U Piece"))
				.Set("trampolinePrefab", Trampoline())
				.Set("wallNarrowPrefab", Wall("Wall Narrow", 1f, 0.5f));

			managerFields["levelTreadmill"] = generator;
		}

		/// <summary>
		/// A tile of the track on the floor layer, with an edge on each given side (local; the
		/// platform's corners turn theirs outward).
		/// </summary>
		private static GameObject TrackTile(string name, params Vector3[] edges)
		{
			GameObject tile = Make.Object(name, null, typeof(MeshRenderer), typeof(BoxCollider));
			tile.layer = 10;
			tile.GetComponent<MeshRenderer>().material = Assets.WallB;
			tile.GetComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 1f);
			foreach (Vector3 side in edges)
			{
				BoxCollider edge = tile.AddComponent<BoxCollider>();
				edge.center = side * 0.475f + Vector3.up * 0.1f;
				edge.size = side.x == 0f ? new Vector3(1f, 0.3f, 0.05f) : new Vector3(0.05f, 0.3f, 1f);
			}
			return Engine.MakePrefab(tile);
		}
	}
}
