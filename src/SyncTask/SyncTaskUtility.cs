using System;
using System.Diagnostics;
using System.IO;
using ZwBase;
using QualaTor.Device;
using QualaTor.FailTask;
using QualaTor.File;
using QualaTor.Info;
using QualaTor.SybleException;

namespace QualaTor.SyncTask
{
    /// <summary>
    /// sync task utilities
    /// </summary>
    public static class SyncTaskUtility
    {
        /// <summary>
        /// create file on another device(this operation can break the file's long file name relations)
        /// </summary>
        /// <param name="srcFile">source file</param>
        /// <param name="dev">destination device</param>
        /// <param name="cache">data cache</param>
        /// <param name="offset">copy data from cache index</param>
        /// <param name="length">data length to copy</param>
        public static void CreateFileOnDevice(ISyncTask task, IFile srcFile, IStorageDevice dev, byte[] cache, int offset, int length)
        {
            // All of these guards return without raising, so the caller reports success even
            // though nothing was copied.
            if (null == dev || !dev.CanWrite)
            {
                return;
            }

            if (null == srcFile)
            {
                return;
            }

            IStorageDevice srcDevice = srcFile.SybleDevice;
            if (null == srcDevice)
            {
                return;
            }

            if (!srcFile.Exists)
            {
                return;
            }

            // record source file modify date
            // we do this, because dest file's modify date should same with source's
            DateTime lastModiDate = srcFile.LastModify;

            bool bError = false;

            // open source file
            IFile destFile = null;
            try
            {
                Stream srcStream = srcFile.OpenForRead();
                if (null == srcStream)
                {
                    return;
                }

                // The read size is capped at the source length. For example, a 65536-byte cache
                // and a 10-byte file read at most 10 bytes per call; an empty source reads nothing
                // and leaves an empty destination file.
                if (length > srcStream.Length)
                {
                    length = (int)srcStream.Length;
                }

                // map dest file name
                destFile = dev.CreateFile(PathTranslate(srcDevice, dev, srcFile.RelativePathWithName));

                if (null == destFile)
                {
                    throw new Exception("SyncTaskUtility host device create file error");
                }

                Stream destStream = destFile.OpenForWrite();

                if (null == destStream)
                {
                    throw new Exception("SyncTaskUtility dest device OpenForWrite error");
                }
                // we should seek to origin
                if (srcStream.CanSeek)
                {
                    // Both streams start at position 0, so the copy always begins at the start and
                    // overwrites the destination from the start.
                    srcStream.Seek(0, SeekOrigin.Begin);
                }

                if (destStream.CanSeek)
                {
                    destStream.Seek(0, SeekOrigin.Begin);
                }
                                                          
                int copySize = 0;
                // The loop repeats until a read returns nothing, since a read may return fewer
                // bytes than asked before the end. Each chunk written is reported.
                while (0 < (copySize = srcStream.Read(cache, offset, length)))
                {
                    destStream.Write(cache, offset, copySize);

                    new TransferInformation(srcFile.FullName, srcStream.Length, copySize, false).Handle(null);
                }

                // we should seek to origin
                if (srcStream.CanSeek)
                {
                    // Both positions are rewound after the copy, so the next reader of either file
                    // starts at offset 0.
                    srcStream.Seek(0, SeekOrigin.Begin);
                }

                if (destStream.CanSeek)
                {
                    destStream.Seek(0, SeekOrigin.Begin);
                }
            }     
            catch (Exception e)
            {
                Trace.WriteLine("TaskError: " + e.ToString());
                bError = true;
            }
            finally
            {
                // Both files are closed even after a failed copy. DriveOutOfSpaceException from
                // closing propagates unchanged, and ExecuteSyncTask maps it to Declined. Any other
                // close error marks the copy as failed.
                try
                {
                    srcFile.Close();

                    if (null != destFile)
                    {
                        destFile.Close();
                    }
                }
                catch (DriveOutOfSpaceException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("TaskError: " + e.ToString());
                    bError = true;
                }
            }

            // Any copy or close error surfaces as FailTaskException, and the timestamp step below
            // is skipped.
            if (bError)
            {
                throw new FailTaskException(task, "task fail");
            }

            if (null != destFile && null != srcFile)
            {
                //  set last modify, because we have change destination device data
                try
                {
                    // Copying the modify time makes the destination look unchanged compared with
                    // the source on later comparisons.
                    destFile.LastModify = srcFile.LastModify;
                }
                catch (Exception)
                {   // when access internet file time, exception will happen, because the origin file have changed
                    // The source time is read again. If it still equals the value recorded before
                    // the copy, the destination's time is written back onto the source so that the
                    // two match.
                    DateTime afterTime = srcFile.LastModify;
                    if (lastModiDate == afterTime)
                    {
                        //  we should to reset the last modify date back
                        srcFile.LastModify = destFile.LastModify;
                    }
                }
            }            
        }

        /// <summary>
        /// translate split char of original path to dest path
        /// </summary>
        /// <param name="srcDevice">source device</param>
        /// <param name="destDevice">dest device</param>
        /// <param name="path">path to translate</param>
        /// <returns>translated path</returns>
        public static string PathTranslate(IStorageDevice srcDevice, IStorageDevice destDevice, string path)
        {
            // Null devices and a null or empty path return the input unchanged.
            if (null == srcDevice || null == destDevice || string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (srcDevice.PathSeparator != destDevice.PathSeparator)
            {
                // For example, "a\b\c" from a device using '\' to one using '/' becomes "a/b/c".
                // No other part of the path changes.
                return path.Replace(srcDevice.PathSeparator, destDevice.PathSeparator);
            }

            return path;
        }

        /// <summary>
        /// multiThread excute a task
        /// </summary>
        /// <param name="param">param</param>
        /// <returns>return null: has exception; else: return task</returns>
        public static object ExecuteSyncTask(object param)
        {
            ParamObject po = param as ParamObject;
            if (null == po)
            {
                // Returns null when param is not a ParamObject. Every other path returns the same
                // ParamObject it was given.
                return po;
            }

            ISyncTask task = po.Task;
            byte[] buffer = po.Cache;



            try
            {
                // The whole cache is offered to Execute, so the buffer size sets the maximum read
                // size per call.
                task.State = SyncTaskState.Deciding;
                task.Execute(buffer, 0, buffer.Length);
            }
            catch (TaskNotRunException)
            {           
                // TaskNotRunException means there was nothing to do. No exception is recorded, and
                // fail handling is not called.
                task.State = SyncTaskState.NotChanged;
                task.Finish = DateTime.Now;
                return po;
            }
            catch (DriveOutOfSpaceException e)
            {
                // Out of space declines the task and keeps the exception. It is not passed to
                // fail-task handling.
                task.State = SyncTaskState.Declined;
                task.Finish = DateTime.Now;
                task.SyncException = e;

                return po;
            }
            catch (Exception e)
            {
                Trace.WriteLine("TaskError: " + e.ToString());
                task.Finish = DateTime.Now;
                task.State = SyncTaskState.Error;
                // A FailTaskException that the task threw is kept, so a delay or a throw-away
                // is handled as such; any other exception is wrapped with only the stack trace
                // text of the original.
                task.SyncException = (e as FailTaskException) ?? new FailTaskException(task, e.StackTrace);
                FailTaskHandle.HandleFailTask(task.SyncException);

                return po;
            }

            // Finish is set before State, so handlers notified of Done already see the finish
            // time.
            task.Finish = DateTime.Now;
            task.State = SyncTaskState.Done;

            return po;
        }
    }
}
