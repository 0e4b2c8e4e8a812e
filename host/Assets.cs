using UnityEngine;

namespace GameHost
{
	/// <summary>
	/// The project's art as blank placeholders, made anew at each start. Scenes and GameManager use
	/// the same objects, as Unity's shared assets are, so a theme colour set once shows everywhere.
	/// </summary>
	public static class Assets
	{
		public static Material MarbleA, MarbleB, MarbleFadeA, MarbleFadeB, WallA, WallB, Hole, Accent, Background;
		public static Mesh[] BallMeshes;

		public static void Create()
		{
			MarbleA = new Material("Marble A");
			MarbleB = new Material("Marble B");
			MarbleFadeA = new Material("Marble Fade A");
			MarbleFadeB = new Material("Marble Fade B");
			WallA = new Material("Wall A");
			WallB = new Material("Wall B");
			Hole = new Material("Hole");
			Accent = new Material("Accent");
			Background = new Material("Background");
			BallMeshes = new Mesh[5];
			for (int i = 0; i < BallMeshes.Length; i++)
				BallMeshes[i] = new Mesh { name = "Ball Mesh " + i };
		}
	}
}
