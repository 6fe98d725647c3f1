// Stand-in for the game engine's rendering data, animation, sound and particle components,
// written from the engine's public documentation and from what src/ and the host call. Nothing is
// drawn or heard: each component keeps the state and timing that the game's code reads back.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        internal override void OnCopied() => props = new Dictionary<string, object>(props);

        T Get<T>(string key) => props.TryGetValue(key, out object v) && v is T t ? t : default(T);
        public void SetColor(string key, Color c) => props[key] = c;
        public Color GetColor(string key) => Get<Color>(key);
        public void SetFloat(string key, float v) => props[key] = v;
        public void SetVector(string key, Vector4 v) => props[key] = v;
        public void SetTexture(string key, Texture t) => props[key] = t;
        public Texture GetTexture(string key) => Get<Texture>(key);
        public void SetTextureOffset(string key, Vector2 offset) => props[key + "_Offset"] = offset;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        internal override void OnCopied() => pixels = (Color[])pixels.Clone();
        // Coordinates outside the texture repeat, the default wrap mode.
        int Index(int x, int y) => ((y % height + height) % height) * width + ((x % width + width) % width);
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color c) => pixels[Index(x, y)] = c;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Apply uploads the pixel changes to the
        /// GPU; here GetPixel and SetPixel work on the array directly, so later reads see changes
        /// without this call.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        Vector2[] uvs = new Vector2[0];
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        /// <summary>
        /// Write-only in this stub, unlike Unity, whose colors property can also be read back.
        /// </summary>
        public Color[] colors { set => cols = (Color[])value.Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public void Clear() { verts = new Vector3[0]; cols = new Color[0]; tris = new int[0]; uvs = new Vector2[0]; }
        // Normals serve lighting only, and nothing is drawn here.
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool ownsMesh;
        internal override void OnCopied() => ownsMesh = false;
        // Like the engine, the first read gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh) { sharedMesh = sharedMesh == null ? new Mesh() : Instantiate(sharedMesh); ownsMesh = true; }
                return sharedMesh;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public Color startColor = Color.white, endColor = Color.white;
        public void SetPositions(Vector3[] p) => positions = (Vector3[])p.Clone();
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public abstract class TickingComponent : Component, ITicking
    {
        internal override void OnAdded() => EngineLoop.Register(this);
        bool ITicking.Live => gameObject.live;
        void ITicking.Tick(float dt) => Advance(dt);
        internal abstract void Advance(float dt);
    }

    public class ParticleSystem : TickingComponent
    {
        public float duration = 1f;
        public float startLifetime = 1f;
        public Color startColor = Color.white;
        public bool loop;
        float time;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public void Play() { if (!isPaused && !isPlaying) time = 0f; isPlaying = true; isPaused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Stop() { isPlaying = false; isPaused = false; }
        /// <summary>
        /// Empty in this stub, unlike Unity, where Clear removes the particles already emitted.
        /// </summary>
        public void Clear() { }
        internal override void Advance(float dt)
        {
            if (!isPlaying || loop) return;
            time += dt;
            if (time >= duration + startLifetime) isPlaying = false;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>
        /// The channels and stream arguments are ignored in this stub, unlike Unity, which uses
        /// them when creating the clip. Only the name and the length in seconds are kept,
        /// lengthSamples divided by frequency, so 44100 samples at 44100 Hz give 1 second.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : TickingComponent
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float time;
        bool paused;
        public bool isPlaying { get; private set; }
        public void Play()
        {
            if (clip == null) return;
            if (!paused) time = 0f;
            paused = false;
            isPlaying = true;
        }
        public void Pause() { if (isPlaying) { isPlaying = false; paused = true; } }
        public void Stop() { isPlaying = false; paused = false; time = 0f; }
        internal override void Advance(float dt)
        {
            if (!isPlaying) return;
            time += dt;
            if (time < clip.length) return;
            if (loop) time -= clip.length;
            else Stop();
        }
    }

    public enum WrapMode { Once = 1, Loop = 2 }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode = WrapMode.Once;
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public void AddEvent(AnimationEvent e) => events.Add(e);
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float time;
        public float speed = 1f;
        internal bool playing;
        public float length => clip.length;
    }

    // The legacy clip player: a clip already playing is not rewound; at its end it stops and rewinds.
    public class Animation : Behaviour, IEnumerable, ITicking
    {
        List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip;

        internal override void OnAdded() => EngineLoop.Register(this);
        internal override void OnCopied()
        {
            List<AnimationState> copies = new List<AnimationState>();
            foreach (AnimationState s in states)
                copies.Add(new AnimationState { name = s.name, clip = s.clip, time = s.time, speed = s.speed, playing = s.playing });
            states = copies;
        }

        public void AddClip(AnimationClip newClip, string newName)
        {
            states.Add(new AnimationState { name = newName, clip = newClip });
            if (clip == null) clip = newClip;
        }

        public AnimationState this[string stateName] => states.Find(s => s.name == stateName);
        public IEnumerator GetEnumerator() => states.GetEnumerator();

        public bool Play() => clip != null && Play(states.Find(s => s.clip == clip).name);

        public bool Play(string stateName)
        {
            AnimationState target = this[stateName];
            if (target == null) return false;
            foreach (AnimationState s in states)
                if (s != target && s.playing) { s.playing = false; s.time = 0f; }
            target.playing = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states) { s.playing = false; s.time = 0f; }
        }

        public bool isPlaying => states.Exists(s => s.playing);
        public bool IsPlaying(string stateName) => this[stateName]?.playing == true;

        bool ITicking.Live => gameObject.live;
        void ITicking.Tick(float dt)
        {
            if (!enabled) return;
            foreach (AnimationState s in states)
            {
                if (!s.playing) continue;
                s.time += dt * s.speed;
                if (s.clip.wrapMode == WrapMode.Loop) s.time %= s.length;
                else if (s.time >= s.length) { s.playing = false; s.time = 0f; }
            }
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; }
        public RuntimeAnimatorController(params AnimationClip[] clips) { animationClips = clips; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    // Parameters drive clips by name: a bool set true or a trigger plays the controller's clip of
    // that name, and a clip's events call the named method on its GameObject's behaviours.
    public class Animator : Behaviour, ITicking
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        AnimationClip current;
        float time;
        bool stopped;

        internal override void OnAdded() => EngineLoop.Register(this);
        internal override void OnCopied() => parameters = new Dictionary<string, object>(parameters);

        T Get<T>(string key) => parameters.TryGetValue(key, out object v) && v is T t ? t : default(T);
        public bool GetBool(string key) => Get<bool>(key);
        public void SetBool(string key, bool value)
        {
            bool was = GetBool(key);
            parameters[key] = value;
            if (value && !was) Play(key);
        }
        public void SetTrigger(string key) { parameters[key] = true; Play(key); }
        public void ResetTrigger(string key) => parameters[key] = false;
        public void SetFloat(string key, float value) => parameters[key] = value;
        public void SetInteger(string key, int value) => parameters[key] = value;

        AnimationClip Find(string clipName) =>
            runtimeAnimatorController == null ? null : Array.Find(runtimeAnimatorController.animationClips, c => c.name == clipName);

        public void Play(string stateName) => Play(stateName, -1, 0f);
        /// <summary>
        /// The layer argument is ignored in this stub, unlike Unity, where it selects the layer
        /// whose state is played.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            AnimationClip clip = Find(stateName);
            if (clip == null) return;
            current = clip;
            time = normalizedTime * clip.length;
            stopped = false;
        }

        public void Stop() => stopped = true;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo { normalizedTime = current == null ? 0f : time / current.length };

        bool ITicking.Live => gameObject.live;
        void ITicking.Tick(float dt)
        {
            if (!enabled || stopped || current == null) return;
            AnimationClip clip = current;
            float before = time;
            time += dt * speed;
            foreach (AnimationEvent e in clip.events)
            {
                float at = e.time;
                bool passed = clip.wrapMode == WrapMode.Loop
                    ? Math.Floor((time - at) / clip.length) > Math.Floor((before - at) / clip.length)
                    : before < at && time >= at;
                if (!passed) continue;
                foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
                    EngineLoop.Invoke(mb, e.functionName);
            }
        }
    }
}
