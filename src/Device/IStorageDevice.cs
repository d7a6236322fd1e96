namespace QualaTor.Device
{
    using System;

    using QualaTor.File;
    using QualaTor.SyncTask;

    /// <summary>
    /// 这个接口声明了存储设备的通常使用方法。
    /// </summary>
    public interface IStorageDevice : IDisposable
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        string ID { get; }
        /// <summary>
        /// 设备描述
        /// </summary>
        string Description { get; }
        /// <summary>
        /// 基本信息
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 在设备中搜索文件的起始地址
        /// </summary>
        string Path { get; }
        /// <summary>
        /// 设备容量
        /// </summary>
        long Capability { get; }
        /// <summary>
        /// 设备可用空间
        /// </summary>
        long AvailableSpace { get; }
        /// <summary>
        /// 文件可读
        /// </summary>
        bool CanRead { get; }
        /// <summary>
        /// 文件可写
        /// </summary>
        bool CanWrite { get; }
        /// <summary>
        /// 只搜索第一层文件，忽略子目录
        /// </summary>
        bool TopDirectoryOnly { get; set; }
        /// <summary>
        /// 设备在连接状态
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// 可以回应远程设备的请求
        /// </summary>
        bool IsActivated { get; }
        /// <summary>
        /// 在<see cref="P:QualaTor.Device.IStorageDevice.FileEventHandler" />中写函数是否安全；
        /// </summary>
        bool CanRiseEnvent { get; }
        /// <summary>
        /// 设备发生文件事件时被调用
        /// </summary>
        FileSystemEvent FileEventHandler { get; set; }
        /// <summary>
        /// 目标设备
        /// </summary>
        IStorageDevice DestDevice { get; }
        /// <summary>
        /// 同步时允许删除
        /// </summary>
        bool SyncDelete { get; }
        /// <summary>
        /// 路径分隔符
        /// </summary>
        char PathSeparator { get; }
        /// <summary>
        /// 同步取消标记对象
        /// </summary>
        object CancellerObject { get; }

        /// <summary>
        /// 指定远程存储设备的初始信息（往往是存储设备的完全路径）
        /// </summary>
        /// <param name="friend"></param>
        void MakeFriends(IStorageDevice friend);


        /// <summary>
        /// 维持一个设备和它的友善设备的连接状态
        /// 在safe模式下，应该被外部代码定时调用
        /// </summary>
        void Pulse();
        /// <summary>
        /// 与远程设备连接
        /// </summary>
        bool Connect();
        /// <summary>
        /// 中断与远程设备的连接
        /// </summary>
        void Disconnect();
        /// <summary>
        /// 返回相对与Path的相对路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string GetRelatedPath(string path);
        /// <summary>
        /// 指定的路径在设备下
        /// </summary>
        bool PathOnDevice(string path);
        /// <summary>
        /// 存在指定的文件
        /// </summary>
        bool HasFile(string path);

        /// <summary>
        /// 返回指定的文件
        /// </summary>
        IFile GetFile(string path);

        /// <summary>
        /// 删除指定文件
        /// </summary>
        void DeleteFile(string path);
        /// <summary>
        /// 删除指定文件
        /// </summary>
        void DeleteFile(IFile file);

        /// <summary>
        /// 创建指定文件
        /// </summary>
        IFile CreateFile(string path);

        /// <summary>
        /// 移动路径指向的文件到新的路径
        /// </summary>
        /// <param name="orgPath">原始的路径，包括路径和文件名。</param>
        /// <param name="destPath">新的路径，包括路径和文件名。</param>
        IFile MoveFile(string orgPath, string destPath);

        /// <summary>
        /// 移动路径指向的目录到新的路劲
        /// </summary>
        /// <param name="orgPath"></param>
        /// <param name="destPath"></param>
        void MoveDirectory(string orgPath, string destPath);
        /// <summary>
        /// 删除指定目录（当目录下没有文件或目录时被删除）
        /// </summary>
        void DeleteDirectory(string path);
        /// <summary>
        /// Cancel all current files operation on the device: GetFile, DeleteFile, CreateFile, MoveFile and DeleteDirectory.
        /// <para>Use this method carefully!!! This method often be used when SyncCore execute a synchronzing task,
        /// you can cancel current task, then stop the scheduler, then save the warehouse(<see cref="P:QualaTor.SyncTask.SyncSetting.TaskDataPath"></see>).</para>
        /// If this method called during doing file operation, the files be locked by the device may not be release for other, unless all the applications exit. 
        /// If this happened, try calling the method before canceling file operations.
        /// <para>It may throw <see cref="T:QualaTor.SyncTask.CancelException">CancelException</see> for the undone process canceled.</para>
        /// </summary>
        void CancelAllFileSystemOperation();

        /// <summary>
        /// 由驱动某个执行失败的任务的设备调用，这个设备会通知需要将该任务取出并在下次同步时丢弃。
        /// </summary>
        void FeedBackFailedTask(ISyncTask task);

        /// <summary>
        /// Rename a file.
        /// </summary>
        /// <param name="originalPath">The full path of the original file(aka file need to be renamed).</param>
        /// <param name="name">
        /// <p>Name include file Name and file extension.</p>
        /// </param>
        /// <param name="originalPath">需要重命名的文的原始路径、包括名称。</param>
        /// <param name="name">包括文件名和扩展名（如果原始文件有扩展名）。</param>
        /// <returns></returns>
        bool Rename(string originalPath, string name);

        /// <summary>
        /// 制作补丁队列，只有需要同步的文件和目录同步动作才被记录。
        /// </summary>
        void GeneratePatchQueue();
        /// <summary>
        /// 保存补丁队列到文件：<see cref="P:QualaTor.SyncTask.SyncSetting.TaskDataPath" />.
        /// </summary>
        void SavePatch();

        /// <summary>
        /// 目录树是否创建/读取完成
        /// </summary>
        bool HasImplementPatch { get; set; }
        /// <summary>
        /// 文件同步事件队列。
        /// <see cref="T:QualaTor.File.FileSystemEventQueue" />.
        /// </summary>
        FileSystemEventQueue EventQueue { get; }
    }
    /// <summary>
    /// 这个接口封装了建立存储设备的工具类。你应该继承这个接口，在创建设备的时候传入一个存储设备（<see cref="T:QualaTor.Device.IStorageDevice">存储设备</see>）。
    /// </summary>
    public interface IStorageDeviceFactory
    {
        /// <param name="config">里面的节是设备中关于自身的配置信息</param>
        IStorageDevice CreateDevice(IConfigSectionProtocol config);
    }
}
