/*
 * Base event argument that records what happened (EventType) to what kind of item (ItemType), with
 * an optional IFile. Subclasses override GetTask to build the matching sync task; the base version
 * throws NotSupportedException.
 */
using QualaTor.Device;
using QualaTor.SyncTask;

namespace QualaTor.File
{
    using System;

    /// <summary>
    /// 这个类提供了类似文件创建、删除、修改等关于文件发生变化的具体信息；存储于<see cref="T:QualaTor.File.FileSystemEventQueue" />；
    /// </summary>
    public class FileSystemEventArg : EventArgs
    {
        private IFile m_file;

        public IFile File
        {
            get { return m_file; }
            set
            {
                // Assignments are silently dropped unless ItemType is File, so ItemType must be
                // set before File. The constructor does this for subclasses.
                if (this.ItemType == FileSystemItemType.File)
                {
                    m_file = value;
                }
            }
        }
        /// <summary>
        /// 事件类型，创建、删除还是修改
        /// </summary>
        public FileSystemEventType EventType { get; set; }
        /// <summary>
        /// 事件生成项目类型，文件还是目录
        /// </summary>
        public FileSystemItemType ItemType { get; set; }

        /// <param name="eventType">事件类型</param>
        /// <param name="itemType">文件系统类型</param>
        public FileSystemEventArg(FileSystemEventType eventType, FileSystemItemType itemType)
        {
            EventType = eventType;
            ItemType = itemType;
        }

        public virtual ISyncTask GetTask(IStorageDevice device)
        {
            throw new NotSupportedException();
        }
    }
}
