// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform): only what the program's scripts call, with Unity's documented meaning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => (other == null || other is Object) && this == (other as Object);

        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            // Rebuilds from the builder registered for the source's prefab path. Only objects made
            // through RegisterPrefab can be cloned, and changes made to the source are lost; Unity
            // copies any object as it stands.
            GameObject clone = PlayerLoop.BuildPrefab(source._prefabPath);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent);
            PlayerLoop.AwakeTree(clone);
            return original is GameObject ? (T)(Object)clone : (T)(Object)clone.GetComponent(original.GetType());
        }

        public static void Destroy(Object obj)
        {
            // Destroys at once, with OnDestroy called during this call; Unity waits until the end
            // of the current frame.
            if (obj is GameObject gameObject)
            {
                gameObject.transform.parent?._children.Remove(gameObject.transform);
                PlayerLoop._roots.Remove(gameObject);
                PlayerLoop.DestroyTree(gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject._components.Remove(component);
                PlayerLoop.DestroyComponent(component);
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoop.ActiveObjects().SelectMany(o => o._components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal string _prefabPath;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform._gameObject = this;
            PlayerLoop.AddRoot(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _activeSelf = value;
            if (value)
            {
                PlayerLoop.AwakeTree(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component._gameObject = this;
            _components.Add(component);
            if (activeInHierarchy)
            {
                PlayerLoop.Awake(component);
            }
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) =>
            type.IsInstanceOfType(transform) ? transform : _components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => new Component[] { transform }.Concat(_components).OfType<T>().ToArray();

        /// <summary>
        /// An active object by name, or by a path from a root object when the name holds '/'.
        /// </summary>
        public static GameObject Find(string name)
        {
            // A name starting with '/' looks for a root whose name is empty and so gives null,
            // whereas Unity takes what follows as a root object's name.
            if (name.Contains("/"))
            {
                string[] parts = name.Split(new[] { '/' }, 2);
                GameObject root = PlayerLoop._roots.FirstOrDefault(r => r.name == parts[0] && r.activeInHierarchy);
                Transform found = root?.transform.Find(parts[1]);
                return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
            }
            return PlayerLoop.ActiveObjects().FirstOrDefault(o => o.name == name);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken;
        internal bool _started;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public override string name { get => _gameObject.name; set => _gameObject.name = value; }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: setting it calls no OnEnable or OnDisable as Unity would, though Frame
        /// still skips Start and Update of a disabled behaviour.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine up to its first yield now, then one step a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even on an inactive object, where Unity logs an error and refuses; Frame then
            // drops the coroutine on its first pass.
            var coroutine = new Coroutine { _owner = this, _routine = routine };
            if (PlayerLoop.Step(coroutine))
            {
                PlayerLoop._coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Transform parent { get => _parent; set => SetParent(value); }

        public int childCount => _children.Count;

        /// <summary>
        /// A plain stored value, not derived from the parent as Unity's world position is.
        /// </summary>
        public Vector3 position { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public void SetParent(Transform parent)
        {
            _parent?._children.Remove(this);
            PlayerLoop._roots.Remove(gameObject);
            _parent = parent;
            if (parent == null)
            {
                PlayerLoop.AddRoot(gameObject);
            }
            else
            {
                parent._children.Add(this);
            }
        }

        public Transform GetChild(int index) => _children[index];

        public void SetSiblingIndex(int index)
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
                _parent._children.Insert(Math.Max(0, Math.Min(index, _parent._children.Count)), this);
            }
        }

        /// <summary>
        /// A descendant by a '/'-separated path of child names, inactive ones included.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current?._children.FirstOrDefault(c => c.name == part);
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }

        public Vector2 anchorMax { get; set; } = Vector2.one;

        public Vector2 offsetMin { get; set; }

        public Vector2 offsetMax { get; set; }

        // With the pivot in the middle, a new size spreads evenly around the centre.
        public Vector2 sizeDelta
        {
            get => new Vector2(offsetMax.x - offsetMin.x, offsetMax.y - offsetMin.y);
            set
            {
                Vector2 grow = new Vector2(value.x - sizeDelta.x, value.y - sizeDelta.y);
                offsetMin = new Vector2(offsetMin.x - grow.x / 2, offsetMin.y - grow.y / 2);
                offsetMax = new Vector2(offsetMax.x + grow.x / 2, offsetMax.y + grow.y / 2);
            }
        }
    }
}
