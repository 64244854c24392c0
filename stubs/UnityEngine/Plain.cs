// Stand-in for the Unity engine: cameras, rendering, audio and physics parts that only keep what is set on them; animation that plays its clips and sends their events.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Loop = 2 }
	public enum AnimationCullingType { AlwaysAnimate = 0 }

	public class Camera : Behaviour
	{
		float mAspect = -1f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public float fieldOfView { get; set; } = 60f;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public float aspect { get { return mAspect > 0 ? mAspect : pixelWidth / pixelHeight; } set { mAspect = value; } }
		public float pixelWidth { get { return Screen.width * rect.width; } }
		public float pixelHeight { get { return Screen.height * rect.height; } }

		public static Camera[] allCameras { get { return Host.objects.Where(g => g.live).SelectMany(g => g.comps).OfType<Camera>().Where(c => c.enabled).ToArray(); } }

		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				// Matches the camera's name rather than the MainCamera tag and falls back to the
				// first enabled camera, whereas Unity gives null when no enabled camera is tagged
				// MainCamera.
				return all.FirstOrDefault(c => c.name == "MainCamera") ?? all.FirstOrDefault();
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			// No projection is applied: rotation and fieldOfView are ignored and world offsets are
			// scaled by half the pixel height, unlike Unity's perspective transform.
			Vector3 d = p - transform.position;
			float k = pixelHeight / 2f;
			return new Vector3(d.x * k + pixelWidth / 2f + rect.x * Screen.width, d.y * k + k + rect.y * Screen.height, d.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float k = pixelHeight / 2f;
			return transform.position + new Vector3((p.x - rect.x * Screen.width - pixelWidth / 2f) / k, (p.y - rect.y * Screen.height - k) / k, p.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3((s.x - rect.x * Screen.width) / pixelWidth, (s.y - rect.y * Screen.height) / pixelHeight, s.z);
		}
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { width = 2; height = 2; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader, even for an unknown name, where Unity's Shader.Find returns
		/// null.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		internal Material() { }
		public Material(Shader shader) { this.shader = shader; }
		Shader shader;
		public Color color { get { return props.ContainsKey("_Color") ? (Color)props["_Color"] : Color.white; } set { props["_Color"] = value; } }
		public Texture mainTexture { get { return props.ContainsKey("_MainTex") ? (Texture)props["_MainTex"] : null; } set { props["_MainTex"] = value; } }
		public Vector2 mainTextureScale { get { return props.ContainsKey("_MainTex_ST") ? (Vector2)props["_MainTex_ST"] : new Vector2(1, 1); } set { props["_MainTex_ST"] = value; } }
		public void SetColor(string propertyName, Color c) { props[propertyName] = c; }
		public void SetFloat(string propertyName, float v) { props[propertyName] = v; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_Offset"] = offset; }
	}

	public class Renderer : Component
	{
		Material[] mMaterials = { new Material() };
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Returns the stored material itself, while Unity's getter hands back a copy instanced for
		/// this renderer.
		/// </summary>
		public Material material { get { return mMaterials.Length > 0 ? mMaterials[0] : null; } set { mMaterials = new[] { value }; } }
		public Material[] materials { get { return mMaterials; } }
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
	}

	public class AnimationClip : Object
	{
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		public float length { get; set; }
		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
	}

	public class AnimationState
	{
		internal float start, sent;
		internal bool playing, loop;
		public AnimationClip clip { get; internal set; }
		public float speed { get; set; } = 1f;
		public float length { get { return clip == null ? 0f : clip.length; } }
		public float time { get { return (Time.time - start) * speed; } set { start = Time.time - (speed == 0 ? 0 : value / speed); } }
		public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
		internal bool isPlaying { get { return playing && (loop || length <= 0 || speed == 0 || time < length); } }
	}

	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public AnimationCullingType cullingType { get; set; }

		public AnimationState this[string name] { get { AnimationState s; return states.TryGetValue(name, out s) ? s : null; } }
		public void AddClip(AnimationClip clip, string newName) { states[newName] = new AnimationState { clip = clip }; }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.isPlaying; }

		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null)
				return false;
			foreach (AnimationState o in states.Values)
				o.playing = false;
			s.playing = true;
			s.loop = wrapMode == WrapMode.Loop;
			s.start = Time.time;
			s.sent = -1;
			if (!Host.animations.Contains(this))
				Host.animations.Add(this);
			return true;
		}

		/// <summary>
		/// Switches at once and ignores fadeLength, where Unity blends the clips over that time.
		/// </summary>
		public void CrossFade(string name, float fadeLength) { Play(name); }
		public void Stop() { foreach (AnimationState s in states.Values) s.playing = false; }

		// as its object becomes active, it plays its default clip if it plays automatically
		internal void Activated()
		{
			if (!playAutomatically || clip == null)
				return;
			if (this[clip.name] == null)
				AddClip(clip, clip.name);
			Play(clip.name);
		}

		// the events of a playing clip that its time has passed go to its object's scripts
		internal bool Sample()
		{
			foreach (AnimationState s in states.Values.ToArray())
				if (s.playing && s.clip != null)
				{
					float t = Mathf.Min(s.time, s.length);
					foreach (AnimationEvent e in s.clip.events.ToArray())
						if (e.time > s.sent && e.time <= t && s.playing)
							go.SendMessage(e.functionName, null);
					s.sent = t;
				}
			return states.Values.Any(s => s.isPlaying);
		}
	}

	public class Animator : Behaviour
	{
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void SetBool(string name, bool value) { bools[name] = value; }
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		float start;
		bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return playing && (loop || clip != null && Time.time < start + clip.length); } }
		public void Play() { playing = true; start = Time.time; }
		public void Stop() { playing = false; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
	}

	public class ParticleSystem : Component
	{
		public float emissionRate { get; set; } = 10f;
		public bool loop { get; set; } = true;
	}
}
