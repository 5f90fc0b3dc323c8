/*
 * Image element: the @date attribute and the #text content, Newtonsoft's key for element text.
 */
using Newtonsoft.Json;

namespace SurvisionAdapter.DataModel
{
    public class Jpeg
    {
        [JsonProperty("@date")]
        public string Date { get; set; }

        [JsonProperty("#text")]
        public string Text { get; set; }
    }
}
