namespace QualaTor.SyncTask
{
    using System;


    using QualaTor.Device;
    using QualaTor.File;
    using QualaTor.Info;


    /// <summary>
	///     同步任务的基础类型的接口；
	/// </summary>
	public interface ISyncTask : ISyncInfoHandle
    {
        /// <summary>
        /// 任务建立时间
        /// </summary>
        DateTime Establish { get; }
        /// <summary>
        /// 任务结束时间
        /// </summary>
        DateTime Finish { get; set; }
        /// <summary>
        /// 做成文件改变的路径（相对与<see cref="T:QualaTor.Device.IStorageDevice" />.Path）
        /// </summary>
        string Path { get; }
        /// <summary>
        ///     任务类型；
        /// </summary>
        FileSystemEventType TaskType { get; }
        /// <summary>
        ///     任务状态；
        /// </summary>
        SyncTaskState State { get; set; }
        /// <summary>
        /// 存储设备的指针（注意：设备是任务的提供者）
        /// </summary>
        IStorageDevice Device { get; }
        /// <summary>
        ///      执行任务
        /// </summary>
        void Execute(byte[] cache, int offset, int length);

        /// <summary>
        ///     用于存储同步过程中有可能抛出的异常；如果该值非空，则把该异常交给上层处理；这样的话，不会使得core线程抛出异常，导致整个同步线程巨变无用。
        /// </summary>
        Exception SyncException { set; get; }

        /// <summary>
        /// 以byte为单位的任务相关大小（例如修改的文件大小）
        /// 当类型为FileModify时，这是文件大小，任务是复制文件
        /// 当类型为FileMove或DirMove时，这是相对于原始位置和移动后都在共有目录中的的所有文件的大小。
        /// </summary>
        long Size { get; }

        /// <summary>
        /// 返回大小是否是文件的大小
        /// </summary>
        bool IsFile { get; }
    }
}
