using System;
using System.Globalization;

namespace SurvisionAdapter.DataModel
{
    public class MessageData
    {
        public MessageData(string address)
        {
            // Address is required; null throws at construction.
            Address = address ?? throw new ArgumentNullException(nameof(address));
        }

        public string Address { get; }

        /// <summary>
        /// This represents the transaction hash id which can be used to correlate
        /// different images (AoC - Image of Car, AoP - Image of Plate and AoF - Image of Full) of the
        /// same transaction in the transaction repository if store and directory
        /// describe the original place where the image resides.
        /// </summary>
        public string PlateHash { get; set; }

        public string Imageid { get; set; }
        public byte[] EncryptedOcrImage { get; set; }
        public byte[] DecryptedContextImage { get; set; }
        public string DecryptedPlate { get; set; }
        public int TransitId { get; set; }

        public byte[] ImageOcr { get; set; }

        public byte[] ImageCtx { get; set; }

        public string Plate { get; set; }

        public string PlateString { get; set; }

        public string VehicleType { get; set; }

        public string Date { get; set; }

        public string Time { get; set; }

        public int LaneId { get; set; }

        public string ImagePath { get; set; }

        public string ImageName { get; set; }

        public string ImageNameCtx { get; set; }

        public int In0Duration { get; set; }

        public int In1Duration { get; set; }

        public int In2Duration { get; set; }

        public int In3Duration { get; set; }

        public int In4Duration { get; set; }

        public int In5Duration { get; set; }

        public long OrigPlateMaxX { get; set; }

        public long OrigPlateMaxY { get; set; }

        public long OrigPlateMinX { get; set; }

        public long OrigPlateMinY { get; set; }

        public string PlateCountry { get; set; }

        public byte[] EncryptedContextImage { get; set; }

        public byte[] DecryptedOcrImage { get; set; }

        public int Confidence { get; set; }

        /// <summary>
        /// Gives a path such as "2024-01-31/14/img.aes", grouped by date and the first two
        /// characters of Time (the hour). Time shorter than two characters throws.
        /// </summary>
        public string DownloadFile
        {
            get
            {
                // check if all params are not null and not empty, if one is empty return null
                if (string.IsNullOrWhiteSpace(ImageName) || string.IsNullOrWhiteSpace(Date) ||
                    string.IsNullOrWhiteSpace(Time))
                {
                    return null;
                }

                // return file name for download
                return $"{Date}/{Time.Substring(0, 2)}/{ImageName}.aes";
            }
        }

        /// <summary>
        /// Time must use dashes, e.g. "14-05-09-123". Any other format throws FormatException
        /// rather than returning null.
        /// </summary>
        public DateTime? TimeStamp
        {
            get
            {
                // check if all params are not null and not empty, if one is empty return null
                if (string.IsNullOrWhiteSpace(Date) || string.IsNullOrWhiteSpace(Time))
                {
                    return null;
                }

                // return DateTime based on Date and Time
                return DateTime.ParseExact(Date + " " + Time, "yyyy-MM-dd HH-mm-ss-fff",
                    CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Maps an index from 0 to 5 to its InNDuration. Any other index gives 0, which looks the
        /// same as a zero duration.
        /// </summary>
        public int CheckViolation(int violationToCheck)
        {
            switch (violationToCheck)
            {
                case 0:
                    return In0Duration;
                case 1:
                    return In1Duration;
                case 2:
                    return In2Duration;
                case 3:
                    return In3Duration;
                case 4:
                    return In4Duration;
                case 5:
                    return In5Duration;
                default:
                    return 0;
            }
        }
    }
}
