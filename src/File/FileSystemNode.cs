/*
 * Base node of the in-memory directory tree, holding a name and a link to its parent
 * DirectoryNode; a null parent marks the root. Subclasses say whether they are files. Directories
 * look up children by name through GetSubNode, which the base class answers with null. Paths are
 * built by walking parent links up to the root, whose own name is left out.
 */
namespace QualaTor.File
{
    /// <summary>
    /// 目录树的结点类型，指向所属的一个目录或者文件（<see cref="T:QualaTor.File.IFile" />从属于存储设备(<see cref="T:QualaTor.Device.IStorageDevice" />)）；
    /// 结点自己指出自身是不是文件：<see cref="P:QualaTor.File.FileSystemNode.IsFile" />。
    /// </summary>
    public abstract class FileSystemNode
    {
        /// <summary>
        /// 父目录结点
        /// </summary>
        private DirectoryNode m_parent;

        /// <summary>
        /// 本结点的名称（文件则是文件名）
        /// </summary>
        protected string m_name;

        /// <param name="parent">父结点，null表示根目录</param>
        public FileSystemNode(DirectoryNode parent, string name)
        {
            m_parent = parent;
            m_name = name;
        }

        /// <summary>
        /// 是不是根目录
        /// </summary>
        public bool IsRoot
        {
            get
            {
                return Parent == null;
            }
        }

        /// <summary>
        /// 父目录
        /// </summary>
        public DirectoryNode Parent
        {
            get
            {
                return m_parent;
            }
            internal set
            {
                m_parent = value;
            }
        }

        /// <summary>
        /// 本结点的名称（文件则是文件名）
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// 是不是文件
        /// </summary>
        public abstract bool IsFile { get; }

        /// <summary>
        /// 如果是一个目录，返回目录下具体名字是<paramref name="name" />的子结点。
        /// </summary>
        public virtual FileSystemNode GetSubNode(string name)
        {
            return null;
        }

        /// <summary>
        /// 将结点的名称重命名，如果该名称在父目录下已经存在，则返回false；否则，返回true.
        /// </summary>
        public bool Rename(string newName)
        {
            // Fails for an empty name, for the root (which has no parent to rename within), and
            // when the parent already has a child of that name.
            if (string.IsNullOrEmpty(newName))
            {
                return false;
            }
            if (this.Parent == null)
            {
                return false;
            }
            if (Parent.GetSubNode(newName) != null)
            {
                return false;
            }
            // The node is removed under its old name before the name changes, then added again so
            // the parent sees it under the new one.
            Parent.RemoveSubNode(Name);
            this.m_name = newName;
            this.Parent.AddSubNode(this);
            return true;
        }

        /// <summary>
        /// 无条件重命名，不做任何冲突检查
        /// </summary>
        /// <param name="newName"></param>
        internal void InternalSetNewName(string newName)
        {
            // Only the field changes; the parent's child collection is not updated.
            this.m_name = newName;
        }

        public string GetNodePath(char pathSeparator)
        {
            return GetNodePath(this, pathSeparator);
        }

        /// <summary>
        /// 获取结点相对于根目录的路径
        /// </summary>
        /// <param name="pathSeparator">路径分隔符</param>
        public static string GetNodePath(FileSystemNode node, char pathSeparator)
        {
            if (node.Parent == null)
            {
                return string.Empty;
            }
            // Example with separator '\\': in root -> docs -> a.txt, the root gives an empty
            // string and docs gives "docs" once the leading separator is trimmed. The file gives
            // "docs\\a.txt".
            return (GetNodePath(node.Parent, pathSeparator) + pathSeparator + node.Name).Trim(pathSeparator);
        }
    }
}
