using System;
using QualaTor.Device;
using QualaTor.File;
using QualaTor.SybleException;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// file sync base task
    /// </summary>
    public abstract class FileSyncTaskBase : SyncTaskBase
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="arg"></param>
        public FileSyncTaskBase(IStorageDevice dev, FileSystemEventArg arg) : base(dev, arg)
        {
            // As a move task does, a rename task describes the file under its new name, which the
            // source holds. Its size stays zero: a rename copies nothing, so the single-file size
            // limit does not decline it.
            FileRenameEventArg rename = arg as FileRenameEventArg;
            if (null != rename)
            {
                m_path = rename.OriginalPath.Substring(0, rename.OriginalPath.LastIndexOf(dev.PathSeparator) + 1) + rename.Name;
                m_srcFile = SourceDevice.GetFile(m_path);
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="path"></param>
        public FileSyncTaskBase(IStorageDevice dev, string path) : base(dev)
        {
            // An empty path is rejected here because every later lookup, and the size fallback, is
            // keyed by this path.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path should not be empty");
            }

            m_path = path;
            // May be null when the path does not exist on the source. GetSize then tries the
            // source again, and then the destination.
            m_srcFile = SourceDevice.GetFile(this.Path);
            this.GetSize();
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="file"></param>
        public FileSyncTaskBase(IStorageDevice dev, IFile file) : base(dev)
        {
            if (null == file)
            {
                throw new Exception("null task param");
            }

            m_srcFile = file;
            m_path = m_srcFile.RelativePathWithName;
            // The device ownership check below runs only after GetSize, so both devices are
            // queried before a file from another device is rejected.
            this.GetSize();
                        
            if (null == file.SybleDevice || SourceDevice != file.SybleDevice)
            {
                throw new Exception(string.Format("file \"{0}\" does not belonged to device \"{1}\"", file.NameWithExtension, SourceDevice.Name));
            }
        }

        /// <summary>
        /// get source file
        /// </summary>
        public IFile SourceFile
        {
            get
            {
                return m_srcFile;
            }
        }

        /// <summary>
        /// The size comes from the source file. A zero result means the file is missing or empty,
        /// and then the destination copy's size is used so that a delete task still reports bytes.
        /// An empty source file with a 4 KB destination copy reports 4096.
        /// </summary>
        void GetSize()
        {
            if (null != m_srcFile)
            {
                _size = m_srcFile.Size;
            }
            else
            {
                IFile src = SourceDevice.GetFile(this.Path);
                if (null != src)
                {
                    _size = src.Size;
                }
            }

            // for delete file, we just can get the destinate file length
            if (_size == 0)
            {
                string newPath = SyncTaskUtility.PathTranslate(this.SourceDevice, this.DestDevice, this.Path);
                IFile file = DestDevice.GetFile(newPath);
                if (null != file)
                {
                    _size = file.Size;
                }
            }
        }

        private IFile m_srcFile;
        private string m_path = string.Empty;
        private long _size = 0;


        #region SyncTaskBase members

        /// <summary>
        /// path of this task
        /// </summary>
        public override string Path
        {
            get
            {
                return m_path;
            }
        }

        /// <summary>
        /// get size of this task
        /// </summary>
        public override long Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// if this task is file or directory
        /// </summary>
        public override bool IsFile
        {
            get
            {

                return true;
            }
        }
        /// <summary>
        /// on state change event handler
        /// </summary>
        /// <param name="task"></param>
        /// <param name="state"></param>
        public override void OnStateChange(ISyncTask task, SyncTaskState state)
        {
            base.OnStateChange(task, state);

            // Mirrors the task state onto the file object, so views of the file follow the task's
            // progress.
            if (null != this.SourceFile)
            {
                this.SourceFile.TaskState = state;
            }
        }

        #endregion SyncTaskBase members
    }
}
