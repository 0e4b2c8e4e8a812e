using UnityEngine;

namespace GameHost
{
	public static partial class GameScene
	{
		// The flat board is 13 tiles on every difficulty; bonus level A floats this high above it.
		private const int DoubleSidedSize = 13, DoubleSidedCenter = 6, BonusLevelHeight = 5;

		/// <summary>
		/// DoubleSided: LevelDoubleSided lays one floor with walls above it (face A) and below it
		/// (face B), pickups and trampolines; the lift in the centre goes up to bonus level A, and
		/// the exits in the middle of each edge of face B lead out to the ring of bonus level B.
		/// </summary>
		private static void DoubleSided()
		{
			GameObject level = Make.Object("Level", null);
			GameObject floor = Make.Object("Floor", level.transform, typeof(BoxCollider));
			floor.layer = 10;
			GameObject finish = Finish();

			LevelDoubleSided generator = level.AddComponent<LevelDoubleSided>();
			GameObject outerWallA = Wall("Level Wall Outer A", 1.2f, 0.55f);
			outerWallA.layer = 10;
			generator.Set("floorTile", TwoSidedTile())
				.Set("floorHole", FloorHole(true))
				.Set("wallA0", Wall("Level Wall A_0", 1f, 0.5f))
				.Set("wallA1", Wall("Level Wall A_1", 1f, 0.5f))
				.Set("wallA2", Wall("Level Wall A_2", 1f, 0.5f))
				.Set("wallA3", Wall("Level Wall A_3", 1f, 0.5f))
				.Set("wallB0", Wall("Level Wall B_0", 1f, 0.5f))
				.Set("wallB1", Wall("Level Wall B_1", 1f, 0.5f))
				.Set("wallB2", Wall("Level Wall B_2", 1f, 0.5f))
				.Set("wallB3", Wall("Level Wall B_3", 1f, 0.5f))
				.Set("wallAOuter", outerWallA)
				.Set("wallBOuter", Wall("Level Wall Outer B", 1.2f, 0.55f))
				.Set("levelPickupsA", Make.Object("Pickups A", level.transform))
				.Set("levelPickupsB", Make.Object("Pickups B", level.transform))
				.Set("trampolinParentA", Make.Object("Trampolines A", level.transform))
				.Set("trampolinParentB", Make.Object("Trampolines B", level.transform))
				.Set("floor", floor)
				.Set("wallsA", Make.Object("Walls A", level.transform))
				.Set("wallsB", Make.Object("Walls B", level.transform))
				.Set("outerWallsAParent", Make.Object("Outer Walls A", level.transform).transform)
				.Set("outerWallsBParent", Make.Object("Outer Walls B", level.transform).transform)
				.Set("finish", finish)
				.Set("closeHole", Engine.MakePrefab(Particle("Close Hole PFX", null)).GetComponent<ParticleSystem>())
				.Set("points100", Pickup("Points100"))
				.Set("points500", Pickup("Points500"))
				.Set("trampolin", Trampoline());

			// Bonus level A: its trigger, spread over the board at the height of its path, fades
			// the path in when the lift brings the ball up through it and out when the ball drops.
			GameObject bonusA = Make.Object("Bonus Level A", null, typeof(BoxCollider));
			bonusA.tag = "BonusLvlA";
			bonusA.GetComponent<BoxCollider>().isTrigger = true;
			BonusLevelA bonusLevelA = bonusA.AddComponent<BonusLevelA>();
			bonusLevelA.Set("bonusLevelA", bonusA)
				.Set("floorTileBonusA", BonusTile("Floor Tile Bonus A", -0.05f))
				.Set("bonusLevelAPickUps", Make.Object("Bonus Level A Pickups", bonusA.transform))
				.Set("scoreMulti2x", Pickup("ScoreMulti2x"));

			// Bonus level B: a ring around face B; its trigger above the board catches a ball
			// that falls off the ring (upward, as side B pulls).
			GameObject bonusB = Make.Object("Bonus Level B", null, typeof(BoxCollider));
			bonusB.tag = "BonusLvlB";
			bonusB.GetComponent<BoxCollider>().isTrigger = true;
			BonusLevelB bonusLevelB = bonusB.AddComponent<BonusLevelB>();
			bonusLevelB.Set("bonusLevelB", bonusB)
				.Set("floorTileBonusB", BonusTile("Floor Tile Bonus B", 0f))
				.Set("bonusLevelBExit", BonusLevelBExit())
				.Set("bonusLevelBPickUps", Make.Object("Bonus Level B Pickups", bonusB.transform))
				.Set("points500", Pickup("Points500"));

			// Across each exit of face B: leaving it outward puts the ball on bonus level B, and
			// the camera loose; leaving it inward brings both back.
			foreach (Vector3 edge in new[] { Vector3.back, Vector3.forward, Vector3.left, Vector3.right })
			{
				GameObject clamp = Make.Object("CameraClampTrigger", null, typeof(BoxCollider));
				clamp.transform.position = new Vector3(DoubleSidedCenter, -0.3f, DoubleSidedCenter) + edge * (DoubleSidedCenter + 0.5f);
				BoxCollider trigger = clamp.GetComponent<BoxCollider>();
				trigger.isTrigger = true;
				trigger.size = edge.x == 0f ? new Vector3(1.3f, 0.4f, 1f) : new Vector3(1f, 0.4f, 1.3f);
			}

			managerFields["levelDoubleSided"] = generator;
			managerFields["bonusLvlA"] = bonusLevelA;
			managerFields["bonusLvlB"] = bonusLevelB;
			managerFields["bonusLevelHeight"] = BonusLevelHeight;
			managerFields["finishParticle"] = finish.GetComponent<ParticleSystem>();
		}

