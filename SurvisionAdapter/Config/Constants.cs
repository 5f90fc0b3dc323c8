using System;

namespace SurvisionAdapter.Config
{
    /// <summary>
    /// Fixed values of the adapter.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The camera password used when the settings give none: empty.
        /// </summary>
        internal static readonly byte[] CamerasDefaultPassword = Array.Empty<byte>();
    }
}
