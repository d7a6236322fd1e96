using System;
using ZwBase;

namespace QualaTor.SybleException
{
    /// <summary>
    /// sync core exception
    /// </summary>
    public class FileSyncCoreException: ZwException
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="desc">exception description</param>
        /// <param name="fl">fault level</param>
        public FileSyncCoreException(string desc, FaultLevel fl):
            base(string.Empty, string.Empty, desc, fl)
        {
        }
    }

    /// <summary>
    /// can not open file exception
    /// </summary>
    public class FileCanNotOpenException : FileSyncCoreException
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <param name="bForWrite">文件打开时是否以写模式打开</param>
        public FileCanNotOpenException(string fileName, bool bForWrite) :
            base(string.Format("can't open file: \"{0}\" for {1}", fileName, bForWrite ? "writing" : "reading"), FaultLevel.Error)
        {
        }
    }

    /// <summary>
    /// when data I/O cannot be donde, this exceptioin is raised
    /// </summary>
    public class DataIOException : FileSyncCoreException
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="source">source</param>
        /// <param name="dest">dest</param>
        public DataIOException(string source, string dest):
            base(string.Format("storage device: \"{0}\" or \"{1}\" was disconnected while synchornizeing or device: \"{2}\" is full", source, dest, dest), FaultLevel.Error)
        {
        }
    }

    /// <summary>
    /// device has no spece more, when we want copy a file, but no space,
    /// this excetion will be raised
    /// </summary>
    public class DriveOutOfSpaceException : Exception
    {
        /// <summary>
        /// Carries no message or data, and code tells it apart by type alone. CreateFileOnDevice
        /// rethrows it from close, and ExecuteSyncTask turns it into Declined instead of Error.
        /// </summary>
        public DriveOutOfSpaceException() : base()
        {
            return;
        }
    }
}
