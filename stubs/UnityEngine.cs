// Stand-in for the Unity engine (UnityEngine): only the members the game's scripts call, and the
// few the host program needs to play the engine's part. Unity is not rebuilt: there is no
// rendering and no physics simulation. The host lays out the scene, registers prefabs
// (Resources.Add), sets the platform and the keys held (Input.SetKey), reports physics (rigidbody
// velocity, wheel rpm, OnTriggerEnter and OnCollisionEnter messages) and runs frames
// (PlayerLoop.Run).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // Copies a GameObject with its children and components. References inside the copy that
        // point at the original's parts are pointed at the copy's own.
        public static Object Instantiate(Object original)
        {
            var map = new Dictionary<Object, Object>();
            // A component passed as original fails this cast; Unity's Instantiate also takes a
            // component, copies its whole object and returns the copied component.
            var copy = Copy((GameObject)original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (var component in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(component, Remap(field.GetValue(component), map));
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.Attach(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1))
            {
                // MemberwiseClone copies every field, private ones included, and the loop in
                // Instantiate remaps all of them; Unity copies only serialized fields, so a
                // private field without SerializeField gets its initial value in a Unity copy but
                // the original's value here.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object part)
                return map.TryGetValue(part, out var copy) ? copy : part;
            if (!(value is Array array))
                return value;
            array = (Array)array.Clone();
            for (int i = 0; i < array.Length; i++)
                array.SetValue(Remap(array.GetValue(i), map), i);
            return array;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;
        /// <summary>
        /// Any string can be set as the tag here; Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            this.AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform => (Transform)this.components[0];
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => this.activeSelf = value;

        // An active object of that name anywhere in the scene; "A/B" is the child B of such an A.
        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            foreach (var found in scene.Where(g => g.name == path[0] && g.activeInHierarchy))
            {
                var t = found.transform;
                for (int i = 1; t != null && i < path.Length; i++)
                    t = t.children.Find(c => c.name == path[i] && c.gameObject.activeSelf);
                if (t != null)
                    return t.gameObject;
            }
            return null;
        }

        public Component GetComponent(Type type) => this.components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() where T : Component => (T)this.GetComponent(typeof(T));

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            this.components.Add(component);
            return component;
        }

        // Calls the method of that name on the object's behaviours; one that returns IEnumerator
        // is started as a coroutine.
        public void SendMessage(string methodName, object value = null)
        {
            if (!this.Deliver(methodName, value))
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName)
        {
            if (!this.Broadcast(methodName))
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        bool Broadcast(string methodName)
        {
            bool found = this.Deliver(methodName, null);
            foreach (var child in this.transform.children.ToList())
                found |= child.gameObject.Broadcast(methodName);
            return found;
        }

        bool Deliver(string methodName, object value)
        {
            bool found = false;
            foreach (var behaviour in this.components.OfType<MonoBehaviour>().ToList())
                found |= PlayerLoop.Call(behaviour, methodName, value);
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => this.gameObject.transform;
        public string tag { get => this.gameObject.tag; set => this.gameObject.tag = value; }
        public override string name { get => this.gameObject.name; set => this.gameObject.name = value; }

        public Component GetComponent(Type type) => this.gameObject.GetComponent(type);

        public T GetComponent<T>() where T : Component => this.gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            PlayerLoop.invokes.Add(new PlayerLoop.Timer { owner = this, method = methodName, due = PlayerLoop.now + time, rate = repeatRate });

        public void CancelInvoke(string methodName) => PlayerLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
    }

    // The host's call: runs frames, 50 a second. Each frame starts the behaviours new to the scene
    // (Start, once), then calls FixedUpdate (not while paused), Update, the invokes and coroutines
    // that are due, and LateUpdate, on active objects.
    public static class PlayerLoop
    {
        internal class Timer
        {
            internal MonoBehaviour owner;
            internal IEnumerator routine;
            internal string method;
            internal double due, rate;
        }

        const double Step = 0.02;
        internal static double now;
        internal static readonly List<Timer> invokes = new List<Timer>(), routines = new List<Timer>();
        internal static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Run(float seconds)
        {
            for (int frame = (int)Math.Ceiling(seconds / Step - 1e-6); frame > 0; frame--)
                Frame();
        }

        static void Frame()
        {
            Time.deltaTime = (float)(Step * Time.timeScale);
            now += Step * Time.timeScale;
            invokes.RemoveAll(t => !t.owner.gameObject.inScene);
            routines.RemoveAll(t => !t.owner.gameObject.inScene);
            List<MonoBehaviour> fresh;
            while ((fresh = Live().Where(b => !started.Contains(b)).ToList()).Count > 0)
                foreach (var behaviour in fresh)
                {
                    started.Add(behaviour);
                    Call(behaviour, "Start", null);
                }
            if (Time.timeScale > 0)
                Each("FixedUpdate");
            Each("Update");
            foreach (var timer in invokes.ToList())
                if (invokes.Contains(timer) && now >= timer.due - 1e-9)
                {
                    timer.due += timer.rate;
                    Call(timer.owner, timer.method, null);
                }
            foreach (var timer in routines.ToList())
                if (timer.owner.gameObject.inScene && now >= timer.due - 1e-9)
                    Resume(timer);
            Each("LateUpdate");
        }

        static List<MonoBehaviour> Live() =>
            GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static void Each(string method)
        {
            foreach (var behaviour in Live())
                if (behaviour.gameObject.inScene && behaviour.gameObject.activeInHierarchy && started.Contains(behaviour))
                    Call(behaviour, method, null);
        }

        internal static bool Call(MonoBehaviour behaviour, string name, object value)
        {
            var key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            if (method == null)
                return false;
            var args = method.GetParameters().Length == 1 ? new[] { value } : null;
            if (method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine)
                StartCoroutine(behaviour, routine);
            return true;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var timer = new Timer { owner = owner, routine = routine };
            routines.Add(timer);
            Resume(timer);
        }

        static void Resume(Timer timer)
        {
            if (!timer.routine.MoveNext())
                routines.Remove(timer);
            else
                timer.due = now + (timer.routine.Current is WaitForSeconds wait ? wait.seconds : 0);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)PlayerLoop.now;
        // 0 stops FixedUpdate, WaitForSeconds and invokes.
        public static float timeScale = 1f;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // Keeps the world position and rotation, as Unity does.
        public Transform parent
        {
            get => this.parentTransform;
            set
            {
                var position = this.position;
                var rotation = this.rotation;
                this.Attach(value);
                this.position = position;
                this.rotation = rotation;
            }
        }

        internal void Attach(Transform parent)
        {
            this.parentTransform?.children.Remove(this);
            this.parentTransform = parent;
            parent?.children.Add(this);
        }

        public int childCount => this.children.Count;

        public Transform GetChild(int index) => this.children[index];

        public Vector3 position
        {
            get => this.parentTransform == null ? this.localPosition : this.parentTransform.TransformPoint(this.localPosition);
            set => this.localPosition = this.parentTransform == null ? value : this.parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => this.parentTransform == null ? this.localRotation : this.parentTransform.rotation * this.localRotation;
            set => this.localRotation = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value;
        }

        public Vector3 up => this.rotation * Vector3.up;
        public Vector3 forward => this.rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = this.localPosition + this.localRotation * Vector3.Scale(this.localScale, point);
            return this.parentTransform == null ? p : this.parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = Quaternion.Inverse(this.localRotation) * ((this.parentTransform == null ? point : this.parentTransform.InverseTransformPoint(point)) - this.localPosition);
            return new Vector3(p.x / this.localScale.x, p.y / this.localScale.y, p.z / this.localScale.z);
        }

        public void LookAt(Transform target) => this.rotation = Quaternion.LookRotation(target.position - this.position);
    }

    public class Rigidbody : Component
    {
        public Vector3 centerOfMass;
        // What the host reports; nothing moves the body by itself.
        public Vector3 velocity;
        public float drag;
    }

    /// <summary>
    /// Colliders detect nothing here: OnTriggerEnter and OnCollisionEnter reach the scripts only
    /// when the host sends them, while in Unity the physics engine raises them.
    /// </summary>
    public class Collider : Component
    {
    }

    public struct WheelFrictionCurve
    {
        public float stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point;
    }

    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float suspensionDistance = 0.1f;
        public float steerAngle;
        public float motorTorque;
        public float brakeTorque;
        // What the host reports.
        public float rpm;
        /// <summary>
        /// A field here, so its stiffness can be set in place; in Unity sidewaysFriction is a
        /// property that returns a copy, so the curve must be read, changed and assigned back.
        /// </summary>
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { stiffness = 1 };

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default(WheelHit);
            bool grounded = Physics.Raycast(this.transform.TransformPoint(this.center), -this.transform.up, out RaycastHit ground, this.suspensionDistance + this.radius);
            hit.point = ground.point;
            return grounded;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
    }

    // The only thing a ray can hit is the ground plane, y = 0.
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            var d = direction.normalized;
            if (d.y >= 0 || origin.y < 0 || origin.y / -d.y > maxDistance)
                return false;
            hitInfo.distance = origin.y / -d.y;
            hitInfo.point = origin + d * hitInfo.distance;
            return true;
        }
    }

    public class AudioSource : Component
    {
        public float pitch = 1;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Nothing is played, and isPlaying stays true until Stop; in Unity it turns false when a
        /// clip that does not loop ends.
        /// </summary>
        public void Play() => this.isPlaying = true;

        public void Stop() => this.isPlaying = false;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static Object Load(string path, Type systemTypeInstance) =>
            prefabs.TryGetValue(path, out var prefab) && systemTypeInstance.IsInstanceOfType(prefab) ? prefab : null;

        // The host's call: registers a prefab under that path and keeps it out of the scene.
        public static void Add(string path, GameObject prefab)
        {
            prefabs[path] = prefab;
            foreach (var part in Below(prefab.transform).Prepend(prefab.transform))
            {
                part.gameObject.inScene = false;
                GameObject.scene.Remove(part.gameObject);
            }
        }

        static IEnumerable<Transform> Below(Transform t) => t.children.SelectMany(c => Below(c).Prepend(c));
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
    }

    public static class Application
    {
        // Set by the host.
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string loadedLevelName { get; private set; }
        public static string openedURL { get; private set; }

        // Records the level and empties the scene; the host lays out the next one.
        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
            Debug.Log("LoadLevel " + name);
            // The scene is emptied at once; Unity does not switch the scene until the current
            // frame is over.
            GameObject.scene.ForEach(g => g.inScene = false);
            GameObject.scene.Clear();
            PlayerLoop.started.Clear();
        }

        public static void OpenURL(string url)
        {
            // The address is only recorded and logged; Unity opens it with the system's handler.
            openedURL = url;
            Debug.Log("OpenURL " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static void SetString(string key, string value) => prefs[key] = value;

        public static string GetString(string key) => prefs.TryGetValue(key, out var value) ? (string)value : "";

        public static void SetInt(string key, int value) => prefs[key] = value;

        public static int GetInt(string key) => prefs.TryGetValue(key, out var value) ? (int)value : 0;

        public static void Save()
        {
        }
    }

    public enum KeyCode
    {
        Space,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
    }

    // The keys the host holds down, read as a keyboard would give them.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                held.Add(key);
            else
                held.Remove(key);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>
        /// The axis jumps straight to -1, 0 or 1 from the arrow keys alone; Unity's input manager
        /// eases it toward those values, maps other keys as well, and throws for an axis name it
        /// does not define, where this returns 0.
        /// </summary>
        public static float GetAxis(string axisName) =>
            axisName == "Vertical" ? Axis(KeyCode.UpArrow, KeyCode.DownArrow) :
            axisName == "Horizontal" ? Axis(KeyCode.RightArrow, KeyCode.LeftArrow) : 0;

        static float Axis(KeyCode positive, KeyCode negative) => (GetKey(positive) ? 1 : 0) - (GetKey(negative) ? 1 : 0);
    }
}
