namespace QualaTor.File
{
    using System;
    using System.IO;

    using QualaTor.Device;
    using QualaTor.SyncTask;


    /// <summary>
    /// File seen through a storage device. At most one stream is open at a time, and the stream
    /// must be closed before Delete can succeed.
    /// </summary>
    public interface IFile : IDisposable
    {
        /// <summary>
        /// Indicates whether the file is open or not.
        /// </summary>
        bool IsOpen { get; }
        /// <summary>
        /// Indicates whether the openned file is readable or not.
        /// </summary>
        bool CanRead { get; }
        /// <summary>
        /// Indicates whether the openned file is writable or not.
        /// </summary>
        bool CanWrite { get; }
        /// <summary>
        /// Indicates whether the specified file exists or not.
        /// </summary>
        bool Exists { get; }
        /// <summary>
        /// 上次修改之时
        /// </summary>
        DateTime LastModify { get; set; }
        /// <summary>
        ///创建之时
        /// </summary>
        DateTime Creation { get; }
        /// <summary>
        /// 不带扩展名的文件名
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 返回文件的父目录，不包括文件名本身
        /// </summary>
        string Path { get; set; }
        /// <summary>
        /// 文件的扩展名
        /// </summary>
        string Extension { get; }
        /// <summary>
        /// 不包括路径的文件名，包含扩展名
        /// </summary>
        string NameWithExtension { get; }

        /// <summary>
        /// 相对于存储设备根目录的的路径（包括文件名）
        /// </summary>
        string RelativePathWithName { get; }
        /// <summary>
        /// 文件名+扩展名的全称
        /// </summary>
        string FullName { get; }
        /// <summary>
        /// 源存储设备，如果没设备则为null
        /// </summary>
        IStorageDevice SybleDevice { get; }
        /// <summary>
        /// Open file for read.
        /// </summary>
        /// <returns>A System.IO.Stream instance.</returns>
        System.IO.Stream OpenForRead();
        /// <summary>
        /// Open file for write.
        /// </summary>
        /// <returns>A System.IO.Stream instance.</returns>
        System.IO.Stream OpenForWrite();

        /// <summary>
        /// Create the physical file.
        /// </summary>
        /// <returns>
        /// <para>If the file does not exists, create a new file, return this; else do nothing, return this.</para>
        /// </returns>
        IFile Create();
        /// <summary>
        /// Delete the specified file,or the file represented by the current IFile object.
        /// </summary>
        /// <returns>
        /// True if operation succeeded; otherwise false. <para>If the specified file does not exist, still return true.</para>
        /// </returns>
        bool Delete();
        /// <summary>
        /// 关闭文件
        /// </summary>
        void Close();
        /// <summary>
        /// 以字节为单位的文件大小
        /// </summary>
        long Size { get; }

        /// <summary>
        /// 任务状态
        /// </summary>
        SyncTaskState TaskState { get; set; }
    }
    /// <summary>
	///     列出路径在目录树中指向的结点类型；
	/// </summary>
	public enum NodeType
    {
        /// <summary>
        ///     路径指向的是文件；
        /// </summary>
        File = 0,
        /// <summary>
        ///     具有相应的路径，但是该路径指定的目录而不是文件；
        /// </summary>
        Directory = 1,
        /// <summary>
        ///     没有相应的路径；
        /// </summary>
        NotFound = 2,
    }
    /// <summary>
    /// Only File event arguments can hold a file object.
    /// </summary>
    public enum FileSystemItemType
    {
        Unknown = 0,
        File = 1,
        Folder = 2,
    }
}
