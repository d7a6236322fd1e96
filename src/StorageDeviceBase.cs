using System;
using System.Collections.Generic;



using QualaTor.File;
using QualaTor.SyncTask;
using QualaTor.SybleException;
using QualaTor.Device;
using QualaTor.Info;

namespace QualaTor
{
    /// <summary>
    /// Storage device may be any place which can save file and imply sync event, plugable usb disk is one type
    /// </summary>
    public abstract class StorageDeviceBase : IStorageDevice
    {
        string m_id;
        string m_desc;
        string m_name;
        string m_path;
        bool m_bTopDirOnly;
        bool m_bSyncDelete;
        /// <summary>
        /// The paired device this one syncs to; set once by MakeFriends and cleared only by
        /// Dispose.
        /// </summary>
        IStorageDevice m_destDevice;
        string[] m_extensions;
        bool m_bIgnoreExt;
        /// <summary>
        /// Tasks that failed are kept here until RetryFailedTasks hands them back to the scheduler;
        /// also used as the lock for this queue.
        /// </summary>
        protected Queue<ISyncTask> m_failedTasks;

        #region Protected Interface
        /// <summary>
        /// Tree implement, any related information on dev can be organized in FileTree
        /// </summary>
        protected abstract FileTree Tree { get; }
        /// <summary>
        /// Rename name of node specified by originalpath to new name
        /// </summary>
        /// <param name="originalPath">original path to be renamed</param>
        /// <param name="name">new name of node</param>
        /// <returns>true if node has been found and rename operation successful; otherwise return false</returns>
        public abstract bool Rename(string originalPath, string name);
        /// <summary>
        /// Readonly flag of device
        /// </summary>
        protected abstract bool SubCanWrite { get; }
        #endregion

        #region IStorageDevice Members
        public abstract char PathSeparator { get; }
        /// <summary>
        /// Is the device readable
        /// </summary>
        public abstract bool CanRead { get; }
        /// <summary>
        /// size of overall space in the device, bytes
        /// </summary>
        public abstract long Capability { get; }
        /// <summary>
        /// available space in the device, bytes
        /// </summary>
        public abstract long AvailableSpace { get; }
        /// <summary>
        /// is the device connected
        /// </summary>
        public abstract bool IsConnected { get; }
        /// <summary>
        /// device is busy or idle now
        /// </summary>
        public abstract bool IsActivated { get; }
        /// <summary>
        /// can this device rise file sytem event
        /// </summary>
        public abstract bool CanRiseEnvent { get; }
        /// <summary>
        /// file system event handler
        /// </summary>
        public abstract FileSystemEvent FileEventHandler { get; set; }

        /// <summary>
        /// generate sync task to sync the destination device with current device
        /// </summary>
        public abstract void Pulse();
        /// <summary>
        /// does device has a file specified by path
        /// </summary>
        /// <param name="path">path to file</param>
        /// <returns>true if device has this file, or else false</returns>
        public abstract bool HasFile(string path);
        /// <summary>
        /// get file specified by path from device
        /// </summary>
        /// <param name="path">path to file</param>
        /// <returns>file object found from device, or null if file does not exist</returns>
        public abstract IFile GetFile(string path);
        /// <summary>
        /// delete file from device
        /// </summary>
        /// <param name="file">file object to be deleted</param>
        public abstract void DeleteFile(IFile file);
        /// <summary>
        /// delete file specified by path from device
        /// </summary>
        /// <param name="path">path to file</param>
        public abstract void DeleteFile(string path);
        /// <summary>
        /// create a new file in device
        /// </summary>
        /// <param name="path">new file will be created at this place</param>
        /// <returns>file object representing this created file, or null if file existed, or creation failed</returns>
        public abstract IFile CreateFile(string path);
        /// <summary>
        /// notify device to connect and prepare, such as, try to find info of all files, create directory tree, enable file event, etc
        /// </summary>
        /// <returns>true if connect successfully, or false if not</returns>
        public abstract bool Connect();
        /// <summary>
        /// notify device to disconnect and release resource
        /// </summary>
        public abstract void Disconnect();
        /// <summary>
        /// move file specified by orgPath to a new place specified by destPath
        /// </summary>
        /// <param name="orgPath">original file path</param>
        /// <param name="destPath">new file path after move</param>
        /// <returns>file object representing this file</returns>
        public abstract IFile MoveFile(string orgPath, string destPath);
        /// <summary>
        /// move directory specified by orgPath to a new place specified by destPath
        /// </summary>
        /// <param name="orgPath">original directory path</param>
        /// <param name="destPath">new directory path after move</param>
        public abstract void MoveDirectory(string orgPath, string destPath);
        /// <summary>
        /// delete a directory specified by path
        /// </summary>
        /// <param name="path">path of directory to be deleted</param>
        public abstract void DeleteDirectory(string path);

