/*
 * Wraps log4net ILog calls so that each one is tagged with a numeric event ID. Every tagged
 * overload follows the same order: store the ID in the thread's LogID property, make the ordinary
 * ILog call, then set the property back to EmptyEventId. The property lives in log4net's
 * per-thread context, so an ID set on one thread is not seen by events logged on another. The
 * UberDebug overloads log at the custom level that PlatformLogService defines. The DebugBuild
 * methods log without any event ID.
 */
using System.Diagnostics;
using log4net;
using log4net.Util;

namespace CalneVio.Services.Logging
{
    /// <summary>
    /// Overloads that tag one log call with an event ID. The ID is kept in the thread's LogID
    /// property only for the duration of that call. The Debug to Fatal exception overloads take
    /// the exception first: with the ID first, ILog's own (message, exception) method would be
    /// chosen instead and log the ID as the message.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// LogID holds this value between tagged calls. PlatformLogService.Initialize sets the same
        /// 0 as the global default, so an event logged without an ID reads 0 either way.
        /// </summary>
        public const uint EmptyEventId = 0;

        #region UberDebug

        public static void UberDebug(this ILog logger, uint eventId, object obj)
        {
            // The ID must be in place before the call, so the event created by the call below
            // picks it up.
            SetLogId(eventId);
            logger.UberDebug(obj);
            // Resetting keeps a later untagged call on this thread from reporting this ID.
            ResetLogId();
        }

        public static void UberDebug(this ILog logger, uint eventId, System.Exception exception)
        {
            SetLogId(eventId);
            // The exception goes through the private overload as the message object, so the logged
            // event has no separate exception attached.
            logger.UberDebug(exception);
            ResetLogId();
        }

        /// <summary>
        /// This is private, so callers reach UberDebug only with an event ID. ILog has no method
        /// for a custom level, so it goes through the underlying ILogger.Log.
        /// </summary>
        private static void UberDebug(this ILog log, object message)
        {
            // The declaring type, LogExtensions, tells log4net where to stop its caller-location
            // search. Location info then names the code that called the extension. The event
            // carries no exception.
            log.Logger.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, PlatformLogService.UberDebugLevel, message, null);
        }

        #endregion UberDebug

        #region Debug

        public static void Debug(this ILog logger, uint eventId, object obj)
        {
            SetLogId(eventId);
            logger.Debug(obj);
            ResetLogId();
        }

        public static void Debug(this ILog logger, System.Exception exception, uint eventId)
        {
            SetLogId(eventId);
            logger.Debug(exception);
            ResetLogId();
        }

        /// <summary>
        /// When the calling code is compiled without DEBUG, this call and the evaluation of its
        /// arguments are removed entirely. No event ID is set either way.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugBuildDebugFormat(this ILog logger, string format, params object[] args)
        {
            logger.DebugFormat(format, args);
        }

        public static void DebugFormat(this ILog logger, uint eventId, string format, params object[] args)
        {
            SetLogId(eventId);
            logger.DebugFormat(format, args);
            ResetLogId();
        }

        #endregion Debug

        #region Info

        public static void Info(this ILog logger, uint eventId, object obj)
        {
            SetLogId(eventId);
            logger.Info(obj);
            ResetLogId();
        }

        public static void Info(this ILog logger, System.Exception exception, uint eventId)
        {
            SetLogId(eventId);
            logger.Info(exception);
            ResetLogId();
        }

        public static void InfoFormat(this ILog logger, uint eventId, string format, params object[] args)
        {
            SetLogId(eventId);
            logger.InfoFormat(format, args);
            ResetLogId();
        }

        #endregion Info

        #region Warn

        public static void Warn(this ILog logger, uint eventId, object obj)
        {
            SetLogId(eventId);
            logger.Warn(obj);
            ResetLogId();
        }

        public static void Warn(this ILog logger, System.Exception exception, uint eventId)
        {
            SetLogId(eventId);
            logger.Warn(exception);
            ResetLogId();
        }

        public static void WarnFormat(this ILog logger, uint eventId, string format, params object[] args)
        {
            SetLogId(eventId);
            logger.WarnFormat(format, args);
            ResetLogId();
        }

        #endregion Warn

        #region Error

        public static void Error(this ILog logger, uint eventId, object obj)
        {
            SetLogId(eventId);
            logger.Error(obj);
            ResetLogId();
        }

        public static void Error(this ILog logger, System.Exception exception, uint eventId)
        {
            SetLogId(eventId);
            logger.Error(exception);
            ResetLogId();
        }

        /// <summary>
        /// This works like DebugBuildDebugFormat but at Error level, and it is also removed from
        /// builds without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugBuildErrorFormat(this ILog logger, string format, params object[] args)
        {
            logger.ErrorFormat(format, args);
        }

        public static void ErrorFormat(this ILog logger, uint eventId, string format, params object[] args)
        {
            SetLogId(eventId);
            logger.ErrorFormat(format, args);
            ResetLogId();
        }

        #endregion Error

        #region Fatal

        public static void Fatal(this ILog logger, uint eventId, object obj)
        {
            SetLogId(eventId);
            logger.Fatal(obj);
            ResetLogId();
        }

        public static void Fatal(this ILog logger, System.Exception exception, uint eventId)
        {
            SetLogId(eventId);
            logger.Fatal(exception);
            ResetLogId();
        }

        public static void FatalFormat(this ILog logger, uint eventId, string format, params object[] args)
        {
            SetLogId(eventId);
            logger.FatalFormat(format, args);
            ResetLogId();
        }

        #endregion Fatal

        #region Private

        private static void SetLogId(uint eventId)
        {
            // The boxed uint goes into log4net's per-thread properties. For events on this thread,
            // it is read in place of the global LogID default.
            log4net.ThreadContext.Properties["LogID"] = eventId;
        }

        private static void ResetLogId()
        {
            // This writes 0 rather than removing the key, so the property still exists and holds
            // the empty ID.
            SetLogId(EmptyEventId);
        }

        #endregion Private
    }
}
