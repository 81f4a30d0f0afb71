// Stand-in for Unity's coroutine types (Unity is not available here): YieldInstruction, Coroutine, the Wait* instructions, AsyncOperation.
using System;
using System.Collections;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Handle of a running coroutine (from MonoBehaviour.StartCoroutine); yield it to wait for the coroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly System.Collections.Generic.Stack<IEnumerator> Stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal bool Finished;

        // What the coroutine waits for.
        internal WaitKind Kind;
        internal int ResumeFrame;
        internal double WakeTime;
        internal long FixedMarker;
        internal Coroutine WaitedCoroutine;
        internal AsyncOperation WaitedOperation;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            Owner = owner;
            Root = root;
            Stack.Push(root);
        }
    }

    internal enum WaitKind
    {
        NextFrame,
        Seconds,
        FixedUpdate,
        Coroutine,
        Operation
    }

    /// <summary>Waits the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A yield instruction that keeps the coroutine waiting while keepWaiting is true (checked once per frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    /// <summary>
    /// A background operation; coroutines that yield it resume once isDone. SetDone may be called from any thread:
    /// `completed` is then raised on the engine loop thread.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool done;
        private bool completing;
        private float progressValue;
        private Action<AsyncOperation> completedHandlers;
        private readonly object gate = new object();
        private readonly int generation;

        public AsyncOperation()
        {
            generation = Engine.OperationStarted();
        }

        public bool isDone
        {
            get { return done; }
            internal set
            {
                if (value)
                {
                    SetDone();
                }
                else
                {
                    done = false;
                }
            }
        }

        public float progress
        {
            get { return done ? 1f : progressValue; }
            internal set { progressValue = value; }
        }

        /// <summary>Raised once when the operation is done (right away for handlers added after that).</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                bool runNow;
                lock (gate)
                {
                    runNow = completing;
                    if (!runNow)
                    {
                        completedHandlers += value;
                    }
                }
                if (runNow && value != null)
                {
                    value(this);
                }
            }
            remove
            {
                lock (gate)
                {
                    completedHandlers -= value;
                }
            }
        }

        /// <summary>
        /// Marks the operation done and raises completed on the loop thread. From another thread, the handlers are queued
        /// before isDone turns true, so they run in the same frame as the coroutines that see isDone.
        /// </summary>
        internal void SetDone()
        {
            Action<AsyncOperation> handlers;
            lock (gate)
            {
                if (completing)
                {
                    return;
                }
                completing = true;
                progressValue = 1f;
                handlers = completedHandlers;
                completedHandlers = null;
            }
            Engine.RunOnLoop(() =>
            {
                done = true;
                if (handlers != null)
                {
                    handlers(this);
                }
            });
            done = true;
            Engine.OperationFinished(generation);
        }
    }
}
