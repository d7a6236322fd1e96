/*
 * Routes an exception from a sync run to HandleException. A FailTaskException is handled directly,
 * and so is each one inside a flattened AggregateException. Any other exception is ignored here.
 */
namespace QualaTor.FailTask
{
    using System;
    public class FailTaskHandle
    {
        public static void HandleFailTask(Exception e)
        {
            if (e is FailTaskException)
            {
                (e as FailTaskException).HandleException();
                return;
            }
            // 任务如果并行，那么任务会放在queue中，当执行抛出异常之后，会被这个函数截取。
            if (e is AggregateException)
            {
                (e as AggregateException).Flatten().Handle((ex) =>
                {
                    if (ex is FailTaskException)
                    {
                        (ex as FailTaskException).HandleException();
                        return true;
                    }
                    return false;
                }
                    );
            }
        }
    }
}
