// Stands in for the Unity engine's own loop, not its API: the scene's objects, a frame step and a
// scene clear.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// One frame: Start once and Update on each enabled behaviour, then the coroutines resume,
        /// time advances by Time.deltaTime and the frame's input is cleared.
        /// </summary>
        public static void Step()
        {
            foreach (var behaviour in Components<MonoBehaviour>().ToList())
            {
                if (!behaviour.enabled)
                {
                    continue;
                }
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                Call(behaviour, "Update");
            }
            foreach (var behaviour in Components<MonoBehaviour>().ToList())
            {
                behaviour.ResumeCoroutines();
            }
            Time.time += Time.deltaTime;
            Input.Clear();
        }

        public static void Step(float seconds)
        {
            for (float passed = 0; passed < seconds - Time.deltaTime / 2; passed += Time.deltaTime)
            {
                Step();
            }
        }

        /// <summary>Sends OnDestroy to every component and empties the scene, so that the next one starts fresh.</summary>
        public static void Clear()
        {
            foreach (var component in objects.SelectMany(o => o.components).ToList())
            {
                Call(component, "OnDestroy");
            }
            objects.Clear();
            Time.time = 0;
            Input.Clear();
        }

        internal static IEnumerable<T> Components<T>()
        {
            return objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>();
        }

        internal static void Call(Component component, string method)
        {
            component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }
}
