using System.Collections.Generic;
using System.Linq;

namespace QualaTor.Info
{    
    /// <summary>
    /// 同步信息
    /// </summary>
    public class SyncInformation: ISyncInfoHandle
    {
        /// <summary>
        /// 格式化过滤条件
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 逻辑关系
        /// </summary>
        public List<EventID> EventList { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="text">格式化过滤条件</param>
        /// <param name="list">event列表</param>
        public SyncInformation(string text, List<EventID> list)
        {
            // The list is kept by reference, so later changes to it by the caller are visible
            // here.
            Text = text;
            EventList = list;
        }

        /// <summary>
        /// 构造函数，根据参数自动推断过滤条件内容
        /// </summary>
        /// <param name="text">格式化过滤条件</param>
        /// <param name="list">逻辑关系</param>
        public SyncInformation(string text, params EventID[] list)
            : this( text, list.ToList())
        {
        }

        #region ISyncInfo 成员

        /// <summary>
        /// 处理本过滤条件
        /// </summary>
        /// <param name="o"></param>
        public void Handle(object o)
        {
            // The argument is ignored. Handlers registered for SyncInformation, or for a type it
            // derives from, receive this object.
            SyncHandleHelper.Handle(this, this);
        }

        #endregion
    }
}
