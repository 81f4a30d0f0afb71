// Stand-in for Unity's coroutine scheduler (Unity is not available here): resumes coroutines in the player loop as their yields allow.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal enum CoroutinePhase
    {
        Fixed,
        Update
    }

    internal sealed class CoroutineScheduler
    {
        private readonly List<Coroutine> running = new List<Coroutine>();

        public Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>
        /// The owner is ignored here, so any behaviour can stop the coroutine. Unity stops it only
        /// when StopCoroutine is called on the MonoBehaviour that started it.
        /// </summary>
        public void Stop(MonoBehaviour owner, Coroutine co)
        {
            co.Finished = true;
        }

        public void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in running)
            {
                if (ReferenceEquals(co.Owner, owner) && ReferenceEquals(co.Root, routine))
                {
                    co.Finished = true;
                }
            }
        }

        public void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running)
            {
                if (ReferenceEquals(co.Owner, owner))
                {
                    co.Finished = true;
                }
            }
        }

        public void Clear()
        {
            foreach (var co in running)
            {
                co.Finished = true;
            }
            running.Clear();
        }

        /// <summary>Resumes the coroutines whose wait ends in this phase.</summary>
        public void RunPhase(CoroutinePhase phase)
        {
            foreach (var co in running.ToArray())
            {
                if (co.Finished)
                {
                    continue;
                }
                if (co.Owner.isDestroyed || co.Owner.gameObject == null || !co.Owner.gameObject.activeInHierarchy)
                {
                    co.Finished = true;
                    continue;
                }
                if (IsReady(co, phase))
                {
                    Advance(co);
                }
            }
            running.RemoveAll(c => c.Finished);
        }

        private static bool IsReady(Coroutine co, CoroutinePhase phase)
        {
            if (co.Kind == WaitKind.FixedUpdate)
            {
                return phase == CoroutinePhase.Fixed && Engine.FixedStepCount > co.FixedMarker;
            }
            if (phase != CoroutinePhase.Update || Engine.FrameCount < co.ResumeFrame)
            {
                return false;
            }
            switch (co.Kind)
            {
                case WaitKind.Seconds:
                    return Engine.ScaledTime + 1e-6 >= co.WakeTime;
                case WaitKind.Coroutine:
                    return co.WaitedCoroutine.Finished;
                case WaitKind.Operation:
                    return co.WaitedOperation.isDone;
                default:
                    return true;
            }
        }

        /// <summary>Runs the coroutine until its next yield (nested enumerators run in place) and records what it waits for.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co.Finished)
            {
                var top = co.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Finished = true;
                    return;
                }
                if (co.Finished)
                {
                    return;
                }
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        co.Finished = true;
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                var nested = current as IEnumerator;
                if (nested != null)
                {
                    co.Stack.Push(nested);
                    continue;
                }
                SetWait(co, current);
                return;
            }
        }

        private static void SetWait(Coroutine co, object yielded)
        {
            co.ResumeFrame = Engine.FrameCount + 1;
            co.WaitedCoroutine = null;
            co.WaitedOperation = null;
            if (yielded is WaitForSeconds)
            {
                co.Kind = WaitKind.Seconds;
                co.WakeTime = Engine.ScaledTime + ((WaitForSeconds)yielded).m_Seconds;
            }
            else if (yielded is WaitForFixedUpdate)
            {
                co.Kind = WaitKind.FixedUpdate;
                co.FixedMarker = Engine.FixedStepCount;
            }
            else if (yielded is Coroutine)
            {
                co.Kind = WaitKind.Coroutine;
                co.WaitedCoroutine = (Coroutine)yielded;
            }
            else if (yielded is AsyncOperation)
            {
                co.Kind = WaitKind.Operation;
                co.WaitedOperation = (AsyncOperation)yielded;
            }
            else
            {
                co.Kind = WaitKind.NextFrame;
            }
        }
    }
}
