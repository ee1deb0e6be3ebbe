// Stand-in for MqUtilsNET, the host's utilities: the event log (one line to standard error) and its exception type.
using System;

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        public enum EventLogLevel
        {
            dbgGeneral,
            c_MqEventLogLevel_Verbose
        }

        public static void LogInformation(string message, EventLogLevel level = EventLogLevel.dbgGeneral)
        {
            Write("Information", message);
        }

        public static void LogWarning(string message)
        {
            Write("Warning", message);
        }

        public static Exception LogError(Exception ex)
        {
            Write("Error", ex.Message);
            return ex;
        }

        private static void Write(string kind, string message)
        {
            Console.Error.WriteLine(kind + ": " + message.Replace(Environment.NewLine, " "));
        }
    }

    public class MqException : Exception
    {
        public MqException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static MqException Wrap(Exception ex)
        {
            MqException mqEx = ex as MqException;
            return mqEx ?? new MqException(ex.Message, ex);
        }
    }
}
