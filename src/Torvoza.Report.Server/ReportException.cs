/*
 * Defines two Exception subclasses that differ only by type, so callers can catch a missing report
 * separately from a failed instantiation. Each passes its message to Exception and returns it
 * unchanged from Message.
 */
using System;

namespace Torvoza.Report.Server
{
    /// <summary>
    /// 找不到Report异常错误
    /// </summary>
    public class NotFoundReportException : Exception
    {
        public NotFoundReportException(string message)
            : base(message)
        {
        }

        public override string Message
        {
            get
            {
                return base.Message;
            }
        }
    }

    /// <summary>
    /// 实例化Report异常
    /// </summary>
    public class ErrorReportException : Exception
    {
        public ErrorReportException(string message)
            : base(message)
        {
        }

        public override string Message
        {
            get
            {
                return base.Message;
            }
        }
    }
}
