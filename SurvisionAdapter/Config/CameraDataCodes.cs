/*
 * Holds one integer code for each field of a camera message: images, plate, date, time, lane,
 * input durations, plate box corners, country, OCR score and vehicle type. CamerasConfig exposes
 * it as Codes.
 */
namespace SurvisionAdapter.Config
{
    public class CameraDataCodes
    {
        public int ImageOcr { get; set; }

        public int ImageCtx { get; set; }

        public int Plate { get; set; }

        public int PlateString { get; set; }

        public int Date { get; set; }

        /// <summary>
        /// Named TIMEDataCode, not Time like its neighbours, so look it up by this exact name.
        /// </summary>
        public int TIMEDataCode { get; set; }

        public int LaneId { get; set; }

        public int ImagePath { get; set; }

        public int ImageName { get; set; }

        public int ImageNameCtx { get; set; }

        /// <summary>
        /// In0Duration to In5Duration give six codes, one per MessageData duration field that
        /// CheckViolation picks by index 0 to 5.
        /// </summary>
        public int In0Duration { get; set; }

        public int In1Duration { get; set; }

        public int In2Duration { get; set; }

        public int In3Duration { get; set; }

        public int In4Duration { get; set; }

        public int In5Duration { get; set; }

        public int PlateHash { get; set; }

        public int Imageid { get; set; }

        /// <summary>
        /// Four codes for the plate box, as max and min X and Y.
        /// </summary>
        public int OrigPlateMaxX { get; set; }

        public int OrigPlateMaxY { get; set; }

        public int OrigPlateMinX { get; set; }

        public int OrigPlateMinY { get; set; }

        public int TransitId { get; set; }

        public int PlateCountry { get; set; }

        public int OcrScore { get; set; }

        public int VehicleType { get; set; }
    }
}
