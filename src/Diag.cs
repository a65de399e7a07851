/*
 * Holds one shared diagnostic utility for the feed channel. It wraps a TraceSource whose switch
 * passes only Error and Critical events, and sits beside an enum of trace ids.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Nordetra.ServiceModel.Channels.Feed
{
    static class Diag
    {
        static Nordetra.Diagnostics.DiagnosticUtility _utility = 
            new Nordetra.Diagnostics.DiagnosticUtility(new TraceSource("Nordetra.ServiceModel.Channels.Feed", SourceLevels.Error));        

        public static Nordetra.Diagnostics.DiagnosticUtility Utility
        {
            get { return Diag._utility; }
        }

        public enum TraceIds
        {
           FeedClient = 501, 
        }
    }
}
