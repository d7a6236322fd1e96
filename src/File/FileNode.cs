/*
 * Tree leaf that wraps an IFile. Its node name is the file's NameWithExtension, taken once at
 * construction, so the file must not be null and later changes to the file's name do not rename
 * the node.
 */
namespace QualaTor.File
{
    /// <summary>
    /// 文件结点，是<see cref="T:QualaTor.File.FileSystemNode" />指出这是一个文件
    /// </summary>
    public class FileNode : FileSystemNode
    {
        private IFile m_file;
        /// <summary>
        /// 以file创建新的文件结点实例
        /// </summary>
        public FileNode(DirectoryNode parent, IFile file) : base(parent, file.NameWithExtension)
        {
            this.m_file = file;
        }

        /// <summary>
        /// 返回这个结点是不是文件
        /// </summary>
        public override bool IsFile
        {
            get { return true; }
        }

        public IFile FileObject
        {
            get { return this.m_file; }
        }
    }
}
