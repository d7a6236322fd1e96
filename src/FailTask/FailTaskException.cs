/*
 * Exception that carries the sync task that failed. HandleException passes that task back to the
 * device that supplied it, through FeedBackFailedTask. Subclasses override HandleException to
 * delay that report or skip it.
 */
namespace QualaTor.FailTask
{
    using SyncTask;

    /// <summary>
    /// 这个异常是为了同步任务过程中失败的任务设计的。一般情况下，这个异常不应该被抛出；一种典型的抛出情形是，一个设备请求一个不属于自己的文件实例（通过<see cref="Device.IStorageDevice.GetFile(string)" />方法）。
    /// 当任务执行失败的时候，可以通过继承<see cref="T:QualaTor.SyncTask.SyncTaskBase" />的类抛出
    /// </summary>
    public class FailTaskException : System.Exception
    {
        /// <summary>
        /// May be null, in which case HandleException does nothing.
        /// </summary>
        protected ISyncTask failTask;
        /// <param name="task">失败的任务</param>
        public FailTaskException(ISyncTask task, string message) : base(message) {
            this.failTask = task;
        }

        /// <summary>
        /// 任务失败之后，异步捕获到该异常，应该在<see cref="ITaskScheduler.WaitStop(int)"></see>函数之后调用该方法。
        /// 这个函数会将失败的任务反馈给任务所在的设备。
        /// </summary>
        public virtual void HandleException()
        {
            if (failTask == null)
            {
                return;
            }
            // The task's Device may be null, and then there is no one to report to.
            var dev = failTask.Device;
            // 因为执行任务的失败通常还会发生在远程中，所以需要发送通知
            if (dev != null)
            {
                dev.FeedBackFailedTask(failTask);
            }
        }
    }
}
