/*
 * GC200 host identity. Get requests the path with ?expand=2 appended and fills these fields from
 * the JSON reply, with unit as a nested Unit object. When the model is posted, only PATH is used
 * and null fields are left out of the body.
 */
using Newtonsoft.Json;
using System;

namespace gc_commons.HttpModels.GC200
{
    public class Id : PostableModel
    {
        protected override string PATH { get { return "/api/host/id"; } }
        protected override string QUERY { get { return "?expand=2"; } }

        public String MACaddress { get; set; }


        public String make { get; set; }
        public String model { get; set; }
        public String host { get; set; }
        public String line { get; set; }
        public String firmware { get; set; }
        public String board { get; set; }
        public Unit unit { get; set; }




    }
}
