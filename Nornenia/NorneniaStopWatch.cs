using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using log4net;

namespace Nornenia
{
    /// <summary>
    /// Measures how long a block of code takes and writes the time to a timing log when it is
    /// disposed: <c>using (new NorneniaStopWatch(swLog, "LoadX", id)) { ... }</c>.
    /// The text is the message, formatted with the arguments when it holds placeholders such as
    /// <c>{0}</c>, otherwise followed by the arguments.
    /// The callers reach the timing log as <c>Nornenia.NorneniaStopWatch.SwLog</c> or, after
    /// <c>using static Nornenia.NorneniaStopWatch;</c>, as <c>SwLog</c>.
    /// </summary>
    public partial class NorneniaStopWatch : IDisposable
    {
        private readonly ILog log;
        private readonly string message;
        private readonly object[] args;
        private readonly Stopwatch stopwatch;
        private bool disposed;

        public NorneniaStopWatch(SwLog swLog)
            : this(swLog?.Log, null, null)
        {
        }

        public NorneniaStopWatch(SwLog swLog, string message, params object[] args)
            : this(swLog?.Log, message, args)
        {
        }

        /// <summary>Writes the time to a plain log4net logger.</summary>
        public NorneniaStopWatch(ILog log, string message, params object[] args)
        {
            this.log = log;
            this.message = message;
            this.args = args;
            this.stopwatch = Stopwatch.StartNew();
        }

        /// <summary>Time passed since the watch was created (stops growing once disposed).</summary>
        public TimeSpan Elapsed
        {
            get { return stopwatch.Elapsed; }
        }

        /// <summary>The text that is logged with the time.</summary>
        public string Text
        {
            get { return FormatMessage(message, args); }
        }

        /// <summary>Stops the watch and writes the text and the elapsed milliseconds, once.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            stopwatch.Stop();
            if (log != null && log.IsDebugEnabled)
            {
                log.Debug(Text + " took " + stopwatch.Elapsed.TotalMilliseconds.ToString("0.0", CultureInfo.InvariantCulture) + " ms");
            }
        }

        /// <summary>
        /// The message with its arguments: string.Format when the message holds placeholders for them,
        /// otherwise the arguments are appended, separated by commas. Never throws for a bad format.
        /// </summary>
        public static string FormatMessage(string message, object[] args)
        {
            string text = message ?? string.Empty;
            if (args == null || args.Length == 0)
            {
                return text;
            }
            if (text.Contains("{0"))
            {
                try
                {
                    return string.Format(CultureInfo.InvariantCulture, text, args);
                }
                catch (FormatException)
                {
                    // fall through: append the arguments
                }
            }
            string joined = string.Join(", ", args.Select(a => a == null ? "null" : Convert.ToString(a, CultureInfo.InvariantCulture)));
            return text.Length == 0 ? joined : text + " " + joined;
        }

        /// <summary>
        /// The timing log of a class or area: a log4net logger under the given name (or the type's full
        /// name), used by <see cref="NorneniaStopWatch"/> instances.
        /// </summary>
        public partial class SwLog
        {
            public SwLog(Type type)
            {
                if (type == null)
                {
                    throw new ArgumentNullException(nameof(type));
                }
                Name = type.FullName;
                Log = LogManager.GetLogger(type);
            }

            public SwLog(string name)
            {
                Name = name ?? string.Empty;
                Log = LogManager.GetLogger(Name);
            }

            public string Name { get; private set; }

            public ILog Log { get; private set; }
        }
    }
}
