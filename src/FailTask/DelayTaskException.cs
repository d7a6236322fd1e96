namespace QualaTor.FailTask
{

    using System.Threading;
    using QualaTor.SyncTask;

    /// <summary>
    /// 这是一个延时处理的异常。你应该继承该类来重载<see cref="FailTaskException.HandleException"></see>
    /// </summary>
    public class DelayTaskException : FailTaskException
    {
        private int _milliSeconds;
        /// <param name="milliSeconds">毫秒</param>
        public DelayTaskException(int milliSeconds, ISyncTask task, string message) : base(task, message)
        {
            // A zero or negative delay keeps the default of 0, so the timer fires at once.
            if (milliSeconds > 0)
            {
                this._milliSeconds = milliSeconds;
            }
        }

        public override void HandleException()
        {
            // 生成一个延时
            var waiter = new AutoResetEvent(false);
            // One-shot timer: an infinite period turns off repeats. The callback runs on a pool thread,
            // and the wait below keeps the timer alive until it has run.
            var timer = new Timer((o) =>
            {
                base.HandleException();
                waiter.Set();
            }, null, this._milliSeconds, Timeout.Infinite);
            waiter.WaitOne();
            timer.Dispose();
        }
    }
}
