using System;


using QualaTor.Device;
using QualaTor.File;
using QualaTor.SybleException;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// Task for new file created event
    /// </summary>
    public class FileCreateSyncTask : BufferedFileSyncTaskBase
    {
        /// <summary>
        /// Create creat task
        /// </summary>
        /// <param name="dev">Source device</param>
        /// <param name="file">Information about file</param>
        public FileCreateSyncTask(IStorageDevice dev, IFile file) : base(dev, file)
        { }

        /// <summary>
        /// Task type = file creation
        /// </summary>
        public override FileSystemEventType TaskType
        {
            get { return FileSystemEventType.Create; }
        }


        /// <summary>
        /// Create file on destination device
        /// </summary>
        /// <param name="cache">cache memory</param>
        /// <param name="length">cache size</param>
        protected override void SubExecute(Byte[] cache, int offset, int length)
        {
            IFile srcFile = SourceFile;
            if (null == srcFile || !srcFile.Exists)
                return;

            // A read-only destination keeps its older copy.
            if (DestDevice == null || !DestDevice.CanWrite)
                return;

            String destPath = SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, srcFile.RelativePathWithName);
            if (string.IsNullOrEmpty(destPath))
                return;

            IFile destFile = DestDevice.GetFile(destPath);
           
            // The destination copy is the same age or newer, so the task reports it did not run
            // instead of overwriting.
            if (null != destFile && srcFile.LastModify <= destFile.LastModify)
                throw new TaskNotRunException();
            //Task is ok to run, change state to executing 
            State = SyncTaskState.Executing;			

			// An older destination copy is deleted before the new one is written.
			if (null != destFile)
                DestDevice.DeleteFile(destPath);

            SyncTaskUtility.CreateFileOnDevice(this, srcFile, DestDevice, cache, offset, length);
        }
    }
}
