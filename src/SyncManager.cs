using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;



using QualaTor.Device;
using QualaTor.File;
using QualaTor.SyncTask;
using QualaTor.SybleException;
using QualaTor.Info;

namespace QualaTor
{
    /// <summary>
    /// A single process-wide instance built through CreateSyncManager and read through SyncMgr.
    /// </summary>
    public class SyncManager : IDisposable
    {
        /// <summary>
        /// Min pulse value is allowed
        /// </summary>
        public static readonly int sMinPulse = 1;
        /// <summary>
        /// Default single file size limit in bytes, 64 MiB.
        /// </summary>
        public static readonly long sDefaultMaxSingleFileSize = 67108864L;
        static SyncManager sSyncMgr = null;
        
        Timer m_trigger;                         //Timer which triggers check for device event
        ITaskScheduler m_scheduler;              //Task scheduler
        bool m_bOnDeviceConnect;                //Sync Wen Device is connected
        bool m_bKeepFileHistory;                //should use old sync file name by deleting the old one
        bool m_bCompress;                       //Whether or not to compress file
        bool m_bTriggerOn;                      //Is timter trigger on
        /// <summary>
        /// Seconds between heartbeats; never below sMinPulse.
        /// </summary>
        int m_pulse = sMinPulse;                //Time interval used by trigger
        AwareLevel m_awareLevel = AwareLevel.Slight;               //level of UI awareness
        long m_maxSingleFileSize = sDefaultMaxSingleFileSize;           //the max file size that user can sync
        ISyncCoreInfoPresenter m_infoPresenter;
        /// <summary>
        /// all devices on this PC
        /// </summary>
        DeviceCollection m_devices;


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_scheduler != null)
                {
                    // Sync is stopped first unless a stop was already requested, so devices are
                    // saved and released before the scheduler goes away.
                    if (!m_scheduler.StopHasRequired)
                        StopSynchronize();
                }
                // The trigger goes once a heartbeat in progress, which uses the scheduler, has
                // ended; the heartbeat is stopped first, so that it does not set the trigger again.
                StopHartbeat();
                using (ManualResetEvent ended = new ManualResetEvent(false))
                {
                    if (m_trigger != null && m_trigger.Dispose(ended))
                        ended.WaitOne();
                }
                m_trigger = null;

                if (m_scheduler != null)
                    m_scheduler.Dispose();
                m_scheduler = null;

