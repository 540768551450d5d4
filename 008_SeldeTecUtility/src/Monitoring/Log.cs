using System;
using System.Diagnostics;

namespace SeldeTec.Utility.Monitoring
{
    /// <summary>
    /// The application's diagnostic log, written to the trace listeners.
    /// </summary>
    public static class Log
    {
        public static void WriteLine(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }
    }
}
