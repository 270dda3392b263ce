// Plain stand-in for the Unity engine (renderer, sound, animation, UI and platform services): these only
// keep what is set on them, so a host can show it. Nothing is drawn or heard. Written from what the
// project's scripts call. It is not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = lengthSamples / (float)frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float time, pitch = 1f, volume = 1f;
		public bool isPlaying { get; private set; }
		/// <summary> Each one-shot played: the clip, its volume and the source's pitch. </summary>
		public readonly List<(AudioClip clip, float volume, float pitch)> oneShots = new List<(AudioClip, float, float)>();
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip oneShotClip, float volumeScale = 1f) { oneShots.Add((oneShotClip, volumeScale, pitch)); }
	}

	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	public class AudioListener : Behaviour
	{
		public AudioVelocityUpdateMode velocityUpdateMode;
	}

	public class Animator : Behaviour
	{
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		/// <summary> Triggers in the order they were set; the host clears what it has shown. </summary>
		public readonly List<string> triggers = new List<string>();
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public void SetTrigger(string name) { triggers.Add(name); }
		public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }

		Dictionary<Transform, Quaternion> pose;
		/// <summary> Keeps the local rotation of each transform below this one as the pose it plays. </summary>
		internal void Wake() { pose = pose ?? transform.Hierarchy().Skip(1).ToDictionary(t => t, t => t.localRotation); }
		/// <summary> The animation pass: writes the pose back to the transforms still below this one. </summary>
		internal void WritePose()
		{
			if (pose == null) return;
			foreach (Transform t in transform.Hierarchy().Skip(1))
			{
				if (pose.TryGetValue(t, out Quaternion rotation)) t.localRotation = rotation;
			}
		}
	}

	public class ParticleSystem : Component
	{
		MinMaxCurve startSize = new MinMaxCurve(1f);
		bool loop = true, playing;
		float duration = 5f, playedAt;
		/// <summary> A system that does not loop stops emitting once its duration has passed. </summary>
		public bool isEmitting => playing && (loop || Time.time - playedAt < duration);
		public int plays { get; private set; }
		public void Play(bool withChildren = true) { playing = true; playedAt = Time.time; plays++; }
		public void Stop() { playing = false; }
		public MainModule main => new MainModule(this);

		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem ps) { system = ps; }
			public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
			public bool loop { get { return system.loop; } set { system.loop = value; } }
			public float duration { get { return system.duration; } set { system.duration = value; } }
		}

		public struct MinMaxCurve
		{
			public float constantMin, constantMax;
			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
			public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
		}
	}

	public class Material : Object
	{
		public readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetColor(string name, Color value) { values[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { values[name + " offset"] = value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		public Material sharedMaterial
		{
			get { return sharedMaterials.FirstOrDefault(); }
			set { sharedMaterials = new[] { value }; }
		}
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class LightProbeGroup : Behaviour { }

	public class Camera : Behaviour
	{
		/// <summary> The first enabled camera tagged MainCamera. </summary>
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public Color Evaluate(float t)
		{
			GradientColorKey[] k = colorKeys.OrderBy(c => c.time).ToArray();
			if (t <= k[0].time) return k[0].color;
			for (int i = 1; i < k.Length; i++)
			{
				if (t <= k[i].time) return Color.Lerp(k[i - 1].color, k[i].color, (t - k[i - 1].time) / (k[i].time - k[i - 1].time));
			}
			return k[k.Length - 1].color;
		}
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	/// <summary> Kept in memory for the run. </summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		public static void SetInt(string key, int value) { ints[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int v) ? v : defaultValue;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogException(Exception e) { Console.WriteLine(e); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default) { }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public float fillAmount = 1f;
		public Color color = Color.white;
	}
}
