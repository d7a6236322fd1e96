/*
 * Concrete file event arguments, each of which turns itself into the matching sync task for a
 * device through GetTask. Create, Delete and Modify events that hold an IFile also copy it into
 * the base File property. That property is what FileSystemEventQueue reads when it merges events
 * on the same file. Path-based deletes, moves and renames leave it null, so they are never merged.
 * GetTask throws ArgumentNullException when the data a task needs is missing.
 */
using QualaTor.Device;
using QualaTor.SyncTask;

namespace QualaTor.File
{
    using System;

    /// <summary>
    /// 这个类提供了类似文件创建、删除、修改等关于文件发生变化的具体信息；存储于<see cref="T:QualaTor.File.FileSystemEventQueue" />；
    /// </summary>
    public class FileCreateEventArg : FileSystemEventArg
    {
        public IFile File { get; set; }

        public FileCreateEventArg(IFile file) : base(FileSystemEventType.Create, FileSystemItemType.File)
        {
            this.File = file;
            // The File property here hides the base one. This assignment fills the base property
            // that the event queue sees, and it is kept because the base constructor has already
            // set ItemType to File.
            base.File = this.File;
        }

        public override ISyncTask GetTask(IStorageDevice device)
        {
            if (this.File != null)
            {
                return new FileCreateSyncTask(device, this.File);
            }
            else
            {
                throw new ArgumentNullException("");
            }
        }
    }

    public class FileDeleteEventArg : FileSystemEventArg
    {
        public string Path { get; set; }


        public IFile File { get; set; }

        public FileDeleteEventArg(string path) : base(FileSystemEventType.Delete, FileSystemItemType.File)
        {
            this.Path = path;
            // Built from a path only, so the event carries no IFile and the queue cannot merge it
            // with earlier events.
            this.File = null;
        }

        public FileDeleteEventArg(IFile file) : base(FileSystemEventType.Delete, FileSystemItemType.File)
        {
            this.Path = string.Empty;
            this.File = file;
            base.File = this.File;
        }

        public override ISyncTask GetTask(IStorageDevice device)
        {
            // An IFile takes precedence over the path. A path-only event with an empty path has
            // nothing to delete and throws.
            if (this.File != null)
            {
                return new FileDeleteSyncTask(device, this.File);
            }
            else if (!string.IsNullOrEmpty(this.Path))
            {
                return new FileDeleteSyncTask(device, this.Path);
            }
            throw new ArgumentNullException("");
        }
    }

    public class FileModifyEventArg : FileSystemEventArg
    {
        public IFile File { get; set; }

        public FileModifyEventArg(IFile file) : base(FileSystemEventType.Modify, FileSystemItemType.File)
        {
            this.File = file;
            base.File = this.File;
        }

        public override ISyncTask GetTask(IStorageDevice device)
        {
            if (this.File != null)
            {
                return new FileModifiedSyncTask(device, this.File);
            }
            else
            {
                throw new ArgumentNullException("");
            }
        }
    }

    public class FileMoveEventArg : FileSystemEventArg
    {
        public string OriginalPath { get; set; }

        public string NewPath { get; set; }

        public FileMoveEventArg(string originalPath, string newPath) : base(FileSystemEventType.Move, FileSystemItemType.File)
        {
            this.OriginalPath = originalPath;
            this.NewPath = newPath;
        }

        public override ISyncTask GetTask(IStorageDevice device)
        {
            // Both paths must be non-empty; if either is missing, GetTask throws.
            if (!string.IsNullOrEmpty(this.OriginalPath) && !string.IsNullOrEmpty(this.NewPath))
            {
                return new FileMoveSyncTask(device, this.OriginalPath, this.NewPath);
            }
            else
            {
                throw new ArgumentNullException("");
            }
        }
    }

    public class FileRenameEventArg : FileSystemEventArg
    {
        public string OriginalPath { get; set; }


        public string Name { get; set; }


        public FileRenameEventArg(string originalPath, string name) : base(FileSystemEventType.Rename, FileSystemItemType.File)
        {
            this.OriginalPath = originalPath;
            this.Name = name;
        }

        public override ISyncTask GetTask(IStorageDevice device)
        {
            if (!string.IsNullOrEmpty(this.OriginalPath) && !string.IsNullOrEmpty(this.Name))
            {
                // The whole argument is passed, so the task reads OriginalPath and Name from it.
                return new FileRenameSyncTask(device, this);
            }
            else
            {
                throw new ArgumentNullException("");
            }
        }
    }
}