                ReleaseAllDevice();
                m_devices = null;
            }
        }
        protected void ReleaseAllDevice()
        {
            if (m_devices != null && m_devices.Count > 0)
            {
                foreach (IStorageDevice dev in m_devices.Devices)
                {
                    if (dev != null)
                    {
                        // Only connected devices save their patch and disconnect; every device is
                        // disposed anyway.
                        if(dev.IsConnected)
                        {
                            dev.SavePatch();
                            dev.Disconnect();
                        }
                        dev.Dispose();
                    }
                }
                m_devices.Clear();
            }
        }
        /// <summary>
        /// Protected ctor
        /// </summary>
        protected SyncManager(ITaskScheduler scheduler, int pulse, bool bOndeviceConnect, bool bKeepFileHistory, bool bCompress, AwareLevel awl, long lMaxSingleFileSize)
        {
            // Pulse is clamped to at least one second.
            if (pulse < sMinPulse)
                pulse = sMinPulse;
            m_scheduler = scheduler;
            m_pulse = pulse;
            m_bOnDeviceConnect = bOndeviceConnect;
            m_bKeepFileHistory = bKeepFileHistory;
            m_bCompress = bCompress;
            m_awareLevel = awl;
            m_maxSingleFileSize = lMaxSingleFileSize;
            // Created stopped; the due time stays infinite until StartHartbeat turns the trigger
            // on.
            m_trigger = new Timer(Heartbeat, null, Timeout.Infinite, pulse * 1000);
            m_devices = new DeviceCollection();
        }

        /// <summary>
        /// Create a new SyncManager
        /// </summary>
        /// <returns>existed SyncManager object if one SyncManager has been created</returns>
        public static SyncManager CreateSyncManager(ITaskScheduler scheduler, int pulse, bool bOndeviceConnect, bool bKeepFileHistory, bool bCompress, AwareLevel awl, long lMaxSingleFileSize)
        {
            // Later calls return the existing instance and ignore their arguments.
            if (sSyncMgr == null)
                sSyncMgr = new SyncManager(scheduler, pulse, bOndeviceConnect, bKeepFileHistory, bCompress, awl, lMaxSingleFileSize);

            return sSyncMgr;
        }
        /// <summary>
        /// Release existed SyncManager
        /// </summary>
        public static void ReleaseSyncManager()
        {
            if (sSyncMgr != null)
                sSyncMgr.Dispose();
            // After release, SyncMgr returns null, so RetryFailedTasks on devices does nothing.
            sSyncMgr = null;
        }
        /// <summary>
        /// get SyncManager if available
        /// </summary>
        public static SyncManager SyncMgr()
        {
            return sSyncMgr;
        }

        public bool OnDeviceConnect { get { return m_bOnDeviceConnect; } }
        public bool KeepFileHistory { get { return m_bKeepFileHistory; } }
        public bool IsCompress { get { return m_bCompress; } }
        public AwareLevel AwareLevel { get { return m_awareLevel; } }
        public long MaxSingleFileSize { get { return m_maxSingleFileSize; } }
        /// <summary>
        /// Get and set current(next) pulse value
        /// </summary>
        public int Pulse
        {
            get { return m_pulse; }
            set
            {
                // A new value takes effect on the next rescheduling in TriggerOn, not on the one
                // already pending.
                if (m_pulse != value)
                {
                    if (value < sMinPulse)
                        value = sMinPulse;
                    m_pulse = value;
                }
            }
        }
        /// <summary>
        /// Test whether or not trigger is on
        /// </summary>
        /// <returns>Gets whether or not trigger is on</returns>
        public bool IsTriggerOn
        {
            get { lock (this) { return m_bTriggerOn; } }
            protected set { lock (this) { m_bTriggerOn = value; } }
        }
        /// <summary>
        /// Get device collection 
        /// </summary>
        public IEnumerable<IStorageDevice> Devices
        {
            get { lock(m_devices){ return m_devices.Devices; } }
        }

        /// <summary>
        /// Cancels the devices' file operations and stops the scheduler, dropping its queued tasks;
        /// heartbeat rounds return at once until StartSynchronize.
        /// </summary>
        public void CancelAllSynchronizeWork()
        {
            DistributeCancelSignal();
            m_scheduler.Stop();
        }
        /// <summary>
        /// Function used by trigger, do sync work here
        /// </summary>
        /// <param name="obj">state obj used by trigger callback, UNUSED!</param>
        protected void Heartbeat(object obj)
        {
            TriggerOff();
            try
            {
                // Waits with no time limit until earlier tasks finish before generating new ones.
                if(!m_scheduler.WaitIdle(Timeout.InfiniteTimeSpan))
                    throw new TimeoutException("out of time");
                if (m_scheduler.StopHasRequired)
                    return;

                //create temporary helper
                DeviceCollection helper = new DeviceCollection();

                lock (m_devices)
                {
                    //First step, generate all tasks from all devices
                    foreach (IStorageDevice dev in m_devices.Devices)
                    {
                        if(m_scheduler.StopHasRequired)
                            return;

                        // Skips a device already registered as the destination of another pair.
                        if(dev != null && dev.DestDevice != null && !helper.HasDevice(dev))
                        {
                            helper.AddNewDevice(dev.DestDevice, HandleFileSystemEvent);
                            //prepare tasks
                            //After detecting device
                            if((dev.IsConnected || dev.Connect()) 
                                && (dev.DestDevice.IsConnected || dev.DestDevice.Connect()) 
                                && dev.DestDevice.CanWrite)
                            {
                                //first create patch
                                if (!dev.HasImplementPatch)
                                {
                                    dev.DestDevice.GeneratePatchQueue();
                                    dev.HasImplementPatch = true;
                                }
                                if (!dev.DestDevice.HasImplementPatch)
                                {
                                    dev.GeneratePatchQueue();
                                    dev.DestDevice.HasImplementPatch = true;
                                }
                                dev.Pulse();
                            }
                        }
                    }
                    //Second step, do the task
                    if (!m_scheduler.WaitIdle(Timeout.InfiniteTimeSpan))
                        throw new TimeoutException("out of time");
                    if (m_scheduler.StopHasRequired)
                        return;

                    foreach (IStorageDevice dev in helper.Devices)
                    {
                        if (m_scheduler.StopHasRequired)
                            return;

                        if (dev != null && (dev.DestDevice != null)
                            //After detecting device
                            && (dev.IsConnected || dev.Connect())
                            && (dev.DestDevice.IsConnected || dev.DestDevice.Connect())
                            && dev.DestDevice.CanWrite)
                            dev.Pulse();
                    }

                }//lock

                if(!m_scheduler.WaitIdle(Timeout.InfiniteTimeSpan))
                    throw new TimeoutException("out of time");
                // Called only when the whole round finished without an exception or a stop
                // request.
                m_scheduler.AllTaskDone();
            }
            catch (System.Exception e)
            {
                m_scheduler.HandleException(e);
            }
            finally
            {
                //force GC
                GC.Collect();
                TriggerOn();
            }

        }
        /// <summary>
        /// TTrigger events again and again
        /// </summary>
        protected void TriggerOn()
        {
            if(IsTriggerOn)
                m_trigger.Change(Pulse * 1000, Timeout.Infinite);
        }
        /// <summary>
        /// Stop trigger events forever
        /// </summary>
        protected void TriggerOff()
        {
            m_trigger.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Start Syncmanagers
        /// </summary>
        public void StartSynchronize()
        {
            m_scheduler.Run();
            StartHartbeat();
        }
        /// <summary>
        /// Send cancel signal to all devices
        /// </summary>
        protected void DistributeCancelSignal()
        {
            foreach (IStorageDevice dev in m_devices.Devices)
            {
                if (dev != null)
                {
                    dev.CancelAllFileSystemOperation();
                }
            }
        }
        /// <summary>
        /// stop synchronizations and wait until scheduler is empty and idle
        /// </summary>
        /// <returns>true if it is stopped, or false if time out</returns>
        public bool StopSynchronize()
        {
            return StopSynchronize(0);
        }
        /// <summary>
        /// stop synchronizations and return after a while
        /// </summary>
        /// <param name="ms">milliseconds to wait, -1 means infinite, 0 means wait nothing</param>
        /// <returns>true if it is stopped, or false if time out</returns>
        public bool StopSynchronize(int ms)
        {
            try
            {
                StopHartbeat();

                DistributeCancelSignal();
                // Under the devices' lock, so a heartbeat round in progress ends before its
                // devices are released.
                lock (m_devices)
                {
                    ReleaseAllDevice();
                }
            }
            catch (Exception e)
            {
                m_scheduler.HandleException(e);
            }

            // 0 returns at once with the current state; -1 waits without limit.
            return m_scheduler.WaitStop(ms);
        }
        
        /// <summary>
        /// Start sync heartbeat
        /// </summary>
        public void StartHartbeat()
        {
            if (!IsTriggerOn)
            {
                IsTriggerOn = true;
                TriggerOn();
            }
            if(m_scheduler != null)
                m_scheduler.Run();
        }
        /// <summary>
        /// stop sync heartbeat
        /// </summary>
        public void StopHartbeat()
        {
            if (IsTriggerOn)
            {
                IsTriggerOn = false;
                TriggerOff();
            }
            if(m_scheduler != null)
                m_scheduler.Pause();
        }
        
        /// <summary>
        /// Exit from sync
        /// </summary>
        public void ExitSynchronize()
        {
            StopHartbeat();
            lock (m_devices)
            {
                // The devices stay registered; StartSynchronize connects them and builds their patch
                // queues anew.
                foreach (IStorageDevice dev in m_devices.Devices)
                {
                    if (dev != null && dev.IsConnected)
                    {
                        dev.SavePatch();
                        dev.Disconnect();
                        dev.HasImplementPatch = false;
                    }
                }
            }
        }

        /// <summary>
        /// Add new device
        /// </summary>
        /// <param name="newDev">new device to add</param>
        /// <returns>device if added, or null if not add</returns>
        public IStorageDevice AddNewDevice(IStorageDevice newDev)
        {
            return m_devices.AddNewDevice(newDev, this.HandleFileSystemEvent);
        }
        /// <summary>
        /// Add new device and replace the file even event handler
        /// </summary>
        /// <param name="newDev">new device to add</param>
        /// <param name="fileEventHandler">event to replace the original one</param>
        /// <returns>device if added, or null if not add</returns>
        public IStorageDevice AddNewDevice(IStorageDevice newDev, FileSystemEvent fileEventHandler)
        {
            return m_devices.AddNewDevice(newDev, fileEventHandler);
        }
        /// <summary>
        /// Check whether or not a device has been added
        /// </summary>
        /// <param name="dev">device to check</param>
        /// <returns>true if already added, or false if not added</returns>
        public bool HasDevice(IStorageDevice dev)
        {
            return m_devices.HasDevice(dev);
        }
        /// <summary>
        /// Get device count
        /// </summary>
        public int DeviceCount
        {
            get
            {
                return (m_devices != null) ? m_devices.Count : 0;
            }
        }
        /// <summary>
        /// Find IStorageDevice by specified properties
        /// </summary>
        /// <param name="id">id of device</param>
        /// <param name="path">path of device</param>
        /// <returns>device in SyncManager or null if not found</returns>
        public IStorageDevice FindDevice(string id, string path)
        {
            return m_devices.FindDevice(id, path);
        }
        /// <summary>
        /// Find a device according to its name
        /// </summary>
        public IStorageDevice GetDeviceByName(string devName)
        {
            return m_devices.GetDeviceByName(devName);
        }
        /// <summary>
        /// Remove device
        /// </summary>
        /// <param name="dev">device to remove</param>
        public void RemoveDevice(IStorageDevice dev)
        {
            m_devices.RemoveDevice(dev);
        }

        #region internal function
        /// <summary>
        /// main event handler.
        /// </summary>
        /// <param name="sender">object invoked this event</param>
        /// <param name="e">event`s additional information</param>
        protected void HandleFileSystemEvent(IStorageDevice sender, FileSystemEventArg e)
        {
            // Events arriving after the scheduler is disposed are dropped.
            if (sender == null || e == null || m_scheduler == null)
                return;
            m_scheduler.StartSycnTask(e.GetTask(sender));
        }
        /// <summary>
        /// Restart failed tasks
        /// </summary>
        /// <param name="task">task to be synced</param>
        internal void RestartFailedTask(ISyncTask task)
        {
            if(task != null && m_scheduler != null)
                m_scheduler.StartSycnTask(task);
        }
        #endregion

        /// <summary>
        /// is scheduler or any device Sync active
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Any device that is activated makes the manager busy.
                bool bDevActivity = m_devices.Devices.Any(dev => dev.IsActivated);

                return (m_scheduler != null && m_scheduler.IsBusy) || bDevActivity;
            }
        }
    }
}
