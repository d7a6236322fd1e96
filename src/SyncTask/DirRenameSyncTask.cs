using QualaTor.Device;
using QualaTor.File;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// <para>Represents rename synctask for Directory</para>
    /// </summary>
    public class DirRenameSyncTask : DirectorySyncTaskBase
    {
        /// <summary>
        /// <para>Create a new rename task</para>
        /// </summary>
        /// <param name="dev">Source device</param>
        /// <param name="arg">information about rename</param>
        public DirRenameSyncTask(IStorageDevice dev, DirRenameEventArg arg)
            : base(dev, arg)
        { }

        /// <summary>
        /// Rename event type
        /// </summary>
        public override FileSystemEventType TaskType
        {
            get { return FileSystemEventType.Rename; }
        }

        /// <summary>
        /// <para>Rename directory</para>
        /// </summary>
        /// <param name="cache">cache memory, ignored</param>
        /// <param name="length">cache size, ignored</param>
        public override void Execute(byte[] cache, int offset, int length)
        {
            // Only tasks built from a DirRenameEventArg, with a writable destination, do anything;
            // others return silently.
            DirRenameEventArg arg = EventArg as DirRenameEventArg;
            if (null == arg || null == DestDevice || !DestDevice.CanWrite)
                return;
            // The original path is translated, but the new name is used as given because it has no
            // directory part.
            DestDevice.Rename(SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, arg.OriginalPath), arg.Name);
        }
    }
}
