using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SurvisionAdapter.Logic
{
    /// <summary>
    /// Receives camera requests over HTTP.
    /// </summary>
    public interface ICamerasListener
    {
        /// <summary>
        /// Starts the task which listens for transactions detection from cameras.
        /// </summary>
        void Start(int port, Func<HttpListenerContext, Task> processRequestAsync, CancellationToken token);
    }
}