        /// <summary>
        /// get device file name from path string by device rules
        /// </summary>
        /// <param name="path">device file path</param>
        /// <returns>file name</returns>
        protected abstract string GetFileName(string path);
        /// <summary>
        /// get device directory name from path
        /// </summary>
        /// <param name="path">device directory path</param>
        /// <returns>directory name</returns>
        protected abstract string GetDirectoryName(string path);
        /// <summary>
        /// create a device based file using file name and file path
        /// </summary>
        /// <param name="filename">file name of file to be created</param>
        /// <param name="filePath">file path of file to be created</param>
        /// <returns>IFile object of device, null if device can't create file using these parameters</returns>
        protected abstract IFile CreateFileObject(string filename, string filePath);
        public abstract void GeneratePatchQueue();
        /// <summary>
        /// Move patch to patch folder on dev
        /// </summary>
        public abstract void SavePatch();
        /// <summary>
        /// file system event queue of device
        /// </summary>
        public abstract FileSystemEventQueue EventQueue { get; }
        #endregion

        /// <summary>
        /// Writable by default; CanWrite also needs the subclass's SubCanWrite to be true.
        /// </summary>
        bool m_bCanBeWrite = true;
        /// <summary>
        /// Initialize device with specified parameters
        /// </summary>
        /// <param name="id">device identity</param>
        /// <param name="name">device name</param>
        /// <param name="path">device root path</param>
        /// <param name="desc">device description</param>
        /// <param name="ext">file extensions for sync targets</param>
        /// <param name="bIgnore">whether or not effects other files except files whose path ends with specified extension</param>
        /// <param name="bTopDirOnly">whether or not Sync the whole tree in this dev and its sub ones or just the root directory and its top files</param>
        /// <param name="bCanWrite">does device permit write</param>
        /// <param name="bSyncDelete">Sync Delete command or not</param>
        protected StorageDeviceBase(string id, string name, string path, string desc, string[] ext, bool bIgnore,
            bool bTopDirOnly, bool bCanWrite, bool bSyncDelete)
        {
            m_id = id;
            m_name = name;
            m_path = path;
            m_desc = desc;
            m_extensions = ext;
            m_bIgnoreExt = bIgnore;
            m_bTopDirOnly = bTopDirOnly;
            m_bCanBeWrite = bCanWrite;
            m_bSyncDelete = bSyncDelete;
            m_failedTasks = new Queue<ISyncTask>();
            // Patch generation has not run yet; the sync manager sets this after the first patch
            // queue is built for the pair.
            HasImplementPatch = false;
        }
        /// <summary>
        /// extensions to which we'll observe, if null or length is zero, we'll observe all files
        /// </summary>
        protected string[] Extensions
        {
            get { return m_extensions; }
            set { m_extensions = value; }
        }

        /// <summary>
        /// Whether or not we'll sync all files even if one or more filters is specified, i.e. 
        /// if 1 == IgnoreExtension, any extension will not takes effect
        /// </summary>
        protected bool IgnoreExtension { get { return m_bIgnoreExt; } set { m_bIgnoreExt = value; } }

