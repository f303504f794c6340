using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Priority of a queued work item: every Normal item runs before any Low one.
    /// </summary>
    public enum WorkItemPriority
    {
        Normal,
        Low
    }

    /// <summary>
    /// Runs work items one at a time on its own background thread. Enqueue may be called from any
    /// thread; an item that throws is traced and the queue goes on; items are not disposed after
    /// running, since some are re-enqueued.
    /// </summary>
    public class WorkQueue : IDisposable
    {
        private readonly object sync = new object();
        private readonly Queue<WorkItem> normalItems = new Queue<WorkItem>();
        private readonly Queue<WorkItem> lowItems = new Queue<WorkItem>();
        private bool running;
        private bool disposed;

        public WorkQueue()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "MitaSpy work queue";
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void Enqueue(WorkItem item)
        {
            Enqueue(item, WorkItemPriority.Normal);
        }

        public void Enqueue(WorkItem item, WorkItemPriority priority)
        {
            Validate.ArgumentNotNull(item, "item");
            lock (sync)
            {
                if (disposed)
                {
                    return;
                }
                (priority == WorkItemPriority.Low ? lowItems : normalItems).Enqueue(item);
                Monitor.Pulse(sync);
            }
        }

        /// <summary>
        /// True when nothing is queued and no item is running.
        /// </summary>
        public bool IsEmpty()
        {
            lock (sync)
            {
                return !running && normalItems.Count == 0 && lowItems.Count == 0;
            }
        }

        /// <summary>
        /// Drops the waiting items and ends the thread after the running item; it does not wait
        /// for that item, which may be blocked in Invoke on the closing UI thread.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                normalItems.Clear();
                lowItems.Clear();
                Monitor.PulseAll(sync);
            }
        }

        private void Run()
        {
            while (true)
            {
                WorkItem item;
                lock (sync)
                {
                    running = false;
                    while (!disposed && normalItems.Count == 0 && lowItems.Count == 0)
                    {
                        Monitor.Wait(sync);
                    }
                    if (disposed)
                    {
                        return;
                    }
                    item = normalItems.Count > 0 ? normalItems.Dequeue() : lowItems.Dequeue();
                    running = true;
                }

                try
                {
                    item.Execute();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(item.GetType().Name + " failed: " + e, "WorkQueue");
                }
            }
        }
    }
}
