/*
 * Camera settings: a listening port, passwords per camera, data codes and logging switches, plus a
 * lookup that turns a camera's password into bytes.
 */
using System.Collections.Generic;
using System.Text;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace SurvisionAdapter.Config
{
    [ConfigSection("Cameras")]
    public class CamerasConfig : ICamerasConfig
    {
        public int PortOnListening { get; set; }

        public Dictionary<string, string> Passwords { get; set; }

        public CameraDataCodes Codes { get; set; }

        public string IpOnLogging { get; set; }

        public bool EnableStreamReaderLog { get; set; }

        public bool EnableStreamCounterLog { get; set; }

        /// <summary>
        /// Looks up uid first, then the "Default" key, and only then falls back to
        /// Constants.CamerasDefaultPassword. A string that is found is UTF-8 encoded, so uid "cam1"
        /// with no entry of its own and Default "abc" yields bytes 0x61 0x62 0x63.
        /// </summary>
        public byte[] GetPassword(string uid)
        {
            if (!Passwords.TryGetValue(uid, out string? result))
            {
                if (!Passwords.TryGetValue("Default", out result))
                {
                    return Constants.CamerasDefaultPassword;
                }

                return Encoding.UTF8.GetBytes(result);
            }

            return Encoding.UTF8.GetBytes(result);
        }
    }
}