		/// <summary>
		/// DoubleSidedPlus: LevelDoubleSidedBonus builds the board flat, face A up, and stands it
		/// upright facing the camera, face B behind; its walls hold the ball on either face.
		/// </summary>
		private static void DoubleSidedPlus()
		{
			GameObject level = Make.Object("Level", null);
			GameObject floor = Make.Object("Floor", level.transform, typeof(BoxCollider));
			floor.layer = 10;
			GameObject finish = Finish(0f);

			// The walls stand in the gap between the board and the bounds in front of each face:
			// A's above the flat board, B's below it. They are as thick as they overlap, so that
			// the ball rolls along a wall past the ends of the walls across it, and the outer walls
			// close the corners.
			GameObject wallA = Wall("Level Wall A", 1.2f, 0.5f, 0.2f);
			wallA.layer = 10;
			GameObject wallB = Wall("Level Wall B", 1.2f, 0.5f, 0.2f);
			wallB.layer = 10;
			wallB.GetComponent<BoxCollider>().center = new Vector3(0f, 1f / 6f, 0.5f);

			LevelDoubleSidedBonus generator = level.AddComponent<LevelDoubleSidedBonus>();
			generator.Set("floorTile", TwoSidedTile())
				.Set("floorHoleBonus", FloorHole(true))
				.Set("wallA", wallA)
				.Set("wallB", wallB)
				.Set("levelPickupsA", Make.Object("Pickups A", level.transform))
				.Set("levelPickupsB", Make.Object("Pickups B", level.transform))
				.Set("floor", floor)
				.Set("wallsA", Make.Object("Walls A", level.transform))
				.Set("wallsB", Make.Object("Walls B", level.transform))
				.Set("finish", finish)
				.Set("outerWallsAParent", Make.Object("Outer Walls A", level.transform).transform)
				.Set("outerWallsBParent", Make.Object("Outer Walls B", level.transform).transform)
				.Set("closeHole", Engine.MakePrefab(Particle("Close Hole PFX", null)).GetComponent<ParticleSystem>())
				.Set("points100", Pickup("Points100"))
				.Set("points500", Pickup("Points500"))
				.Set("allZero", new PhysicMaterial { name = "All Zero" });

			managerFields["levelDoubleSidedBonus"] = generator;
			managerFields["finishParticle"] = finish.GetComponent<ParticleSystem>();
		}

		/// <summary>A floor tile of a two-sided board: the floor's collider carries the ball, the mesh (child 0) is turned to the face in play.</summary>
		private static GameObject TwoSidedTile()
		{
			GameObject tile = Make.Object("Floor Tile A", null);
			tile.layer = 10;
			GameObject mesh = Make.Object("Floor Tile Mesh", tile.transform, typeof(MeshRenderer));
			mesh.layer = 10;
			mesh.GetComponent<MeshRenderer>().material = Assets.WallB;
			return Engine.MakePrefab(tile);
		}

		/// <summary>A tile of a bonus level, carrying the ball on its top (A, above the board) or on both faces (B, around it).</summary>
		private static GameObject BonusTile(string name, float center)
		{
			GameObject tile = Make.Object(name, null, typeof(MeshRenderer), typeof(BoxCollider));
			tile.GetComponent<MeshRenderer>().material = Assets.WallB;
			BoxCollider box = tile.GetComponent<BoxCollider>();
			box.center = new Vector3(0f, center, 0f);
			box.size = new Vector3(1f, 0.1f, 1f);
			return Engine.MakePrefab(tile);
		}

		/// <summary>A trampoline: a trigger on the face it is turned to.</summary>
		private static GameObject Trampoline()
		{
			GameObject trampoline = Make.Object("Trampolin", null, typeof(MeshRenderer), typeof(BoxCollider));
			trampoline.tag = "Trampolin";
			trampoline.GetComponent<MeshRenderer>().material = Assets.Accent;
			BoxCollider trigger = trampoline.GetComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.center = new Vector3(0f, 0.15f, 0f);
			trigger.size = new Vector3(0.6f, 0.2f, 0.6f);
			return Engine.MakePrefab(trampoline);
		}

		/// <summary>An exit of face B to bonus level B: a trigger on the edge tile under the board, and its particles.</summary>
		private static GameObject BonusLevelBExit()
		{
			GameObject exit = Make.Object("Bonus Level B Exit", null, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(BoxCollider));
			exit.tag = "BonusLvlBExit";
			BoxCollider trigger = exit.GetComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.center = new Vector3(0f, -0.2f, 0f);
			trigger.size = new Vector3(0.8f, 0.3f, 0.8f);
			return Engine.MakePrefab(exit);
		}
	}
}
