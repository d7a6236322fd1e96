using System;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// param object of performing a sync task
    /// </summary>
    public class ParamObject: IDisposable
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="task"></param>
        /// <param name="cache"></param>
        public ParamObject(ISyncTask task, byte[] cache)
        {
            // Both values are kept by reference. The task later reads and writes the caller's
            // buffer directly.
            m_task = task;
            m_cache = cache;
        }

        /// <summary>
        /// task
        /// </summary>
        public ISyncTask Task
        {
            get
            {
                return m_task;
            }
            set
            {
                m_task = value;
            }
        }
        ISyncTask m_task = null;

        /// <summary>
        /// data cache
        /// </summary>
        public byte[] Cache
        {
            get
            {
                return m_cache;
            }
        }
        byte[] m_cache;

        #region IDisposable 成员

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposing only drops the two references. It does not touch the task or the buffer
            // itself.
            if (disposing)
            {
                m_task = null;
                m_cache = null;
            }
        }

        #endregion
    }
}
