/*
 * Date, Session and Id map to keys prefixed with @, which is Newtonsoft's convention for converted
 * XML attributes. decision holds the nested element.
 */
using Newtonsoft.Json;

namespace SurvisionAdapter.DataModel
{
    public class Anpr
    {
        [JsonProperty("@date")]
        public string Date { get; set; }

        [JsonProperty("@session")]
        public string Session { get; set; }

        [JsonProperty("@id")]
        public string Id { get; set; }

        public Decision decision { get; set; }
    }
}
