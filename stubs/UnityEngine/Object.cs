// Stand-in for Unity: objects, components, the transform hierarchy, behaviours and the
// frames that the host (examples/Play) runs, done plainly for the scripts to run under Mono.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        // A destroyed object equals null, as in Unity
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original) => original.Copy(null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = original.Copy(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // Goes at the end of the frame
        public static void Destroy(Object obj) => Application.destroyQueue.Add(obj);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unlike Unity, no OnEnable or OnDisable message is sent here.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(o => o.activeInHierarchy && o.tag == tag).ToArray();

        // The host keeps a prefab inactive, out of the scene; its copies are active
        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name) { tag = tag, activeSelf = parent == null || activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }

        internal void Remove()
        {
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.Remove();
            }
            transform.parent?.children.Remove(transform);
            components.ForEach(c => c.destroyed = true);
            destroyed = true;
            scene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        /// <summary>
        /// A shallow copy: reference fields still point at the original's objects, whereas Unity's
        /// Instantiate copies serialized fields and points references within the copied hierarchy
        /// at the copies.
        /// </summary>
        internal Component Clone() => (Component)MemberwiseClone();
    }

    // Children move, turn and scale with their parent
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parent.rotation) * (value - parent.position), scale = parent.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = oldPosition;
                rotation = oldRotation;
            }
        }

        // About the object's own axes, in degrees
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    public class MonoBehaviour : Component
    {
        class Repeating
        {
            public string method;
            public float next, rate;
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        readonly List<Repeating> repeating = new List<Repeating>();
        internal bool started;

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            repeating.Add(new Repeating { method = methodName, next = Time.time + time, rate = repeatRate });

        internal void RunRepeating()
        {
            foreach (Repeating call in repeating.Where(r => r.next <= Time.time).ToList())
            {
                call.next += call.rate;
                Send(call.method);
            }
        }

        // Messages are found by name, private ones too; what a script throws is logged and the frame goes on
        internal void Send(string message, params object[] args)
        {
            if (!methods.TryGetValue((GetType(), message), out MethodInfo method))
            {
                methods[(GetType(), message)] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try
            {
                method?.Invoke(this, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    // The player loop, run by the host one frame a call
    public static class Application
    {
        internal static readonly List<Object> destroyQueue = new List<Object>();

        static void ForEachBehaviour(Action<MonoBehaviour> action)
        {
            foreach (MonoBehaviour behaviour in GameObject.scene.ToList().SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.gameObject.activeInHierarchy && !behaviour.destroyed)
                {
                    action(behaviour);
                }
            }
        }

        public static void RunFrame()
        {
            ForEachBehaviour(b =>
            {
                if (!b.started)
                {
                    b.started = true;
                    // Awake and Start run back to back for each behaviour, so one script's Start
                    // may run before another's Awake; Unity runs Awake for all scripts loaded
                    // together before any Start.
                    b.Send("Awake");
                    b.Send("Start");
                }
            });
            ForEachBehaviour(b => b.Send("FixedUpdate"));
            Physics.Step();
            ForEachBehaviour(b => b.Send("Update"));
            ForEachBehaviour(b => b.RunRepeating());
            Time.time += Time.deltaTime;
            Input.EndFrame();
            // Only GameObjects are removed; a Component passed to Destroy is dropped here, whereas
            // Unity removes it from its object.
            foreach (GameObject gameObject in destroyQueue.OfType<GameObject>())
            {
                gameObject.Remove();
            }
            destroyQueue.Clear();
        }

        // OnApplicationQuit to each behaviour; the next scene starts anew
        public static void Quit()
        {
            ForEachBehaviour(b => b.Send("OnApplicationQuit"));
            GameObject.scene.Clear();
            Time.time = 0;
            PlayerPrefs.Reload();
        }
    }
}
