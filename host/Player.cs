using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameHost
{
	/// <summary>
	/// Does what the Unity player does for the scripts: registers the scenes, loads one and runs the
	/// frames, and reads typed lines as the stand-in for the touch screen.
	/// </summary>
	public static class Player
	{
		/// <summary>Clears the engine, registers every scene and loads the given build index.</summary>
		public static void Start(int scene)
		{
			Engine.Reset();
			Assets.Create();
			// The project's layer settings: the hidden layer 8 and the ball's layer 9 ignore each other.
			Physics.IgnoreLayerCollision(8, 9);
			Scenes.Register();
			SceneManager.LoadNow(scene);
		}

		/// <summary>The run loop: one command a line until `quit`, the end of input or Application.Quit.</summary>
		public static void Run(TextReader input, TextWriter output)
		{
			string line;
			while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
			{
				Execute(line, output);
			}
			if (!Engine.QuitRequested)
				Application.Quit();
		}

		public static void Execute(string line, TextWriter output)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;
			string rest = string.Join(" ", words.Skip(1));
			try
			{
				switch (words[0])
				{
					case "tap":
						float hold = 0f;
						if (words.Length > 2 && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out hold))
							rest = string.Join(" ", words.Skip(1).Take(words.Length - 2));
						Report(Tap(rest, hold), output);
						break;
					case "set":
						Report(Set(string.Join(" ", words.Skip(1).Take(words.Length - 2)), Number(words[words.Length - 1])), output);
						break;
					case "tilt":
						Tilt(Number(words[1]), Number(words[2]));
						break;
					case "wait":
						Engine.Run(Number(words[1]));
						break;
					case "show":
						output.Write(Show());
						break;
					case "quit":
						Application.Quit();
						break;
					default:
						output.WriteLine("unknown command: " + words[0] + " (tap NAME [SECONDS], set NAME VALUE, tilt X Y, wait SECONDS, show, quit)");
						break;
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
			{
				output.WriteLine("cannot read: " + line);
			}
		}

		private static void Report(string problem, TextWriter output)
		{
			if (problem != null)
				output.WriteLine(problem);
		}

		private static float Number(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

		/// <summary>Sets the device tilt: x to the right, y toward the top of the screen, in g.</summary>
		public static void Tilt(float x, float y)
		{
			float z = 1f - x * x - y * y;
			Input.acceleration = new Vector3(x, y, -(float)Math.Sqrt(Math.Max(0f, z)));
		}

		/// <summary>Why a control can't be reached, or null when it can.</summary>
		private static string Blocked(Selectable control, string name)
		{
			if (control == null)
				return "no active control named " + name;
			if (!control.interactable)
				return name + " is not interactable";
			for (Transform t = control.transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && (!group.blocksRaycasts || !group.interactable))
					return name + " is covered: " + t.name + " takes no taps";
			}
			return null;
		}

		private static T Find<T>(string name) where T : Selectable
		{
			T[] found = Engine.SceneObjects().Where(g => g.name == name && g.activeInHierarchy)
				.Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();
			return found.FirstOrDefault(c => Blocked(c, name) == null) ?? found.FirstOrDefault();
		}

		/// <summary>Presses the named button for `hold` seconds and releases it; null, or why it can't.</summary>
		public static string Tap(string name, float hold = 0f)
		{
			Button button = Find<Button>(name);
			string problem = Blocked(button, name);
			if (problem != null)
				return problem;
			GameObject target = button.gameObject;
			PointerEventData data = EventSystem.current?.GetComponent<PointerInputModule>()?.PointerData(0) ?? new PointerEventData();
			data.pointerPress = target;
			Input.SetTouches(new Touch { phase = TouchPhase.Began });
			IPointerDownHandler down = target.GetComponentInParent<IPointerDownHandler>();
			down?.OnPointerDown(data);
			Frame();
			if (hold > 0f)
			{
				Input.SetTouches(new Touch { phase = TouchPhase.Stationary });
				Engine.Run(hold);
			}
			Input.SetTouches(new Touch { phase = TouchPhase.Ended });
			data.lastPress = target;
			(down as IPointerUpHandler ?? target.GetComponentInParent<IPointerUpHandler>())?.OnPointerUp(data);
			EventSystem.current?.SetSelectedGameObject(target);
			button.onClick.Invoke();
			Frame();
			Input.SetTouches();
			return null;
		}

		/// <summary>Moves the named slider, or picks the entry of the named dropdown.</summary>
		public static string Set(string name, float value)
		{
			Slider slider = Find<Slider>(name);
			if (slider != null)
			{
				string problem = Blocked(slider, name);
				if (problem == null)
					slider.value = value;
				return problem;
			}
			Dropdown dropdown = Find<Dropdown>(name);
			string why = Blocked(dropdown, name);
			if (why == null)
				dropdown.value = (int)value;
			Frame();
			return why;
		}

		private static void Frame() => Engine.Frame(1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60));

		/// <summary>The scene index and every active text, one "name: text" a line.</summary>
		public static string Show()
		{
			StringWriter w = new StringWriter();
			w.WriteLine("scene " + SceneManager.LoadedScene);
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				TMP_Text tmp = go.GetComponent<TMP_Text>();
				Text text = go.GetComponent<Text>();
				TextMesh mesh = go.GetComponent<TextMesh>();
				string value = tmp != null && tmp.enabled ? tmp.text : text != null && text.enabled ? text.text : mesh?.text;
				if (value != null)
					w.WriteLine(go.name + ": " + value.Replace("\n", "\\n"));
			}
			return w.ToString();
		}
	}
}
