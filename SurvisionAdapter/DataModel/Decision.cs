/*
 * Decision element with the plate box position and size, plate and context as strings, and a
 * nested jpeg.
 */
using Newtonsoft.Json;

namespace SurvisionAdapter.DataModel
{
    public class Decision
    {
        [JsonProperty("@x")]
        public string X { get; set; }

        [JsonProperty("@y")]
        public string Y { get; set; }

        [JsonProperty("@width")]
        public string Width { get; set; }

        [JsonProperty("@height")]
        public string Height { get; set; }

        [JsonProperty("@plate")]
        public string Plate { get; set; }

        [JsonProperty("@context")]
        public string Context { get; set; }

        /// <summary>
        /// It has no JsonProperty, so the lowercase name jpeg is itself the key.
        /// </summary>
        public Jpeg jpeg { get; set; }
    }
}
