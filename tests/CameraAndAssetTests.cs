/*
 * Tests the camera listener, the camera XML model, LPR transaction building, country codes,
 * message data, password and topic lookup, asset mapping and validation, and alarm times. Each
 * test builds its inputs inline and checks the results with tuple or sequence equality, so one
 * assert covers several values. Transaction() gives the transaction tests one shared set of inputs
 * whose derived Id is worked out below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using AutoMapper;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using Newtonsoft.Json;
using SurvisionAdapter.Config;
using SurvisionAdapter.DataModel;
using SurvisionAdapter.Logic;
using SurvisionAdapter.Mapping;
using Xunit;

namespace Braroro.Elvovia.Tests
{
    public class CameraAndAssetTests
    {
        [Fact]
        public async Task CamerasListenerHandsEachRequestToTheHandler()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so the
            // listener can bind that port number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Requests go to the host's first IPv4 address rather than to loopback.
            var address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            using var stop = new CancellationTokenSource();
            var paths = new List<string>();

            // The handler records each request path, writes "ok" and closes the response; each
            // awaited request must complete before the next one is sent.
            new CamerasListener().Start(port, async context =>
            {
                paths.Add(context.Request.Url.AbsolutePath);
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("ok"));
                context.Response.Close();
            }, stop.Token);

            using var client = new HttpClient();
            Assert.Equal("ok", await client.GetStringAsync($"http://{address}:{port}/read/1"));
            Assert.Equal("ok", await client.GetStringAsync($"http://{address}:{port}/read/2"));
            // Both paths arrive in sending order, one handler call per request.
            Assert.Equal(new[] { "/read/1", "/read/2" }, paths);
            // Cancelling is the last step, after both responses have been read.
            stop.Cancel();
        }

        [Fact]
        public void CameraReadBindsFromTheCameraXmlTurnedIntoJson()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<anpr date=\"1700000000000\" session=\"s1\" id=\"7\"><decision x=\"1\" y=\"2\" width=\"30\" height=\"10\" plate=\"AB123\" context=\"ctx\"><jpeg date=\"1700000000001\">/9j/4A</jpeg></decision></anpr>");

            // Newtonsoft's SerializeXmlNode turns attributes into "@name" properties and the text
            // of an element with attributes into "#text", so Root must bind those names.
            var root = JsonConvert.DeserializeObject<Root>(JsonConvert.SerializeXmlNode(xml));

            Assert.Equal(("1700000000000", "s1", "7"), (root.anpr.Date, root.anpr.Session, root.anpr.Id));
            var decision = root.anpr.decision;
            Assert.Equal(("1", "2", "30", "10", "AB123", "ctx"), (decision.X, decision.Y, decision.Width, decision.Height, decision.Plate, decision.Context));
            // The jpeg text comes from the "#text" property of the jpeg element.
            Assert.Equal(("1700000000001", "/9j/4A"), (decision.jpeg.Date, decision.jpeg.Text));
        }

        /// <summary>
        /// CameraId has surrounding spaces and DetectionDateTime is 2026-01-01 UTC, which is
        /// 1767225600 Unix seconds.
        /// </summary>
        private static LprTransaction Transaction() => new LprTransaction
        {
            CameraId = " 12 ",
            DetectionDateTime = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc),
            EncryptedPlateRead = "enc-plate",
            TransactionId = "t-1",
            Country = "q",
            Coordinates = "1,2,3,4",
            Confidence = 40,
            EncryptedImageOCR = new byte[] { 1 },
            EncryptedContextImage = new byte[] { 2 }
        };

        [Fact]
        public void LprTransactionIdJoinsCameraAndUnixTimeAndValidityNeedsItsFields()
        {
            var lpr = Transaction();
            // The Id is the trimmed camera id followed by the Unix seconds, "12" + "1767225600",
            // read as a long: 121767225600.
            Assert.Equal(121767225600L, lpr.Id);
            Assert.True(lpr.IsValidTransaction && lpr.IsValidPlate);

            // A whitespace TransactionId fails transaction validity but leaves the plate valid;
            // only a null plate read fails IsValidPlate.
            lpr.TransactionId = " ";
            Assert.False(lpr.IsValidTransaction);
            Assert.True(lpr.IsValidPlate);

            lpr.EncryptedPlateRead = null;
            Assert.False(lpr.IsValidPlate);
        }

        [Fact]
        public void ToLprTransactionFillsLiteAndFullAlikeAndOnlyFullGetsTheOverview()
        {
            var lite = Transaction().ToLprTransaction<LprTransactionLite>();
            var full = Transaction().ToLprTransaction<LprTransactionFull>();

            // The full transaction fits in an LprTransactionLite array, so one loop checks the
            // fields both types share.
            foreach (var t in new LprTransactionLite[] { lite, full })
            {
                // The expected values come from the source: Confidence 40 becomes 100, country "q"
                // becomes "QAT", PlateNumber keeps the encrypted read. CameraId is trimmed before
                // comparing, so its spaces are not pinned here.
                Assert.Equal((100, true, "", "12", "enc-plate", "t-1", "QAT", "1,2,3,4"), (t.Confidence, t.PlateRecognition, t.PlateType, t.CameraId.Trim(), t.PlateNumber, t.TransactionId, t.PlateCountry, t.PlateCoordinates));
                Assert.Equal(121767225600L, t.Id);
                Assert.Equal(new byte[] { 1 }, t.PlateImage);
            }
            // Asking for the lite type yields an object that is not a full one, which has no
            // OverviewImage.
            Assert.IsNotType<LprTransactionFull>(lite);
            // OverviewImage is taken from EncryptedContextImage.
            Assert.Equal(new byte[] { 2 }, full.OverviewImage);
        }

        [Fact]
        public void PlateCountryMapsKnownCodesAndGivesEmptyForTheRest()
        {
            // Lowercase "sa" still maps, so the lookup does not depend on case.
            Assert.Equal("SAU", "sa".ToPlateCountry());
            Assert.Equal("KSA", "KSA".ToPlateCountry());
            // Unknown, whitespace and null input all give an empty string rather than throwing.
            Assert.Equal("", "ZZ".ToPlateCountry());
            Assert.Equal("", " ".ToPlateCountry());
            Assert.Equal("", ((string)null).ToPlateCountry());
        }

        [Fact]
        public void MessageDataDerivesItsFileTimestampAndViolations()
        {
            // Time holds hour, minute, second and millisecond separated by dashes.
            var data = new MessageData("cam") { ImageName = "img", Date = "2024-01-31", Time = "14-05-09-123", In0Duration = 10, In3Duration = 13, In5Duration = 15 };

            // The file path is the Date folder, the hour from Time, then the image name with
            // ".aes".
            Assert.Equal("2024-01-31/14/img.aes", data.DownloadFile);
            Assert.Equal(new DateTime(2024, 1, 31, 14, 5, 9, 123), data.TimeStamp);
            // CheckViolation returns the duration for inputs 0, 3 and 5, and 0 for the unset 1, 2
            // and 4, for 6 and for -1.
            Assert.Equal(new[] { 10, 0, 0, 13, 0, 15, 0, 0 }, new[] { 0, 1, 2, 3, 4, 5, 6, -1 }.Select(data.CheckViolation));

            // Without an image name there is no file path, and an empty Time gives no timestamp
            // instead of an exception.
            data.ImageName = null;
            data.Time = "";
            Assert.Null(data.DownloadFile);
            Assert.Null(data.TimeStamp);
            Assert.Throws<ArgumentNullException>(() => new MessageData(null));
        }

        [Fact]
        public void UnixMillisecondsStringBecomesLocalTime()
        {
            // The string is milliseconds since the Unix epoch: "1000" is one second after midnight
            // UTC on 1970-01-01, converted to local time.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc).ToLocalTime(), "1000".ToUnixTimeStringToLocalTime());
            Assert.Throws<ArgumentException>(() => "soon".ToUnixTimeStringToLocalTime());
        }

        [Fact]
        public void PasswordIsFoundByUidThenDefaultThenTheConstant()
        {
            // The lookup tries the exact uid, then the "Default" entry, then
            // Constants.CamerasDefaultPassword; the password comes back as bytes.
            var config = new CamerasConfig { Passwords = new Dictionary<string, string> { ["CAM-1"] = "one", ["Default"] = "any" } };
            Assert.Equal("one", Encoding.UTF8.GetString(config.GetPassword("CAM-1")));
            Assert.Equal("any", Encoding.UTF8.GetString(config.GetPassword("CAM-2")));

            config.Passwords.Remove("Default");
            Assert.Equal(Constants.CamerasDefaultPassword, config.GetPassword("CAM-2"));
        }

        [Fact]
        public void TransactionTopicsFollowTheTransactionType()
        {
            var config = new MeasurementTaskConfig { LPRTransactionLite = new[] { "lite" }, LPRTransactionFull = new[] { "full" } };

            // The generic type alone decides which configured topic list is returned.
            Assert.Equal(new[] { "full" }, config.GetLprTransactionTopics<LprTransactionFull>());
            Assert.Equal(new[] { "lite" }, config.GetLprTransactionTopics<LprTransactionLite>());
        }

        [Fact]
        public void MapperConfigMapsAnAssetToAnLprAsset()
        {
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<MapperConfig>()).CreateMapper();
            // Parameter values are a string, a long and a null, to check how each is carried over.
            var asset = TestFolder.Asset(3, "DU-1", AssetType.DetectionUnit, ("IP_ADDRESS", "127.0.0.1"), ("PORT", 80L), ("EMPTY", null));
            asset.LastUpdate = new DateTime(2026, 2, 3);
            asset.Geometry = new Geometry { Point = new Point { Latitude = 25.1, Longitude = 51.2 } };

            var lpr = mapper.Map<LprAsset>(asset);

            // The geometry point is flattened into Latitude and Longitude.
            Assert.Equal((3, new DateTime(2026, 2, 3), 25.1, 51.2, AssetType.DetectionUnit), (lpr.Id, lpr.LastUpdate, lpr.Latitude, lpr.Longitude, lpr.Type));
            // Parameters keep their order; formatting shows 80L as "80" and a null value as empty.
            Assert.Equal(new[] { "IP_ADDRESS=127.0.0.1", "PORT=80", "EMPTY=" }, lpr.Parameters.Select(p => $"{p.Key}={p.Value}"));
        }

        [Fact]
        public void AssetIsValidatedPerRequestType()
        {
            // One null parameter and one with a whitespace key, each giving its own message line.
            var badParameters = new List<AssetParameter> { null, new AssetParameter { Key = " " } };
            string message;

            // A null asset is rejected with a message instead of throwing.
            Assert.False(((Asset)null).IsValid(RequestType.Create, out message));
            Assert.Equal("Asset can't be null", message);
            // Create needs no Uid; a valid asset leaves the message empty.
            Assert.True(new Asset().IsValid(RequestType.Create, out message));
            Assert.Equal("", message);
            Assert.False(new Asset { Parameters = badParameters }.IsValid(RequestType.Create, out message));
            // Each bad parameter adds a line naming its index, and the message ends with one more
            // empty line.
            Assert.Equal($"Parameter [0] can't be null{Environment.NewLine}Parameter [1] key can't be null{Environment.NewLine}{Environment.NewLine}", message);
            // Remove only needs the Uid and ignores bad parameters; without a Uid its message
            // speaks of the Id.
            Assert.True(new Asset { Uid = "A1", Parameters = badParameters }.IsValid(RequestType.Remove, out _));
            Assert.False(new Asset().IsValid(RequestType.Remove, out message));
            Assert.Equal("Id can't be null" + Environment.NewLine, message);
            Assert.False(new Asset { Parameters = badParameters }.IsValid(RequestType.Update, out message));
            // Update checks the Uid first and then the parameters, joining both messages.
            Assert.StartsWith("Id can't be null" + Environment.NewLine + "Parameter [0]", message);
            Assert.True(new Asset { Uid = "A1" }.IsValid(RequestType.Update, out _));
            // A request type outside the enum's names is rejected and its number is written into
            // the message.
            Assert.False(new Asset { Uid = "A1" }.IsValid((RequestType)9, out message));
            Assert.Equal("Invalid Request 9" + Environment.NewLine, message);
        }

        [Fact]
        public void AssetLogNamesTheTypeOfVehiclesOnly()
        {
            // Only the Vehicle category adds "-" and the asset type after the category name.
            Assert.Equal("A1 Vehicle-TrafficDetector", new Asset { Uid = "A1", Category = AssetCategoryType.Vehicle, Type = AssetType.TrafficDetector }.ToLog());
            Assert.Equal("A1 Device", new Asset { Uid = "A1", Category = AssetCategoryType.Device, Type = AssetType.TrafficDetector }.ToLog());
        }

        [Fact]
        public void AssetIsFullWithUidAndGeometryAndItsAddressIsTheFirstSetIpAddress()
        {
            // A full asset needs a non-whitespace Uid and a non-null Geometry; a null asset gives
            // false rather than throwing.
            Assert.True(new Asset { Uid = "A1", Geometry = new Geometry() }.IsFullyAsset());
            Assert.False(new Asset { Uid = " ", Geometry = new Geometry() }.IsFullyAsset());
            Assert.False(new Asset { Uid = "A1" }.IsFullyAsset());
            Assert.False(((Asset)null).IsFullyAsset());

            var asset = TestFolder.Asset(1, "A1", AssetType.DetectionUnit, ("IP_ADDRESS", null), ("ip_address", "127.0.0.1"), ("IP_ADDRESS", "127.0.0.2"));
            Assert.Equal("127.0.0.1", asset.Parameters.GetIpAddress());
            // An empty list gives null.
            Assert.Null(new List<AssetParameter>().GetIpAddress());
        }

        [Fact]
        public void AlarmStartsOnlyWhenAUnitIsOnOrADetectorFaulty()
        {
            // An ON unit and a faulty detector get a start time and no end time; Dead and Ok get
            // only an end time.
            Assert.NotNull(WellKnownDetectionUnitStatusType.ON.GetAlarmStartTime());
            Assert.Null(WellKnownDetectionUnitStatusType.ON.GetAlarmEndTime());
            Assert.Null(WellKnownDetectionUnitStatusType.Dead.GetAlarmStartTime());
            // The end time is a UTC timestamp to the second with a trailing "Z".
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ$", WellKnownDetectionUnitStatusType.Dead.GetAlarmEndTime());
            Assert.NotNull(WellKnownTrafficDetectorStatusType.Fault.GetAlarmStartTime());
            Assert.Null(WellKnownTrafficDetectorStatusType.Fault.GetAlarmEndTime());
            Assert.Null(WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusOk.GetAlarmStartTime());
            Assert.NotNull(WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusOk.GetAlarmEndTime());
        }
    }
}
