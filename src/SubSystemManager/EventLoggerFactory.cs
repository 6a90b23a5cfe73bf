/*
 * A single factory instance, created when the type initializes, hands out one shared logger that
 * writes each exception to standard error.
 */
using System;

namespace IXVOTEC.TELVOZO.SubSystemManager
{
    /// <summary>
    /// 事件日志工厂
    /// </summary>
    public class EventLoggerFactory
    {
        private static EventLoggerFactory m_LoggerFactory = new EventLoggerFactory();
        private EventLogger m_FirstEventLogger = new EventLogger();

        public static EventLoggerFactory GetLoggerFactory()
        {
            return m_LoggerFactory;
        }

        public EventLogger FirstEventLogger
        {
            get { return m_FirstEventLogger; }
        }
    }

    /// <summary>
    /// 事件日志:将异常写入标准错误输出
    /// </summary>
    public class EventLogger
    {
        public void LogEvent(Exception ex)
        {
            // Exception.ToString includes the type, the message and the stack trace.
            Console.Error.WriteLine(ex);
        }
    }
}
