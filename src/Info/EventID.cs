/*
 * Kinds of message, numbered 0 through 7, given with a note to DisplayNote or SyncInformation.
 */
namespace QualaTor.Info
{
    /// <summary>
    /// 显示的消息类型
    /// </summary>
    public enum EventID
    {
        All = 0,
        Display = 1,
        PopUpInfo = 2,
        PopUpWarn = 3,
        PopUpError = 4,
        FileTransfer = 5,
        Command = 6,
        Off = 7,

    }
}
