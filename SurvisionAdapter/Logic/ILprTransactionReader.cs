/*
 * Declares parsing of a request body string into an LprTransaction for one camera id.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using SurvisionAdapter.DataModel;

namespace SurvisionAdapter.Logic
{
    interface ILprTransactionReader
    {
        LprTransaction GetDataFromDeviceStream(string body, int CameraId);
    }
}
