/*
 * Runs whole synchronisations through the SyncManager singleton, a SyncCore and two paired
 * LocalStorageDevices, and then tests SyncCore on its own. WithManager creates the manager, pairs
 * and adds the devices, runs the test body and releases the manager even on failure, so each case
 * starts from a fresh manager. Progress is checked by waiting on folder Snapshots, on IsActivated
 * and on the busy flags. Failures and messages are caught through Recorder handlers registered
 * with SyncHandleHelper. The "Sync" collection keeps these cases from running in parallel with the
 * other collection member, which also registers handlers and creates managers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

using QualaTor.Device;
using QualaTor.Info;
using QualaTor.SyncTask;
using static QualaTor.Tests.TestUtil;

namespace QualaTor.Tests
{
    /// <summary>
    /// SyncManager with SyncCore and two paired LocalStorageDevices: a whole sync, start and stop,
    /// retries and the patch across a restart, then SyncCore's rules.
    /// </summary>
    [Collection("Sync")]
    public class SyncManagerTests
    {
        /// <summary>
        /// Runs the test with a new SyncManager over the scheduler and two paired devices on the
        /// folders, the first added first; releases all afterwards.
        /// </summary>
        static void WithManager(ITaskScheduler scheduler, string rootA, string rootB, Action<SyncManager, LocalStorageDevice, LocalStorageDevice> test)
        {
            // The manager is static and must be released before another can be created, so every
            // path out of this method reaches ReleaseSyncManager. The using declarations dispose
            // the devices only after that release.
            SyncManager mgr = SyncManager.CreateSyncManager(scheduler, 1, false, false, false, AwareLevel.Slight, SyncManager.sDefaultMaxSingleFileSize);
            using LocalStorageDevice a = NewDevice("a", rootA);
            using LocalStorageDevice b = NewDevice("b", rootB);
            try
            {
                // The devices are paired before the manager sees them, and a is added first.
                a.MakeFriends(b);
                mgr.AddNewDevice(a);
                mgr.AddNewDevice(b);
                test(mgr, a, b);
            }
            finally
            {
                SyncManager.ReleaseSyncManager();
            }
        }

        [Fact]
        public void TwoFoldersAreKeptInStep()
        {
            string rootA = NewFolder();
            string rootB = NewFolder();
            foreach (string f in new[] { "a.txt", P("d", "x.txt"), P("dr", "f.txt"), P("dm", "f.txt"), P("dd", "f.txt"), P("sub", "s.txt") })
                Write(rootA, f, Path.GetFileNameWithoutExtension(f));
            Write(rootA, "empty.txt", "");
            Write(rootA, "both.txt", "new");
            Write(rootB, "b.txt", "b");
            // B's copy of both.txt is an hour older, so A's "new" has to win in both folders.
            System.IO.File.SetLastWriteTime(Write(rootB, "both.txt", "old"), DateTime.Now.AddHours(-1));

            WithManager(new SyncCore(), rootA, rootB, (mgr, a, b) =>
            {
                mgr.StartSynchronize();
                // Snapshot lists each entry sorted and joined by commas: a file as "path=content"
                // and a folder as "path/". The first round unions both sides, with b.txt coming
                // from B.
                string first = string.Join(",", "a.txt=a", "b.txt=b", "both.txt=new", "d/", P("d", "x.txt") + "=x", "dd/", P("dd", "f.txt") + "=f",
                    "dm/", P("dm", "f.txt") + "=f", "dr/", P("dr", "f.txt") + "=f", "empty.txt=", "sub/", P("sub", "s.txt") + "=s");
                WaitFor(() => first == Snapshot(rootA) && first == Snapshot(rootB));

                Write(rootA, "c.txt", "c");
                Write(rootA, "a.txt", "a2");
                System.IO.File.Delete(P(rootA, "b.txt"));
                System.IO.File.Move(P(rootA, "d", "x.txt"), P(rootA, "d", "y.txt"));
                System.IO.File.Move(P(rootA, "empty.txt"), P(rootA, "d", "empty.txt"));
                Directory.Move(P(rootA, "dr"), P(rootA, "dr2"));
                Directory.Move(P(rootA, "dm"), P(rootA, "sub", "dm"));
                Directory.Delete(P(rootA, "dd"), true);
                // After A's edits, B must mirror every one: the new and changed files, b.txt's
                // deletion, the renames, the moves into other folders and the recursive delete of
                // dd.
                string then = string.Join(",", "a.txt=a2", "both.txt=new", "c.txt=c", "d/", P("d", "empty.txt") + "=", P("d", "y.txt") + "=x",
                    "dr2/", P("dr2", "f.txt") + "=f", "sub/", P("sub", "dm") + "/", P("sub", "dm", "f.txt") + "=f", P("sub", "s.txt") + "=s");
                WaitFor(() => then == Snapshot(rootA) && then == Snapshot(rootB));
            });
        }

        [Fact]
        public void StartStopCancelAndExit()
        {
            string rootA = NewFolder();
            string rootB = NewFolder();
            Write(rootA, "f1.txt", "1");
            SyncCore core = new SyncCore();
            WithManager(core, rootA, rootB, (mgr, a, b) =>
            {
                // A pulse of zero is raised to sMinPulse.
                mgr.Pulse = 0;
                Assert.Equal(SyncManager.sMinPulse, mgr.Pulse);
                mgr.StartSynchronize();
                Assert.True(mgr.IsTriggerOn);
                WaitFor(() => System.IO.File.Exists(P(rootB, "f1.txt")));

                // StopHartbeat turns the trigger off, so changes after this point wait until
                // something pulses them.
                mgr.StopHartbeat();
                Assert.False(mgr.IsTriggerOn);
                System.IO.File.Move(Write(NewFolder(), "f2.txt", "2"), P(rootA, "f2.txt"));
                WaitFor(() => a.IsActivated);
                // The manager reports busy while the device holds unhandled events.
                Assert.True(mgr.IsBusy);
                // A manual Pulse hands the event to the core, which is then busy with it.
                a.Pulse();
                Assert.True(core.IsBusy);
                // Cancelling marks the core as stopping and drops its work, so f2.txt does not
                // reach B before the exit below.
                mgr.CancelAllSynchronizeWork();
                Assert.True(core.StopHasRequired);
                Assert.False(core.IsBusy);

                mgr.StartSynchronize();
                // Restarting clears the stop request.
                Assert.False(core.StopHasRequired);
                Write(rootA, "f3.txt", "3");
                WaitFor(() => System.IO.File.Exists(P(rootB, "f3.txt")));
                Assert.False(System.IO.File.Exists(P(rootB, "f2.txt")));

                mgr.ExitSynchronize();
                // ExitSynchronize disconnects both devices and clears their patch flags but keeps
                // both registered.
                Assert.False(a.IsConnected || b.IsConnected || a.HasImplementPatch || b.HasImplementPatch);
                Assert.Equal(2, mgr.DeviceCount);
                Write(rootA, "f4.txt", "4");
                mgr.StartSynchronize();
                // The restart after the exit brings over f2.txt, whose copy was cancelled earlier,
                // together with the new f4.txt.
                WaitFor(() => System.IO.File.Exists(P(rootB, "f2.txt")) && System.IO.File.Exists(P(rootB, "f4.txt")));

                mgr.StopHartbeat();
                Write(rootA, "f5.txt", "5");
                WaitFor(() => a.IsActivated);
                // StopSynchronize disconnects and removes both devices and clears a's Path. It
                // also saves a's waiting f5.txt change into the patch file at the root.
                Assert.True(mgr.StopSynchronize(-1));
                Assert.False(a.IsConnected || b.IsConnected);
                Assert.Equal(0, mgr.DeviceCount);
                Assert.Null(a.Path);
                Assert.Contains("f5.txt", System.IO.File.ReadAllText(P(rootA, ".qualator.patch")));
            });

            bool bInUse = false;
            WithManager(new SyncCore(), NewFolder(), NewFolder(), (mgr, a, b) =>
            {
                using ManualResetEventSlim stopped = new ManualResetEventSlim();
                // The handler runs while a heartbeat round is in progress. bInUse records whether
                // a was still connected after the stop thread had up to half a second to act, and
                // the assertion after the block needs it to be connected.
                a.FileEventHandler = (dev, e) =>
                {
                    new Thread(() => { mgr.StopSynchronize(-1); stopped.Set(); }).Start();
                    // A stop waits for the heartbeat round in progress; half a second is ample to see
                    // one that does not.
                    stopped.Wait(500);
                    bInUse = a.IsConnected;
                };
                Write(a.Path, "f.txt", "f");
                mgr.StartSynchronize();
                WaitFor(() => stopped.IsSet);
                // When the stop finally completes, after the round has ended, a is disconnected.
                Assert.False(a.IsConnected);
            });
            Assert.True(bInUse);
        }

        [Fact]
        public void AFailedTaskIsRetriedOnTheNextPulse()
        {
            string rootA = NewFolder();
            string rootB = NewFolder();
            Write(rootA, "x.txt", "x");
            // A folder named x.txt on B blocks the copy, so each attempt fails.
            Directory.CreateDirectory(P(rootB, "x.txt"));
            Recorder failed = new Recorder(o => ((FailedTaskInformation)o).FailedPath);
            SyncHandleHelper.RegisterHandle(typeof(FailedTaskInformation), failed);
            WithManager(new SyncCore(), rootA, rootB, (mgr, a, b) =>
            {
                mgr.StartSynchronize();
                // Two failures for x.txt mean the task was tried again on a later pulse rather
                // than dropped.
                WaitFor(() => 2 <= failed.Seen.Count(paths => ((string[])paths).Contains("x.txt")));
                Directory.Delete(P(rootB, "x.txt"));
                // Once the blocking folder is gone, the next retry succeeds.
                WaitFor(() => System.IO.File.Exists(P(rootB, "x.txt")));
            });
        }

        [Fact]
        public void AChangeLeftWaitingAtStopIsCarriedOutAfterARestart()
        {
            string rootA = NewFolder();
            string rootB = NewFolder();
            Write(rootA, "r.txt", "r");
            WithManager(new SyncCore(), rootA, rootB, (mgr, a, b) =>
            {
                mgr.StartSynchronize();
                WaitFor(() => System.IO.File.Exists(P(rootB, "r.txt")));
                mgr.StopHartbeat();
                // The rename happens with the heartbeat off, so it is still waiting when the
                // manager stops.
                System.IO.File.Move(P(rootA, "r.txt"), P(rootA, "s.txt"));
                WaitFor(() => a.IsActivated);
                Assert.True(mgr.StopSynchronize(-1));
            });
            // The stop left B untouched, so the rename exists only in a's patch.
            Assert.Equal("r.txt=r", Snapshot(rootB));

            WithManager(new SyncCore(), rootA, rootB, (mgr, a, b) =>
            {
                mgr.StartSynchronize();
                // The second manager restores the patch and renames B's copy. Waiting for all
                // flags to clear ensures nothing else is still pending.
                WaitFor(() => "s.txt=r" == Snapshot(rootB) && !a.IsActivated && !b.IsActivated && !mgr.IsBusy);
                Assert.Equal("s.txt=r", Snapshot(rootA));
            });
        }

        [Fact]
        public void SyncCoreRunsInOrderPausesStopsAndDeclines()
        {
            using LocalStorageDevice dev = NewDevice("c", NewFolder());
            Write(dev.Path, "big.txt", "0123456789");
            Assert.True(dev.Connect());
            using ManualResetEventSlim gate = new ManualResetEventSlim();
            Recorder ran = new Recorder();
            // Each gated task blocks on the shared gate and then records its Path, which is its
            // name, so ran.Seen shows which tasks ran and in what order.
            ISyncTask Gated(string name)
            {
                return new ActionTask(dev, name, t => { gate.Wait(); ran.Handle(t.Path); });
            }

            using (SyncCore core = new SyncCore())
            {
                ISyncTask one = Gated("1");
                core.Run();
                // A null task is accepted without an exception and nothing runs for it.
                core.StartSycnTask(null);
                core.StartSycnTask(one);
                core.StartSycnTask(Gated("2"));
                // Task one is now blocked inside its work, so the core cannot report itself
                // stopped.
                WaitFor(() => SyncTaskState.Deciding == one.State);
                Assert.False(core.WaitStop(0));
                // Pausing while one runs lets it finish once the gate opens, but task two stays
                // queued.
                core.Pause();
                gate.Set();
                Assert.True(core.WaitStop(-1));
                // With queued work and a paused core, WaitIdle returns false even with an infinite
                // timeout instead of blocking.
                Assert.False(core.WaitIdle(TimeSpan.FromMilliseconds(-1)));
                Assert.Equal(new object[] { "1" }, ran.Seen);
                // The gate stays open from here on, so resumed tasks run straight through, in
                // queue order.
                core.Run();
                core.StartSycnTask(Gated("3"));
                Assert.True(core.WaitIdle(TimeSpan.FromMilliseconds(-1)));
                Assert.Equal(new object[] { "1", "2", "3" }, ran.Seen);

                core.Pause();
                core.StartSycnTask(Gated("4"));
                // Stop drops queued task four, clears busy and makes the core count as idle at
                // once.
                core.Stop();
                Assert.True(core.StopHasRequired && !core.IsBusy && core.WaitIdle(TimeSpan.Zero));
                core.Run();
                core.StartSycnTask(Gated("5"));
                Assert.True(core.WaitIdle(TimeSpan.FromMilliseconds(-1)));
                // Task four never runs, even after the restart.
                Assert.Equal(new object[] { "1", "2", "3", "5" }, ran.Seen);

                Recorder notes = new Recorder(o => ((SyncInformation)o).Text + " " + string.Join("+", ((SyncInformation)o).EventList));
                SyncHandleHelper.RegisterHandle(typeof(SyncInformation), notes);
                // The unique id picks this test's note out from any others the recorder sees.
                string id = Guid.NewGuid().ToString("N");
                core.HandleException(new Exception(id));
                // HandleException raises a SyncInformation whose text is the exception message and
                // whose event list includes PopUpError.
                Assert.Contains(id + " " + EventID.PopUpError, notes.Seen);
            }

            using (SyncCore unstarted = new SyncCore())
            {
                unstarted.StartSycnTask(Gated("queued"));
                // The core never runs, so this WaitIdle blocks with the task still queued.
                System.Threading.Tasks.Task<bool> waiting = System.Threading.Tasks.Task.Run(() => unstarted.WaitIdle(TimeSpan.FromMilliseconds(-1)));
                WaitFor(() => System.Threading.Tasks.TaskStatus.Running == waiting.Status);
                unstarted.Pause();
                // Pausing releases the blocked waiter with false.
                Assert.True(waiting.Wait(TimeSpan.FromSeconds(30)) && !waiting.Result);
            }

            SyncCore limited = new SyncCore();
            // The last argument sets the size limit to nine bytes, below big.txt's ten.
            SyncManager.CreateSyncManager(limited, 1, false, false, false, AwareLevel.Slight, 9);
            try
            {
                ISyncTask big = new FileCreateSyncTask(dev, dev.GetFile("big.txt"));
                limited.StartSycnTask(big);
                limited.StartSycnTask(Gated("folder"));
                // The oversized file is declined as soon as it is offered, before anything runs.
                Assert.Equal(SyncTaskState.Declined, big.State);
                // The core was never run, so the folder task stays queued and the core stays busy.
                Assert.True(limited.IsBusy);
            }
            finally
            {
                SyncManager.ReleaseSyncManager();
            }
        }
    }
}
