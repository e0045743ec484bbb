// Stand-in for the client's common utilities (PELDEBEX.Utils.Common, absent): logging on
// Microsoft.Extensions.Logging written to System.Diagnostics.Trace, timing, string and XML helpers,
// and the progress record of asynchronous requests.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;

namespace PELDEBEX.Utils.Common
{
    public static class AppLogger
    {
        private static readonly ILoggerFactory s_factory = LoggerFactory.Create(builder =>
            builder.SetMinimumLevel(LogLevel.Debug).AddProvider(new TraceLoggerProvider()));

        public static ILogger CreateLogger(Type type)
        {
            return s_factory.CreateLogger(type?.FullName ?? "PELDEBEX");
        }

        private sealed class TraceLoggerProvider : ILoggerProvider
        {
            public ILogger CreateLogger(string categoryName)
            {
                return new TraceLogger(categoryName);
            }

            public void Dispose()
            {
            }
        }

        private sealed class TraceLogger : ILogger
        {
            private readonly string m_category;

            public TraceLogger(string category)
            {
                m_category = category;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                return logLevel != LogLevel.None;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                string line = $"{DateTime.Now:HH:mm:ss.fff} {logLevel} {m_category}: {formatter(state, exception)}";
                Trace.WriteLine(exception == null ? line : line + Environment.NewLine + exception);
            }
        }
    }

    // Logs how long the block it wraps took.
    public sealed class MeasureExecutionTime : IDisposable
    {
        private static readonly ILogger s_logger = AppLogger.CreateLogger(typeof(MeasureExecutionTime));
        private readonly string m_name;
        private readonly Stopwatch m_watch = Stopwatch.StartNew();

        public MeasureExecutionTime(string name)
        {
            m_name = name;
        }

        public void Dispose()
        {
            m_watch.Stop();
            s_logger.LogDebug("{Name} took {Milliseconds} ms", m_name, m_watch.ElapsedMilliseconds);
        }
    }

    public static class StringUtils
    {
        public static bool EqualsInvariant(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    public static class RegEx
    {
        private static readonly Regex s_email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool IsValidEmailAddress(string address)
        {
            return !string.IsNullOrWhiteSpace(address) && s_email.IsMatch(address.Trim());
        }
    }

    // Values stored as XML text, e.g. in server settings.
    public static class XmlDataClass
    {
        public static string ToXml<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T FromXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }

    public enum AsyncRequestStatus
    {
        Running
    }

    public class AsyncRequestProgress
    {
        public AsyncRequestProgress(AsyncRequestStatus status, long current, long total, string message)
        {
            Status = status;
            Current = current;
            Total = total;
            Message = message;
        }

        public AsyncRequestStatus Status { get; }

        public long Current { get; }

        public long Total { get; }

        public string Message { get; }
    }
}
