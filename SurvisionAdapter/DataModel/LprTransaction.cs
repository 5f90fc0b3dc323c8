/*
 * Plate-read transaction holding the camera, times, plate box corners, country, raw and encrypted
 * images and plate. It adds a derived numeric Id and two validity checks.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;

namespace SurvisionAdapter.DataModel
{
    public class LprTransaction
    {

        /// <summary>
        /// Appends the string from DetectionDateTime.ToUnixTime() to the trimmed CameraId and
        /// parses the result as a long, so camera "12" with time value 1000 gives 121000. A
        /// non-digit CameraId makes Convert.ToInt64 throw FormatException, and too many digits
        /// throw OverflowException.
        /// </summary>
        public long Id => Convert.ToInt64(CameraId.Trim() + DetectionDateTime.ToUnixTime().ToString());
        public string Uid { get; set; }

        public string CameraId { get; set; }

        public string PlateNumber { get; set; }

        public DateTime DetectionDateTime { get; set; }

        public DateTime TransactionDateTime { get; set; }

        public long OrigPlateMaxX { get; set; }

        public long OrigPlateMaxY { get; set; }

        public long OrigPlateMinX { get; set; }

        public long OrigPlateMinY { get; set; }

        public long OrigPlateMaxX2 { get; set; }

        public long OrigPlateMaxY2 { get; set; }
        public long OrigPlateMinX2 { get; set; }

        public long OrigPlateMinY2 { get; set; }

        public string Country { get; set; }

        public string Coordinates { get; set; }

        public string TransactionId { get; set; }

        public byte[] ImageOCR { get; set; }

        public byte[] ContextImage { get; set; }

        /// <summary>
        /// ToLprTransaction copies the encrypted images and EncryptedPlateRead. It does not copy
        /// ImageOCR, ContextImage or PlateNumber.
        /// </summary>
        public byte[] EncryptedImageOCR { get; set; }

        public byte[] EncryptedContextImage { get; set; }

        public int Confidence { get; set; }

        public string EncryptedPlateRead { get; set; }

        public string DecodedPlate { get; set; }

        public string PlateType { get; set; }

        /// <summary>
        /// The date check passes for any DateTime, even the default, because its short date string
        /// is never blank. So in effect this needs CameraId, EncryptedPlateRead and TransactionId.
        /// </summary>
        public bool IsValidTransaction => !string.IsNullOrWhiteSpace(CameraId) && !string.IsNullOrWhiteSpace(DetectionDateTime.ToShortDateString()) && !string.IsNullOrWhiteSpace(EncryptedPlateRead) && !string.IsNullOrWhiteSpace(TransactionId);

        /// <summary>
        /// Needs only the encrypted plate; CameraId and TransactionId are not checked here.
        /// </summary>
        public bool IsValidPlate => !string.IsNullOrWhiteSpace(EncryptedPlateRead) && !string.IsNullOrWhiteSpace(DetectionDateTime.ToShortDateString());
    }
}
