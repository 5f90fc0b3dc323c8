/*
 * Accepts HTTP requests from cameras on the host's first IPv4 address and the given port, handing
 * each request to a caller-supplied handler. Start registers the prefix, starts the listener and
 * launches the receive loop without awaiting it, so Start returns while requests keep being served
 * in the background.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SurvisionAdapter.Logic
{
    public class CamerasListener : ICamerasListener
    {
        private readonly HttpListener httpListener = new HttpListener();

        //Public methods
        public void Start(int port, Func<HttpListenerContext, Task> processRequestAsync, CancellationToken token)
        {
            httpListener.Prefixes.Add($"http://{GetIPAddress()}:{port}/");
            httpListener.Start();
            GetDataFromCameras(processRequestAsync, token);
        }

        //Private methods
        private async Task GetDataFromCameras(Func<HttpListenerContext, Task> processRequestAsync, CancellationToken token)
        {
            // Up to ten accepts wait at once, so ten requests can be received before any is handed
            // over.
            const int reqNum = 10;

            var requests = new System.Collections.Generic.HashSet<Task>();
            for (int i = 0; i < reqNum; ++i)
            {
                requests.Add(httpListener.GetContextAsync());
            }

            // The token is checked only after some task in the set finishes, so after cancellation
            // the loop ends on the next accepted request or finished handler, then stops the
            // listener.
            while (!token.IsCancellationRequested)
            {
                Task t = await Task.WhenAny(requests);
                requests.Remove(t);
                // Finished processing tasks are only dropped from the set; an accepted context is
                // dispatched, and every finished accept, failed ones too, is replaced with a new one.
                if (t is Task<HttpListenerContext> accept)
                {
                    if (t.IsCompletedSuccessfully)
                    {
                        var context = accept.Result;
                        requests.Add(processRequestAsync(context));
                    }
                    requests.Add(httpListener.GetContextAsync());
                }
            }

            httpListener.Stop();
        }

        /// <summary>
        /// Takes the first IPv4 address in the order DNS returns them and throws when the host has
        /// none.
        /// </summary>
        private static string GetIPAddress()
        {
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }
    }
}
