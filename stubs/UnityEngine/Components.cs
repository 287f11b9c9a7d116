// Stand-in for the Unity engine's built-in components (the engine is not available here):
// camera, renderers, particles, audio, animator and 2D physics, plainly: nothing is drawn or
// heard, but their state is kept and read back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An orthographic camera looking along +z; screen pixels map linearly onto the
    /// world around its position.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public Rect rect = new Rect(0, 0, 1, 1);

        public static Camera main =>
            EngineHost.Live.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
                .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        private float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        /// <summary>
        /// Ignores the camera's rotation, its rect and perspective; Unity's version applies the
        /// camera's full projection and viewport rect.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel,
                c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(Screen.width / 2f + (p.x - c.x) / UnitsPerPixel,
                Screen.height / 2f + (p.y - c.y) / UnitsPerPixel, p.z - c.z);
        }

        internal bool Sees(Vector3 p)
        {
            var s = WorldToScreenPoint(p);
            return s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height;
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;

        /// <summary>Inside the main camera's view.</summary>
        public bool isVisible
        {
            // Tests only the object's position against the main camera; Unity checks the
            // renderer's bounds against any camera, the scene view included.
            get
            {
                var cam = Camera.main;
                return enabled && gameObject.activeInHierarchy && cam != null && cam.Sees(transform.position);
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        private bool _loop = true;

        /// <summary>Like the engine's module, a handle that writes through to its system.</summary>
        public MainModule main => new MainModule(this);

        /// <summary>
        /// Empty, unlike Unity, where Play and Stop start and end emission.
        /// </summary>
        public void Play(bool withChildren = true)
        {
        }

        public void Stop(bool withChildren = true)
        {
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool loop
            {
                get => _system._loop;
                set => _system._loop = value;
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
    }

    /// <summary>Keeps its bools. Events stand in for animation clips: while a bool is true, named
    /// methods are called on the object every given number of seconds of game time.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private List<ClipEvent> _events = new List<ClipEvent>();

        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var v) && v;

        /// <summary>For the host: while the bool is true, call the methods in order every interval.</summary>
        public void AddEvent(string whileBool, float interval, params string[] methods) =>
            _events.Add(new ClipEvent { whileBool = whileBool, interval = interval, methods = methods });

        internal void Tick(float dt)
        {
            for (var i = 0; i < _events.Count; i++)
            {
                var e = _events[i];
                if (!GetBool(e.whileBool))
                {
                    e.elapsed = 0;
                    _events[i] = e;
                    continue;
                }
                e.elapsed += dt;
                var fire = e.elapsed >= e.interval && e.interval > 0;
                if (fire) e.elapsed -= e.interval;
                _events[i] = e;
                if (!fire) continue;
                foreach (var m in e.methods)
                    if (!_destroyed && GetBool(e.whileBool))
                        gameObject.SendMessage(m, SendMessageOptions.DontRequireReceiver);
            }
        }

        private struct ClipEvent
        {
            public string whileBool;
            public float interval;
            public string[] methods;
            public float elapsed;
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        public bool OverlapPoint(Vector2 point) => enabled && gameObject.activeInHierarchy && Overlaps(point, Vector2.zero);

        internal virtual bool Overlaps(Vector2 center, Vector2 size) => false;
    }

    /// <summary>An axis-aligned box around the object's position plus the offset.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        /// <summary>
        /// Ignores the transform's rotation and scale, both of which Unity applies to the box.
        /// </summary>
        internal override bool Overlaps(Vector2 center, Vector2 other)
        {
            var mine = (Vector2)transform.position + offset;
            return Math.Abs(mine.x - center.x) * 2 <= size.x + other.x &&
                   Math.Abs(mine.y - center.y) * 2 <= size.y + other.y;
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// The angle is ignored; Unity rotates the box by it.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = -1) =>
            Colliders(layerMask).Where(c => c.Overlaps(point, size)).ToArray();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) =>
            OverlapPointAll(point, layerMask).FirstOrDefault();

        /// <summary>Nearest to the camera (lowest z) first.</summary>
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -1) =>
            Colliders(layerMask).Where(c => c.Overlaps(point, Vector2.zero))
                .OrderBy(c => c.transform.position.z).ToArray();

        /// <summary>
        /// A mask of -1 takes every layer, while Unity's default mask leaves out the Ignore Raycast
        /// layer.
        /// </summary>
        private static IEnumerable<Collider2D> Colliders(int mask) =>
            EngineHost.Live.Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled);
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Always returns true; Unity's SetFloat returns false for a name that is not an exposed
        /// parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);

    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.Analytics
{
    // Imported by HoldToFillManager and never used.
    internal static class AnalyticsNamespace
    {
    }
}
