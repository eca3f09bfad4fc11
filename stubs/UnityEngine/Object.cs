// Stand-in for the Unity engine's object model (Object, GameObject, components): not the engine.
// Only the members that this project calls, written from those callers.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// True when the object is not null, as in `if (transform)`.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        /// <summary>
        /// Adds a new T and calls its Awake at once, public or not, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
                ?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var component in _components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// This object first, then its children depth-first.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class
        {
            var found = GetComponent<T>();
            for (var i = 0; found == null && i < transform.childCount; i++)
            {
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            }
            return found;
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

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Avatar : Object
    {
    }

    public class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
    }

    /// <summary>
    /// No mesh: the weights are kept by index.
    /// </summary>
    public class SkinnedMeshRenderer : Component
    {
        private readonly Dictionary<int, float> _weights = new Dictionary<int, float>();

        public void SetBlendShapeWeight(int index, float value)
        {
            _weights[index] = value;
        }

        public float GetBlendShapeWeight(int index)
        {
            return _weights.TryGetValue(index, out var value) ? value : 0f;
        }
    }
}
