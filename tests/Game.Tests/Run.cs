using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GameHost;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Starts the program for a test, with PlayerPrefs in a folder of the test's own.</summary>
	public static class Run
	{
		/// <summary>A first start; `before` writes what earlier runs left in PlayerPrefs.</summary>
		public static void Start(int scene = 0, Action before = null)
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Engine.Reset();
			if (before != null)
			{
				before();
				PlayerPrefs.Save();
			}
			Player.Start(scene);
		}

		/// <summary>Quits and starts the program again with the same saved data.</summary>
		public static void Restart(int scene = 0)
		{
			Application.Quit();
			Player.Start(scene);
		}

		/// <summary>Runs typed commands and returns what they print.</summary>
		public static string Type(params string[] lines)
		{
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				foreach (string line in lines)
					Player.Execute(line, output);
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		public static T Find<T>(string name) where T : Component =>
			GameObject.Find(name)?.GetComponent<T>();

		/// <summary>Starts a level behind the genuine check, as the menu would choose it.</summary>
		public static void Play(GameManager.EnumGameType type, GameManager.EnumDifficulty difficulty, int seed = 1, Action before = null)
		{
			Start(0, before);
			LocalizationManager.instance.LoadLocalizedText(0);
			GameManager.INSTANCE.Gametype = type;
			GameManager.INSTANCE.Difficulty = difficulty;
			UnityEngine.Random.InitState(seed);
			GameManager.INSTANCE.LoadScene(false, false);
			Type("wait 1.3");
		}

		public static IEnumerable<GameObject> Children(string parent) =>
			GameObject.Find(parent).transform.Cast<Transform>().Select(t => t.gameObject);

		public static (int, int) Tile(Vector3 p) => ((int)Mathf.Round(p.x), (int)Mathf.Round(p.z));

		public static string Text(string name) => Find<TextMeshProUGUI>(name).text;

		public static int Score => int.Parse(Text("Score"));

		public static T Field<T>(string name) => (T)typeof(LevelManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LevelManager.INSTANCE);

		/// <summary>The two tiles an inner wall parts, lower first.</summary>
		public static (int, int, int, int) Parted(GameObject wall)
		{
			var (x, z) = Tile(wall.transform.position);
			return Mathf.Abs(wall.transform.eulerAngles.y - 90f) < 1f ? (x, z, x + 1, z) : (x, z, x, z + 1);
		}

		/// <summary>How the ball can roll from `from` over the tiles `open` lets it, no wall between: each tile it reaches and the tile before it.</summary>
		public static Dictionary<(int, int), (int, int)> Reach((int, int) from, Func<(int, int), bool> open, HashSet<(int, int, int, int)> walls)
		{
			Dictionary<(int, int), (int, int)> back = new Dictionary<(int, int), (int, int)> { [from] = from };
			Queue<(int, int)> queue = new Queue<(int, int)>();
			queue.Enqueue(from);
			while (queue.Count > 0)
			{
				var (x, z) = queue.Dequeue();
				foreach (var (nx, nz) in new[] { (x + 1, z), (x - 1, z), (x, z + 1), (x, z - 1) })
				{
					if (!open((nx, nz)) || back.ContainsKey((nx, nz))
						|| walls.Contains((Mathf.Min(x, nx), Mathf.Min(z, nz), Mathf.Max(x, nx), Mathf.Max(z, nz))))
						continue;
					back[(nx, nz)] = (x, z);
					queue.Enqueue((nx, nz));
				}
			}
			return back;
		}

		/// <summary>The tiles from `from` to `to` along the ways Reach found, null if it found none.</summary>
		public static List<(int, int)> WayTo(Dictionary<(int, int), (int, int)> back, (int, int) from, (int, int) to)
		{
			if (!back.ContainsKey(to))
				return null;
			List<(int, int)> path = new List<(int, int)> { to };
			while (path[0] != from)
				path.Insert(0, back[path[0]]);
			return path;
		}

		/// <summary>A tilt for the `tilt` command, kept to what a player holds.</summary>
		public static string F(float v) => Mathf.Clamp(v, -0.4f, 0.4f).ToString(CultureInfo.InvariantCulture);

		/// <summary>Tilts the device toward each tile of the path in turn, as a player steers.</summary>
		public static void Steer(GameObject ball, IEnumerable<(int x, int z)> path)
		{
			Rigidbody body = ball.GetComponent<Rigidbody>();
			(int, int) last = path.Last();
			foreach (var (x, z) in path)
			{
				for (int i = 0; i < 100 && ball.activeInHierarchy; i++)
				{
					Vector3 d = new Vector3(x, 0, z) - ball.transform.position;
					if (d.x * d.x + d.z * d.z < 0.04f && ((x, z) != last || body.velocity.magnitude < 0.1f))
						break;
					Type("tilt " + F(0.5f * d.x - 0.25f * body.velocity.x) + " " + F(0.5f * d.z - 0.25f * body.velocity.z), "wait 0.05");
				}
			}
			Type("tilt 0 0");
		}
	}
}
