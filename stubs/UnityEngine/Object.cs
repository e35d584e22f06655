// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform) and the script attributes, written from what the scripts call. Objects live in the
// world that Player keeps; lifecycle messages are sent by Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None, DontSave, HideAndDontSave }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        /// <summary>
        /// Unlike Unity, == is not overloaded here, so a destroyed object still compares unequal to
        /// null by ==. Only this bool conversion, and the filters built on it, see destruction.
        /// </summary>
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static T Instantiate<T>(T original) where T : Object
        {
            var component = original as Component;
            if (component == null)
            {
                return (T)(Object)((GameObject)(Object)original).Clone(null);
            }
            var copy = component.gameObject.Clone(null);
            return (T)(Object)copy.components[component.gameObject.components.IndexOf(component)];
        }

        public static void DestroyImmediate(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                go.Destroy();
                return;
            }
            var component = obj as Component;
            if (component != null)
            {
                Player.Disable(component);
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Player.objects.SelectMany(go => go.components).OfType<T>().FirstOrDefault(c => c);
        }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
        public override string ToString() { return name; }
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        public Transform transform { get; private set; }
        public Scene scene { get; private set; }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            scene = Player.activeScene;
            transform = AddComponent<Transform>();
            Player.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.Where(c => c).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// This matches the whole name against every object. Unity's Find, by contrast, skips
        /// inactive objects and treats a name containing '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Player.objects.FirstOrDefault(go => go.name == name);
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name + (parent ? "" : "(Clone)"));
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParent(parent);
            foreach (var component in components.Skip(1))
            {
                var c = (Component)component.ShallowCopy();
                c.gameObject = copy;
                var behaviour = c as Behaviour;
                if (behaviour != null)
                {
                    behaviour.awake = behaviour.started = behaviour.active = false;
                }
                copy.components.Add(c);
            }
            foreach (var child in transform.children)
            {
                child.gameObject.Clone(copy.transform);
            }
            return copy;
        }

        internal void Destroy()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.Destroy();
            }
            foreach (var component in components)
            {
                Player.Disable(component);
                component.destroyed = true;
            }
            transform.SetParent(null);
            destroyed = true;
            Player.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>
        /// includeInactive is only passed down and never checked, so every component on this object
        /// and its descendants is returned. Unity, given false, leaves out inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var all = new List<T>(gameObject.components.OfType<T>());
            foreach (var child in transform.children)
            {
                all.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            }
            return all.ToArray();
        }
    }

    public class Behaviour : Component
    {
        internal bool awake, started, active;
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                if (awake && !destroyed)
                {
                    if (value) Player.Enable(this); else Player.Disable(this);
                }
            }
        }

        /// <summary>
        /// True from just before OnEnable to just before OnDisable.
        /// </summary>
        public bool isActiveAndEnabled { get { return active; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time)
        {
            Player.invokes.Add(Tuple.Create(this, methodName, Time.time + time));
        }

        /// <summary>
        /// Runs the routine to its first yield now; Player resumes it at the end of every frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Player.coroutines.Add(Tuple.Create(this, routine));
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Setting it keeps the world position and rotation, as Unity does.
        /// </summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                // Only position and rotation are carried over, and localScale is left as it was;
                // Unity's parent setter also keeps the world scale.
                var pos = position;
                var rot = rotation;
                SetParent(value);
                position = pos;
                rotation = rot;
            }
        }

        /// <summary>
        /// This keeps the local values, as Unity's SetParent(parent, false) does. Unity's
        /// one-argument SetParent keeps world values instead.
        /// </summary>
        internal void SetParent(Transform value)
        {
            if (_parent) _parent.children.Remove(this);
            _parent = value;
            if (value) value.children.Add(this);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent ? _parent.localToWorldMatrix * local : local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return _parent ? _parent.localToWorldMatrix.MultiplyPoint(localPosition) : localPosition; }
            set { localPosition = _parent ? _parent.worldToLocalMatrix.MultiplyPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return _parent ? _parent.rotation * localRotation : localRotation; }
            set { localRotation = _parent ? Quaternion.From(System.Numerics.Quaternion.Inverse(_parent.rotation.N)) * value : value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Turns about the object's own axes.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
