/*
 * Collects file system events in arrival order under one lock, and merges events that refer to the
 * same IFile instance as they are recorded. The RecordEvent* helpers drop null or empty input,
 * wrap the rest in an event argument and pass it to RecordEvent, which merges through
 * InternalRecordEvent. Events hands out a copied snapshot, and Clear(front) removes the oldest
 * entries from the front.
 */
namespace QualaTor.File
{
    using System.Collections.Generic;

    /// <summary>
    /// 记录从上一次备份（记录）到现在发生的文件相关的更改事件；为了实现将所有记录保存在一起（在内存中），然后转换为磁盘操刀备份策略；
    /// 在内存里保存备份的操刀，可以快速检索到文件什么时候发生了什么改变，在生成最近状态的补丁时可以根据情况将事件组合。
    /// </summary>
    public class FileSystemEventQueue
    {
        /// <summary>
        /// 存储事件的队列，类似于一个栈的结构，<see cref="M:System.Collections.Generic.List`1.Add(`0)" />将事件添加到栈顶，而从栈底处清除
        /// </summary>
        private List<FileSystemEventArg> m_events;

        /// <summary>
        /// Guards recording, Clear and Events.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// 构造一个新的实例。
        /// 只能通过访问存储设备（<see cref="T:QualaTor.Device.IStorageDevice" />）的EventQueue属性访问；
        /// <see cref="T:QualaTor.File.FileSystemEventQueue" />对象的生命周期限于所属设备。
        /// </summary>
        public FileSystemEventQueue()
        {
            m_events = new List<FileSystemEventArg>();
        }

        /// <summary>
        /// Empties the list when the queue is collected.
        /// </summary>
        ~FileSystemEventQueue()
        {
            if (m_events != null)
            {
                m_events.Clear();
                m_events = null;
            }
        }

        /// <summary>
        /// 返回当前栈存储的所有事件状态
        /// </summary>
        public IEnumerable<FileSystemEventArg> Events
        {
            // ToArray copies the list under the lock, so callers can enumerate the result while
            // new events are being recorded.
            get { lock (lockObj) { return m_events.ToArray(); } }
        }

        /// <summary>
        /// 从startFrom处开始，以此查找相应<see cref="FileSystemEventArg" />，直到找到那个参数中File所指向的那个事件。
        /// 如果没找到就返回-1。
        /// </summary>
        private int FindEventWithFile(IFile file, int startIdx)
        {
            // A negative start is treated as 0, and a start at or past the end finds nothing.
            // Files are matched by reference, not by path.
            if (startIdx < 0)
            {
                startIdx = 0;
            }
            if (startIdx > m_events.Count)
            {
                return -1;
            }

            for (int i = startIdx; i < m_events.Count; i++)
            {
                FileSystemEventArg node = m_events[i];
                if (node != null && node.File != null)
                {
                    if (file == node.File)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        private void InternalRecordEvent(FileSystemEventArg arg)
        {
            if (m_events.Count > 0)
            {
                // Only events that carry an IFile are merged. An event without one is appended as
                // it is.
                if (arg.ItemType == FileSystemItemType.File && arg.File != null)
                {
                    int startIdx = 0;
                    int idx = 0;
                    while ((-1 != (idx = FindEventWithFile(arg.File, startIdx))))
                    {
                        FileSystemEventArg prvEvent = m_events[idx];
                        if (prvEvent != null)
                        {
                            switch (arg.EventType)
                            {
                                // A new Create or Delete removes every earlier event on the same
                                // file and is then appended. The search resumes at the same index
                                // because the next event has shifted into it. Example: [Create f,
                                // Modify g] followed by Delete f gives [Modify g, Delete f].
                                case FileSystemEventType.Delete:
                                case FileSystemEventType.Create:
                                    m_events.RemoveAt(idx);
                                    startIdx = idx;
                                    break;
                                // A new Modify is dropped when any earlier event on the same file
                                // exists, whatever its type. Example: [Create f] followed by
                                // Modify f stays [Create f]. An empty queue, or one with no event
                                // on f, gets the Modify appended.
                                case FileSystemEventType.Modify:
                                    return;
                                default:
                                    // Other event types merge with nothing: the search goes on
                                    // past this event, and the new one is appended.
                                    startIdx = idx + 1;
                                    break;
                            }

                        }
                    }
                }
            }

            m_events.Add(arg);
        }

        /// <summary>
        /// Records a directory move from originalPath to newPath. Nothing is recorded when either
        /// path is null or empty.
        /// </summary>
        public void RecordEventDirModify(string originalPath, string newPath)
        {
            if (string.IsNullOrEmpty(originalPath) || string.IsNullOrEmpty(newPath))
            {
                return;
            }
            this.RecordEvent(new DirMoveEventArg(originalPath, newPath));
        }


        public void RecordEventDirCreate(string path)
        {

        }

        public void RecordEventDirDelete(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            this.RecordEvent(new DirDeleteEventArg(path));
        }

        public void RecordEventFileModify(IFile file)
        {
            if (file == null)
                return;
            this.RecordEvent(new FileModifyEventArg(file));
        }

        public void RecordEventFileCreate(IFile file)
        {
            if (file == null)
                return;
            this.RecordEvent(new FileCreateEventArg(file));
        }

        public void RecordEventFileDelete(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            this.RecordEvent(new FileDeleteEventArg(path));
        }

        public void RecordEventFileDelete(IFile file)
        {
            if (file == null)
                return;
            this.RecordEvent(new FileDeleteEventArg(file));
        }

        /// <summary>
        /// Null is ignored. The lock keeps the search, removals and append for one event from
        /// interleaving with another record, with Clear or with Events.
        /// </summary>
        public void RecordEvent(FileSystemEventArg arg)
        {
            if (arg == null)
                return;
            lock (lockObj)
            {
                InternalRecordEvent(arg);
            }

        }

        /// <summary>
        /// 清空事件队列中的前面的n项（n由参数front决定），并返回清除后队列中剩余的事件项的数目。
        /// </summary>
        /// <param name="front"></param>
        /// <returns></returns>
        public int Clear(int front)
        {
            // Example with 5 queued events: Clear(0) or a negative value removes nothing and
            // returns 5. Clear(2) removes the two oldest and returns 3. Clear(7) empties the queue
            // and returns 0.
            lock (lockObj)
            {
                if (front <= 0)
                {
                    return m_events.Count;
                }
                if (front >= m_events.Count)
                {
                    m_events.Clear();
                    return 0;
                }
                m_events.RemoveRange(0, front);
                return m_events.Count;
            }
        }
    }
}
