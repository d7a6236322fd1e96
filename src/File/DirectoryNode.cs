using System;
using System.Collections.Generic;
using System.Linq;
using ZwBase;

namespace QualaTor.File
{
    /// <summary>
    /// a class to present directory cache node
    /// [攻击性代码，调用GetSubNode前，必须确定，确认处理线程的数量。最好单线程处理。否则可能导致严重的错误。]
    /// </summary>
    public class DirectoryNode: FileSystemNode
    {
        /// <summary>
        /// sub node collection
        /// </summary>
        private Dictionary<string, FileSystemNode> m_subNodes = null;

        /// <summary>
        /// directory object
        /// </summary>
        private object m_dirObj = null;

        /// <summary>
        /// gets or sets the directory object
        /// </summary>
        public object DirectoryObject
        {
            get
            {
                return m_dirObj;
            }
            set
            {
                m_dirObj = value;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        public DirectoryNode(DirectoryNode parent, string name)
            :base(parent, name)
        {
        }

        /// <summary>
        /// 指示本节点是否为文件节点。
        /// </summary>
        public override bool IsFile
        {
            // Directory nodes always report false, and GetFileNodes and GetDirectoryNodes sort
            // children by this value.
            get { return false; }
        }

        /// <summary>
        /// sub node collection
        /// </summary>
        public Dictionary<string, FileSystemNode> SubNodes
        {
            get
            {
                // Created on first access, so even read-only calls such as GetSubNode allocate the
                // dictionary.
                if (null == m_subNodes)
                {
                    m_subNodes = new Dictionary<string, FileSystemNode>();
                }
                return m_subNodes;
            }
        }

        /// <summary>
        /// add sub node
        /// </summary>
        /// <param name="newNode">sub node</param>
        public void AddSubNode(FileSystemNode newNode)
        {
            if (null == newNode)
            {
                return;
            }

            string name = newNode.Name;
            if (string.IsNullOrEmpty(name))
            {
                // A node without a name is ignored silently, not rejected.
                return;
            }

            // Keys are lower-cased with the current culture, so lookups ignore case: "Readme" and
            // "README" share one key. The node itself keeps its original Name.
            name = name.ToLower();

            if (SubNodes.ContainsKey(name))
            {
                // A duplicate name throws instead of replacing the existing node, so a caller that
                // re-adds must remove first.
                throw new LogicalException(this.GetType().FullName, "AddSubNode", string.Format("duplicated node name: \"{0}\"", newNode.Name));
            }

            SubNodes.Add(name, newNode);
        }

        /// <summary>
        /// remove sub node
        /// </summary>
        /// <param name="node">sub node</param>
        public void RemoveSubNode(FileSystemNode node)
        {
            if (null == node)
            {
                return;
            }
            
            string name = node.Name;

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Removal goes by name only, so it removes whatever node holds that key, even if it is
            // a different instance.
            name = name.ToLower();

            if (SubNodes.ContainsKey(name))
            {
                SubNodes.Remove(name);
            }
        }

        /// <summary>
        /// remove sub node by given name
        /// </summary>
        /// <param name="name">name of sub node</param>
        public void RemoveSubNode(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            name = name.ToLower();

            if (SubNodes.ContainsKey(name))
            {
                SubNodes.Remove(name);
            }
        }

        /// <summary>
        /// clear all sub nodes
        /// </summary>
        public void ClearSubNode()
        {
            this.SubNodes.Clear();
        }

        /// <summary>
        /// get all sub node in NodeContainer
        /// </summary>
        /// <returns></returns>
        public FileSystemNode[] GetSubNodes()
        {
            // Returns a snapshot array. Later adds and removes do not change it.
            return SubNodes.Values.ToArray();
        }

        /// <summary>
        /// get file sub nodes in NodeContainer
        /// </summary>
        /// <returns></returns>
        public FileNode[] GetFileNodes()
        {
            List<FileNode> list = new List<FileNode>();

            foreach (KeyValuePair<string, FileSystemNode> node in SubNodes)
            {
                if (null != node.Value && node.Value.IsFile)
                {
                    list.Add(node.Value as FileNode);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// get folder sub nodes in NodeContainer
        /// </summary>
        /// <returns></returns>
        public DirectoryNode[] GetDirectoryNodes()
        {
            List<DirectoryNode> list = new List<DirectoryNode>();

            foreach (KeyValuePair<string, FileSystemNode> node in SubNodes)
            {
                if (null != node.Value && !node.Value.IsFile)
                {
                    list.Add(node.Value as DirectoryNode);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// access sub node by name, this method will block the calling thread until
        /// sub nodes containers locking.
        /// </summary>
        /// <param name="name">name of sub node</param>
        /// <returns>sub node or null</returns>
        public override FileSystemNode GetSubNode(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            name = name.ToLower();

            if (SubNodes.ContainsKey(name))
            {
                // The key is lower-cased the same way as in AddSubNode, so callers may pass a name
                // in any case.
                return SubNodes[name];
            }

            return null;
        }
         

        /// <summary>
        /// get all file node in node container
        /// </summary>
        /// <param name="list"></param>
        public void GetAllFileNodes(List<FileNode> list)
        {
            if (null == list)
            {
                return;
            }

            // Depth first, with this directory's files before those of its subdirectories.
            // Recursion depth equals the depth of the tree.
            FileNode[] fList = GetFileNodes();
            if (null != fList && fList.Length > 0)
            {
                list.AddRange(fList);
            }
           
            DirectoryNode[] dirs = GetDirectoryNodes();
            if (null != dirs)
            {
                foreach(DirectoryNode node in dirs)
                {
                    if (null != node)
                    {
                        node.GetAllFileNodes(list);
                    }
                }
            }
        }

        /// <summary>
        /// get all file's IFile
        /// </summary>
        /// <param name="list">files</param>
        public void GetAllFiles(List<IFile> list)
        {
            if (null == list)
            {
                return;
            }

            FileNode[] fileNodes = GetFileNodes();
            if (null != fileNodes)
            {
                foreach (FileNode node in fileNodes)
                {
                    // Nodes without a file object are skipped, so this list can be shorter than
                    // the one from GetAllFileNodes.
                    if (null != node && null != node.FileObject)
                    {
                        list.Add(node.FileObject);
                    }
                }
            }

            DirectoryNode[] dirs = GetDirectoryNodes();
            if (null != dirs)
            {
                foreach (DirectoryNode node in dirs)
                {
                    if (null != node)
                    {
                        node.GetAllFiles(list);
                    }
                }
            }
        }
    }
}
