/*
 * Exercises LocalStorageDevice on real temporary folders built with the TestUtil helpers. The
 * cases cover pairing and path checks, the watcher filling EventQueue and Pulse handing those
 * events to FileEventHandler, and extension, depth and permission settings. They also cover the
 * queue GeneratePatchQueue builds against the partner, the patch file SavePatch writes and a later
 * device on the same root reads back, and changes made through the device itself, which reach disk
 * and the file tree but are never recorded. Most cases pair two devices with MakeFriends and call
 * Connect before anything that needs the tree or the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

using QualaTor.Device;
using QualaTor.File;
using QualaTor.SyncTask;
using static QualaTor.Tests.TestUtil;

namespace QualaTor.Tests
{
    /// <summary>
    /// Pairing and paths, change recording, and filters and permissions on LocalStorageDevice, then
    /// its rules.
    /// </summary>
    public class LocalStorageDeviceTests
    {
        [Fact]
        public void PairingAndPaths()
        {
            string root = NewFolder();
            using LocalStorageDevice a = NewDevice("a", root);
            using LocalStorageDevice b = NewDevice("b", NewFolder());
            using LocalStorageDevice c = NewDevice("c", NewFolder());

            // Pairing the same two devices twice is accepted, and each ends up as the other's
            // DestDevice.
            a.MakeFriends(b);
            a.MakeFriends(b);
            Assert.Same(b, a.DestDevice);
            Assert.Same(a, b.DestDevice);
            // Once a device has a partner, a third device is refused with ArgumentException,
            // whichever side makes the call.
            Assert.Throws<ArgumentException>(() => c.MakeFriends(a));
            Assert.Throws<ArgumentException>(() => a.MakeFriends(c));

            Assert.True(a.PathOnDevice(P(root, "d", "x.txt")));
            // The root itself counts as off the device, so only paths strictly below it are
            // accepted.
            Assert.False(a.PathOnDevice(root));
            // root + "c" shares the root's text as a prefix but names a sibling folder, so the
            // check must go by whole path segments and not by string prefix.
            Assert.False(a.PathOnDevice(root + "c" + Path.DirectorySeparatorChar + "x.txt"));
            Assert.Equal(P("d", "x.txt"), a.GetRelatedPath(P(root, "d", "x.txt")));
            // GetRelatedPath returns null in exactly the cases where PathOnDevice is false above.
            Assert.Null(a.GetRelatedPath(root));
            Assert.Null(a.GetRelatedPath(root + "c" + Path.DirectorySeparatorChar + "x.txt"));
            // Both roots are separate folders, yet the relative path passes through unchanged
            // because PathTranslate maps one relative path onto the partner.
            Assert.Equal(P("d", "x.txt"), SyncTaskUtility.PathTranslate(a, b, P("d", "x.txt")));
        }

        [Fact]
        public void WatcherRecordsChangesAndPulseHandsThemOn()
        {
            string root = NewFolder();
            // Every seeded file holds its own name as content, giving each file distinct text.
            foreach (string f in new[] { "c.txt", "del.txt", "r.txt", "m.txt", P("dr", "x.txt"), P("dm", "y.txt"), P("sub", "s.txt") })
                Write(root, f, f);
            Directory.CreateDirectory(P(root, "gone"));
            using LocalStorageDevice a = NewDevice("a", root);
            using LocalStorageDevice b = NewDevice("b", NewFolder());
            a.MakeFriends(b);
            Assert.True(a.Connect() && b.Connect());
            List<string> seen = new List<string>();
            // Each event handed on must yield a task for the device, and is kept as its Describe
            // text for the comparison below.
            a.FileEventHandler = (dev, e) => { Assert.NotNull(e.GetTask(dev)); seen.Add(Describe(e)); };

            // A file made through the device is its own change, so "own" must not appear among the
            // events handed on.
            a.CreateFile(P("own", "o.txt"));
            Write(root, "new.txt", "new");
            System.IO.File.AppendAllText(P(root, "c.txt"), "more");
            System.IO.File.Delete(P(root, "del.txt"));
            // A move inside one folder is reported as a Rename, while a move into another folder
            // (the next line) is reported as a Move.
            System.IO.File.Move(P(root, "r.txt"), P(root, "r2.txt"));
            System.IO.File.Move(P(root, "m.txt"), P(root, "sub", "m.txt"));
            Directory.Delete(P(root, "gone"));
            Directory.Move(P(root, "dr"), P(root, "dr2"));
            Directory.Move(P(root, "dm"), P(root, "sub", "dm"));
            // This manual event raises the awaited count to nine (eight disk changes plus this
            // one), yet it is missing from the expected list, so Pulse does not hand on a folder
            // create for a path that does not exist.
            a.EventQueue.RecordEvent(new DirCreateEventArg("nothing"));
            WaitFor(() => a.EventQueue.Events.Count() >= 9);
            a.Pulse();

            // Both sides are sorted, so the test does not depend on the order in which the watcher
            // reports changes.
            Assert.Equal(new[]
            {
                "File Create new.txt", "File Modify c.txt", "File Delete del.txt", "File Rename r.txt r2.txt",
                "File Move m.txt " + P("sub", "m.txt"), "Folder Delete gone", "Folder Rename dr dr2",
                "Folder Move dm " + P("sub", "dm"),
            }.OrderBy(s => s), seen.OrderBy(s => s));
            // Once Pulse has handed the queue on, the device is no longer activated.
            Assert.False(a.IsActivated);
            // Folder moves and renames have updated the tree, so files inside those folders are
            // found under their new paths.
            Assert.Equal(P(root, "sub", "dm", "y.txt"), a.GetFile(P("sub", "dm", "y.txt")).FullName);
            Assert.Equal(P(root, "dr2", "x.txt"), a.GetFile(P("dr2", "x.txt")).FullName);

            FileSystemEventQueue queue = new FileSystemEventQueue();
            queue.RecordEventFileModify(a.GetFile("c.txt"));
            // RecordEvent runs on a pool thread and must return within thirty seconds, so a rename
            // that follows a pending modify of the same file does not block. Both events stay in
            // the queue in recording order.
            Assert.True(System.Threading.Tasks.Task.Run(() => queue.RecordEvent(new FileRenameEventArg("c.txt", "d.txt") { File = a.GetFile("c.txt") }))
                .Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(new[] { "File Modify c.txt", "File Rename c.txt d.txt" }, queue.Events.Select(Describe));
        }

        [Fact]
        public void FiltersAndPermissions()
        {
            string root = NewFolder();
            foreach (string f in new[] { "a.txt", "b.log", P("sub", "c.TXT") })
                Write(root, f, f);
            using LocalStorageDevice filtered = new LocalStorageDevice("f", "f", root, "", new[] { ".txt" }, false, false, true, true);
            using LocalStorageDevice ignoring = new LocalStorageDevice("i", "i", root, "", new[] { ".txt" }, true, false, true, true);
            using LocalStorageDevice top = new LocalStorageDevice("t", "t", root, "", null, false, true, true, true);
            using LocalStorageDevice missing = NewDevice("m", P(root, "none"));
            Assert.True(filtered.Connect() && ignoring.Connect() && top.Connect());
            // Connect fails when the root folder does not exist.
            Assert.False(missing.Connect());

            // "c.TXT" passes the ".txt" filter, so extensions match regardless of case.
            Assert.True(filtered.HasFile("a.txt") && filtered.HasFile(P("sub", "c.TXT")));
            Assert.False(filtered.HasFile("b.log"));
            // With the first flag set, the ".txt" list no longer hides "b.log".
            Assert.True(ignoring.HasFile("b.log"));
            Assert.True(top.HasFile("b.log"));
            // The top-level device sees "b.log" but not files in subfolders.
            Assert.False(top.HasFile(P("sub", "c.TXT")));

            Write(root, "n.log", "");
            Write(root, P("sub", "n.txt"), "");
            Write(root, "n.txt", "");
            // Each device records exactly two of the three new files. The filtered device skips
            // n.log, and the top-level device skips sub/n.txt. Both keep the order of the writes.
            WaitFor(() => filtered.EventQueue.Events.Count() == 2 && top.EventQueue.Events.Count() == 2);
            Assert.Equal(new[] { P("sub", "n.txt"), "n.txt" }, filtered.EventQueue.Events.Select(e => e.File.RelativePathWithName));
            Assert.Equal(new[] { "n.log", "n.txt" }, top.EventQueue.Events.Select(e => e.File.RelativePathWithName));

            using LocalStorageDevice readOnly = NewDevice("r", NewFolder(), false);
            using LocalStorageDevice keeping = NewDevice("k", NewFolder(), true, false);
            // NewDevice's third argument false yields a device that neither writes nor syncs
            // deletes. Passing true, false yields one that writes but does not sync deletes.
            Assert.False(readOnly.CanWrite || readOnly.SyncDelete);
            Assert.True(keeping.CanWrite && !keeping.SyncDelete);
            filtered.MakeFriends(readOnly);
            ignoring.MakeFriends(keeping);
            Write(keeping.Path, "a.txt", "kept");
            // Setting n.txt an hour older means a create from the filtered side would normally
            // replace it, so its survival below is down to the read-only device.
            System.IO.File.SetLastWriteTime(Write(readOnly.Path, "n.txt", "old"), DateTime.Now.AddHours(-1));
            Write(readOnly.Path, "r.txt", "r");
            Directory.CreateDirectory(P(readOnly.Path, "rd"));
            Assert.True(readOnly.Connect() && keeping.Connect());
            // Every task here targets readOnly or keeping through the pairing. The create, rename,
            // move and delete tasks would each change readOnly's folder if it accepted writes.
            foreach (ISyncTask task in new ISyncTask[] { new FileCreateSyncTask(filtered, filtered.GetFile("a.txt")),
                new FileCreateSyncTask(filtered, filtered.GetFile("n.txt")), new FileDeleteSyncTask(ignoring, "a.txt"),
                new FileRenameSyncTask(filtered, new FileRenameEventArg("r.txt", "s.txt")), new DirRenameSyncTask(filtered, new DirRenameEventArg("rd", "sd")),
                new DirectoryMoveSyncTask(filtered, "rd", P("sub", "rd")), new DirectoryDeleteSyncTask(filtered, "rd") })
                SyncTaskUtility.ExecuteSyncTask(new ParamObject(task, new byte[16]));
            // Nothing on readOnly changed: a.txt was not created, n.txt kept its old text, r.txt
            // was not renamed and rd was neither renamed, moved nor deleted.
            Assert.Equal("n.txt=old,r.txt=r,rd/", Snapshot(readOnly.Path));
            // The delete task from ignoring leaves keeping's a.txt in place because that device
            // does not sync deletes.
            Assert.True(System.IO.File.Exists(P(keeping.Path, "a.txt")));
        }

        [Fact]
        public void GeneratePatchQueueCreatesWhatThePairLacksOrHoldsOlder()
        {
            string rootA = NewFolder();
            string rootB = NewFolder();
            // A fixed base time makes same.txt's two copies exactly equal, so only the strictly
            // newer file counts as newer.
            DateTime time = new DateTime(2020, 1, 1);
            foreach (string f in new[] { "newer.txt", "same.txt", P("d", "only.txt") })
                System.IO.File.SetLastWriteTime(Write(rootA, f, f), time.AddHours(1));
            System.IO.File.SetLastWriteTime(Write(rootB, "newer.txt", "old"), time);
            System.IO.File.SetLastWriteTime(Write(rootB, "same.txt", "same"), time.AddHours(1));
            Write(rootB, "b.txt", "b");
            using LocalStorageDevice a = NewDevice("a", rootA);
            using LocalStorageDevice b = NewDevice("b", rootB);
            a.MakeFriends(b);
            Assert.True(a.Connect() && b.Connect());

            a.GeneratePatchQueue();

            // Only d/only.txt (missing on b) and newer.txt (an hour newer on a) are queued.
            // same.txt has equal times, and b.txt, which a lacks, produces nothing on a's side.
            Assert.Equal(new[] { P("d", "only.txt"), "newer.txt" },
                a.EventQueue.Events.Select(e => ((FileCreateEventArg)e).File.RelativePathWithName).OrderBy(s => s));
        }

        [Fact]
        public void SavePatchIsRestoredByANewDeviceOnTheSameRoot()
        {
            string root = NewFolder();
            Write(root, "f.txt", "f");
            FileSystemEventArg[] events =
            {
                new FileDeleteEventArg("gone.txt"), new FileMoveEventArg("m.txt", P("d", "m.txt")),
                new FileRenameEventArg("r.txt", "s.txt"), new DirDeleteEventArg("dd"), new DirMoveEventArg("dm", P("d", "dm")),
                new DirRenameEventArg("dr", "ds"),
            };
            using (LocalStorageDevice first = NewDevice("a", root))
            {
                Assert.True(first.Connect());
                // A create followed by a delete of the same file comes back below as a single
                // "File Delete f.txt".
                first.EventQueue.RecordEventFileCreate(first.GetFile("f.txt"));
                first.EventQueue.RecordEventFileDelete(first.GetFile("f.txt"));
                foreach (FileSystemEventArg e in events)
                    first.EventQueue.RecordEvent(e);
                first.SavePatch();
                // SavePatch empties the queue after writing it out.
                Assert.Empty(first.EventQueue.Events);
                first.EventQueue.RecordEventFileModify(first.GetFile("f.txt"));
                first.SavePatch();
                // The expected list holds one "File Modify f.txt", so a save with an empty queue
                // neither duplicates nor wipes what earlier saves wrote.
                first.SavePatch();
            }
            Assert.True(System.IO.File.Exists(P(root, ".qualator.patch")));

            using LocalStorageDevice second = NewDevice("a", root);
            using LocalStorageDevice pair = NewDevice("b", NewFolder());
            // Without a newer copy on the pair, GeneratePatchQueue would also queue a create for
            // f.txt. This keeps the restored events alone in the list.
            System.IO.File.SetLastWriteTime(Write(pair.Path, "f.txt", "f"), DateTime.Now.AddHours(1));
            second.MakeFriends(pair);
            Assert.True(second.Connect() && pair.Connect());
            // The patch file lies in the root but is kept out of the device's tree.
            Assert.False(second.HasFile(".qualator.patch"));
            second.GeneratePatchQueue();

            // GeneratePatchQueue reads the patch back and removes the file, and the restored
            // events keep the order in which they were saved.
            Assert.False(System.IO.File.Exists(P(root, ".qualator.patch")));
            Assert.Equal(new[] { "File Delete f.txt", "File Delete gone.txt", "File Move m.txt " + P("d", "m.txt"),
                "File Rename r.txt s.txt", "Folder Delete dd", "Folder Move dm " + P("d", "dm"), "Folder Rename dr ds", "File Modify f.txt" },
                second.EventQueue.Events.Select(Describe));
        }

        [Fact]
        public void OwnChangesActOnDiskAndTreeAndRecordNothing()
        {
            string root = NewFolder();
            Directory.CreateDirectory(P(root, "deep"));
            using LocalStorageDevice a = NewDevice("a", root);
            Assert.True(a.Connect());

            // CreateFile makes the missing parent folder "n" and an empty file, and returns the
            // tree's object for it.
            IFile file = a.CreateFile(P("n", "new.txt"));
            Assert.True(System.IO.File.Exists(P(root, "n", "new.txt")) && file.Exists && 0 == file.Size);
            // MoveFile returns the same IFile object, now at its new place.
            Assert.Same(file, a.MoveFile(P("n", "new.txt"), P("m", "moved.txt")));
            // For a file, Rename takes only the new name and keeps the folder.
            Assert.True(a.Rename(P("m", "moved.txt"), "r.txt"));
            Assert.True(a.Rename("m", "m2"));
            a.MoveDirectory("m2", P("deep", "m3"));
            // A missing source gives false from Rename and null from MoveFile rather than an
            // exception.
            Assert.False(a.Rename("none", "x"));
            Assert.Null(a.MoveFile("none", "x"));

            // After a rename, a folder rename and a folder move, the tree still holds the original
            // object, with FullName and Path following each step.
            Assert.Same(file, a.GetFile(P("deep", "m3", "r.txt")));
            Assert.Equal(P(root, "deep", "m3", "r.txt"), file.FullName);
            Assert.Equal(P("deep", "m3"), file.Path);
            Assert.True(file.Exists);
            // "n" stays behind empty after the move, and "m" is gone because it was renamed and
            // then moved.
            Assert.Equal(new[] { "deep", "n" }, Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(s => s));
            a.DeleteDirectory(P("deep", "m3"));
            // DeleteDirectory leaves a folder that still holds a file.
            Assert.True(Directory.Exists(P(root, "deep", "m3")));
            a.DeleteFile(file);
            Assert.False(file.Exists || a.HasFile(P("deep", "m3", "r.txt")));
            // With the file gone, the same call now removes the folder.
            a.DeleteDirectory(P("deep", "m3"));
            Assert.False(Directory.Exists(P(root, "deep", "m3")));

            Write(root, "mark.txt", "");
            // mark.txt shows the watcher is live. Since it is the only event recorded, none of the
            // operations above made through the device were recorded.
            WaitFor(() => a.IsActivated);
            Assert.Equal(new[] { "File Create mark.txt" }, a.EventQueue.Events.Select(Describe));
        }
    }
}
