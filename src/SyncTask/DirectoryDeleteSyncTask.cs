using System.IO;


using QualaTor.Device;
using QualaTor.File;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// Represents sync operation for delete event for directory
    /// </summary>
    public class DirectoryDeleteSyncTask : DirectorySyncTaskBase
    {
        /// <summary>
        /// Create a new Directory delete task
        /// </summary>
        /// <param name="dev">The source device</param>
        /// <param name="path">The path of directory to delete</param>
        public DirectoryDeleteSyncTask(IStorageDevice dev, string path)
            : base(dev, path)
        {
        }
        /// <summary>
        /// Task type - file deletion
        /// </summary>
        public override FileSystemEventType TaskType
        {
            get { return FileSystemEventType.Delete; }
        }

        /// <summary>
        /// Execute delete task
        /// </summary>
        /// <param name="cache">cache memory, ignored</param>
        /// <param name="length">cache size, ignored</param>
        public override void Execute(byte[] cache, int offset, int length)
        {
            if (string.IsNullOrEmpty(Path))
                return;
            if (SourceDevice == null || DestDevice == null || !DestDevice.CanWrite)
                return;
            // Marked executing only after the checks pass, so tasks missing a path or a writable
            // device end without changing state.
            State = SyncTaskState.Executing;
            // The source path is mapped to the matching path on the destination device before
            // deleting.
            DestDevice.DeleteDirectory(SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, Path));
        }
    }
}
