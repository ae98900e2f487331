/*
 * Base for background job queues driven by Unity's frame loop. Callers enqueue data, and each
 * Update hands at most one job to the thread pool. The subclass's Worker then dequeues and
 * processes the item and sets IsThreadFree back to true. Because dispatch requires IsThreadFree,
 * jobs run one after another. Where both locks are held together, ThreadFreeLocker is taken first.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace JalleNor.PixCraft.Threading
{
    public abstract class JobQueueController<D> : MonoBehaviour
    {
        protected readonly object QueueLocker = new object();
        protected readonly object ThreadFreeLocker = new object();

        private Queue<D> _queue = new Queue<D>();

        protected Queue<D> Queue
        {
            get { return _queue; }
            set { _queue = value; }
        }

        private bool _isThreadFree = true;

        public bool IsThreadFree
        {
            get
            {
                lock (ThreadFreeLocker)
                {
                    return _isThreadFree;
                }
            }
            protected set
            {
                lock (ThreadFreeLocker)
                {
                    _isThreadFree = value;
                }
            }
        }

        /// <summary>
        /// Subclasses can drop duplicates by overriding IsInQueue, which runs under QueueLocker;
        /// the base version accepts everything.
        /// </summary>
        public void QueueData(D data)
        {
            lock (QueueLocker)
            {
                if (IsInQueue(data))
                {
                    return;
                }

                Queue.Enqueue(data);
            }
        }

        /// <summary>
        /// True only when nothing is queued and no worker is running.
        /// </summary>
        public bool IsQueueEmpty()
        {
            lock (ThreadFreeLocker)
            {
                lock (QueueLocker)
                {
                    return IsThreadFree && !(Queue.Count > 0);
                }
            }
        }

        /// <summary>
        /// Spins on the calling thread, dispatching jobs as the worker frees up, until everything
        /// queued has finished.
        /// </summary>
        public void ClearQueue()
        {
            while (!IsQueueEmpty())
            {
                UpdateQueueItem();
            }
        }

        private void Update()
        {
            UpdateQueueItem();
        }

        private void UpdateQueueItem()
        {
            lock (ThreadFreeLocker)
            {
                lock (QueueLocker)
                {
                    if (IsThreadFree && Queue.Count > 0)
                    {
                        // Marked busy before queuing the work item, so the next frame cannot
                        // dispatch a second worker.
                        IsThreadFree = false;
                        ThreadPool.QueueUserWorkItem(Worker);
                    }
                }
            }
        }

        protected abstract void Worker(object data);

        protected virtual bool IsInQueue(D data)
        {
            return false;
        }
    }
}
