// Stand-in for the Unity engine: MonoBehaviour messages (Awake, Update, OnDestroy), coroutines,
// Time, and the frame call that the host makes in place of the engine's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // This starts even when the object is inactive; Unity refuses to start a coroutine on
            // an inactive object and logs an error.
            var coroutine = new Coroutine(this, routine);
            EngineLoop.Coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.Stopped = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly IEnumerator _routine;
        int _resumeFrame;
        float _resumeTime;
        internal bool Stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
        }

        /// <summary>
        /// A coroutine ends only when it is stopped, runs out or its owner is destroyed; Unity also
        /// stops a behaviour's coroutines when its object is deactivated.
        /// </summary>
        internal bool Finished => Stopped || _owner == null;
        internal bool Due => EngineLoop.FrameCount >= _resumeFrame && Time.time >= _resumeTime;

        internal void Resume()
        {
            try
            {
                if (!_routine.MoveNext())
                {
                    Stopped = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[Engine] Coroutine: {e}");
                Stopped = true;
                return;
            }
            _resumeFrame = EngineLoop.FrameCount + 1;
            // Only WaitForSeconds delays by time; any other yield, a yielded Coroutine included,
            // resumes the next frame, while Unity waits for a yielded coroutine to end.
            _resumeTime = _routine.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0f;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    /// <summary>The host's frame call: one frame of the given length.</summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static int FrameCount;

        public static void RunFrame(float deltaTime)
        {
            FrameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            foreach (var obj in Object.Live.ToArray())
                if (obj is Behaviour b && !b.Destroyed && b.enabled && b.gameObject.InScene && b.gameObject.activeInHierarchy)
                    Messages.Send(b, "Update");
            foreach (var coroutine in Coroutines.ToArray())
                if (!coroutine.Finished && coroutine.Due) coroutine.Resume();
            Coroutines.RemoveAll(c => c.Finished);
        }
    }

    /// <summary>Calls a component's message method, private ones included, as the engine does.</summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(Component target, string message)
        {
            var key = (target.GetType(), message);
            if (!Cache.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Cache[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine($"[Engine] {target.GetType().Name}.{message}: {e.InnerException}");
            }
        }
    }
}
