// Stands in for Unity's coroutines and time: a routine waits a frame, some seconds or a condition.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Coroutine
    {
        private readonly IEnumerator routine;
        private float resumeAt;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal bool Ready()
        {
            if (routine.Current is WaitUntil wait)
            {
                return wait.predicate();
            }
            // Half a frame absorbs the rounding of the summed time steps.
            return Time.time + Time.deltaTime / 2 >= resumeAt;
        }

        internal void Resume()
        {
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            // Anything but WaitForSeconds and WaitUntil waits for the next frame.
            var seconds = routine.Current as WaitForSeconds;
            resumeAt = Time.time + (seconds != null ? seconds.seconds : Time.deltaTime);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime = 0.02f;
    }
}
