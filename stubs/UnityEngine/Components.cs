// Stand-in for Unity's animation, audio, particle, camera and rendering components. Audio,
// particles, cameras and rendering are data only; the Animator runs what the host declares.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string stateName, stateTag;

		/// <summary>
		/// Compares the exact string only; Unity also accepts the layer-qualified path of the
		/// state, such as "Base Layer.Idle".
		/// </summary>
		public bool IsName(string name) => stateName == name;
		public bool IsTag(string tag) => stateTag == tag;
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>
	/// No controllers exist: the animator keeps its parameters and current state, and the host declares
	/// what a trigger leads to (the state, the clip's effect and events, the state's behaviours).
	/// </summary>
	public class Animator : Behaviour
	{
		private sealed class Transition
		{
			public string state, tag;
			public float length;
			public Action clip;
			public StateMachineBehaviour behaviour;
		}

		private Dictionary<string, Transition> transitions = new Dictionary<string, Transition>();
		private Dictionary<string, int> integers = new Dictionary<string, int>();
		private AnimatorStateInfo current;

		/// <summary>Every trigger set, in order.</summary>
		public List<string> Triggers { get; private set; } = new List<string>();

		public void Declare(string trigger, string state, string tag = null, float length = 0f, Action clip = null, StateMachineBehaviour behaviour = null) =>
			transitions[trigger] = new Transition { state = state, tag = tag, length = length, clip = clip, behaviour = behaviour };

		/// <summary>
		/// Unlike Unity, where a trigger stays set until an animator update takes a transition, a
		/// declared trigger here changes the state, calls OnStateEnter and schedules the clip at
		/// once, and an undeclared one is only recorded.
		/// </summary>
		public void SetTrigger(string name)
		{
			Triggers.Add(name);
			if (!transitions.TryGetValue(name, out Transition t))
				return;
			Enter(t.state, t.tag);
			t.behaviour?.OnStateEnter(this, current, 0);
			if (t.clip != null)
				Engine.After(t.length, t.clip);
		}

		/// <summary>Puts the animator into a state, as a clip that ends in it does.</summary>
		public void Enter(string state, string tag = null) => current = new AnimatorStateInfo { stateName = state, stateTag = tag };

		public void SetInteger(string name, int value) => integers[name] = value;
		public int GetInteger(string name) => integers.TryGetValue(name, out int v) ? v : 0;

		/// <summary>
		/// layerIndex is ignored, so every layer reports the one current state; Unity keeps a state
		/// for each layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => current;

		internal override Object CloneShallow()
		{
			Animator copy = (Animator)base.CloneShallow();
			copy.transitions = new Dictionary<string, Transition>(transitions);
			copy.integers = new Dictionary<string, int>(integers);
			copy.Triggers = new List<string>();
			return copy;
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }

		/// <summary>
		/// No sound plays, so isPlaying stays true until Stop or Pause even for a clip that does
		/// not loop, where Unity clears it when the clip ends.
		/// </summary>
		public void Play()
		{
			isPlaying = true;
			isPaused = false;
		}

		public void Stop()
		{
			isPlaying = false;
			isPaused = false;
		}

		public void Pause()
		{
			if (isPlaying)
			{
				isPlaying = false;
				isPaused = true;
			}
		}

		public void UnPause()
		{
			if (isPaused)
				Play();
		}

		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
		/// <summary>
		/// Plays nothing; Unity plays the clip once at volume times volumeScale.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { this.color = color; gradient = null; mode = ParticleSystemGradientMode.Color; }
			public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; mode = ParticleSystemGradientMode.Gradient; }

			public Color color { get; set; }
			public Gradient gradient { get; set; }
			public ParticleSystemGradientMode mode { get; set; }

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}

		// Its setters write through to the owning system, as in Unity.
		public struct MainModule
		{
			private readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }

			public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
			public MinMaxCurve startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
			public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
			public MinMaxCurve startRotation { get => system.startRotation; set => system.startRotation = value; }
			public MinMaxCurve startRotationX { get => system.startRotationX; set => system.startRotationX = value; }
			public MinMaxCurve startRotationY { get => system.startRotationY; set => system.startRotationY = value; }
			public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
		}

		private MinMaxCurve startLifetime = 1f, startSpeed = 1f, startSize = 1f, startRotation, startRotationX, startRotationY;
		private MinMaxGradient startColor = Color.white;

		public MainModule main => new MainModule(this);
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }

		public void Play() => Play(true);

		/// <summary>
		/// withChildren is ignored, so child systems do not start as they would in Unity.
		/// </summary>
		public void Play(bool withChildren)
		{
			isPlaying = true;
			isPaused = false;
		}

		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

		/// <summary>
		/// Only clears isPlaying: withChildren and stopBehavior are ignored, so
		/// StopEmittingAndClear clears nothing, unlike Unity.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

		public void Pause(bool withChildren)
		{
			isPlaying = false;
			isPaused = true;
		}
	}

	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[0];
		public GradientAlphaKey[] alphaKeys { get; set; } = new GradientAlphaKey[0];

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public class Material : Object
	{
		public Material(Material source)
		{
			if (source != null)
			{
				name = source.name;
				color = source.color;
			}
		}

		public Material(string name) { this.name = name; }

		public Color color { get; set; } = Color.white;
	}

	public class Mesh : Object { }

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material[] materials { get; set; } = new Material[0];
		/// <summary>
		/// material and sharedMaterial are one object here; in Unity, reading material gives the
		/// renderer its own copy, so changing it leaves other renderers alone.
		/// </summary>
		public Material material
		{
			get => materials.Length > 0 ? materials[0] : null;
			set => materials = new[] { value };
		}
		public Material sharedMaterial { get => material; set => material = value; }
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class Camera : Behaviour
	{
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public float aspect => (float)Screen.width / Screen.height;
		public Color backgroundColor { get; set; }

		/// <summary>
		/// Draws nothing; Unity renders the camera into its target texture or the screen.
		/// </summary>
		public void Render() { }
	}

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Copies no pixels, and Apply uploads nothing; Unity reads from the active render target.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = "Screenshot" };
	}

	public class Font : Object
	{
		public Material material { get; set; } = new Material("Font Material");
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text { get; set; }
		public Font font { get; set; }
		public TextAnchor anchor { get; set; }
		public int fontSize { get; set; }
		public Color color { get; set; } = Color.white;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	/// <summary>Reads local files only; there is no network.</summary>
	public class WWW : CustomYieldInstruction
	{
		/// <summary>
		/// The file is read at once, so keepWaiting is false from the start; Unity's WWW loads in
		/// the background and can also fetch http addresses.
		/// </summary>
		public WWW(string url)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (File.Exists(path))
				text = File.ReadAllText(path);
			else
				error = "Cannot reach " + url;
		}

		public string text { get; private set; }
		public string error { get; private set; }
		public override bool keepWaiting => false;
	}
}
