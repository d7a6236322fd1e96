namespace QualaTor.SyncTask
{
    using System;

    /// <summary>
    /// 安排同步任务，这是个主动模式（Active Pattern）的接口；
    /// 为了更好的控制同步组织的交互方式，按照主动模式的要求，这个接口需要自己维持一个独立的线程。
    /// </summary>
    public interface ITaskScheduler : IDisposable
    {
        /// <summary>
        /// 表示是不是停止请求得到批准
        /// </summary>
        bool StopHasRequired { get; }

        /// <summary>
        /// 开始处理任务
        /// </summary>
        void Run();

        /// <summary>
        /// 安排同步任务；
        /// 这里使用的是异步队列，即并行执行数据的同步；
        /// 使用异步队列，需要保证任务的执行过程不要互相冲撞。
        /// </summary>
        void StartSycnTask(ISyncTask task);

        /// <summary>
        /// 指示备线程停止
        /// </summary>
        void Stop();

        /// <summary>
        /// 等待缓冲线程处于停止状态
        /// </summary>
        /// <param name="ms">requested waiting time in milliseconds</param>
        /// <returns>Returns false if the threads does not become idle during <paramref name="ms"/></returns>
        bool WaitStop(int ms);

        /// <summary>
        /// 等于指定的时间，知道所有的任务都处理完。
        /// </summary>
        /// <param name="timeout">等待的时间</param>
        /// <returns>如果在规定时间内全部处理完了所有任务，则返回真；否则，返回假</returns>
        bool WaitIdle(TimeSpan timeout);

        /// <summary>
        /// 清空本地的补丁队列，并完成后续修改补丁队列的动作
        /// </summary>
        void AllTaskDone();

        /// <summary>
        ///  暂停本地处理线程
        /// </summary>
        void Pause();
        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="e"></param>
        void HandleException(Exception e);

        /// <summary>
        /// 标志是否繁忙
        /// </summary>
        bool IsBusy { get; }


    }
}
