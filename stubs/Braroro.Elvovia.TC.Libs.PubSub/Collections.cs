// Stand-in for the platform library Braroro.Elvovia.TC.Libs.PubSub: replaces its message collections.
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Libs.PubSub
{
    public class DiagnosticStatusCollection
    {
        public List<DiagnosticStatus> Items { get; set; }
    }

    public class MeasurementCollection
    {
        public MeasurementCollection(List<Measurement> items)
        {
            Items = items;
        }

        public List<Measurement> Items { get; set; }
    }
}
