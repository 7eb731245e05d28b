using System;
using System.Linq;
using System.Threading;

namespace VERTEX_REVIT_Addin
{
    // Class for communications to/from RequestBG
    public class RequestBG
    {
        /// <summary>
        /// Stored as an int because Interlocked has no bool overloads. 0 means false and 1 means
        /// true.
        /// </summary>
        private int _cancelled = Convert.ToInt32(false);

        // Whether the request was cancelled
        public bool isCancelled()
        {
            // Comparing with 0 and writing back 0 only when it is 0 acts as an atomic read.
            return Convert.ToBoolean(Interlocked.CompareExchange(ref _cancelled, 0, 0));
        }

        internal void SignalCancelled()
        {
            Interlocked.Exchange(ref _cancelled, Convert.ToInt32(true));
        }

        private String _request = "";

        // Get json string object
        public String Take()
        {
            // Atomically returns the stored string and leaves an empty one, so each Make is
            // consumed once.
            return Interlocked.Exchange(ref _request, "");
        }

        // Create Json String Object
        public void Make(string json)
        {
            Interlocked.Exchange(ref _request, json);                
        }
    }
}
