// Stand-in for UnityEngine, the engine's scripting API, which can't run here: only the members that
// the plug-in, the game stand-in, the start and the tests call. All objects live in one scene, and
// Engine.RunFrame plays the engine's part of a frame for the coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum FilterMode
    {
        Point
    }

    /// <summary>
    /// The host's frame loop: what the engine runs between two frames.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        /// <summary>
        /// Resumes each coroutine running at the start of the frame once, so `yield return null`
        /// waits exactly one frame.
        /// </summary>
        public static void RunFrame()
        {
            foreach (Coroutine coroutine in Running.ToArray())
            {
                // One stopped earlier in this frame doesn't resume.
                if (Running.Contains(coroutine) && !coroutine.Routine.MoveNext())
                {
                    Running.Remove(coroutine);
                }
            }
        }
    }

    public class Object
    {
        internal bool Destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// As in Unity, a destroyed object equals null and tests false.
        /// </summary>
        public static bool operator ==(Object a, Object b) => IsGone(a) ? IsGone(b) : !IsGone(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => !IsGone(obj);

        private static bool IsGone(Object obj) => obj is null || obj.Destroyed;

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// The live T on GameObjects that are active in the hierarchy.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return Engine.Scene.Where(go => go.activeInHierarchy).SelectMany(go => go.Components.OfType<T>()).ToArray();
        }

        /// <summary>
        /// Destroys a component, or a GameObject with its children; their behaviours get OnDestroy
        /// and lose their coroutines.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go && go)
            {
                foreach (GameObject part in go.Tree().ToArray())
                {
                    foreach (Component component in part.Components.ToArray())
                    {
                        part.Remove(component);
                    }

                    part.transform.Destroyed = part.Destroyed = true;
                    Engine.Scene.Remove(part);
                }

                go.transform.SetParent(null, false);
            }
            else if (obj is Component component && component)
            {
                component.gameObject.Remove(component);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        /// <summary>
        /// typeof(RectTransform) among the types makes the transform a RectTransform; the other
        /// types are added as components.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            activeSelf = true;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Engine.Scene.Add(this);
            foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Send("Awake");
                if (activeInHierarchy)
                {
                    behaviour.Send("OnEnable");
                }
            }

            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// What becomes active in the hierarchy gets OnEnable; what becomes inactive loses its
        /// coroutines, as in Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            GameObject[] tree = Tree().ToArray();
            bool[] before = tree.Select(go => go.activeInHierarchy).ToArray();
            activeSelf = value;
            for (int i = 0; i < tree.Length; i++)
            {
                if (tree[i].activeInHierarchy == before[i])
                {
                    continue;
                }

                foreach (MonoBehaviour behaviour in tree[i].Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (value)
                    {
                        behaviour.Send("OnEnable");
                    }
                    else
                    {
                        behaviour.StopAllCoroutines();
                    }
                }
            }
        }

        /// <summary>
        /// This object, then each child's tree in order.
        /// </summary>
        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.Children.SelectMany(child => child.gameObject.Tree()));

        internal void Remove(Component component)
        {
            Components.Remove(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.StopAllCoroutines();
                behaviour.Send("OnDestroy");
            }

            component.Destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Itself first, then its children, depth first.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject.Tree()
                .Where(go => includeInactive || go.activeInHierarchy)
                .Select(go => go.GetComponent<T>())
                .FirstOrDefault(found => found != null);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the coroutine to its first yield at once; Engine.RunFrame resumes it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (routine.MoveNext())
            {
                Engine.Running.Add(coroutine);
            }

            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Engine.Running.Remove(routine);

        public void StopAllCoroutines() => Engine.Running.RemoveAll(coroutine => ReferenceEquals(coroutine.Owner, this));

        /// <summary>
        /// Unity finds a message method by its name, whatever its access.
        /// </summary>
        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        /// <summary>
        /// A direct child by its name.
        /// </summary>
        public Transform Find(string childName) => Children.FirstOrDefault(child => child.name == childName);

        /// <summary>
        /// The stand-in has no world positions, so local values stay either way.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(parent.Children.Count - 1);

        public void SetSiblingIndex(int index)
        {
            parent.Children.Remove(this);
            parent.Children.Insert(index, this);
        }
    }

    /// <summary>
    /// Unity's defaults for a new one: anchors and pivot in the middle, 100 × 100 units.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get; set; }

        /// <summary>
        /// The lower left corner relative to the anchors; setting it keeps the upper right one.
        /// </summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += Vector2.Scale(shift, Vector2.one - pivot);
            }
        }

        /// <summary>
        /// The upper right corner relative to the anchors; setting it keeps the lower left one.
        /// </summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += Vector2.Scale(shift, pivot);
            }
        }

        /// <summary>
        /// The anchors take their share of the parent's size and sizeDelta adds to it; the pivot
        /// sits at the local origin.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform rectParent ? rectParent.rect.size : Vector2.zero;
                Vector2 size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 one => new Vector2(1f, 1f);

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public override string ToString() => FormattableString.Invariant($"({x}, {y})");
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size => new Vector2(width, height);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Max(float a, float b) => Math.Max(a, b);

        public static float Abs(float f) => Math.Abs(f);

        /// <summary>
        /// Equal within a millionth of the larger magnitude, or of 1 near zero.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    public sealed class Texture2D : Object
    {
        private readonly Color[] _pixels;
        private readonly int _width;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _pixels = new Color[width * height];
        }

        public FilterMode filterMode { get; set; }

        public void SetPixel(int x, int y, Color color) => _pixels[y * _width + x] = color;

        /// <summary>
        /// Unity uploads the pixels to the GPU here; the stand-in has none.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }
}
