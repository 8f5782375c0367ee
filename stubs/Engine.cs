// Stand-in for the Unity engine: only the members that this project calls, each doing the work that
// the scripts rely on. It draws, plays and reads no device; the start in example/ drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(d * a.x, d * a.y, d * a.z);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        internal static bool pressed;
        public static bool GetMouseButtonDown(int button) => pressed && button == 0;
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Keeps the original's name; Unity names the copy with a (Clone) suffix.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component => original.gameObject.Clone(parent).GetComponent<T>();

        public static void Destroy(Object obj)
        {
            // Takes only GameObjects and detaches them at once; Unity also destroys components and
            // defers removal to the end of the frame.
            GameObject gameObject = (GameObject)obj;
            gameObject.transform.SetParent(null);
            Engine.roots.Remove(gameObject);
        }

        /// <summary>
        /// Flags any GameObject and throws for a component; Unity also accepts a component and
        /// keeps only root objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];

        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            Engine.roots.Add(this);
        }

        /// <summary>
        /// Only sets the flag; Unity also sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => g.name == name);

        private Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            // Awake runs here even on an inactive object; Unity waits until the object is first
            // activated.
            Engine.Send(component, "Awake");
            return component;
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Skip(1))
            {
                copy.Add(component.Copy());
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Clone(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        public Vector3 position => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            Engine.roots.Remove(gameObject);
            parent = newParent;
            if (parent == null)
            {
                Engine.roots.Add(gameObject);
            }
            else
            {
                parent.children.Add(this);
            }
        }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// Starts with four zero UVs; a new Unity mesh has none, and its uv getter returns a copy
        /// rather than this array.
        /// </summary>
        public Vector2[] uv = new Vector2[4];
    }

    public class MeshFilter : Component
    {
        private bool own;
        public Mesh sharedMesh;

        // Reading mesh gives this filter a copy of the shared mesh the first time, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (!own)
                {
                    sharedMesh = new Mesh { uv = (Vector2[])sharedMesh.uv.Clone() };
                    own = true;
                }
                return sharedMesh;
            }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Camera : Component
    {
        /// <summary>
        /// Picks the first active camera of any tag; Unity picks the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => Engine.Active().Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
        /// <summary>
        /// Returns the point unchanged; Unity maps screen pixels through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    // A unit square, placed and scaled by its transform.
    public class BoxCollider2D : Component { }

    public struct RaycastHit2D
    {
        public Transform transform { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.transform != null;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Ignores direction and only tests whether the origin lies in a box; Unity casts along the
        /// direction.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            foreach (GameObject g in Engine.Active().Where(g => g.GetComponent<BoxCollider2D>() != null))
            {
                Vector3 centre = g.transform.position, size = g.transform.lossyScale;
                if (Math.Abs(origin.x - centre.x) <= size.x / 2 && Math.Abs(origin.y - centre.y) <= size.y / 2)
                {
                    return new RaycastHit2D { transform = g.transform };
                }
            }
            return default;
        }
    }

    // The player loop, which the start calls once a frame.
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();

        // An object is active only when it and all its parents are, so an inactive one's subtree is skipped.
        internal static IEnumerable<GameObject> Active() => roots.ToList().SelectMany(Tree);

        private static IEnumerable<GameObject> Tree(GameObject g) =>
            g.activeSelf ? new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject))) : Enumerable.Empty<GameObject>();

        internal static void Send(Component component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);

        public static void Clear() => roots.Clear();

        public static void Frame(float deltaTime, bool mousePressed)
        {
            Time.deltaTime = deltaTime;
            Input.pressed = mousePressed;
            List<MonoBehaviour> scripts = Active().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour script in scripts.Where(s => !s.started))
            {
                script.started = true;
                Send(script, "Start");
            }
            foreach (MonoBehaviour script in scripts)
            {
                Send(script, "Update");
            }
            Input.pressed = false;
            SceneManagement.SceneManager.Load();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static string pending;
        public static Action<string> builder;

        public static void LoadScene(string sceneName) => pending = sceneName;

        // Every object not kept goes; the start builds the scene of that name.
        internal static void Load()
        {
            if (pending != null)
            {
                string sceneName = pending;
                pending = null;
                Engine.roots.RemoveAll(g => !g.kept);
                builder(sceneName);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public bool interactable = true;
        public Action onClick;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
