/*
 * Keeps an in-memory tree of directory and file nodes under one root DirectoryNode, and maps
 * separator-delimited relative paths onto it. FindNode does the lookup that FindFile,
 * FindDirectory, GetNodeType and DeleteFile(path) build on. CreateDirectory walks a path and
 * creates any missing directories, and CreateFile places an IFile under the directory named by its
 * Path. Lookups answer null rather than throw when a path is missing, has an empty segment, or
 * reaches a node of the wrong kind. No locking is done here.
 */
namespace QualaTor.File
{
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// 目录树类，记录文件系统的目录逻辑结构，支持基本的增删查操作。
    /// </summary>
    public class FileTree
    {
        private DirectoryNode m_root;
        /// <summary>
        /// Defaults to a backslash, and must match the separator used in paths given to this tree.
        /// </summary>
        private char m_pathSeparator = '\\';

        public FileTree(DirectoryNode root)
        {
            m_root = root;
        }

        public char PathSeparator
        {
            get
            {
                return m_pathSeparator;
            }
            set
            {
                m_pathSeparator = value;
            }
        }

        /// <summary>
        /// 查找路径指向的结点对象，如果找不到，就返回null
        /// </summary>
        public FileSystemNode FindNode(string path)
        {
            // An empty path means the root, which may itself be null.
            if (string.IsNullOrEmpty(path))
            {
                return m_root;
            }
            if (m_root == null)
            {
                return null;
            }

            FileSystemNode res = m_root;
            // Leading and trailing separators are ignored, but an empty segment in the middle
            // fails the lookup. Example: "\\docs\\a.txt\\" is trimmed to "docs\\a.txt" and split
            // into docs and a.txt, while "docs\\\\a.txt" yields an empty segment and so null.
            path = path.Trim(this.PathSeparator);
            string[] splits = path.Split(this.PathSeparator);

            foreach (string subPath in splits)
            {
                if (string.IsNullOrEmpty(subPath))
                {
                    return null;
                }
                // Each step asks the current node for its child. A file node answers null, so a
                // path that continues past a file fails.
                res = res.GetSubNode(subPath);
                if (res == null)
                {
                    return null;
                }

            }

            return res;
        }

        /// <summary>
        /// 查找路径指向的文件，如果不存在，或者是结点不是文件而是目录，或者是不是文件树上的有效路径，就返回null。
        /// </summary>
        public IFile FindFile(string path)
        {
            var node = FindNode(path);
            if (node == null || !node.IsFile)
            {
                return null;
            }

            // Guards against a node that claims IsFile without being a FileNode.
            var fileNode = node as FileNode;
            if (fileNode == null)
            {
                return null;
            }
            return fileNode.FileObject;

        }
        /// <summary>
        /// 查找路径指向的结点，如果不存在，或者不是目录，或者是不是文件树上的有效路径，就返回null。
        /// </summary>
        public DirectoryNode FindDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return m_root;
            }
            if (m_root == null)
            {
                return null;
            }

            FileSystemNode node = FindNode(path);
            if (node == null)
            {
                return null;
            }

