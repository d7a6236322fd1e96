namespace QualaTor.FailTask
{
    using SyncTask;

    /// <summary>
    /// 不做任何处理的失败任务异常。
    /// </summary>
    public class ThrowTaskException : FailTaskException
    {
        /// <summary>
        /// 初始化类ThrowTaskException的新实例。
        /// </summary>
        /// <param name="task">失败的任务</param>
        public ThrowTaskException(ISyncTask task, string message) : base(task, message) { }

        /// <summary>
        /// 这是该异常的任务处理方法。与基类的不同之处在于，它不向设备反馈失败的任务。
        /// </summary>
        public override void HandleException()
        {

        }
    }
}
