using Newtonsoft.Json;

namespace SurvisionAdapter.DataModel
{
    /// <summary>
    /// Top-level wrapper; the lower-case property binds to a JSON key named "anpr".
    /// </summary>
    public class Root
    {
        public Anpr anpr { get; set; }
    }
}
