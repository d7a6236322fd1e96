namespace QualaTor.File
{
    /// <summary>
    /// <see cref="T:QualaTor.Device.IStorageDevice" />设备中文件系统状态改变是触发的事件。
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">An object that contains the event data.</param>
    public delegate void FileSystemEvent(QualaTor.Device.IStorageDevice sender, FileSystemEventArg e);

    /// <summary>
    /// 列出文件系统目录和文件发生改变的类型代码
    /// </summary>
    public enum FileSystemEventType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unkown = 0,
        /// <summary>
        /// 文件被修改
        /// </summary>
        Modify = 1,
        /// <summary>
        /// 文件被删除
        /// </summary>
        Delete = 2,
        /// <summary>
        /// 文件被重命名
        /// </summary>
        Rename = 3,
        /// <summary>
        /// 文件被创建
        /// </summary>
        Create = 4,

        /// <summary>
        /// 文件被移动
        /// </summary>
        FileMoved = 5,

        /// <summary>
        /// 目录被移动
        /// </summary>
        DirMoved = 6,

        /// <summary>
        /// 移动
        /// </summary>
        Move = 7,
    }
}
