using QualaTor.Device;
using QualaTor.File;
using QualaTor.SybleException;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// file modified task, when file modified(etc. flush cache changes to disk)
    /// </summary>
    public class FileModifiedSyncTask : FileCreateSyncTask
    {                
        /// <summary>
        /// Execution is inherited unchanged from the create task; only the reported task type
        /// differs, so handlers can tell a modify from a create.
        /// </summary>
        public FileModifiedSyncTask(IStorageDevice dev, IFile file): base(dev, file)
        {
        }

        public override FileSystemEventType TaskType
        {
            get
            {
                return FileSystemEventType.Modify;
            }
        }
    }
}
