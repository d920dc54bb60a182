// Stand-in for the game engine (UnityEngine): animation (Animator, Animation, AnimationClip),
// sound (AudioClip, AudioSource), particles (ParticleSystem), drawing (Renderer, MeshRenderer,
// Light, Camera, Screen, RectTransformUtility, Texture2D, Sprite).
// Nothing is rendered, animated or heard: these types record what the scripts ask of them, and
// the host (tests) reads the record back or sets what the engine would report (the clip an
// Animator plays, how far in, whether it is in a transition). Members marked "Host:" are the
// stand-in's own, not the engine's.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------------------------------------------------------- animation

    public class AnimationClip : Object
    {
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    /// <summary>
    /// Keeps the parameters the scripts set (readable back by name or hash) and reports the clip,
    /// time and transition state the host sets. No state machine.
    /// </summary>
    public class Animator : Behaviour
    {
        private static readonly ConcurrentDictionary<int, string> namesByHash = new ConcurrentDictionary<int, string>();

        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>Host: every trigger set, by name, in order (a hash never named reads as its number).</summary>
        public List<string> triggers = new List<string>();

        /// <summary>Host: the clip playing on layer 0 (null: no clip, so the clip info list is empty).</summary>
        public AnimationClip currentClip;

        /// <summary>Host: how far into the current state (1 = one full loop).</summary>
        public float normalizedTime;

        /// <summary>Host: whether the animator is blending into the next state.</summary>
        public bool inTransition;

        /// <summary>Host: the clip of the state being blended into (null: none).</summary>
        public AnimationClip nextClip;

        /// <summary>Host: how far into the next state.</summary>
        public float nextNormalizedTime;

        /// <summary>A stable number for a parameter name (the same name always gives the same number).</summary>
        public static int StringToHash(string name)
        {
            // FNV-1a over the UTF-16 code units.
            uint hash = 2166136261;
            foreach (char c in name ?? "")
            {
                hash ^= c;
                hash *= 16777619;
            }
            int result = unchecked((int)hash);
            namesByHash.TryAdd(result, name ?? "");
            return result;
        }

        private static string NameOf(int hash)
        {
            string name;
            return namesByHash.TryGetValue(hash, out name) ? name : hash.ToString();
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void SetTrigger(int id)
        {
            SetTrigger(NameOf(id));
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetFloat(int id, float value)
        {
            SetFloat(NameOf(id), value);
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public void SetBool(int id, bool value)
        {
            SetBool(NameOf(id), value);
        }

        /// <summary>The value last set for the parameter (0 if never set).</summary>
        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public float GetFloat(int id)
        {
            return GetFloat(NameOf(id));
        }

        /// <summary>The value last set for the parameter (false if never set).</summary>
        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }

        public bool GetBool(int id)
        {
            return GetBool(NameOf(id));
        }

        /// <summary>Host: whether the trigger was set at least once.</summary>
        public bool WasTriggered(string name)
        {
            return triggers.Contains(name);
        }

        /// <summary>Host: how many times the trigger was set.</summary>
        public int TriggerCount(string name)
        {
            int count = 0;
            foreach (string t in triggers)
            {
                if (t == name)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>Host: the last trigger set, or null.</summary>
        public string lastTrigger
        {
            get { return triggers.Count > 0 ? triggers[triggers.Count - 1] : null; }
        }

        // Inverse kinematics is the engine's animation work: nothing to record.
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight)
        {
        }

        public void SetLookAtPosition(Vector3 position)
        {
        }

        public bool IsInTransition(int layerIndex)
        {
            return inTransition;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = normalizedTime };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = inTransition ? nextNormalizedTime : 0f };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return ClipInfo(currentClip);
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return ClipInfo(inTransition ? nextClip : null);
        }

        private static AnimatorClipInfo[] ClipInfo(AnimationClip clip)
        {
            if (clip == null)
            {
                return new AnimatorClipInfo[0];
            }
            return new[] { new AnimatorClipInfo { clip = clip } };
        }
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
    }

    /// <summary>Legacy animation component: records what was played or cross-faded.</summary>
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>Host: the name last passed to Play (null if none).</summary>
        public string lastPlayed;

        /// <summary>Host: the name last passed to CrossFade (null if none).</summary>
        public string lastCrossFaded;

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!states.TryGetValue(name, out state))
                {
                    state = new AnimationState { name = name };
                    states[name] = state;
                }
                return state;
            }
        }

        public bool Play(string animation)
        {
            lastPlayed = animation;
            return true;
        }

        public void CrossFade(string animation)
        {
            lastCrossFaded = animation;
        }
    }

    // ---------------------------------------------------------------- sound

    public class AudioClip : Object
    {
        /// <summary>Seconds. Host: settable.</summary>
        public float length { get; set; }
    }

    /// <summary>Plays nothing; records what was played. isPlaying follows game time.</summary>
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioClip> clipsAtPoint = new List<AudioClip>();

        private bool playing;
        private float playStart;

        public AudioClip clip;
        public float volume = 1f;
        public bool mute;

        /// <summary>Host: every clip played through Play or PlayOneShot on this source, in order.</summary>
        public List<AudioClip> played = new List<AudioClip>();

        /// <summary>Host: for each entry of played, the volume scale passed (PlayOneShot's second argument; 1 when omitted and for Play).</summary>
        public List<float> playedVolumes = new List<float>();

        /// <summary>Host: how many times Play and Stop were called.</summary>
        public int playCount;
        public int stopCount;

        /// <summary>Host: clips passed to PlayClipAtPoint since the last reset, in order.</summary>
        public static IReadOnlyList<AudioClip> clipsPlayedAtPoint
        {
            get { return clipsAtPoint; }
        }

        /// <summary>True from Play for the clip's length of game time; false after Stop or without a clip.</summary>
        public bool isPlaying
        {
            get { return playing && clip != null && Time.time < playStart + clip.length; }
        }

        public void Play()
        {
            playCount++;
            if (clip == null)
            {
                playing = false;
                return;
            }
            playing = true;
            playStart = Time.time;
            played.Add(clip);
            playedVolumes.Add(1f);
        }

        public void Stop()
        {
            stopCount++;
            playing = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            played.Add(clip);
            playedVolumes.Add(volumeScale);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayClipAtPoint was called with a null AudioClip.");
                return;
            }
            clipsAtPoint.Add(clip);
        }

        /// <summary>Host (called from EngineHost.Reset): forgets PlayClipAtPoint sounds, restores the screen size.</summary>
        internal static void ResetMedia()
        {
            clipsAtPoint.Clear();
            Screen.width = Screen.DefaultWidth;
            Screen.height = Screen.DefaultHeight;
        }
    }

    // ---------------------------------------------------------------- particles

    /// <summary>No particles: a playing flag that starts true, with the emission settings.</summary>
    public class ParticleSystem : Component
    {
        private bool playing = true;

        public bool enableEmission = true;
        public float emissionRate = 10f;

        /// <summary>Host: how many times Play, Stop and Clear reached this system (directly or as a child).</summary>
        public int playCount;
        public int stopCount;
        public int clearCount;

        public bool isPlaying
        {
            get { return playing; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = true;
                ps.playCount++;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.stopCount++;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.clearCount++;
            }
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        /// <summary>Playing; with children, also when a system on an active child object plays.</summary>
        public bool IsAlive(bool withChildren)
        {
            if (playing)
            {
                return true;
            }
            if (!withChildren)
            {
                return false;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (ps != this && ps.playing && ps.gameObject.activeInHierarchy)
                {
                    return true;
                }
            }
            return false;
        }

        // This system first, then (with children) those on objects below it.
        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> list = new List<ParticleSystem> { this };
            if (withChildren)
            {
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (ps != this)
                    {
                        list.Add(ps);
                    }
                }
            }
            return list;
        }
    }

    // ---------------------------------------------------------------- drawing

    public class Renderer : Component
    {
        [SerializeField] private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
    }

    /// <summary>The screen size; the host sets it.</summary>
    public static class Screen
    {
        internal const int DefaultWidth = 1920;
        internal const int DefaultHeight = 1080;

        public static int width { get; set; } = DefaultWidth;
        public static int height { get; set; } = DefaultHeight;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in EngineHost.ActiveComponents<Camera>())
                {
                    if (cam.enabled && cam.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        private float TanHalfFov
        {
            get { return (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0); }
        }

        private static float Aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
        }

        /// <summary>
        /// A perspective ray from the camera's position through the screen point (pixels, origin at
        /// the bottom left); the screen's middle looks straight along the camera's forward.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float w = Screen.width > 0 ? Screen.width : 1;
            float h = Screen.height > 0 ? Screen.height : 1;
            float tan = TanHalfFov;
            float x = (position.x / w * 2f - 1f) * tan * Aspect;
            float y = (position.y / h * 2f - 1f) * tan;
            Vector3 direction = transform.TransformDirection(new Vector3(x, y, 1f)).normalized;
            return new Ray(transform.position, direction);
        }

        // Where a world point lands on the screen (pixels; z = depth along forward).
        internal Vector3 ProjectToScreen(Vector3 worldPoint)
        {
            Vector3 local = transform.InverseTransformPoint(worldPoint);
            float tan = TanHalfFov;
            float depth = Math.Abs(local.z) > 1e-6f ? local.z : 1e-6f;
            float nx = local.x / (depth * tan * Aspect);
            float ny = local.y / (depth * tan);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) the point's x and y as they are; else its projection.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 screen = cam.ProjectToScreen(worldPoint);
            return new Vector2(screen.x, screen.y);
        }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            return sprite;
        }
    }
}
