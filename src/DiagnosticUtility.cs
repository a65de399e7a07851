using System;
using System.Diagnostics;

namespace Nordetra.Diagnostics
{
    /// <summary>
    /// Writes trace events, with the exception that caused them, to one trace source.
    /// </summary>
    public class DiagnosticUtility
    {
        private readonly TraceSource _source;

        public DiagnosticUtility(TraceSource source)
        {
            _source = source;
        }

        /// <summary>
        /// Writes one event; the source's level decides whether it is kept.
        /// </summary>
        public void Trace(TraceEventType eventType, int id, Exception exception, object data, string message)
        {
            _source.TraceEvent(eventType, id, "{0} {1} {2}", message, exception, data);
        }
    }
}
