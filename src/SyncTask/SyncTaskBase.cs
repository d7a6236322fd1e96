using System;
using QualaTor.Device;
using QualaTor.File;
using QualaTor.Info;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// base of sync task
    /// </summary>
    public abstract class SyncTaskBase: ISyncTask, ISyncInfoHandle
    {
        /// <summary>
        /// path of task
        /// </summary>
        public abstract string Path
        {
            get;
        }

        /// <summary>
        /// type of task
        /// </summary>
        public abstract FileSystemEventType TaskType
        {
            get;
        }

        /// <summary>
        /// method of task executeing
        /// </summary>
        /// <param name="cache">data cache</param>
        public abstract void Execute(byte[] cache, int offset, int length);

        /// <summary>
        /// size of task
        /// </summary>
        public abstract long Size
        {
            get;
        }

        /// <summary>
        /// if it is file or directory
        /// </summary>
        public abstract bool IsFile
        {
            get;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="arg"></param>
        public SyncTaskBase(IStorageDevice dev, FileSystemEventArg arg):this(dev)
        {
            m_arg = arg;
        }

        /// <summary>
        /// event arg
        /// </summary>
        public FileSystemEventArg EventArg
        {
            get
            {                
                return m_arg;
            }
        }                      

        /// <summary>
        /// MinValue marks a task that has not been stamped. Finish stays MinValue until
        /// ExecuteSyncTask sets it.
        /// </summary>
        DateTime m_establish = DateTime.MinValue;
        DateTime _finish = DateTime.MinValue;
        object lockObj = new object();

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="dev"></param>
        public SyncTaskBase(IStorageDevice dev)
        {
            // Stamped before the null check, so the time is taken even when the constructor then
            // throws.
            m_establish = DateTime.Now;
            
            if (null == dev)
            {
                throw new Exception("null task param");
            }

            // Handlers first see the task on its first state change, once the derived
            // constructors have set its Path and Size.
            m_srcDev = dev;
        }

        /// <summary>
        /// device
        /// </summary>
        public IStorageDevice Device
        {
            get
            {
                return this.SourceDevice;
            }
        }

        /// <summary>
        /// establish date
        /// </summary>
        public DateTime Establish
        {
            get
            {
                return m_establish;
            }
        }

        /// <summary>
        /// finish date
        /// </summary>
        public DateTime Finish
        {
            get
            {
                return _finish;
            }
            set
            {
                _finish = value;
            }
        }

        /// <summary>
        /// 获取本任务的源设备
        /// </summary>
        public IStorageDevice SourceDevice
        {
            get
            {
                return m_srcDev;
            }
        }
        private IStorageDevice m_srcDev;

        /// <summary>
        /// 获取本任务的目标设备
        /// </summary>
        public IStorageDevice DestDevice
        {
            get
            {
                // Resolved on every read from the source device's pairing rather than cached, so
                // it follows the current pairing.
                if (null != SourceDevice)
                {
                    return SourceDevice.DestDevice;
                }

                return null;
            }
        }

        /// <summary>
        /// task state
        /// </summary>
        public SyncTaskState State
        {
            get
            {
                return m_state;
            }
            set
            {
                // The change handler runs while lockObj is held. Assigning the current value again
                // does not notify anyone.
                lock (lockObj)
                {
                    if (m_state != value)
                    {
                        m_state = value;
                        OnStateChange(this, value);
                    }
                }
            }
        }
        /// <summary>
        /// state on executeing
        /// </summary>
        private SyncTaskState m_state;

        /// <summary>
        /// 获取或设置在执行同步任务时发生的异常。
        /// </summary>
        public Exception SyncException
        {
            get
            {
                // SyncException is guarded by a lock that is separate from the one used for State,
                // so the two are not updated together atomically.
                lock (this)
                {
                    return m_exception;
                }
            }
            set
            {
                lock (this)
                {
                    m_exception = value;
                }
            }
        }

        private Exception m_exception = null;

        /// <summary>
        /// state change handler
        /// </summary>
        /// <param name="task">the task changes</param>
        /// <param name="state">new state</param>
        public virtual void OnStateChange(ISyncTask task, SyncTaskState state)
        {
            // Every real state change republishes the task to the handlers registered for its
            // type.
            Handle(null);
        }
        FileSystemEventArg m_arg = null;

        #region ISyncInfo

        /// <summary>
        /// The argument is ignored. Dispatch always passes this task and uses its runtime type as
        /// the key.
        /// </summary>
        public void Handle(object data)
        {
            SyncHandleHelper.Handle(this, this);
        }

        #endregion ISyncInfo
    }
}
