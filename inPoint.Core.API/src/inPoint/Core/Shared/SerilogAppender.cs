/*
 * A log4net appender that forwards each event to Serilog, converting the level and attaching the
 * log4net logger name as the MsgSourceContext property. For SystemStringFormat messages it pulls
 * the format string and argument array out of private fields through compiled expression
 * accessors, so Serilog receives a template plus arguments rather than preformatted text. The
 * shown constructor leaves _logger null, so each event goes to Serilog.Log.Logger as configured
 * when the event arrives.
 */
using log4net.Appender;
using log4net.Core;
using Serilog;
using Serilog.Debugging;
using System;
using System.Linq.Expressions;
using log4net.Util;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace inPoint.Core.Shared
{
    public class SerilogAppender : AppenderSkeleton
    {
        /// <summary>
        /// Built once in the static constructor; if the named field does not exist,
        /// Expression.Field throws and the type fails to initialise on first use.
        /// </summary>
        static readonly Func<SystemStringFormat, string> MessageAccessor;
        static readonly Func<SystemStringFormat, object[]> SrgsAccessor;

        readonly ILogger _logger;

        static SerilogAppender()
        {
            MessageAccessor = GetFieldAccessor<SystemStringFormat, string>("m_format");
            SrgsAccessor = GetFieldAccessor<SystemStringFormat, object[]>("m_args");
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var msgSvr = loggingEvent.LoggerName;
            var level = Convert(loggingEvent.Level);
            string messageTemplate = null;
            object[] messageTemplateSrgs = null;
            // A format such as "User {0}" reaches Serilog as a template with a positional
            // placeholder plus its arguments.
            if (loggingEvent.MessageObject is SystemStringFormat format)
            {
                messageTemplate = MessageAccessor(format);
                messageTemplateSrgs = SrgsAccessor(format);
            }
            else
            {
                // Any other message is passed as already-rendered text with null arguments; a null
                // message object gives a null template.
                messageTemplate = loggingEvent.MessageObject?.ToString();
            }
            var log = (_logger ?? Serilog.Log.Logger).ForContext("MsgSourceContext", msgSvr);
            log.Write(level, loggingEvent.ExceptionObject, messageTemplate, messageTemplateSrgs);
        }

        /// <summary>
        /// Compares against the six standard levels; any other level, such as Notice, is logged as
        /// Information and noted in Serilog's SelfLog.
        /// </summary>
        static LogEventLevel Convert(Level log4NetLogLevel)
        {
            if (log4NetLogLevel == Level.Verbose) return LogEventLevel.Verbose;
            if (log4NetLogLevel == Level.Debug) return LogEventLevel.Debug;
            if (log4NetLogLevel == Level.Info) return LogEventLevel.Information;
            if (log4NetLogLevel == Level.Warn) return LogEventLevel.Warning;
            if (log4NetLogLevel == Level.Error) return LogEventLevel.Error;
            if (log4NetLogLevel == Level.Fatal) return LogEventLevel.Fatal;
            SelfLog.WriteLine("Unrecognised log4net level '{0}', recording as 'Information'", log4NetLogLevel.DisplayName);
            return LogEventLevel.Information;
        }

        public SerilogAppender()
        {
            _logger = null;
        }

        /// <summary>
        /// Compiles arg =&gt; arg.fieldName into a delegate, so each later read is a plain field
        /// access without per-call reflection.
        /// </summary>
        public static Func<T, TField> GetFieldAccessor<T, TField>(string fieldName)
        {
            var paramExpr = Expression.Parameter(typeof(T), "arg");
            var fieldExpr = Expression.Field(paramExpr, fieldName);
            var lamdaExpr = Expression.Lambda(typeof(Func<T, TField>), fieldExpr, paramExpr);
            return (Func<T, TField>)lamdaExpr.Compile();
        }
    }
}
