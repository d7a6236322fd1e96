using System;
using System.Collections.Generic;
using ZwBase;
using QualaTor.Device;
using QualaTor.SyncTask;
using QualaTor.File;

namespace QualaTor.Info
{
    /// <summary>
    /// helper of sync core info
    /// </summary>
    public class SyncCoreInfoPresentHelper
    {
        /// <summary>
        /// information formatter container
        /// </summary>
        private Dictionary<Type, ISyncCoreInfoFormatter> m_formatters = null;

        /// <summary>
        /// information presenter
        /// </summary>
        private ISyncCoreInfoPresenter m_presenter;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="presenter"></param>
        public SyncCoreInfoPresentHelper(ISyncCoreInfoPresenter presenter)
        {
            // Every instance starts with an empty formatter table. Information with no formatter
            // registered is silently dropped.
            m_presenter = presenter;
            m_formatters = new Dictionary<Type, ISyncCoreInfoFormatter>();
        }

        /// <summary>
        /// according to SyncCoreInfo's type, find a Formatter and use it to format info.
        /// does nothing, if don't find a formatter
        /// </summary>
        /// <param name="info"></param>
        public virtual void HandleSyncCoreInfo(object info)
        {
            if (null == info)
            {
                return;
            }

            ISyncCoreInfoFormatter format = null;
            lock (m_formatters)
            {
                // Lookup uses the exact runtime type. A subclass of a registered info type finds
                // no formatter.
                if (null == m_formatters || !m_formatters.ContainsKey(info.GetType()))
                {
                    return;
                }

                format = m_formatters[info.GetType()];
                if (null == format)
                {
                    return;
                }

                // A one-shot formatter is removed under its InfoType, the key it was registered
                // under, before its first use, so only one thread runs it, a replacement registered
                // meanwhile stays, and later info of that type is dropped.
                if (format.DisplayOnlyOnce)
                {
                    m_formatters.Remove(format.InfoType);
                }
            }
            
            // The formatter runs outside the lock, so a slow formatter does not block registration
            // or removal on other threads.
            format.FormatInfo(m_presenter, info);
        }

        /// <summary>
        /// regist a new formatter
        /// </summary>
        /// <param name="newFormatter"></param>
        public void RegisteFormatter(ISyncCoreInfoFormatter newFormatter)
        {
            if (null == newFormatter)
            {
                return;
            }

            lock (m_formatters)
            {
                if (null == m_formatters)
                {
                    m_formatters = new Dictionary<Type, ISyncCoreInfoFormatter>();
                }

                // Registering a second formatter for the same InfoType replaces the first.
                if (m_formatters.ContainsKey(newFormatter.InfoType))
                {
                    m_formatters.Remove(newFormatter.InfoType);
                }

                m_formatters.Add(newFormatter.InfoType, newFormatter);
            }
           
        }

        /// <summary>
        /// 清除已经注册的格式化器
        /// </summary>
        public void ClearFormatters()
        {
            // Clearing removes every formatter, including one-shot ones that have not fired yet.
            if (null == m_formatters)
            {
                return;
            }

            lock (m_formatters)
            {
                m_formatters.Clear();
            }
        }

        /// <summary>
        /// remove an formatter by given infoType
        /// </summary>
        /// <param name="infoType"></param>
        public void RemoveFormatter(Type infoType)
        {
            if (null == infoType)
            {
                return;
            }

            lock (m_formatters)
            {
                if (null == m_formatters)
                {
                    return;
                }

                if (!m_formatters.ContainsKey(infoType))
                {
                    return;
                }

                m_formatters.Remove(infoType);
            }
        }

        /// <summary>
        /// 获取指定的格式化器
        /// </summary>
        /// <param name="infoType">格式化器格式化的信息类型</param>
        /// <returns>成功返回格式化器，否则返回null</returns>
        public ISyncCoreInfoFormatter GetFormatter(Type infoType)
        {
            if (null == infoType)
            {
                return null;
            }

            lock (m_formatters)
            {
                if (null == m_formatters)
                {
                    return null;
                }

                if (!m_formatters.ContainsKey(infoType))
                {
                    return null;
                }

                // Returns the registered instance itself, which may be the same one a concurrent
                // HandleSyncCoreInfo is using.
                return m_formatters[infoType];
            }
           
        }
    }
}
