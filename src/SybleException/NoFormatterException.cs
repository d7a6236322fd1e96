using System;
using ZwBase;

namespace QualaTor.SybleException
{
    /// <summary>
    /// no formatter for type
    /// </summary>
    public class NoFormatterException : ZwException
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="infoType"></param>
        public NoFormatterException(Type infoType)
            : base("", "", string.Format("No information formatter for type \"{0}\"", infoType.FullName), FaultLevel.Information)
        {
            // A null infoType throws NullReferenceException while the message is being built. The
            // fault level is Information.
            return;
        }
    }
}
