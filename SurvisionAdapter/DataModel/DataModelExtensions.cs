using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace SurvisionAdapter.DataModel
{
    /// <summary>
    /// DataModelExtensions converts camera data into transaction records and builds alarm
    /// timestamps.
    /// </summary>
    public static class DataModelExtensions
    {
        /// <summary>
        /// Keys are matched after ToUpper, so they must be upper case. Two- and three-letter inputs
        /// can both map to the same code, e.g. "Q" and "QAT" both give "QAT". "KSA" maps to itself
        /// rather than to "SAU".
        /// </summary>
        private static readonly Dictionary<string, string> CountryCodeMap = new Dictionary<string, string>
        {
            {"Q", "QAT"},
            {"QAT", "QAT"},
            {"SA", "SAU"},
            {"AE", "ARE"},
            {"OM", "OMN"},
            {"KW", "KWT"},
            {"IQ", "IRQ"},
            {"IRQ", "IRQ"},
            {"US", "USA"},
            {"UK", "GBR"},
            {"FR", "FRA"},
            {"DE", "DEU"},
            {"IT", "ITA"},
            {"ES", "ESP"},
            {"IN", "IND"},
            {"CN", "CHN"},
            {"JP", "JPN"},
            {"JO", "JOR"},
            {"SY", "SYR"},
            {"LB", "LBN"},
            {"EG", "EGY"},
            {"OMN", "OMN"},
            {"KWT", "KWT"},
            {"BH", "BHR"},
            {"BHR", "BHR"},
            {"KSA", "KSA"}
        };

        public static string GetIpAddress(this List<AssetParameter> parameters)
        {
            // Only the first IP_ADDRESS entry with a non-null value counts, and the key match
            // ignores case. Returns null when there is none.
            AssetParameter? parameter = parameters.FirstOrDefault(p =>
                p.Key.Equals("IP_ADDRESS", StringComparison.InvariantCultureIgnoreCase) && p.Value is not null);

            return parameter?.Value?.ToString();
        }

        public static T ToLprTransaction<T>(this LprTransaction lpr) where T : LprTransactionLite, new()
        {
            // Confidence is always set to 100 and PlateRecognition to true; the source Confidence
            // is not copied. PlateNumber and PlateImage take the encrypted fields.
            var lprTransaction = new T()
            {
                Confidence = 100,
                PlateRecognition = true,
                PlateType = lpr.PlateType ?? "",
                TransactionDateTime = lpr.TransactionDateTime,
                CameraId = lpr.CameraId,
                Id = lpr.Id,
                DetectionDateTime = lpr.DetectionDateTime.ToUniversalTime(),
                PlateNumber = lpr.EncryptedPlateRead,
                PlateImage = lpr.EncryptedImageOCR,
                TransactionId = lpr.TransactionId.ToString(),
                PlateCoordinates = lpr.Coordinates,
                PlateCountry = lpr.Country.ToPlateCountry()
            };

            // Only the full type gets the context image; a lite result leaves it out.
            if (lprTransaction is LprTransactionFull lprFull)
            {
                lprFull.OverviewImage = lpr.EncryptedContextImage;
            }

            return lprTransaction;
        }

        /// <summary>
        /// Convert the Unix timestamp in milliseconds to local time.
        /// </summary>
        public static DateTime ToUnixTimeStringToLocalTime(this string unixTimeMillisecondsString)
        {
            // Non-numeric, empty or null input throws ArgumentException, not FormatException.
            if (!long.TryParse(unixTimeMillisecondsString, out long unixTimeMilliseconds))
            {
                throw new ArgumentException("Invalid Unix timestamp string.");
            }

            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // For example, "1000" gives 1970-01-01 00:00:01 UTC, converted to the server's local
            // time zone.
            return dateTime.AddMilliseconds(unixTimeMilliseconds).ToLocalTime();
        }

        public static string ToPlateCountry(this string? plateCountry)
        {
            if (string.IsNullOrWhiteSpace(plateCountry))
            {
                Logger.Warn("Received empty or null country code.");
                return "";
            }

            // An unknown code yields "" with a warning, the same as an empty input, so callers
            // cannot tell the two cases apart.
            if (CountryCodeMap.TryGetValue(plateCountry.ToUpper(), out var iso3Code))
            {
                return iso3Code;
            }

            Logger.Warn($"Unmapped country code: {plateCountry}");
            return "";
        }

        /// <summary>
        /// Gets <b>asset</b> status starting time.
        /// </summary>
        /// <param name="status">Asset status.</param>
        /// <returns>Asset last status starting time; if there is no starting time - <b>null</b>.</returns>
        public static string? GetAlarmStartTime(this WellKnownDetectionUnitStatusType status)
        {
            // The "Z" in the format is literal text, so Clock.Now is printed as-is with a Z
            // suffix, whatever its kind.
            return status == WellKnownDetectionUnitStatusType.ON ?
                Clock.Now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                : null;
        }

        /// <summary>
        /// Gets <b>asset</b> status ending time.
        /// </summary>
        /// <param name="status">Asset status.</param>
        /// <returns>Asset last status ending time; if there is no ending time - <b>null</b>.</returns>
        public static string? GetAlarmEndTime(this WellKnownDetectionUnitStatusType status)
        {
            // Start and end are complementary: for any status, exactly one of the two methods
            // returns a time.
            return status != WellKnownDetectionUnitStatusType.ON ?
                Clock.Now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                : null;
        }

        /// <summary>
        /// Gets <b>asset</b> status starting time.
        /// </summary>
        /// <param name="status">Asset status.</param>
        /// <returns>Asset last status starting time; if there is no starting time - <b>null</b>.</returns>
        public static string? GetAlarmStartTime(this WellKnownTrafficDetectorStatusType status)
        {
            // Only Fault starts an alarm; every other detector status ends it.
            return status == WellKnownTrafficDetectorStatusType.Fault ?
                Clock.Now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                : null;
        }

        /// <summary>
        /// Gets <b>asset</b> status ending time.
        /// </summary>
        /// <param name="status">Asset status.</param>
        /// <returns>Asset last status ending time; if there is no ending time - <b>null</b>.</returns>
        public static string? GetAlarmEndTime(this WellKnownTrafficDetectorStatusType status)
        {
            return status != WellKnownTrafficDetectorStatusType.Fault ?
                Clock.Now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                : null;
        }

        /// <summary>
        /// Determines whether <paramref name="asset"/> has all mandatory properties.
        /// </summary>
        /// <param name="asset">An asset to check.</param>
        /// <returns><b>True</b> if <paramref name="asset"/> has UID and geometery, othervise - <b>false</b>.</returns>
        public static bool IsFullyAsset(this Asset asset)
        {
            // Whitespace-only Uid counts as missing; a null asset returns false instead of
            // throwing.
            return asset is not null
               && !string.IsNullOrWhiteSpace(asset.Uid)
               && asset.Geometry is not null;
        }
    }
}
