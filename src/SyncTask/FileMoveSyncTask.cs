/*
 * Mirrors a file move from the source device onto its destination device. The task is built around
 * the file at its new path. Execute tries to move the destination's copy from the old path to the
 * new one, and falls back to a full copy of the file.
 */
using System.Linq;
using QualaTor.Device;
using QualaTor.File;
using QualaTor.SybleException;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// file move task: move file from one place to another
    /// </summary>
    public class FileMoveSyncTask : FileSyncTaskBase
    {
        /// <summary>
        /// The path the file had before the move, relative to the source device.
        /// </summary>
        string m_originalFilename;
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="orgName"></param>
        /// <param name="newName"></param>
        public FileMoveSyncTask(IStorageDevice dev, string orgName, string newName):
            base(dev, dev.GetFile(newName))
        {
            m_originalFilename = orgName;
        }

        public override FileSystemEventType TaskType
        {
            get
            {
                return FileSystemEventType.FileMoved;
            }
        }

        public override void Execute(byte[] cache, int offset, int length)
        {
            if (string.IsNullOrEmpty(m_originalFilename))
            {
                return;
            }

            IFile file = SourceFile;
            // Missing inputs, a missing source file or an unwritable destination end the task
            // silently, leaving its state as it was set before Execute.
            if (null == file || !file.Exists)
            {
                return;
            }


            if (null == this.DestDevice)
            {
                return;
            }

            if (!this.DestDevice.CanWrite)
            {
                return;
            }

            // Both paths are relative source paths converted to the destination's separator; with
            // separators '\' and '/', a\b.txt becomes a/b.txt.
            string newFilename = SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, file.RelativePathWithName);
            string oldFilename = SyncTaskUtility.PathTranslate(SourceDevice, DestDevice, m_originalFilename);

            IFile orgFile = DestDevice.GetFile(oldFilename);

            State = SyncTaskState.Executing;

            if (null != orgFile)
            {
                // A non-null result from MoveFile counts as a completed move. Otherwise the old
                // copy is deleted so it does not linger, and the file is copied afresh.
                if (null != DestDevice.MoveFile(oldFilename, newFilename))
                {
                    return;
                }
                DestDevice.DeleteFile(orgFile);
            }

            // Reached when the old path has no copy on the destination or the move failed; a copy
            // failure raises a task failure exception.
            SyncTaskUtility.CreateFileOnDevice(this, file, this.DestDevice, cache, offset, length);
        }
    }
}