        /// <summary>
        /// device identity
        /// </summary>
        public string ID { get { return m_id; } }
        /// <summary>
        /// device description
        /// </summary>
        public string Description { get { return m_desc; } }
        /// <summary>
        /// device name
        /// </summary>
        public string Name { get { return m_name; } }
        /// <summary>
        /// device root path
        /// </summary>
        public string Path { get { return m_path; } }
        /// <summary>
        /// device readonly property
        /// </summary>
        public bool CanWrite { get { return m_bCanBeWrite && SubCanWrite; } }
        /// <summary>
        /// show only one top directory or the whole tree
        /// </summary>
        public bool TopDirectoryOnly { get { return m_bTopDirOnly; } set { m_bTopDirOnly = value; } }
        /// <summary>
        /// Sync delete command or not
        /// </summary>
        public bool SyncDelete { get { return (false == CanWrite) ? false : m_bSyncDelete; } }

        /// <summary>
        /// Null until MakeFriends pairs this device.
        /// </summary>
        public IStorageDevice DestDevice { get { return m_destDevice; } }

        /// <summary>
        /// Check whether or not parameter path is on device
        /// </summary>
        /// <param name="path">path to be checked</param>
        /// <returns>true if path is on device, or false if not</returns>
        public virtual bool PathOnDevice(string path)
        {
            if (string.IsNullOrEmpty(Path))
                return false;

            if (string.IsNullOrEmpty(path))
                return false;

            // A path equal in length to the root or shorter is never on the device, so the root
            // itself returns false.
            if (Path.Length >= path.Length)
                return false;

            // A prefix test ignoring case, up to a separator: a root of "d:\ab" holds "d:\ab\x" but
            // not "d:\abc\x".
            string root = Path.TrimEnd(PathSeparator) + PathSeparator;
            return path.StartsWith(root, StringComparison.CurrentCultureIgnoreCase) && path.Length > root.Length;
        }

        /// <summary>
        /// get relative path to device root
        /// </summary>
        /// <param name="path">original path</param>
        /// <returns>path relative to device root, or null if error occurs</returns>
        public string GetRelatedPath(string path)
        {
            // With no path or no device root, the input is returned unchanged rather than null.
            if ((string.IsNullOrEmpty(path)) || string.IsNullOrEmpty(Path))
                return path;

            // Leading and trailing separators are stripped off the path and the root before the
            // length and prefix checks, so "\d:\a\" is treated like "d:\a" and "/tmp/a" like "tmp/a".
            path = path.Trim(new char[] { PathSeparator });
            string root = Path.Trim(new char[] { PathSeparator });

            // Null unless the trimmed path goes on below the root after a separator, which leaves
            // out the root itself and "d:\abc" under a root of "d:\ab".
            if (root.Length >= path.Length || PathSeparator != path[root.Length])
                return null;

            int index = path.IndexOf(root, 0, root.Length, StringComparison.CurrentCultureIgnoreCase);
            if (0 == index)
            {
                // Example: root "d:\data" and path "d:\data\x\y.txt" leave "x\y.txt" after the
                // prefix is removed and separators trimmed.
                path = path.Remove(index, root.Length);
                path = path.Trim(new char[] { PathSeparator });
            }
            else
                return null;
            return path.Trim(new char[] { PathSeparator });
        }

        /// <summary>
        /// Associate dev with another device to form an unique connect, dev will sync to friend in a Pulse
        /// a dev can only has ONE friend!
        /// </summary>
        /// <param name="friend">another device to act as dev`s destination</param>
        public void MakeFriends(IStorageDevice friend)
        {
            if (friend == null)
                throw new ArgumentNullException("friend should not be null");

            if (m_destDevice != null)
            {
                // A device already paired to another refuses a second friend.
                if (m_destDevice != friend)
                    throw new ArgumentException("we must be the only friend of each other!");

                return;
            }

            if (friend.DestDevice != null)
            {
                // The friend already points back to us, so only our side remains to be set.
                if (this == friend.DestDevice)
                    m_destDevice = friend;
                else
                    throw new ArgumentException("we must be the only friend of each other!");
            }
            else
            {
                // Set our side first so the recursive call on the friend sees us as its
                // destination and does not recurse again.
                m_destDevice = friend;
                friend.MakeFriends(this);
            }
        }

