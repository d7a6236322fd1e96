using System;
using System.Linq;


using QualaTor.Device;
using QualaTor.File;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// Represents moving operations to move one directory from oldPath to newPath
    /// </summary>
    public class DirectoryMoveSyncTask : DirectorySyncTaskBase
    {
        /// <summary>
        /// destination path
        /// </summary>
        string m_destPath;

        /// <summary>
        /// Create Move task for moving directory 
        /// </summary>
        /// <param name="dev">Source device</param>
        /// <param name="orgPath">Original path</param>
        /// <param name="destPath">The path to which directory will be moved</param>
        public DirectoryMoveSyncTask(IStorageDevice dev, string orgPath, string destPath)
            : base(dev, orgPath)
        {
            m_destPath = destPath;
        }

        /// <summary>
        /// Moved to path
        /// </summary>
        public string DestinationPath { get { return m_destPath; } }

        /// <summary>
        /// Task type = directory move
        /// </summary>
        public override FileSystemEventType TaskType
        {
            get { return FileSystemEventType.DirMoved; }
        }

        /// <summary>
        /// Move directory on destination device
        /// </summary>
        /// <param name="cache">cache memory, ignored</param>
        /// <param name="length">cache size, ignored</param>
        public override void Execute(Byte[] cache, int offset, int length)
        {
            if (string.IsNullOrEmpty(Path) || string.IsNullOrEmpty(DestinationPath))
                return;
            if (SourceDevice == null)
                return;
            if (DestDevice == null || !DestDevice.CanWrite)
                return;

            State = SyncTaskState.Executing;

            // Both ends of the move are translated from source to destination paths.
            DestDevice.MoveDirectory
                (
                SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, Path),
                SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, DestinationPath)
                            );
        }
    }
}
