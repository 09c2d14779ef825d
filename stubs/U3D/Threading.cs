// Stand-in for the U3D threading plug-in: ThreadPool runs queued work on at most maxThreads worker
// threads; Task.Run runs an action there and ContinueInMainThreadWith hands the finished task to
// the main thread on a later frame (through the engine stand-in's Engine.Post).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace U3D.Threading
{
    public class ThreadPool
    {
        public int maxThreads = Environment.ProcessorCount;

        private readonly Queue<Action> _queue = new Queue<Action>();
        private int _threads;

        /// <summary>
        /// Queues the work; a new worker starts while fewer than maxThreads are running, and a
        /// worker ends when the queue is empty. The work must not throw.
        /// </summary>
        internal void Enqueue(Action work)
        {
            lock (_queue)
            {
                _queue.Enqueue(work);
                if (_threads >= Math.Max(1, maxThreads))
                    return;
                _threads++;
            }
            new System.Threading.Thread(Work) { IsBackground = true, Name = "U3D worker" }.Start();
        }

        private void Work()
        {
            while (true)
            {
                Action work;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _threads--;
                        return;
                    }
                    work = _queue.Dequeue();
                }
                work();
            }
        }
    }
}

namespace U3D.Threading.Tasks
{
    public class Task
    {
        private readonly object _gate = new object();
        private bool _isCompleted;
        private Action<Task> _continuation;

        /// <summary>
        /// What the action threw, or null.
        /// </summary>
        public AggregateException Exception { get; private set; }

        public static Task Run(Action action, ThreadPool pool)
        {
            var task = new Task();
            Engine.WorkStarted();
            pool.Enqueue(() => {
                task.Execute(action);
                Engine.WorkEnded();
            });
            return task;
        }

        private void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                Exception = new AggregateException(e);
            }
            Action<Task> continuation;
            lock (_gate)
            {
                _isCompleted = true;
                continuation = _continuation;
                _continuation = null;
            }
            if (continuation != null)
                Engine.Post(() => continuation(this));
        }

        /// <summary>
        /// Runs the continuation on the main thread on a frame after the action has ended,
        /// whether or not it threw.
        /// </summary>
        public void ContinueInMainThreadWith(Action<Task> continuation)
        {
            lock (_gate)
            {
                if (!_isCompleted)
                {
                    _continuation += continuation;
                    return;
                }
            }
            Engine.Post(() => continuation(this));
        }
    }
}
