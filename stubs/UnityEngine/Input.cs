// Stands in for Unity's input: touches, keys and the mouse of one frame. The setters are the
// engine's part: they give the next frame its input, which the frame loop clears after it.
namespace UnityEngine
{
    public static class Input
    {
        private static KeyCode? keyDown;
        private static bool mouseButtonDown;

        public static Touch[] touches { get; private set; } = new Touch[0];

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return keyDown == key;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseButtonDown;
        }

        public static void SetTouches(params Touch[] next)
        {
            touches = next;
        }

        public static void SetKeyDown(KeyCode key)
        {
            keyDown = key;
        }

        public static void SetMouseButtonDown(Vector3 position)
        {
            mousePosition = position;
            mouseButtonDown = true;
        }

        internal static void Clear()
        {
            touches = new Touch[0];
            keyDown = null;
            mouseButtonDown = false;
        }
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        A,
        D,
        S,
        W
    }
}
