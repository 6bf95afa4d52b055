using System;
using System.Collections.Generic;
using System.Threading;

namespace SelvaZo
{
    /// <summary>
    /// A fixed number of background workers that run the queued tasks in order of arrival. A
    /// task's exception is traced and the worker goes on with the next task.
    /// </summary>
    public class TaskQueue<T> : IDisposable where T : class, IObreZoTask
    {
        private readonly object locker = new object();
        private readonly Queue<T> tasks = new Queue<T>();
        private readonly Thread[] workers;

        public TaskQueue(int workerCount, string name)
        {
            workers = new Thread[workerCount];
            for (int i = 0; i < workerCount; i++)
            {
                workers[i] = new Thread(Consume);
                workers[i].Name = name + " " + i.ToString();
                workers[i].IsBackground = true;
                workers[i].Start();
            }
        }

        public void EnqueueTask(T task)
        {
            lock (locker)
            {
                tasks.Enqueue(task);
                Monitor.PulseAll(locker);
            }
        }

        /// <summary>
        /// Lets the workers finish the tasks already queued, then ends them: a null task tells a
        /// worker to stop.
        /// </summary>
        public void Dispose()
        {
            foreach (Thread worker in workers)
                EnqueueTask(null);
            foreach (Thread worker in workers)
                worker.Join();
        }

        private void Consume()
        {
            LanguageHandler.SetLanguage();
            while (true)
            {
                T task;
                lock (locker)
                {
                    while (tasks.Count == 0)
                        Monitor.Wait(locker);
                    task = tasks.Dequeue();
                }
                if (task == null)
                    return;
                try
                {
                    task.Run();
                }
                catch (Exception ex)
                {
                    Tracer.Debug(ex);
                }
            }
        }
    }
}
