/*
 * GC200 unit details (SN and address), read from the unit path or filled in as part of Id.
 */
namespace gc_commons.HttpModels.GC200
{
    public class Unit : GettableModel
    {
        protected override string PATH { get { return "/api/host/id/unit"; } }
        protected override string QUERY { get { return null; } }

        public string SN { get; set; }

        public string address { get; set; }
    }
}
