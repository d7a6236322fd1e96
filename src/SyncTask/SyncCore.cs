using QualaTor.Device;
using QualaTor.File;
using QualaTor.FailTask;
using QualaTor.Info;

namespace QualaTor.SyncTask
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Receives the task queue as an object, so the handler must cast it.
    /// </summary>
    public delegate void ExecuteTasks(object taskQueue);

    /// <summary>
    /// Returns whether the task should be cancelled.
    /// </summary>
    public delegate bool TaskCancelCallback();

    /// <summary>
    /// Runs the queued sync tasks in order on a background worker thread of its own, with one cache
    /// that it reuses. No lock of its own is held while a task runs.
    /// </summary>
    public class SyncCore : ITaskScheduler
    {
        /// <summary>
        /// The queued tasks; also the lock and the monitor of all the fields below.
        /// </summary>
        Queue<ISyncTask> m_tasks = new Queue<ISyncTask>();
        byte[] m_cache = new byte[BufferedFileSyncTaskBase.sDefaultMemSize];
        /// <summary>
        /// Null until the first Run and after the worker has ended.
        /// </summary>
        Thread m_worker;
        ISyncTask m_taskInHand;
        bool m_bPaused;
        bool m_bStopHasRequired;

        public SyncCore()
        {
        }

        public bool StopHasRequired
        {
            get { lock (m_tasks) { return m_bStopHasRequired; } }
        }

        public bool IsBusy
        {
            get { lock (m_tasks) { return 0 < m_tasks.Count || null != m_taskInHand; } }
        }

        /// <summary>
        /// Starts the worker on the first call, resumes it after Pause or Stop.
        /// </summary>
        public void Run()
        {
            lock (m_tasks)
            {
                m_bPaused = false;
                m_bStopHasRequired = false;
                if (null == m_worker)
                {
                    ExecuteTasks execute = ExecuteQueue;
                    m_worker = new Thread(new ParameterizedThreadStart(execute));
                    m_worker.IsBackground = true;
                    m_worker.Start(m_tasks);
                }
                Monitor.PulseAll(m_tasks);
            }
        }

        /// <summary>
        /// Queues a task; a file task over SyncManager's MaxSingleFileSize is declined instead.
        /// </summary>
        public void StartSycnTask(ISyncTask task)
        {
            if (null == task)
                return;
            SyncManager mgr = SyncManager.SyncMgr();
            if (task.IsFile && null != mgr && task.Size > mgr.MaxSingleFileSize)
            {
                task.State = SyncTaskState.Declined;
                return;
            }
            task.State = SyncTaskState.Queueing;
            lock (m_tasks)
            {
                m_tasks.Enqueue(task);
                Monitor.PulseAll(m_tasks);
            }
        }

        /// <summary>
        /// No new task is taken until Run; the one in hand finishes. A WaitIdle in progress with tasks
        /// queued ends.
        /// </summary>
        public void Pause()
        {
            lock (m_tasks)
            {
                m_bPaused = true;
                Monitor.PulseAll(m_tasks);
            }
        }

        /// <summary>
        /// Drops the queued tasks; the worker ends after the task in hand.
        /// </summary>
        public void Stop()
        {
            lock (m_tasks)
            {
                m_bStopHasRequired = true;
                m_tasks.Clear();
                Monitor.PulseAll(m_tasks);
            }
        }

        /// <summary>
        /// True once nothing is queued or in hand; false when the timeout passes first, or at once when
        /// paused or stopped with tasks still queued.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            return Wait(timeout, false);
        }

        /// <summary>
        /// True once no task is in hand and the worker is paused or stopped; 0 answers at once, -1 waits
        /// without limit.
        /// </summary>
        public bool WaitStop(int ms)
        {
            return Wait(TimeSpan.FromMilliseconds(ms), true);
        }

        public void AllTaskDone()
        {
            lock (m_tasks)
            {
                m_tasks.Clear();
            }
        }

        public void HandleException(Exception e)
        {
            Trace.WriteLine("SyncCore: " + e.ToString());
            FailTaskHandle.HandleFailTask(e);
            new SyncInformation(e.Message, EventID.PopUpError).Handle(null);
        }

        /// <summary>
        /// Stops, then waits for the worker to end.
        /// </summary>
        public void Dispose()
        {
            Thread worker;
            lock (m_tasks)
            {
                worker = m_worker;
            }
            Stop();
            if (null != worker)
                worker.Join();
        }

        /// <summary>
        /// The worker: takes the queued tasks in order, asking before each whether to end.
        /// </summary>
        void ExecuteQueue(object taskQueue)
        {
            Queue<ISyncTask> tasks = (Queue<ISyncTask>)taskQueue;
            TaskCancelCallback cancelled = () => m_bStopHasRequired;
            while (true)
            {
                ISyncTask task;
                lock (tasks)
                {
                    m_taskInHand = null;
                    Monitor.PulseAll(tasks);
                    while (!cancelled() && (m_bPaused || 0 == tasks.Count))
                        Monitor.Wait(tasks);
                    if (cancelled())
                    {
                        m_worker = null;
                        return;
                    }
                    task = m_taskInHand = tasks.Dequeue();
                }
                SyncTaskUtility.ExecuteSyncTask(new ParamObject(task, m_cache));
            }
        }

        /// <summary>
        /// Waits until idle, or with bForStop until halted, with nothing in hand; a negative timeout waits
        /// without limit.
        /// </summary>
        bool Wait(TimeSpan timeout, bool bForStop)
        {
            bool bEndless = timeout < TimeSpan.Zero;
            DateTime deadline = DateTime.Now + timeout;
            lock (m_tasks)
            {
                while (true)
                {
                    bool bHalted = m_bPaused || m_bStopHasRequired;
                    if (null == m_taskInHand && (bForStop ? bHalted : 0 == m_tasks.Count))
                        return true;
                    if (!bForStop && bHalted && 0 < m_tasks.Count)
                        return false;
                    TimeSpan left = deadline - DateTime.Now;
                    if ((!bEndless && left < TimeSpan.Zero) || !Monitor.Wait(m_tasks, bEndless ? Timeout.InfiniteTimeSpan : left))
                        return false;
                }
            }
        }
    }

    /// <summary>
	///     任务在任务调度器中的状态标志；
	/// </summary>
	public enum SyncTaskState : int
    {
        /// <summary>
        /// 未被加入队列
        /// </summary>
        NotInQueue,

        /// <summary>
        /// 任务被替换
        /// </summary>
        Replaced,

        /// <summary>
        /// 正在队列中排队
        /// </summary>
        Queueing,

        /// <summary>
        /// 任务下一步执行
        /// </summary>
        NextExecute,

        /// <summary>
        /// 正在判断任务的定向
        /// </summary>
        Deciding,

        /// <summary>
        /// 补丁正在执行
        /// </summary>
        Executing,

        /// <summary>
        /// 补丁已被执行
        /// </summary>
        Done,

        /// <summary>
        /// 任务没被执行
        /// </summary>
        NotChanged,

        /// <summary>
        /// 任务被拒绝
        /// </summary>
        Declined,

        /// <summary>
        /// 任务执行出错
        /// </summary>
        Error,
    }
}
