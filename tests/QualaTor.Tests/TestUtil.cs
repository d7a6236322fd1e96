using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

using QualaTor.Device;
using QualaTor.File;
using QualaTor.Info;
using QualaTor.SyncTask;

namespace QualaTor.Tests
{
    /// <summary>
    /// Temp folders, devices on them, their listings, and polling with a deadline.
    /// </summary>
    static class TestUtil
    {
        /// <summary>
        /// Item type, event type and paths.
        /// </summary>
        public static string Describe(FileSystemEventArg e)
        {
            return e.ItemType + " " + e.EventType + " " + e switch
            {
                FileMoveEventArg m => m.OriginalPath + " " + m.NewPath,
                DirMoveEventArg m => m.OriginalPath + " " + m.NewPath,
                FileRenameEventArg r => r.OriginalPath + " " + r.Name,
                DirRenameEventArg r => r.OriginalPath + " " + r.Name,
                DirDeleteEventArg d => d.Path,
                FileDeleteEventArg d when null == d.File => d.Path,
                _ => e.File.RelativePathWithName,
            };
        }

        /// <summary>
        /// Every file and folder below root, with the files' text, in one line each.
        /// </summary>
        public static string Snapshot(string root)
        {
            return string.Join(",", Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories)
                .Where(p => ".qualator.patch" != Path.GetFileName(p)).OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => Path.GetRelativePath(root, p) + (System.IO.File.Exists(p) ? "=" + System.IO.File.ReadAllText(p) : "/")));
        }

        /// <summary>
        /// A path from its parts, with this platform's separator.
        /// </summary>
        public static string P(params string[] parts)
        {
            return Path.Combine(parts);
        }

        /// <summary>
        /// Holds the folders of this test run; removed when the run ends.
        /// </summary>
        static readonly string sRunFolder = Path.Combine(Path.GetTempPath(), "qualator-" + Guid.NewGuid().ToString("N"));

        static TestUtil()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(sRunFolder, true);
        }

        /// <summary>
        /// A new empty folder under the temp folder.
        /// </summary>
        public static string NewFolder()
        {
            string path = Path.Combine(sRunFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static LocalStorageDevice NewDevice(string id, string root, bool bCanWrite = true, bool bSyncDelete = true)
        {
            return new LocalStorageDevice(id, id, root, id, null, false, false, bCanWrite, bSyncDelete);
        }

        /// <summary>
        /// Writes a file below root, making its folders.
        /// </summary>
        public static string Write(string root, string path, string text)
        {
            string full = Path.Combine(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            System.IO.File.WriteAllText(full, text);
            return full;
        }

        /// <summary>
        /// A file that is being written does not hold yet.
        /// </summary>
        static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls until the condition holds; fails after thirty seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (!Holds(condition))
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Keeps how each object handed to it looks at that moment.
    /// </summary>
    class Recorder : ISyncInfoHandle
    {
        Func<object, object> m_look;
        List<object> m_seen = new List<object>();

        public Recorder(Func<object, object> look = null)
        {
            m_look = look ?? (o => o);
        }

        public void Handle(object data)
        {
            lock (m_seen)
            {
                m_seen.Add(m_look(data));
            }
        }

        public object[] Seen
        {
            get { lock (m_seen) { return m_seen.ToArray(); } }
        }
    }

    /// <summary>
    /// A task that does what it is given.
    /// </summary>
    class ActionTask : DirectorySyncTaskBase
    {
        Action<ISyncTask> m_action;

        public ActionTask(IStorageDevice dev, string path, Action<ISyncTask> action) : base(dev, path)
        {
            m_action = action;
        }

        public override FileSystemEventType TaskType { get { return FileSystemEventType.Unkown; } }

        public override void Execute(byte[] cache, int offset, int length)
        {
            m_action(this);
        }
    }
}
