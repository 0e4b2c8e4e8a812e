using System;
using System.IO;
using GameHost;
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
	}
}
