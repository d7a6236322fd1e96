/*
 * Drives each sync task through SyncTaskUtility.ExecuteSyncTask between two paired devices and
 * checks both the destination folder and the task's final State. Run executes a task synchronously
 * on its ParamObject and returns that state, and Pair builds two connected partners after the
 * caller's files are in place. Later cases show how each thrown exception type becomes an ending,
 * how CreateFileOnDevice copies empty files and short reads chunk by chunk, and how the rate line
 * totals transfers. Results that other tests could also produce are told apart by Recorder
 * handlers and unique names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

using QualaTor.Device;
using QualaTor.FailTask;
using QualaTor.File;
using QualaTor.Info;
using QualaTor.SybleException;
using QualaTor.SyncTask;
using static QualaTor.Tests.TestUtil;

namespace QualaTor.Tests
{
    /// <summary>
    /// Sync tasks and their failures, run through SyncTaskUtility.ExecuteSyncTask between two paired
    /// devices, then the copy, the endings and the transfer counts.
    /// </summary>
    [Collection("Sync")]
    public class SyncTaskTests
    {
        /// <summary>
        /// A file whose stream returns at most three bytes a read.
        /// </summary>
        class TrickleFile : LocalFile
        {
            class TrickleStream : MemoryStream
            {
                public TrickleStream(byte[] data) : base(data) { }
                /// <summary>
                /// Every read returns at most three bytes, so a copy must loop on short reads until
                /// the stream ends.
                /// </summary>
                public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 3)); }
            }

            public TrickleFile(IStorageDevice dev, string name) : base(dev, "", name) { }

            /// <summary>
            /// Each open reads the whole file into memory and trickles it out three bytes at a
            /// time.
            /// </summary>
            protected override Stream SubOpenForRead() { return new TrickleStream(System.IO.File.ReadAllBytes(FullName)); }
        }

        static SyncTaskState Run(ISyncTask task)
        {
            SyncTaskUtility.ExecuteSyncTask(new ParamObject(task, new byte[64]));
            return task.State;
        }

        /// <summary>
        /// Two paired, connected devices on new folders, after the files that prepare writes.
        /// </summary>
        static (LocalStorageDevice, LocalStorageDevice) Pair(Action<string, string> prepare)
        {
            // The caller owns both devices and must dispose them. prepare runs before Connect, so
            // the trees include its files.
            LocalStorageDevice a = NewDevice("a", NewFolder());
            LocalStorageDevice b = NewDevice("b", NewFolder());
            prepare(a.Path, b.Path);
            a.MakeFriends(b);
            Assert.True(a.Connect() && b.Connect());
            return (a, b);
        }

        [Fact]
        public void EachTaskTypeActsOnTheDestination()
        {
            (LocalStorageDevice a, LocalStorageDevice b) = Pair((rootA, rootB) =>
            {
                Write(rootA, "f.txt", "hello");
                Write(rootA, P("d", "g.txt"), "g");
                Write(rootB, P("d", "g.txt"), "g");
                Directory.CreateDirectory(P(rootB, "empty"));
            });
            using (a)
            using (b)
            {
                Assert.Equal(SyncTaskState.Done, Run(new FileCreateSyncTask(a, a.GetFile("f.txt"))));
                Assert.Equal("hello", System.IO.File.ReadAllText(P(b.Path, "f.txt")));
                // The copy also carries the source's modification time over.
                Assert.Equal(a.GetFile("f.txt").LastModify, b.GetFile("f.txt").LastModify);
                // With identical content and time, a second create changes nothing.
                Assert.Equal(SyncTaskState.NotChanged, Run(new FileCreateSyncTask(a, a.GetFile("f.txt"))));

                System.IO.File.WriteAllText(P(a.Path, "f.txt"), "changed");
                // Moving the source's time a minute ahead makes it newer than the copy, so the
                // modify task copies it again.
                a.GetFile("f.txt").LastModify = DateTime.Now.AddMinutes(1);
                Assert.Equal(SyncTaskState.Done, Run(new FileModifiedSyncTask(a, a.GetFile("f.txt"))));
                Assert.Equal("changed", System.IO.File.ReadAllText(P(b.Path, "f.txt")));

                // Each step first changes a through the device, and the task then repeats that
                // change on b.
                a.MoveFile("f.txt", P("d", "f.txt"));
                Assert.Equal(SyncTaskState.Done, Run(new FileMoveSyncTask(a, "f.txt", P("d", "f.txt"))));
                Assert.Equal("changed", System.IO.File.ReadAllText(P(b.Path, "d", "f.txt")));
                Assert.False(System.IO.File.Exists(P(b.Path, "f.txt")));

                a.Rename(P("d", "f.txt"), "h.txt");
                Assert.Equal(SyncTaskState.Done, Run(new FileRenameSyncTask(a, new FileRenameEventArg(P("d", "f.txt"), "h.txt"))));
                a.Rename("d", "e");
                ISyncTask dirRename = new DirRenameSyncTask(a, new DirRenameEventArg("d", "e"));
                // A folder rename task's Path is the old name.
                Assert.Equal("d", dirRename.Path);
                Assert.Equal(SyncTaskState.Done, Run(dirRename));
                a.MoveDirectory("e", P("sub", "e"));
                Assert.Equal(SyncTaskState.Done, Run(new DirectoryMoveSyncTask(a, "e", P("sub", "e"))));
                // g.txt, which b already had in d, travels with the folder through both the rename
                // and the move.
                Assert.Equal(new[] { "g.txt", "h.txt" }, Directory.GetFiles(P(b.Path, "sub", "e")).Select(Path.GetFileName).OrderBy(s => s));
                Assert.False(Directory.Exists(P(b.Path, "d")) || Directory.Exists(P(b.Path, "e")));

                a.DeleteFile(P("sub", "e", "h.txt"));
                Assert.Equal(SyncTaskState.Done, Run(new FileDeleteSyncTask(a, P("sub", "e", "h.txt"))));
                Assert.False(System.IO.File.Exists(P(b.Path, "sub", "e", "h.txt")));
                // Deleting a file that is already gone reports NotChanged.
                Assert.Equal(SyncTaskState.NotChanged, Run(new FileDeleteSyncTask(a, P("sub", "e", "h.txt"))));

                Assert.Equal(SyncTaskState.Done, Run(new DirectoryDeleteSyncTask(a, "empty")));
                Assert.False(Directory.Exists(P(b.Path, "empty")));
            }
        }

        [Fact]
        public void AFailedTaskIsFedBackToItsSourceDevice()
        {
            // The random name tells this test's failure apart from those other tests report to the
            // same handler.
            string name = Guid.NewGuid().ToString("N") + ".txt";
            Recorder failed = new Recorder(o => ((FailedTaskInformation)o).FailedPath);
            SyncHandleHelper.RegisterHandle(typeof(FailedTaskInformation), failed);
            (LocalStorageDevice a, LocalStorageDevice b) = Pair((rootA, rootB) =>
            {
                Write(rootA, name, "x");
                // A folder on b with the file's name blocks the copy.
                Directory.CreateDirectory(P(rootB, name));
            });
            using (a)
            using (b)
            {
                ISyncTask task = new FileCreateSyncTask(a, a.GetFile(name));

                Assert.Equal(SyncTaskState.Error, Run(task));
                Assert.IsType<FailTaskException>(task.SyncException);
                // The failed path reaches the FailedTaskInformation handler.
                Assert.Contains(failed.Seen, paths => ((string[])paths).Contains(name));
            }
        }

        [Fact]
        public void EndingsKeepTheFailureThatTheTaskThrew()
        {
            string id = Guid.NewGuid().ToString("N");
            Recorder failed = new Recorder(o => ((FailedTaskInformation)o).FailedPath);
            SyncHandleHelper.RegisterHandle(typeof(FailedTaskInformation), failed);
            using LocalStorageDevice a = NewDevice("a", NewFolder());
            Exception thrown = null;
            ISyncTask Make(string path, Func<ISyncTask, Exception> make)
            {
                // Each task throws the exception make builds and keeps it in thrown, so the test
                // can check whether the task stored that exception itself.
                return new ActionTask(a, id + path, t => { throw thrown = make(t); });
            }

            ISyncTask plain = Make("plain", t => new InvalidOperationException());
            Assert.Equal(SyncTaskState.Error, Run(plain));
            Assert.NotEqual(DateTime.MinValue, plain.Finish);
            // An ordinary exception is wrapped in a FailTaskException, and the finish time is
            // still set.
            Assert.IsType<FailTaskException>(plain.SyncException);

            ISyncTask thrownAway = Make("throw", t => new ThrowTaskException(t, "away"));
            Assert.Equal(SyncTaskState.Error, Run(thrownAway));
            // A ThrowTaskException is kept as it was thrown.
            Assert.Same(thrown, thrownAway.SyncException);

            ISyncTask delayed = Make("delay", t => new DelayTaskException(300, t, "later"));
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal(SyncTaskState.Error, Run(delayed));
            // The run lasts at least the 300 ms delay. The 290 ms bound leaves room for timer
            // granularity.
            Assert.True(watch.ElapsedMilliseconds >= 290);
            Assert.Same(thrown, delayed.SyncException);

            ISyncTask full = Make("full", t => new DriveOutOfSpaceException());
            // A full drive declines the task instead of failing it.
            Assert.Equal(SyncTaskState.Declined, Run(full));
            Assert.Same(thrown, full.SyncException);
            // TaskNotRunException ends as NotChanged.
            Assert.Equal(SyncTaskState.NotChanged, Run(Make("none", t => new TaskNotRunException())));

            // Of the five tasks, only the plain and delayed failures report their paths. The
            // thrown-away, declined and not-run tasks report none.
            Assert.Equal(new[] { id + "delay", id + "plain" }, failed.Seen.SelectMany(p => (string[])p)
                .Where(p => null != p && p.StartsWith(id)).Distinct().OrderBy(p => p));
        }

        [Fact]
        public void CopyTakesEmptyFilesAndShortReadsReportsEachChunkAndDeclinesOnAFullDisk()
        {
            Recorder chunks = new Recorder(o => (TransferInformation)o);
            SyncHandleHelper.RegisterHandle(typeof(TransferInformation), chunks);
            Recorder firstSight = new Recorder(o => Tuple.Create(o, ((ISyncTask)o).Path + " " + ((ISyncTask)o).Size));
            // The handler registered for FileCreateSyncTask receives the task itself, so its Path
            // and Size can be checked when first seen.
            SyncHandleHelper.RegisterHandle(typeof(FileCreateSyncTask), firstSight);
            (LocalStorageDevice a, LocalStorageDevice b) = Pair((rootA, rootB) =>
            {
                Write(rootA, "empty.txt", "");
                Write(rootA, "ten.txt", "0123456789");
            });
            using (a)
            using (b)
            {
                ISyncTask empty = new FileCreateSyncTask(a, a.GetFile("empty.txt"));
                Assert.Equal(SyncTaskState.Done, Run(empty));
                Assert.Equal(0, new FileInfo(P(b.Path, "empty.txt")).Length);
                // The empty file is announced with size 0 and copied as a zero-length file.
                Assert.Equal("empty.txt 0", firstSight.Seen.Cast<Tuple<object, string>>().First(t => t.Item1 == empty).Item2);

                IFile trickle = new TrickleFile(a, "ten.txt");
                // The buffer holds eight bytes, but the trickle stream returns three per read.
                SyncTaskUtility.CreateFileOnDevice(null, trickle, b, new byte[8], 0, 8);

                Assert.Equal("0123456789", System.IO.File.ReadAllText(P(b.Path, "ten.txt")));
                // Each chunk reports its own size rather than a running total: ten bytes arrive as
                // 3 + 3 + 3 + 1.
                Assert.Equal(new long[] { 3, 3, 3, 1 }, chunks.Seen.Cast<TransferInformation>()
                    .Where(t => t._fileId == trickle.FullName && 10 == t._totalSize).Select(t => t._transfered));
            }

            using LocalStorageDevice full = NewDevice("full", "/dev");
            using LocalStorageDevice c = NewDevice("c", NewFolder());
            Write(c.Path, "full", "x");
            c.MakeFriends(full);
            Assert.True(c.Connect());
            // The create into the "/dev" device is declined.
            Assert.Equal(SyncTaskState.Declined, Run(new FileCreateSyncTask(c, c.GetFile("full"))));
            // After the decline, no destination file is left open.
            Assert.False(full.GetFile("full").IsOpen);
        }

        [Fact]
        public void RateLineCountsEveryFileWhateverItsChunks()
        {
            Recorder lines = new Recorder(o => ((SyncInformation)o).Text);
            SyncHandleHelper.RegisterHandle(typeof(SyncInformation), lines);
            string id = Guid.NewGuid().ToString("N");
            int start = lines.Seen.Length;
            // 2^31 bytes is one past int.MaxValue, so these totals only work if they are counted
            // as long.
            long size = 1L << 31;

            // "one" arrives in a single chunk and "two" in two halves, so both files reach 2^31
            // bytes.
            new TransferInformation(id + "one", size, size, false).Handle(null);
            new TransferInformation(id + "two", size, size / 2, false).Handle(null);
            new TransferInformation(id + "two", size, size / 2, false).Handle(null);

            WaitFor(() => lines.Seen.Skip(start).Cast<string>().Any(text =>
            {
                // A line whose totalTransfer equals its totalSize shows that both files were
                // counted in full, 2^31 + 2^31 = 2^32, however many chunks each took.
                Match m = Regex.Match(text, "^totalTransfer:(.+)byte,transfered:.+byte,totalSize:(.+)byte,rate:.+byte/s$");
                return m.Success && m.Groups[1].Value == m.Groups[2].Value;
            }));
        }
    }
}
