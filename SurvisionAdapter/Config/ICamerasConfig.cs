/*
 * Describes camera settings: a listening port, password bytes per identifier, and data codes.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace SurvisionAdapter.Config
{
    public interface ICamerasConfig
    {
        int PortOnListening { get; }

        byte[] GetPassword(string uid);

        CameraDataCodes Codes { get; }
    }
}
