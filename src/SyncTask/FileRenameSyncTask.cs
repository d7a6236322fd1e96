using QualaTor.Device;
using QualaTor.File;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// file rename task: rename a file
    /// </summary>
    public class FileRenameSyncTask : FileSyncTaskBase
    {
        public FileRenameSyncTask(IStorageDevice dev, FileRenameEventArg arg) : base(dev, arg)
        {
        }

        public override FileSystemEventType TaskType
        {
            get
            {
                return FileSystemEventType.Rename;
            }
        }

        public override void Execute(byte[] cache, int offset, int length)
        {
            FileRenameEventArg arg = EventArg as FileRenameEventArg;

            // Anything other than a FileRenameEventArg, or a destination that is missing or
            // read-only, leaves the task without doing anything.
            if (null == arg || null == this.DestDevice || !this.DestDevice.CanWrite)
            {
                return;
            }

            // Only the original path is translated to the destination's separators. The new name
            // is passed through unchanged.
            this.DestDevice.Rename(SyncTaskUtility.PathTranslate(this.SourceDevice, this.DestDevice, arg.OriginalPath), arg.Name);
        }
    }
}
