// Stands in for Unity's camera, physics, screen, log and devices. The devices only report through
// Debug.Log what they would do.
using System;
using System.Linq;

namespace UnityEngine
{
    public class SpriteRenderer : Behaviour
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public static class Physics2D
    {
        /// <summary>A collider on a layer of the mask whose object stands within radius of point.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            return Engine.Components<Collider2D>().FirstOrDefault(c => (layerMask & 1 << c.gameObject.layer) != 0 && ((Vector2)c.transform.position - point).magnitude <= radius);
        }
    }

    /// <summary>Orthographic: pixelsPerUnit screen pixels to a world unit, the camera's position at the screen's centre.</summary>
    public class Camera : Behaviour
    {
        public float pixelsPerUnit = 100;

        public static Camera main
        {
            get { return FindObjectOfType<Camera>(); }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return new Vector3((position.x - transform.position.x) * pixelsPerUnit + Screen.width / 2f, (position.y - transform.position.y) * pixelsPerUnit + Screen.height / 2f, 0);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return new Vector3((position.x - Screen.width / 2f) / pixelsPerUnit + transform.position.x, (position.y - Screen.height / 2f) / pixelsPerUnit + transform.position.y, 0);
        }
    }

    /// <summary>A 1080 x 1920 phone.</summary>
    public static class Screen
    {
        public static int width
        {
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("error: " + message);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("sound " + clip);
        }
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
            Debug.Log(gameObject.name + " animator trigger " + name);
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("vibrate");
        }
    }
}
