using System;


using QualaTor.File;
using QualaTor.Device;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// Base for directory sync task
    /// </summary>
    public abstract class DirectorySyncTaskBase : SyncTaskBase
    {
        /// <summary>
        /// path to directory
        /// </summary>
        string m_orgPath;

        /// <summary>
        /// Create SyncTask for directory according to EventArg passed here
        /// </summary>
        /// <param name="dev">The source device</param>
        /// <param name="arg">The device event argument</param>
        public DirectorySyncTaskBase(IStorageDevice dev, FileSystemEventArg arg)
            :base(dev, arg)
        {
            // A rename names its folder by the original path, as a move does.
            DirRenameEventArg rename = arg as DirRenameEventArg;
            if (null != rename)
                m_orgPath = rename.OriginalPath;
        }
        /// <summary>
        /// Create SyncTask using dev and path
        /// </summary>
        /// <param name="dev">device on which file will be processed</param>
        /// <param name="path">path to original file, may be null</param>
        public DirectorySyncTaskBase(IStorageDevice dev, String path)
            :base(dev)
        {
            m_orgPath = path;
        }

        //--Properties
        public override String Path { get { return m_orgPath; } }
        /// <summary>
        /// Directories report size zero and are not files, so size-based limits do not apply to
        /// them.
        /// </summary>
        public override Int64 Size { get { return 0; } }
        public override Boolean IsFile { get { return false; } }
    }
}
