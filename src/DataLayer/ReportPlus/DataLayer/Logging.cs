/*
 * Provides loggers that write formatted debug lines to System.Diagnostics.Trace, each line
 * prefixed with the logger name and a colon.
 */
using System.Diagnostics;
using System.Text;

namespace Infragistics.ReportPlus.DataLayer
{
    public interface ILogger
    {
        void Debug(string message, params object[] args);
    }

    public class LoggerFactory
    {
        public static readonly LoggerFactory Instance = new LoggerFactory();

        public ILogger GetLogger(string name)
        {
            return new TraceLogger(name);
        }

        private class TraceLogger : ILogger
        {
            private readonly string name;

            public TraceLogger(string name)
            {
                this.name = name;
            }

            public void Debug(string message, params object[] args)
            {
                StringBuilder sb = new StringBuilder(name).Append(": ");
                // Each {} in the message takes the next argument in order. Missing arguments leave
                // {} as it is, and extra arguments are dropped. With message "loaded {} rows from
                // {}" and the single argument 5, the output is "name: loaded 5 rows from {}".
                string[] parts = message.Split("{}");
                for (int i = 0; i < parts.Length; i++)
                {
                    sb.Append(parts[i]);
                    if (i < parts.Length - 1)
                    {
                        sb.Append(i < args.Length ? Format(args[i]) : "{}");
                    }
                }
                Trace.WriteLine(sb.ToString());
            }

            private static string Format(object arg)
            {
                // A CPList prints as its items inside brackets, such as [a, b], and a null
                // argument adds nothing.
                return arg is CPList list ? "[" + string.Join(", ", list) + "]" : arg?.ToString();
            }
        }
    }
}
