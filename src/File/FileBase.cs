/*
 * Base class for files on a storage device. Each instance keeps at most one open stream and leaves
 * the storage work to the Sub* methods of subclasses. Opening and closing are serialized on a lock
 * on the instance. An open succeeds only while no stream is held, and Close flushes, calls
 * SubClose and clears the stream, after which the file can be opened again. Create and Delete
 * check Exists first, so the subclass is asked only when there is work to do.
 */
namespace QualaTor.File
{
    using System;
    using System.IO;

    using QualaTor.Device;
    using QualaTor.SyncTask;


    public abstract class FileBase : IFile
    {
        /// <summary>
        /// The open stream, or null when the file is closed. IsOpen, CanRead and CanWrite are all
        /// derived from it.
        /// </summary>
        protected System.IO.Stream m_curStream;

        private IStorageDevice m_device;

        public abstract string Name
        {
            get;
        }

        public abstract string Path
        { get; set; }

        public abstract string Extension
        {
            get;
        }

        public abstract string FullName
        {
            get;
        }

        public abstract string NameWithExtension
        {
            get;
        }

        public abstract string RelativePathWithName
        {
            get;
        }

        public abstract bool Exists
        {
            get;
        }

        public abstract DateTime LastModify
        {
            get;
            set;
        }

        public abstract DateTime Creation
        {
            get;
        }

        protected abstract Stream SubOpenForRead();

        protected abstract Stream SubOpenForWrite();

        protected abstract IFile SubCreate();

        protected abstract bool SubDelete();

        protected abstract void SubClose();

        public abstract long Size { get; }

        public FileBase(IStorageDevice dev)
        {
            m_device = dev;
        }

        public bool CanRead
        {
            get
            {
                // Reports what the open stream can do, not what the file allows, so a closed file
                // always answers false.
                if (!this.IsOpen)
                    return false;
                return m_curStream.CanRead;
            }
        }

        public bool CanWrite
        {
            get
            {
                if (!this.IsOpen)
                    return false;
                return m_curStream.CanWrite;
            }
        }

        /// <summary>
        /// The device passed to the constructor, possibly null.
        /// </summary>
        public IStorageDevice SybleDevice
        {
            get
            {
                return m_device;
            }
        }

        public bool IsOpen
        {
            get
            {
                lock (this)
                {
                    return (m_curStream != null);
                }
            }
        }


        public System.IO.Stream OpenForRead()
        {
            lock (this)
            {
                // A second open, in either mode, is refused with null; the current stream is
                // neither replaced nor shared, and the caller must Close first.
                if (m_curStream != null)
                {
                    return null;
                }
                m_curStream = SubOpenForRead();
                // Read inside the lock, so a concurrent Close or open cannot change what is returned.
                return m_curStream;
            }
        }

        public System.IO.Stream OpenForWrite()
        {
            lock (this)
            {
                if (m_curStream != null)
                {
                    return null;
                }
                m_curStream = SubOpenForWrite();
                return m_curStream;
            }
        }

        public IFile Create()
        {
            if (Exists)
            {
                // An existing file returns itself. Otherwise the result is whatever SubCreate
                // gives, which may be a different instance.
                return this;
            }
            return SubCreate();
        }

        public bool Delete()
        {
            // A missing file counts as deleted. An open file is not deleted, and the call reports
            // false.
            if (!Exists)
            {
                return true;
            }
            if (IsOpen)
            {
                return false;
            }
            return SubDelete();
        }

        public void Close()
        {
            // One lock for the whole close, so two threads cannot both close the stream.
            lock (this)
            {
                if (!IsOpen)
                {
                    return;
                }

                // Flushes before SubClose so buffered writes reach the store before the subclass
                // releases it; SubClose runs and the field is cleared even when either throws.
                try
                {
                    if (this.CanWrite)
                    {
                        m_curStream.Flush();
                    }
                }
                finally
                {
                    try
                    {
                        SubClose();
                    }
                    finally
                    {
                        m_curStream = null;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The stream is closed only when disposing is true, that is, through Dispose.
            if (disposing && IsOpen)
            {
                Close();
            }
        }

        /// <summary>
        /// Plain stored state; nothing in this class reads or changes it.
        /// </summary>
        public SyncTaskState TaskState
        {
            get;
            set;
        }
    }
}
