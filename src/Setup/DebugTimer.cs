/*
 * Times a block of code: construction starts the stopwatch, and disposing it, for example at the
 * end of a using block, stops it and reports the elapsed time.
 */
using System.Diagnostics;

namespace RALRITIA.Setup
{
    /// <summary>
    /// Simple disposable stopwatch to make reporting performance metrics easier
    /// </summary>
    class DebugTimer : System.IDisposable
    {
        private readonly Stopwatch _stopwatch;
        private readonly string _message;

        public static DebugTimer Start(string message) => new DebugTimer(message);

        public DebugTimer(string message)
        {
            this._stopwatch = Stopwatch.StartNew();
            this._message = message;
        }

        public void Dispose()
        {
            this._stopwatch.Stop();
            // Debug.WriteLine only writes in builds that define DEBUG.
            Debug.WriteLine($"{_message} took [{_stopwatch.Elapsed}]");
        }
    }
}
