namespace QualaTor.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using QualaTor.File;
    using QualaTor.SyncTask;

    /// <summary>
    /// A folder of the local file system (a folder on disk, a mounted USB disk) as a storage device.
    /// Every path that its methods take is relative to the device root. A FileSystemWatcher keeps the
    /// tree in step with the disk and records the changes in EventQueue; a change that the device
    /// made itself is already in the tree and records nothing. The device's own changes, the watcher
    /// and the taking out of events share the lock of EventQueue.
    /// </summary>
    public class LocalStorageDevice : StorageDeviceBase
    {
        /// <summary>
        /// The file in the device root that SavePatch writes; the scan and the watcher skip it.
        /// </summary>
        static readonly string sPatchFileName = ".qualator.patch";

        FileTree m_tree;
        /// <summary>
        /// Also the lock under which events are recorded and taken out.
        /// </summary>
        FileSystemEventQueue m_eventQueue;
        /// <summary>
        /// Set while connected.
        /// </summary>
        FileSystemWatcher m_watcher;

        public LocalStorageDevice(string id, string name, string path, string desc, string[] ext, bool bIgnore,
            bool bTopDirOnly, bool bCanWrite, bool bSyncDelete)
            : base(id, name, path, desc, ext, bIgnore, bTopDirOnly, bCanWrite, bSyncDelete)
        {
            m_tree = TreeCreate(path);
            m_tree.PathSeparator = PathSeparator;
            m_eventQueue = new FileSystemEventQueue();
        }

        protected override FileTree Tree { get { return m_tree; } }

        public override FileSystemEventQueue EventQueue { get { return m_eventQueue; } }

        public override FileSystemEvent FileEventHandler { get; set; }

        public override char PathSeparator { get { return System.IO.Path.DirectorySeparatorChar; } }

        public override bool CanRead { get { return Directory.Exists(Path); } }

        protected override bool SubCanWrite { get { return Directory.Exists(Path); } }

        public override long Capability { get { return Directory.Exists(Path) ? new DriveInfo(Path).TotalSize : 0; } }

        public override long AvailableSpace { get { return Directory.Exists(Path) ? new DriveInfo(Path).AvailableFreeSpace : 0; } }

        public override bool IsConnected { get { return null != m_watcher; } }

        /// <summary>
        /// Events wait in EventQueue.
        /// </summary>
        public override bool IsActivated { get { return m_eventQueue.Events.Any(); } }

        public override bool CanRiseEnvent { get { return IsConnected; } }

        /// <summary>
        /// Fills the tree from the root folder and starts watching it; false when the root is missing.
        /// </summary>
        public override bool Connect()
        {
            if (!Directory.Exists(Path))
                return false;
            ScanIn(string.Empty, false);
            m_watcher = new FileSystemWatcher(Path);
            m_watcher.IncludeSubdirectories = !TopDirectoryOnly;
            m_watcher.Created += OnWatcherEvent;
            m_watcher.Changed += OnWatcherEvent;
            m_watcher.Deleted += OnWatcherEvent;
            m_watcher.Renamed += OnWatcherEvent;
            m_watcher.EnableRaisingEvents = true;
            return true;
        }

        public override void Disconnect()
        {
            if (null != m_watcher)
                m_watcher.Dispose();
            m_watcher = null;
            TreeClear();
        }

        /// <summary>
        /// Retries the failed tasks, then hands each waiting event to FileEventHandler; an event whose
        /// task cannot be built is dropped.
        /// </summary>
        public override void Pulse()
        {
            RetryFailedTasks();
            foreach (FileSystemEventArg e in TakeEvents())
            {
                try
                {
                    FileEventHandler(this, e);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Event dropped: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Records the events that SavePatch saved, then a create for each file that the paired device
        /// lacks or holds older.
        /// </summary>
        public override void GeneratePatchQueue()
        {
            lock (m_eventQueue)
            {
                string patch = FullPath(sPatchFileName);
                if (System.IO.File.Exists(patch))
                {
                    foreach (string[] f in System.IO.File.ReadAllLines(patch).Select(line => line.Split('\t')))
                    {
                        switch (f[0])
                        {
                            case nameof(FileCreateEventArg): m_eventQueue.RecordEventFileCreate(TreeFindFile(f[1])); break;
                            case nameof(FileModifyEventArg): m_eventQueue.RecordEventFileModify(TreeFindFile(f[1])); break;
                            case nameof(FileDeleteEventArg): m_eventQueue.RecordEventFileDelete(f[1]); break;
                            case nameof(DirDeleteEventArg): m_eventQueue.RecordEventDirDelete(f[1]); break;
                            case nameof(FileMoveEventArg): m_eventQueue.RecordEvent(new FileMoveEventArg(f[1], f[2])); break;
                            case nameof(DirMoveEventArg): m_eventQueue.RecordEventDirModify(f[1], f[2]); break;
                            case nameof(FileRenameEventArg): m_eventQueue.RecordEvent(new FileRenameEventArg(f[1], f[2])); break;
                            case nameof(DirRenameEventArg): m_eventQueue.RecordEvent(new DirRenameEventArg(f[1], f[2])); break;
                        }
                    }
                    System.IO.File.Delete(patch);
                }

                List<IFile> files;
                lock (Tree) { files = Tree.GetAllFiles(); }
                foreach (IFile file in files)
                {
                    IFile dest = DestDevice.GetFile(SyncTaskUtility.PathTranslate(this, DestDevice, file.RelativePathWithName));
                    if (null == dest || dest.LastModify < file.LastModify)
                        m_eventQueue.RecordEventFileCreate(file);
                }
            }
        }

        /// <summary>
        /// Moves the waiting events to the patch file, a line each: the event's type and its paths.
        /// </summary>
        public override void SavePatch()
        {
            string[] lines = TakeEvents().Select(e => e.GetType().Name + "\t" + string.Join("\t", e switch
            {
                FileMoveEventArg m => new[] { m.OriginalPath, m.NewPath },
                DirMoveEventArg m => new[] { m.OriginalPath, m.NewPath },
                FileRenameEventArg r => new[] { r.OriginalPath, r.Name },
                DirRenameEventArg r => new[] { r.OriginalPath, r.Name },
                DirDeleteEventArg d => new[] { d.Path },
                FileDeleteEventArg d when null == d.File => new[] { d.Path },
                _ => new[] { e.File.RelativePathWithName },
            })).ToArray();
            if (lines.Length > 0)
                System.IO.File.AppendAllLines(FullPath(sPatchFileName), lines);
        }

        public override bool HasFile(string path)
        {
            return TreeHasFile(path);
        }

        public override IFile GetFile(string path)
        {
            return TreeFindFile(path);
        }

        public override IFile CreateFile(string path)
        {
            lock (m_eventQueue)
            {
                IFile file = TreeCreateFile(path);
                return (null == file) ? null : file.Create();
            }
        }

        public override void DeleteFile(string path)
        {
            lock (m_eventQueue)
            {
                IFile file = TreeRemoveFile(path);
                if (null != file)
                    file.Delete();
            }
        }

        public override void DeleteFile(IFile file)
        {
            DeleteFile(file.RelativePathWithName);
        }

        public override IFile MoveFile(string orgPath, string destPath)
        {
            return Relocate(orgPath, destPath) ? GetFile(destPath) : null;
        }

        public override void MoveDirectory(string orgPath, string destPath)
        {
            Relocate(orgPath, destPath);
        }

        /// <summary>
        /// Deletes an empty folder only.
        /// </summary>
        public override void DeleteDirectory(string path)
        {
            string full = FullPath(path);
            lock (m_eventQueue)
            {
                if (!Directory.Exists(full) || Directory.EnumerateFileSystemEntries(full).Any())
                    return;
                TreeRemovePath(path);
                Directory.Delete(full);
            }
        }

        public override bool Rename(string originalPath, string name)
        {
            return Relocate(originalPath, (GetDirectoryName(originalPath) + PathSeparator + name).Trim(PathSeparator));
        }

        protected override string GetFileName(string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        protected override string GetDirectoryName(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }

        protected override IFile CreateFileObject(string filename, string filePath)
        {
            return new LocalFile(this, filePath, filename);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Disconnect();
            base.Dispose(disposing);
        }

        string FullPath(string path)
        {
            return System.IO.Path.Combine(Path, path);
        }

        FileSystemEventArg[] TakeEvents()
        {
            lock (m_eventQueue)
            {
                FileSystemEventArg[] events = m_eventQueue.Events.ToArray();
                m_eventQueue.Clear(events.Length);
                return events;
            }
        }

        /// <summary>
        /// Adds a file, or a folder with its files, that is on the disk to the tree; with bRecord,
        /// records a create for each file added.
        /// </summary>
        void ScanIn(string path, bool bRecord)
        {
            string full = FullPath(path);
            if (System.IO.File.Exists(full))
            {
                if (sPatchFileName != path && !TreeHasFile(path) && (null == Extensions || 0 == Extensions.Length
                    || IgnoreExtension || Extensions.Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)))
                {
                    IFile file = TreeCreateFile(path);
                    if (bRecord)
                        m_eventQueue.RecordEventFileCreate(file);
                }
            }
            else if (Directory.Exists(full) && !(bRecord && TopDirectoryOnly) && !TreeHasDirectory(path))
            {
                TreeCreateDirectory(path);
                foreach (string entry in Directory.EnumerateFileSystemEntries(full, "*",
                    TopDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories))
                {
                    if (!Directory.Exists(entry))
                        ScanIn(GetRelatedPath(entry), bRecord);
                    else if (!TopDirectoryOnly)
                        TreeCreateDirectory(GetRelatedPath(entry));
                }
            }
        }

        /// <summary>
        /// Moves or renames a node of the tree, and sets the path and name of every file that it holds;
        /// null when the node is missing or the new place is taken.
        /// </summary>
        FileSystemNode MoveInTree(string orgPath, string destPath)
        {
            lock (Tree)
            {
                FileSystemNode node = Tree.FindNode(orgPath);
                DirectoryNode parent = Tree.CreateDirectory(GetDirectoryName(destPath));
                string name = GetFileName(destPath);
                if (null == node || node.IsRoot || null == parent || null != parent.GetSubNode(name))
                    return null;
                if (parent != node.Parent)
                    Tree.MoveNode(node, parent);
                node.Rename(name);

                List<FileNode> files = new List<FileNode>();
                if (node.IsFile)
                    files.Add((FileNode)node);
                else
                    ((DirectoryNode)node).GetAllFileNodes(files);
                foreach (FileNode file in files)
                {
                    file.FileObject.Path = file.Parent.GetNodePath(PathSeparator);
                    ((LocalFile)file.FileObject).SetName(file.Name);
                }
                return node;
            }
        }

        /// <summary>
        /// Moves a file or a folder in the tree, then on the disk.
        /// </summary>
        bool Relocate(string orgPath, string destPath)
        {
            lock (m_eventQueue)
            {
                FileSystemNode node = MoveInTree(orgPath, destPath);
                if (null == node)
                    return false;
                string dest = FullPath(destPath);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(dest));
                if (node.IsFile)
                    System.IO.File.Move(FullPath(orgPath), dest);
                else
                    Directory.Move(FullPath(orgPath), dest);
                return true;
            }
        }

        /// <summary>
        /// Keeps the tree in step with the watcher's events and records them. The device's own changes
        /// take the same lock, and an event that the disk no longer bears out records nothing.
        /// </summary>
        void OnWatcherEvent(object sender, FileSystemEventArgs e)
        {
            try
            {
                lock (m_eventQueue)
                {
                    string path = GetRelatedPath(e.FullPath);
                    switch (e.ChangeType)
                    {
                        case WatcherChangeTypes.Created:
                            ScanIn(path, true);
                            break;
                        case WatcherChangeTypes.Changed:
                            m_eventQueue.RecordEventFileModify(TreeFindFile(path));
                            break;
                        case WatcherChangeTypes.Deleted:
                            if (System.IO.File.Exists(e.FullPath) || Directory.Exists(e.FullPath))
                                break;
                            if (!TreeHasDirectory(path))
                            {
                                m_eventQueue.RecordEventFileDelete(TreeRemoveFile(path));
                                break;
                            }
                            TreeRemovePath(path);
                            m_eventQueue.RecordEventDirDelete(path);
                            break;
                        case WatcherChangeTypes.Renamed:
                            OnRenamed(GetRelatedPath(((RenamedEventArgs)e).OldFullPath), path);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Watcher event lost: " + ex.Message);
            }
        }

        /// <summary>
        /// A rename within one folder, or a move into another; from a name that the tree does not hold,
        /// it is a create, and onto a file that the tree holds, it changes that file.
        /// </summary>
        void OnRenamed(string orgPath, string path)
        {
            NodeType type = TreeGetNodeType(orgPath);
            if (NodeType.NotFound == type)
            {
                ScanIn(path, true);
            }
            else if (null == MoveInTree(orgPath, path))
            {
                if (NodeType.File == type && TreeHasFile(path))
                {
                    m_eventQueue.RecordEventFileDelete(TreeRemoveFile(orgPath));
                    m_eventQueue.RecordEventFileModify(TreeFindFile(path));
                }
            }
            else if (GetDirectoryName(orgPath) == GetDirectoryName(path))
            {
                m_eventQueue.RecordEvent(NodeType.File == type ? new FileRenameEventArg(orgPath, GetFileName(path))
                    : new DirRenameEventArg(orgPath, GetFileName(path)));
            }
            else if (NodeType.File == type)
            {
                m_eventQueue.RecordEvent(new FileMoveEventArg(orgPath, path));
            }
            else
            {
                m_eventQueue.RecordEventDirModify(orgPath, path);
            }
        }
    }
}
