namespace QualaTor.File
{
    using System;
    using System.IO;

    using QualaTor.Device;
    using QualaTor.SybleException;

    /// <summary>
    /// A file in a folder of the local file system, seen through its device (a LocalStorageDevice).
    /// </summary>
    public class LocalFile : FileBase
    {
        /// <summary>
        /// Directory relative to the device root, "" at the root; the device sets it when the file moves.
        /// </summary>
        string m_path;
        /// <summary>
        /// Name with extension; the device changes it when the file is renamed.
        /// </summary>
        string m_name;

        /// <param name="dev">device that holds the file</param>
        /// <param name="path">directory relative to the device root</param>
        /// <param name="name">name with extension</param>
        public LocalFile(IStorageDevice dev, string path, string name) : base(dev)
        {
            m_path = path;
            m_name = name;
        }

        public override string Name { get { return System.IO.Path.GetFileNameWithoutExtension(m_name); } }

        public override string Path { get { return m_path; } set { m_path = value; } }

        public override string Extension { get { return System.IO.Path.GetExtension(m_name); } }

        public override string NameWithExtension { get { return m_name; } }

        public override string RelativePathWithName
        {
            get { return (m_path + SybleDevice.PathSeparator + m_name).Trim(SybleDevice.PathSeparator); }
        }

        public override string FullName { get { return System.IO.Path.Combine(SybleDevice.Path, RelativePathWithName); } }

        public override bool Exists { get { return System.IO.File.Exists(FullName); } }

        /// <summary>
        /// 0 when the file is missing.
        /// </summary>
        public override long Size { get { return Exists ? new FileInfo(FullName).Length : 0; } }

        public override DateTime Creation { get { return System.IO.File.GetCreationTime(FullName); } }

        public override DateTime LastModify
        {
            get { return System.IO.File.GetLastWriteTime(FullName); }
            set { System.IO.File.SetLastWriteTime(FullName, value); }
        }

        protected override Stream SubOpenForRead()
        {
            return Open(false);
        }

        /// <summary>
        /// Creates the missing folders and truncates the file.
        /// </summary>
        protected override Stream SubOpenForWrite()
        {
            return Open(true);
        }

        Stream Open(bool bForWrite)
        {
            try
            {
                if (!bForWrite)
                {
                    return new FileStream(FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FullName));
                return new FileStream(FullName, FileMode.Create, FileAccess.Write);
            }
            catch (Exception)
            {
                throw new FileCanNotOpenException(FullName, bForWrite);
            }
        }

        protected override IFile SubCreate()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FullName));
            new FileStream(FullName, FileMode.CreateNew).Dispose();
            return this;
        }

        protected override bool SubDelete()
        {
            System.IO.File.Delete(FullName);
            return true;
        }

        /// <summary>
        /// A full disk (ENOSPC, or ERROR_DISK_FULL and ERROR_HANDLE_DISK_FULL on Windows) becomes
        /// DriveOutOfSpaceException.
        /// </summary>
        protected override void SubClose()
        {
            try
            {
                m_curStream.Dispose();
            }
            catch (IOException e) when (28 == e.HResult || 0x70 == (e.HResult & 0xFFFF) || 0x27 == (e.HResult & 0xFFFF))
            {
                throw new DriveOutOfSpaceException();
            }
        }

        /// <summary>
        /// Set by the device when the file is renamed.
        /// </summary>
        internal void SetName(string name)
        {
            m_name = name;
        }
    }
}
