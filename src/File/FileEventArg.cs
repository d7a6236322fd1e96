using System;
using QualaTor.Device;
using QualaTor.SyncTask;
using QualaTor.Info;

namespace QualaTor.File
{
    #region Directory EventArg

    /// <summary>
    /// event for create directory
    /// </summary>
    public class DirCreateEventArg : FileSystemEventArg
    {
        /// <summary>
        /// directory path
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="path">directory path</param>
        public DirCreateEventArg(string path) : base(FileSystemEventType.Create, FileSystemItemType.Folder)
        {
            // The path is stored as given, and nothing checks it. GetTask throws no matter what
            // the path is.
            Path = path;
        }

        /// <summary>
        /// get sync task, event DirCreateEvent has no task and always throws
        /// </summary>
        /// <returns></returns>
        public override ISyncTask GetTask(IStorageDevice device)
        {
            // directory create event will do nothing directly, all job will be down by super directory's event handle
            throw new ArgumentNullException("");
        }
    }

    /// <summary>
    /// event for delete directory, this class can present delete directory event
    /// </summary>
    public class DirDeleteEventArg : FileSystemEventArg
    {
        /// <summary>
        /// directory path to delete
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="path">directory path</param>
        public DirDeleteEventArg(string path) : base(FileSystemEventType.Delete, FileSystemItemType.Folder)
        {
            Path = path;
        }

        /// <summary>
        /// get sync task
        /// </summary>
        /// <returns></returns>
        public override ISyncTask GetTask(IStorageDevice device)
        {
            // An empty path throws ArgumentNullException with an empty parameter name instead of
            // returning null, so callers must catch rather than test for null.
            if (!string.IsNullOrEmpty(Path))
            {
                return new DirectoryDeleteSyncTask(device, Path);
            }

            throw new ArgumentNullException("");
        }
    }

    /// <summary>
    /// an Arg class to present directory moved
    /// </summary>
    public class DirMoveEventArg : FileSystemEventArg
    {
        /// <summary>
        /// original path of directory
        /// </summary>
        public string OriginalPath
        {
            get;
            set;
        }

        /// <summary>
        /// new path of directory
        /// </summary>
        public string NewPath
        {
            get;
            set;
        }

        /// <summary>
        /// directory
        /// </summary>
        public IFile File
        {
            get;
            set;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="originalPath">file original path</param>
        /// <param name="newPath">new path</param>
        public DirMoveEventArg(string originalPath, string newPath) : base(FileSystemEventType.Move, FileSystemItemType.Folder)
        {
            // Neither path is checked here. An empty value is reported only when GetTask is
            // called.
            OriginalPath = originalPath;
            NewPath = newPath;
        }

        /// <summary>
        /// get sync task
        /// </summary>
        /// <returns></returns>
        public override ISyncTask GetTask(IStorageDevice device)
        {
            // get sync task
            if (!string.IsNullOrEmpty(OriginalPath) && !string.IsNullOrEmpty(NewPath))
            {
                // Both paths must be non-empty. The task receives plain strings, not this arg.
                return new DirectoryMoveSyncTask(device, OriginalPath, NewPath);
            }

            throw new ArgumentNullException("");
        }
    }

    /// <summary>
    /// an Arg class to present directory renamed
    /// </summary>
    public class DirRenameEventArg : FileSystemEventArg
    {
        /// <summary>
        /// file original path
        /// </summary>
        public string OriginalPath
        {
            get;
            set;
        }

        /// <summary>
        /// new name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="originalPath">文件路径</param>
        /// <param name="name">新的名字</param>
        public DirRenameEventArg(string originalPath, string name) : base(FileSystemEventType.Rename, FileSystemItemType.Folder)
        {
            this.OriginalPath = originalPath;
            this.Name = name;
        }

        /// <summary>
        /// get sync task
        /// </summary>
        /// <returns></returns>
        public override ISyncTask GetTask(IStorageDevice device)
        {
            if (!string.IsNullOrEmpty(OriginalPath) && !string.IsNullOrEmpty(Name))
            {
                // Passes the whole arg, so the task reads OriginalPath and Name from it when it
                // runs.
                return new DirRenameSyncTask(device, this);
            }

            throw new ArgumentNullException("");
        }
    }

    #endregion Directory EventArg
}
