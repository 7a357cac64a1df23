// Stands in for Unity's objects, game objects and components: only the members that the game's
// scripts call, and SetActive for a scene builder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static implicit operator bool(Object o)
        {
            // Only a null check here; Unity also gives false for an object that has been
            // destroyed.
            return o is not null;
        }

        /// <summary>A new active object with a copy of each of the original's components, fields and all, each woken.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name);
            copy.layer = original.layer;
            copy.transform.position = position;
            foreach (var component in original.components)
            {
                var clone = (Component)component.MemberwiseClone();
                clone.awake = false;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.started = false;
                    behaviour.coroutines = new List<Coroutine>();
                }
                copy.Attach(clone);
            }
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.Components<T>().FirstOrDefault();
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            Engine.objects.Add(this);
        }

        /// <summary>An inactive object is neither woken, updated nor found.</summary>
        public bool activeSelf { get; private set; } = true;

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Attach(new T());
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            component.Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            // This stub calls no OnDisable when an object is deactivated, which Unity does for its
            // enabled behaviours.
            activeSelf = value;
            foreach (var component in components.ToList())
            {
                component.Wake();
            }
        }
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>This stand-in has no child objects: the object itself is searched.</summary>
        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal void Wake()
        {
            if (!awake && gameObject.activeSelf)
            {
                awake = true;
                // Only Awake is called here; Unity also calls OnEnable on an enabled behaviour as
                // it wakes.
                Engine.Call(this, "Awake");
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();
        internal bool started;

        /// <summary>Runs the routine to its first yield at once; the frame loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in coroutines)
            {
                coroutine.done = true;
            }
        }

        internal void ResumeCoroutines()
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.Ready())
                {
                    coroutine.Resume();
                }
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }
    }
}
