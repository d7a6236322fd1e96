/*
 * Runs two local folders as a paired sync until Enter is pressed, printing progress as it goes.
 * Main builds a SyncManager and two LocalStorageDevice objects, pairs the devices and adds them to
 * the manager. It then registers one Printer for task and SyncInformation notices before starting.
 * Stopping and releasing the manager come last, after the wait.
 */
using System;
using System.IO;

using QualaTor;
using QualaTor.Device;
using QualaTor.Info;
using QualaTor.SyncTask;

namespace QualaTor.Example
{
    /// <summary>
    /// Prints each task's type, path and state as it changes, and each SyncInformation's text.
    /// </summary>
    class Printer : ISyncInfoHandle
    {
        public void Handle(object data)
        {
            ISyncTask task = data as ISyncTask;
            // Anything that is not an ISyncTask is cast to SyncInformation, so the printer relies
            // on being registered only for those two kinds of data.
            Console.WriteLine((null == task) ? ((SyncInformation)data).Text : task.TaskType + " " + task.Path + " " + task.State);
        }
    }

    /// <summary>
    /// Keeps two folders in step until Enter is pressed.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- <folder> <folder>");
                return 1;
            }
            SyncManager mgr = SyncManager.CreateSyncManager(new SyncCore(), 1, false, false, false, AwareLevel.Slight, SyncManager.sDefaultMaxSingleFileSize);
            // The null extension list lets the device's scan take files of every extension.
            // bTopDirOnly is false, so subfolders are watched too. Both bCanWrite and bSyncDelete
            // are set true.
            LocalStorageDevice first = new LocalStorageDevice("first", "first", Path.GetFullPath(args[0]), args[0], null, false, false, true, true);
            LocalStorageDevice second = new LocalStorageDevice("second", "second", Path.GetFullPath(args[1]), args[1], null, false, false, true, true);
            first.MakeFriends(second);
            mgr.AddNewDevice(first);
            mgr.AddNewDevice(second);
            Printer printer = new Printer();
            // Handlers are also found by base type, as InfoTests shows, so registering
            // SyncTaskBase can reach task types derived from it.
            SyncHandleHelper.RegisterHandle(typeof(SyncTaskBase), printer);
            SyncHandleHelper.RegisterHandle(typeof(SyncInformation), printer);

            mgr.StartSynchronize();
            Console.WriteLine("Keeping " + args[0] + " and " + args[1] + " in step; press Enter to stop.");
            Console.ReadLine();
            // Stopping comes before the release of the manager; once ReadLine returns, no more
            // printing is expected.
            mgr.StopSynchronize(-1);
            SyncManager.ReleaseSyncManager();
            return 0;
        }
    }
}
