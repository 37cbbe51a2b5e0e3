// Stand-in for the Unity engine's player loop (UnityEngine): the host calls Engine.RunFrame once a
// frame. It calls Start once on new behaviours, then Update, steps the coroutines and calls
// LateUpdate, on behaviours of active objects. A coroutine waits a frame on a yielded null or
// number, and runs a yielded IEnumerator or Coroutine to its end first.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private Coroutine m_waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            m_stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; private set; }

        internal bool IsDone { get { return m_stack.Count == 0; } }

        internal void Step()
        {
            while (m_stack.Count > 0)
            {
                if (m_waitFor != null && !m_waitFor.IsDone)
                {
                    return;
                }
                m_waitFor = null;
                IEnumerator top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator)
                {
                    m_stack.Push((IEnumerator)top.Current);
                }
                else if (top.Current is Coroutine)
                {
                    m_waitFor = (Coroutine)top.Current;
                }
                else
                {
                    return;
                }
            }
        }
    }

    public static class Engine
    {
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in _Live())
            {
                if (!behaviour.m_started)
                {
                    behaviour.m_started = true;
                    IEnumerator routine = _Call(behaviour, "Start") as IEnumerator;
                    if (routine != null)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in _Live())
            {
                _Call(behaviour, "Update");
            }
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                // Coroutines of a behaviour whose object has been deactivated are still stepped
                // here, unlike Unity, which stops a behaviour's coroutines when its GameObject is
                // deactivated.
                if (coroutine.Owner != null)
                {
                    coroutine.Step();
                }
            }
            s_coroutines.RemoveAll(c => c.IsDone || c.Owner == null);
            foreach (MonoBehaviour behaviour in _Live())
            {
                _Call(behaviour, "LateUpdate");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutine.Step();
            if (!coroutine.IsDone)
            {
                s_coroutines.Add(coroutine);
            }
            return coroutine;
        }

        internal static void Register(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour == null)
            {
                return;
            }
            behaviour.m_awoken = false;
            behaviour.m_started = false;
            s_behaviours.Add(behaviour);
            if (behaviour.gameObject.activeInHierarchy)
            {
                Awake(behaviour);
            }
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            if (!behaviour.m_awoken)
            {
                behaviour.m_awoken = true;
                _Call(behaviour, "Awake");
            }
        }

        internal static T[] Find<T>() where T : Object
        {
            // Only registered behaviours are searched, so a type such as Transform or Renderer
            // gives an empty array here, unlike Unity, which also finds the other active
            // components of that type.
            return _Live().OfType<T>().ToArray();
        }

        private static List<MonoBehaviour> _Live()
        {
            s_behaviours.RemoveAll(b => b == null);
            return s_behaviours.FindAll(b => b.m_awoken && b.gameObject.activeInHierarchy);
        }

        private static object _Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            // An exception thrown inside a message leaves RunFrame at once and skips the
            // behaviours after it, unlike Unity, which logs the exception and goes on with the
            // rest.
            return method == null ? null : method.Invoke(behaviour, null);
        }
    }
}
