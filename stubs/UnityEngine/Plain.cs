// Part of the plain Unity engine stand-in for this project's host: audio, rendering,
// materials, textures, meshes, particles, rigidbodies and animation clips. These only hold
// values or do nothing, except that a played clip sets the active states it ends with; nothing is
// drawn or played.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Clamp }
    public enum TextureFormat { RGB24 }
    public enum RenderTextureFormat { ARGB32 }
    public enum ForceMode { Acceleration }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public int anisoLevel { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        /// <summary>
        /// Only the size is kept: the pixel array is never written, so every read gives
        /// default(Color), unlike Unity, whose textures hold real pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }
        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return Color.clear;
            // Coordinates are always clamped to the edge, whatever wrapMode says, unlike Unity,
            // whose GetPixel follows the wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }
        public void Apply() { }
        /// <summary>
        /// Copies nothing, unlike Unity, which reads the active render target into this texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Allocates nothing and always reports success.
        /// </summary>
        public bool Create() { return true; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string name) { return properties.TryGetValue(name, out object v) ? (Color)v : Color.white; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws nothing, so dest is left as it was, unlike Unity, which renders source through the
        /// material into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public Color[] colors { get; set; }
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        Material shared, instance;
        public Material sharedMaterial { get { return instance ?? shared; } set { shared = value; instance = null; } }
        // As in Unity, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (instance == null) instance = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material();
                return instance;
            }
            set { shared = value; instance = value; }
        }
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class Canvas : Behaviour
    {
        public float planeDistance { get; set; } = 100f;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public static AudioClip Create(string name, float length) { return new AudioClip { name = name, length = length }; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        /// <summary>
        /// Always false, even right after Play, unlike Unity, which reports true while a clip is
        /// sounding.
        /// </summary>
        public bool isPlaying { get { return false; } }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public float time { get; set; }
        public void Play() { }
    }

    public sealed class ParticleSystem : Component
    {
        public void Stop() { }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float drag { get; set; }
        /// <summary>
        /// Forces and torques are ignored; the body never moves.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { }
        public void AddTorque(Vector3 torque, ForceMode mode) { }
    }

    [Serializable]
    public class Gradient
    {
    }

    [Serializable]
    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public float length { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public AnimationClip clip { get; internal set; }
    }

    // A clip as the host makes it: its only content is some objects' active states at its end and,
    // where given, at its start.
    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public List<(GameObject obj, bool active)> atStart { get; } = new List<(GameObject, bool)>();
        public List<(GameObject obj, bool active)> atEnd { get; } = new List<(GameObject, bool)>();
    }

    // Holds its named states; a played clip ends at once (at its start when played backward),
    // Sample sets the played state at its time, and nothing is ever playing.
    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();
        AnimationState played;
        public bool isPlaying { get { return false; } }

        public AnimationState this[string name]
        {
            // An unknown name makes and keeps a new empty state here, unlike Unity, which gives
            // null.
            get
            {
                AnimationState s = states.Find(x => x.name == name);
                if (s == null) { s = new AnimationState { name = name }; states.Add(s); }
                return s;
            }
        }
        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
        public bool IsPlaying(string name) { return false; }
        /// <summary>
        /// Plays nothing yet returns true.
        /// </summary>
        public bool Play() { return true; }
        public bool Play(string animation)
        {
            AnimationState s = states.Find(x => x.name == animation);
            if (s != null) { played = s; Apply(s, s.speed < 0 ? 0 : s.length); }
            return s != null;
        }
        public void AddClip(AnimationClip clip, string newName) { this[newName].clip = clip; this[newName].length = clip.length; }
        public void Stop() { foreach (AnimationState s in states) s.time = 0; played = null; }
        public void Sample() { if (played != null) Apply(played, played.time); }
        static void Apply(AnimationState s, float time)
        {
            // Only the ends of a clip take effect: a time inside the clip, as from Sample partway
            // through, changes nothing.
            if (s.clip == null || (time > 0 && time < s.length)) return;
            foreach (var (obj, active) in time >= s.length ? s.clip.atEnd : s.clip.atStart)
                obj.SetActive(active);
        }
    }

    public class AndroidJavaObject
    {
        /// <summary>
        /// Calls no Java; the typed form always returns default(T).
        /// </summary>
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void Call(string methodName, params object[] args) { }
    }
}
