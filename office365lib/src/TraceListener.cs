using Microsoft.Exchange.WebServices.Data;

namespace office365lib
{
    // Receives the EWS request/response trace that login365 turns on and writes it to the library's trace.
    public class TraceListener : ITraceListener
    {
        public void Trace(string traceType, string traceMessage)
        {
            office365bkp.Write_trace(traceType + ": " + traceMessage);
        }
    }
}
