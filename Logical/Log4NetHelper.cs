/*
 * Gives static info, warn and error logging through log4net. Each write first checks whether that
 * level is enabled. Both logger fields fetch the logger named "Daily.Logging", so log4net hands
 * back the same logger, and all three levels end up in one place.
 */
using System;

namespace Logical
{
    public class Log4NetHelper
    {
        public static readonly log4net.ILog loginfo = log4net.LogManager.GetLogger("Daily.Logging");
        /// <summary>
        /// Warn messages go through this field too, which is the same logger as loginfo.
        /// </summary>
        public static readonly log4net.ILog logerror = log4net.LogManager.GetLogger("Daily.Logging");


        /// <summary>
        /// 记录详细日志
        /// </summary>
        public static void WriteInfoLog(String info)
        {

            if (loginfo.IsInfoEnabled)
            {
                loginfo.Info(info);
            }
        }
        public static void WriteErrorLog(String info,System.Exception se)
        {

            if (logerror.IsErrorEnabled)
            {
                logerror.Error(info, se);
            }
        }
        public static void WriteWarnLog(String info)
        {

            if (logerror.IsWarnEnabled)
            {
                logerror.Warn(info);
            }
        }
    }
}
