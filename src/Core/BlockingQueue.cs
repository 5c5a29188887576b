/*
 * A bounded handoff between threads, guarded by one lock on the inner queue. Enqueue waits while
 * the count is at capacity and Dequeue while it is empty; each change pulses every waiter, and
 * each one rechecks its condition before going on.
 */
using JALRAVIO.AOIStagePart;
using System.Collections.Generic;
using System.Threading;

namespace JALRAVIO.Core
{
    /// <summary>
    /// A bounded queue between two threads: Enqueue waits while it is full, Dequeue while it is
    /// empty.
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private readonly int capacity;
        private readonly string name;
        private readonly bool log;

        /// <summary>
        /// Says that the queue is full, when it was made with log.
        /// </summary>
        public event NewMessageHandle OutLogEvent;

        public BlockingQueue(int capacity, string name, bool log)
        {
            this.capacity = capacity;
            this.name = name;
            this.log = log;
        }

        public int Count
        {
            get
            {
                lock (queue)
                {
                    return queue.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (queue)
            {
                // A capacity of 0 or less never lets this loop end.
                while (queue.Count >= capacity)
                {
                    if (log)
                    {
                        // Raised again after every wake-up that still finds the queue full.
                        OutLogEvent?.Invoke(string.Format("[队列]{0}已满({1}),等待处理", name, capacity));
                    }
                    Monitor.Wait(queue);
                }
                queue.Enqueue(item);
                // PulseAll, because producers and consumers wait on the same object and a single
                // Pulse could wake only another producer.
                Monitor.PulseAll(queue);
            }
        }

        public T Dequeue()
        {
            lock (queue)
            {
                // A loop, because another consumer may take the item between the pulse and this
                // thread's wake-up.
                while (queue.Count == 0)
                {
                    Monitor.Wait(queue);
                }
                T item = queue.Dequeue();
                Monitor.PulseAll(queue);
                return item;
            }
        }
    }
}
