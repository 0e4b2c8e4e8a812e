using UnityEngine;

namespace GameHost
{
	public static partial class GameScene
	{
		/// <summary>
		/// Pursuit and PursuitPlus: the level lays a solid floor tile and a closed hole on every tile
		/// and opens a hole by swapping their layers; walls, the x2 pickup and the finish as in
		/// Pathfinder. Pursuit's trail markers are scene objects and it adds trampolines; PursuitPlus
		/// copies its markers for each line of holes. The ball is given after the shared objects.
		/// </summary>
		private static MonoBehaviour Pursuit(bool plus)
		{
			GameObject level = Make.Object("Level", null);
			// The level adds the floor's collider for position checks; on layer 8 the ball passes it.
			GameObject floor = Make.Object("Floor", level.transform);
			floor.layer = 8;
			GameObject preHole = Particle("Pre Hole", null);
			GameObject postHole = Particle("Post Hole", null);
			GameObject pickup = Particle("Post Hole Pickup", postHole.transform);
			pickup.tag = "PostHolePickup";
			pickup.transform.localPosition = new Vector3(0, 0.44f, 0);
			SphereCollider trigger = pickup.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 0.3f;
			pickup.SetActive(false);

			MonoBehaviour generator;
			if (plus)
			{
				generator = level.AddComponent<LevelPursuitBonus>()
					.Set("preHole", Engine.MakePrefab(preHole))
					.Set("postHole", Engine.MakePrefab(postHole));
				managerFields["levelPursuitBonus"] = generator;
			}
			else
			{
				generator = level.AddComponent<LevelPursuit>()
					.Set("preHole", preHole)
					.Set("postHole", postHole)
					.Set("trampoline", Trampoline())
					.Set("trampolineParent", Make.Object("Trampolines", level.transform).transform);
				managerFields["levelPursuit"] = generator;
			}
			Maze(generator, floor, FloorTile(solid: true), PursuitHole());
			return generator;
		}

		/// <summary>
		/// A Pursuit hole: the rim is the hole itself, solid on the open hole layer 12 and passed on
		/// layer 8 while closed. Its child holds the capsule trigger the level enables when it opens
		/// the hole; leaving it downward is a fall.
		/// </summary>
		private static GameObject PursuitHole()
		{
			GameObject hole = Make.Object("Floor Hole A", null, typeof(MeshRenderer));
			hole.layer = 8;
			hole.GetComponent<MeshRenderer>().material = Assets.Hole;
			Rim(hole, 0.15f);
			GameObject inside = Make.Object("Hole Collider", hole.transform, typeof(CapsuleCollider));
			inside.tag = "FloorHole";
			CapsuleCollider trigger = inside.GetComponent<CapsuleCollider>();
			trigger.isTrigger = true;
			trigger.enabled = false;
			trigger.center = new Vector3(0, -0.25f, 0);
			trigger.radius = 0.3f;
			trigger.height = 1f;
			inside.AddComponent<HoleColliderTrigger>();
			return Engine.MakePrefab(hole);
		}
	}
}