        /// <summary>
        /// <para>Cancel any file system operation on current device</para>
        /// <para>If no any special cancel operation is required, the canceller obj should be a CancellationTokenSource</para>
        /// </summary>
        public virtual void CancelAllFileSystemOperation()
        {

        }
        public virtual object CancellerObject
        {
            get { return null; }
        }

        /// <summary>
        /// feedback failed tasks from memory and restart them when needed
        /// </summary>
        /// <param name="task"></param>
        public void FeedBackFailedTask(ISyncTask task)
        {
            // The queue is read once, so a Dispose on another thread cannot null it between the
            // check and the lock.
            Queue<ISyncTask> failedTasks = m_failedTasks;
            if (task == null || failedTasks == null)
                return;

            lock (failedTasks)
            {
                failedTasks.Enqueue(task);
                FailedTaskInformation info = new FailedTaskInformation(failedTasks);
                info.Handle(null);
            }
        }
        /// <summary>
        /// Restart failed Tasks
        /// </summary>
        protected void RetryFailedTasks()
        {
            if(m_failedTasks == null)
                return;
            SyncManager mgr = SyncManager.SyncMgr();
            if (mgr != null)
            {
                lock (m_failedTasks)
                {
                    // Every queued task is dequeued under the lock, so tasks failing again during
                    // restart are queued anew and not lost.
                    while (m_failedTasks.Count > 0)
                    {
                        mgr.RestartFailedTask(m_failedTasks.Dequeue());
                    }
                }
            }
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get rid of a managed object which implements a finalizer
        /// </summary>
        /// <param name="disposing">is disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only references are dropped; the device is not disconnected here.
            if (disposing)
            {
                m_id = null;
                m_desc = null;
                m_name = null;
                m_path = null;
                m_destDevice = null;
                m_extensions = null;
                if (m_failedTasks != null)
                    lock (m_failedTasks) { m_failedTasks.Clear(); }
                // After disposal FeedBackFailedTask and RetryFailedTasks return early because the
                // queue is null.
                m_failedTasks = null;
            }
        }
        #endregion

