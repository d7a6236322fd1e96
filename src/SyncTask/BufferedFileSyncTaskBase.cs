using System;
using System.Security.Cryptography;

using QualaTor.File;
using QualaTor.Device;
using QualaTor.SybleException;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// 使用预先分配好的缓存进行处理的任务
    /// </summary>
    public abstract class BufferedFileSyncTaskBase : FileSyncTaskBase
    {
        /// <summary>
        /// 默认使用的基本缓存大小
        /// </summary>
        public static readonly int sDefaultMemSize = 1024 * 1024 * 5;
        /// <summary>
        /// 子类实现的基类文件操作
        /// </summary>
        /// <param name="cache">
        /// 任务开始执行时提供的缓存
        /// </param>
        /// <param name="offset">
        /// 可用的缓存的偏移位置
        /// </param>
        /// <param name="length">
        /// 可用的缓存的长度
        /// </param>
        protected abstract void SubExecute(Byte[] cache, int offset, int length);
        /// <summary>
        /// 实现基类的文件任务
        /// </summary>
        /// <param name="dev">所在设备</param>
        /// <param name="file">文件信息</param>
        public BufferedFileSyncTaskBase(IStorageDevice dev, IFile file)
            : base(dev, file)
        { }
        /// <summary>
        /// 实现基本的任务处理
        /// </summary>
        /// <param name="cache">准备好写入用的缓存</param>
        /// <param name="offset">缓存内容的偏移值</param>
        /// <param name="length">缓存内交的长度</param>
        public override void Execute(Byte[] cache, int offset, int length)
        {
            // Any invalid buffer argument causes a fresh default buffer, so a negative offset or
            // zero length never reaches SubExecute.
            if (cache == null || offset < 0 || length <= 0)
            {
                cache = new Byte[sDefaultMemSize];
                offset = 0;
                length = sDefaultMemSize;
            }
            SubExecute(cache, offset, length);
        }
    }
}
