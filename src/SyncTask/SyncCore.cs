using QualaTor.Device;
using QualaTor.File;
using QualaTor.Info;

namespace QualaTor.SyncTask
{
    using System.Collections.Concurrent;

    /// <summary>
    /// Receives the task queue as an object, so the handler must cast it.
    /// </summary>
    public delegate void ExecuteTasks(object taskQueue);

    /// <summary>
    /// Returns whether the task should be cancelled.
    /// </summary>
    public delegate bool TaskCancelCallback();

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
