// A small replacement for ZwBase, the maker's own base library, which no registry serves:
// only the members that QualaTor calls.
using System;

namespace ZwBase
{
    /// <summary>
    /// How grave a fault is.
    /// </summary>
    public enum FaultLevel
    {
        Information,
        Error,
    }

    /// <summary>
    /// An exception that names the class and method where it arose; its Message is the description.
    /// </summary>
    public class ZwException : Exception
    {
        public ZwException(string className, string methodName, string description, FaultLevel level)
            : base(description)
        {
        }
    }

    /// <summary>
    /// A fault in the program's logic, such as a duplicated name.
    /// </summary>
    public class LogicalException : ZwException
    {
        public LogicalException(string className, string methodName, string description)
            : base(className, methodName, description, FaultLevel.Error)
        {
        }
    }
}
