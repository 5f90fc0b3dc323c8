// Stand-in for the platform library Braroro.Elvovia.TC.Omnia.Adapters.Utils: replaces its pinger with an
// ICMP ping of the unit's address.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.Adapters.Utils
{
    public enum PingerStatus
    {
        Reachable,
        Unreachable,
        TimedOut,
        Failed
    }

    public delegate void PingerStatusHandler(PingerStatus status, Asset asset);

    public class Pinger
    {
        private readonly IPAddress address;
        private readonly Asset asset;
        private readonly int timeout;

        public Pinger(IPAddress address, Asset asset, int timeout)
        {
            this.address = address ?? throw new ArgumentNullException(nameof(address));
            this.asset = asset;
            this.timeout = timeout;
        }

        public event PingerStatusHandler StatusRetrieved;

        /// <summary>
        /// Pings once and raises StatusRetrieved once with the result; an exception counts as a failure.
        /// </summary>
        public async Task SendAsync()
        {
            PingerStatus status;
            try
            {
                using var ping = new Ping();
                var reply = await ping.SendPingAsync(address, timeout);
                status = reply.Status switch
                {
                    IPStatus.Success => PingerStatus.Reachable,
                    IPStatus.TimedOut => PingerStatus.TimedOut,
                    _ => PingerStatus.Unreachable
                };
            }
            catch (Exception)
            {
                status = PingerStatus.Failed;
            }
            StatusRetrieved?.Invoke(status, asset);
        }
    }
}
