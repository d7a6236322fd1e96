/*
 * Keeps a process-wide registry from a source type to handler lists, and dispatches data to the
 * handlers that match a source's type. Info and task objects call Handle with themselves as both
 * source and data, and registrations add handlers under a type key, skipping ones already listed.
 * All access to the registry goes through one lock, which dispatch holds while every handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QualaTor.Info
{
    /// <summary>
    /// 同步处理助手
    /// </summary>
    public class SyncHandleHelper
    {
        /// <summary>
        /// Shared by every caller in the process; each key maps to its own handler list, kept in
        /// registration order.
        /// </summary>
        private static Dictionary<Type, List<ISyncInfoHandle>> dictionary = new Dictionary<Type, List<ISyncInfoHandle>>();

        /// <summary>
        /// 处理
        /// </summary>
        /// <param name="src">数据源(类型标志)</param>
        /// <param name="data">数据</param>
        public static void Handle(object src, object data)
        {
            lock (dictionary)
            {
                Type type = src.GetType();
                List<ISyncInfoHandle> list = null;
                // An exact type match is used first. Otherwise the first key, in the dictionary's
                // enumeration order, that the source is an instance of is used, such as a base
                // class or interface, so only one key's handlers run even if several fit.
                if (dictionary.ContainsKey(type))
                {
                    list = dictionary[type];
                }
                else
                {
                    foreach (KeyValuePair<Type, List<ISyncInfoHandle>> one in dictionary)
                    {
                        if (one.Key.IsInstanceOfType(src))
                        {
                            list = dictionary[one.Key];
                            break;
                        }
                    }
                }
                if (null == list)
                {
                    return;
                }

                // Handlers run with the lock held, so dispatches from different threads are
                // serialized. A handler may dispatch again on the same thread because the lock is
                // reentrant, but one that blocks stalls every dispatch.
                foreach (ISyncInfoHandle handle in list)
                {
                    handle.Handle(data);
                }
            }
        }

        /// <summary>
        /// 注册处理列表
        /// </summary>
        /// <param name="type">类型标志</param>
        /// <param name="list">处理列表</param>
        public static void RegisterHandle(Type type, List<ISyncInfoHandle> list)
        {
            foreach (ISyncInfoHandle one in list)
            {
                RegisterHandle(type, one);
            }
        }

        /// <summary>
        /// 注册处理
        /// </summary>
        /// <param name="type">类型标志</param>
        /// <param name="handle">处理</param>
        public static void RegisterHandle(Type type, ISyncInfoHandle handle)
        {
            lock (dictionary)
            {
                if (!dictionary.ContainsKey(type))
                {
                    List<ISyncInfoHandle> list = new List<ISyncInfoHandle>();
                    list.Add(handle);
                    dictionary.Add(type, list);
                }
                else
                {
                    List<ISyncInfoHandle> list = dictionary[type];
                    // A handler already in the list, by equality, is not added again, so repeated
                    // registration, as each new TransferInformation does, still calls it once per
                    // dispatch.
                    if (!list.Contains(handle))
                    {
                        list.Add(handle);
                        dictionary[type] = list;
                    }
                }
            }
        }
    };
}