            // A path that names a file gives null here rather than the file's node.
            return (node as DirectoryNode);
        }
        /// <summary>
        /// 查找路径指向的结点的类型
        /// </summary>
        public NodeType GetNodeType(string path)
        {
            // Unlike FindNode, an empty path gives NotFound here, not the root directory.
            if (string.IsNullOrEmpty(path))
            {
                return NodeType.NotFound;
            }
            var node = FindNode(path);
            if (node == null)
            {
                return NodeType.NotFound;
            }
            if (!node.IsFile)
            {
                return NodeType.Directory;
            }
            return NodeType.File;
        }
        /// <summary>
        /// 创建一个空目录，如果路径指向的文件目录不存在，就创建漏掉部分，并返回空目录。
        /// </summary>
        public DirectoryNode CreateDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return m_root;
            }
            DirectoryNode curNode = m_root;
            // The path form never creates a root; only CreateDirectory(null, name) on a rootless
            // tree does.
            if (curNode == null)
            {
                return null;
            }

            path = path.Trim(this.PathSeparator);
            foreach (string subPath in path.Split(this.PathSeparator))
            {
                if (string.IsNullOrEmpty(subPath))
                {
                    return null;
                }

                // Existing directories are reused. If a segment names an existing file, the
                // overload returns null and the whole call fails.
                curNode = CreateDirectory(curNode, subPath);
                if (curNode == null)
                {
                    return null;
                }
            }
            return curNode;
        }
        /// <summary>
        /// 在父目录下创建一个空目录结点，如果存在就返回已存在的目录。
        /// </summary>
        public DirectoryNode CreateDirectory(DirectoryNode parent, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // A null parent is a request for the root. The root is created only when the tree has
            // none; otherwise the call fails.
            if (parent == null)
            {
                if (m_root == null)
                {
                    m_root = new DirectoryNode(null, name);
                    return m_root;
                }
                else
                {
                    return null;
                }
            }

            FileSystemNode existNode = parent.GetSubNode(name);
            if (existNode != null)
            {
                // An existing directory is returned as it is, while an existing file of that name
                // gives null.
                return existNode as DirectoryNode;
            }
            var newNode = new DirectoryNode(parent, name);
            parent.AddSubNode(newNode);
            return newNode;
        }

        /// <summary>
        /// 创建一个路径指向IFile，如果路径指向的目录不存在，就创建漏掉的部分，如果存在就返回已存在的文件。
        /// </summary>
        public FileNode CreateFile(IFile file)
        {
            if (file == null)
            {
                return null;
            }
            // file.Path is treated as the directory relative to the root. If that directory cannot
            // be created, the overload gets a null parent and returns null.
            return CreateFile(CreateDirectory(file.Path), file);
        }
        /// <summary>
        /// 在目录结点下增加一个文件结点，如果存在，就返回已存在的文件结点。
        /// </summary>
        public FileNode CreateFile(DirectoryNode parent, IFile file)
        {
            if (parent == null || file == null)
            {
                return null;
            }
            FileNode node = null;

            // Children are keyed by NameWithExtension. A second IFile with the same name gets back
            // the node already there, which still holds the first file.
            var childNode = parent.GetSubNode(file.NameWithExtension);
            if (childNode != null)
            {
                node = childNode as FileNode;
                if (node != null)
                {
                    return node;
                }
                else
                {
                    return null;
                }
            }

            node = new FileNode(parent, file);
            parent.AddSubNode(node);
            return node;
        }

        /// <summary>
        /// 删除路径指向的文件，删除后返回文件树中的文件。路径不是文件时返回null。
        /// </summary>
        public IFile DeleteFile(string path)
        {
            if (string.IsNullOrEmpty(path) || m_root == null)
            {
                return null;
            }

            var fileNode = FindNode(path);
            if (fileNode == null)
            {
                return null;
            }
            // A directory or the root is never removed through this method.
            if (!fileNode.IsFile || fileNode.Parent == null)
            {
                return null;
            }

            fileNode.Parent.RemoveSubNode(fileNode);
            return (fileNode as FileNode)?.FileObject;
        }

        /// <summary>
        /// 删除参数指向的文件。
        /// </summary>
        public IFile DeleteFile(IFile file)
        {
            // Example: Path "docs" and name "a.txt" give "docs\\a.txt". With an empty Path,
            // FindNode trims the leading separator.
            return DeleteFile(file.Path + PathSeparator + file.NameWithExtension);
        }

        /// <summary>
        /// 删除指向文件的结点。
        /// </summary>
        public IFile DeleteFile(FileNode fileNode)
        {
            // Throws for a node with no parent; otherwise detaches the node and returns its file.
            if (fileNode.Parent == null || fileNode.Parent.IsFile)
            {
                throw new Exception(string.Format("\"{0}\" does not point at a file", fileNode.Name));
            }
            IFile res = fileNode.FileObject;
            fileNode.Parent.RemoveSubNode(fileNode);
            return res;
        }

        /// <summary>
        /// 删除path指向的目录
        /// </summary>
        /// <param name="path"></param>
        public void DeleteDirectory(string path)
        {
            // An empty path resolves to the root, so this call clears the whole tree.
            DeleteDirectory(FindDirectory(path));
        }

        /// <summary>
        /// 删除指向目录的结点。
        /// </summary>
        public void DeleteDirectory(DirectoryNode directoryNode)
        {
            if (directoryNode == null || m_root == null)
            {
                return;
            }
            // A parentless node is dropped only if it is this tree's root; any other is ignored.
            if (directoryNode.Parent == null)
            {
                if (m_root == directoryNode)
                {
                    m_root = null;
                }
                return;
            }
            // The subtree goes with the node. Nothing is deleted from the device here.
            directoryNode.Parent.RemoveSubNode(directoryNode);
        }

        /// <summary>
        /// 返回文件树中的所有文件，如果文件树没有根目录，则返回null。
        /// </summary>
        public List<IFile> GetAllFiles()
        {
            // A rootless tree gives null rather than an empty list.
            if (m_root == null)
            {
                return null;
            }

            List<IFile> res = new List<IFile>(512);

            m_root.GetAllFiles(res);
            return res;

        }

        /// <summary>
        /// 清除目录树上的所有结点
        /// </summary>
        public void Clear()
        {
            if (m_root == null)
            {
                return;
            }

            // The root node itself stays; only its children are removed.
            m_root.ClearSubNode();
        }

        /// <summary>
        /// 将文件结点移动到目录下面
        /// </summary>
        /// <param name="node">需要移动的文件结点</param>
        /// <param name="parNode">移动之后的文件结点之上的目录结点</param>
        public FileSystemNode MoveNode(FileSystemNode node, DirectoryNode parNode)
        {
            // Adds the node under the new parent first, then removes it from the old one and
            // points its Parent at the new one.
            parNode.AddSubNode(node);
            // Removal goes through the old Parent, so Parent is reassigned only afterwards. The
            // node must therefore have a parent on entry.
            node.Parent.RemoveSubNode(node);
            node.Parent = parNode;
            return node;
        }
    }
}
