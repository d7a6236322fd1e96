namespace QualaTor.Info
{
    using System;


    /// <summary>
    /// 执行任务和同步过程中的所有信息类型
    /// </summary>
    public interface ISyncCoreInfoFormatter : ISyncInfoHandle
    {
        /// <summary>
        /// Format下级消息
        /// </summary>
        void FormatInfo(ISyncCoreInfoPresenter presenter, object info);


        /// <summary>
        /// 该信息处理器处理消息的类型
        /// </summary>
        Type InfoType { get; }

        /// <summary>
        /// 该信息处理器是否只应该被调用一次。
        /// </summary>
        bool DisplayOnlyOnce { get; }
    }

    /// <summary>
    /// 报告者，管理所有的报告项
    /// </summary>
    public interface ISyncCoreInfoPresenter : ISyncInfoHandle
    {
        /// <summary>
        /// Sends an info object for the presenter to handle.
        /// </summary>
        void SendSyncCoreInfo(object info);
        void DisplayNote(string note, EventID nt);
        void UpdateText(string text);
    }
    /// <summary>
    /// 处理器
    /// </summary>
    public interface ISyncInfoHandle
    {
        void Handle(object data);
    }

}
