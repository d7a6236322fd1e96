using ZwBase;

namespace QualaTor.SybleException
{
    /// <summary>
    /// raised when a task does not need to run
    /// </summary>
    public class TaskNotRunException : ZwException
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public TaskNotRunException()
            : base(string.Empty, string.Empty, string.Empty, FaultLevel.Information)
        {
        }
    }
}
