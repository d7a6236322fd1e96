/*
 * Collects up to five paths of failed sync tasks from a queue, in queue order. It then publishes
 * itself through SyncHandleHelper, so handlers registered for its type can show the paths.
 */
using System.Collections.Generic;
using QualaTor.SyncTask;

namespace QualaTor.Info
{
    /// <summary>
    /// information about fail tasks
    /// </summary>
    public class FailedTaskInformation : ISyncInfoHandle
    {
        /// <summary>
        /// max show path number
        /// </summary>
        public static readonly int sMaxShowPath = 5;

        /// <summary>
        /// fail paths
        /// </summary>
        private string[] m_failPath;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="failedQueue">fail task queue</param>
        public FailedTaskInformation(Queue<ISyncTask> failedQueue)
        {
            // The array length is the smaller of the queue count and sMaxShowPath. Null tasks and
            // tasks with an empty path take no slot, so with 3 tasks of which one has no path, the
            // last of the 3 slots stays null.
            m_failPath = new string[failedQueue.Count > sMaxShowPath ? sMaxShowPath : failedQueue.Count];

            int index = 0;
            foreach(ISyncTask task in failedQueue)
            {
                if (null != task)
                {
                    string taskPath = task.Path;
                    if (!string.IsNullOrEmpty(taskPath))
                    {
                        m_failPath[index] = taskPath;
                        ++index;
                        // Stop once every slot is filled: with 8 valid tasks only the first 5
                        // paths are kept.
                        if (index >= m_failPath.Length)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// fail path
        /// </summary>
        public string[] FailedPath
        {
            get
            {
                return m_failPath;
            }
        }

        #region ISyncInfo

        /// <summary>
        /// 处理相关的信息
        /// </summary>
        /// <param name="o">数据参数</param>
        public void Handle(object o)
        {
            // The argument is ignored; this object is both the type key and the data passed to
            // each handler.
            SyncHandleHelper.Handle(this, this);
        }

        #endregion ISyncInfo
    }
}
