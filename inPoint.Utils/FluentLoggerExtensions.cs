using System;
using System.Text;
using Microsoft.Extensions.Logging;

namespace inPoint.Utils
{
    /// <summary>
    /// Log entries built step by step:
    /// <c>logger.WithWarning("Could not load {ItemUri}").Args(uri).Exception(ex).Log()</c>.
    /// <see cref="Entry.Log"/> writes the entry at its level and returns the <see cref="Result"/>
    /// with the message text (placeholders replaced by the arguments), which callers put into the
    /// exception they throw.
    /// </summary>
    public static partial class FluentLoggerExtensions
    {
        public static Entry WithTrace(this ILogger logger, string messageTemplate)
        {
            return new Entry(logger, LogLevel.Trace, messageTemplate);
        }

        public static Entry WithDebug(this ILogger logger, string messageTemplate)
        {
            return new Entry(logger, LogLevel.Debug, messageTemplate);
        }

        public static Entry WithInformation(this ILogger logger, string messageTemplate)
        {
            return new Entry(logger, LogLevel.Information, messageTemplate);
        }

        public static Entry WithWarning(this ILogger logger, string messageTemplate)
        {
            return new Entry(logger, LogLevel.Warning, messageTemplate);
        }

        public static Entry WithError(this ILogger logger, string messageTemplate)
        {
            return new Entry(logger, LogLevel.Error, messageTemplate);
        }

        public static Entry WithCritical(this ILogger logger, string messageTemplate)
        {
            return new Entry(logger, LogLevel.Critical, messageTemplate);
        }

        /// <summary>
        /// The template with its placeholders ({Name} or {0}, with an optional ",align" or ":format"
        /// part) replaced in order by the arguments; "{{" and "}}" stand for single braces. A placeholder
        /// without an argument stays as it is.
        /// </summary>
        public static string FormatMessage(string template, object[] args)
        {
            if (string.IsNullOrEmpty(template))
            {
                return template ?? string.Empty;
            }
            var text = new StringBuilder(template.Length);
            int next = 0;
            int i = 0;
            while (i < template.Length)
            {
                char c = template[i];
                if (c == '{' && i + 1 < template.Length && template[i + 1] == '{')
                {
                    text.Append('{');
                    i += 2;
                    continue;
                }
                if (c == '}' && i + 1 < template.Length && template[i + 1] == '}')
                {
                    text.Append('}');
                    i += 2;
                    continue;
                }
                int close = c == '{' ? template.IndexOf('}', i + 1) : -1;
                if (close < 0)
                {
                    text.Append(c);
                    i++;
                    continue;
                }
                if (args != null && next < args.Length)
                {
                    text.Append(FormatExtensions.FormatValue(args[next]));
                }
                else
                {
                    text.Append(template, i, close - i + 1);
                }
                next++;
                i = close + 1;
            }
            return text.ToString();
        }

        /// <summary>A log entry being built.</summary>
        public partial class Entry
        {
            private readonly ILogger logger;
            private readonly LogLevel level;
            private readonly string messageTemplate;
            private object[] args = new object[0];
            private Exception exception;

            public Entry(ILogger logger, LogLevel level, string messageTemplate)
            {
                this.logger = logger;
                this.level = level;
                this.messageTemplate = messageTemplate ?? string.Empty;
            }

            /// <summary>The values of the placeholders, in order.</summary>
            public Entry Args(params object[] values)
            {
                args = values ?? new object[0];
                return this;
            }

            public Entry Exception(Exception error)
            {
                exception = error;
                return this;
            }

            /// <summary>Writes the entry (when a logger is present) and returns what was written.</summary>
            public Result Log()
            {
                string message = FormatMessage(messageTemplate, args);
                if (logger != null)
                {
                    try
                    {
                        logger.Log(level, exception, messageTemplate, args);
                    }
                    catch (FormatException)
                    {
                        // a template the logging formatter cannot read: write the text made here
                        logger.Log(level, exception, "{Message}", message);
                    }
                }
                return new Result(level, message, exception);
            }
        }

        /// <summary>What an entry wrote: level, message text and exception.</summary>
        public partial class Result
        {
            public Result(LogLevel level, string message, Exception exception)
            {
                Level = level;
                Message = message;
                Exception = exception;
            }

            public LogLevel Level { get; private set; }

            public string Message { get; private set; }

            public Exception Exception { get; private set; }

            public override string ToString()
            {
                return Message;
            }
        }
    }
}
