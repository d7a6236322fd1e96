using System;


using QualaTor.Device;
using QualaTor.File;
using QualaTor.SybleException;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// Represents sync operation for delete event
    /// </summary>
    public class FileDeleteSyncTask : FileSyncTaskBase
    {
        /// <summary>
        /// Create file deletion task
        /// </summary>
        /// <param name="dev">The source device</param>
        /// <param name="path">Full path to source file</param>
        public FileDeleteSyncTask(IStorageDevice dev, String path)
            : base(dev, path)
        {
        }

        /// <summary>
        /// Create file deletion task
        /// </summary>
        /// <param name="dev">The source device</param>
        /// <param name="file">Source file</param>
        public FileDeleteSyncTask(IStorageDevice dev, IFile file)
            : base(dev, file)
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
        /// Delete file
        /// </summary>
        /// <param name="cache">cache memory, ignored</param>
        /// <param name="length">cache size, ignored</param>
        public override void Execute(byte[] cache, int offset, int length)
        {
            // Ends without running when the destination cannot write or does not sync deletions,
            // since SyncDelete is false for read-only devices.
            if (null == DestDevice || !DestDevice.SyncDelete)
                return;
            String destPath = SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, Path);
            // A missing destination file means nothing to delete; this is reported as not run, not
            // as failed.
            if (!DestDevice.HasFile(destPath))
                throw new TaskNotRunException();
            //Task is ok to run, change state to executing 
            State = SyncTaskState.Executing;
            DestDevice.DeleteFile(destPath);
        }
    }
}
