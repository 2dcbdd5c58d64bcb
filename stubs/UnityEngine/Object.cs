// Stand-in for Unity's object model (Unity cannot be had here): Object, GameObject, Component,
// Transform, RectTransform, Behaviour, MonoBehaviour and the coroutine types, with the members
// that the scripts call and the lifecycle that they rely on. Engine runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string m_Name;
        internal bool m_IsDestroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Components of the type on objects active in the hierarchy.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.FindObjectsOfType<T>();
        }

        public static void Destroy(Object iObject)
        {
            Engine.Destroy(iObject);
        }
    }

    public class GameObject : Object
    {
        List<Component> m_Components = new List<Component>();
        Transform m_Transform;
        bool m_IsActiveSelf = true;

        /// <summary>
        /// Camera.main looks for "MainCamera".
        /// </summary>
        public string tag;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string iName)
        {
            name = iName;
            m_Transform = AddComponent<Transform>();
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public bool activeInHierarchy
        {
            get { return m_IsActiveSelf && !m_IsDestroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Components not woken yet, here and in the children, wake when the object becomes
        /// active in the hierarchy.
        /// </summary>
        public void SetActive(bool iValue)
        {
            m_IsActiveSelf = iValue;
            if (activeInHierarchy)
            {
                WakeAll();
            }
        }

        void WakeAll()
        {
            foreach (Component _Component in m_Components.ToArray())
            {
                _Component.Wake();
            }
            foreach (Transform _Child in m_Transform.m_Children.ToArray())
            {
                if (_Child.gameObject.m_IsActiveSelf)
                {
                    _Child.gameObject.WakeAll();
                }
            }
        }

        /// <summary>
        /// Awake runs at once on an active object. A RectTransform takes the Transform's place.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T _Component = new T();
            _Component.m_GameObject = this;
            if (_Component is Transform)
            {
                if (m_Transform != null)
                {
                    m_Components.Remove(m_Transform);
                    ((Transform)(Component)_Component).SetParent(m_Transform.parent);
                    m_Transform.SetParent(null);
                }
                m_Transform = (Transform)(Component)_Component;
            }
            m_Components.Add(_Component);
            if (m_Transform != null && activeInHierarchy)
            {
                _Component.Wake();
            }
            return _Component;
        }

        /// <summary>
        /// Finds subclasses of T too.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component _Component in m_Components)
            {
                if (_Component is T)
                {
                    return (T)(object)_Component;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Searches the object, then its children depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T _Found = GetComponent<T>();
            for (int i = 0; _Found == null && i < m_Transform.m_Children.Count; i++)
            {
                _Found = m_Transform.m_Children[i].gameObject.GetComponentInChildren<T>();
            }
            return _Found;
        }

        internal List<T> GetComponents<T>()
        {
            List<T> _Found = new List<T>();
            foreach (Component _Component in m_Components)
            {
                if (_Component is T)
                {
                    _Found.Add((T)(object)_Component);
                }
            }
            return _Found;
        }

        internal void RemoveComponent(Component iComponent)
        {
            m_Components.Remove(iComponent);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_IsAwake;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        internal void Wake()
        {
            if (m_IsAwake)
            {
                return;
            }
            m_IsAwake = true;
            if (this is MonoBehaviour)
            {
                Engine.Call((MonoBehaviour)this, "Awake");
            }
        }
    }

    public class Transform : Component
    {
        internal List<Transform> m_Children = new List<Transform>();
        Transform m_Parent;

        public Vector3 position;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Vector3 eulerAngles;

        public Transform parent
        {
            get { return m_Parent; }
        }

        public void SetParent(Transform iParent)
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = iParent;
            if (iParent != null)
            {
                iParent.m_Children.Add(this);
            }
        }

        public void Rotate(Vector3 iEulers)
        {
            eulerAngles = eulerAngles + iEulers;
        }

        /// <summary>
        /// Empty where nothing has moved it, so that `show` leaves it out.
        /// </summary>
        public override string ToString()
        {
            string _Text = "position " + position + " rotation " + eulerAngles + " scale " + localScale;
            return _Text == "position (0.00, 0.00, 0.00) rotation (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00)" ? string.Empty : _Text;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;

        public override string ToString()
        {
            return "size " + sizeDelta + " at " + anchoredPosition;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        /// <summary>
        /// The engine's per-frame call for enabled behaviours of active objects.
        /// </summary>
        internal virtual void OnFrame()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_IsStarted;

        internal override void OnFrame()
        {
            if (m_IsStarted)
            {
                Engine.Call(this, "Update");
            }
        }

        /// <summary>
        /// Runs the body at once up to its first yield.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator iRoutine)
        {
            return Engine.StartCoroutine(this, iRoutine);
        }

        /// <summary>
        /// Calls the method of that name, private ones too, after iTime seconds.
        /// </summary>
        public void Invoke(string iMethodName, float iTime)
        {
            Engine.Invoke(this, iMethodName, iTime);
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_ResumeTime;
        internal bool m_IsDone;
    }

    public class WaitForSeconds
    {
        internal float m_Seconds;

        public WaitForSeconds(float iSeconds)
        {
            m_Seconds = iSeconds;
        }
    }

    public class AsyncOperation
    {
        public virtual bool isDone
        {
            get { return true; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }
}