        #region Tree Function
        /// <summary>
        /// Create a new Tree with root dir, this function only invoked in ctor
        /// </summary>
        /// <param name="rootDir">root directory located on path like: d:\, d:\abc</param>
        /// <returns>Tree object created</returns>
        protected virtual FileTree TreeCreate(string rootDir)
        {
            DirectoryNode root = new DirectoryNode(null, rootDir);
            return new FileTree(root);
        }
        /// <summary>
        /// check whether or not a file exist in Tree
        /// </summary>
        /// <param name="path">path to file</param>
        /// <returns>true if file is in the tree, or false if not</returns>
        protected virtual bool TreeHasFile(string path)
        {
            // All Tree helpers treat a missing tree or an empty argument as not found and lock on
            // the tree object for each access.
            if ((null == Tree) || string.IsNullOrEmpty(path))
                return false;
            lock (Tree) { return Tree.FindFile(path) != null; }
        }
        /// <summary>
        /// find a file from Tree
        /// </summary>
        /// <param name="path">path to file</param>
        /// <returns>IFile object representing this file, or null if file can`t be found</returns>
        protected virtual IFile TreeFindFile(string path)
        {
            if ((null == Tree) || string.IsNullOrEmpty(path))
                return null;
            lock (Tree) { return Tree.FindFile(path); }
        }
        /// <summary>
        /// create a new file and insert it into Tree
        /// </summary>
        /// <param name="path">path to new file</param>
        /// <returns>IFile object newly created</returns>
        protected virtual IFile TreeCreateFile(string path)
        {
            if ((null == Tree) || string.IsNullOrEmpty(path))
                return null;
            lock (Tree)
            {
                // An existing file at the path is returned instead of creating a duplicate.
                IFile file = Tree.FindFile(path);
                if (file != null)
                    return file;
                // The path is split into a file name and a directory by the subclass's own rules
                // before the file object is built.
                string fileName = GetFileName(path);
                string dirPath = GetDirectoryName(path);
                FileNode newNode = Tree.CreateFile(CreateFileObject(fileName, dirPath));
                return (newNode != null) ? newNode.FileObject : null;
            }
        }
        /// <summary>
        /// insert an existed file into Tree, this function may be invoked when sync to Tree from another one
        /// </summary>
        /// <param name="file">file object to insert</param>
        /// <returns>IFile object corresponding to parameter file object, or null if error occurs</returns>
        protected virtual IFile TreeCreateFile(IFile file)
        {
            if ((null == Tree) || (null == file))
                return null;
            lock (Tree)
            {
                FileNode newNode = Tree.CreateFile(file);
                return (newNode != null) ? newNode.FileObject : null;
            }
        }
        /// <summary>
        /// Check whether or not a directory exist in Tree
        /// </summary>
        /// <param name="path">path to directory</param>
        /// <returns>true if exist, otherwise false</returns>
        protected virtual bool TreeHasDirectory(string path)
        {
            if ((null == Tree) || string.IsNullOrEmpty(path))
                return false;
            lock (Tree) { return Tree.FindDirectory(path) != null; }
        }
        /// <summary>
        /// create a path and insert it into Tree
        /// </summary>
        /// <param name="path">path of direcotry to create</param>
        /// <returns>DirectoryNode object created, or null if error occurs</returns>
        protected virtual DirectoryNode TreeCreateDirectory(string path)
        {
            if ((null == Tree) || string.IsNullOrEmpty(path))
                return null;
            lock (Tree)
            {
                return Tree.CreateDirectory(path);
            }
        }
        /// <summary>
        /// remove a file specified by path from Tree
        /// </summary>
        /// <param name="path">path to file</param>
        /// <returns>IFile object representing this file</returns>
        protected virtual IFile TreeRemoveFile(string path)
        {
            if ((null == Tree) || string.IsNullOrEmpty(path))
                return null;
            lock (Tree) { return Tree.DeleteFile(path); }
        }
        /// <summary>
        /// remove file from Tree specified by parameter
        /// </summary>
        /// <param name="file">info of file will be used to remove matching file in Tree</param>
        /// <returns>IFile object representing this file</returns>
        protected virtual IFile TreeRemoveFile(IFile file)
        {
            if ((null == Tree) || (null == file))
                return null;
            lock (Tree) { return Tree.DeleteFile(file); }
        }
        /// <summary>
        /// remove directory from Tree
        /// </summary>
        /// <param name="path">path of directory will be removed</param>
        protected virtual void TreeRemovePath(string path)
        {
            if ((null == Tree) || string.IsNullOrEmpty(path))
                return;
            lock (Tree) { Tree.DeleteDirectory(path); }
        }
        /// <summary>
        /// Rename a directory specified by path to newName
        /// </summary>
        /// <param name="oldPath">path of oldPath</param>
        /// <param name="newName">new name of directory</param>
        /// <returns>true if directory is found and renamed, or false if not</returns>
        protected virtual bool TreeRenamePath(string oldPath, string newName)
        {
            if ((null == Tree) || string.IsNullOrEmpty(oldPath) || string.IsNullOrEmpty(newName))
                return false;
            lock (Tree)
            {
                // Renames whatever node the path names, file or directory.
                FileSystemNode node = Tree.FindNode(oldPath);
                if (node == null)
                    return false;
                return node.Rename(newName);
            }
        }
        /// <summary>
        /// Get node type for specified path
        /// </summary>
        /// <param name="path">path to be checked</param>
        /// <returns>return NodeType.FILE if path represents a file in Tree, or NodeType.Directory if path represents
        /// a directory in Tree, or NodeType.Notfound if path represents neither file nor directory in Tree</returns>
        protected virtual NodeType TreeGetNodeType(string path)
        {
            if (null == Tree)
                return NodeType.NotFound;
            lock (Tree) { return Tree.GetNodeType(path); }
        }
        /// <summary>
        /// clear this Tree, this function only called in Dispose method
        /// </summary>
        protected virtual void TreeClear()
        {
            if (null == Tree)
                return;
            lock (Tree) { Tree.Clear(); }
        }
        #endregion
        /// <summary>
        /// Set by the sync manager once the paired device has generated its patch queue.
        /// </summary>
        public bool HasImplementPatch { get; set; }
    }
}
